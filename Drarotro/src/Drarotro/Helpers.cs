using System;
using System.Collections.Generic;
using Drarotro.Scheduling;

namespace Drarotro
{
    public static partial class Helpers
    {
        /// <summary>
        /// The activity's run of predecessor relationships: from its predecessor offset through
        /// the entry carrying the final bit; empty when the offset is negative.
        /// </summary>
        public static Span<RelationshipInputs> getActivityPredecessorRelationships<T>(ScheduleInputs<T> schedule, ActivityInputs activity)
        {
            return relationshipRun(schedule.predecessorRelationships.rawArrayUnsafe, activity.predsOffset_activityType >> 3);
        }

        /// <summary>The activity's run of successor relationships, as above from its successor offset.</summary>
        public static Span<RelationshipInputs> getActivitySuccessorRelationships<T>(ScheduleInputs<T> schedule, ActivityInputs activity)
        {
            return relationshipRun(schedule.successorRelationships, activity.succsOffset);
        }

        private static Span<RelationshipInputs> relationshipRun(RelationshipInputs[] relationships, int offset)
        {
            if (offset < 0)
                return Span<RelationshipInputs>.Empty;
            int last = offset;
            while ((relationships[last].exists_ignored_hasLag_unused_isFinal_relType_id & 0x8000000) == 0)
                last++;
            return new Span<RelationshipInputs>(relationships, offset, last - offset + 1);
        }

        /// <summary>
        /// Packs a constraint for ActivityInputs.exists_activityConstraint (without the existence
        /// bit): the date in minutes from baseDate shifted left by 3, or'ed with the
        /// ActivityConstraintType code. The forward pass knows early dates only, so Start On and
        /// Finish On act as their on-or-after forms, a late date counts through its early
        /// partner, and a late date alone packs to 0 like As Soon As Possible.
        /// </summary>
        public static int mapActivityConstraint(DateTime baseDate, ActivityConstraint constraint)
        {
            static int pack(DateTime baseDate, DateTime date, ActivityConstraintType code)
            {
                int minutes = Math.Clamp(Calendars.dateTimeToMinForPotentialNegative(baseDate, date), 0, (1 << 28) - 1);
                return (minutes << 3) | (int)code;
            }

            static int packEarly(DateTime baseDate, EarlyDateConstraint early) =>
                early is EarlyDateConstraint.FinishOnOrAfter
                    ? pack(baseDate, early.Item, ActivityConstraintType.FinishOnOrAfter)
                    : pack(baseDate, early.Item, ActivityConstraintType.StartOnOrAfter);

            switch (constraint)
            {
                case ActivityConstraint.StartOn startOn:
                    return pack(baseDate, startOn.Item, ActivityConstraintType.StartOnOrAfter);
                case ActivityConstraint.FinishOn finishOn:
                    return pack(baseDate, finishOn.Item, ActivityConstraintType.FinishOnOrAfter);
                case ActivityConstraint.MandatoryStart mandatoryStart:
                    return pack(baseDate, mandatoryStart.Item, ActivityConstraintType.MandatoryStart);
                case ActivityConstraint.MandatoryFinish mandatoryFinish:
                    return pack(baseDate, mandatoryFinish.Item, ActivityConstraintType.MandatoryFinish);
                case ActivityConstraint.EarlyDate earlyDate:
                    return packEarly(baseDate, earlyDate.Item.Item1);
                case ActivityConstraint.LateDate lateDate:
                    return lateDate.Item.Item2.IsSome ? packEarly(baseDate, lateDate.Item.Item2.Value) : 0;
                default:
                    return constraint.Tag == 7 ? (int)ActivityConstraintType.ALAP : 0;
            }
        }

        /// <summary>Numbers keys densely from 0 in the order first seen.</summary>
        public sealed class AutoIncrementDictionary<T>
        {
            private readonly Dictionary<T, int> ids = new Dictionary<T, int>();

            public int Count => ids.Count;

            public int GetOrIncrement(T key)
            {
                if (!ids.TryGetValue(key, out var id))
                {
                    id = ids.Count;
                    ids.Add(key, id);
                }
                return id;
            }
        }
    }
}
