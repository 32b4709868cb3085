using System;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Da
{
    public static partial class Customization
    {
        /// <summary>
        /// The remaining duration of each activity at the end of the period: the after snapshot's
        /// for an activity unfinished there, 0 for one finished or gone. Progress during the
        /// period never takes an activity below it.
        /// </summary>
        [Serializable]
        public sealed class CustomizedDurations
        {
            public CustomizedDurations(TypedIndexArray<int> effectiveActRemainingDurations)
            {
                this.effectiveActRemainingDurations = effectiveActRemainingDurations;
            }

            public TypedIndexArray<int> effectiveActRemainingDurations { get; }
        }

        /// <summary>
        /// One period of the customized dataset, from its first snapshot (pre) to the next (post):
        /// the structure its simulation runs on (the pre snapshot's), the progress events of the
        /// diff, the activities unfinished at the period start, and what the simulation needs of
        /// the durations and the added relationships.
        /// </summary>
        [Serializable]
        public sealed class CustomizedDiff
        {
            internal readonly int _periodId;
            internal readonly Types.ScheduleSnapshot _pre;
            internal readonly Types.ScheduleSnapshot _post;

            public CustomizedDiff(int periodId, Types.ScheduleSnapshot pre, Types.ScheduleSnapshot post, ScheduleStructure.Structure mapping,
                ActivityStartedEvent[] activityStartedEvents, ActivityFinishedEvent[] activityFinishedEvents,
                ActivityIrregularStartEvent[] irregularStartEvents, ActivityIrregularFinishEvent[] irregularFinishEvents,
                ActivityIrregularStartEvent[] remainingIrregularStartEvents, ActivityIrregularFinishEvent[] remainingIrregularFinishEvents,
                int[] unfinishedActivities, CustomizedDurations durations, HashSet<int> zeroRemainingDurationActIdSetHash, HashSet<int> addedActivityRelationships)
            {
                _periodId = periodId;
                _pre = pre;
                _post = post;
                this.mapping = mapping;
                this.activityStartedEvents = activityStartedEvents;
                this.activityFinishedEvents = activityFinishedEvents;
                this.irregularStartEvents = irregularStartEvents;
                this.irregularFinishEvents = irregularFinishEvents;
                this.remainingIrregularStartEvents = remainingIrregularStartEvents;
                this.remainingIrregularFinishEvents = remainingIrregularFinishEvents;
                this.unfinishedActivities = unfinishedActivities;
                this.durations = durations;
                this.zeroRemainingDurationActIdSetHash = zeroRemainingDurationActIdSetHash;
                this.addedActivityRelationships = addedActivityRelationships;
            }

            public int periodId => _periodId;
            public Types.ScheduleSnapshot pre => _pre;
            public Types.ScheduleSnapshot post => _post;
            public ScheduleStructure.Structure mapping { get; }
            public ActivityStartedEvent[] activityStartedEvents { get; }
            public ActivityFinishedEvent[] activityFinishedEvents { get; }
            public ActivityIrregularStartEvent[] irregularStartEvents { get; }
            public ActivityIrregularFinishEvent[] irregularFinishEvents { get; }
            /// <summary>Irregular starts that lie after the period, still to come.</summary>
            public ActivityIrregularStartEvent[] remainingIrregularStartEvents { get; }
            public ActivityIrregularFinishEvent[] remainingIrregularFinishEvents { get; }
            /// <summary>Activities in the pre snapshot without an actual finish, in id order.</summary>
            public int[] unfinishedActivities { get; }
            public CustomizedDurations durations { get; }
            /// <summary>Activities unfinished at the period start with no remaining duration.</summary>
            public HashSet<int> zeroRemainingDurationActIdSetHash { get; }
            /// <summary>The activities at either end of a relationship that the post snapshot adds.</summary>
            public HashSet<int> addedActivityRelationships { get; }
        }
    }
}
