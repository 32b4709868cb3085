using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        /// <summary>
        /// What a pass follows: 0 an ordinary calculation; 1 a backward impulse, after which the
        /// lags and dates of shifting activities are placed on finish endpoints; 2 a forward
        /// impulse, which recomputes the shifting statuses and places them on start endpoints.
        /// </summary>
        public enum Impulse
        {
            None = 0,
            Default = 0,
            Backward = 1,
            Forward = 2,
        }

        /// <summary>
        /// The forward pass the inputs ask for: P6's pass, or in SDA mode the progress-override
        /// pass (in its own variant when lags are not counted on the predecessor's calendar) or
        /// the retained-logic pass, each as an ordinary calculation without impulse. The SDA passes
        /// read every predecessor's shifting status, so they get impulse data sized to the network,
        /// with nothing shifting.
        /// </summary>
        public static void forwardPass<a>(ScheduleInputs<a> schedule, ScheduleCalculationBuffers buffers, ForwardPassOutput output, bool finalizeALAPs)
        {
            if (schedule.currentForwardPassMode.Tag == 0)
            {
                forwardPassP6(finalizeALAPs, schedule, output);
                return;
            }
            int numActivities = schedule.activities.rawArrayUnsafe.Length;
            var impulseData = new ImpulseData(int.MaxValue, int.MaxValue, int.MaxValue, new Dictionary<int, int>(),
                new TypedIndexArray<bool>(new bool[numActivities]), new TypedIndexArray<bool>(new bool[numActivities]),
                new TypedIndexArray<ActShiftingStatus>(new ActShiftingStatus[numActivities]), new HashSet<int>(), new List<StableOnFinishMinuteSwitchback>());
            if (schedule.useProgressOverride && schedule.lagCalendarMode == LagCalendarMode.Predecessor)
                forwardPassSDAProgressOverride(finalizeALAPs, schedule, output, TypedIndexArray<InstantWithStability>.Empty, Impulse.None, impulseData);
            else if (schedule.useProgressOverride)
                forwardPassSDAProgressOverrideNonstandardLagCalendar(finalizeALAPs, schedule, output, TypedIndexArray<InstantWithStability>.Empty, Impulse.None, impulseData);
            else
                forwardPassSDARetainedLogic(finalizeALAPs, schedule, buffers, output, TypedIndexArray<InstantWithStability>.Empty, Impulse.None, impulseData);
        }

        /// <summary>
        /// Moves a date by lag working minutes of the calendar. A positive lag ends at the first
        /// instant its working time has run (a finish), a negative one at the last instant before
        /// it runs back (a start), so the result lies as close to the date as the calendar allows.
        /// Example, 8:00-16:00 calendar: Monday 16:00 plus 480 is Tuesday 16:00; Tuesday 16:00 less
        /// 480 is Tuesday 8:00.
        /// </summary>
        public static int applyLag(int date, int lag, Calendars.ProcessedCalendar calendar)
        {
            if (lag == 0)
                return date;
            return lag > 0 ? applyLagWithFinishEndpoint(date, lag, calendar) : applyLagWithStartEndpoint(date, lag, calendar);
        }

        /// <summary>The lagged date placed on the start of the working time it reaches.</summary>
        public static int applyLagWithStartEndpoint(int date, int lag, Calendars.ProcessedCalendar calendar)
        {
            return calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTimeForPotentialNegative(date) + lag);
        }

        /// <summary>The lagged date placed on the finish of the working time before it.</summary>
        public static int applyLagWithFinishEndpoint(int date, int lag, Calendars.ProcessedCalendar calendar)
        {
            return calendar.ToRealTimeFinishForPotentialNegative(calendar.ToWorkingTimeForPotentialNegative(date) + lag);
        }

        /// <summary>
        /// Remaining lag of an FF, SS or SF relationship: the lag less the working minutes it has
        /// run since the predecessor's actual finish (FF) or actual start (SS, SF) up to the data
        /// date, never below 0; none once both ends are done.
        /// </summary>
        internal static int remainingLagAfterActuals<T>(ScheduleInputs<T> schedule, ActivityInputs activity, int lag, ActivityInputs pred, RelationshipType relType, Calendars.ProcessedCalendar lagCalendar, Unit unitVar)
        {
            int predActual = relType == RelationshipType.FF ? pred.actualFinishR : pred.actualStartR;
            if (activity.actualFinishR < int.MaxValue && predActual < int.MaxValue)
                return 0;
            if (predActual <= schedule.dataDate)
                return Math.Max(0, lag - lagCalendar.GetWorkingMinutesBetween(predActual, schedule.dataDate));
            return lag;
        }

        /// <summary>Structural equality of impulse data, field by field; the hash is hashImpulseData.</summary>
        internal static bool impulseDataEquals(ImpulseData @this, ImpulseData obj, IEqualityComparer comp, Unit unitVar)
        {
            return obj != null
                && @this.NextShiftingChangeMinutes == obj.NextShiftingChangeMinutes && @this.NextStartJumpMinutes == obj.NextStartJumpMinutes && @this.NextFinishJumpMinutes == obj.NextFinishJumpMinutes
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.MinRemainingBeforeStall, obj.MinRemainingBeforeStall)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.EligibleForFinishImpulse, obj.EligibleForFinishImpulse)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.IsBeingPushed, obj.IsBeingPushed)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.ShiftingStatuses, obj.ShiftingStatuses)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.PseudoShiftingAlapActs, obj.PseudoShiftingAlapActs)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.StableOnFinishSwitchbacks, obj.StableOnFinishSwitchbacks);
        }

        /// <summary>Allocates the outputs and buffers of one calculation for the given network size.</summary>
        public static ScheduleCalculationOutputs createScheduleOutputs(int numActivities, int numRelationships)
        {
            static TypedIndexArray<T> create<T>(int length) => new TypedIndexArray<T>(new T[length]);

            var forward = new ForwardPassOutput(0, create<ActivityStatus>(numActivities), create<ActivityRetainedAncestorFlags>(numActivities),
                create<int>(numRelationships), create<bool>(numRelationships), create<int>(numActivities), create<int>(numActivities),
                create<int>(numActivities), create<int>(numActivities), new Dictionary<int, int>(), 0, 0);
            var backward = new BackwardPassOutput(0, create<int>(numActivities), create<int>(numActivities),
                create<InstantWithStability>(numActivities), create<InstantWithStability>(numActivities), create<InstantWithStability>(numActivities),
                create<bool>(numActivities), create<int>(numActivities), create<WeakCriticality>(numActivities),
                create<bool>(numRelationships), create<int>(numRelationships));
            var buffers = new ScheduleCalculationBuffers(create<int>(numActivities), new HashSet<int>(), new Stack<int>());
            return new ScheduleCalculationOutputs(forward, backward, buffers);
        }

        public readonly partial struct ActShiftingStatus
        {
            public ActShiftingStatus(bool isStartShifting, bool isFinishShifting, bool isLogicalStartShifting)
            {
                ShiftingFlags = (byte)((isStartShifting ? 4 : 0) | (isFinishShifting ? 2 : 0) | (isLogicalStartShifting ? 1 : 0));
            }

            // The flag byte under the name other files read it by.
            internal byte shiftFlags => ShiftingFlags;

            internal bool IsInProgress() => IsStartOrFinishShifting;
        }

        public abstract partial class CriticalSetCalculationMode
        {
            [SpecialName]
            internal class NormalDebugProxy
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _Normal _obj;

                [DebuggerNonUserCode]
                public NormalDebugProxy(_Normal obj)
                {
                    _obj = obj;
                }
            }

            [SpecialName]
            internal class AnalyzeSetAdditionTimeDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal AnalyzeSetAdditionTime _obj;

                [DebuggerNonUserCode]
                public AnalyzeSetAdditionTimeDebugView(AnalyzeSetAdditionTime obj)
                {
                    _obj = obj;
                }

                [DebuggerNonUserCode]
                public TypedIndexArray<bool> _activityWillBeShifting => _obj._activityWillBeShifting;
            }
        }
    }
}
