using System;
using System.Collections.Generic;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;
using Xunit;

public class PhysicsConstraintTests
{
    // A dynamic pose above a static one, as a scene holds them; objects made here are destroyed by Clear.
    readonly List<GameObject> m_Objects = new List<GameObject>();
    static readonly PhysicsTransform Offset = new PhysicsTransform { position = new Vector2(0.5f, 0f), rotation = PhysicsRotate.identity };

    GameObject Make(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        m_Objects.Add(go);
        return go;
    }

    T Add<T>(GameObject go, Action<T> setFields) where T : Component
    {
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setFields(component);
        go.SetActive(true);
        return component;
    }

    (PhysicsPose a, PhysicsPose b) Poses() => (
        Add<PhysicsPose>(Make("A", new Vector3(0f, 4f, 0f)), p => p.m_Definition.type = PhysicsBody.BodyType.Dynamic),
        Add<PhysicsPose>(Make("B", Vector3.zero), p => p.m_Definition.type = PhysicsBody.BodyType.Static));

    // The constraint sits on a child of pose A, found there by its Auto source; pose B is set.
    T Join<T>(PhysicsPose a, PhysicsPose b, Action<T> setFields) where T : PhysicsConstraint
    {
        var go = Make(typeof(T).Name, a.transform.position);
        go.transform.SetParent(a.transform);
        return Add<T>(go, c => { c.m_PoseB = b; setFields(c); });
    }

    static TAsset Asset<TAsset, TValue>(TValue value) where TAsset : PhysicsAssetBase<TValue>
    {
        var asset = ScriptableObject.CreateInstance<TAsset>();
        asset.value = value;
        return asset;
    }

    void Clear() => m_Objects.ForEach(UnityEngine.Object.Destroy);

    [Fact]
    public void Distance_MakesDistanceJointWithItsLengthAndLimits()
    {
        var (a, b) = Poses();
        var joint = Join<PhysicsConstraintDistance>(a, b, c => { c.m_Definition.distance = 3f; c.m_Definition.maxDistanceLimit = 5f; }).GetJoint();
        Assert.Equal((a.body, b.body, 3f, 5f), (joint.bodyA, joint.bodyB, joint.distance, joint.definition.maxDistanceLimit));
        Clear();
    }

