/*
 * Builds and rates the progress arrows that explain how each activity and relationship moved
 * between a period-start schedule and a progressed half-step schedule. determineProgressArrowsSRD
 * compares the two snapshots activity by activity and writes activity arrows into one list, so
 * each activity's arrows sit in one contiguous range. It also indexes that range in a lookup and
 * leaves relationship arrows to makeOverlayArrowsWithOppositeGranularity. analyzeProgress rents
 * output buffers from a pool, runs a baseline backward pass on the period-start values and a
 * progressed forward and backward pass with every arrow. It then rates each arrow through
 * getArrowImpact, reusing one set of stacks, sets and outputs for all calls, before identifying
 * paths and positioning the arrows with scheduleProgressArrowsSRD. Dates are int minutes:
 * Int32.MaxValue in an actual date means the date has not been reached, and Int32.MinValue marks a
 * missing logical or candidate date.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using static Da.Arrows.Core;
using ActivityType = global::Drarotro.ActivityType;

namespace Da.Core {

  [CompilationMapping(SourceConstructFlags.Module)]
  public static partial class BasicAnalysis {

    #region Helpers

    /// <summary>
    /// Returns the "effective" rel type relevant for pred date calculations.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal static RelationshipType correctRelTypeForPredType(ActivityType predActType, RelationshipType relType,
                                                              ActivityType succActType) {
      // Relationship types are read as pred side then successor side (FS is pred finish to
      // successor start). For a start milestone predecessor the finish end is treated as its
      // start, so FS becomes SS and FF becomes SF. For a finish milestone predecessor the start
      // end is treated as its finish, so SS becomes FS and SF becomes FF. Other activity types
      // keep the given type.
      RelationshipType correction;
      switch (predActType) {
        case ActivityType.StartMilestone:
          if (relType == RelationshipType.FS)
            correction = RelationshipType.SS;
          else if (relType == RelationshipType.FF)
            correction = RelationshipType.SF;
          else
            correction = relType;
          break;
        case ActivityType.FinishMilestone:
          if (relType == RelationshipType.SS)
            correction = RelationshipType.FS;
          else if (relType == RelationshipType.SF)
            correction = RelationshipType.FF;
          else
            correction = relType;
          break;
        default:
          correction = relType;
          break;
      }

      // The successor side applies the same rule to the second letter: a start milestone successor
      // turns FF into FS and SF into SS, and a finish milestone successor turns FS into FF and SS
      // into SF. Example: a finish milestone predecessor with SS to a start milestone successor
      // becomes FS in the first step and stays FS here.
      switch (succActType) {
        case ActivityType.StartMilestone:
          switch (correction) {
            case RelationshipType.FF:
              return RelationshipType.FS;
            case RelationshipType.SF:
              return RelationshipType.SS;
            default:
              return correction;
          }
        case ActivityType.FinishMilestone:
          switch (correction) {
            case RelationshipType.FS:
              return RelationshipType.FF;
            case RelationshipType.SS:
              return RelationshipType.SF;
            default:
              return correction;
          }
        default:
          return correction;
      }
    }
    #endregion

    #region Schedule Progressed Activities

    /// <summary>
    /// Finds minute-durationed lags for use with overlaid lag arrows.
    ///
    /// Only computes the lags of existing, non-ignored relationships with lags
    /// whose successor has an activity constraint.
    ///
    /// The lag is measured from the pred's (clipped) actual start/finish, or its remaining
    /// early start/finish, to the date reached by applying the lag or remaining lag.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static Dictionary<int, int> computeAtCompleteLags<a>(ScheduleInputs<a> inputs, ScheduleCalculationOutputs outputs) {
      // Inputs are unpacked into locals once. Lag and remaining-lag arrays are indexed by the
      // relationship id held in the low bits of each predecessor word, and the activity, calendar
      // and forward-pass arrays by activity id.
      var dataDate = inputs.dataDate;
      var topoSortedActivityIds = inputs.topoSortedActivityIds;
      var activities = inputs.activities;
      var calendars = inputs.calendars;
      var forwardPassResults = outputs.forwardPass;
      var remEStarts = forwardPassResults.actRemEarlyStarts;
      var remEFinishes = forwardPassResults.actRemEarlyFinishes;
      var lags = inputs.lags;
      var remLags = inputs.remLags;
      var logicalEStarts = forwardPassResults.actLogicalEarlyStarts;

      // The result maps relationship id to a signed lag in working minutes of the predecessor's
      // calendar. Dictionary.Add throws if a relationship id is reached a second time.
      var dict = new Dictionary<int, int>();

      // topoSortedActivityIds is in root down order
      for (var i = 0; i < topoSortedActivityIds.Length; i++) {
        var actIdx = topoSortedActivityIds[i];
        var act = activities.rawArrayUnsafe[actIdx];
        // Successors whose exists_activityConstraint word has the sign bit clear are skipped, so
        // only constrained successors contribute lags.
        if ((act.exists_activityConstraint & int.MinValue) == 0) {
          continue;
        }
        var preds = Drarotro.Helpers.getActivityPredecessorRelationships(inputs, act);

        for (var j = 0; j < preds.Length; j++) {
          var pred = preds[j];
          // The packed word holds flags in its top bits, the relationship type in bits 25 and 26
          // and the relationship id in the low 25 bits. The mask test below needs the top bit set
          // and bit 30 clear.
          var word = pred.exists_ignored_hasLag_unused_isFinal_relType_id;
          // exists and not ignored
          if ((word & unchecked((int)0xC0000000)) != int.MinValue) {
            continue;
          }
          // has lag
          if ((word & 0x20000000) == 0) {
            continue;
          }
          var predAct = activities.rawArrayUnsafe[pred.relatedId];
          // The stored type is corrected for milestone ends before choosing whether the lag is
          // measured from the predecessor's finish (FS, FF) or its start (SS, SF).
          var relType = (RelationshipType)(word >> 25 & 0x3);
          var effectiveRelType =
            correctRelTypeForPredType((ActivityType)(predAct.predsOffset_activityType & 0x7), relType,
                                      (ActivityType)(act.predsOffset_activityType & 0x7));
          // relId indexes lags, remLags and the result dictionary alike, so all three refer to the
          // same relationship.
          var relId = word & 0x1FFFFFF;
          var lag = lags.rawArrayUnsafe[relId];
          var remLag = remLags.rawArrayUnsafe[relId];
          var predCal = calendars.rawArrayUnsafe[predAct.calendarId];
          var logicalStart = logicalEStarts.rawArrayUnsafe[predAct.id];

          // Both branches share one shape: pick the predecessor date the lag starts from, pick the
          // date the lag reaches, then express the distance between them in working minutes.
          switch (effectiveRelType) {
            case RelationshipType.FS:
            case RelationshipType.FF: {
                int lebStart;
                // A finished predecessor measures from its actual finish clipped to the data date;
                // an unfinished one measures from its remaining early finish.
                if (predAct.actualFinishR < Int32.MaxValue)
                  lebStart = Math.Min(dataDate, predAct.actualFinishR);
                else
                  lebStart = remEFinishes.rawArrayUnsafe[predAct.id];

                int startInCompleteTime;
                // A negative lag is always applied in full from lebStart. A positive remaining lag
                // is applied from the later of the remaining early finish and the data date, so
                // the part of the lag already spent before the data date is not counted again.
                // Otherwise the full lag runs from lebStart.
                if (lag < 0) {
                  startInCompleteTime = Engine.applyLag(lebStart, lag, predCal);
                } else if (remLag > 0) {
                  var lebStartAdjusted = Math.Max(remEFinishes.rawArrayUnsafe[predAct.id], dataDate);
                  startInCompleteTime = Engine.applyLag(lebStartAdjusted, remLag, predCal);
                } else {
                  startInCompleteTime = Engine.applyLag(lebStart, lag, predCal);
                }

                int lagInCompleteTime;
                // The distance is signed. Example: lebStart 1000 and startInCompleteTime 940 take
                // the else branch and store the negated working minutes between 940 and 1000, so a
                // lag that ends earlier yields a negative value.
                if (lebStart <= startInCompleteTime) {
                  lagInCompleteTime = predCal.GetWorkingMinutesBetween(lebStart, startInCompleteTime);
                } else {
                  lagInCompleteTime = -predCal.GetWorkingMinutesBetweenForPotentialNegativeStart(startInCompleteTime, lebStart);
                }
                dict.Add(relId, lagInCompleteTime);
                break;
              }

            case RelationshipType.SS:
            case RelationshipType.SF: {
                int lebStart;
                // Start-type relationships use the predecessor's actual start clipped to the data
                // date, or its remaining early start when it has not started.
                if (predAct.actualStartR < Int32.MaxValue)
                  lebStart = Math.Min(dataDate, predAct.actualStartR);
                else
                  lebStart = remEStarts.rawArrayUnsafe[predAct.id];

                int startInCompleteTime;
                if (lag < 0) {
                  startInCompleteTime = Engine.applyLag(lebStart, lag, predCal);
                } else if (remLag > 0) {
                  // With a remaining lag, a started predecessor measures from its logical early
                  // start and an unstarted one from its remaining early start. Either is raised to
                  // the data date before the remaining lag is applied.
                  int predActStartFactor;
                  if (predAct.actualStartR < Int32.MaxValue)
                    predActStartFactor = logicalStart;
                  else
                    predActStartFactor = remEStarts.rawArrayUnsafe[predAct.id];
                  var lebStartAdjusted = Math.Max(predActStartFactor, dataDate);
                  startInCompleteTime = Engine.applyLag(lebStartAdjusted, remLag, predCal);
                } else {
                  startInCompleteTime = Engine.applyLag(lebStart, lag, predCal);
                }

                int lagInCompleteTime;
                if (lebStart <= startInCompleteTime) {
                  lagInCompleteTime = predCal.GetWorkingMinutesBetween(lebStart, startInCompleteTime);
                } else {
                  lagInCompleteTime = -predCal.GetWorkingMinutesBetweenForPotentialNegativeStart(startInCompleteTime, lebStart);
                }
                dict.Add(relId, lagInCompleteTime);
                break;
              }
            default:
              throw new Exception("impossible");
          }
        }
      }
      return dict;
    }

    /// <summary>
    /// Process-wide counter. Each ProgressArrows built by determineProgressArrowsSRD takes the next
    /// value through Interlocked.Increment, so concurrent builds never share an id.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Value)]
    internal static int progressArrowsId = 0;

    #endregion

    #region Construct unified schedule progress arrows

    /// <summary>
    /// Builds the activity progress arrows between the period start schedule and the half-step schedule.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal static ProgressArrows determineProgressArrowsSRD(
      VirtualScheduleInputsOutputs periodStartInputsOutputs,
      VirtualScheduleInputsOutputs halfStepInputsOutputs) {
      // activityArrows receives arrows in activity order; actArrowsDict maps an activity to the
      // first index and count of its range. relationshipArrows and relArrowsDict are filled only
      // inside makeOverlayArrowsWithOppositeGranularity.
      var activityArrows = new List<ActivityProgressArrow>();
      var relationshipArrows = new List<RelationshipProgressArrow>();
      var actArrowsDict = new Dictionary<int, ActivityProgressArrows>();
      var relArrowsDict = new Dictionary<int, RelationshipProgressArrows>();

      var startDataDate = periodStartInputsOutputs.DataDate;
      var startActs = periodStartInputsOutputs.Activities;
      var halfStepDataDate = halfStepInputsOutputs.DataDate;
      var halfStepActs = halfStepInputsOutputs.Activities;
      var halfStepCals = halfStepInputsOutputs.Calendars;
      var virtualNetwork = halfStepInputsOutputs.Network;
      var activityDescriptions = halfStepInputsOutputs.Network.network.activityDescriptions;
      var halfStepLags = halfStepInputsOutputs.Lags;

      // correctLogicalAndDrivingDates returns five per-activity arrays: logical starts, logical
      // finishes, remaining starts, remaining finishes and candidate starts. The period-start run
      // uses the first four; the half-step run skips logical finishes and adds candidate starts,
      // which feed the relationship overlays.
      var logicalDatesS = correctLogicalAndDrivingDates(periodStartInputsOutputs.Lags, startDataDate, startActs,
                                                        periodStartInputsOutputs);
      var startLogicalStarts = logicalDatesS.Item1;
      var startLogicalFinishes = logicalDatesS.Item2;
      var startRemStarts = logicalDatesS.Item3;
      var startRemFinishes = logicalDatesS.Item4;

      var logicalDatesHS = correctLogicalAndDrivingDates(halfStepInputsOutputs.Lags, startDataDate, startActs,
                                                         halfStepInputsOutputs);
      var halfStepLogicalStarts = logicalDatesHS.Item1;
      var halfStepRemStarts = logicalDatesHS.Item3;
      var halfStepRemFinishes = logicalDatesHS.Item4;
      var halfStepCandidateStarts = logicalDatesHS.Item5;

      // Appends one activity arrow and returns its index, which later calls use to look the arrow
      // up again. The stored working-minute offset comes from the calendar's potentially negative
      // variant, so an arrow pointing left (x2 before x1) keeps a signed offset.
      int addArrow(int arrowActId, ProgressArrowType arrowType, int x1, int x2, ProcessedCalendar cal, ProgressArrowFlags flags) {
        var arrowId = activityArrows.Count;
        activityArrows.Add(new ActivityProgressArrow(arrowActId, arrowType, x1, x2,
                                                     cal.GetWorkingMinutesBetweenForPotentialNegativeStart(x1, x2), flags));
        return arrowId;
      }

      // The activity type sits in the low three bits of predsOffset_activityType, the same
      // decoding used throughout this file.
      static bool isFinishMilestone(ActivityInputs act) =>
        (ActivityType)(act.predsOffset_activityType & 0x7) == ActivityType.FinishMilestone;

      foreach (var actId in halfStepInputsOutputs.Network.activityIds) {
        var halfStepAct = halfStepActs[actId];
        var afterDesc = activityDescriptions.rawArrayUnsafe[actId];
        var halfStepBits = halfStepAct.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;

        // virtual lag activity with a negative lag
        var isNegativeLag = afterDesc._word >> 24 == 1 && halfStepLags.rawArrayUnsafe[afterDesc._word & 0xFFFFFF] < 0;
        // A virtual lag activity has kind 1 in the top byte of its descriptor and its lag index in
        // the low 24 bits. With a negative lag it gets arrows only when bit 64 of the half-step
        // flags is set; otherwise the whole activity is skipped.
        if (isNegativeLag && (halfStepBits & 64) == 0) {
          continue;
        }

        var startAct = startActs[actId];
        var startBits = startAct.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt;
        var halfStepCal = halfStepCals.rawArrayUnsafe[halfStepAct.calendarId];

        // Each snapshot's start and finish is the actual date clipped to that snapshot's own data
        // date, or the remaining early date when no actual exists. These four values are the
        // endpoints the status cases below compare.
        var halfStepRemStart = halfStepRemStarts.rawArrayUnsafe[actId];
        int halfStepStart;
        if (halfStepAct.actualStartR < Int32.MaxValue)
          halfStepStart = Math.Min(halfStepDataDate, halfStepAct.actualStartR); // ActualStart but clip to halfStepDataDate
        else
          halfStepStart = halfStepRemStart;

        int halfStepFinish;
        if (halfStepAct.actualFinishR < Int32.MaxValue)
          halfStepFinish = Math.Min(halfStepDataDate, halfStepAct.actualFinishR); // ActualFinish but clip to halfStepDataDate
        else
          halfStepFinish = halfStepRemFinishes.rawArrayUnsafe[actId];

        var startRemStart = startRemStarts.rawArrayUnsafe[actId];
        int startActStart;
        if (startAct.actualStartR < Int32.MaxValue)
          startActStart = Math.Min(startDataDate, startAct.actualStartR); // ActualStart but clip to startDataDate
        else
          startActStart = startRemStart;

        int startActFinish;
        if (startAct.actualFinishR < Int32.MaxValue)
          startActFinish = Math.Min(startDataDate, startAct.actualFinishR); // ActualFinish but clip to startDataDate
        else
          startActFinish = startRemFinishes.rawArrayUnsafe[actId];

        // An arrow is marked IsVirtualSynthetic only when the activity has bit 128 in both
        // snapshots.
        var virtFlags = (startBits & 128) != 0 && (halfStepBits & 128) != 0
          ? ProgressArrowFlags.IsVirtualSynthetic
          : default(ProgressArrowFlags);

        // numArrowsPreAdd marks where this activity's range begins; the count added is checked
        // after the status cases.
        var startRemDuration = startAct.rd;
        var numArrowsPreAdd = activityArrows.Count;
        // True when the activity's half-step start lies after the period-start data date, or
        // equals it while the period-start start was elsewhere. Example: startDataDate 5000,
        // halfStepStart 5000, startActStart 4800 gives true, so the start counts as happening
        // inside the period.
        var startsAfterStartDataDate = halfStepStart > startDataDate ||
                                       (halfStepStart == startDataDate && startActStart != startDataDate);
        var halfStepLogicalStart = halfStepLogicalStarts.rawArrayUnsafe[actId];

        // see if there was a synthetic start offset arrow
        var pastSyntheticStartOffsetArrowId = -1;
        // Only an activity unfinished at period start can have a synthetic offset arrow. Its
        // logical start is rebuilt as the latest of the data date, the period-start logical start
        // and the start implied by the logical finish minus the remaining duration. If that lands
        // away from the period-start remaining start, an arrow bridges the gap.
        if (startAct.actualFinishR >= Int32.MaxValue) {
          var startLogicalStart = startLogicalStarts.rawArrayUnsafe[actId];
          var startLogicalFinish = startLogicalFinishes.rawArrayUnsafe[actId];
          int logicalStartFromFinish;
          // A logical finish of Int32.MinValue means there is none; keeping Int32.MinValue lets
          // the Math.Max calls below ignore it.
          if (startLogicalFinish == Int32.MinValue) {
            logicalStartFromFinish = Int32.MinValue;
          } else {
            var finishWT = halfStepCal.ToWorkingTime(startLogicalFinish);
            // For a finish milestone the working time is turned back into a real finish; if that
            // real date falls before the logical finish, the start form of the same working time
            // is used instead. Other activities step back by the remaining duration rd.
            if (isFinishMilestone(halfStepAct)) {
              var finish = halfStepCal.ToRealTimeFinishForPotentialNegative(finishWT);
              logicalStartFromFinish = finish >= startLogicalFinish ? finish : halfStepCal.ToRealTimeStartForPotentialNegative(finishWT);
            } else {
              logicalStartFromFinish = halfStepCal.ToRealTimeStartForPotentialNegative(finishWT - startAct.rd);
            }
          }
          // offsetStart is the latest of the three candidates. It is turned into working time and
          // back so it lands on a calendar boundary of the half-step calendar before being
          // compared with startRemStart.
          var offsetStart = Math.Max(Math.Max(startDataDate, startLogicalStart), logicalStartFromFinish);
          var offsetStartWT = halfStepCal.ToWorkingTime(offsetStart);
          int offsetStartDate;
          // Finish milestones again prefer the finish form of the working time unless it lands
          // before offsetStart; other activities use the start form.
          if (isFinishMilestone(startAct)) {
            var finish = halfStepCal.ToRealTimeFinishForPotentialNegative(offsetStartWT);
            offsetStartDate = finish >= offsetStart ? finish : halfStepCal.ToRealTimeStart(offsetStartWT);
          } else {
            offsetStartDate = halfStepCal.ToRealTimeStart(offsetStartWT);
          }
          // The offset arrow is typed RemStart when the activity had started at period start, else
          // Start. Its index is kept so getShiftedLogicalStart can move the half-step logical
          // start by the same working offset.
          if (offsetStartDate != startRemStart && (halfStepBits & 64) == 0) {
            var offsetArrowType = startAct.actualStartR < Int32.MaxValue ? ProgressArrowType.RemStart : ProgressArrowType.Start;
            pastSyntheticStartOffsetArrowId =
              addArrow(actId, offsetArrowType, offsetStartDate, startRemStart, halfStepCal,
                       ProgressArrowFlags.IsSynthetic | ProgressArrowFlags.IsIrregularActual | virtFlags);
          }
        }

        // shiftedLogicalStart is the reference point most start arrows below begin from: the
        // half-step logical start raised to the period-start data date, shifted by the offset
        // arrow when one was added.
        var shiftedLogicalStart = getShiftedLogicalStart(activityArrows, startDataDate, startAct, halfStepCal,
                                                         pastSyntheticStartOffsetArrowId, halfStepLogicalStart);

        // Status comes from the actual dates alone: an actual finish means Finished, else an
        // actual start means Started, else NotStarted. The nested switches below handle all nine
        // pairs of period-start status and half-step status.
        var prelimStatus = startAct.actualFinishR < Int32.MaxValue ? ActivityStatus.Finished : startAct.actualStartR < Int32.MaxValue ? ActivityStatus.Started : ActivityStatus.NotStarted;
        var upstreamStatus = halfStepAct.actualFinishR < Int32.MaxValue ? ActivityStatus.Finished : halfStepAct.actualStartR < Int32.MaxValue ? ActivityStatus.Started : ActivityStatus.NotStarted;

        #region Match case
        switch (prelimStatus) {
          case ActivityStatus.NotStarted:
            switch (upstreamStatus) {
              // not started -> not started
              case ActivityStatus.NotStarted: {
                  // The start arrow is drawn only when the remaining start moved off the shifted
                  // logical start. A negative-lag activity gets one plain arrow. A shift starting
                  // at or after the half-step data date is wholly synthetic. Otherwise the arrow
                  // is split at the data date into a real part and a synthetic rest.
                  if (halfStepRemStart != shiftedLogicalStart) {
                    if (isNegativeLag) {
                      addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepRemStart, halfStepCal, virtFlags);
                    } else if (shiftedLogicalStart >= halfStepDataDate) {
                      addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepRemStart, halfStepCal,
                               ProgressArrowFlags.IsSynthetic | virtFlags);
                    } else {
                      // Example of the split: shiftedLogicalStart 4000, data date 4500 (a working
                      // instant) and halfStepRemStart 5200 give a plain arrow from 4000 to 4500
                      // and a synthetic arrow from 4500 to 5200. If the remaining start is at or
                      // before the data date, the second arrow is left out.
                      var dataDateWT = halfStepCal.ToWorkingTime(halfStepDataDate);
                      int splitDate;
                      // A finish milestone whose data date is exactly the real finish of its
                      // working time splits at the data date itself; otherwise the split is the
                      // calendar start of that working time, capped at the remaining start.
                      if (isFinishMilestone(halfStepAct) && halfStepCal.ToRealTimeFinish(dataDateWT) == halfStepDataDate)
                        splitDate = halfStepDataDate;
                      else
                        splitDate = Math.Min(halfStepRemStart, halfStepCal.ToRealTimeStart(dataDateWT));
                      addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, splitDate, halfStepCal, virtFlags);
                      if (splitDate < halfStepRemStart) {
                        addArrow(actId, ProgressArrowType.Start, splitDate, halfStepRemStart, halfStepCal,
                                 ProgressArrowFlags.IsSynthetic | virtFlags);
                      }
                    }
                  }
                  // The duration arrow compares the period-start span (remaining start to finish)
                  // with the half-step span; addFinishArrow emits nothing for milestones or when
                  // the two spans match exactly.
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                 startRemStart, startActFinish, halfStepRemStart, halfStepFinish, default(ProgressArrowFlags));
                  break;
                }
              // not started -> started / finished
              case ActivityStatus.Started:
              case ActivityStatus.Finished: {
                  // A start already before the period-start data date is marked IsPast. A later
                  // start is first offered to makeOverlayArrowsWithOppositeGranularity; the
                  // activity gets its own start arrow only when no overlay was made, or as a
                  // leftward piece when a past offset arrow exists.
                  if (halfStepStart != shiftedLogicalStart) {
                    if (halfStepStart < startDataDate) {
                      addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal,
                               ProgressArrowFlags.IsPast | virtFlags);
                    } else {
                      // Int32.MaxValue with default flags fills the second date slot, so only the
                      // start date is offered for overlay here.
                      var overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                              halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                              startRemDuration, halfStepStart, default(ProgressArrowFlags),
                                                                              Int32.MaxValue, default(ProgressArrowFlags));
                      if (overlaid.Item1) {
                        // When the start was overlaid and a past offset arrow exists, only the
                        // part from the shifted logical start back to the half-step logical start
                        // (on a calendar boundary, or its finish form for finish milestones) is
                        // drawn, and only when it points left.
                        if (pastSyntheticStartOffsetArrowId >= 0) {
                          var logicalStartWT = halfStepCal.ToWorkingTime(halfStepLogicalStart);
                          int x2;
                          if (isFinishMilestone(halfStepAct) && halfStepCal.ToRealTimeFinishForPotentialNegative(logicalStartWT) == halfStepLogicalStart)
                            x2 = halfStepLogicalStart;
                          else
                            x2 = halfStepCal.ToRealTimeStart(logicalStartWT);
                          if (shiftedLogicalStart > x2) {
                            addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, x2, halfStepCal, virtFlags);
                          }
                        }
                      } else {
                        addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal, virtFlags);
                      }
                    }
                  }
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                 startRemStart, startActFinish, halfStepStart, halfStepFinish, default(ProgressArrowFlags));
                  break;
                }
              default:
                throw new Exception("impossible");
            }
            break;
          case ActivityStatus.Started:
            switch (upstreamStatus) {
              // started -> not started
              case ActivityStatus.NotStarted: {
                  // The actual start is clipped to no later than the period-start data date
                  // here, as in the other branches.
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  // A start that was actual at period start but is not in the half-step always
                  // gets a past arrow from the clipped actual start to the new remaining start.
                  // The remaining-start arrows that follow use the same split rule as the
                  // not-started case, without the finish-milestone special case.
                  addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepRemStart, halfStepCal,
                           ProgressArrowFlags.IsPast | virtFlags);
                  if (halfStepRemStart != shiftedLogicalStart) {
                    if (isNegativeLag) {
                      addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, halfStepRemStart, halfStepCal, virtFlags);
                    } else if (shiftedLogicalStart >= halfStepDataDate) {
                      addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, halfStepRemStart, halfStepCal,
                               ProgressArrowFlags.IsSynthetic | virtFlags);
                    } else {
                      // The split is the calendar start of the data date's working time, capped at
                      // the remaining start, so the synthetic part starts no earlier than the data
                      // date boundary.
                      var dataDateStart = halfStepCal.ToRealTimeStart(halfStepCal.ToWorkingTime(halfStepDataDate));
                      var splitDate = Math.Min(halfStepRemStart, dataDateStart);
                      addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, splitDate, halfStepCal, virtFlags);
                      if (splitDate < halfStepRemStart) {
                        addArrow(actId, ProgressArrowType.RemStart, splitDate, halfStepRemStart, halfStepCal,
                                 ProgressArrowFlags.IsSynthetic | virtFlags);
                      }
                    }
                  }
                  // RemDur marks the duration arrow as covering only the remaining work, since the
                  // activity had already started at period start.
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                 startRemStart, startActFinish, halfStepRemStart, halfStepFinish, default(ProgressArrowFlags));
                  break;
                }
              // started -> started
              case ActivityStatus.Started: {
                  // If the clipped actual start differs between the snapshots, a past ActualStart
                  // arrow records the change before the remaining parts are handled.
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  if (halfStepStart != actualStart) {
                    addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepStart, halfStepCal,
                             ProgressArrowFlags.IsPast | virtFlags);
                  }
                  Tuple<bool, bool> overlaid;
                  // If the activity started inside the period, the start is overlaid with
                  // start-mode flags and the remaining part with rem-start-mode ones; otherwise
                  // only the remaining start gets an overlay.
                  if (startsAfterStartDataDate)
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, halfStepStart, ProgressArrowFlags.IsContingentOnStartMode,
                                                                        halfStepRemStart, ProgressArrowFlags.IsSynthetic | ProgressArrowFlags.IsContingentOnRemStartMode);
                  else
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, Int32.MaxValue, default(ProgressArrowFlags),
                                                                        halfStepRemStart, ProgressArrowFlags.IsSynthetic);
                  var startOverlaid = overlaid.Item1;
                  var finishOverlaid = overlaid.Item2;
                  ProgressArrowFlags flags;
                  // An activity that started inside the period gets start-mode early arrows plus rem-start-mode
                  // remaining arrows, so both the start and the remainder are shown.
                  if (startsAfterStartDataDate) {
                    // A start that moved inside the period gets a Start arrow contingent on start
                    // mode. When the overlay took the start, only the piece left over by a past
                    // offset arrow is drawn.
                    if (halfStepStart != shiftedLogicalStart) {
                      if (startOverlaid) {
                        if (pastSyntheticStartOffsetArrowId >= 0) {
                          var x2 = halfStepCal.ToRealTimeStart(halfStepCal.ToWorkingTime(halfStepLogicalStart));
                          addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, x2, halfStepCal,
                                   ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                        }
                      } else {
                        addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal,
                                 ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                      }
                    }
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                   startRemStart, startActFinish, halfStepStart, halfStepFinish, ProgressArrowFlags.IsContingentOnStartMode);
                    flags = ProgressArrowFlags.IsContingentOnRemStartMode;
                  } else {
                    flags = default(ProgressArrowFlags);
                  }
                  // flags carries IsContingentOnRemStartMode only when the activity started inside
                  // the period, so the remaining arrows are tied to rem-start mode only in that
                  // case. A shifted logical start on or after the data date gets a synthetic
                  // remaining-start arrow unless the overlay took the remaining part.
                  if (shiftedLogicalStart >= halfStepDataDate) {
                    if (halfStepRemStart != shiftedLogicalStart && !finishOverlaid) {
                      addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, halfStepRemStart, halfStepCal,
                               flags | ProgressArrowFlags.IsSynthetic | virtFlags);
                    }
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                   startRemStart, startActFinish, halfStepRemStart, halfStepFinish, flags);
                  } else {
                    // A shifted logical start before the data date needs no remaining-start arrow;
                    // the remaining duration arrow is measured from the shifted logical start
                    // instead of the remaining start.
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                   startRemStart, startActFinish, shiftedLogicalStart, halfStepFinish, flags);
                  }
                  break;
                }
              // started -> finished
              case ActivityStatus.Finished: {
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  if (halfStepStart != actualStart) {
                    addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepStart, halfStepCal,
                             ProgressArrowFlags.IsPast | virtFlags);
                  }
                  // An activity that finished before the period-start data date in the half-step
                  // gets a past remaining-start arrow to its finish and a RemDur arrow over the
                  // zero-length span at the finish, then stops.
                  if (halfStepFinish < startDataDate) {
                    addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, halfStepFinish, halfStepCal,
                             ProgressArrowFlags.IsPast | virtFlags);
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                   startRemStart, startActFinish, halfStepFinish, halfStepFinish, default(ProgressArrowFlags));
                    break;
                  }
                  var pastFlags = halfStepFinish < startDataDate ? ProgressArrowFlags.IsPast : default(ProgressArrowFlags);
                  Tuple<bool, bool> overlaid;
                  if (startsAfterStartDataDate)
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, halfStepStart, ProgressArrowFlags.IsContingentOnStartMode,
                                                                        halfStepFinish, ProgressArrowFlags.IsContingentOnRemStartMode | pastFlags);
                  else
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, Int32.MaxValue, default(ProgressArrowFlags),
                                                                        halfStepFinish, pastFlags);
                  var startOverlaid = overlaid.Item1;
                  var finishOverlaid = overlaid.Item2;
                  ProgressArrowFlags flags;
                  if (startsAfterStartDataDate) {
                    if (halfStepStart != shiftedLogicalStart) {
                      if (startOverlaid) {
                        if (pastSyntheticStartOffsetArrowId >= 0) {
                          var x2 = halfStepCal.ToRealTimeStart(halfStepCal.ToWorkingTime(halfStepLogicalStart));
                          addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, x2, halfStepCal,
                                   ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                        }
                      } else {
                        addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal,
                                 ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                      }
                    }
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                   startRemStart, startActFinish, halfStepStart, halfStepFinish, ProgressArrowFlags.IsContingentOnStartMode);
                    flags = ProgressArrowFlags.IsContingentOnRemStartMode;
                  } else {
                    flags = default(ProgressArrowFlags);
                  }
                  // A finish earlier than the shifted logical start draws a remaining-start arrow
                  // from that start back to the finish, or only the offset piece when the overlay
                  // took the finish. The duration arrow then has a zero-length half-step span at
                  // the finish.
                  if (halfStepFinish < shiftedLogicalStart) {
                    if (finishOverlaid) {
                      if (pastSyntheticStartOffsetArrowId >= 0) {
                        var x2 = halfStepCal.ToRealTimeStart(halfStepCal.ToWorkingTime(halfStepLogicalStart));
                        addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, x2, halfStepCal, flags | virtFlags);
                      }
                    } else {
                      addArrow(actId, ProgressArrowType.RemStart, shiftedLogicalStart, halfStepFinish, halfStepCal, flags | virtFlags);
                    }
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                   startRemStart, startActFinish, halfStepFinish, halfStepFinish, flags);
                  } else {
                    // Otherwise the remaining duration is measured from the later of the shifted
                    // logical start and the half-step start.
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                   startRemStart, startActFinish, Math.Max(shiftedLogicalStart, halfStepStart), halfStepFinish, flags);
                  }
                  break;
                }
              default:
                throw new Exception("impossible");
            }
            break;
          case ActivityStatus.Finished:
            switch (upstreamStatus) {
              // finished -> not started
              case ActivityStatus.NotStarted: {
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  // An activity finished at period start but not started in the half-step gets a
                  // past arrow from its clipped actual start to its new remaining start.
                  addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepRemStart, halfStepCal,
                           ProgressArrowFlags.IsPast | virtFlags);
                  // The remaining-start arrow runs from the later of the half-step data date and
                  // logical start to the remaining start and is synthetic and start-mode
                  // contingent.
                  addRemainingStartArrow(activityArrows, halfStepDataDate, halfStepRemStarts, actId, halfStepAct, halfStepCal,
                                         virtFlags, halfStepLogicalStart, ProgressArrowType.Start,
                                         ProgressArrowFlags.IsSynthetic | ProgressArrowFlags.IsContingentOnStartMode);
                  // The before span is the zero-length span at the old finish, so addFinishArrow
                  // measures the whole half-step span as a duration change.
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                 startActFinish, startActFinish, halfStepRemStart, halfStepFinish, default(ProgressArrowFlags));
                  break;
                }
              // finished -> started
              case ActivityStatus.Started: {
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  if (halfStepStart != actualStart) {
                    addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepStart, halfStepCal,
                             ProgressArrowFlags.IsPast | virtFlags);
                  }
                  Tuple<bool, bool> overlaid;
                  // Only a start that moved inside the period is offered for overlay; otherwise
                  // both overlay results are false and the start keeps no separate arrow.
                  if (startsAfterStartDataDate)
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, halfStepStart, ProgressArrowFlags.IsContingentOnStartMode,
                                                                        Int32.MaxValue, default(ProgressArrowFlags));
                  else
                    overlaid = new Tuple<bool, bool>(false, false);
                  if (startsAfterStartDataDate) {
                    if (halfStepStart != shiftedLogicalStart && !overlaid.Item1) {
                      addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal,
                               ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                    }
                    addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.Dur,
                                   startActStart, startActFinish, halfStepStart, halfStepFinish, ProgressArrowFlags.IsContingentOnStartMode);
                  }
                  // The remaining part is drawn from the old actual finish to the new remaining
                  // start as a past arrow, followed by the synthetic remaining-start arrow and a
                  // RemDur arrow whose before span is the zero-length span at the remaining start.
                  addArrow(actId, ProgressArrowType.RemStart, startActFinish, halfStepRemStart, halfStepCal,
                           ProgressArrowFlags.IsPast | ProgressArrowFlags.IsContingentOnRemStartMode | virtFlags);
                  addRemainingStartArrow(activityArrows, halfStepDataDate, halfStepRemStarts, actId, halfStepAct, halfStepCal,
                                         virtFlags, halfStepLogicalStart, ProgressArrowType.RemStart,
                                         ProgressArrowFlags.IsSynthetic | ProgressArrowFlags.IsContingentOnRemStartMode);
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.RemDur,
                                 halfStepRemStart, halfStepRemStart, halfStepRemStart, halfStepFinish, ProgressArrowFlags.IsContingentOnRemStartMode);
                  break;
                }
              // finished -> finished
              case ActivityStatus.Finished: {
                  var actualStart = Math.Min(startDataDate, startAct.actualStartR);
                  if (halfStepStart != actualStart) {
                    addArrow(actId, ProgressArrowType.ActualStart, actualStart, halfStepStart, halfStepCal,
                             ProgressArrowFlags.IsPast | virtFlags);
                  }
                  Tuple<bool, bool> overlaid;
                  // Finished in both snapshots: only a start that moved inside the period can get
                  // a Start arrow, and the duration arrow compares the two actual spans as
                  // ActualDur.
                  if (startsAfterStartDataDate)
                    overlaid = makeOverlayArrowsWithOppositeGranularity(relationshipArrows, relArrowsDict, halfStepActs, virtualNetwork,
                                                                        halfStepCandidateStarts, actId, halfStepAct, halfStepCal, virtFlags,
                                                                        startRemDuration, halfStepStart, ProgressArrowFlags.IsContingentOnStartMode,
                                                                        Int32.MaxValue, default(ProgressArrowFlags));
                  else
                    overlaid = new Tuple<bool, bool>(false, false);
                  if (startsAfterStartDataDate && halfStepStart != shiftedLogicalStart && !overlaid.Item1) {
                    addArrow(actId, ProgressArrowType.Start, shiftedLogicalStart, halfStepStart, halfStepCal,
                             ProgressArrowFlags.IsContingentOnStartMode | virtFlags);
                  }
                  // ActualDur compares the clipped actual spans of both snapshots; equal spans
                  // with the same finish give no arrow.
                  addFinishArrow(activityArrows, actId, halfStepAct, halfStepCal, virtFlags, ProgressArrowType.ActualDur,
                                 startActStart, startActFinish, halfStepStart, halfStepFinish, default(ProgressArrowFlags));
                  break;
                }
              default:
                throw new Exception("impossible");
            }
            break;
          default:
            throw new Exception("impossible");
        }
        #endregion

        // Activities that produced no arrows get no lookup entry, so a missing key means no
        // activity arrows.
        if (activityArrows.Count > numArrowsPreAdd)
          actArrowsDict.Add(actId, new ActivityProgressArrows(numArrowsPreAdd, activityArrows.Count - numArrowsPreAdd));
      }

      // The arrow lists are copied into arrays; the lookup holds each activity's range and the
      // relationship ranges recorded by the overlay helper.
      return new ProgressArrows(Interlocked.Increment(ref progressArrowsId),  // Deterministic ID so we can test code
                                new UtilFs.Collections.TypedIndexArray<ActivityProgressArrow>(activityArrows.ToArray()),
                                new UtilFs.Collections.TypedIndexArray<RelationshipProgressArrow>(relationshipArrows.ToArray()),
                                new ProgressArrowsLookup(actArrowsDict, relArrowsDict));
    }

    /// <summary>
    /// Computes arrow geometry and impact intervals directly from the arrow lists and the
    /// scheduled activity segments.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
    internal static void scheduleProgressArrowsSRD(VirtualScheduleInputsOutputs beforeInputsOutputs,
                                       VirtualScheduleInputsOutputs afterInputsOutputs,
                                       ProgressArrows arrows,
                                       ArrowFilter arrowFilter,
                                       BasicAnalysisSchedulingOutputs outputs) {
      // span orders two dates so the interval's Start is never after its Finish, whichever way the
      // arrow points.
      static IntCoordinateInterval span(int x, int y) => new IntCoordinateInterval(Math.Min(x, y), Math.Max(x, y));

      // The first right-hand segment's start falls back to the second segment's start, then to the
      // extent finish, when earlier segments are empty.
      static int firstSegmentRightStart(ScheduledActivitySegments s) {
        if (!s.FirstSegmentRight.IsEmpty)
          return s.FirstSegmentRight.Start;
        if (!s.SecondSegment.IsEmpty)
          return s.SecondSegment.Start;
        return new IntCoordinateInterval(s.extentStart, s.extentFinish).Finish;
      }

      var segments = outputs.activitySegments;
      var activityArrows = arrows.activityArrows;
      var actArrows = outputs.actArrows;
      var logicalStarts = outputs.logicalStarts;
      var afterActs = afterInputsOutputs.Activities;
      var afterCals = afterInputsOutputs.Calendars;

      // Each activity arrow is placed on the activity's scheduled segments as a down and up date,
      // then given an impact interval and its working minutes. Included arrows are anchored so
      // that they end at the scheduled dates; excluded ones start at the scheduled dates and show
      // where the arrow would push them.
      for (var arrowIdx = 0; arrowIdx < activityArrows.rawArrayUnsafe.Length; arrowIdx++) {
        var arrow = activityArrows.rawArrayUnsafe[arrowIdx];
        // An arrow pointing right (x1 before x2) delays; equal ends count as not right, which
        // matters to ArrowFilter and to the impact rules below.
        var isRight = arrow.x1 < arrow.x2;
        var isIncluded = arrowFilter.IsActArrowIncluded(arrowIdx, isRight);
        // The arrow word packs the activity id in the low 22 bits, an actualized flag in bit 24
        // and the arrow type in the top four bits.
        var actId = arrow._word & 0x3FFFFF;
        var calendar = afterCals.rawArrayUnsafe[afterActs[actId].calendarId];
        var arrSegments = segments.rawArrayUnsafe[actId];
        var arrowType = (ProgressArrowType)(byte)(arrow._word >> 28);
        var isActualizedArrow = (arrow._word & 0x1000000) != 0;
        int down;
        int up;
        switch (arrowType) {
          // An ActualStart arrow keeps its start; when included it ends at the scheduled extent
          // start, otherwise at its stored x2.
          case ProgressArrowType.ActualStart:
            down = arrow.x1;
            up = isIncluded ? arrSegments.extentStart : arrow.x2;
            break;
          case ProgressArrowType.RemStart:
            // An actualized RemStart starts no earlier than the extent start. Included, it ends at
            // the second segment's start or the extent finish; excluded, it ends at the later of
            // its start and the logical start, so an Int32.MinValue logical start leaves it
            // zero-length.
            if (isActualizedArrow) {
              var lower = Math.Max(arrSegments.extentStart, arrow.x1);
              down = lower;
              if (isIncluded) {
                up = arrSegments.SecondSegment.IsEmpty ? arrSegments.extentFinish : arrSegments.SecondSegment.Start;
              } else {
                up = Math.Max(lower, logicalStarts.rawArrayUnsafe[actId]);
              }
            } else if (isIncluded) {
              // Included non-actualized RemStart arrows end at the extent finish and start the
              // stored working offset earlier in the same calendar.
              var extentFinish = arrSegments.extentFinish;
              down = calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTime(extentFinish) - arrow.workingTimeOffset);
              up = extentFinish;
            } else {
              // An excluded RemStart starts at the second segment (or the extent finish) and
              // reaches forward by the working offset. Two real dates can share one working time,
              // so when the projection lands on the working time of the stored x2, x2 itself is
              // kept instead of the calendar's start form.
              var secondSegmentStart = arrSegments.SecondSegment.IsEmpty
                ? new IntCoordinateInterval(arrSegments.extentStart, arrSegments.extentFinish).Finish
                : arrSegments.SecondSegment.Start;
              var WT = calendar.ToWorkingTime(secondSegmentStart) + arrow.workingTimeOffset;
              down = secondSegmentStart;
              up = WT == calendar.ToWorkingTime(arrow.x2) ? arrow.x2 : calendar.ToRealTimeStart(WT);
            }
            break;
          case ProgressArrowType.Start:
            // A leftward actualized Start that is included begins at the later of the before data
            // date and the logical start on a calendar boundary, or at the data date when the
            // logical start is missing, and ends at its stored x2. Excluded, it begins at the
            // extent start.
            if (isActualizedArrow && !isRight) {
              if (isIncluded) {
                var logicalDate = logicalStarts.rawArrayUnsafe[actId];
                if (logicalDate == Int32.MinValue)
                  down = beforeInputsOutputs.DataDate;
                else
                  down = Math.Max(beforeInputsOutputs.DataDate,
                                  calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTime(logicalDate)));
                up = arrow.x2;
              } else {
                down = arrSegments.extentStart;
                up = arrow.x2;
              }
            } else if (isIncluded) {
              // Other included Start arrows end at the extent start, raised to the before data
              // date, and begin one working offset earlier but never before that data date.
              var start = Math.Max(beforeInputsOutputs.DataDate, arrSegments.extentStart);
              down = Math.Max(beforeInputsOutputs.DataDate,
                              calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTime(start) - arrow.workingTimeOffset));
              up = start;
            } else {
              // Excluded Start arrows begin at the extent start and reach forward by the working
              // offset, snapping to the stored x2 when working times match.
              var extentStart = arrSegments.extentStart;
              var WT = calendar.ToWorkingTime(extentStart) + arrow.workingTimeOffset;
              down = extentStart;
              up = WT == calendar.ToWorkingTime(arrow.x2) ? arrow.x2 : calendar.ToRealTimeStartForPotentialNegative(WT);
            }
            break;
          case ProgressArrowType.ActualDur:
          case ProgressArrowType.RemDur:
          case ProgressArrowType.Dur:
            // Included duration arrows end at the extent finish and begin one working offset
            // earlier; the working time is floored at 0, and the stored x1 is kept when it has
            // that working time.
            if (isIncluded) {
              var extentFinish = arrSegments.extentFinish;
              var WT = Math.Max(0, calendar.ToWorkingTime(extentFinish) - arrow.workingTimeOffset);
              down = WT == calendar.ToWorkingTime(arrow.x1) ? arrow.x1 : calendar.ToRealTimeFinish(WT);
              up = extentFinish;
            } else {
              // Excluded duration arrows begin at the extent finish and end one working offset
              // later (floored at 0), keeping the stored x2 when working times match.
              var extentFinish = arrSegments.extentFinish;
              var WT = Math.Max(0, calendar.ToWorkingTime(extentFinish) + arrow.workingTimeOffset);
              down = extentFinish;
              up = WT == calendar.ToWorkingTime(arrow.x2) ? arrow.x2 : calendar.ToRealTimeFinishForPotentialNegative(WT);
            }
            break;
          default:
            // Unknown types are marked with Int32.MinValue ends, which later give zero impact
            // minutes.
            down = Int32.MinValue;
            up = Int32.MinValue;
            break;
        }

        IntCoordinateInterval impact;
        // A progress-override schedule uses the plain span between down and up as the impact;
        // otherwise each type trims the span by logical dates or the earlier duration.
        if (beforeInputsOutputs.IsProgressOverride) {
          impact = span(down, up);
        } else {
          switch (arrowType) {
            case ProgressArrowType.RemStart:
              // An included actualized RemStart is only impactful from the logical start onward.
              // Example: down 100, up 300, logical start 150 gives [150, 300]; a logical start of
              // 400 gives [400, 300], which has no positive width.
              if (isActualizedArrow && isIncluded) {
                var logicalDate = logicalStarts.rawArrayUnsafe[actId];
                impact = new IntCoordinateInterval(Math.Max(down, logicalDate), Math.Max(down, up));
              } else {
                impact = span(down, up);
              }
              break;
            case ProgressArrowType.Start:
              // A rightward Start impacts exactly from down to up.
              if (isRight) {
                impact = new IntCoordinateInterval(down, up);
              } else {
                // A leftward Start compares against where the activity would end if it kept its
                // earlier duration: the start and finish from the before schedule, actual dates
                // clipped to the data date or remaining early dates otherwise.
                var beforeAct = beforeInputsOutputs.Activities[actId];
                int beforeStart;
                if (beforeAct.actualStartR < Int32.MaxValue)
                  beforeStart = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualStartR);
                else
                  beforeStart = beforeInputsOutputs.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[actId];
                int beforeFinish;
                if (beforeAct.actualFinishR < Int32.MaxValue)
                  beforeFinish = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualFinishR);
                else
                  beforeFinish = beforeInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId];
                var beforeDuration = calendar.GetWorkingMinutesBetween(beforeStart, beforeFinish);
                // dateAfterExtentFinish steps down back by the earlier working duration and is
                // never after down. If the scheduled extent starts before that date, the impact is
                // cut to run from it to down; otherwise the whole span counts.
                var dateAfterExtentFinish = Math.Min(down,
                  calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTime(down) - beforeDuration));
                if (new IntCoordinateInterval(arrSegments.extentStart, arrSegments.extentFinish).Start < dateAfterExtentFinish)
                  impact = new IntCoordinateInterval(dateAfterExtentFinish, down);
                else
                  impact = span(down, up);
              }
              break;
            case ProgressArrowType.ActualDur:
            case ProgressArrowType.RemDur:
            case ProgressArrowType.Dur: {
                // Duration arrows start their impact at the logical start, clamped inside the
                // arrow. Example: rightward down 100, up 300, logical start 150 gives [150, 300],
                // logical start 50 gives [100, 300], logical start 400 gives [300, 300].
                var logicalDate = logicalStarts.rawArrayUnsafe[actId];
                if (isRight)
                  impact = new IntCoordinateInterval(Math.Min(up, Math.Max(down, logicalDate)), up);
                else
                  impact = new IntCoordinateInterval(Math.Min(down, Math.Max(up, logicalDate)), down);
                break;
              }
            default:
              impact = span(down, up);
              break;
          }
        }

        int impactMinutes;
        // Either end at Int32.MinValue means there is no interval to measure, so the impact is
        // zero minutes.
        if (impact.Start == Int32.MinValue || impact.Finish == Int32.MinValue)
          impactMinutes = 0;
        else
          impactMinutes = calendar.GetWorkingMinutesBetweenForPotentialNegativeStart(impact.Start, impact.Finish);

        actArrows.rawArrayUnsafe[arrowIdx] = new ScheduleProgressArrow(down, up, impact, impactMinutes);
      }

      var relationshipArrows = arrows.relationshipArrows;
      var relArrows = outputs.relArrows;
      var predRels = afterInputsOutputs.Network.network.predRels;
      var relCandidateStartDates = outputs.relCandidateStartDates;
      var beforeDataDate = beforeInputsOutputs.DataDate;
      // Relationship arrows are placed on the successor's segments and calendar, using the
      // candidate start the forward pass stored for the relationship.
      for (var arrowIdx = 0; arrowIdx < relationshipArrows.rawArrayUnsafe.Length; arrowIdx++) {
        var arrow = relationshipArrows.rawArrayUnsafe[arrowIdx];
        // The relationship id sits in the low 22 bits of the arrow word, the same layout as
        // activity arrows.
        var relId = arrow._word & 0x3FFFFF;
        var pred = predRels.rawArrayUnsafe[relId];
        var isRight = arrow.x1 < arrow.x2;
        var isIncluded = arrowFilter.IsRelArrowIncluded(arrowIdx, isRight);
        var succId = pred.succActId;
        var calendar = afterCals.rawArrayUnsafe[afterActs[succId].calendarId];
        var candidateStart = relCandidateStartDates.rawArrayUnsafe[relId];
        var arrSegments = segments.rawArrayUnsafe[succId];
        var arrowType = (ProgressArrowType)(byte)(arrow._word >> 28);
        int down;
        int up;
        switch (arrowType) {
          case ProgressArrowType.RemStart: {
              var startDate = logicalStarts.rawArrayUnsafe[succId];
              // RemStart relationship arrows end at the first right-hand segment start.
              var segmentStart = firstSegmentRightStart(arrSegments);
              // When included, the arrow begins at the successor's logical start on a calendar
              // boundary, or is zero-length at the segment start when there is no logical start.
              if (isIncluded) {
                if (startDate == Int32.MinValue) {
                  down = segmentStart;
                  up = segmentStart;
                } else {
                  down = calendar.ToRealTimeStart(calendar.ToWorkingTime(startDate));
                  up = segmentStart;
                }
              } else if (candidateStart == Int32.MinValue) {
                down = segmentStart;
                up = segmentStart;
              } else {
                // When excluded, the arrow begins at the segment start and reaches the candidate
                // start shifted by the working offset. The result is snapped to the stored x2 on
                // matching working time and never set before the before data date.
                var WT = calendar.ToWorkingTime(candidateStart) + arrow.workingTimeOffset;
                var candidate = WT == calendar.ToWorkingTime(arrow.x2) ? arrow.x2 : calendar.ToRealTimeStartForPotentialNegative(WT);
                down = segmentStart;
                up = Math.Max(beforeDataDate, candidate);
              }
              break;
            }
          case ProgressArrowType.Start:
            if (isIncluded) {
              var startDate = logicalStarts.rawArrayUnsafe[succId];
              // Any negative logical start, Int32.MinValue included, is replaced by 0 before the
              // data-date clamp.
              var logicalDate = startDate < 0 ? 0 : calendar.ToRealTimeStart(calendar.ToWorkingTime(startDate));
              down = Math.Max(beforeDataDate, logicalDate);
              up = new IntCoordinateInterval(arrSegments.extentStart, arrSegments.extentFinish).Start;
            } else {
              var extentStart = new IntCoordinateInterval(arrSegments.extentStart, arrSegments.extentFinish).Start;
              // A missing candidate start keeps Int32.MinValue as the shifted working time, so up
              // falls back to the before data date through Math.Max.
              var WT = candidateStart == Int32.MinValue ? Int32.MinValue : calendar.ToWorkingTime(candidateStart) + arrow.workingTimeOffset;
              int candidate;
              if (WT == Int32.MinValue)
                candidate = Int32.MinValue;
              else if (WT == calendar.ToWorkingTime(arrow.x2))
                candidate = arrow.x2;
              else
                candidate = calendar.ToRealTimeStartForPotentialNegative(WT);
              down = extentStart;
              up = Math.Max(beforeDataDate, candidate);
            }
            break;
          default:
            down = Int32.MinValue;
            up = Int32.MinValue;
            break;
        }

        IntCoordinateInterval impact;
        // Only leftward start-category relationship arrows get an impact interval outside progress
        // override; all others get an empty one. The inner switch handles ActualStart, Start and
        // RemStart.
        if (beforeInputsOutputs.IsProgressOverride) {
          impact = span(down, up);
        } else if (getArrowCategory(arrowType).Equals(ProgressArrowCategory.Start) && !isRight) {
          switch (arrowType) {
            case ProgressArrowType.ActualStart:
            case ProgressArrowType.Start: {
                // A negative candidate start, Int32.MinValue included, leaves nothing to measure
                // back from, so the plain span is used.
                if (candidateStart < 0) {
                  impact = span(down, up);
                  break;
                }
                var beforeAct = beforeInputsOutputs.Activities[succId];
                int beforeStart;
                if (beforeAct.actualStartR < Int32.MaxValue)
                  beforeStart = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualStartR);
                else
                  beforeStart = beforeInputsOutputs.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe[succId];
                int beforeFinish;
                if (beforeAct.actualFinishR < Int32.MaxValue)
                  beforeFinish = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualFinishR);
                else
                  beforeFinish = beforeInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[succId];
                // The impact starts the earlier duration before the candidate start, at 0 when
                // that working time is negative and never after the candidate. It is cut to start
                // there only when the successor's extent starts even earlier.
                var beforeDuration = calendar.GetWorkingMinutesBetween(beforeStart, beforeFinish);
                var WT = calendar.ToWorkingTime(candidateStart) - beforeDuration;
                var impactStart = WT < 0 ? 0 : Math.Min(candidateStart, calendar.ToRealTimeStart(WT));
                var segment = outputs.activitySegments.rawArrayUnsafe[succId];
                if (new IntCoordinateInterval(segment.extentStart, segment.extentFinish).Start < impactStart)
                  impact = new IntCoordinateInterval(impactStart, down);
                else
                  impact = span(down, up);
                break;
              }
            case ProgressArrowType.RemStart: {
                if (candidateStart < 0) {
                  impact = span(down, up);
                  break;
                }
                var beforeAct = beforeInputsOutputs.Activities[succId];
                // For RemStart the earlier duration is the clipped actual span when the successor
                // had finished, otherwise its remaining duration rd.
                int beforeDuration;
                if (beforeAct.actualFinishR < Int32.MaxValue) {
                  var beforeStart = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualStartR);
                  var beforeFinish = Math.Min(beforeInputsOutputs.DataDate, beforeAct.actualFinishR);
                  beforeDuration = calendar.GetWorkingMinutesBetween(beforeStart, beforeFinish);
                } else {
                  beforeDuration = beforeAct.rd;
                }
                // The successor's first right-hand segment start stands in for the extent start
                // here.
                var impactStart = Math.Min(candidateStart,
                  calendar.ToRealTimeStartForPotentialNegative(calendar.ToWorkingTime(candidateStart) - beforeDuration));
                var segmentStart = firstSegmentRightStart(outputs.activitySegments.rawArrayUnsafe[succId]);
                if (segmentStart < impactStart)
                  impact = new IntCoordinateInterval(impactStart, down);
                else
                  impact = span(down, up);
                break;
              }
            default:
              throw new Exception("impossible");
          }
        } else {
          impact = IntCoordinateInterval.Empty;
        }

        // Relationship impacts use the plain working-minute count, and a missing end again gives
        // zero.
        int impactMinutes;
        if (impact.Start == Int32.MinValue || impact.Finish == Int32.MinValue)
          impactMinutes = 0;
        else
          impactMinutes = calendar.GetWorkingMinutesBetween(impact.Start, impact.Finish);

        relArrows.rawArrayUnsafe[arrowIdx] = new ScheduleProgressArrow(down, up, impact, impactMinutes);
      }
    }
    #endregion

    #region Schedule progressed activities

    /// <summary>
    /// Schedules the progress arrows with all arrows included.
    /// </summary>
    public static void schedule(Engine.BackwardPassTarget backwardPassTarget,
                                VirtualScheduleInputsOutputs beforeInputsOutputs,
                                VirtualScheduleInputsOutputs afterInputsOutputs,
                                ProgressArrows arrows,
                                HashSet<ArrowId> excludedArrows,
                                Da.Arrows.Core.BasicAnalysis analysis,
                                BasicAnalysisSchedulingOutputs outputs) {
      // Every arrow index is marked connected and the filter includes all directions, so only
      // excludedArrows removes any.
      var connectedActArrows = new HashSet<int>();
      var connectedRelArrows = new HashSet<int>();
      for (var i = 0; i < arrows.activityArrows.rawArrayUnsafe.Length; i++) {
        connectedActArrows.Add(i);
      }
      for (var i = 0; i < arrows.relationshipArrows.rawArrayUnsafe.Length; i++) {
        connectedRelArrows.Add(i);
      }
      var arrowFilter = new ArrowFilter(connectedActArrows, connectedRelArrows, true, true, true, true) { ExcludedArrows = excludedArrows };
      // The order matters: positioning reads the segments and logical starts the forward pass
      // wrote into outputs, and the backward pass runs last on those outputs.
      forwardPassWithProgressArrowsSRD(beforeInputsOutputs, afterInputsOutputs, arrows, arrowFilter, outputs);
      scheduleProgressArrowsSRD(beforeInputsOutputs, afterInputsOutputs, arrows, arrowFilter, outputs);
      backwardPass(backwardPassTarget, afterInputsOutputs.Network, outputs);
    }

    /// <summary>
    /// Returns a display label for a virtual activity.
    /// </summary>
    public static string getVirtActLabel<a>(Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot virtualNetwork, int actId) {
      var network = unifiedSchedule.network;
      // The descriptor's top byte gives the kind of virtual activity and the low 24 bits index the
      // activity codes, or the unified relationships for kind 1.
      var desc = virtualNetwork.network.activityDescriptions.rawArrayUnsafe[actId];
      var idx = desc._word & 0xFFFFFF;
      switch (desc._word >> 24) {
        case 0:
          return network.activityCodes.rawArrayUnsafe[idx];
        // A virtual lag activity is labelled with its predecessor code, the relationship type
        // abbreviation and its successor code.
        case 1: {
            var rel = network.unifiedRels.rawArrayUnsafe[idx];
            var predCode = network.activityCodes.rawArrayUnsafe[rel.predActId];
            var succCode = network.activityCodes.rawArrayUnsafe[rel.succActId];
            return $"Lag: {predCode} ⮞ {Helpers.printRelTypeAbbrev(rel.relType)} ⮞ {succCode}";
          }
        case 2:
          return "Constraint: " + network.activityCodes.rawArrayUnsafe[idx];
        case 3:
          return "Ext: " + network.activityCodes.rawArrayUnsafe[idx];
        case 4:
          return "Resume: " + network.activityCodes.rawArrayUnsafe[idx];
        default:
          throw new Exception("impossible");
      }
    }

    /// <summary>
    /// Returns the display label of the successor of a virtual relationship.
    /// </summary>
    public static string getSuccActLabel<a>(Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot virtualNetwork, int relId) {
      // The label comes from the successor of the relationship in the virtual network.
      var rel = virtualNetwork.network.predRels.rawArrayUnsafe[relId];
      return getVirtActLabel(unifiedSchedule, virtualNetwork, rel.succActId);
    }

    /// <summary>
    /// Schedules the period start and the progressed half-step, rates the impact of every
    /// progress arrow on the target finish and identifies the driving paths.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1, 1, 1, 1 })]
    public static Da.Arrows.Core.BasicAnalysis analyzeProgress<a>(
      IBasicAnalysisPool pool, int periodIdx,
      Types.UnifiedSchedule<a> unifiedSchedule,
      Engine.BackwardPassTarget backwardPassTarget,
      VirtualScheduleInputsOutputs periodStartInputsOutputs,
      VirtualScheduleInputsOutputs halfStepInputsOutputs,
      ProgressArrows arrows,
      HashSet<ArrowId> excludedArrows) {

      // Only an activity target is mapped to its virtual id; any other target leaves the option
      // empty, and GetTargetFinish receives that option.
      FSharpValueOption<int> virtTargetFinish;
      if (backwardPassTarget is Engine.BackwardPassTarget.Activity activityTarget) {
        virtTargetFinish = FSharpValueOption<int>.NewValueSome(
          halfStepInputsOutputs.Network.network.activityVirtualIds.rawArrayUnsafe[activityTarget.Item]);
      } else {
        virtTargetFinish = FSharpValueOption<int>.ValueNone;
      }

      var numActArrows = arrows.activityArrows.rawArrayUnsafe.Length;
      var numRelArrows = arrows.relationshipArrows.rawArrayUnsafe.Length;

      // initial capture of the period start values
      var scheduledForwardPass = pool.RentOutputs(numActArrows, numRelArrows);

      // Every arrow slot in the period-start outputs starts as an empty placeholder with
      // Int32.MinValue ends, as the baseline run never positions arrows.
      var dummyArrow = new ScheduleProgressArrow(Int32.MinValue, Int32.MinValue, IntCoordinateInterval.Empty, 0);
      for (var i = 0; i < scheduledForwardPass.actArrows.rawArrayUnsafe.Length; i++) {
        scheduledForwardPass.actArrows.rawArrayUnsafe[i] = dummyArrow;
      }
      for (var i = 0; i < scheduledForwardPass.relArrows.rawArrayUnsafe.Length; i++) {
        scheduledForwardPass.relArrows.rawArrayUnsafe[i] = dummyArrow;
      }

      var actualStarts = scheduledForwardPass.actualStarts;
      var actualFinishes = scheduledForwardPass.actualFinishes;
      var remDurations = scheduledForwardPass.remDurations;
      var scheduledActivitySegments = scheduledForwardPass.activitySegments;
      var remStarts = periodStartInputsOutputs.ForwardPass.ActRemEarlyStarts;
      var remFinishes = periodStartInputsOutputs.ForwardPass.ActRemEarlyFinishes;
      var startActs = periodStartInputsOutputs.Activities;
      scheduledForwardPass.projectFinish = periodStartInputsOutputs.ForwardPass.ProjectFinish;
      // The period-start actuals and remaining durations are copied in. Segments are built from
      // the actual dates for finished activities, from the actual start and remaining early dates
      // split at the data date for started ones, and from the remaining early dates alone
      // otherwise.
      for (var actVirtId = 0; actVirtId < startActs.Length; actVirtId++) {
        var startAct = startActs[actVirtId];
        actualStarts.rawArrayUnsafe[actVirtId] = startAct.actualStartR;
        actualFinishes.rawArrayUnsafe[actVirtId] = startAct.actualFinishR;
        remDurations.rawArrayUnsafe[actVirtId] = startAct.rd;

        ScheduledActivitySegments item;
        if (startAct.actualFinishR < Int32.MaxValue) {
          item = new ScheduledActivitySegments(startAct.actualStartR, startAct.actualFinishR,
                                               startAct.actualFinishR, Int32.MaxValue, Int32.MinValue);
        } else if (startAct.actualStartR < Int32.MaxValue) {
          item = new ScheduledActivitySegments(startAct.actualStartR, remFinishes.rawArrayUnsafe[actVirtId],
                                               periodStartInputsOutputs.DataDate,
                                               remStarts.rawArrayUnsafe[actVirtId], Int32.MinValue);
        } else {
          var remStart = remStarts.rawArrayUnsafe[actVirtId];
          item = new ScheduledActivitySegments(remStart, remFinishes.rawArrayUnsafe[actVirtId],
                                               Int32.MinValue, remStart, Int32.MinValue);
        }
        scheduledActivitySegments.rawArrayUnsafe[actVirtId] = item;
      }

      // Logical and remaining early dates are copied so the backward pass and path search read the
      // period-start forward pass from the same outputs object.
      var logicalEarlyStarts = periodStartInputsOutputs.ForwardPass.ActLogicalEarlyStarts.rawArrayUnsafe;
      Array.Copy(logicalEarlyStarts, scheduledForwardPass.logicalStarts.rawArrayUnsafe, logicalEarlyStarts.Length);
      var remEarlyStarts = periodStartInputsOutputs.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe;
      Array.Copy(remEarlyStarts, scheduledForwardPass.remEarlyStarts.rawArrayUnsafe, remEarlyStarts.Length);
      var remEarlyFinishes = periodStartInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe;
      Array.Copy(remEarlyFinishes, scheduledForwardPass.remEarlyFinishes.rawArrayUnsafe, remEarlyFinishes.Length);

      var drivingRels = periodStartInputsOutputs.BackwardPass.RelIsDriving;
      var relDrivingStatusesForwardPass = scheduledForwardPass.relDrivingStatesForwardPass;
      // Relationships that drove at period start are set to DrivingRetained, so the
      // baseline backward pass keeps them.
      for (var i = 0; i < drivingRels.rawArrayUnsafe.Length; i++) {
        if (drivingRels.rawArrayUnsafe[i]) {
          relDrivingStatusesForwardPass.rawArrayUnsafe[i] =
            new RelDrivingStatusForwardPass(RelDrivingStateForwardPass.DrivingRetained,
                                            RelDrivingStateForwardPass.DrivingRetained);
        } else {
          relDrivingStatusesForwardPass.rawArrayUnsafe[i] =
            new RelDrivingStatusForwardPass(RelDrivingStateForwardPass.NotDriving,
                                            RelDrivingStateForwardPass.NotDriving);
        }
      }

      // The baseline backward pass runs on the half-step network with period-start values; its
      // target finish is the reference every arrow is rated against.
      backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, scheduledForwardPass);
      var originalTargetFinish = scheduledForwardPass.GetTargetFinish(virtTargetFinish);

      // progressed forward pass, then backward pass
      var scheduledActualVsRem = pool.RentOutputs(numActArrows, numRelArrows);

      // The progressed pass includes every arrow except those in excludedArrows.
      var allActArrows = new HashSet<int>();
      var allRelArrows = new HashSet<int>();
      for (var i = 0; i < arrows.activityArrows.rawArrayUnsafe.Length; i++) {
        allActArrows.Add(i);
      }
      for (var i = 0; i < arrows.relationshipArrows.rawArrayUnsafe.Length; i++) {
        allRelArrows.Add(i);
      }

      var sourceArrowFilter = new ArrowFilter(allActArrows, allRelArrows, true, true, true, true) { ExcludedArrows = excludedArrows };

      // scheduledActualVsRem holds the progressed schedule with all arrows; its target finish is
      // the final value for rating.
      forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, sourceArrowFilter, scheduledActualVsRem);
      backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, scheduledActualVsRem);
      var targetFinish = scheduledActualVsRem.GetTargetFinish(virtTargetFinish);

      // One rented outputs object serves as scratch space for every arrow's impact run and is
      // returned to the pool after both loops.
      var impacts = pool.RentOutputs(numActArrows, numRelArrows);
      var unkAi = new ArrowImpact(ArrowImpactfulness.NonImpactful, IntCoordinateInterval.Empty, false);
      var activityArrowImpacts = new UtilFs.Collections.TypedIndexArray<ArrowImpact>(ArrayModule.Create(numActArrows, unkAi));
      var relationshipArrowImpacts = new UtilFs.Collections.TypedIndexArray<ArrowImpact>(ArrayModule.Create(numRelArrows, unkAi));
      var actLatestDrivenTargetFinish = new UtilFs.Collections.TypedIndexArray<ActDrivenTargetFinish>(ArrayModule.Create(
        halfStepInputsOutputs.Network.network.numActivities, new ActDrivenTargetFinish(Int32.MinValue, Int32.MinValue)));
      var relLatestDrivenTargetFinish = new UtilFs.Collections.TypedIndexArray<int>(ArrayModule.Create(
        halfStepInputsOutputs.Network.network.numRelationships, Int32.MinValue));
      // Delay mode when the progressed target finish is not earlier than the baseline one.
      // Example: baseline 10000 and progressed 10480 give delay mode; 9600 gives recovery mode.
      var forwardSweep = originalTargetFinish <= targetFinish;
      var connectedActArrows = new HashSet<int>();
      var connectedRelArrows = new HashSet<int>();
      ArrowFilter allConnectedFilter;
      if (forwardSweep) {
        // Delay mode schedules an arrow with its connected arrows and the parallel rights, the
        // parallel gains left out; recovery mode leaves the arrow and its connected arrows out and
        // keeps the parallel ones, so the arrow is placed again with the full filter.
        allConnectedFilter = new ArrowFilter(connectedActArrows, connectedRelArrows, true, true, false, true) { ExcludedArrows = excludedArrows };
      } else {
        allConnectedFilter = new ArrowFilter(connectedActArrows, connectedRelArrows, false, false, true, true) { ExcludedArrows = excludedArrows };
      }

      // These collections are shared by all getArrowImpact calls and passed down as scratch state;
      // computeArrowImpact clears the connected sets before returning, so each arrow starts from
      // empty sets.
      var visitedActSides = new Dictionary<int, ActivitySide>();
      var actStack = new Stack<int>();
      var relStack = new Stack<int>();
      var visitedActs = new HashSet<int>();
      var visitedActs2 = new HashSet<int>();
      var visitedRels = new HashSet<int>();
      var drivenProjectFinishActs = new List<int>();
      var sourceActs = new List<int>();

      // Activity arrows are rated first, then relationship arrows; each call also updates the
      // latest driven target finish arrays used later by identifyPaths.
      for (var i = 0; i < arrows.activityArrows.rawArrayUnsafe.Length; i++) {
        activityArrowImpacts.rawArrayUnsafe[i] =
          getArrowImpact(backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows,
                         excludedArrows, virtTargetFinish, scheduledActualVsRem, sourceArrowFilter,
                         impacts, actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, forwardSweep,
                         connectedActArrows, connectedRelArrows, allConnectedFilter, visitedActSides,
                         actStack, relStack, visitedActs, visitedActs2, visitedRels, drivenProjectFinishActs,
                         sourceActs, originalTargetFinish, targetFinish, ArrowId.NewActArrow(i));
      }

      for (var i = 0; i < arrows.relationshipArrows.rawArrayUnsafe.Length; i++) {
        relationshipArrowImpacts.rawArrayUnsafe[i] =
          getArrowImpact(backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows,
                         excludedArrows, virtTargetFinish, scheduledActualVsRem, sourceArrowFilter,
                         impacts, actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, forwardSweep,
                         connectedActArrows, connectedRelArrows, allConnectedFilter, visitedActSides,
                         actStack, relStack, visitedActs, visitedActs2, visitedRels, drivenProjectFinishActs,
                         sourceActs, originalTargetFinish, targetFinish, ArrowId.NewRelArrow(i));
      }

      impacts.ReturnToPool();

      // Paths follow the progressed backward pass in delay mode and the baseline backward pass in
      // recovery mode.
      var backwardPassOutput = forwardSweep ? scheduledActualVsRem.backwardPassOutput : scheduledForwardPass.backwardPassOutput;
      var relDrivingStatusesBackwardPass = forwardSweep
        ? scheduledActualVsRem.relDrivingStatusesBackwardPass
        : scheduledForwardPass.relDrivingStatusesBackwardPass;
      var paths = identifyPaths(pool, unifiedSchedule, halfStepInputsOutputs.Network, periodStartInputsOutputs,
                                scheduledForwardPass, scheduledActualVsRem, virtTargetFinish, arrows,
                                actLatestDrivenTargetFinish, relLatestDrivenTargetFinish, backwardPassOutput,
                                relDrivingStatusesBackwardPass);

      // The progressed outputs are positioned last, with the full filter, after path
      // identification; the result keeps the pool and both rented schedules.
      scheduleProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, sourceArrowFilter, scheduledActualVsRem);
      return new Da.Arrows.Core.BasicAnalysis(pool, arrows, scheduledForwardPass, originalTargetFinish,
                                              scheduledActualVsRem, targetFinish, forwardSweep, virtTargetFinish, activityArrowImpacts,
                                              relationshipArrowImpacts, paths.Item1, paths.Item2, paths.Item3, paths.Item4);
    }

    /// <summary>
    /// Each call returns a new BasicAnalyzer, which forwards to the static functions of this class.
    /// </summary>
    public static IBasicAnalyzer getService() {
      return new BasicAnalyzer();
    }

    #endregion

    #region Arrow helpers

    internal static ValueTuple<int, int> getRemainingStartFinish(int dataDate, Dictionary<int, int> dummyDict, ActivityInputs act,
                                                                 int logicalStart, int logicalFinish, ProcessedCalendar calendar,
                                                                 int remDuration) {
      // The late start is the logical finish minus the remaining duration in working time, or
      // Int32.MinValue when the remaining duration is longer than the logical finish's working
      // time.
      var logicalFinishWT = calendar.ToWorkingTime(logicalFinish);
      var lateStart = logicalFinishWT < remDuration ? Int32.MinValue : calendar.ToRealTimeStart(logicalFinishWT - remDuration);
      // When the logical start is at or after the late start, or the data date is past it, the
      // activity is scheduled forward from the later of the logical start and data date, and the
      // finish is never before the start. An Int32.MinValue late start always takes this branch.
      if (logicalStart >= lateStart || dataDate > lateStart) {
        var startWT = calendar.ToWorkingTime(Math.Max(logicalStart, dataDate));
        var start = calendar.ToRealTimeStartUnsafe(startWT);
        var finish = Math.Max(start, calendar.ToRealTimeFinish(startWT + remDuration));
        // When the logical start sits exactly on the late start and the forward finish differs
        // from the next start or finish after the logical finish, that shifted finish is recorded
        // in dummyDict; Add throws if the activity id is already present.
        if (logicalStart == lateStart) {
          var shiftedFinish = calendar.ShiftToNextStartOrFinish(logicalFinish);
          if (finish != shiftedFinish) {
            dummyDict.Add(act.id, shiftedFinish);
          }
        }
        return new ValueTuple<int, int>(start, finish);
      }
      // Otherwise the activity is pinned to its late start and finishes at the next start or
      // finish after the logical finish, but no earlier than the late start.
      var nextFinish = calendar.ShiftToNextStartOrFinish(logicalFinish);
      return new ValueTuple<int, int>(lateStart, Math.Max(lateStart, nextFinish));
    }

    internal static int addRelationshipArrow(List<RelationshipProgressArrow> relationshipArrows, ProcessedCalendar cal,
                                             Types.VirtualRelationship predRel, ProgressArrowType arrowType, int x1, int x2,
                                             ProgressArrowFlags flags) {
      // Returns the new arrow's index. The offset uses the plain working-minute count, not the
      // signed variant used for activity arrows.
      var arrow = new RelationshipProgressArrow(predRel.id, arrowType, x1, x2, cal.GetWorkingMinutesBetween(x1, x2), flags);
      var arrowId = relationshipArrows.Count;
      relationshipArrows.Add(arrow);
      return arrowId;
    }

    internal static int getShiftedLogicalStart(List<ActivityProgressArrow> activityArrows, int periodStartDataDate,
                                               ActivityInputs beforeAct, ProcessedCalendar cal,
                                               int pastSyntheticStartOffsetArrowId, int logicalStart) {
      // The logical start is raised to the period-start data date and turned into working time
      // before any shift.
      var start = Math.Max(periodStartDataDate, logicalStart);
      var startWT = cal.ToWorkingTime(start);
      var isFinishMilestone = (ActivityType)(beforeAct.predsOffset_activityType & 0x7) == ActivityType.FinishMilestone;
      if (pastSyntheticStartOffsetArrowId < 0) {
        if (isFinishMilestone) {
          var finish = cal.ToRealTimeFinishForPotentialNegative(startWT);
          return finish >= start ? finish : cal.ToRealTimeStart(startWT);
        }
        return cal.ToRealTimeStart(startWT);
      }
      var offsetArrow = activityArrows[pastSyntheticStartOffsetArrowId];
      // A start at the offset arrow's x1 working time maps straight to its x2; any other start
      // moves by the arrow's working offset. Finish milestones prefer the finish form unless it
      // lands before the raised start.
      if (startWT == cal.ToWorkingTime(offsetArrow.x1)) {
        return offsetArrow.x2;
      }
      var shiftedWT = startWT + offsetArrow.workingTimeOffset;
      if (isFinishMilestone) {
        var finish = cal.ToRealTimeFinishForPotentialNegative(shiftedWT);
        return finish >= start ? finish : cal.ToRealTimeStart(shiftedWT);
      }
      return cal.ToRealTimeStart(shiftedWT);
    }

    internal static void addRemainingStartArrow(List<ActivityProgressArrow> activityArrows, int halfStepDataDate,
                                                UtilFs.Collections.TypedIndexArray<int> halfStepRemStarts, int actVirtId,
                                                ActivityInputs act, ProcessedCalendar cal, ProgressArrowFlags virtualSyntheticFlags,
                                                int logicalStart, ProgressArrowType arrowType, ProgressArrowFlags flags) {
      // An activity finished in the half-step gets no remaining-start arrow.
      if (act.actualFinishR < Int32.MaxValue) {
        return;
      }
      // x1 is the later of the data date and logical start on a calendar boundary; no arrow is
      // added when it already equals the remaining start.
      var start = Math.Max(halfStepDataDate, logicalStart);
      var startWT = cal.ToWorkingTime(start);
      int x1;
      if ((ActivityType)(act.predsOffset_activityType & 0x7) == ActivityType.FinishMilestone) {
        var finish = cal.ToRealTimeFinishForPotentialNegative(startWT);
        x1 = finish >= start ? finish : cal.ToRealTimeStart(startWT);
      } else {
        x1 = cal.ToRealTimeStart(startWT);
      }
      var x2 = halfStepRemStarts.rawArrayUnsafe[actVirtId];
      if (x1 != x2) {
        activityArrows.Add(new ActivityProgressArrow(actVirtId, arrowType, x1, x2,
                                                     cal.GetWorkingMinutesBetweenForPotentialNegativeStart(x1, x2),
                                                     flags | virtualSyntheticFlags));
      }
    }

    internal static void addFinishArrow(List<ActivityProgressArrow> activityArrows, int actVirtId, ActivityInputs act,
                                        ProcessedCalendar cal, ProgressArrowFlags virtualSyntheticFlags, ProgressArrowType arrowType,
                                        int beforeStart, int beforeFinish, int afterStart, int afterFinish, ProgressArrowFlags flags) {
      // Milestones have no duration, so no duration arrow is produced for them.
      var actType = (ActivityType)(act.predsOffset_activityType & 0x7);
      if (actType == ActivityType.StartMilestone || actType == ActivityType.FinishMilestone) {
        return;
      }
      var arrowFlags = flags | virtualSyntheticFlags;

      void add(int x1) {
        activityArrows.Add(new ActivityProgressArrow(actVirtId, arrowType, x1, afterFinish,
                                                     cal.GetWorkingMinutesBetweenForPotentialNegativeStart(x1, afterFinish),
                                                     arrowFlags | virtualSyntheticFlags));
      }

      // Durations are compared in working time, so non-working gaps in the calendar do not count
      // as a change.
      var beforeStartWT = cal.ToWorkingTime(beforeStart);
      var beforeFinishWT = cal.ToWorkingTime(beforeFinish);
      var afterStartWT = cal.ToWorkingTime(afterStart);
      var afterFinishWT = cal.ToWorkingTime(afterFinish);
      var beforeDuration = beforeFinishWT - beforeStartWT;
      var afterDuration = afterFinishWT - afterStartWT;
      if (beforeDuration == afterDuration) {
        // With equal durations, a zero-length after span sitting on a calendar start gives no
        // arrow.
        if (afterStartWT == afterFinishWT && cal.ToRealTimeStart(afterStartWT) == afterStart) {
          return;
        }
        // Same duration and same finish working time: at most a short arrow is drawn, covering
        // only the real-time difference between two dates that share that working time.
        if (beforeFinishWT == afterFinishWT) {
          if (beforeStart >= cal.ToRealTimeStart(afterFinishWT)) {
            var x1 = Math.Max(afterStart, cal.ToRealTimeFinish(afterFinishWT));
            if (x1 != afterFinish) {
              add(x1);
            }
            return;
          }
          if (beforeFinish != afterFinish && afterFinish != cal.ToRealTimeFinish(afterFinishWT)) {
            add(beforeFinish);
          }
          return;
        }
        // Same duration with a moved finish: at most a short arrow from the real finish of the
        // after finish working time (no earlier than afterStart) to afterFinish.
        var start = Math.Max(afterStart, cal.ToRealTimeFinish(afterFinishWT));
        if (start != afterFinish) {
          add(start);
        }
        return;
      }
      // A changed duration draws an arrow of the same length as the change, ending at afterFinish.
      // Example: before 480, after 600 working minutes and afterFinishWT 10000 give shiftedWT
      // 9880, so the arrow spans 120 working minutes; beforeFinish is reused when its working time
      // is 9880.
      var shiftedWT = afterFinishWT - (afterDuration - beforeDuration);
      add(shiftedWT == beforeFinishWT ? beforeFinish : cal.ToRealTimeFinish(shiftedWT));
    }

    internal static int getAfterFinish<a>(ActivityInputs beforeAct, ProcessedCalendar calendar, int start, int afterDur, a durX1, int durX2) {
      // The finish is start plus the after duration in working time; a given durX2 or an earlier
      // actual finish with the same working time is kept in place of the calendar's finish form,
      // and the result never precedes start.
      var finishWT = calendar.ToWorkingTime(start) + afterDur;
      int finish;
      if (durX2 != Int32.MaxValue) {
        finish = calendar.ToWorkingTime(durX2) == finishWT ? durX2 : calendar.ToRealTimeFinish(finishWT);
      } else if (beforeAct.actualFinishR < Int32.MaxValue) {
        var actualFinishWT = calendar.ToWorkingTime(beforeAct.actualFinishR);
        // The earlier actual finish is reused unless it is a zero-length actual that sits on the
        // calendar start of its working time.
        var useActualFinish = actualFinishWT == finishWT &&
                              (beforeAct.actualStartR != beforeAct.actualFinishR ||
                               calendar.ToRealTimeStart(actualFinishWT) != beforeAct.actualFinishR);
        finish = useActualFinish ? beforeAct.actualFinishR : calendar.ToRealTimeFinish(finishWT);
      } else {
        finish = calendar.ToRealTimeFinish(finishWT);
      }
      return Math.Max(start, finish);
    }

    internal static Tuple<int, int, int, int, int, ScheduledActivitySegments> getActualizedDates(
      VirtualScheduleInputsOutputs afterInputsOutputs, int dataDate, int actId, ActivityInputs act, ProcessedCalendar calendar,
      FSharpRef<int> logicalStart, FSharpRef<int> logicalFinish, int start, int proposedRemStart, int finish, int pastSplit) {
      // Returns the actualized start and finish (Int32.MaxValue when not reached), the logical
      // start and finish, the remaining working duration and the segments. The logical date is the
      // later of the two logical refs.
      var logicalDate = Math.Max(logicalStart.contents, logicalFinish.contents);
      switch ((ActivityType)(act.predsOffset_activityType & 0x7)) {
        case ActivityType.StartMilestone: {
            var milestoneDate = Math.Max(start, logicalDate);
            // A start milestone is actual when it lies before the data date, or on it while it was
            // actually started there or is not on a calendar start.
            var isActual = start < dataDate ||
                           (start == dataDate &&
                            (act.actualStartR == dataDate || calendar.ToRealTimeStart(calendar.ToWorkingTime(start)) != start));
            if (isActual)
              return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
                start, start, milestoneDate, milestoneDate, 0,
                new ScheduledActivitySegments(start, start, start, Int32.MaxValue, pastSplit));
            return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
              Int32.MaxValue, Int32.MaxValue, milestoneDate, milestoneDate, 0,
              new ScheduledActivitySegments(start, start, Int32.MinValue, start, Int32.MinValue));
          }
        case ActivityType.FinishMilestone: {
            var milestoneDate = Math.Max(start, logicalDate);
            bool isActual;
            if (start < dataDate) {
              isActual = true;
            } else if (start == dataDate) {
              // A finish milestone on the data date that has no actual finish and whose remaining
              // early finish is the data date counts as actual only when the data date is not
              // already on a start or finish boundary.
              if (act.actualFinishR >= Int32.MaxValue &&
                  afterInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId] == dataDate)
                isActual = calendar.ShiftToNextStartOrFinish(start) != start;
              else
                isActual = true;
            } else {
              isActual = false;
            }
            if (isActual)
              return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
                start, start, milestoneDate, milestoneDate, 0,
                new ScheduledActivitySegments(start, start, start, Int32.MaxValue, pastSplit));
            return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
              Int32.MaxValue, Int32.MaxValue, milestoneDate, milestoneDate, 0,
              new ScheduledActivitySegments(start, start, Int32.MinValue, start, Int32.MinValue));
          }
        default: {
            // A finish on the data date counts as done when an actual finish exists or the
            // remaining early finish is elsewhere.
            var isFinished = finish < dataDate ||
                             (finish == dataDate &&
                              (act.actualFinishR < Int32.MaxValue ||
                               afterInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe[actId] != dataDate));
            if (isFinished) {
              return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
                start, finish, Math.Max(logicalDate, start), Math.Max(logicalDate, finish), 0,
                new ScheduledActivitySegments(start, finish, finish, Int32.MaxValue, pastSplit));
            }
            var startWT = calendar.ToWorkingTime(start);
            var finishWT = calendar.ToWorkingTime(finish);
            // Started follows the same rule as start milestones; a started activity keeps no
            // actual finish and splits its segments at the data date.
            var isStarted = start < dataDate ||
                            (start == dataDate &&
                             (act.actualStartR == dataDate || calendar.ToRealTimeStart(startWT) != start));
            if (isStarted) {
              // The remaining part starts at the later of the data date and logical start, and the
              // remaining duration runs from there to the finish (floored at 0). The logical start
              // falls back to the unrounded date when the calendar start would pass the finish.
              var remStartDate = Math.Max(dataDate, logicalStart.contents);
              var remStartWT = calendar.ToWorkingTime(remStartDate);
              var remDuration = Math.Max(0, finishWT - remStartWT);
              var remStart = calendar.ToRealTimeStart(remStartWT);
              var remLogicalStart = remStart <= finish ? remStart : remStartDate;
              var segments = new ScheduledActivitySegments(start, finish, dataDate,
                                                           proposedRemStart == Int32.MaxValue ? remStart : proposedRemStart,
                                                           pastSplit);
              return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
                start, Int32.MaxValue, remLogicalStart, Math.Max(logicalDate, finish), remDuration, segments);
            }
            // A not-started activity keeps its full working duration and uses
            // SecondSegmentWithConnector over its start and finish.
            var notStartedLogicalFinish = Math.Max(logicalStart.contents, finish);
            return new Tuple<int, int, int, int, int, ScheduledActivitySegments>(
              Int32.MaxValue, Int32.MaxValue, Math.Max(logicalStart.contents, start), notStartedLogicalFinish, finishWT - startWT,
              ScheduledActivitySegments.SecondSegmentWithConnector(start, finish, start));
          }
      }
    }

    internal static byte getPredVisitState(RelationshipType relType) {
      // Finish-side relationships (FS, FF) give visit state 2; start-side ones give 1.
      switch (relType) {
        case RelationshipType.FS:
        case RelationshipType.FF:
          return 2;
        default:
          return 1;
      }
    }

    internal static TryVisitPredResult tryVisitPred(ProgressArrows arrows, UtilFs.Collections.TypedIndexArray<byte> visitedActs,
                                                    int predId, RelationshipType relType) {
      // Visit states per activity: 0 unvisited, 1 reached through a start side, 2 reached through
      // a finish side. A first visit records the state and is always allowed.
      switch (visitedActs.rawArrayUnsafe[predId]) {
        case 0:
          visitedActs.rawArrayUnsafe[predId] = getPredVisitState(relType);
          return TryVisitPredResult.CanVisit;
        case 1:
          // An activity first reached through its start can be revisited through its finish only
          // when one of its arrows is a duration arrow; the state moves to 2 either way, so a
          // later visit is refused.
          if (getPredVisitState(relType) == 2) {
            visitedActs.rawArrayUnsafe[predId] = 2;
            var hasDurArrow = false;
            if (arrows.lookup.ActivityLookup.TryGetValue(predId, out var actArrows)) {
              for (var idx = actArrows.startIdx; idx <= actArrows.startIdx + actArrows.count - 1; idx++) {
                if (!hasDurArrow) {
                  var arrow = arrows.activityArrows.rawArrayUnsafe[idx];
                  hasDurArrow = getArrowCategory((ProgressArrowType)(byte)(arrow._word >> 28)).Equals(ProgressArrowCategory.Dur);
                }
              }
            }
            return hasDurArrow ? TryVisitPredResult.CanVisitDueToDurArrow : TryVisitPredResult.CannotVisit;
          }
          return TryVisitPredResult.CannotVisit;
        case 2:
          return TryVisitPredResult.CannotVisit;
        default:
          throw new Exception("impossible");
      }
    }

    internal static ArrowImpact computeArrowImpact(Engine.BackwardPassTarget backwardPassTarget,
                                                   VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                                   VirtualScheduleInputsOutputs halfStepInputsOutputs,
                                                   ProgressArrows arrows, FSharpValueOption<int> targetActivityId,
                                                   BasicAnalysisSchedulingOutputs outputs, ArrowFilter arrowFilter,
                                                   BasicAnalysisSchedulingOutputs impactOutputs,
                                                   UtilFs.Collections.TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish,
                                                   UtilFs.Collections.TypedIndexArray<int> relLatestDrivenTargetFinish,
                                                   bool isInDelayMode, HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows,
                                                   ArrowFilter connectedArrowFilter, Dictionary<int, ActivitySide> visitedActSides,
                                                   Stack<int> actStack, Stack<int> relStack, HashSet<int> visitedActs,
                                                   HashSet<int> visitedActs2, HashSet<int> visitedRels,
                                                   List<int> drivenProjectFinishActs, List<int> sourceActs, ArrowId arrowId,
                                                   int initialTargetFinish, int finalTargetFinish) {
      // Fills connectedActArrows and connectedRelArrows with the arrows linked to arrowId;
      // analyzeProgress built connectedArrowFilter from these same sets.
      findConnectedProgressArrowsInternal(periodStartInputsOutputs, halfStepInputsOutputs, outputs.actualStarts, relStack,
                                          visitedActSides, connectedActArrows, connectedRelArrows, arrows, arrowId);
      // The connected-only forward and backward pass produces the schedule from which driving info
      // for this arrow is recorded.
      forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, connectedArrowFilter, impactOutputs);
      backwardPass(backwardPassTarget, halfStepInputsOutputs.Network, impactOutputs);
      var drivingInfo = recordArrowDrivingInfo(halfStepInputsOutputs.Network, targetActivityId, impactOutputs.remEarlyFinishes,
                                               impactOutputs.actualFinishes, impactOutputs.backwardPassOutput,
                                               impactOutputs.projectFinish, actStack, relStack, visitedActs, visitedActs2,
                                               visitedRels, drivenProjectFinishActs, sourceActs, actLatestDrivenTargetFinish,
                                               relLatestDrivenTargetFinish, arrows, arrowId);
      // In recovery mode the forward pass is repeated with the general filter so positions below
      // reflect it; in delay mode the connected run is positioned directly.
      if (!isInDelayMode) {
        forwardPassWithProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows, arrowFilter, impactOutputs);
      }
      // Positioning uses the same filter as the last forward pass on impactOutputs.
      scheduleProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs, arrows,
                                isInDelayMode ? connectedArrowFilter : arrowFilter, impactOutputs);

      IntCoordinateInterval impactInterval;
      if (arrowId.IsRelArrow)
        impactInterval = impactOutputs.relArrows.rawArrayUnsafe[arrowId.Item].impactInterval;
      else
        impactInterval = impactOutputs.actArrows.rawArrayUnsafe[arrowId.Item].impactInterval;

      ArrowImpactfulness impactfulness;
      // An arrow with no driving info, or with no positive impact width, is non-impactful.
      if (drivingInfo.IsNone) {
        impactfulness = ArrowImpactfulness.NonImpactful;
      } else {
        var drivenTargetFinish = drivingInfo.Item.Item1;
        if (impactInterval.Width <= 0) {
          impactfulness = ArrowImpactfulness.NonImpactful;
        } else if (isInDelayMode) {
          // Delay mode compares the driven finish with the baseline and final finishes. Example:
          // baseline 10000 and final 10480 give NearImpactful for 10200, Impactful for 10480 and
          // NonImpactful for 9900.
          if (drivenTargetFinish <= initialTargetFinish)
            impactfulness = ArrowImpactfulness.NonImpactful;
          else if (drivenTargetFinish < finalTargetFinish)
            impactfulness = ArrowImpactfulness.NearImpactful;
          else
            impactfulness = ArrowImpactfulness.Impactful;
        } else {
          // Recovery mode mirrors it: at or below the final finish is non-impactful, below the
          // baseline is near, at or above the baseline is impactful.
          if (drivenTargetFinish <= finalTargetFinish)
            impactfulness = ArrowImpactfulness.NonImpactful;
          else if (drivenTargetFinish < initialTargetFinish)
            impactfulness = ArrowImpactfulness.NearImpactful;
          else
            impactfulness = ArrowImpactfulness.Impactful;
        }
      }
      // Clearing keeps the shared sets empty for the next arrow's call.
      connectedActArrows.Clear();
      connectedRelArrows.Clear();
      return new ArrowImpact(impactfulness, impactInterval, false);
    }

    #endregion

    #region Types

    /// <summary>
    /// Ordered by start, then finish, then eligibility, with false before true.
    /// </summary>
    internal readonly struct LagEndpoints : IEquatable<LagEndpoints>, IStructuralEquatable, IComparable<LagEndpoints>, IComparable, IStructuralComparable {
      internal readonly int start;
      internal readonly int finish;
      internal readonly bool lagArrowEligible;

      public LagEndpoints(int start, int finish, bool lagArrowEligible) {
        this.start = start;
        this.finish = finish;
        this.lagArrowEligible = lagArrowEligible;
      }

      internal int Start => start;
      internal int Finish => finish;
      internal bool LagArrowEligible => lagArrowEligible;

      public int CompareTo(LagEndpoints obj) {
        var c = start.CompareTo(obj.start);
        if (c != 0) return c;
        c = finish.CompareTo(obj.finish);
        if (c != 0) return c;
        return (lagArrowEligible ? 1 : 0) - (obj.lagArrowEligible ? 1 : 0);
      }

      public int CompareTo(object obj) => CompareTo((LagEndpoints)obj);

      public int CompareTo(object obj, IComparer comp) => CompareTo((LagEndpoints)obj);

      /// <summary>
      /// Fields are folded in reverse declaration order with the shift-and-add mix used by every
      /// value type here.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        var hash = 0;
        hash = -1640531527 + ((lagArrowEligible ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (finish + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (start + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(LagEndpoints obj) =>
        start == obj.start && finish == obj.finish && lagArrowEligible == obj.lagArrowEligible;

      public bool Equals(object obj, IEqualityComparer comp) => obj is LagEndpoints other && Equals(other);

      public override bool Equals(object obj) => obj is LagEndpoints other && Equals(other);
    }

    /// <summary>
    /// Tagged value: tag 0 is a start side with a skippedPreds flag, tag 1 is a finish side; only
    /// start sides compare or hash the flag.
    /// </summary>
    internal readonly struct ActivitySide : IEquatable<ActivitySide>, IStructuralEquatable, IComparable<ActivitySide>, IComparable, IStructuralComparable {
      internal readonly bool _skippedPreds;
      internal readonly int _tag;

      internal ActivitySide(int _tag) {
        this._tag = _tag;
        _skippedPreds = false;
      }

      private ActivitySide(int _tag, bool skippedPreds) {
        this._tag = _tag;
        _skippedPreds = skippedPreds;
      }

      internal static ActivitySide NewStart(bool _skippedPreds) => new ActivitySide(0, _skippedPreds);

      internal static ActivitySide Finish => new ActivitySide(1);

      internal bool IsStart => Tag == 0;

      internal bool IsFinish => Tag == 1;

      internal bool skippedPreds => _skippedPreds;

      internal int Tag => _tag;

      public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ActivitySide, string>>(
          new PrintfFormat<FSharpFunc<ActivitySide, string>, Unit, string, string, ActivitySide>("%+A")).Invoke(this);

      /// <summary>
      /// Start sorts before finish; between start sides, skippedPreds false sorts first.
      /// </summary>
      public int CompareTo(ActivitySide obj) {
        if (_tag == obj._tag) {
          if (Tag == 0) {
            return (_skippedPreds ? 1 : 0) - (obj._skippedPreds ? 1 : 0);
          }
          return 0;
        }
        return _tag - obj._tag;
      }

      public int CompareTo(object obj) => CompareTo((ActivitySide)obj);

      public int CompareTo(object obj, IComparer comp) => CompareTo((ActivitySide)obj);

      public int GetHashCode(IEqualityComparer comp) {
        if (Tag == 0) {
          var hash = 0;
          hash = -1640531527 + ((_skippedPreds ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        return _tag;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(ActivitySide obj) {
        if (_tag == obj._tag) {
          if (Tag == 0) {
            return _skippedPreds == obj._skippedPreds;
          }
          return true;
        }
        return false;
      }

      public bool Equals(object obj, IEqualityComparer comp) => obj is ActivitySide other && Equals(other);

      public override bool Equals(object obj) => obj is ActivitySide other && Equals(other);
    }

    internal partial class ArrowFilter {
      /// <summary>
      /// Inclusion switches for arrows, split by direction and by whether the arrow is connected;
      /// excludedArrows overrides them.
      /// </summary>
      internal bool includeParallelRights;
      internal bool includeParallelLefts;
      internal bool includeConnectedRights;
      internal bool includeConnectedLefts;
      internal HashSet<int> connectedRelArrows;
      internal HashSet<int> connectedActArrows;
      internal HashSet<ArrowId> excludedArrows;

      internal HashSet<int> ConnectedActArrows => connectedActArrows;

      internal HashSet<int> ConnectedRelArrows => connectedRelArrows;

      internal bool IncludeConnectedRights => includeConnectedRights;

      internal bool IncludeConnectedLefts => includeConnectedLefts;

      internal bool IncludeParallelRights => includeParallelRights;

      internal bool IncludeParallelLefts => includeParallelLefts;

      internal HashSet<ArrowId> ExcludedArrows {
        get { return excludedArrows; }
        set { excludedArrows = value; }
      }

      /// <summary>
      /// An excluded id always loses; otherwise connected arrows use the connected switch for their
      /// direction and all others the parallel switch.
      /// </summary>
      internal bool IsActArrowIncluded(int actArrowId, bool isRight) {
        if (ExcludedArrows.Contains(ArrowId.NewActArrow(actArrowId))) {
          return false;
        }
        if (ConnectedActArrows.Contains(actArrowId)) {
          return isRight ? IncludeConnectedRights : IncludeConnectedLefts;
        }
        return isRight ? IncludeParallelRights : IncludeParallelLefts;
      }

      internal bool IsRelArrowIncluded(int relArrowId, bool isRight) {
        if (ExcludedArrows.Contains(ArrowId.NewRelArrow(relArrowId))) {
          return false;
        }
        if (ConnectedRelArrows.Contains(relArrowId)) {
          return isRight ? IncludeConnectedRights : IncludeConnectedLefts;
        }
        return isRight ? IncludeParallelRights : IncludeParallelLefts;
      }
    }

    /// <summary>
    /// Ordered field by field in declaration order; hashing folds the fields in reverse.
    /// </summary>
    internal readonly struct LogicalDates : IEquatable<LogicalDates>, IStructuralEquatable, IComparable<LogicalDates>, IComparable, IStructuralComparable {
      internal int logicalStart { get; }
      internal int logicalFinish { get; }
      internal int candidateStart { get; }
      internal bool candidateStartRequiresCalendarAdjustment { get; }

      internal LogicalDates(int logicalStart, int logicalFinish, int candidateStart, bool candidateStartRequiresCalendarAdjustment) {
        this.logicalStart = logicalStart;
        this.logicalFinish = logicalFinish;
        this.candidateStart = candidateStart;
        this.candidateStartRequiresCalendarAdjustment = candidateStartRequiresCalendarAdjustment;
      }

      public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LogicalDates, string>>(
          new PrintfFormat<FSharpFunc<LogicalDates, string>, Unit, string, string, LogicalDates>("%+A")).Invoke(this);

      public int CompareTo(LogicalDates obj) {
        var c = logicalStart.CompareTo(obj.logicalStart);
        if (c != 0) return c;
        c = logicalFinish.CompareTo(obj.logicalFinish);
        if (c != 0) return c;
        c = candidateStart.CompareTo(obj.candidateStart);
        if (c != 0) return c;
        return (candidateStartRequiresCalendarAdjustment ? 1 : 0) - (obj.candidateStartRequiresCalendarAdjustment ? 1 : 0);
      }

      public int CompareTo(object obj) => CompareTo((LogicalDates)obj);

      public int CompareTo(object obj, IComparer comp) => CompareTo((LogicalDates)obj);

      public int GetHashCode(IEqualityComparer comp) {
        var hash = 0;
        hash = -1640531527 + ((candidateStartRequiresCalendarAdjustment ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (candidateStart + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (logicalFinish + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (logicalStart + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(LogicalDates obj) =>
        logicalStart == obj.logicalStart && logicalFinish == obj.logicalFinish && candidateStart == obj.candidateStart &&
        candidateStartRequiresCalendarAdjustment == obj.candidateStartRequiresCalendarAdjustment;

      public bool Equals(object obj, IEqualityComparer comp) => obj is LogicalDates other && Equals(other);

      public override bool Equals(object obj) => obj is LogicalDates other && Equals(other);
    }

    /// <summary>
    /// Ordered by the active flag, the actualized flag, then the dates and working times.
    /// </summary>
    internal readonly struct ProcessedArrow : IEquatable<ProcessedArrow>, IStructuralEquatable, IComparable<ProcessedArrow>, IComparable, IStructuralComparable {
      internal bool isActive { get; }
      internal bool wasActualizedBefore { get; }
      internal int x1 { get; }
      internal int x1WT { get; }
      internal int x2 { get; }
      internal int x2WT { get; }
      internal int workingTimeOffset { get; }

      internal ProcessedArrow(bool isActive, bool wasActualizedBefore, int x1, int x1WT, int x2, int x2WT, int workingTimeOffset) {
        this.isActive = isActive;
        this.wasActualizedBefore = wasActualizedBefore;
        this.x1 = x1;
        this.x1WT = x1WT;
        this.x2 = x2;
        this.x2WT = x2WT;
        this.workingTimeOffset = workingTimeOffset;
      }

      public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProcessedArrow, string>>(
          new PrintfFormat<FSharpFunc<ProcessedArrow, string>, Unit, string, string, ProcessedArrow>("%+A")).Invoke(this);

      public int CompareTo(ProcessedArrow obj) {
        var c = (isActive ? 1 : 0) - (obj.isActive ? 1 : 0);
        if (c != 0) return c;
        c = (wasActualizedBefore ? 1 : 0) - (obj.wasActualizedBefore ? 1 : 0);
        if (c != 0) return c;
        c = x1.CompareTo(obj.x1);
        if (c != 0) return c;
        c = x1WT.CompareTo(obj.x1WT);
        if (c != 0) return c;
        c = x2.CompareTo(obj.x2);
        if (c != 0) return c;
        c = x2WT.CompareTo(obj.x2WT);
        if (c != 0) return c;
        return workingTimeOffset.CompareTo(obj.workingTimeOffset);
      }

      public int CompareTo(object obj) => CompareTo((ProcessedArrow)obj);

      public int CompareTo(object obj, IComparer comp) => CompareTo((ProcessedArrow)obj);

      public int GetHashCode(IEqualityComparer comp) {
        var hash = 0;
        hash = -1640531527 + (workingTimeOffset + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (x2WT + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (x2 + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (x1WT + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (x1 + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((wasActualizedBefore ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((isActive ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// Dummy arrows are recognized by an Int32.MinValue x2.
      /// </summary>
      internal bool IsDummy => x2 == Int32.MinValue;

      internal static ProcessedArrow DummyActive =>
        new ProcessedArrow(true, false, Int32.MinValue, Int32.MinValue, Int32.MinValue, Int32.MinValue, 0);

      internal static ProcessedArrow DummyInactive =>
        new ProcessedArrow(false, false, Int32.MinValue, Int32.MinValue, Int32.MinValue, Int32.MinValue, 0);

      /// <summary>
      /// Working times are taken from the given calendar, and the offset is x2 minus x1 in working
      /// time, negative for leftward arrows. Only ActualStart and ActualDur count as actualized
      /// before.
      /// </summary>
      internal static ProcessedArrow From(bool isActive, ActivityProgressArrow arrow, ProcessedCalendar cal) {
        var x1WT = cal.ToWorkingTime(arrow.x1);
        var x2WT = cal.ToWorkingTime(arrow.x2);
        var arrowType = (ProgressArrowType)(byte)(arrow._word >> 28);
        var wasActualizedBefore = arrowType == ProgressArrowType.ActualStart || arrowType == ProgressArrowType.ActualDur;
        return new ProcessedArrow(isActive, wasActualizedBefore, arrow.x1, x1WT, arrow.x2, x2WT, x2WT - x1WT);
      }

      internal static ProcessedArrow From(bool isActive, RelationshipProgressArrow arrow, ProcessedCalendar cal) {
        var x1WT = cal.ToWorkingTime(arrow.x1);
        var x2WT = cal.ToWorkingTime(arrow.x2);
        return new ProcessedArrow(isActive, false, arrow.x1, x1WT, arrow.x2, x2WT, x2WT - x1WT);
      }

      public bool Equals(ProcessedArrow obj) =>
        isActive == obj.isActive && wasActualizedBefore == obj.wasActualizedBefore && x1 == obj.x1 && x1WT == obj.x1WT &&
        x2 == obj.x2 && x2WT == obj.x2WT && workingTimeOffset == obj.workingTimeOffset;

      public bool Equals(object obj, IEqualityComparer comp) => obj is ProcessedArrow other && Equals(other);

      public override bool Equals(object obj) => obj is ProcessedArrow other && Equals(other);
    }

    /// <summary>
    /// Equality and hashing use start and finish only.
    /// </summary>
    public readonly struct ActDrivenTargetFinish : IEquatable<ActDrivenTargetFinish>, IStructuralEquatable {
      public int start { get; }
      public int finish { get; }

      public ActDrivenTargetFinish(int start, int finish) {
        this.start = start;
        this.finish = finish;
      }

      public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ActDrivenTargetFinish, string>>(
          new PrintfFormat<FSharpFunc<ActDrivenTargetFinish, string>, Unit, string, string, ActDrivenTargetFinish>("%+A")).Invoke(this);

      public int GetHashCode(IEqualityComparer comp) {
        var hash = 0;
        hash = -1640531527 + (finish + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (start + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(ActDrivenTargetFinish obj, IEqualityComparer comp) => Equals(obj);

      public bool Equals(object obj, IEqualityComparer comp) => obj is ActDrivenTargetFinish other && Equals(other, comp);

      public bool Equals(ActDrivenTargetFinish obj) => start == obj.start && finish == obj.finish;

      public override bool Equals(object obj) => obj is ActDrivenTargetFinish other && Equals(other);
    }

    /// <summary>
    /// Tags order CannotVisit before CanVisitDueToDurArrow before CanVisit.
    /// </summary>
    public readonly struct TryVisitPredResult : IEquatable<TryVisitPredResult>, IStructuralEquatable, IComparable<TryVisitPredResult>, IComparable, IStructuralComparable {
      internal readonly int _tag;

      internal TryVisitPredResult(int _tag) {
        this._tag = _tag;
      }

      public static TryVisitPredResult CannotVisit => new TryVisitPredResult(0);

      public bool IsCannotVisit => Tag == 0;

      public static TryVisitPredResult CanVisitDueToDurArrow => new TryVisitPredResult(1);

      public bool IsCanVisitDueToDurArrow => Tag == 1;

      public static TryVisitPredResult CanVisit => new TryVisitPredResult(2);

      public bool IsCanVisit => Tag == 2;

      public int Tag => _tag;

      public override string ToString() =>
        ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<TryVisitPredResult, string>>(
          new PrintfFormat<FSharpFunc<TryVisitPredResult, string>, Unit, string, string, TryVisitPredResult>("%+A")).Invoke(this);

      public int CompareTo(TryVisitPredResult obj) => _tag == obj._tag ? 0 : _tag - obj._tag;

      public int CompareTo(object obj) => CompareTo((TryVisitPredResult)obj);

      public int CompareTo(object obj, IComparer comp) => CompareTo((TryVisitPredResult)obj);

      public int GetHashCode(IEqualityComparer comp) => _tag;

      public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      public bool Equals(TryVisitPredResult obj, IEqualityComparer comp) => _tag == obj._tag;

      public bool Equals(object obj, IEqualityComparer comp) => obj is TryVisitPredResult other && Equals(other, comp);

      public bool Equals(TryVisitPredResult obj) => _tag == obj._tag;

      public override bool Equals(object obj) => obj is TryVisitPredResult other && Equals(other);
    }

    public partial class BasicAnalysisPool : global::UtilFsCandidates.IArrayPool<Da.Shared.Arrow>, global::UtilFsCandidates.IArrayPool<PathInfo>,
                                             global::UtilFsCandidates.IArrayPool<ActivityRowDetailInfo>, global::UtilFsCandidates.IArrayPool<int>,
                                             global::UtilFsCandidates.IArrayPool<GanttRowDirectoryInfo>, IBasicAnalysisPool {
      internal int numRels;
      internal int numActs;
      internal object lockObj;
      /// <summary>
      /// Returned outputs objects wait in stacks keyed by activity-arrow count and
      /// relationship-arrow count, the same pair RentOutputs receives.
      /// </summary>
      internal Dictionary<ValueTuple<int, int>, Stack<BasicAnalysisSchedulingOutputs>> outputsPool;
      internal HashSet<object> currentGenRents;
      internal HashSet<object> newGenRents;
      internal bool hasNewGen;

      /// <summary>
      /// Each rent goes back to its own store: outputs onto their keyed stack, arrays to the shared
      /// ArrayPool of their type without clearing. Any other object throws.
      /// </summary>
      internal void returnRents(HashSet<object> rents) {
        foreach (var rent in rents) {
          switch (rent) {
            case BasicAnalysisSchedulingOutputs outputs: {
                var key = new ValueTuple<int, int>(outputs.actArrows.rawArrayUnsafe.Length, outputs.relArrows.rawArrayUnsafe.Length);
                if (!outputsPool.TryGetValue(key, out var stack)) {
                  stack = new Stack<BasicAnalysisSchedulingOutputs>();
                  outputsPool.Add(key, stack);
                }
                stack.Push(outputs);
                break;
              }
            case int[] ints:
              ArrayPool<int>.Shared.Return(ints, false);
              break;
            case ArrowId[] arrowIds:
              ArrayPool<ArrowId>.Shared.Return(arrowIds, false);
              break;
            case GanttRowDirectoryInfo[] rowDirectoryInfos:
              ArrayPool<GanttRowDirectoryInfo>.Shared.Return(rowDirectoryInfos, false);
              break;
            case ActivityRowDetailInfo[] rowDetailInfos:
              ArrayPool<ActivityRowDetailInfo>.Shared.Return(rowDetailInfos, false);
              break;
            case PathInfo[] pathInfos:
              ArrayPool<PathInfo>.Shared.Return(pathInfos, false);
              break;
            case Da.Shared.Arrow[] sharedArrows:
              ArrayPool<Da.Shared.Arrow>.Shared.Return(sharedArrows, false);
              break;
            default:
              throw new Exception("impossible");
          }
        }
      }
    }

    /// <summary>
    /// Commit and Dispose both forward to the pool, the first committing the new generation and the
    /// second cancelling it.
    /// </summary>
    internal sealed class PoolGeneration : IBasicAnalysisPoolGeneration {
      public BasicAnalysisPool pool;

      void IBasicAnalysisPoolGeneration.Commit(BasicAnalysisPoolGenerationCommitMode mode) {
        pool.CommitNewGeneration(mode);
      }

      void IDisposable.Dispose() {
        pool.CancelNewGeneration();
      }
    }

    internal sealed class BasicAnalyzer : IBasicAnalyzer {
      IBasicAnalysisPool IBasicAnalyzer.GetDataSetPool(int numActivities, int numRelationships) {
        return new BasicAnalysisPool(numActivities, numRelationships);
      }

      ProgressArrows IBasicAnalyzer.DetermineProgressArrows(VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                                            VirtualScheduleInputsOutputs halfStepInputsOutputs) {
        return determineProgressArrowsSRD(periodStartInputsOutputs, halfStepInputsOutputs);
      }

      void IBasicAnalyzer.FindConnectedProgressArrows(VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                                      VirtualScheduleInputsOutputs halfStepInputsOutputs,
                                                      BasicAnalysisSchedulingOutputs halfStepOutputs, ProgressArrows arrows,
                                                      ArrowId arrowId, HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows) {
        // Each call uses a fresh stack and side dictionary, so no traversal state leaks between
        // calls.
        findConnectedProgressArrowsInternal(periodStartInputsOutputs, halfStepInputsOutputs, halfStepOutputs.actualStarts,
                                            new Stack<int>(), new Dictionary<int, ActivitySide>(), connectedActArrows,
                                            connectedRelArrows, arrows, arrowId);
      }

      void IBasicAnalyzer.Schedule(Engine.BackwardPassTarget backwardPassTarget, VirtualScheduleInputsOutputs beforeInputsOutputs,
                                   VirtualScheduleInputsOutputs afterInputsOutputs, ProgressArrows arrows,
                                   HashSet<ArrowId> excludedArrows, Da.Arrows.Core.BasicAnalysis analysis,
                                   BasicAnalysisSchedulingOutputs outputs) {
        schedule(backwardPassTarget, beforeInputsOutputs, afterInputsOutputs, arrows, excludedArrows, analysis, outputs);
      }

      Da.Arrows.Core.BasicAnalysis IBasicAnalyzer.Analyze(IBasicAnalysisPool pool, int periodIdx,
                                                          Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule,
                                                          Engine.BackwardPassTarget backwardPassTarget,
                                                          VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                                          VirtualScheduleInputsOutputs halfStepInputsOutputs,
                                                          ProgressArrows arrows, HashSet<ArrowId> excludedArrows) {
        return analyzeProgress(pool, periodIdx, unifiedSchedule, backwardPassTarget, periodStartInputsOutputs,
                               halfStepInputsOutputs, arrows, excludedArrows);
      }
    }

    #endregion
  }
}
