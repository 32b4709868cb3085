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
            public int GetTargetFinish(FSharpValueOption<int> targetActivity)
            {
                // When no target activity is given, the stored fnq value is returned instead of a
                // per-activity lookup.
                if (targetActivity.IsValueNone) return fnq;
                int idx = targetActivity.Item;
                int early = fnw.rawArrayUnsafe[idx];
                // int.MaxValue in fnw marks an unset value for this activity, so the value from
                // fnt at the same index is used instead.
                if (early < int.MaxValue) return early;
                return fnt.rawArrayUnsafe[idx];
            }

            /// <summary>
            /// Copies every result field into an existing instance, so the target's arrays must
            /// already be allocated and sized to match this one.
            /// </summary>
            public void CopyTo(BasicAnalysisSchedulingOutputs outputs)
            {
                // fnq is a plain value and is assigned directly, while each array field is copied
                // element by element into the target's own storage.
                outputs.fnq = fnq;
                Temporary.Instance__CopyTo<int>(fnr, outputs.fnr);
                Temporary.Instance__CopyTo<int>(fns, outputs.fns);
                Temporary.Instance__CopyTo<int>(fnt, outputs.fnt);
                Temporary.Instance__CopyTo<int>(fnu, outputs.fnu);
                Temporary.Instance__CopyTo<int>(fnv, outputs.fnv);
                Temporary.Instance__CopyTo<int>(fnw, outputs.fnw);
                Temporary.Instance__CopyTo<ScheduledActivitySegments>(fnx, outputs.fnx);
                Temporary.Instance__CopyTo<RelDrivingStatusForwardPass>(fny, outputs.fny);
                Temporary.Instance__CopyTo<int>(fnz, outputs.fnz);
                Temporary.Instance__CopyTo<RelDrivingStatusBackwardPass>(fod, outputs.fod);
                Temporary.Instance__CopyTo<ActLongestPathStatus>(foe, outputs.foe);
                Temporary.Instance__CopyTo<bool>(fof, outputs.fof);
                Temporary.Instance__CopyTo<bool>(fog, outputs.fog);
                Temporary.Instance__CopyTo<bool>(foh, outputs.foh);
                Temporary.Instance__CopyTo<ScheduleProgressArrow>(fob, outputs.fob);
                Temporary.Instance__CopyTo<ScheduleProgressArrow>(foc, outputs.foc);
            }

            public void ReturnToPool()
            {
                // After this call the instance belongs to the pool and must not be read or written
                // by the caller.
                pool.ReturnOutputs(this);
            }

            public void TryReturnToPool()
            {
                // Unlike ReturnToPool, this goes through the pool's TryReturnOutputs path.
                pool.TryReturnOutputs(this);
            }
        }

        /// <summary>
        /// Holds per-period counts of paths, arrows and activities, each split by impact category.
        /// </summary>
        [Serializable]
        public sealed record ArrowsAnalysisPeriodReportStats(int numImpactfulPaths, int numNearImpactfulPaths, int numImpactfulArrows, int numNearImpactfulArrows, int numNonImpactfulArrows, int numImpactfulActs, int numNearImpactfulActs, int numNonImpactfulActs);

        /// <summary>
        /// Each public view is backed by a read-only memory field, and several of these sit next to
        /// a nullable raw buffer field.
        /// </summary>
        [Serializable]
        public class BasicAnalysisPeriodReport
        {
            internal BasicAnalysis analysisValue;
            internal ArrowsAnalysisPeriodReportStats statsValue;
            internal int[]? primaryGanttRowsBuf;
            internal int periodIdValue;
            internal PathInfo[]? pathRowDetailBuf;
            internal ReadOnlyMemory<PathInfo> pathRowDetailValue;
            internal TypedIndexReadOnlyMemory<int> lastActivityGanttRowsValue;
            internal GanttRowDirectoryInfo[]? ganttRowDirectoryBuf;
            internal TypedIndexReadOnlyMemory<GanttRowDirectoryInfo> ganttRowDirectoryValue;
            internal Arrow[]? arrowsBuf;
            internal ReadOnlyMemory<Arrow> arrowsValue;
            /// <summary>
            /// This counter is static, so it is shared by every report instance.
            /// </summary>
            internal static int nextId = 0;
            internal ActivityRowDetailInfo[]? activityRowDetailBuf;
            internal ReadOnlyMemory<ActivityRowDetailInfo> activityRowDetailValue;
            /// <summary>
            /// lockObj guards refCount and disposed, which track how many holders share this
            /// report.
            /// </summary>
            internal object lockObj = new object();
            internal int refCount = 0;
            internal bool disposed = false;

            public BasicAnalysis analysis => analysisValue;
            public int periodId => periodIdValue;
            public TypedIndexReadOnlyMemory<GanttRowDirectoryInfo> ganttRowDirectory => ganttRowDirectoryValue;
            public TypedIndexReadOnlyMemory<int> lastActivityGanttRows => lastActivityGanttRowsValue;
            public ReadOnlyMemory<ActivityRowDetailInfo> activityRowDetail => activityRowDetailValue;
            public ReadOnlyMemory<PathInfo> pathRowDetail => pathRowDetailValue;
            public ReadOnlyMemory<Arrow> arrows => arrowsValue;
            public ArrowsAnalysisPeriodReportStats stats => statsValue;
        }

        [Serializable]
        public class VirtualActivities
        {
            internal ActivityInputs[] activities;
            /// <summary>
            /// The indexer reads straight from the array, so an out-of-range index throws.
            /// </summary>
            public ActivityInputs this[int i] => activities[i];
        }

        /// <summary>
        /// Pairs the virtual schedule state at the start of a period with the state at its half
        /// step.
        /// </summary>
        [Serializable]
        public sealed record PeriodVirtualScheduleInputsOutputs(VirtualScheduleInputsOutputs periodStart, VirtualScheduleInputsOutputs halfStep);

        [Serializable]
        public sealed partial record SimulatedDataset(ScheduleCaching.CustomizedDataset customized, ScheduleCaching.StructureAnalyzedDataset analyzed, ScheduleCaching.DiffedDataset diffed, ScheduleCaching.UnifiedDataset unified, Simulation.SimulationParameters simulationParameters, TypedIndexArray<Simulation.DiffSimulation> simulations, TypedIndexArray<PeriodVirtualScheduleInputsOutputs> virtualInputsAndOutputs, VirtualScheduleInputsOutputs finalSnapshotVirtualInputsAndOutputs, TypedIndexArray<bool> isActInAnyDrivingPath, TimeSpan time);
    }
}
