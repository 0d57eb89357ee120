/*
 * Holds a serialized 2D pose with a uniform scale and a scale-radius flag, and turns them into a
 * matrix for placing geometry. Validate repairs deserialized values: a zero-length rotation
 * becomes identity, an invalid non-zero rotation is normalized, and a negative scale is clamped to
 * zero.
 */
using System;
using UnityEngine;

namespace Unity.U2D.Physics
{
    [Serializable]
    public struct PhysicsCompoundTransform
    {
        [SerializeField]
        internal PhysicsTransform m_Transform;
        [SerializeField, Min(0f)]
        internal float m_Scale;
        [SerializeField]
        internal bool m_ScaleRadius;

        internal void Validate()
        {
            var rotation = m_Transform.rotation;
            // A zero-length direction cannot be normalized, so that case falls back to identity
            // instead.
            if (rotation.direction.sqrMagnitude > 0f)
            {
                if (!rotation.isValid)
                    m_Transform.rotation = rotation.Normalized();
            }
            else
            {
                m_Transform.rotation = PhysicsRotate.identity;
            }

            if (m_Scale < 0f)
                m_Scale = 0f;
        }

        /// <summary>
        /// Identity pose with unit scale; a zeroed default struct would instead have scale 0.
        /// </summary>
        public static PhysicsCompoundTransform defaultValue => new() { m_Transform = PhysicsTransform.identity, m_Scale = 1f, m_ScaleRadius = true };

        public PhysicsTransform transform { readonly get => m_Transform; set => m_Transform = value; }
        /// <summary>
        /// Negative values clamp to zero here as in Validate; for example, -2 is stored as 0.
        /// </summary>
        public float scale { readonly get => m_Scale; set => m_Scale = Mathf.Max(value, 0f); }
        public bool scaleRadius { readonly get => m_ScaleRadius; set => m_ScaleRadius = value; }

        /// <summary>
        /// Rotation is about Z only and the Z scale stays 1, so the matrix acts in the XY plane.
        /// </summary>
        public readonly Matrix4x4 matrix => Matrix4x4.TRS(new Vector3(m_Transform.position.x, m_Transform.position.y, 0f), Quaternion.Euler(0f, 0f, m_Transform.rotation.degrees), new Vector3(m_Scale, m_Scale, 1f));
    }
}