    [Fact]
    public void Fixed_MakesFixedJointWithItsAssetsAnchor()
    {
        var (a, b) = Poses();
        var definition = PhysicsFixedJointDefinition.defaultDefinition;
        definition.localAnchorA = Offset;
        var joint = Join<PhysicsConstraintFixed>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintFixedDefinition, PhysicsFixedJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, Offset.position), (joint.definition.bodyA, joint.definition.bodyB, joint.localAnchorA.position));
        Clear();
    }

    [Fact]
    public void Hinge_MakesHingeJointWithItsLimitsAndAutoAnchorAtBodyA()
    {
        var (a, b) = Poses();
        var joint = Join<PhysicsConstraintHinge>(a, b, c => { c.m_Definition.autoAnchorB = true; c.m_Definition.lowerAngleLimit = -30f; c.m_Definition.upperAngleLimit = 60f; }).GetJoint();
        Assert.Equal((a.body, b.body, new Vector2(0f, 4f), -30f, 60f), (joint.bodyA, joint.bodyB, joint.localAnchorB.position, joint.definition.lowerAngleLimit, joint.definition.upperAngleLimit));
        Clear();
    }

    [Fact]
    public void Ignore_MakesIgnoreJointBetweenTheTwoBodies()
    {
        var (a, b) = Poses();
        var joint = Join<PhysicsConstraintIgnore>(a, b, c => { }).GetJoint();
        Assert.Equal((a.body, b.body), (joint.definition.bodyA, joint.definition.bodyB));
        Clear();
    }

    [Fact]
    public void Relative_MakesRelativeJointWithItsAssetsAnchor()
    {
        var (a, b) = Poses();
        var definition = PhysicsRelativeJointDefinition.defaultDefinition;
        definition.localAnchorB = Offset;
        var joint = Join<PhysicsConstraintRelative>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintRelativeDefinition, PhysicsRelativeJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, Offset.position), (joint.definition.bodyA, joint.definition.bodyB, joint.localAnchorB.position));
        Clear();
    }

    [Fact]
    public void Slider_WithCustomPoseA_MakesSliderJointWithItsLimits()
    {
        var (a, b) = Poses();
        var joint = Add<PhysicsConstraintSlider>(Make("Slider", Vector3.zero), c =>
        {
            c.m_Source = PhysicsConstraint.PoseSource.Custom;
            c.m_PoseA = a;
            c.m_PoseB = b;
            (c.m_Definition.lowerTranslationLimit, c.m_Definition.upperTranslationLimit) = (-1f, 2f);
        }).GetJoint();
        Assert.Equal((a.body, b.body, -1f, 2f), (joint.bodyA, joint.bodyB, joint.definition.lowerTranslationLimit, joint.definition.upperTranslationLimit));
        Clear();
    }

    [Fact]
    public void Wheel_MakesWheelJointWithItsAssetsLimit()
    {
        var (a, b) = Poses();
        var definition = PhysicsWheelJointDefinition.defaultDefinition;
        definition.upperTranslationLimit = 0.25f;
        var joint = Join<PhysicsConstraintWheel>(a, b, c => c.definitionAsset = Asset<PhysicsConstraintWheelDefinition, PhysicsWheelJointDefinition>(definition)).GetJoint();
        Assert.Equal((a.body, b.body, 0.25f), (joint.definition.bodyA, joint.definition.bodyB, joint.definition.upperTranslationLimit));
        Clear();
    }

    [Fact]
    public void Joint_ExistsOnlyWhileBothBodiesDo_AndGoesOnDisable()
    {
        var (a, b) = Poses();
        var constraint = Join<PhysicsConstraintFixed>(a, b, c => c.m_PoseB = null);
        Assert.False(constraint.hasJoint);
        constraint.poseB = b;
        constraint.Apply();
        Assert.True(constraint.hasJoint);
        b.enabled = false;
        Assert.False(constraint.hasJoint);
        b.enabled = true;
        Assert.Equal(b.body, constraint.joint.bodyB);
        var joint = constraint.joint;
        constraint.enabled = false;
        Assert.False(constraint.hasJoint || joint.isValid);
        Clear();
    }

    [Fact]
    public void ChangedSetting_RebuildsTheJoint_AndChangedAssetUpdatesIt()
    {
        var (a, b) = Poses();
        var asset = Asset<PhysicsConstraintHingeDefinition, PhysicsHingeJointDefinition>(PhysicsHingeJointDefinition.defaultDefinition);
        var hinge = Join<PhysicsConstraintHinge>(a, b, c => c.definitionAsset = asset);
        var slider = Join<PhysicsConstraintSlider>(a, b, c => { });
        var first = slider.joint;
        slider.m_Definition.upperTranslationLimit = 3f;
        slider.Apply();
        Assert.False(first.isValid);
        Assert.Equal(3f, slider.GetJoint().definition.upperTranslationLimit);
        first = hinge.joint;
        asset.value.upperAngleLimit = 90f;
        asset.NotifyChanged();
        Assert.Equal((first, 90f), (hinge.joint, hinge.GetJoint().definition.upperAngleLimit));
        ((IPhysicsRebuildable)hinge).RebuildAfterUndo();
        Assert.True(hinge.hasJoint && !first.isValid);
        Clear();
    }

    sealed class Receiver : MonoBehaviour, PhysicsConstraintCallbacks.IJointThresholdCallback
    {
        public readonly List<PhysicsConstraintCallbacks.JointThresholdEvent> events = new List<PhysicsConstraintCallbacks.JointThresholdEvent>();
        public void OnJointThreshold2D(PhysicsConstraintCallbacks.JointThresholdEvent thresholdEvent) => events.Add(thresholdEvent);
    }

    // The anchors start 4 apart, past the threshold of 1, so the first step reports it.
    [Theory]
    [InlineData(PhysicsConstraint.CallbackSourceType.Events, 1, 0)]
    [InlineData(PhysicsConstraint.CallbackSourceType.Constraint, 0, 1)]
    [InlineData(PhysicsConstraint.CallbackSourceType.Off, 0, 0)]
    public void PassedThreshold_RaisesTheEventOnTheRouteItsSourceSets(PhysicsConstraint.CallbackSourceType source, int unityEvents, int targetEvents)
    {
        var (a, b) = Poses();
        var receiver = Make("Receiver", Vector3.zero).AddComponent<Receiver>();
        var heard = new List<PhysicsConstraintCallbacks.JointThresholdEvent>();
        var constraint = Join<PhysicsConstraintFixed>(a, b, c =>
        {
            c.m_Definition.forceThreshold = 1f;
            c.m_CallbackSource = source;
            c.m_CallbackTarget = receiver;
            c.onJointThreshold.AddListener(heard.Add);
        });
        EngineLoop.FixedStep();
        Assert.Equal((unityEvents, targetEvents), (heard.Count, receiver.events.Count));
        foreach (var e in heard.Count > 0 ? heard : receiver.events)
            Assert.Equal((constraint, constraint.joint), (e.constraint, e.thresholdEvent.joint));
        Clear();
    }
}
