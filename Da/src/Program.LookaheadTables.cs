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
        internal static Tuple<Dictionary<Lookahead, int>, Lookahead[], Dictionary<Lookahead, string>> lookaheadTables { get; } =
            BuildLookaheadTables(SimpleUnionCaseReflection.AllCases<Lookahead>());
        /// <summary>
        /// ToList makes a separate copy, so changes to lookaheadList never reach indexToLookahead or the
        /// dictionaries.
        /// </summary>
        internal static List<Lookahead> lookaheadList { get; } = Program.lookaheadTables.Item2.ToList<Lookahead>();
        /// <summary>
        /// Curried setter: given an index and a kind, it replaces that slot in lookaheadList only. The array
        /// and both dictionaries keep their original values. An index outside 0 to 7 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static FSharpFunc<int, FSharpFunc<Lookahead, Unit>> setLookaheadListItem { get; } =
            FuncConvert.FromFunc<int, FSharpFunc<Lookahead, Unit>>(lk => FuncConvert.FromAction<Lookahead>(l => Program.lookaheadList[lk] = l));
        public static Dictionary<Lookahead, string> lookaheadToString => Program.lookaheadTables.Item3;
        public static Dictionary<Lookahead, int> lookaheadToIndex => Program.lookaheadTables.Item1;

        /// <summary>The same array instance as lookaheadTables' own, so a write through it is seen by both.</summary>
        public static Lookahead[] indexToLookahead => Program.lookaheadTables.Item2;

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
