using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace UtilFs.Collections
{
    /// <summary>
    /// An array indexed by an id (activity, relationship, calendar...). Two instances are equal
    /// when their elements are, compared with the comparer that the caller hands in.
    /// </summary>
    [Serializable]
    public sealed class TypedIndexArray<T> : IStructuralEquatable
    {
        public T[] rawArrayUnsafe;

        public TypedIndexArray(T[] array)
        {
            rawArrayUnsafe = array;
        }

        public static readonly TypedIndexArray<T> Empty = new TypedIndexArray<T>(System.Array.Empty<T>());

        public T this[int index]
        {
            get => rawArrayUnsafe[index];
            set => rawArrayUnsafe[index] = value;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (!(obj is TypedIndexArray<T> other)) return false;
            T[] xs = rawArrayUnsafe, ys = other.rawArrayUnsafe;
            if (xs.Length != ys.Length) return false;
            for (int i = 0; i < xs.Length; i++)
            {
                if (!comp.Equals(xs[i], ys[i])) return false;
            }
            return true;
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            foreach (T x in rawArrayUnsafe)
            {
                num = -1640531527 + (comp.GetHashCode(x) + ((num << 6) + (num >> 2)));
            }
            return num;
        }

        public override bool Equals(object obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Read-only view of an id-indexed buffer.
    /// </summary>
    [Serializable]
    public readonly struct TypedIndexReadOnlyMemory<T>
    {
        public readonly ReadOnlyMemory<T> rawMemoryUnsafe;

        public TypedIndexReadOnlyMemory(ReadOnlyMemory<T> memory)
        {
            rawMemoryUnsafe = memory;
        }
    }

    public static partial class Temporary
    {
        /// <summary>
        /// Copies every element of source into destination, which must be at least as long.
        /// </summary>
        public static void Instance__CopyTo<T>(TypedIndexArray<T> source, TypedIndexArray<T> destination) =>
            source.rawArrayUnsafe.AsSpan().CopyTo(destination.rawArrayUnsafe);

        public static void jv<T>(TypedIndexArray<T> source, TypedIndexArray<T> destination) => Instance__CopyTo(source, destination);
    }

    public static partial class Array
    {
        /// <summary>
        /// Keeps the ValueSome results of f, in order.
        /// </summary>
        public static U[] choosev<T, U>(FSharpFunc<T, FSharpValueOption<U>> f, T[] array)
        {
            var res = new List<U>(array.Length);
            foreach (T x in array)
            {
                FSharpValueOption<U> r = f.Invoke(x);
                if (r.IsSome) res.Add(r.Value);
            }
            return res.ToArray();
        }

        public static FSharpValueOption<T> tryFindv<T>(FSharpFunc<T, bool> predicate, T[] array)
        {
            foreach (T x in array)
            {
                if (predicate.Invoke(x)) return FSharpValueOption<T>.NewValueSome(x);
            }
            return FSharpValueOption<T>.ValueNone;
        }

        /// <summary>
        /// ValueNone for an index outside the array.
        /// </summary>
        public static FSharpValueOption<T> tryItemv<T>(int index, T[] array) =>
            index >= 0 && index < array.Length ? FSharpValueOption<T>.NewValueSome(array[index]) : FSharpValueOption<T>.ValueNone;
    }

    public static partial class TIArray
    {
        /// <summary>A new array with the same elements (a shallow copy).</summary>
        public static TypedIndexArray<T> copy<T>(TypedIndexArray<T> array) => new TypedIndexArray<T>((T[])array.rawArrayUnsafe.Clone());
    }

    public static partial class Seq
    {
        /// <summary>
        /// A later element with the same key replaces the earlier one.
        /// </summary>
        public static Dictionary<K, V> toDictionary<T, K, V>(FSharpFunc<T, Tuple<K, V>> f, IEnumerable<T> source)
        {
            var d = new Dictionary<K, V>();
            foreach (T x in source)
            {
                Tuple<K, V> kv = f.Invoke(x);
                d[kv.Item1] = kv.Item2;
            }
            return d;
        }
    }

    public static partial class ResizeArray
    {
        /// <summary>
        /// Sorts the list in place by key; elements with equal keys keep their order.
        /// </summary>
        public static void sortBy<T, K>(FSharpFunc<T, K> projection, List<T> list)
        {
            T[] sorted = list.OrderBy(projection.Invoke, LanguagePrimitives.FastGenericComparer<K>()).ToArray();
            list.Clear();
            list.AddRange(sorted);
        }
    }

    public static partial class DictionaryExtensions
    {
        public static FSharpValueOption<V> TryGet<K, V>(this IReadOnlyDictionary<K, V> dict, K key) => General.tryGetValue(dict, key);

        /// <summary>
        /// The values stored under key, or ValueNone when there are none.
        /// </summary>
        public static FSharpValueOption<IReadOnlyCollection<V>> getOrNone<K, V>(this IReadOnlyDictionary<K, IReadOnlyCollection<V>> dict, K key) =>
            General.tryGetValue(dict, key);
    }
}
