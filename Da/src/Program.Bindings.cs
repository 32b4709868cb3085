/*
 * Maps revision sort keys to the labels of a sort drop-down, and finds the rows next to a selected
 * node in the timeline list box so the two supplier classes can offer the rows before or after it.
 * Both suppliers go through neighbourRows and differ only in the step they pass: -1 walks back and
 * 1 walks forward.
 */
using System;
using System.Collections.Generic;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        /// <summary>The text a revision list's sort drop-down shows for a key.</summary>
        internal static string revisionKeyLabel(RevisionKey key) => key switch
        {
            RevisionKey.FloatBefore => "Float Before",
            RevisionKey.FloatAfter => "Float After",
            RevisionKey.Delta => "Change",
            RevisionKey.DeltaAbsValue => "Change (Absolute)",
            RevisionKey.ActivityId => "Activity ID",
            RevisionKey.NumAddedActivities => "Added Activities",
            RevisionKey.NumRemovedActivities => "Removed Activities",
            RevisionKey.NumAddedRelationships => "Added Relationships",
            RevisionKey.NumRemovedRelationships => "Removed Relationships",
            RevisionKey.NumActivitiesOnCalendarAfter => "Activities on Calendar",
            _ => key.ToString(),
        };

        /// <summary>The rows shown in the timeline list next to the selected node's row: the up to
        /// two before it (back) or after it (forward), the nearest first.</summary>
        static TimelineNode[] neighbourRows(SuperListBoxController listBox, TimelineNodePtr ptr, int step)
        {
            // The list box's current display order, not the timeline's own order, decides which
            // rows count as neighbours.
            var ids = new List<int>();
            listBox.CollectOrderedIds(ids);
            var nodes = new List<TimelineNode>(2);
            // Starts one step past the selected row and stops at either end of the list or after
            // two rows. It also stops at once if the node is not in the list, because IndexOf
            // gives -1 and Contains fails. For ids [5, 8, 3, 9] with node 8 selected, step 1
            // yields nodes 3 and 9, and step -1 yields only 5.
            for (var i = ids.IndexOf(ptr.NodeId) + step; i >= 0 && i < ids.Count && nodes.Count < 2 && ids.Contains(ptr.NodeId); i += step)
            {
                nodes.Add(ptr.timeline.nodesById[ids[i]]);
            }
            return nodes.ToArray();
        }

        internal sealed partial class TimelineNodeSupplier1<A>
        {
            public SuperListBoxController listBox;

            public Annotations.DatasetModel<A> datasetModel;

            /// <summary>
            /// Walks back: up to two rows above the selected one, nearest first.
            /// </summary>
            public override TimelineNode[] Invoke(TimelineNodePtr ptr) => neighbourRows(listBox, ptr, -1);
        }

        internal sealed partial class TimelineNodeSupplier2<A>
        {
            /// <summary>
            /// Walks forward: up to two rows below the selected one, nearest first.
            /// </summary>
            public override TimelineNode[] Invoke(TimelineNodePtr ptr) => neighbourRows(listBox, ptr, 1);
        }
    }
}
