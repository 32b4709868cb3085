/*
 * Holds the arrays of one schedule computation and a reference-counted period report whose buffers
 * go back to the analysis's pool, plus small serializable containers. A
 * BasicAnalysisSchedulingOutputs is sized to a network's activities, relationships and arrows; it
 * can report a target finish, copy its arrays into another instance, and hand itself back to the
 * pool it was built with. A BasicAnalysisPeriodReport starts with one holder; AddRef and Release
 * count holders under a lock. The last Release returns the report's row buffers and the analysis's
 * schedules and path id arrays to that pool.
 */
using System;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using Da.Shared;
using UtilFs.Collections;
using UtilFsCandidates;

namespace Da.Arrows
{
    public static partial class Core
    {
        public partial class BasicAnalysisSchedulingOutputs
        {
            /// <summary>
            /// The arrays of one schedule of a virtual network of numActs activities and numRels
            /// relationships with numActArrows and numRelArrows arrows, rented from pool. The
            /// backward pass marks the activities that drive the target (backwardPassDrivesTarget),
            /// those reached through direct driving only (backwardPassInDirectMode) and the
            /// relationships that drive it (backwardPassOutput).
            /// </summary>
            public BasicAnalysisSchedulingOutputs(IBasicAnalysisPool pool, int numActs, int numRels, int numActArrows, int numRelArrows)
            {
                // Each array is a fresh array wrapped in a TypedIndexArray, so every element
                // starts at its default (0, false or a default struct). Per-activity arrays get
                // numActs elements, per-relationship arrays numRels, and the two arrow arrays
                // numActArrows and numRelArrows.
                static TypedIndexArray<T> create<T>(int length) => new(new T[length]);
                // The pool is kept so ReturnToPool and TryReturnToPool can hand this same object
                // back to where it came from.
                this.pool = pool;
                (logicalStarts, remEarlyStarts, remEarlyFinishes, remDurations) = (create<int>(numActs), create<int>(numActs), create<int>(numActs), create<int>(numActs));
                (actualStarts, actualFinishes, activitySegments) = (create<int>(numActs), create<int>(numActs), create<ScheduledActivitySegments>(numActs));
                (relDrivingStatesForwardPass, relCandidateStartDates) = (create<RelDrivingStatusForwardPass>(numRels), create<int>(numRels));
                (actArrows, relArrows) = (create<ScheduleProgressArrow>(numActArrows), create<ScheduleProgressArrow>(numRelArrows));
                (relDrivingStatusesBackwardPass, actLongestPathStatuses) = (create<RelDrivingStatusBackwardPass>(numRels), create<ActLongestPathStatus>(numActs));
                (backwardPassDrivesTarget, backwardPassInDirectMode, backwardPassOutput) = (create<bool>(numActs), create<bool>(numActs), create<bool>(numRels));
            }

            /// <summary>
            /// Worked example: for target 3 with actualFinishes[3] = 25 the result is 25; with
            /// actualFinishes[3] = int.MaxValue and remEarlyFinishes[3] = 40 it is 40.
            /// </summary>
            public int GetTargetFinish(FSharpValueOption<int> targetActivity)
            {
                // When no target activity is given, the stored projectFinish is returned instead of
                // a per-activity lookup.
                if (targetActivity.IsValueNone) return projectFinish;
                int idx = targetActivity.Item;
                int early = actualFinishes.rawArrayUnsafe[idx];
                // int.MaxValue in actualFinishes marks an unset value for this activity, so the value
                // from remEarlyFinishes at the same index is used instead.
                if (early < int.MaxValue) return early;
                return remEarlyFinishes.rawArrayUnsafe[idx];
            }

