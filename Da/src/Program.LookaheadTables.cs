using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Microsoft.FSharp.Core;
using Da.UtilFsCandidates;
using Lookahead = Da.Arrows.Core.Lookahead;

namespace Da {
    public static partial class Program {
        /// <summary>
        /// The cases' order fixes each kind's index, e.g. Weeks2 is 0. Reordering
        /// changes every stored index.
        /// </summary>
        internal static Tuple<Dictionary<Lookahead, int>, Lookahead[], Dictionary<Lookahead, string>> hha { get; } =
            BuildLookaheadTables(SimpleUnionCaseReflection.AllCases<Lookahead>());
        /// <summary>
        /// ToList makes a separate copy, so changes to hhb never reach indexToLookahead or the
        /// dictionaries.
        /// </summary>
        internal static List<Lookahead> hhb { get; } = Program.hha.Item2.ToList<Lookahead>();
        internal static Dictionary<Lookahead, string> hhc => Program.hha.Item3;
        internal static Dictionary<Lookahead, int> hhd => Program.hha.Item1;
        internal static Lookahead[] hhe => Program.hha.Item2;
        /// <summary>
        /// Curried setter: given an index and a kind, it replaces that slot in hhb only. The array
        /// and both dictionaries keep their original values. An index outside 0 to 7 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static FSharpFunc<int, FSharpFunc<Lookahead, Unit>> hhf { get; } =
            FuncConvert.FromFunc<int, FSharpFunc<Lookahead, Unit>>(lk => FuncConvert.FromAction<Lookahead>(l => Program.hhb[lk] = l));
        /// <summary>
        /// hhe, hhg and indexToLookahead all return the same array instance, so writing through one
        /// is seen by all.
        /// </summary>
        internal static Lookahead[] hhg => Program.hha.Item2;
        public static Dictionary<Lookahead, string> lookaheadToString => Program.hha.Item3;
        public static Dictionary<Lookahead, int> lookaheadToIndex => Program.hha.Item1;

        public static Lookahead[] indexToLookahead => Program.hha.Item2;

        /// <summary>
        /// A duplicate item keeps its last index in the dictionary while the array holds both.
        /// </summary>
        private static Tuple<Dictionary<Lookahead, int>, Lookahead[], Dictionary<Lookahead, string>> BuildLookaheadTables(Lookahead[] items) {
            var toIndex = new Dictionary<Lookahead, int>();
            var toString = new Dictionary<Lookahead, string>();
            for (int i = 0; i < items.Length; i++) {
                toIndex[items[i]] = i;
                toString[items[i]] = items[i].ToDisplayString;
            }
            return Tuple.Create(toIndex, items, toString);
        }
    }
}
