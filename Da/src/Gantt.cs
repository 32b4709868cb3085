/*
 * Builds the drawing data for one Gantt row: the activity's incoming and outgoing links, each with
 * a style, and the bar's actual and forecast intervals with a criticality shade. Every fill method
 * writes into the RowGeometry it is given. Per-relationship inputs (remaining lags, driving dates,
 * their active and driving flags) sit in arrays indexed by the low 25 bits of a relationship's
 * packed word. Link styles come from the weak-criticality flags of the two linked activities,
 * after the relationship type is rewritten for the predecessor's activity type. When the
 * schedule's forward-pass mode has tag 1, actual dates flagged as lying in the future are drawn
 * from the period-start data date, and their real dates are kept as separate markers.
 */
using System.Linq;
using Drarotro.Scheduling;
using UtilFs.Collections;
using Da.Shared;
using Controls;
using Cs_WeakCriticality = Drarotro.Scheduling.WeakCriticality;

namespace Da
{
    public static partial class Gantt
    {
        /// <summary>
        /// The low 25 bits of a relationship's packed word give its index into the per-relationship
        /// arrays; bits 25 and 26, read with &gt;&gt; 25 and &amp; 3, give the relationship type.
        /// For example, word 0x02000005 gives index 5 and type value 1.
        /// </summary>
        private const int RelIdMask = 0x1FFFFFF;
        /// <summary>
        /// This is the sign bit, so any packed word with it set is negative as an int; the code
        /// therefore tests it with a mask and != 0 rather than a comparison with zero.
        /// </summary>
        private const int RelExistsFlag = int.MinValue;
        /// <summary>
        /// These bit masks are tested against the activity's packed flags word: 8 is bit 3 and 16
        /// is bit 4. Each is checked on its own, so both can be set at once.
        /// </summary>
        private const int StartedInFutureFlag = 8;
        private const int FinishedInFutureFlag = 16;

