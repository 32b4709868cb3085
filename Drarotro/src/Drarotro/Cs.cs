using System;
using System.Collections.Generic;
using System.Threading;

namespace Drarotro.Cs
{
    /// <summary>
    /// Activity IDs and names found across files, each (ID, name) pair with the number of
    /// projects it was found in. One set is filled per worker; the sets are merged afterwards.
    /// </summary>
    public sealed class ActivityStringsSet
    {
        internal readonly Dictionary<Tuple<string, string>, int> counts = new Dictionary<Tuple<string, string>, int>();

        /// <summary>Counts the pair once more (once a project that has it).</summary>
        public void Add(string activityId, string name)
        {
            var key = Tuple.Create(activityId, name);
            int count;
            counts.TryGetValue(key, out count);
            counts[key] = count + 1;
        }

        /// <summary>Adds the other set's pairs and counts.</summary>
        public void AddRange(ActivityStringsSet other)
        {
            foreach (KeyValuePair<Tuple<string, string>, int> entry in other.counts)
            {
                int count;
                counts.TryGetValue(entry.Key, out count);
                counts[entry.Key] = count + entry.Value;
            }
        }

        /// <summary>The pairs sorted by activity ID, then name.</summary>
        public ActivityStringsSortedList BuildSortedList(CancellationToken token)
        {
            var ids = new string[counts.Count];
            var names = new string[counts.Count];
            var numbers = new int[counts.Count];
            int i = 0;
            foreach (KeyValuePair<Tuple<string, string>, int> entry in counts)
            {
                ids[i] = entry.Key.Item1;
                names[i] = entry.Key.Item2;
                numbers[i] = entry.Value;
                i++;
            }
            token.ThrowIfCancellationRequested();
            var order = new int[ids.Length];
            for (i = 0; i < order.Length; i++)
                order[i] = i;
            Array.Sort(order, (a, b) =>
            {
                int c = string.CompareOrdinal(ids[a], ids[b]);
                return c != 0 ? c : string.CompareOrdinal(names[a], names[b]);
            });
            return new ActivityStringsSortedList(ids, names, numbers, order);
        }
    }

    /// <summary>
    /// The pairs of an ActivityStringsSet in ID order. An entry's index (its row id in the
    /// milestones table) stays what it was in the set's arrays; OrderedIndices gives the order.
    /// </summary>
    public sealed class ActivityStringsSortedList
    {
        internal readonly string[] ids;
        internal readonly string[] names;
        internal readonly int[] counts;
        internal readonly int[] order;

        internal ActivityStringsSortedList(string[] ids, string[] names, int[] counts, int[] order)
        {
            this.ids = ids;
            this.names = names;
            this.counts = counts;
            this.order = order;
        }

        public int Count => order.Length;

        public IEnumerable<int> OrderedIndices => order;

        public string ActivityId(int index) => ids[index];

        public string Name(int index) => names[index];

        /// <summary>The number of projects the entry was found in.</summary>
        public int NumProjects(int index) => counts[index];

        /// <summary>The entry's activity ID, as a string of its own.</summary>
        public string AllocateActivityId(int index) => new string(ids[index].AsSpan());

        /// <summary>Fills output with the entries, in order, whose ID or name holds the text (case aside); all of them for empty text.</summary>
        public void Search(string text, List<int> output)
        {
            foreach (int index in order)
            {
                if (string.IsNullOrEmpty(text)
                    || ids[index].Contains(text, StringComparison.OrdinalIgnoreCase)
                    || names[index].Contains(text, StringComparison.OrdinalIgnoreCase))
                    output.Add(index);
            }
        }
    }

    /// <summary>The activity IDs chosen for a catalog.</summary>
    public sealed class ActivityIdSet
    {
        internal readonly HashSet<string> ids = new HashSet<string>(StringComparer.Ordinal);

        public void Add(ReadOnlySpan<char> activityId) => ids.Add(activityId.Trim().ToString());

        public bool Contains(string activityId) => ids.Contains(activityId);
    }

    /// <summary>
    /// Byte strings numbered in the order they were first added: a string's index never changes,
    /// so indices handed out stay valid while the set grows.
    /// </summary>
    public sealed class ByteStringSet2
    {
        internal readonly Dictionary<byte[], int> indexes = new Dictionary<byte[], int>(ByteStringSet.Comparer.Instance);
        internal readonly List<byte[]> strings = new List<byte[]>();

        public int Count => strings.Count;

        public byte[] this[int index] => strings[index];

        /// <summary>The string's index, added when new.</summary>
        public int GetOrAdd(byte[] value)
        {
            int index;
            if (!indexes.TryGetValue(value, out index))
            {
                index = strings.Count;
                indexes.Add(value, index);
                strings.Add(value);
            }
            return index;
        }

        /// <summary>Adds the other set's strings; mapping[i] becomes the index here of the other's string i.</summary>
        public void GetOrAdd(ByteStringSet2 other, int[] mapping)
        {
            for (int i = 0; i < other.strings.Count; i++)
                mapping[i] = GetOrAdd(other.strings[i]);
        }
    }
}