            public void CopyTo(BasicAnalysisSchedulingOutputs outputs)
            {
                // projectFinish is a plain value and is assigned directly, while each array field is
                // copied element by element into the target's own storage.
                outputs.projectFinish = projectFinish;
                // Each call copies one array into the same-named array of outputs, so every array
                // field of this class is covered.
                Temporary.Instance__CopyTo<int>(logicalStarts, outputs.logicalStarts);
                Temporary.Instance__CopyTo<int>(remEarlyStarts, outputs.remEarlyStarts);
                Temporary.Instance__CopyTo<int>(remEarlyFinishes, outputs.remEarlyFinishes);
                Temporary.Instance__CopyTo<int>(remDurations, outputs.remDurations);
                Temporary.Instance__CopyTo<int>(actualStarts, outputs.actualStarts);
                Temporary.Instance__CopyTo<int>(actualFinishes, outputs.actualFinishes);
                Temporary.Instance__CopyTo<ScheduledActivitySegments>(activitySegments, outputs.activitySegments);
                Temporary.Instance__CopyTo<RelDrivingStatusForwardPass>(relDrivingStatesForwardPass, outputs.relDrivingStatesForwardPass);
                Temporary.Instance__CopyTo<int>(relCandidateStartDates, outputs.relCandidateStartDates);
                Temporary.Instance__CopyTo<RelDrivingStatusBackwardPass>(relDrivingStatusesBackwardPass, outputs.relDrivingStatusesBackwardPass);
                Temporary.Instance__CopyTo<ActLongestPathStatus>(actLongestPathStatuses, outputs.actLongestPathStatuses);
                Temporary.Instance__CopyTo<bool>(backwardPassDrivesTarget, outputs.backwardPassDrivesTarget);
                Temporary.Instance__CopyTo<bool>(backwardPassInDirectMode, outputs.backwardPassInDirectMode);
                Temporary.Instance__CopyTo<bool>(backwardPassOutput, outputs.backwardPassOutput);
                Temporary.Instance__CopyTo<ScheduleProgressArrow>(actArrows, outputs.actArrows);
                Temporary.Instance__CopyTo<ScheduleProgressArrow>(relArrows, outputs.relArrows);
            }

            /// <summary>
            /// Both return methods pass this whole object to the pool; the period report's Release
            /// uses the Try form for its analysis's two schedules.
            /// </summary>
            public void ReturnToPool()
            {
                pool.ReturnOutputs(this);
            }

            public void TryReturnToPool()
            {
                pool.TryReturnOutputs(this);
            }
        }

        /// <summary>
        /// Counts of paths, arrows and activities split into impactful, near-impactful and
        /// non-impactful; paths have no non-impactful count. Being a record, two stats compare
        /// equal when all eight counts match.
        /// </summary>
        [Serializable]
        public sealed record ArrowsAnalysisPeriodReportStats(int numImpactfulPaths, int numNearImpactfulPaths, int numImpactfulArrows, int numNearImpactfulArrows, int numNonImpactfulArrows, int numImpactfulActs, int numNearImpactfulActs, int numNonImpactfulActs);

        [Serializable]
        public class BasicAnalysisPeriodReport
        {
            internal BasicAnalysis analysisValue;
            internal ArrowsAnalysisPeriodReportStats statsValue;
            /// <summary>
            /// Each nullable *Buf field holds an array that Release hands back to the pool, while
            /// the matching *Value field is the view that the public property exposes.
            /// </summary>
            internal int[]? primaryGanttRowsBuf;
            internal int periodIdValue;
            internal PathInfo[]? pathRowDetailBuf;
            internal ReadOnlyMemory<PathInfo> pathRowDetailValue;
            internal TypedIndexReadOnlyMemory<int> lastActivityGanttRowsValue;
            internal GanttRowDirectoryInfo[]? ganttRowDirectoryBuf;
            internal TypedIndexReadOnlyMemory<GanttRowDirectoryInfo> ganttRowDirectoryValue;
            internal Arrow[]? arrowsBuf;
            internal ReadOnlyMemory<Arrow> arrowsValue;
            internal static int nextId = 0;
            /// <summary>The starting capacity of the lists a report's rows are gathered in.</summary>
            internal static int initialCapacity;
            internal ActivityRowDetailInfo[]? activityRowDetailBuf;
            internal ReadOnlyMemory<ActivityRowDetailInfo> activityRowDetailValue;
            /// <summary>
            /// lockObj guards refCount and disposed so AddRef and Release from several threads
            /// agree on the count.
            /// </summary>
            internal object lockObj = new object();
            /// <summary>
            /// The count starts at 1 for the report's maker, so a report that is never shared needs
            /// exactly one Release.
            /// </summary>
            internal int refCount = 1;
            internal bool disposed = false;

