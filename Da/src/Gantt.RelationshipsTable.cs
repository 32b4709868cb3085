/*
 * Builds the rows of a relationships table for one selected activity, listing either its
 * predecessors or its successors, and mirrors those rows into a slim Gantt view. UpdateDataset
 * must supply the partitioned dataset before rows can be built. SetRowsForSelectedActivity then
 * sorts the activity's relationships by topological ordinal and turns each into a row id whose
 * sign marks the first relationship to each linked activity, plus an int.MinValue row.
 * UpdateGanttSlimControlRows reads those ids back in table order and maps them to activity ids or
 * WBS row ids, keeping the same sign convention. Table columns compare by kind and wrapped item.
 */
using System;
using System.Collections.Generic;
using static Da.Arrows.Core;
using Microsoft.FSharp.Core;
using static Da.ScheduleCaching;
using static Da.Simulation;
using static Da.Types;

namespace Da
{
    public static partial class Gantt
    {
        /// <summary>
        /// Produces a two-digit day, abbreviated month name, two-digit year, then 24-hour hour and
        /// minute; no culture is passed, so the month name follows the current culture.
        /// </summary>
        private static readonly Func<DateTime, string> dateStrFormat = dateTime => dateTime.ToString("dd-MMM-yy HH:mm");

        public abstract partial class RelationshipsTableColumn : IEquatable<RelationshipsTableColumn>
        {
            /// <summary>
            /// Two columns are equal only when they are the same one of the three kinds and their
            /// items are equal. A PredecessorActivity and a SuccessorActivity wrapping the same
            /// ActivityColumnKind are therefore different. Instances of any other subclass fall to
            /// the default branch and equal nothing, not even themselves.
            /// </summary>
            public bool Equals(RelationshipsTableColumn obj)
            {
                if (obj is null)
                    return false;
                switch (this)
                {
                    case SuccessorActivity successor:
                        return obj is SuccessorActivity otherSuccessor && successor.item.Equals(otherSuccessor.item);
                    case PredecessorActivity predecessor:
                        return obj is PredecessorActivity otherPredecessor && predecessor.item.Equals(otherPredecessor.item);
                    case Relationship relationship:
                        return obj is Relationship otherRelationship && relationship.item.Equals(otherRelationship.item);
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Sealed, so subclasses cannot bypass the typed overload; null or any object that is
            /// not a column yields false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is RelationshipsTableColumn column && Equals(column);
            }

            public class Relationship : RelationshipsTableColumn
            {
                internal readonly RelationshipColumnKind item;

                internal Relationship(RelationshipColumnKind item)
                {
                    this.item = item;
                }

                public RelationshipColumnKind Item => item;
            }

            /// <summary>
            /// Shares ActivityColumnKind with SuccessorActivity but stays a distinct key because
            /// equality also checks the subclass.
            /// </summary>
            public class PredecessorActivity : RelationshipsTableColumn
            {
                internal readonly ActivityColumnKind item;

                internal PredecessorActivity(ActivityColumnKind item)
                {
                    this.item = item;
                }

                public ActivityColumnKind Item => item;
            }

            public class SuccessorActivity : RelationshipsTableColumn
            {
                internal readonly ActivityColumnKind item;

                internal SuccessorActivity(ActivityColumnKind item)
                {
                    this.item = item;
                }

                public ActivityColumnKind Item => item;
            }
        }

        /// maintains/mutates data associated with one particular visual construction of the relationship table
        /// ie: some reltab may show activity X's successors, another may show the same's predecessors
        public partial class RelationshipsTableManager : Controls.ISuperGridBoxDataSource
        {
            /// <summary>
            /// Supplies flattenedActivityRowIds and activityRowSegments for WBS mode; it starts as
            /// the empty tree, so WBS-mode lookups need it to cover every activity id that reaches
            /// UpdateGanttSlimControlRows.
            /// </summary>
            internal GanttWbsActivityUnificationTree wbsUnificationTree;
            /// <summary>
            /// Selects which relationship arrays are read and where the int.MinValue row sits: last
            /// for predecessors, first for successors.
            /// </summary>
            internal bool isShowingPreds;
            internal ScheduleInputsOutputsCache inputsOutputsCache;
            internal Views.GanttSlimController ganttSlimController;
            internal Controls.SuperGridBoxController controller;

            // - rows/cols handling
            internal List<RelationshipsTableColumn> columns = new List<RelationshipsTableColumn>();
            /// <summary>
            /// Keyed by column, so lookups rely on the value-based Equals above: two separately
            /// built columns of the same kind and item reach the same entry.
            /// </summary>
            internal Dictionary<RelationshipsTableColumn, object> columnIdLookup = new Dictionary<RelationshipsTableColumn, object>();

