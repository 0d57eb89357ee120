// Stand-in for the engine's type registry, serialization helpers, sprites and the other small
// engine types that the 2D physics part calls: the registry keeps each key with its type and
// factory so an instance can be created by key; a sprite holds the physics outlines it is given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public readonly struct EntityId : IEquatable<EntityId>
    {
        readonly int m_Value;
        internal EntityId(int value) { m_Value = value; }
        public bool Equals(EntityId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => m_Value;
        public override string ToString() => m_Value.ToString();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : PropertyAttribute
    {
        public readonly float min;
        public MinAttribute(float min) { this.min = min; }
    }

    public static unsafe class TypeManagerV2
    {
        static readonly Dictionary<string, (Type type, IntPtr factory)> s_Types = new Dictionary<string, (Type, IntPtr)>();

        public static IReadOnlyCollection<string> RegisteredKeys => s_Types.Keys;

        public static IDisposable BeginRegistration(RuntimeTypeHandle registrar) => new Scope();

        public static void RegisterFactory(RuntimeTypeHandle type, string key, IntPtr factory, int flags) =>
            s_Types[key] = (Type.GetTypeFromHandle(type), factory);

        public static void RegisterType(RuntimeTypeHandle type, string key, int flags) =>
            s_Types[key] = (Type.GetTypeFromHandle(type), IntPtr.Zero);

        /// <summary>Calls the factory registered under key; a key registered without one gives null.</summary>
        public static object CreateInstance(string key) =>
            s_Types.TryGetValue(key, out var entry) && entry.factory != IntPtr.Zero ? ((delegate*<object>)entry.factory)() : null;

        sealed class Scope : IDisposable { public void Dispose() { } }
    }

    public class Sprite : Object
    {
        public List<Vector2[]> physicsOutlines { get; } = new List<Vector2[]>();
        public int GetPhysicsOutlineCount() => physicsOutlines.Count;
        public Vector2[] GetPhysicsOutline(int index) => (Vector2[])physicsOutlines[index].Clone();
    }

    public class SpriteRenderer : Component
    {
        Sprite m_Sprite;
        Events.UnityAction<SpriteRenderer> m_SpriteChanged;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; m_SpriteChanged?.Invoke(this); } }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public void RegisterSpriteChangeCallback(Events.UnityAction<SpriteRenderer> callback) => m_SpriteChanged += callback;
        public void UnregisterSpriteChangeCallback(Events.UnityAction<SpriteRenderer> callback) => m_SpriteChanged -= callback;
    }
}

namespace UnityEngine.Serialization
{
    public static class SerializationFactoryHelpers
    {
        /// <summary>Makes the slot hold a list of n default items, reusing a list already there.</summary>
        public static object EnsureListBacking<T>(ref object slot, int n)
        {
            if (!(slot is List<T> list))
                slot = list = new List<T>(n);
            list.Clear();
            for (var i = 0; i < n; i++)
                list.Add(default);
            return list;
        }

        public static object EnsureArrayBacking<T>(ref object slot, int n)
        {
            if (!(slot is T[] array) || array.Length != n)
                slot = new T[n];
            return slot;
        }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Imported by PhysicsConstraintDistance; no member of it is called.</summary>
    public static class Assert { }
}
