/*
 * Serialized backing fields for callbacks, user data, the definition asset and the composite. When
 * the asset is set, it overrides m_Definition in activeDefinition, and a non-null composite
 * switches the pose into composite mode with no body.
 */
namespace Unity.U2D.Physics
{
    using Unity.U2D.Physics.Assets;
    using UnityEngine;

    public sealed partial class PhysicsPose
    {
        [SerializeField] internal PhysicsUserData m_UserData;
        [SerializeField] internal CallbackSourceType m_CallbackSource;
        [SerializeField] internal MonoBehaviour m_CallbackTarget;
        [SerializeField] internal Unity.U2D.Physics.Assets.PhysicsPoseDefinition m_DefinitionAsset;
        [SerializeField] internal PhysicsAreaComposite m_Composite;

        public Unity.U2D.Physics.Assets.PhysicsPoseDefinition definitionAsset
        {
            get => m_DefinitionAsset;
            set => m_DefinitionAsset = value;
        }
    }
}