            public BasicAnalysis analysis => analysisValue;
            public int periodId => periodIdValue;
            public TypedIndexReadOnlyMemory<GanttRowDirectoryInfo> ganttRowDirectory => ganttRowDirectoryValue;
            public TypedIndexReadOnlyMemory<int> lastActivityGanttRows => lastActivityGanttRowsValue;
            public ReadOnlyMemory<ActivityRowDetailInfo> activityRowDetail => activityRowDetailValue;
            public ReadOnlyMemory<PathInfo> pathRowDetail => pathRowDetailValue;
            public ReadOnlyMemory<Arrow> arrows => arrowsValue;
            public ArrowsAnalysisPeriodReportStats stats => statsValue;

            /// <summary>One more holder of the report (its maker is the first); each calls Release once.</summary>
            public BasicAnalysisPeriodReport AddRef()
            {
                lock (lockObj)
                {
                    // A report whose last holder has already released it takes no new holders, so
                    // its returned buffers are never handed out again.
                    if (disposed) throw new ObjectDisposedException(nameof(BasicAnalysisPeriodReport));
                    refCount++;
                }
                return this;
            }

            /// <summary>
            /// One holder less. The last hands the report's row buffers, and the schedules and path
            /// buffers its analysis rented, back to the analysis's pool.
            /// </summary>
            public void Release()
            {
                lock (lockObj)
                {
                    // Example: with two holders, the first Release takes refCount to 1 and
                    // returns; the second takes it to 0, sets disposed and goes on to return the
                    // buffers. Any later call sees disposed and returns at once, so nothing is
                    // returned twice.
                    if (disposed || --refCount > 0) return;
                    disposed = true;
                }
                // This runs outside the lock; disposed is already set, so only the one Release
                // that set it reaches these lines.
                var pool = analysisValue.pool;
                // A buffer field left null is skipped, so only buffers that were actually set are
                // returned.
                if (primaryGanttRowsBuf != null) pool.TryReturn(primaryGanttRowsBuf);
                if (pathRowDetailBuf != null) pool.TryReturn(pathRowDetailBuf);
                if (ganttRowDirectoryBuf != null) pool.TryReturn(ganttRowDirectoryBuf);
                if (arrowsBuf != null) pool.TryReturn(arrowsBuf);
                if (activityRowDetailBuf != null) pool.TryReturn(activityRowDetailBuf);
                // The analysis's rented schedules and path id arrays go back with the report's
                // last Release, not with the analysis itself.
                analysisValue.scheduledForwardPass.TryReturnToPool();
                analysisValue.scheduledActualVsRem.TryReturnToPool();
                pool.TryReturnActIdArray(analysisValue.pathActIdsBuf);
                pool.TryReturnRelIdArray(analysisValue.pathRelIdsBuf);
                pool.TryReturnArrowIdArray(analysisValue.pathArrowIdsBuf);
            }
        }

        [Serializable]
        public class VirtualActivities
        {
            /// <summary>
            /// The array given to the constructor is stored as is, so later changes to it show
            /// through the indexer.
            /// </summary>
            internal ActivityInputs[] activities;

            public VirtualActivities(ActivityInputs[] activities) => this.activities = activities;
            /// <summary>
            /// The indexer reads the array directly; an index outside it throws
            /// IndexOutOfRangeException.
            /// </summary>
            public ActivityInputs this[int i] => activities[i];
        }

        /// <summary>
        /// Pairs the virtual schedule inputs and outputs of one period at its start with those at
        /// its half step.
        /// </summary>
        [Serializable]
        public sealed record PeriodVirtualScheduleInputsOutputs(VirtualScheduleInputsOutputs periodStart, VirtualScheduleInputsOutputs halfStep);

        [Serializable]
        public sealed partial record SimulatedDataset(ScheduleCaching.CustomizedDataset customized, ScheduleCaching.StructureAnalyzedDataset analyzed, ScheduleCaching.DiffedDataset diffed, ScheduleCaching.UnifiedDataset unified, Simulation.SimulationParameters simulationParameters, TypedIndexArray<Simulation.DiffSimulation> simulations, TypedIndexArray<PeriodVirtualScheduleInputsOutputs> virtualInputsAndOutputs, VirtualScheduleInputsOutputs finalSnapshotVirtualInputsAndOutputs, TypedIndexArray<bool> isActInAnyDrivingPath, TimeSpan time);
    }
}