            /// <summary>
            /// Reused on every call to hold a sortable copy of the selected activity's
            /// relationships.
            /// </summary>
            internal List<UnifiedRel> relsSortBuf = new List<UnifiedRel>();
            internal List<Controls.SuperListBoxItem> controllerRowsBuf = new List<Controls.SuperListBoxItem>();
            internal List<Controls.SuperGridBoxColumn> controllerColumnsBuf = new List<Controls.SuperGridBoxColumn>();
            internal List<Controls.SuperGridBoxCell> cellBuffer = new List<Controls.SuperGridBoxCell>();

            // - scratchpads
            internal HashSet<int> actIdGrouper = new HashSet<int>();
            /// <summary>
            /// Collects the translated ids handed to the slim Gantt controller.
            /// </summary>
            internal List<int> intBuffer = new List<int>();
            /// <summary>
            /// Receives the row ids read back from the relationships table, in display order.
            /// </summary>
            internal List<int> intBuffer2 = new List<int>();

            // - scratchpads for recomputed state
            internal FSharpValueOption<PartitionedDataset> partitionedDataset;
            /// <summary>
            /// Always replaced together with partitionedDataset in UpdateDataset.
            /// </summary>
            internal FSharpValueOption<SimulationPtr> simEventPtr;
            internal bool isUsingWbs;
            internal FSharpValueOption<int> currentActId;

            /// <summary>
            /// The cache getter is invoked once here and its result kept. No dataset and no
            /// selected activity exist yet, so SetRowsForSelectedActivity and
            /// UpdateGanttSlimControlRows both throw until UpdateDataset and then
            /// SetRowsForSelectedActivity have run.
            /// </summary>
            public RelationshipsTableManager(Controls.SuperGridBoxController relsControlElemSource, Views.GanttSlimController ganttSlimElemSource, bool isUsingWbs, bool showPreds, Func<ScheduleInputsOutputsCache> getter_inputsOutputsCache)
            {
                wbsUnificationTree = GanttWbsActivityUnificationTree.empty;
                inputsOutputsCache = getter_inputsOutputsCache();
                ganttSlimController = ganttSlimElemSource;
                controller = relsControlElemSource;

                this.isUsingWbs = isUsingWbs;
                currentActId = FSharpValueOption<int>.ValueNone;
                partitionedDataset = FSharpValueOption<PartitionedDataset>.ValueNone;
                simEventPtr = FSharpValueOption<SimulationPtr>.ValueNone;
                isShowingPreds = showPreds;
            }

            // getters
            public bool IsUsingWbs => isUsingWbs;
            public FSharpValueOption<int> CurrentActId => currentActId;
            public bool IsShowingPreds => isShowingPreds;

            // mutators
            /// under dynamic wbs mode, rows are ordered by wbs otherwise by ordinal
            internal void UpdateIsUsingWbs(bool isUsing)
            {
                // Only changes the flag; slim Gantt rows keep their old encoding until
                // UpdateGanttSlimControlRows runs again.
                isUsingWbs = isUsing;
            }

            /// <summary>
            /// Rows already built from the previous dataset are not rebuilt here;
            /// SetRowsForSelectedActivity must run again for them to reflect the new data.
            /// </summary>
            internal void UpdateDataset(PartitionedDataset newPartitionedDataset, SimulationPtr newSimulationEventPtr)
            {
                partitionedDataset = FSharpValueOption<PartitionedDataset>.NewValueSome(newPartitionedDataset);
                simEventPtr = FSharpValueOption<SimulationPtr>.NewValueSome(newSimulationEventPtr);
            }

