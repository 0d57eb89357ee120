using System;
using System.Reflection;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;
using Xunit;

// The engine's physics tables are static, so the part-004 tests run one at a time.
[CollectionDefinition("Physics", DisableParallelization = true)]
public class PhysicsCollection {}

[Collection("Physics")]
public class PhysicsTests
{
    internal static T Add<T>(Vector3 position, Action<T> setFields = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setFields?.Invoke(component);
        go.SetActive(true);
        return component;
    }

    static PhysicsSimulationWorld WorldAsset(PhysicsWorld.TransformPlane plane = PhysicsWorld.TransformPlane.XY)
    {
        var definition = ScriptableObject.CreateInstance<PhysicsSimulationDefinition>();
        definition.value = PhysicsWorldDefinition.defaultDefinition;
        definition.value.transformPlane = plane;
        var asset = ScriptableObject.CreateInstance<PhysicsSimulationWorld>();
        asset.definition = definition;
        return asset;
    }

    static PhysicsPose Pose(Vector3 position, PhysicsBody.BodyType type, PhysicsSimulationWorld world = null) => Add<PhysicsPose>(position, p =>
    {
        p.m_Definition.type = type;
        if (world == null) return;
        p.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
        p.m_SimulationWorld = world;
    });

    [Fact]
    public void RegisterGivesEachTypeAKeyAndAnInstanceByKey()
    {
        typeof(PhysicsPose).Assembly.GetType("Unity__U2D__Physics__SFR").GetMethod("RegisterLifecycleMethod", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        Assert.Contains("Unity__U2D__Physics____Unity__U2D__Physics__PhysicsPose", TypeManagerV2.RegisteredKeys);
        Assert.IsType<PhysicsCircleGeometry>(TypeManagerV2.CreateInstance("Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCircleGeometry"));
    }

    [Fact]
    public void SimulationOwnsItsWorldWhileEnabled()
    {
        var simulation = Add<PhysicsSimulation>(Vector3.zero, s => s.m_SimulationWorld = WorldAsset());
        var world = simulation.world;
        Assert.True(world.isValid);
        Assert.False(world.isDefaultWorld);
        simulation.enabled = false;
        Assert.False(world.isValid);
    }

    [Fact]
    public void DynamicPoseFallsWithItsBodyWhileStaticStays()
    {
        var falling = Add<PhysicsPose>(new Vector3(0f, 5f, 0f), p => { p.m_Definition.type = PhysicsBody.BodyType.Dynamic; p.m_CallbackSource = PhysicsPose.CallbackSourceType.Events; });
        var ground = Pose(Vector3.zero, PhysicsBody.BodyType.Static);
        int updates = 0;
        falling.onBodyUpdate.AddListener(_ => updates++);
        EngineLoop.Run(3);
        Assert.True(falling.transform.position.y < 5f);
        Assert.Equal(falling.body.transform.position.y, falling.transform.position.y, 4);
        Assert.Equal(0f, ground.transform.position.y);
        Assert.Equal(3, updates);

        // A moved transform is pushed to the body at the next step.
        ground.transform.position = new Vector3(2f, 0f, 0f);
        EngineLoop.Run(1);
        Assert.Equal(2f, ground.body.transform.position.x, 4);
        UnityEngine.Object.Destroy(falling.gameObject);
        UnityEngine.Object.Destroy(ground.gameObject);
    }

    [Fact]
    public void ProviderFindsTheDefaultWorldOrItsSimulationWorldOnly()
    {
        var asset = WorldAsset();
        var defaultPose = Pose(Vector3.zero, PhysicsBody.BodyType.Static);
        var unowned = Pose(Vector3.zero, PhysicsBody.BodyType.Static, asset);
        Assert.True(defaultPose.body.world.isDefaultWorld);
        // The pose itself takes ownership of its asset, so the registry makes the world.
        Assert.False(unowned.body.world.isDefaultWorld);
        var noAsset = Pose(Vector3.zero, PhysicsBody.BodyType.Static, null);
        noAsset.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
        noAsset.Apply();
        Assert.False(noAsset.body.isValid);
        Assert.Throws<InvalidOperationException>(() => defaultPose.simulationWorld = asset);
        foreach (var pose in new[] { defaultPose, unowned, noAsset }) UnityEngine.Object.Destroy(pose.gameObject);
    }

    [Fact]
    public void PlaneChangeMovesOwnedTransformsAndBack()
    {
        typeof(PhysicsPose).Assembly.GetType("Unity.U2D.Physics.PhysicsTransformPlaneCorrector").GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var asset = WorldAsset();
        var pose = Pose(new Vector3(1f, 2f, 5f), PhysicsBody.BodyType.Static, asset);
        asset.definition.value.transformPlane = PhysicsWorld.TransformPlane.CarrierYZ;
        asset.definition.NotifyChanged();
        Assert.Equal(new Vector3(5f, 2f, 1f), pose.transform.position);
        asset.definition.value.transformPlane = PhysicsWorld.TransformPlane.XY;
        asset.definition.NotifyChanged();
        Assert.Equal(new Vector3(1f, 2f, 5f), pose.transform.position);
        UnityEngine.Object.Destroy(pose.gameObject);
    }

    [Fact]
    public void ChangedDefinitionAssetIsAppliedToTheBody()
    {
        var definition = ScriptableObject.CreateInstance<PhysicsPoseDefinition>();
        definition.value = PhysicsBodyDefinition.defaultDefinition;
        var pose = Add<PhysicsPose>(Vector3.zero, p => p.m_DefinitionAsset = definition);
        definition.value.type = PhysicsBody.BodyType.Dynamic;
        definition.NotifyChanged();
        Assert.Equal(PhysicsBody.BodyType.Dynamic, pose.body.definition.type);
        UnityEngine.Object.Destroy(pose.gameObject);
    }
}
