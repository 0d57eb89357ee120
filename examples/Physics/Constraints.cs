// The constraints' scene: a dynamic pose that falls and a static pose below it, joined by each
// constraint kind with its definition set inline or from an asset; one constraint lacks its
// second pose, one raises threshold events, and the shared rebuild and disable work is shown.
using System;
using Unity.U2D.Physics;
using Unity.U2D.Physics.Assets;
using UnityEngine;
using UnityEngine.LowLevelPhysics2D;

static partial class Program
{
    static void RunConstraints()
    {
        Console.WriteLine("-- Constraints --");
        var swing = Pose("Swing", new Vector3(0f, 4f, 0f), PhysicsBody.BodyType.Dynamic);
        var anchor = Pose("Anchor", Vector3.zero, PhysicsBody.BodyType.Static);
        // Overlapping circle areas on both poses count their contacts, which the ignore joint stops.
        int contacts = 0;
        Add<PhysicsAreaCircle>(anchor.gameObject, c => c.m_Geometry.radius = 2.5f);
        Add<PhysicsAreaCircle>(swing.gameObject, c =>
        {
            c.m_Geometry.radius = 2.5f;
            c.m_CallbackSource = PhysicsArea.CallbackSourceType.Events;
            c.onContactBegin.AddListener(_ => contacts++);
        });
        var offset = new PhysicsTransform { position = new Vector2(0.5f, 0f), rotation = PhysicsRotate.identity };

        // Each constraint sits on a child of the swing, so its Auto source finds pose A in the
        // parents; pose B is set as a scene would.
        T Join<T>(string name, Action<T> setFields) where T : PhysicsConstraint
        {
            var go = Make(name, swing.transform.position);
            go.transform.SetParent(swing.transform);
            return Add<T>(go, c => { c.m_PoseB = anchor; setFields(c); });
        }

        // The distance constraint routes threshold events to its UnityEvent.
        int thresholds = 0;
        var distance = Join<PhysicsConstraintDistance>("Distance", c =>
        {
            c.m_Definition.distance = 4f;
            c.m_Definition.maxDistanceLimit = 6f;
            c.m_Definition.forceThreshold = 0.05f;
            c.m_CallbackSource = PhysicsConstraint.CallbackSourceType.Events;
            c.onJointThreshold.AddListener(e => { if (thresholds++ == 0) Console.WriteLine($"Threshold event from {e.constraint.name}: {e.thresholdEvent.joint} at y = {swing.transform.position.y:0.###}"); });
        });
        var fixedJoint = Join<PhysicsConstraintFixed>("Fixed", c => c.m_Definition.localAnchorA = offset);
        // The hinge takes its definition from an asset, anchor B placed at anchor A.
        var hingeAsset = ScriptableObject.CreateInstance<PhysicsConstraintHingeDefinition>();
        hingeAsset.value = PhysicsHingeJointDefinition.defaultDefinition;
        hingeAsset.value.autoAnchorB = true;
        hingeAsset.value.lowerAngleLimit = -45f;
        hingeAsset.value.upperAngleLimit = 45f;
        var hinge = Join<PhysicsConstraintHinge>("Hinge", c => c.definitionAsset = hingeAsset);
        var ignore = Join<PhysicsConstraintIgnore>("Ignore", c => { });
        var relative = Join<PhysicsConstraintRelative>("Relative", c => c.m_Definition.localAnchorB = offset);
        // The slider names its pose A directly (Custom source) on an object of its own.
        var slider = Add<PhysicsConstraintSlider>(Make("Slider", Vector3.zero), c =>
        {
            c.m_Source = PhysicsConstraint.PoseSource.Custom;
            c.m_PoseA = swing;
            c.m_PoseB = anchor;
            c.m_Definition.lowerTranslationLimit = -1f;
            c.m_Definition.upperTranslationLimit = 2f;
        });
        var wheelAsset = ScriptableObject.CreateInstance<PhysicsConstraintWheelDefinition>();
        wheelAsset.value = PhysicsWheelJointDefinition.defaultDefinition;
        wheelAsset.value.upperTranslationLimit = 0.25f;
        var wheel = Join<PhysicsConstraintWheel>("Wheel", c => c.definitionAsset = wheelAsset);
        // Left without its second pose, this one makes no joint.
        var loose = Join<PhysicsConstraintWheel>("Loose wheel", c => c.m_PoseB = null);

        PhysicsConstraint[] all = { distance, fixedJoint, hinge, ignore, relative, slider, wheel, loose };
        Console.WriteLine($"Distance found pose A {distance.resolvedPoseA.name} (body {swing.body}) and pose B {distance.resolvedPoseB.name} (body {anchor.body})");
        EngineLoop.Run(10);
        foreach (var constraint in all)
            Console.WriteLine(Describe(constraint));
        Console.WriteLine($"Threshold events: {thresholds}; contacts between the ignored pair: {contacts}");

        // A changed asset is applied to the live joint; a changed setting, pose or body rebuilds it.
        hingeAsset.value.upperAngleLimit = 90f;
        hingeAsset.NotifyChanged();
        Console.WriteLine($"Hinge asset changed: {Describe(hinge)}");
        fixedJoint.m_Definition.localAnchorA.position = new Vector2(0f, 1f);
        fixedJoint.Apply();
        Console.WriteLine($"Fixed anchor set and applied: {Describe(fixedJoint)}");
        loose.poseB = anchor;
        ((IPhysicsRebuildable)loose).RebuildAfterUndo();
        Console.WriteLine($"Loose wheel given pose B and rebuilt: {Describe(loose)}");
        anchor.enabled = false;
        Console.WriteLine($"Anchor pose disabled: relative has joint {relative.hasJoint}");
        anchor.enabled = true;
        Console.WriteLine($"Anchor pose enabled: {Describe(relative)}");

        // Disabling a constraint destroys its joint; without the ignore joint the areas touch.
        foreach (var constraint in all)
            constraint.enabled = false;
        EngineLoop.Run(1);
        Console.WriteLine($"Constraints disabled: joints left {Array.FindAll(all, c => c.hasJoint).Length}, contacts {contacts}");
        swing.gameObject.SetActive(false);
        anchor.gameObject.SetActive(false);
        slider.gameObject.SetActive(false);
    }

    // The joint's kind, bodies and anchors, then the settings its typed definition holds.
    static string Describe(PhysicsConstraint constraint)
    {
        var joint = constraint.joint;
        if (!joint.isValid)
            return $"{constraint.name}: no joint";
        var text = $"{constraint.name}: {joint} {joint.bodyA}-{joint.bodyB}";
        if (constraint.hasAnchors)
            text += $" anchors {Format(joint.localAnchorA.position)} {Format(joint.localAnchorB.position)}";
        return text + constraint switch
        {
            PhysicsConstraintDistance d => $", distance {d.GetJoint().distance:0.###}, limits {d.GetJoint().definition.minDistanceLimit}..{d.GetJoint().definition.maxDistanceLimit}, threshold {d.GetJoint().definition.forceThreshold}",
            PhysicsConstraintHinge h => $", angle limits {h.GetJoint().definition.lowerAngleLimit}..{h.GetJoint().definition.upperAngleLimit}",
            PhysicsConstraintSlider s => $", translation limits {s.GetJoint().definition.lowerTranslationLimit}..{s.GetJoint().definition.upperTranslationLimit}",
            PhysicsConstraintWheel w => $", translation limits {w.GetJoint().definition.lowerTranslationLimit}..{w.GetJoint().definition.upperTranslationLimit}",
            _ => ""
        };
    }
}
