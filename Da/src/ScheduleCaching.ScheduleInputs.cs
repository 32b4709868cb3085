/*
 * Builds and refills the scheduling engine's input buffers from a dataset snapshot, and rolls
 * engine results up a WBS tree. createScheduleInputs allocates arrays sized to the unified
 * network's activities and relationships and to the snapshot's calendars and WBS nodes, then has
 * writeScheduleInputs fill them. rewindScheduleInputs reuses that writer to overwrite existing
 * inputs with a period's pre snapshot, so the arrays it writes into must already fit that
 * snapshot. calculateWbsOutputs reads the existence bit that writeScheduleInputs packs into each
 * activity, together with forward and backward pass outputs, and aggregates per WBS node, ending
 * with a sort-and-merge of near-critical intervals.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Drarotro.Scheduling;
using Da.Shared;
using UtilFs.Collections;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da;

public static partial class ScheduleCaching
{
    public partial class ScheduleInputsOutputsCache
    {
        /// <summary>
        /// The engine's inputs for one snapshot, over the whole unified network: every activity
        /// and relationship has its slot, and those the snapshot lacks are marked as not existing.
        /// </summary>
        internal ScheduleInputs<Types.UnifiedCalendarVersion> createScheduleInputs(CustomizedDataset dataset, int snapshotIdx)
        {
            // Each array starts with default entries; the write that follows fills the activity,
            // relationship, calendar and WBS arrays.
            static TypedIndexArray<T> create<T>(int length) => new TypedIndexArray<T>(new T[length]);

            var network = dataset.unified.schedule.network;
            var calendars = dataset.unified.schedule.calendars;
            var snapshot = dataset.snapshots.rawArrayUnsafe[snapshotIdx];
            int numActivities = network.numActivities, numRelationships = network.numRelationships;
            // Calendar and WBS counts come from this snapshot, not from the network, so any
            // snapshot later written into these inputs must have no more calendars than this one,
            // or the calendar loop in writeScheduleInputs runs past the array.
            int numCalendars = snapshot.calendarVersion.rawArrayUnsafe.Length, numWbsNodes = snapshot.wbsNodeExists.rawArrayUnsafe.Length;
            // The 24-hour calendar is the processed calendar of this snapshot's version of the
            // dummy calendar id.
            var calendar24hr = calendars.processedCalendars.rawArrayUnsafe[snapshot.calendarVersion.rawArrayUnsafe[calendars.dummyCalendarId].processedId];
            // The flags, structure index 0, empty ordering arrays and mode passed here are all set
            // again by writeScheduleInputs, so only the allocated sizes matter.
            var inputs = new ScheduleInputs<Types.UnifiedCalendarVersion>(snapshot.dataDate, create<ActivityInputs>(numActivities), create<double>(numActivities),
                create<int>(numActivities), create<int>(numActivities), create<Drarotro.ActivityConstraint>(numActivities),
                new Dictionary<int, (int, int)>(), new Dictionary<int, ExternalEarlyStartDate>(), create<ProcessedCalendar>(numCalendars),
                create<Types.UnifiedCalendarVersion>(numCalendars), calendar24hr, create<RelationshipInputs>(numRelationships), new RelationshipInputs[numRelationships],
                create<int>(numRelationships), create<int>(numRelationships), create<bool>(numWbsNodes), create<int>(numWbsNodes),
                snapshot.dataDate, false, false, false, false, snapshot.lagCalendarMode, snapshot.defaultCalendarId, 0,
                System.Array.Empty<int>(), new List<int>(), 0, ForwardPassMode.P6);
            writeScheduleInputs(dataset, snapshotIdx, inputs);
            return inputs;
        }

        /// <summary>Writes the inputs of the period's first snapshot into the given inputs.</summary>
        internal void rewindScheduleInputs<T>(CustomizedDataset dataset, int periodId, ScheduleInputs<T> inputs)
        {
            // The diff's pre projectId is used directly as the snapshot index, the same index
            // createScheduleInputs takes.
            writeScheduleInputs(dataset, dataset.diffs.rawArrayUnsafe[periodId].pre.projectId, inputs);
        }

        /// <summary>
        /// Packs the snapshot into inputs sized to the unified network. An activity's predecessor
        /// and successor runs are its unified relationships (by the network's handles), the last
        /// one flagged final; lags and remaining lags are the snapshot's lags; calendars are the
        /// processed calendar of the snapshot's version of each unified calendar; the structure
        /// is the snapshot's batch, whose order the engine follows. Only inputs that carry unified
        /// calendar versions get the versions written.
        /// </summary>
        static void writeScheduleInputs<T>(CustomizedDataset dataset, int snapshotIdx, ScheduleInputs<T> inputs)
        {
            var network = dataset.unified.schedule.network;
            var snapshot = dataset.snapshots.rawArrayUnsafe[snapshotIdx];
            var structure = dataset.structuresByProject.rawArrayUnsafe[snapshotIdx];
            var exists = snapshot.activityExists.rawArrayUnsafe;
            var constraints = snapshot.activityCalculationConstraint.rawArrayUnsafe;
            var suspendResume = snapshot.activitySuspendResume;
            var externalEarlyStarts = snapshot.activityExternalEarlyStarts;
            var activities = inputs.activities.rawArrayUnsafe;
            for (var a = 0; a < activities.Length; a++)
            {
                // A handle is an offset and count into the unified predecessor or successor
                // relationship arrays; an activity with no relationships gets offset -1 below.
                var preds = network.unifiedPredHandles.rawArrayUnsafe[a];
                var succs = network.unifiedSuccHandles.rawArrayUnsafe[a];
                // Bit 1 marks a suspend/resume entry, bit 2 an external early start, bit 4 a
                // nonzero low three bits of the calculation constraint; a constrained activity
                // with a suspension gives 1|4 = 5.
                var flags = (suspendResume.ContainsKey(a) ? 1 : 0) | (externalEarlyStarts.ContainsKey(a) ? 2 : 0) | ((constraints[a] & 7) != 0 ? 4 : 0);
                // The predecessor offset is shifted left three bits with the activity type OR'ed
                // into the low bits (offset 12, type 2 gives 98; no predecessors gives -8 | type).
                // The sign bit of the constraint field marks existence, which calculateWbsOutputs
                // and the simulation test with & int.MinValue.
                activities[a] = new ActivityInputs(a, snapshot.activityCalendarId.rawArrayUnsafe[a],
                    ((preds.count > 0 ? preds.offset : -1) << 3) | (int)snapshot.activityType.rawArrayUnsafe[a], succs.count > 0 ? succs.offset : -1,
                    (exists[a] ? int.MinValue : 0) | constraints[a], snapshot.activityRemainingDuration.rawArrayUnsafe[a],
                    snapshot.activityActualStart.rawArrayUnsafe[a], snapshot.activityActualFinish.rawArrayUnsafe[a], (byte)flags);
            }
            System.Array.Copy(snapshot.activityPhysicalPercentComplete.rawArrayUnsafe, inputs.activityPhysicalPercentCompletes.rawArrayUnsafe, activities.Length);
            System.Array.Copy(snapshot.activityName.rawArrayUnsafe, inputs.activityNames.rawArrayUnsafe, activities.Length);
            System.Array.Copy(snapshot.activityWbsNode.rawArrayUnsafe, inputs.activityWbsNodes.rawArrayUnsafe, activities.Length);
            System.Array.Copy(snapshot.activityConstraint.rawArrayUnsafe, inputs.activityConstraints.rawArrayUnsafe, activities.Length);
            // Clearing before refilling makes a rewind drop entries left over from the snapshot
            // written earlier.
            inputs.activitySuspendResumeDates.Clear();
            foreach (var entry in suspendResume)
            {
                inputs.activitySuspendResumeDates.Add(entry.Key, entry.Value);
            }
            inputs.activityExternalEarlyStarts.Clear();
            foreach (var entry in externalEarlyStarts)
            {
                inputs.activityExternalEarlyStarts.Add(entry.Key, entry.Value);
            }

            var versions = snapshot.calendarVersion.rawArrayUnsafe;
            var processed = dataset.unified.schedule.calendars.processedCalendars.rawArrayUnsafe;
            for (var c = 0; c < versions.Length; c++)
            {
                // Each unified calendar slot receives the processed calendar of this snapshot's
                // version of that calendar.
                inputs.calendars.rawArrayUnsafe[c] = processed[versions[c].processedId];
            }
            // Only inputs whose T is UnifiedCalendarVersion hold a version array of the right
            // element type; other inputs get no version copy.
            if (inputs is ScheduleInputs<Types.UnifiedCalendarVersion> withVersions)
            {
                System.Array.Copy(versions, withVersions.calendarVersions.rawArrayUnsafe, versions.Length);
            }

            var relExists = snapshot.relationshipExists.rawArrayUnsafe;
            var lags = snapshot.relationshipLag.rawArrayUnsafe;
            // Bits from the top: exists (31), has lag (29), last of the activity's run (27), type
            // (25-26), relationship id.
            RelationshipInputs pack(Types.UnifiedRel rel, Types.RelsHandle run, int idx, int relatedId) =>
                new RelationshipInputs((relExists[rel.id] ? int.MinValue : 0) | (lags[rel.id] != 0 ? 1 << 29 : 0)
                    | (idx == run.offset + run.count - 1 ? 1 << 27 : 0) | ((int)rel.relType << 25) | rel.id, relatedId);
            // The same index i fills both arrays: in the predecessor-ordered array the final flag
            // marks the last entry of the successor's run, in the successor-ordered array the last
            // entry of the predecessor's run. For a run at offset 4 with count 3, only index 6
            // gets bit 27. The second argument is the activity at the other end.
            for (var i = 0; i < network.numRelationships; i++)
            {
                var pred = network.unifiedPredRels.rawArrayUnsafe[i];
                inputs.predecessorRelationships.rawArrayUnsafe[i] = pack(pred, network.unifiedPredHandles.rawArrayUnsafe[pred.succActId], i, pred.predActId);
                var succ = network.unifiedSuccRels[i];
                inputs.successorRelationships[i] = pack(succ, network.unifiedSuccHandles.rawArrayUnsafe[succ.predActId], i, succ.succActId);
            }
            System.Array.Copy(lags, inputs.lags.rawArrayUnsafe, lags.Length);
            // Remaining lags start equal to the lags; the simulation later records every
            // relationship whose remaining lag differs after past actuals are applied.
            System.Array.Copy(lags, inputs.remLags.rawArrayUnsafe, lags.Length);
            // WBS arrays are copied by the inputs' own length, so the snapshot must have at least
            // that many nodes.
            System.Array.Copy(snapshot.wbsNodeExists.rawArrayUnsafe, inputs.wbsNodeExists.rawArrayUnsafe, inputs.wbsNodeExists.rawArrayUnsafe.Length);
            System.Array.Copy(snapshot.wbsNodeName.rawArrayUnsafe, inputs.wbsNodeNames.rawArrayUnsafe, inputs.wbsNodeNames.rawArrayUnsafe.Length);

            inputs.dataDate = snapshot.dataDate;
            // The period start data date is reset to the snapshot's data date as well, undoing any
            // data date advance made by a simulation.
            inputs.periodStartDataDate = snapshot.dataDate;
            inputs.areExternalRelationshipsActive = !snapshot.ignoreExternalRelationships;
            inputs.useExpectedFinishes = snapshot.useExpectedFinishes;
            inputs.ignoreRetainedLogicForStartToStart = snapshot.startToStartLagMode == Drarotro.StartToStartLagMode.ActualStart;
            inputs.useProgressOverride = snapshot.progressedSchedulingMode == Drarotro.ProgressedSchedulingMode.ProgressOverride;
            inputs.lagCalendarMode = snapshot.lagCalendarMode;
            inputs.projectDefaultCalId = snapshot.defaultCalendarId;
            // The structure is located by reference among the analyzed structures; IndexOf yields
            // -1 if it is not one of them.
            inputs.structure = System.Array.IndexOf(dataset.analyzed.structures.rawArrayUnsafe, structure);
            // The inputs refer to the structure's own array rather than a copy.
            inputs.topoSortedActivityIds = structure.topoSortedActivityIds;
            // The as-late-as-possible activities, in the structure's order.
            inputs.topoSortedAlapActivityIds.Clear();
            inputs.topoSortedAlapActivityIds.AddRange(snapshot.alapActivities);
            // Sorting by topological ordinal puts, for example, an activity at ordinal 3 ahead of
            // one at ordinal 7, whatever their order in the snapshot list.
            inputs.topoSortedAlapActivityIds.Sort((x, y) => structure.topoOrdinals.rawArrayUnsafe[x].CompareTo(structure.topoOrdinals.rawArrayUnsafe[y]));
            // Resetting the offset and the forward pass mode to P6 undoes the SDA switch that the
            // simulation makes mid-period.
            inputs.activeActivityOffset = 0;
            inputs.currentForwardPassMode = ForwardPassMode.P6;
        }

        /// <summary>
        /// Per WBS node, over the existing activities of the node and of every node below it: the
        /// earliest remaining early start and latest remaining early finish of the unfinished
        /// ones, the earliest actual start, the latest actual finish, and the intervals (remaining
        /// early start to finish, overlapping ones merged, in time order) of the unfinished ones
        /// whose total float is at most nearCriticalMax.
        /// </summary>
        internal static void calculateWbsOutputs<T, TNearCritical>(ScheduleInputs<T> inputs, ScheduleCalculationOutputs outputs, Types.UnifiedWbs wbs, TNearCritical nearCriticalMax, WbsOutputs wbsOutputs)
            where TNearCritical : INumber<TNearCritical>
        {
            var nodes = wbs.nodes.rawArrayUnsafe;
            var remStarts = wbsOutputs.nodeRemStarts.rawArrayUnsafe;
            var remFinishes = wbsOutputs.nodeRemFinishes.rawArrayUnsafe;
            var actualStarts = wbsOutputs.nodeActualStarts.rawArrayUnsafe;
            var actualFinishes = wbsOutputs.nodeActualFinishes.rawArrayUnsafe;
            var intervals = wbsOutputs.nodeDrivingPathsBuffers.rawArrayUnsafe;
            // Sentinels: MaxValue for the minimum accumulators, MinValue for the maximum ones; a
            // node with no contributing activity keeps them.
            System.Array.Fill(remStarts, int.MaxValue);
            System.Array.Fill(remFinishes, int.MinValue);
            System.Array.Fill(actualStarts, int.MaxValue);
            System.Array.Fill(actualFinishes, int.MinValue);
            // Interval buffers are reused across calls, so they are emptied rather than
            // reallocated.
            foreach (var list in intervals)
            {
                list.Clear();
            }

            var activities = inputs.activities.rawArrayUnsafe;
            var earlyStarts = outputs.forwardPass.actRemEarlyStarts.rawArrayUnsafe;
            var earlyFinishes = outputs.forwardPass.actRemEarlyFinishes.rawArrayUnsafe;
            var startFloats = outputs.backwardPass.actStartTotalFloats.rawArrayUnsafe;
            var finishFloats = outputs.backwardPass.actFinishTotalFloats.rawArrayUnsafe;
            for (var a = 0; a < activities.Length; a++)
            {
                var act = activities[a];
                // Activities whose existence sign bit is clear contribute nothing to any node.
                if ((act.exists_activityConstraint & int.MinValue) == 0)
                {
                    continue;
                }
                // An actual finish of int.MaxValue means the activity has not finished.
                var isUnfinished = act.actualFinishR == int.MaxValue;
                // Near-criticality uses the smaller of start and finish total float, converted
                // with saturation into TNearCritical; floats 120 and 60 against a maximum of 80
                // give 60 <= 80, so the activity counts.
                var isNearCritical = isUnfinished && TNearCritical.CreateSaturating(Math.Min(startFloats[a], finishFloats[a])) <= nearCriticalMax;
                // Walks from the activity's own WBS node up through each parent to the root, so
                // every ancestor accumulates the same values; the loop ends only on the node
                // without a parent.
                for (var node = nodes[inputs.activityWbsNodes.rawArrayUnsafe[a]]; ; node = node.parent.Value)
                {
                    var n = node.id;
                    if (isUnfinished)
                    {
                        remStarts[n] = Math.Min(remStarts[n], earlyStarts[a]);
                        remFinishes[n] = Math.Max(remFinishes[n], earlyFinishes[a]);
                    }
                    // A started but unfinished activity still counts toward the earliest actual
                    // start.
                    if (act.actualStartR != int.MaxValue)
                    {
                        actualStarts[n] = Math.Min(actualStarts[n], act.actualStartR);
                    }
                    if (!isUnfinished)
                    {
                        actualFinishes[n] = Math.Max(actualFinishes[n], act.actualFinishR);
                    }
                    if (isNearCritical)
                    {
                        intervals[n].Add(new CriticalInterval(earlyStarts[a], earlyFinishes[a]));
                    }
                    if (node.parent.IsNone)
                    {
                        break;
                    }
                }
            }

            // Each list is copied into the shared temp buffer, sorted by start, and rebuilt by
            // merging; [0,10], [5,20], [25,30] become [0,20], [25,30].
            var temp = wbsOutputs.tempDrivingPathsBuffer;
            foreach (var list in intervals)
            {
                temp.Clear();
                temp.AddRange(list);
                temp.Sort((x, y) => x.start.CompareTo(y.start));
                list.Clear();
                foreach (var interval in temp)
                {
                    var last = list.Count - 1;
                    // An interval that starts exactly at the previous finish also merges, since
                    // the test is <=.
                    if (last >= 0 && interval.start <= list[last].finish)
                    {
                        list[last] = new CriticalInterval(list[last].start, Math.Max(list[last].finish, interval.finish));
                    }
                    else
                    {
                        list.Add(interval);
                    }
                }
            }
        }
    }
}