        /// <summary>
        /// Determine incoming links for the current activity row being assembled,
        /// then outgoing links for that same row.
        /// </summary>
        internal static void FillRowLinks(
            ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            TypedIndexArray<ActivityInputs> activities,
            TypedIndexArray<int> remLags,
            TypedIndexArray<int> relDrivingDates,
            TypedIndexArray<bool> relDrivingDateIsActive,
            TypedIndexArray<bool> relIsDriving,
            TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
            RowGeometry geom,
            int actId,
            ActivityInputs activity,
            Microsoft.FSharp.Core.Unit unitVar)
        {
            // The list is cleared before filling, so a geom filled earlier keeps none of its old
            // links; without this, incoming links would pile up across calls.
            geom.incomingLinks.Clear();

            // Each entry is one relationship in which the given activity is the successor; its
            // relatedId is the predecessor's activity id.
            var predRels = Drarotro.Helpers.getActivityPredecessorRelationships<Types.UnifiedCalendarVersion>(schedule, activity);

            for (int p = 0; p < predRels.Length; p++)
            {
                ref var predRel = ref predRels[p];

                var predRelInputs = predRel;
                var predActId = predRelInputs.relatedId * 1;
                var relActId = predActId * 1;
                // This index selects the relationship's slot in remLags, relDrivingDates,
                // relDrivingDateIsActive and relIsDriving. It is not the predecessor's activity
                // id.
                var relInputsIdx = (predRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id & RelIdMask) * 1;
                var rt = (Drarotro.RelationshipType)((predRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);

                // The style is chosen in three steps: an inactive driving date gives Inactive, an
                // active but non-driving relationship gives NonDriving, and only an active driving
                // relationship is styled from criticality as Critical or Normal.
                LinkStyle ls;
                if (relDrivingDateIsActive.rawArrayUnsafe[relInputsIdx])
                {
                    if (relIsDriving.rawArrayUnsafe[relInputsIdx])
                    {
                        // The predecessor-side lookup checks the criticality flag on the
                        // predecessor's end of the relationship and whether this activity is
                        // critical-like; the final argument is not read.
                        ls = PredecessorLinkStyle2(activities, actWeakCriticality, actId, relActId, rt, null);
                    }
                    else
                    {
                        ls = LinkStyle.NonDriving;
                    }
                }
                else
                {
                    ls = LinkStyle.Inactive;
                }

                var linkActId = predActId;
                var relType = (Drarotro.RelationshipType)((predRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
                
                double actLag;
                // A remaining lag of exactly 0 is stored as NaN. Any other value, negative ones
                // included, is carried over as a double; for example 240 becomes 240.0 and -60
                // becomes -60.0.
                if (remLags.rawArrayUnsafe[relInputsIdx] == 0)
                {
                    actLag = double.NaN;
                }
                else
                {
                    actLag = remLags.rawArrayUnsafe[relInputsIdx];
                }
                
                var relDrivingDate = relDrivingDates.rawArrayUnsafe[relInputsIdx];
                // The exists flag is the sign bit of the packed word, so it is read independently
                // of the 25-bit index and the type bits.
                var relExists = (predRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id & RelExistsFlag) != 0;
                var linkStyle = ls;
                
                var incomingLink = new LinkData(linkActId, relType, actLag, relDrivingDate, relExists, linkStyle);
                geom.incomingLinks.Add(incomingLink);
            }

            // The outgoing list is cleared for the same reason as the incoming one, and only after
            // all incoming links have been added.
            geom.outgoingLinks.Clear();
        
            // Each entry here is one relationship in which the given activity is the predecessor;
            // relatedId is the successor's activity id.
            var succRels = Drarotro.Helpers.getActivitySuccessorRelationships<Types.UnifiedCalendarVersion>(schedule, activity);
        
            for (int s = 0; s < succRels.Length; s++)
            {
                ref var succRel = ref succRels[s];

                var succRelInputs = succRel;
                var succActId = succRelInputs.relatedId * 1;
                var succRelInputsIdx = (succRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id & RelIdMask) * 1;
                var rt = (Drarotro.RelationshipType)((succRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);

                LinkStyle ls;
                // The same three-step choice of Inactive, NonDriving or a criticality-based style
                // applies here, read from this relationship's own slot.
                if (relDrivingDateIsActive.rawArrayUnsafe[succRelInputsIdx])
                {
                    if (relIsDriving.rawArrayUnsafe[succRelInputsIdx])
                    {
                        // In an outgoing link the current activity is the predecessor, so the
                        // successor-side lookup normalizes the type by this activity's own type
                        // and takes the start or finish flag from it.
                        ls = SuccessorLinkStyle2(activities, actWeakCriticality, actId, succActId, rt, null);
                    }
                    else
                    {
                        ls = LinkStyle.NonDriving;
                    }
                }
                else
                {
                    ls = LinkStyle.Inactive;
                }

                var linkActId = succActId;
                var relType = (Drarotro.RelationshipType)((succRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);

                double actLag;
                // As for incoming links, a zero remaining lag becomes NaN and any other value is
                // converted to a double unchanged.
                if (remLags.rawArrayUnsafe[succRelInputsIdx] == 0)
                {
                    actLag = double.NaN;
                }
                else
                {
                    actLag = remLags.rawArrayUnsafe[succRelInputsIdx];
                }

                var relDrivingDate = relDrivingDates.rawArrayUnsafe[succRelInputsIdx];
                var relExists = (succRelInputs.exists_ignored_hasLag_unused_isFinal_relType_id & RelExistsFlag) != 0;
                var linkStyle = ls;

                var outgoingLink = new LinkData(linkActId, relType, actLag, relDrivingDate, relExists, linkStyle);
                geom.outgoingLinks.Add(outgoingLink);
            }
        }


        /// <summary>
        /// Populate the bar geometry coordinates/styles (actual and forecast portions, shade).
        /// </summary>
        internal static void FillForecastBarGeometry(
            ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            TypedIndexArray<int> actRemStarts,
            TypedIndexArray<int> actRemFinishes,
            int currentInstantMin,
            int mediumLinkMaxFloat,
            RowGeometry geom,
            int actId,
            ActivityInputs activity,
            int totalFloat,
            Microsoft.FSharp.Core.Unit unitVar)
        {
            // The initial 0 is always overwritten by one of the two branches below.
            var actualPortionStart = 0;
            double? actualPortionStartD;

            // Any forward-pass mode tag other than 1 draws the actual portion from the raw actual
            // start with no clamping.
            if (schedule.currentForwardPassMode.Tag != 1)
            {
                actualPortionStart = activity.actualStartR;

                // A future-start marker is set only when actualStartR is not int.MaxValue and is
                // after currentInstantMin. For example, with currentInstantMin = 1000, an actual
                // start of 1200 gives a marker at 1200.0, while 900 gives null.
                if (activity.actualStartR < int.MaxValue && activity.actualStartR > currentInstantMin)
                {
                    actualPortionStartD = (double)activity.actualStartR;
                }
                else
                {
                    actualPortionStartD = null;
                }
            }
            else
            {
                var periodStart = schedule.periodStartDataDate;

                // With the started-in-future bit set, the actual portion begins at the
                // period-start data date and the real actual start is kept only as the marker
                // below. Without the bit, the real start is used and there is no marker.
                if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & StartedInFutureFlag) != 0)
                {
                    actualPortionStart = periodStart;
                }
                else
                {
                    actualPortionStart = activity.actualStartR;
                }

                if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & StartedInFutureFlag) != 0)
                {
                    actualPortionStartD = (double)activity.actualStartR;
                }
                else
                {
                    actualPortionStartD = null;
                }
            }

            // The actual portion always ends at currentInstantMin, whatever the activity's actual
            // finish, because the forecast portion covers the rest of the bar.
            geom.actualPartX = new CoordinateInterval((double)actualPortionStart, (double)currentInstantMin);
            geom.futureActualStartX = actualPortionStartD;
            // A forecast bar never carries a future-finish marker; only FillActualBarGeometry sets
            // one.
            geom.futureActualFinishX = null;

            // The forecast portion spans the remaining start and finish stored for this activity
            // id in the two remaining-date arrays.
            geom.forecastPartX = new CoordinateInterval((double)actRemStarts.rawArrayUnsafe[actId], (double)actRemFinishes.rawArrayUnsafe[actId]);
            // The shade comes from total float: 0 or less gives Critical, up to mediumLinkMaxFloat
            // gives MiddleCritical, and anything more gives Normal. With mediumLinkMaxFloat = 480,
            // a float of -10 gives Critical, 300 gives MiddleCritical and 600 gives Normal. If
            // mediumLinkMaxFloat is 0 or less, MiddleCritical cannot occur.
            geom.barShade = (totalFloat <= 0) ? BarShade.Critical : ((totalFloat <= mediumLinkMaxFloat) ? BarShade.MiddleCritical : BarShade.Normal);
        }


        /// <summary>
        /// Populate the bar geometry from the actual dates only, without a forecast portion.
        /// </summary>
        internal static void FillActualBarGeometry(
            ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            RowGeometry geom,
            ActivityInputs activity,
            Microsoft.FSharp.Core.Unit unitVar)
        {
            var actualPortionStart = 0;
            var actualPortionEnd = 0;

            double? actualPortionStartD;
            double? actualPortionEndD;

            actualPortionEndD = null;

            // Outside forward-pass mode tag 1, the bar runs from the raw actual start to the raw
            // actual finish with no future markers.
            if (schedule.currentForwardPassMode.Tag != 1)
            {
                actualPortionStart = activity.actualStartR;
                actualPortionEnd = activity.actualFinishR;

                actualPortionStartD = null;
                actualPortionEndD = null;
            }
            else
            {
                {
                    var periodStart = schedule.periodStartDataDate;

                    // A start flagged as in the future is drawn from the period-start data date
                    // instead of the actual start.
                    if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & StartedInFutureFlag) != 0)
                    {
                        actualPortionStart = periodStart;
                    }
                    else
                    {
                        actualPortionStart = activity.actualStartR;
                    }
                }

                {
                    var periodStart = schedule.periodStartDataDate;

                    // The finish is clamped by its own flag, independently of the start. If both
                    // flags are set, both ends sit at the period-start data date, giving a
                    // zero-width actual portion, and the two markers below hold the real dates.
                    if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & FinishedInFutureFlag) != 0)
                    {
                        actualPortionEnd = periodStart;
                    }
                    else
                    {
                        actualPortionEnd = activity.actualFinishR;
                    }
                }

