/*
 * Defines the shared types for analysing progress arrows across a period. ActivityRowRole is a
 * tagged value ordered by case tag and then by payload. A VirtualScheduleInputsOutputs holds one
 * schedule state: its inputs together with its forward and backward pass results. An
 * IBasicAnalyzer takes two such states, one at the period start and one at the half step, and
 * derives ProgressArrows from them. It then builds a BasicAnalysis whose scheduled outputs and
 * path buffers are rented from an IBasicAnalysisPool, and the analysis keeps a reference to that
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using static Drarotro.Scheduling.Engine;
using UtilFs.Collections;
using Da.Shared;

namespace Da.Arrows
{
    public static partial class Core
    {
        /// <summary>
        /// Specifies how an activity row should be rendered in the tabular view.
        /// </summary>
        public readonly partial struct ActivityRowRole : IEquatable<ActivityRowRole>, IStructuralEquatable, IComparable<ActivityRowRole>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Only a boxed ActivityRowRole can be equal. Any other object, including null, gives
            /// false without throwing.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ActivityRowRole)
                {
                    ActivityRowRole other = (ActivityRowRole)obj;
                    return this.Equals(other);
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// Delegates to the comparer-taking overload, which hashes from the tag and fields
            /// without consulting the comparer, so both hash routes give the same value.
            /// </summary>
            public override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
            /// <summary>
            /// obj must be a boxed ActivityRowRole. The unboxing cast throws for null or any other
            /// type instead of returning an order.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((ActivityRowRole)obj);
            }
            /// <summary>
            /// Orders first by case tag, then by payload. Case 0 compares item, and cases 1 and 2
            /// compare item1 then item2. Any other case ties once the tags are equal.
            /// </summary>
            public int CompareTo(ActivityRowRole obj)
            {
                int num = this._tag;
                int num2 = obj._tag;
                if (num == num2)
                {
                    switch (this.Tag)
                    {
                        default:
                            return 0;
                        case 0:
                            return this.item.CompareTo(obj.item);
                        case 1:
                        case 2:
                            // item1 decides unless the two are equal, and only then does item2
                            // break the tie, so (3,9) sorts before (4,1).
                            int num3 = this.item1.CompareTo(obj.item1);
                            if (num3 < 0)
                            {
                                return num3;
                            }
                            if (num3 > 0)
                            {
                                return num3;
                            }
                            return this.item2.CompareTo(obj.item2);
                    }
                }
                else
                {
                    // The tag difference supplies the sign. Tag 2 against tag 0 returns 2, so
                    // later cases sort after earlier ones.
                    return num - num2;
                }
            }
            /// <summary>
            /// Gives the same ordering as the typed CompareTo and does not use comp. The cast
            /// throws if obj is not an ActivityRowRole.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                ActivityRowRole other = (ActivityRowRole)obj;
                int num = this._tag;
                int num2 = other._tag;
                if (num == num2)
                {
                    switch (this.Tag)
                    {
                        default:
                            return 0;
                        case 0:
                            return this.item.CompareTo(other.item);
                        case 1:
                        case 2:
                            int num3 = this.item1.CompareTo(other.item1);
                            if (num3 < 0)
                            {
                                return num3;
                            }
                            if (num3 > 0)
                            {
                                return num3;
                            }
                            return this.item2.CompareTo(other.item2);
                    }
                }
                else
                {
                    return num - num2;
                }
            }
            /// <summary>
            /// Equal only when the tags match and the payload fields are equal under ==. Cases
            /// outside 0 to 2 are equal on tag alone, which agrees with CompareTo returning 0 for
            /// them.
            /// </summary>
            public bool Equals(ActivityRowRole obj)
            {
                int num = this._tag;
                int num2 = obj._tag;
                if (num == num2)
                {
                    switch (this.Tag)
                    {
                        default:
                            return true;
                        case 0:
                            return this.item == obj.item;
                        case 1:
                        case 2:
                            return this.item1 == obj.item1 && this.item2 == obj.item2;
                    }
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// comp is not consulted, so the result is identical to Equals(ActivityRowRole).
            /// </summary>
            public bool Equals(ActivityRowRole obj, IEqualityComparer comp)
            {
                int num = this._tag;
                int num2 = obj._tag;
                if (num == num2)
                {
                    switch (this.Tag)
                    {
                        default:
                            return true;
                        case 0:
                            return this.item == obj.item;
                        case 1:
                        case 2:
                            return this.item1 == obj.item1 && this.item2 == obj.item2;
                    }
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// Unlike the typed overloads, this rejects a non-ActivityRowRole obj with false
            /// instead of throwing.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (obj is ActivityRowRole)
                {
                    ActivityRowRole other = (ActivityRowRole)obj;
                    return this.Equals(other, comp);
                }
                else
                {
                    return false;
                }
            }
            /// <summary>
            /// Builds a running value seeded with the tag. Each step adds a fixed constant, the
            /// field, and the previous value shifted left by 6 plus shifted right by 2. int
            /// arithmetic wraps silently on overflow in the default unchecked context.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;
                switch (this.Tag)
                {
                    default:
                        // Cases without a payload hash to their tag alone.
                        return this._tag;
                    case 0:
                    {
                        num = 0;
                        // For case 0 the seed is 0, so the shift term vanishes and an item of 5
                        // hashes to -1640531527 + 5.
                        int num2 = -1640531527 + this.item + ((num << 6) + (num >> 2));
                        return num2;
                    }
                    case 1:
                    {
                        num = 1;
                        // item2 is mixed in first with seed 1, whose shift term is 64, and item1
                        // is then mixed with that result. Swapping item1 and item2 therefore
                        // usually changes the hash.
                        int num3 = -1640531527 + this.item2 + ((num << 6) + (num >> 2));
                        int num4 = -1640531527 + this.item1 + ((num3 << 6) + (num3 >> 2));
                        return num4;
                    }
                    case 2:
                    {
                        num = 2;
                        // Same mixing as case 1 but seeded with 2, so equal payloads in cases 1
                        // and 2 hash differently.
                        int num5 = -1640531527 + this.item2 + ((num << 6) + (num >> 2));
                        int num6 = -1640531527 + this.item1 + ((num5 << 6) + (num5 >> 2));
                        return num6;
                    }
                }
            }
        }

        /// <summary>
        /// int-backed with NotDriving at 0, so a default or freshly allocated element reads as
        /// NotDriving.
        /// </summary>
        [Serializable]
        public enum RelDrivingStateForwardPass : int
        {
            NotDriving = 0,
            DrivingRetained = 1,
            DrivingDirect = 2,
        }

        /// <summary>
        /// byte-backed, so an array of these costs one byte per element. NotDriving at 0 is the
        /// default value.
        /// </summary>
        [Serializable]
        public enum RelDrivingStatusBackwardPass : byte
        {
            NotDriving = 0,
            Driving = 1,
            DrivingLongestPath = 2,
        }

        /// <summary>
        /// byte-backed like the backward-pass status. NotOnLongestPath at 0 is what a new array
        /// holds before anything is set.
        /// </summary>
        [Serializable]
        public enum ActLongestPathStatus : byte
        {
            NotOnLongestPath = 0,
            OnLongestPathDirect = 1,
            OnLongestPathRetained = 2,
        }

        /// <summary>
        /// Holds forward pass results for a virtual schedule: one project finish plus three int
        /// arrays of early starts and finishes.
        /// </summary>
        [Serializable]
        public class VirtualForwardPassOutputs
        {
            internal TypedIndexArray<int> actRemEarlyStarts;
            internal TypedIndexArray<int> actRemEarlyFinishes;
            internal TypedIndexArray<int> actLogicalEarlyStarts;
            internal int projectFinish;

            /// <summary>
            /// The parameter order (projectFinish, logical starts, remaining starts, remaining
            /// finishes) differs from the field declaration order. Positional callers must follow
            /// the parameters, not the fields.
            /// </summary>
            public VirtualForwardPassOutputs(int projectFinish, TypedIndexArray<int> actLogicalEarlyStarts, TypedIndexArray<int> actRemEarlyStarts, TypedIndexArray<int> actRemEarlyFinishes) =>
                (this.projectFinish, this.actLogicalEarlyStarts, this.actRemEarlyStarts, this.actRemEarlyFinishes) = (projectFinish, actLogicalEarlyStarts, actRemEarlyStarts, actRemEarlyFinishes);

            public TypedIndexArray<int> ActRemEarlyStarts => actRemEarlyStarts;
            public TypedIndexArray<int> ActRemEarlyFinishes => actRemEarlyFinishes;
            public TypedIndexArray<int> ActLogicalEarlyStarts => actLogicalEarlyStarts;
            public int ProjectFinish => projectFinish;
        }

        /// <summary>
        /// Each value is a distinct power of two, so an arrow can carry several flags at once. For
        /// example, IsSynthetic | IsPast is 3. Test individual flags with a bitwise AND rather than
        /// ==.
        /// </summary>
        [Serializable]
        [Flags]
        public enum ProgressArrowFlags : int
        {
            None = 0,
            IsSynthetic = 1,
            IsPast = 2,
            IsIrregularActual = 4,
            IsContingentOnStartMode = 8,
            IsContingentOnRemStartMode = 16,
            IsVirtualSynthetic = 32,
        }

        /// <summary>
        /// The start kinds take 0 to 2 and the duration kinds 3 to 5, each in the order actual,
        /// remaining, whole. The enum is byte-backed.
        /// </summary>
        [Serializable]
        public enum ProgressArrowType : byte
        {
            ActualStart = 0,
            RemStart = 1,
            Start = 2,
            ActualDur = 3,
            RemDur = 4,
            Dur = 5,
        }

        /// <summary>
        /// Bundles a data date, network, activities, calendars and lags with the forward and
        /// backward pass outputs for one schedule state. The analyzer receives two of these and
        /// compares them.
        /// </summary>
        [Serializable]
        public class VirtualScheduleInputsOutputs
        {
            internal VirtualActivities activities;
            internal Types.VirtualNetworkSnapshot network;
            internal TypedIndexArray<ProcessedCalendar> calendars;
            internal VirtualForwardPassOutputs forwardPassOutputs;
            internal VirtualBackwardPassOutputs backwardPassOutputs;
            internal int dataDate;
            internal TypedIndexArray<int> lags;
            internal bool isProgressOverride;
            /// <summary>
            /// Set by the constructor but exposed by no public getter, so only code inside this
            /// assembly can read it.
            /// </summary>
            internal bool ignoreRetainedLogicForStartToStart;

            public VirtualScheduleInputsOutputs(int dataDate, Types.VirtualNetworkSnapshot network, VirtualActivities activities, TypedIndexArray<ProcessedCalendar> calendars,
                TypedIndexArray<int> lags, VirtualForwardPassOutputs forwardPassOutputs, VirtualBackwardPassOutputs backwardPassOutputs, bool isProgressOverride,
                bool ignoreRetainedLogicForStartToStart)
            {
                (this.dataDate, this.network, this.activities, this.calendars, this.lags) = (dataDate, network, activities, calendars, lags);
                (this.forwardPassOutputs, this.backwardPassOutputs) = (forwardPassOutputs, backwardPassOutputs);
                (this.isProgressOverride, this.ignoreRetainedLogicForStartToStart) = (isProgressOverride, ignoreRetainedLogicForStartToStart);
            }

            // The names the basic analysis (002) reads.
            public int DataDate => dataDate;
            public Types.VirtualNetworkSnapshot Network => network;
            /// <summary>
            /// Returns the array held inside the VirtualActivities wrapper rather than the wrapper
            /// itself, so changes to its elements are visible through both.
            /// </summary>
            public ActivityInputs[] Activities => activities.activities;
            public TypedIndexArray<ProcessedCalendar> Calendars => calendars;
            public TypedIndexArray<int> Lags => lags;
            public VirtualForwardPassOutputs ForwardPass => forwardPassOutputs;
            public VirtualBackwardPassOutputs BackwardPass => backwardPassOutputs;
            public bool IsProgressOverride => isProgressOverride;
        }

        /// <summary>
        /// Wraps one bool array of driving flags from the backward pass.
        /// </summary>
        [Serializable]
        public class VirtualBackwardPassOutputs
        {
            internal TypedIndexArray<bool> relIsDriving;

            public VirtualBackwardPassOutputs(TypedIndexArray<bool> relIsDriving) => this.relIsDriving = relIsDriving;

            public TypedIndexArray<bool> RelIsDriving => relIsDriving;
        }

        /// <summary>
        /// Each rentable kind declared here (outputs, activity id arrays, relationship id arrays
        /// and arrow id arrays) has a matching Return and TryReturn. The element types of the
        /// inherited array pools get TryReturn overloads. HasOutstandingRents reports whether
        /// anything rented is still out.
        /// </summary>
        public interface IBasicAnalysisPool : global::UtilFsCandidates.IArrayPool<Arrow>, global::UtilFsCandidates.IArrayPool<PathInfo>, global::UtilFsCandidates.IArrayPool<ActivityRowDetailInfo>, global::UtilFsCandidates.IArrayPool<int>, global::UtilFsCandidates.IArrayPool<GanttRowDirectoryInfo>
        {
            /// <summary>
            /// Returns a disposable generation that is ended through Commit with a mode. What each
            /// mode does is left to the implementation.
            /// </summary>
            IBasicAnalysisPoolGeneration StartNewGeneration();

            /// <summary>
            /// Sized by the number of activity arrows and relationship arrows the outputs must
            /// cover.
            /// </summary>
            BasicAnalysisSchedulingOutputs RentOutputs(int numActArrows, int numRelArrows);
            int[] RentActIdArray(int minLength);
            int[] RentRelIdArray(int minLength);
            ArrowId[] RentArrowIdArray(int minLength);

            void ReturnOutputs(BasicAnalysisSchedulingOutputs outputs);
            void ReturnActIdArray(int[] array);
            void ReturnRelIdArray(int[] array);
            void ReturnArrowIdArray(ArrowId[] array);

            void TryReturnOutputs(BasicAnalysisSchedulingOutputs outputs);
            void TryReturnActIdArray(int[] array);
            void TryReturnRelIdArray(int[] array);
            void TryReturnArrowIdArray(ArrowId[] array);

            void TryReturn(GanttRowDirectoryInfo[] array);
            void TryReturn(int[] array);
            void TryReturn(ActivityRowDetailInfo[] array);
            void TryReturn(PathInfo[] array);
            void TryReturn(Arrow[] array);

            bool HasOutstandingRents { get; }
        }

        /// <summary>
        /// Result of analyzing one period (002's analyzeProgress): the arrows, the schedule at the
        /// period start and with the progress (both rented from the pool) with their target
        /// finishes, the sweep direction, the impact of each arrow and the driving paths, whose
        /// activities, relationships and arrows lie in the three rented buffers.
        /// </summary>
        [Serializable]
        public class BasicAnalysis
        {
            /// <summary>
            /// The pool that lent the rented schedules and path buffers, kept alongside them so
            /// they can be handed back to it.
            /// </summary>
            internal IBasicAnalysisPool pool;
            internal ProgressArrows progressArrows;
            internal BasicAnalysisSchedulingOutputs scheduledForwardPass;
            internal int originalTargetFinish;
            internal BasicAnalysisSchedulingOutputs scheduledActualVsRem;
            internal int targetFinish;
            internal bool forwardSweep;
            /// <summary>
            /// ValueNone when there is no virtual target finish. FSharpValueOption is a struct, so
            /// the field holds the value inline.
            /// </summary>
            internal FSharpValueOption<int> virtTargetFinish;
            internal TypedIndexArray<ArrowImpact> actArrowImpacts;
            internal TypedIndexArray<ArrowImpact> relArrowImpacts;
            internal BasicAnalysisPath[] pathsForBackPaths;
            internal int[] pathActIdsBuf;
            internal int[] pathRelIdsBuf;
            internal ArrowId[] pathArrowIdsBuf;

            public BasicAnalysis(IBasicAnalysisPool pool, ProgressArrows progressArrows, BasicAnalysisSchedulingOutputs scheduledForwardPass, int originalTargetFinish,
                BasicAnalysisSchedulingOutputs scheduledActualVsRem, int targetFinish, bool forwardSweep, FSharpValueOption<int> virtTargetFinish,
                TypedIndexArray<ArrowImpact> actArrowImpacts, TypedIndexArray<ArrowImpact> relArrowImpacts, BasicAnalysisPath[] pathsForBackPaths,
                int[] pathActIdsBuf, int[] pathRelIdsBuf, ArrowId[] pathArrowIdsBuf)
            {
                (this.pool, this.progressArrows, this.scheduledForwardPass, this.originalTargetFinish) = (pool, progressArrows, scheduledForwardPass, originalTargetFinish);
                (this.scheduledActualVsRem, this.targetFinish, this.forwardSweep, this.virtTargetFinish) = (scheduledActualVsRem, targetFinish, forwardSweep, virtTargetFinish);
                (this.actArrowImpacts, this.relArrowImpacts, this.pathsForBackPaths) = (actArrowImpacts, relArrowImpacts, pathsForBackPaths);
                (this.pathActIdsBuf, this.pathRelIdsBuf, this.pathArrowIdsBuf) = (pathActIdsBuf, pathRelIdsBuf, pathArrowIdsBuf);
            }
        }

        /// <summary>
        /// A disposable scope for pool use. Commit chooses how the generation ends before disposal.
        /// </summary>
        public interface IBasicAnalysisPoolGeneration : IDisposable
        {
            void Commit(BasicAnalysisPoolGenerationCommitMode mode);
        }

        /// <summary>
        /// GetDataSetPool sizes a pool from the activity and relationship counts.
        /// DetermineProgressArrows derives arrows from the period-start and half-step states.
        /// Analyze takes that pool and those arrows and returns the BasicAnalysis.
        /// </summary>
        public interface IBasicAnalyzer
        {
            IBasicAnalysisPool GetDataSetPool(int numActivities, int numRelationships);

            ProgressArrows DetermineProgressArrows(VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs);

            /// <summary>
            /// Writes into the two caller-supplied sets the activity and relationship arrows
            /// connected to arrowId, rather than returning them.
            /// </summary>
            void FindConnectedProgressArrows(VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs, BasicAnalysisSchedulingOutputs halfStepOutputs, ProgressArrows arrows, ArrowId arrowId, HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows);

            /// <summary>
            /// Has no return value. Results are written into the supplied outputs, with the arrows
            /// in excludedArrows left out.
            /// </summary>
            void Schedule(BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs beforeInputsOutputs, VirtualScheduleInputsOutputs afterInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows, BasicAnalysis analysis, BasicAnalysisSchedulingOutputs outputs);

            BasicAnalysis Analyze(IBasicAnalysisPool pool, int periodIdx, Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs periodStartInputsOutputs, VirtualScheduleInputsOutputs halfStepInputsOutputs, ProgressArrows arrows, HashSet<ArrowId> excludedArrows);
        }
    }
}