            public void SetRowsForSelectedActivity(int actId)
            {
                // The buffers are cleared before the dataset check, so a throw leaves them empty
                // but leaves the controller's rows and currentActId unchanged.
                relsSortBuf.Clear();
                controllerRowsBuf.Clear();
                actIdGrouper.Clear();
                if (partitionedDataset.IsNone)
                    throw new Exception("can't call this before setting dataset");

                var dataset = partitionedDataset.Value;
                var relsTbSettings = dataset.unified.schedule.network;
                // Topological ordinals, indexed by activity id, are taken from the first analyzed
                // structure and used as the primary sort key.
                var orderings = dataset.analyzed.structures.rawArrayUnsafe[0].topoOrdinals;
                if (isShowingPreds)
                {
                    // preds table
                    var predsRange = relsTbSettings.unifiedPredHandles.rawArrayUnsafe[actId];
                    // The handle gives the offset and count of this activity's slice in the flat
                    // predecessor array; an empty slice leaves only the int.MinValue row.
                    var predsSpan = relsTbSettings.unifiedPredRels.rawArrayUnsafe.AsSpan(predsRange.offset, predsRange.count);
                    for (int i = 0; i < predsSpan.Length; i++)
                    {
                        var rel = predsSpan[i];
                        relsSortBuf.Add(rel);
                    }
                    // The tuple compares element by element: topological ordinal, then activity id
                    // to split activities sharing an ordinal, then relationship type. Because
                    // activity id precedes type, all relationships to one predecessor end up
                    // adjacent. For example, a predecessor with ordinal 1 sorts before one with
                    // ordinal 2, whatever their ids.
                    relsSortBuf.Sort((rel1, rel2) => (orderings.rawArrayUnsafe[rel1.predActId], rel1.predActId, rel1.relType).CompareTo((orderings.rawArrayUnsafe[rel2.predActId], rel2.predActId, rel2.relType)));
                    foreach (var rel in relsSortBuf)
                    {
                        // Add returns true only for the first relationship to each activity, which
                        // the sort makes the first of its group. That one keeps its id; later ones
                        // store the bitwise complement, so ids 12 and 15 to the same predecessor
                        // become 12 and -16. The sign marks the group header, and ~ recovers the
                        // id.
                        var groupHeaderIdOrNegRowNo = actIdGrouper.Add(rel.predActId) ? rel.id : ~rel.id;
                        controllerRowsBuf.Add(new Controls.SuperListBoxItem(groupHeaderIdOrNegRowNo, ""));
                    }
                    // add the empty row for adding new preds
                    controllerRowsBuf.Add(new Controls.SuperListBoxItem(int.MinValue, ""));
                }
                else
                {
                    // succs table
                    // add the empty row for adding new succs
                    controllerRowsBuf.Add(new Controls.SuperListBoxItem(int.MinValue, ""));
                    // Same slicing as the predecessor branch, over the successor handles and
                    // relationships.
                    var succsRange = relsTbSettings.unifiedSuccHandles.rawArrayUnsafe[actId];
                    var succsSpan = relsTbSettings.unifiedSuccRels.AsSpan(succsRange.offset, succsRange.count);
                    for (int i = 0; i < succsSpan.Length; i++)
                    {
                        var rel = succsSpan[i];
                        relsSortBuf.Add(rel);
                    }
                    // Same ordering as for predecessors, keyed on the successor activity so each
                    // successor's relationships sit together.
                    relsSortBuf.Sort((rel1, rel2) => (orderings.rawArrayUnsafe[rel1.succActId], rel1.succActId, rel1.relType).CompareTo((orderings.rawArrayUnsafe[rel2.succActId], rel2.succActId, rel2.relType)));
                    foreach (var rel in relsSortBuf)
                    {
                        // Same header encoding as for predecessors: plain id for the first
                        // relationship to a successor, complement for the rest.
                        var groupHeaderIdOrNegRowNo = actIdGrouper.Add(rel.succActId) ? rel.id : ~rel.id;
                        controllerRowsBuf.Add(new Controls.SuperListBoxItem(groupHeaderIdOrNegRowNo, ""));
                    }
                }
                // update relationship table controller rows
                controller.Rows.Clear();
                // Replaces the table's rows in one step so the table always matches the selected
                // activity.
                controller.Rows.AddRange(controllerRowsBuf);
                // update current actId cached value
                currentActId = FSharpValueOption<int>.NewValueSome(actId);
            }