                // Each marker holds the unclamped actual date only when its flag is set, so a
                // marker is present exactly where its bar end was moved to the period start.
                if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & StartedInFutureFlag) != 0)
                {
                    actualPortionStartD = (double)activity.actualStartR;
                }
                else
                {
                    actualPortionStartD = null;
                }

                if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & FinishedInFutureFlag) != 0)
                {
                    actualPortionEndD = (double)activity.actualFinishR;
                }
                else
                {
                    actualPortionEndD = null;
                }
            }

            // This interval uses the possibly clamped ends, while the markers keep the real dates.
            geom.actualPartX = new CoordinateInterval((double)actualPortionStart, (double)actualPortionEnd);
            geom.futureActualStartX = actualPortionStartD;
            geom.futureActualFinishX = actualPortionEndD;

            // An actual-only bar has an empty forecast portion and always gets the Normal shade;
            // this method receives no float value to shade by.
            geom.forecastPartX = CoordinateInterval.Empty;
            geom.barShade = BarShade.Normal;
        }


        /// <summary>
        /// Relationship type as seen from the predecessor's type: on a start milestone the
        /// finish side counts as the start, on a finish milestone the start side counts as the finish.
        /// </summary>
        private static Drarotro.RelationshipType NormalizeRelType(
            Drarotro.RelationshipType relType,
            ActivityInputs predecessor)
        {
            // The low 3 bits of predsOffset_activityType hold the predecessor's activity type
            // code, and only codes 1 and 2 change the relationship type.
            switch (predecessor.predsOffset_activityType & 7)
            {
                // Code 1 turns a finish on the predecessor side into a start: FS becomes SS and FF
                // becomes SF, while SS and SF stay as they are.
                case 1:
                    if (relType == Drarotro.RelationshipType.FS) return Drarotro.RelationshipType.SS;
                    if (relType == Drarotro.RelationshipType.FF) return Drarotro.RelationshipType.SF;
                    return relType;

                // Code 2 turns a start on the predecessor side into a finish: SS becomes FS and SF
                // becomes FF, while FS and FF stay as they are.
                case 2:
                    if (relType == Drarotro.RelationshipType.SS) return Drarotro.RelationshipType.FS;
                    if (relType == Drarotro.RelationshipType.SF) return Drarotro.RelationshipType.FF;
                    return relType;

                // Every other type code leaves the relationship type unchanged.
                default:
                    return relType;
            }
        }


        /// <summary>
        /// Predecessor-based link-style lookup.
        /// </summary>
        internal static LinkStyle PredecessorLinkStyle1(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int predActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // Mask 12 is 4 | 8, so the current activity counts as critical-like if either its
            // start-critical or its finish-critical bit is set.
            var actIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[actId].data & 12) != 0;

            // The type is normalized by the predecessor's activity type, because the first letter
            // of the type names the predecessor's end, and that letter picks which of its flags is
            // checked.
            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[predActId]);

            var predIsStartCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 4) == 4;
            var predIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 8) == 8;

            // The first letter of the normalized type picks the predecessor flag: F uses the
            // finish-critical bit 8, S uses the start-critical bit 4. For example, with
            // predecessor data 8, activity data 4 and type FS, the result is Critical. If the
            // predecessor has type code 1, FS becomes SS, bit 4 is clear, and the result is
            // Normal. Any type not matched falls through to Normal.
            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }

        /// <summary>
        /// Successor-based link-style lookup.
        /// </summary>
        internal static LinkStyle SuccessorLinkStyle1(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int succActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // Here the successor's flags decide whether the far end is critical-like, again
            // meaning bit 4 or bit 8 is set.
            var succIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;

            // The current activity is the predecessor in this relationship, so its own type
            // normalizes the relationship type and its own start or finish bit is checked.
            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[actId]);

            var actIsStartCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 4) == 4;
            var actIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 8) == 8;

            // The first letter again picks the flag, now on the current activity. For example,
            // with activity data 4, successor data 8 and type SF, the result is Critical; with
            // activity data 8 and the same type, it is Normal.
            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }


        /// <summary>
        /// Predecessor-based link-style lookup.
        /// </summary>
        internal static LinkStyle PredecessorLinkStyle2(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int predActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // This is the predecessor lookup that FillRowLinks uses for active driving incoming
            // links. It follows the same rule as PredecessorLinkStyle1, and the unitVar parameter
            // is not read.
            var actIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[actId].data & 12) != 0;

            // The normalization uses the predecessor's type, as above, so start-side or
            // finish-side criticality is read from the correct end.
            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[predActId]);

            var predIsStartCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 4) == 4;
            var predIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 8) == 8;

            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }

        /// <summary>
        /// Successor-based link-style lookup.
        /// </summary>
        internal static LinkStyle SuccessorLinkStyle2(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int succActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // This is the successor lookup that FillRowLinks uses for active driving outgoing
            // links; it checks whether the successor is critical-like.
            var succIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;

            // The current activity's type normalizes the relationship type, because in an outgoing
            // link the current activity is the predecessor.
            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[actId]);

            var actIsStartCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 4) == 4;
            var actIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 8) == 8;

            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }


        /// <summary>
        /// Predecessor-based link-style lookup.
        /// </summary>
        internal static LinkStyle PredecessorLinkStyle3(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int predActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // This follows the same rule as the other predecessor lookups: a critical-like current
            // activity plus the predecessor's start or finish bit, chosen by the normalized type.
            var actIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[actId].data & 12) != 0;

            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[predActId]);

            var predIsStartCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 4) == 4;
            var predIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 8) == 8;

            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }

        /// <summary>
        /// Successor-based link-style lookup.
        /// </summary>
        internal static LinkStyle SuccessorLinkStyle3(
                UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
                UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
                int actId,
                int succActId,
                Drarotro.RelationshipType relType,
                Microsoft.FSharp.Core.Unit unitVar)
        {
            // This follows the same rule as the other successor lookups: a critical-like successor
            // plus the current activity's start or finish bit, chosen by the normalized type.
            var succIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;

            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[actId]);

            var actIsStartCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 4) == 4;
            var actIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 8) == 8;

            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.FS:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SS:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }


        /// <summary>
        /// Predecessor-based link-style lookup.
        /// </summary>
        internal static LinkStyle PredecessorLinkStyle4(
            UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
            UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
            int actId,
            int predActId,
            Drarotro.RelationshipType relType,
            Microsoft.FSharp.Core.Unit unitVar)
        {
            var actIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[actId].data & 12) != 0;

            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[predActId]);

            var predIsStartCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 4) == 4;
            var predIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[predActId].data & 8) == 8;

            // SS is listed before FS here, but each case returns or breaks on its own, so the
            // result is the same as in the other predecessor lookups.
            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.SS:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FS:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (predIsFinishCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (predIsStartCritical && actIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }

        /// <summary>
        /// Successor-based link-style lookup.
        /// </summary>
        internal static LinkStyle SuccessorLinkStyle4(
            UtilFs.Collections.TypedIndexArray<ActivityInputs> activities,
            UtilFs.Collections.TypedIndexArray<Cs_WeakCriticality> actWeakCriticality,
            int actId,
            int succActId,
            Drarotro.RelationshipType relType,
            Microsoft.FSharp.Core.Unit unitVar)
        {
            var succIsCriticalLike = (actWeakCriticality.rawArrayUnsafe[succActId].data & 12) != 0;

            var relTypeEff = NormalizeRelType(relType, activities.rawArrayUnsafe[actId]);

            var actIsStartCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 4) == 4;
            var actIsFinishCritical = (actWeakCriticality.rawArrayUnsafe[actId].data & 8) == 8;

            // As in PredecessorLinkStyle4, the case order differs but does not change the result,
            // because no case falls through into another.
            switch (relTypeEff)
            {
                case Drarotro.RelationshipType.SS:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FS:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.FF:
                    if (actIsFinishCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;

                case Drarotro.RelationshipType.SF:
                    if (actIsStartCritical && succIsCriticalLike) return LinkStyle.Critical;
                    break;
            }

            return LinkStyle.Normal;
        }
    }
}
