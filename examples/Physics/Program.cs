// Does the engine's part for 004: registers the part's types, runs its load-time initializers,
// builds the scene's objects with the part's components, sets their serialized fields as the scene
// would, runs the fixed-step and frame loop and prints what the worlds, poses, areas and
// constraints did. Areas.cs and Constraints.cs hold the areas' and the constraints' scenes.
using System;
using System.Linq;
using System.Reflection;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

static partial class Program
{
    static readonly Assembly Part = typeof(PhysicsPose).Assembly;

    // Scene objects are built inactive and woken once their fields are set, as a loaded scene is.
    static T Add<T>(GameObject go, Action<T> setFields = null) where T : Component
    {
        bool active = go.activeSelf;
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setFields?.Invoke(component);
        go.SetActive(active);
        return component;
    }

    static GameObject Make(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go;
    }

    static PhysicsPose Pose(string name, Vector3 position, PhysicsBody.BodyType type) =>
        Add<PhysicsPose>(Make(name, position), p => p.m_Definition.type = type);

    static string Format(Vector2 v) => $"({MathF.Round(v.x, 3) + 0f}, {MathF.Round(v.y, 3) + 0f})";

    static void Main()
    {
        // The engine registers the part's serializable types and runs its load-time initializers.
        Part.GetType("Unity__U2D__Physics__SFR", true).GetMethod("RegisterLifecycleMethod", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var keys = TypeManagerV2.RegisteredKeys.ToList();
        Console.WriteLine($"Registered {keys.Count} types, for example {keys[0]}");
        var created = TypeManagerV2.CreateInstance("Unity__U2D__Physics____Unity__U2D__Physics__Assets__PhysicsCircleGeometry");
        Console.WriteLine($"Created by key: {created.GetType().FullName}");
        foreach (var method in Part.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null))
            method.Invoke(null, null);

        RunSimulation();
        RunAreas();
        RunConstraints();
    }

    static void RunSimulation()
    {
        Console.WriteLine("-- Simulation and poses --");
        var definition = ScriptableObject.CreateInstance<PhysicsSimulationDefinition>();
        definition.value = PhysicsWorldDefinition.defaultDefinition;
        definition.value.gravity = new Vector2(0f, -10f);
        var worldAsset = ScriptableObject.CreateInstance<PhysicsSimulationWorld>();
        worldAsset.definition = definition;
        var simulation = Add<PhysicsSimulation>(Make("Simulation", Vector3.zero), s => s.m_SimulationWorld = worldAsset);
        Console.WriteLine($"Simulation world: {simulation.world}, valid {simulation.world.isValid}, default {simulation.world.isDefaultWorld}, gravity {Format(simulation.world.definition.gravity)}");

        var falling = Add<PhysicsPose>(Make("Falling", new Vector3(0f, 10f, 0f)), p =>
        {
            p.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
            p.m_SimulationWorld = worldAsset;
            p.m_Definition.type = PhysicsBody.BodyType.Dynamic;
            p.m_CallbackSource = PhysicsPose.CallbackSourceType.Events;
        });
        // The ground takes its body definition from an asset, static at first.
        var groundDefinition = ScriptableObject.CreateInstance<PhysicsPoseDefinition>();
        groundDefinition.value = PhysicsBodyDefinition.defaultDefinition;
        var ground = Add<PhysicsPose>(Make("Ground", Vector3.zero), p =>
        {
            p.m_Source = PhysicsWorldProvider.SimulationSource.SimulationWorld;
            p.m_SimulationWorld = worldAsset;
            p.m_DefinitionAsset = groundDefinition;
        });
        Console.WriteLine($"Falling pose body {falling.body} in {falling.body.world}; ground pose body {ground.body}");
        int updates = 0;
        falling.onBodyUpdate.AddListener(_ => updates++);

        for (int frame = 1; frame <= 5; frame++)
        {
            EngineLoop.Run(1);
            Console.WriteLine($"Frame {frame}: falling y = {falling.transform.position.y:0.###}, ground y = {ground.transform.position.y:0.###}");
        }
        Console.WriteLine($"Body update events: {updates}");

        // A moved transform is pushed to its body; a changed definition rebuilds the body.
        ground.transform.position = new Vector3(3f, 0f, 0f);
        EngineLoop.Run(1);
        Console.WriteLine($"Ground moved to x = 3: body at {Format(ground.body.transform.position)}");
        groundDefinition.value.type = PhysicsBody.BodyType.Kinematic;
        groundDefinition.NotifyChanged();
        EngineLoop.Run(1);
        Console.WriteLine($"Ground's definition asset changed: body {ground.body} is {ground.body.definition.type}");

        ground.gameObject.SetActive(false);
        falling.gameObject.SetActive(false);
        simulation.enabled = false;
        Console.WriteLine($"Simulation disabled: its world is valid {simulation.world.isValid}");
    }
}
