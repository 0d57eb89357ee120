/*
 * Adapts a reference-type collection of TItem to the ObjectTransfer enumeration interfaces
 * serializers use. The static constructor decides once per closed type: exact TItem[] and
 * List<TItem> get a count delegate and a span accessor, other collections get a count delegate
 * only if they implement ICollection<TItem>. GetEnumerator builds a SourceValueEnumerator whose
 * MoveNext walks the span by index when there is an accessor. Otherwise it drives the collection's
 * own IEnumerator<TItem>, reusing one box for value-type items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Unity.Scripting.ObjectTransfer;

namespace Unity.Private.Scripting.ObjectTransfer
{
    /// <summary>
    /// The Interfaces annotation keeps TCollection's interface list visible to GetInterfaces in the
    /// static constructor under trimming.
    /// </summary>
    class EnumerableClassSourceAdapter<
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.Interfaces)] TCollection,
        TItem>
        : IEnumerableSourceAdapter, IEnumerableSpanAccess<TItem>
        where TCollection : class, IEnumerable<TItem>
    {
        private interface ISpanAccessor
        {
            Span<TItem> GetSpan(TCollection collection);
        }

        /// <summary>
        /// Heap slot holding the current value-type item from an enumerator, so a SourceValue can
        /// point at it instead of boxing every item.
        /// </summary>
        private class ValueBox
        {
            internal required TItem _value;
        }

        private class ArraySpanAccessor : ISpanAccessor
        {
            public Span<TItem> GetSpan(TCollection collection)
            {
                return (collection as TItem[]).AsSpan();
            }
        }

        /// <summary>
        /// The span covers the list's backing storage up to Count and is fetched again on each
        /// MoveNext, so it reflects the list at that moment.
        /// </summary>
        private class ListSpanAccessor : ISpanAccessor
        {
            public Span<TItem> GetSpan(TCollection collection)
            {
                return CollectionsMarshal.AsSpan(collection as List<TItem>);
            }
        }

        private static readonly bool _itemIsValueType;
        private static readonly Func<TCollection, int> _getCountAccessor;
        private static readonly ISpanAccessor _getSpanAccessor;

        static EnumerableClassSourceAdapter()
        {
            _itemIsValueType = typeof(TItem).IsValueType;

            // Arrays and lists are checked by exact type first; they also get direct span access.
            if (typeof(TCollection) == typeof(TItem[]))
            {
                _getCountAccessor = (c) => (c as TItem[]).Length;
                _getSpanAccessor = new ArraySpanAccessor();
            }
            else if (typeof(TCollection) == typeof(List<TItem>))
            {
                _getCountAccessor = (c) => (c as List<TItem>).Count;
                _getSpanAccessor = new ListSpanAccessor();
            }
            else
            {
                // Only ICollection<TItem> supplies a count; a collection that is merely
                // IEnumerable<TItem> leaves the delegate null, and TryGetCount then returns false.
                foreach (var interfaceType in typeof(TCollection).GetInterfaces())
                    if (interfaceType == typeof(ICollection<TItem>))
                    {
                        _getCountAccessor = (c) => (c as ICollection<TItem>).Count;
                        break;
                    }
            }
        }

        public bool TryGetCount(SourceValue collectionValue, out int count)
        {
            // A null or mismatched object fails the cast and reports a count of -1.
            var collection = collectionValue.GetObject() as TCollection;
            if (collection != null && _getCountAccessor != null)
            {
                count = _getCountAccessor(collection);
                return true;
            }

            count = -1;
            return false;
        }

        public SourceValueEnumerator GetEnumerator(SourceValue collectionValue)
        {
            var collection = collectionValue.GetObject() as TCollection;
            if (collection != null)
            {
                // Span-backed collections get no IEnumerator; Index starts at -1 so the first
                // MoveNext pre-increments it to 0.
                return new SourceValueEnumerator
                {
                    Collection = collectionValue,
                    MoveNextImpl = MoveNext,
                    SourceEnumerator = _getSpanAccessor == null ? collection.GetEnumerator() : null,
                    Index = -1,
                };
            }

            throw new InvalidOperationException($"Expected collection of type {typeof(TCollection)}, got {collectionValue.ValueType}");
        }

        private static bool MoveNext(ref SourceValueEnumerator state)
        {
            if (_getSpanAccessor != null)
            {
                var span = _getSpanAccessor.GetSpan(state.Collection.GetObject() as TCollection);
                // Example: for three items Index goes 0, 1, 2 with true, then 3 with false, and
                // keeps growing on further calls.
                var index = ++state.Index;
                if (index < span.Length)
                {
                    // Value-type items are referenced in place in the array or list storage, while
                    // reference items are passed as the object itself.
                    state.Current = _itemIsValueType
                        ? SourceValue.UnsafeFromValueReference(ref span[index])
                        : SourceValue.FromReferenceTypeOrBoxedValue(span[index]);
                    return true;
                }
                return false;
            }

            var sourceEnumerator = (IEnumerator<TItem>)state.SourceEnumerator;
            if (sourceEnumerator.MoveNext())
            {
                if (_itemIsValueType)
                {
                    // keep the box to reuse on each iteration to avoid generating a new one for every value serialized
                    var valueBox = state.ValueBox as ValueBox;
                    if (valueBox == null)
                    {
                        valueBox = new ValueBox { _value = sourceEnumerator.Current };
                        state.ValueBox = valueBox;
                    }
                    else
                    {
                        valueBox._value = sourceEnumerator.Current;
                    }

                    // Current points into the shared box, so it holds only until the next MoveNext
                    // overwrites _value.
                    state.Current = SourceValue.UnsafeFromValueReference<TItem>(ref valueBox._value);
                }
                else
                {
                    state.Current = SourceValue.FromReferenceTypeOrBoxedValue(sourceEnumerator.Current);
                }

                return true;
            }

            return false;
        }
    }
}
