/*
 * Stores a body definition as a reusable pose asset that starts from the engine's default. It also
 * names the serialized fields that the Inspector hides, so per-instance placement is not edited on
 * the shared asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.U2D.Physics.Assets
{
    [CreateAssetMenu(
        menuName = "2D/Physics (Core)/Pose/Pose Definition",
        fileName = "PhysicsPoseDefinition",
        order    = 9)]
    public sealed class PhysicsPoseDefinition : PhysicsAssetBase<PhysicsBodyDefinition>
    {
        private protected override PhysicsBodyDefinition defaultValue => PhysicsBodyDefinition.defaultDefinition;

        // Hidden Definition fields, while editing and in play mode.
        internal static readonly string[] HiddenDefinitionFields =
        {
            "m_Position",
            "m_Rotation",
        };

        /// <summary>
        /// The play-mode list adds velocities and the awake flag to the two placement fields hidden
        /// while editing.
        /// </summary>
        internal static readonly string[] HiddenPlayModeDefinitionFields =
        {
            "m_Position",
            "m_Rotation",
            "m_LinearVelocity",
            "m_AngularVelocity",
            "m_Awake",
        };

        /// <summary>
        /// Only the edit-mode list is returned here; entries are serialized field names, not
        /// property names.
        /// </summary>
        internal override IReadOnlyList<string> hiddenValueFields => HiddenDefinitionFields;
    }
}