            /// updates rows of `Gantt.GanttSlimController` from `currentActId` and `partitionedDataset`
            ///   need to after every update to `currentActId` or `partitionedDataset`
            public void UpdateGanttSlimControlRows()
            {
                // Both values are required; if either is missing, control falls through to the
                // throw at the end.
                if (partitionedDataset.IsSome && currentActId.IsSome)
                {
                    var dataset = partitionedDataset.Value;
                    var actId = currentActId.Value;
                    // In WBS mode an activity's row is found by taking Item1 of
                    // activityRowSegments[actId] as an index into flattenedActivityRowIds.
                    var wbsOrds = wbsUnificationTree.flattenedActivityRowIds;
                    var actIdToLookupIndex = wbsUnificationTree.activityRowSegments;
                    // Indexed by the relationship ids that SetRowsForSelectedActivity stored as
                    // row ids.
                    var relfmt = dataset.unified.schedule.network.unifiedRels;

                    intBuffer.Clear();
                    intBuffer2.Clear();
                    // Reading ids in the table's current row order keeps the slim Gantt rows
                    // aligned one for one with the table rows.
                    controller.Rows.CollectOrderedIds(intBuffer2);
                    if (isShowingPreds)
                    {
                        // pred rows
                        for (int i = 0; i < intBuffer2.Count; i++)
                        {
                            var rowOrdinal = intBuffer2[i];
                            if (rowOrdinal == int.MinValue) // add activity itself
                            {
                                // The int.MinValue row is shown in the Gantt as the selected
                                // activity, either by its WBS row id or by its raw activity id.
                                if (isUsingWbs)
                                    intBuffer.Add(wbsOrds[actIdToLookupIndex.rawArrayUnsafe[actId].Item1]);
                                else
                                    intBuffer.Add(actId);
                            }
                            else if (rowOrdinal >= 0)
                            {
                                // A non-negative id is a group header and is the relationship
                                // index itself; it resolves to the predecessor activity.
                                var relOrdinal = rowOrdinal * 1;
                                if (isUsingWbs)
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].predActId;
                                    var relActWbsOrd = wbsOrds[actIdToLookupIndex.rawArrayUnsafe[relActId].Item1];
                                    intBuffer.Add(relActWbsOrd);
                                }
                                else
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].predActId;
                                    intBuffer.Add(relActId);
                                }
                            }
                            else // less than 0
                            {
                                // The complement recovers the index, so -16 gives 15. The resolved
                                // activity or WBS id is complemented again so the slim view
                                // receives the same header and non-header sign as the table.
                                var relOrdinal = ~rowOrdinal * 1;
                                if (isUsingWbs)
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].predActId;
                                    var relActWbsOrd = wbsOrds[actIdToLookupIndex.rawArrayUnsafe[relActId].Item1];
                                    intBuffer.Add(~relActWbsOrd);
                                }
                                else
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].predActId;
                                    intBuffer.Add(~relActId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // succ rows
                        for (int i = 0; i < intBuffer2.Count; i++)
                        {
                            var rowOrdinal = intBuffer2[i];
                            // Mirrors the predecessor loop but resolves each relationship to its
                            // successor activity.
                            if (rowOrdinal == int.MinValue) // add activity itself
                            {
                                if (isUsingWbs)
                                    intBuffer.Add(wbsOrds[actIdToLookupIndex.rawArrayUnsafe[actId].Item1]);
                                else
                                    intBuffer.Add(actId);
                            }
                            else if (rowOrdinal >= 0)
                            {
                                var relOrdinal = rowOrdinal * 1;
                                if (isUsingWbs)
                                {
                                    // Header row resolved through succActId, in WBS mode mapped to
                                    // that activity's WBS row.
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].succActId;
                                    var relActWbsOrd = wbsOrds[actIdToLookupIndex.rawArrayUnsafe[relActId].Item1];
                                    intBuffer.Add(relActWbsOrd);
                                }
                                else
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].succActId;
                                    intBuffer.Add(relActId);
                                }
                            }
                            else // less than 0
                            {
                                // Same complement round trip as for predecessors, resolving
                                // succActId and keeping the negative sign.
                                var relOrdinal = ~rowOrdinal * 1;
                                if (isUsingWbs)
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].succActId;
                                    var relActWbsOrd = wbsOrds[actIdToLookupIndex.rawArrayUnsafe[relActId].Item1];
                                    intBuffer.Add(~relActWbsOrd);
                                }
                                else
                                {
                                    var relActId = relfmt.rawArrayUnsafe[relOrdinal].succActId;
                                    intBuffer.Add(~relActId);
                                }
                            }
                        }
                    }
                    // The slim rows are cleared so that AddRows replaces them rather than
                    // appending. The viewport top is copied from the table before adding, so both
                    // views scroll to the same position.
                    ganttSlimController.ClearRows();
                    ganttSlimController.SetViewportTopY(controller.Rows.ViewportTopY);
                    ganttSlimController.AddRows(intBuffer);
                    return;
                }
                // Reached only when the dataset or the selected activity is missing.
                throw new Exception("cannot call when either partitionedDataset or currentActId is missing");
            }

            /// <summary>
            /// Delegates to the relationships table controller; the slim Gantt controller is not
            /// refreshed here.
            /// </summary>
            public void Refresh()
            {
                controller.Refresh();
            }
        }
    }
}
