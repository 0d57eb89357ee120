// Stand-in for the engine's native containers, profiler markers and transform jobs: the
// containers keep managed storage, a marker scope does nothing, and a scheduled transform job
// runs at once on the calling thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] m_Items;

        /// <summary>
        /// The allocator and options are ignored and the array is always zeroed, unlike Unity,
        /// where UninitializedMemory leaves the contents undefined.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { m_Items = new T[length]; }

        public int Length => m_Items?.Length ?? 0;
        public bool IsCreated => m_Items != null;
        public T this[int index] { get => m_Items[index]; set => m_Items[index] = value; }
        public T[] ToArray() => (T[])m_Items.Clone();
        public Span<T> AsSpan() => m_Items;
        public ReadOnlySpan<T> AsReadOnlySpan() => m_Items;
        public static implicit operator Span<T>(NativeArray<T> array) => array.m_Items;
        public void Dispose() => m_Items = null;
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Items ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        List<T> m_Items;

        public NativeList(Allocator allocator) { m_Items = new List<T>(); }

        public int Length => m_Items?.Count ?? 0;
        public bool IsCreated => m_Items != null;
        public bool IsEmpty => Length == 0;
        public T this[int index] { get => m_Items[index]; set => m_Items[index] = value; }
        public void Add(T item) => m_Items.Add(item);
        public void AddRange(NativeArray<T> items) => m_Items.AddRange(items.m_Items);
        public void Clear() => m_Items.Clear();
        /// <summary>
        /// Returns a copy of the items, unlike Unity, where AsArray gives an array that aliases the
        /// list's memory. Writes to the result here do not reach the list.
        /// </summary>
        public NativeArray<T> AsArray() => new NativeArray<T> { m_Items = m_Items.ToArray() };
        public ReadOnlySpan<T> AsReadOnlySpan() => CollectionsMarshal.AsSpan(m_Items);
        public NativeArray<T> ToArray(Allocator allocator) => new NativeArray<T> { m_Items = m_Items.ToArray() };
        public void Dispose() => m_Items = null;
        public IEnumerator<T> GetEnumerator() => m_Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeHashSet<T> : IDisposable where T : unmanaged, IEquatable<T>
    {
        HashSet<T> m_Items;

        public NativeHashSet(int capacity, Allocator allocator) { m_Items = new HashSet<T>(capacity); }

        public bool IsCreated => m_Items != null;
        public bool Add(T item) => m_Items.Add(item);
        public void Dispose() => m_Items = null;
    }
}

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }
        public AutoScope Auto() => default;
        public readonly struct AutoScope : IDisposable { public void Dispose() { } }
    }
}

namespace Unity.Mathematics
{
    /// <summary>Imported by two areas; no member of it is called.</summary>
    public static class math { }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete() { }
    }
}

namespace UnityEngine.Jobs
{
    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public struct TransformAccess
    {
        readonly Transform m_Transform;

        internal TransformAccess(Transform transform) { m_Transform = transform; }

        public bool isValid => m_Transform != null;
        public Vector3 localPosition { get => m_Transform.localPosition; set => m_Transform.localPosition = value; }
        public Quaternion localRotation { get => m_Transform.localRotation; set => m_Transform.localRotation = value; }
        public Vector3 localScale { get => m_Transform.localScale; set => m_Transform.localScale = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> m_Transforms;

        public TransformAccessArray(IEnumerable<Transform> transforms) { m_Transforms = new List<Transform>(transforms); }

        public int length => m_Transforms?.Count ?? 0;
        public bool isCreated => m_Transforms != null;
        public Transform this[int index] => m_Transforms[index];
        public void Add(Transform transform) => m_Transforms.Add(transform);
        public void Dispose() => m_Transforms = null;
    }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>
        /// Runs Execute for every transform at once, on the calling thread and in index order,
        /// unlike Unity, which schedules the work on worker threads. The returned handle's Complete
        /// does nothing.
        /// </summary>
        public static Unity.Jobs.JobHandle Schedule<T>(this T job, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
        {
            for (var i = 0; i < transforms.length; i++)
                job.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
