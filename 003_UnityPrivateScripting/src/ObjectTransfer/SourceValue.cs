/*
 * A value that a serializer reads while transferring objects: either an object (a reference or an
 * already boxed value) or a reference to a value-type item where it lies, such as an element of an
 * array or a list's storage. GetObject boxes a referenced value only when it is asked for.
 * SourceValueEnumerator is the state of one walk over a collection, advanced by the adapter's
 * MoveNextImpl.
 */
using System;
using System.Runtime.CompilerServices;

namespace Unity.Scripting.ObjectTransfer
{
    internal interface IEnumerableSourceAdapter
    {
        bool TryGetCount(SourceValue collectionValue, out int count);
        SourceValueEnumerator GetEnumerator(SourceValue collectionValue);
    }

    /// <summary>
    /// Marks an adapter whose items are TItem.
    /// </summary>
    internal interface IEnumerableSpanAccess<TItem>
    {
    }

    internal readonly ref struct SourceValue
    {
        readonly object _object;
        readonly ref byte _valueReference;

        public Type ValueType { get; }

        SourceValue(object value, ref byte valueReference, Type valueType)
        {
            _object = value;
            _valueReference = ref valueReference;
            ValueType = valueType;
        }

        public static SourceValue FromReferenceTypeOrBoxedValue(object value) => new(value, ref Unsafe.NullRef<byte>(), value?.GetType());

        /// <summary>
        /// Unsafe because the value is read where it lies when asked for: it must stay there, and
        /// hold the same item, for as long as the SourceValue is used.
        /// </summary>
        public static SourceValue UnsafeFromValueReference<T>(ref T value) => new(null, ref Unsafe.As<T, byte>(ref value), typeof(T));

        public object GetObject() => Unsafe.IsNullRef(ref _valueReference) ? _object : RuntimeHelpers.Box(ref _valueReference, ValueType.TypeHandle);
    }

    internal ref struct SourceValueEnumerator
    {
        public delegate bool MoveNextFunc(ref SourceValueEnumerator state);

        public SourceValue Collection;
        public MoveNextFunc MoveNextImpl;
        /// <summary>
        /// The collection's own enumerator when its items are not walked by index.
        /// </summary>
        public object SourceEnumerator;
        public int Index;
        public SourceValue Current;
        /// <summary>
        /// The adapter's reusable slot for value-type items taken from SourceEnumerator.
        /// </summary>
        public object ValueBox;
    }
}
