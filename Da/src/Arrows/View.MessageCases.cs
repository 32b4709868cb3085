/*
 * Defines the payload cases of the ExternalMessage union, where DemonstratePathImpact through
 * HoverDetailRow pass tags 7 to 12 to the base constructor and expose their value through
 * read-only properties. It also holds the state fields of DelegateCommand, LazyScenarioId and
 * ScenarioExcludedArrowsData. A static constructor in Startup.Arrows.View walks every Lookahead
 * case once and gives ArrowsAnalysisVM three lookup tables: case to display string, case to
 * position, and position to case.
 */
using static Da.Arrows.Core;
using Da.UtilFsCandidates;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Da.Arrows
{
    public static partial class View
    {
        public partial class ExternalMessage : global::System.IEquatable<ExternalMessage>, IStructuralEquatable
        {
            public partial class ToggleConnectedArrows : ExternalMessage
            {
                public int arrowId
                {
                    get
                    {
                        return _arrowId;
                    }
                }
            }

            public class DemonstratePathImpact : ExternalMessage
            {
                internal readonly int _pathIdx;

                /// <summary>
                /// Tag 7 marks this case to the base class. Each case after it takes the next
                /// number, up to 12 for HoverDetailRow.
                /// </summary>
                internal DemonstratePathImpact(int _pathIdx) : base(7)
                {
                    this._pathIdx = _pathIdx;
                }

                public int pathIdx
                {
                    get
                    {
                        return _pathIdx;
                    }
                }
            }

            public class CollapseRows : ExternalMessage
            {
                internal readonly IReadOnlyCollection<int> _rowIds;

                /// <summary>
                /// The caller's collection reference is stored without copying, so rowIds returns
                /// that same object.
                /// </summary>
                internal CollapseRows(IReadOnlyCollection<int> _rowIds) : base(8)
                {
                    this._rowIds = _rowIds;
                }

                public IReadOnlyCollection<int> rowIds
                {
                    get
                    {
                        return _rowIds;
                    }
                }
            }

            public class ExpandRows : ExternalMessage
            {
                internal readonly IReadOnlyCollection<int> _rowIds;

                internal ExpandRows(IReadOnlyCollection<int> _rowIds) : base(9)
                {
                    this._rowIds = _rowIds;
                }

                public IReadOnlyCollection<int> rowIds
                {
                    get
                    {
                        return _rowIds;
                    }
                }
            }

            public class ExpandPath : ExternalMessage
            {
                internal readonly FSharpValueOption<int> _pathIdx;

                /// <summary>
                /// ValueNone is an allowed payload, so code that handles this message must cover
                /// the case where no path index is given.
                /// </summary>
                internal ExpandPath(FSharpValueOption<int> _pathIdx) : base(10)
                {
                    this._pathIdx = _pathIdx;
                }

                public FSharpValueOption<int> pathIdx
                {
                    get
                    {
                        return _pathIdx;
                    }
                }
            }

            public class SelectRow : ExternalMessage
            {
                internal readonly FSharpValueOption<int> item;

                /// <summary>
                /// Like ExpandPath, the payload is a value option, so ValueNone can arrive here.
                /// </summary>
                internal SelectRow(FSharpValueOption<int> item) : base(11)
                {
                    this.item = item;
                }

                public FSharpValueOption<int> Item
                {
                    get
                    {
                        return item;
                    }
                }
            }

            public class HoverDetailRow : ExternalMessage
            {
                internal readonly global::System.Nullable<int> _rowId;

                /// <summary>
                /// Unlike the other optional payloads this uses Nullable, so the absent case is
                /// null rather than ValueNone.
                /// </summary>
                internal HoverDetailRow(global::System.Nullable<int> _rowId) : base(12)
                {
                    this._rowId = _rowId;
                }

                public global::System.Nullable<int> rowId
                {
                    get
                    {
                        return _rowId;
                    }
                }
            }
        }

        public partial class DelegateCommand : System.Windows.Input.ICommand
        {
            /// <summary>
            /// Evaluated with the command parameter to decide whether action may run.
            /// </summary>
            internal FSharpFunc<object, bool> canExecute;

            internal FSharpFunc<object, Unit> action;

            /// <summary>
            /// Stores EventHandler subscribers, which is the delegate type that ICommand's
            /// CanExecuteChanged uses.
            /// </summary>
            internal FSharpDelegateEvent<System.EventHandler> @event;
        }

        public partial class LazyScenarioId
        {
            internal bool isReadOnly;

            /// <summary>
            /// Starts false for every new instance.
            /// </summary>
            internal bool isDefaultCreated = false;

            internal Types.DatabaseMetadata database;

            internal View.LazyArrowsetId arrowsetId;

            /// <summary>
            /// Holds the id only when one is present and is ValueNone otherwise.
            /// </summary>
            internal FSharpValueOption<long> id;
        }

        public partial class ScenarioExcludedArrowsData
        {
            internal System.Collections.Generic.HashSet<ArrowId> arrowsToggledSinceLastAnalysis;

            /// <summary>
            /// Keyed the opposite way from arrowIdToListBoxId. A change to one map needs the
            /// matching change to the other, or lookups in the two directions will disagree.
            /// </summary>
            internal Dictionary<int, ArrowId> listBoxIdToArrowId;

            internal System.Collections.Generic.HashSet<ArrowId> excludedArrows;

            internal int initCount;

            internal Dictionary<ArrowId, int> arrowIdToListBoxId;
        }
    }
}

namespace Startup.Arrows
{
    internal static class View
    {
        internal static int initState;

        static View()
        {
            var lookaheadCases = new List<Lookahead>();
            var lookaheadToString = new Dictionary<Lookahead, string>();
            var lookaheadToIndex = new Dictionary<Lookahead, int>();

            // The order of this array sets the positions used by both index tables.
            Lookahead[] lookaheadCasesArr = SimpleUnionCaseReflection.AllCases<Lookahead>();
            // For each case at position idx, the three collections are filled together. For
            // example, the case at idx 2 maps to 2 and becomes the third list entry, so
            // indexToLookahead[2] returns it.
            SeqModule.IterateIndexed(FuncConvert.FromAction<int, Lookahead>((idx, x) =>
            {
                lookaheadCases.Add(x);
                lookaheadToString[x] = x.ToDisplayString;
                lookaheadToIndex[x] = idx;
            }), lookaheadCasesArr);

            // Rebuilds the array from the list in the same order, which keeps indexToLookahead the
            // inverse of lookaheadToIndex.
            lookaheadCasesArr = lookaheadCases.ToArray();

            Da.Arrows.View.ArrowsAnalysisVM.lookaheadToString = lookaheadToString;
            // initCount is advanced after each table is stored, so its value of 11, 12 or 13 shows
            // how many of the three assignments have finished.
            Da.Arrows.View.ArrowsAnalysisVM.initCount = 11;
            Da.Arrows.View.ArrowsAnalysisVM.lookaheadToIndex = lookaheadToIndex;
            Da.Arrows.View.ArrowsAnalysisVM.initCount = 12;
            Da.Arrows.View.ArrowsAnalysisVM.indexToLookahead = lookaheadCasesArr;
            Da.Arrows.View.ArrowsAnalysisVM.initCount = 13;
        }
    }
}
