/*
 * Computes an activity's logical early start and finish during a forward pass by walking its
 * packed list of predecessor relationships and keeping the latest driving date for each end.
 * computeLogicalDatesP6RetainedLogic also works out each relationship's remaining lag and whether
 * its driving date still binds after progress, and stores a retained flag for the activity that
 * its successors later read. computeLogicalDatesSDAProgressOverride counts lags in full, lets the
 * impulse pick the lag routine, and clears that flag instead. Both read predecessors' remaining
 * early dates and flags from ForwardPassOutput, so predecessors must be computed before their
 * successors. Both write per-relationship results and the activity's logical dates back into
 * output.
 */
using System;
using Drarotro;
using UtilFs.Collections;
using static Drarotro.Scheduling.Calendars;
namespace Drarotro.Scheduling {
public static partial class Engine {
[global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1 })]
internal static (int, int) computeLogicalDatesP6RetainedLogic<TActivityId>(ScheduleInputs<TActivityId> schedule, ActivityInputs activity, ForwardPassOutput output)
{
  // int.MinValue means no bound: every update is a Math.Max, so with no live predecessor, external
  // start or resume date it survives into the result.
  int logicalStart = int.MinValue;
  int logicalFinish = int.MinValue;
  // Each flag is set when any input on that side still binds after the data date; only their OR is
  // stored at the end.
  bool startRetained = false;
  bool finishRetained = false;
  int inputDataDate = output.inputDataDate;
  TypedIndexArray<int> remLags = schedule.remLags;
  TypedIndexArray<int> relDrivingDates = output.relDrivingDates;
  TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags = output.actRetainedAncestorFlags;
  TypedIndexArray<bool> relDrivingDateIsActive = output.relDrivingDateIsActive;
  // The bits above the low three hold the activity's first predecessor slot; a negative value
  // means there are no predecessors and the loop is skipped.
  bool hasMore = (activity.predsOffset_activityType >> 3) >= 0;
  int relOffset = activity.predsOffset_activityType >> 3;

  // Chooses the calendar that lag minutes are counted on, following lagCalendarMode; the
  // ProjectDefault case relies on projectDefaultCalId having a value.
  ProcessedCalendar lagCalendarFor(ActivityInputs predecessor)
  {
    switch (schedule.lagCalendarMode)
    {
      case LagCalendarMode.Predecessor:
        return schedule.calendars.rawArrayUnsafe[predecessor.calendarId];
      case LagCalendarMode.Successor:
        return schedule.calendars.rawArrayUnsafe[activity.calendarId];
      case LagCalendarMode.TwentyFourHour:
        return schedule.calendar24hr;
      case LagCalendarMode.ProjectDefault:
        return schedule.calendars.rawArrayUnsafe[schedule.projectDefaultCalId.Value];
      default:
        throw new Exception("impossible");
    }
  }

  while (hasMore)
  {
    RelationshipInputs rel = schedule.predecessorRelationships.rawArrayUnsafe[relOffset];
    // The low 25 bits index the per-relationship arrays (lags, remLags, driving dates).
    int relIndex = rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x1FFFFFF;
    // The top two bits must be exactly 10 (bit 31 set, bit 30 clear) for the relationship to
    // count; otherwise its outputs get neutral values and it does not move the logical dates.
    if ((rel.exists_ignored_hasLag_unused_isFinal_relType_id & unchecked((int)0xC0000000)) != int.MinValue)
    {
      relDrivingDates.rawArrayUnsafe[relIndex] = int.MinValue;
      relDrivingDateIsActive.rawArrayUnsafe[relIndex] = false;
      remLags.rawArrayUnsafe[relIndex] = 0;
    }
    else
    {
      int predId = rel.relatedId;
      ActivityInputs pred = schedule.activities.rawArrayUnsafe[predId];
      // A milestone has a single date, so a link from its missing end moves to the other end: a
      // start milestone's finish becomes its start (FS to SS, FF to SF), and a finish milestone's
      // start becomes its finish.
      ActivityType predType = (ActivityType)(pred.predsOffset_activityType & 7);
      RelationshipType declaredType = (RelationshipType)((rel.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
      RelationshipType relType = declaredType;
      if (predType == ActivityType.StartMilestone)
      {
        if (declaredType == RelationshipType.FinishToStart)
          relType = RelationshipType.StartToStart;
        else if (declaredType == RelationshipType.FinishToFinish)
          relType = RelationshipType.StartToFinish;
      }
      else if (predType == ActivityType.FinishMilestone)
      {
        if (declaredType == RelationshipType.StartToStart)
          relType = RelationshipType.FinishToStart;
        else if (declaredType == RelationshipType.StartToFinish)
          relType = RelationshipType.FinishToFinish;
      }
      // Bit 29 says a lag is stored for this relationship.
      bool hasLag = (rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x20000000) != 0;
      int drivingDate;
      bool isActive;
      int remLag;
      if (relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish)
      {
        int predFinish = output.actRemEarlyFinishes.rawArrayUnsafe[predId];
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          ProcessedCalendar lagCalendar = lagCalendarFor(pred);
          // Remaining lag is zero once both ends have actual finishes. If the predecessor finished
          // by the data date, the working minutes already elapsed are subtracted and clamped at 0,
          // e.g. lag 480 with 300 elapsed leaves 180. Otherwise the full lag remains.
          if (pred.actualFinishR < int.MaxValue && activity.actualFinishR < int.MaxValue)
            remLag = 0;
          else if (pred.actualFinishR <= inputDataDate)
            remLag = Math.Max(0, lag - lagCalendar.GetWorkingMinutesBetween(pred.actualFinishR, inputDataDate));
          else
            remLag = lag;
          // Elapsed lag was subtracted up to the data date, so the remainder is counted from the
          // later of the remaining early finish and the data date.
          drivingDate = remLag == 0 ? predFinish : applyLag(Math.Max(predFinish, inputDataDate), remLag, lagCalendar);
          // A finished predecessor whose driving date is not after the data date binds only
          // through its HasRetainedFinishPred flag; in every other case the link is active.
          isActive = pred.actualFinishR < int.MaxValue && drivingDate <= inputDataDate
            ? actRetainedAncestorFlags.rawArrayUnsafe[predId].HasRetainedFinishPred
            : true;
        }
        else
        {
          remLag = 0;
          drivingDate = predFinish;
          // Without lag, a finished predecessor passes on its HasRetainedFinishPred flag
          // regardless of the date.
          isActive = pred.actualFinishR < int.MaxValue
            ? actRetainedAncestorFlags.rawArrayUnsafe[predId].HasRetainedFinishPred
            : true;
        }
      }
      else if (relType == RelationshipType.StartToStart && schedule.ignoreRetainedLogicForStartToStart && pred.actualStartR < int.MaxValue)
      {
        // For a started predecessor under ignoreRetainedLogicForStartToStart, the full lag runs
        // from its actual start capped at the data date, and the link binds only if that lands
        // after the data date.
        int start = Math.Min(inputDataDate, pred.actualStartR);
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          ProcessedCalendar lagCalendar = lagCalendarFor(pred);
          drivingDate = applyLag(start, lag, lagCalendar);
          isActive = drivingDate > inputDataDate;
          // This remaining lag is only recorded; the driving date above used the full lag.
          if (activity.actualFinishR < int.MaxValue && pred.actualStartR < int.MaxValue)
            remLag = 0;
          else if (pred.actualStartR <= inputDataDate)
            remLag = Math.Max(0, lag - lagCalendar.GetWorkingMinutesBetween(pred.actualStartR, inputDataDate));
          else
            remLag = lag;
        }
        else
        {
          // Without lag, the start is at or before the data date, so the link never binds.
          drivingDate = start;
          isActive = false;
          remLag = 0;
        }
      }
      else
      {
        // SS and SF links follow the finish branch's pattern but use the remaining early start and
        // the predecessor's actual start; whether a flag is consulted still depends on the
        // predecessor having finished.
        int predStart = output.actRemEarlyStarts.rawArrayUnsafe[predId];
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          ProcessedCalendar lagCalendar = lagCalendarFor(pred);
          if (activity.actualFinishR < int.MaxValue && pred.actualStartR < int.MaxValue)
            remLag = 0;
          else if (pred.actualStartR <= inputDataDate)
            remLag = Math.Max(0, lag - lagCalendar.GetWorkingMinutesBetween(pred.actualStartR, inputDataDate));
          else
            remLag = lag;
          drivingDate = remLag == 0 ? predStart : applyLag(Math.Max(predStart, inputDataDate), remLag, lagCalendar);
          isActive = pred.actualFinishR < int.MaxValue && drivingDate <= inputDataDate
            ? actRetainedAncestorFlags.rawArrayUnsafe[predId].HasRetainedStartPred
            : true;
        }
        else
        {
          remLag = 0;
          drivingDate = predStart;
          isActive = pred.actualFinishR < int.MaxValue
            ? actRetainedAncestorFlags.rawArrayUnsafe[predId].HasRetainedStartPred
            : true;
        }
      }
      relDrivingDates.rawArrayUnsafe[relIndex] = drivingDate;
      relDrivingDateIsActive.rawArrayUnsafe[relIndex] = isActive;
      remLags.rawArrayUnsafe[relIndex] = remLag;
      // FS and SS bound the start, FF and SF bound the finish; each side keeps the latest driving
      // date and ORs its active flags.
      if (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)
      {
        logicalStart = Math.Max(logicalStart, drivingDate);
        startRetained = startRetained || isActive;
      }
      else
      {
        logicalFinish = Math.Max(logicalFinish, drivingDate);
        finishRetained = finishRetained || isActive;
      }
    }
    // Bit 27 marks the activity's last relationship; it is read for skipped relationships too, so
    // the walk stops in the right place.
    relOffset++;
    hasMore = (rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x8000000) == 0;
  }
  // Bit 2 means an external early start exists; it bounds the start and is retained when it falls
  // after the data date.
  if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 2) != 0)
  {
    int externalStart = schedule.activityExternalEarlyStarts[activity.id].Date;
    logicalStart = Math.Max(logicalStart, externalStart);
    startRetained = startRetained || externalStart > inputDataDate;
  }
  // Bit 1 means a suspension; the resume date bounds the start the same way.
  if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 1) != 0)
  {
    int resumeDate = schedule.activitySuspendResumeDates[activity.id].Item2;
    logicalStart = Math.Max(logicalStart, resumeDate);
    startRetained = startRetained || resumeDate > inputDataDate;
  }
  bool retained = startRetained || finishRetained;
  // Both low flag bits get the same value, so a retained activity shows as retained through either
  // flag its successors read.
  actRetainedAncestorFlags.rawArrayUnsafe[activity.id] = new ActivityRetainedAncestorFlags((byte)((retained ? 2 : 0) | (retained ? 1 : 0)));
  (int, int) result;
  // A milestone folds both bounds into its one date and leaves the other end at int.MinValue, e.g.
  // a finish milestone with bounds 100 and 120 gets (MinValue, 120).
  switch ((ActivityType)(activity.predsOffset_activityType & 7))
  {
    case ActivityType.StartMilestone:
      result = (Math.Max(logicalStart, logicalFinish), int.MinValue);
      break;
    case ActivityType.FinishMilestone:
      result = (int.MinValue, Math.Max(logicalStart, logicalFinish));
      break;
    default:
      result = (logicalStart, logicalFinish);
      break;
  }
  output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = result.Item1;
  output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id] = result.Item2;
  return result;
}

/// <summary>
/// Same relationship walk as above, but lags are counted on the predecessor's calendar, remLags is
/// not written, and no retention is propagated.
/// </summary>
[global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1, 1 })]
internal static (int, int) computeLogicalDatesSDAProgressOverride<TActivityId>(Impulse impulse, TypedIndexArray<ActShiftingStatus> actImpulse, ScheduleInputs<TActivityId> schedule, ActivityInputs activity, ForwardPassOutput output)
{
  int logicalStart = int.MinValue;
  int logicalFinish = int.MinValue;
  int inputDataDate = output.inputDataDate;
  TypedIndexArray<int> relDrivingDates = output.relDrivingDates;
  TypedIndexArray<ActivityRetainedAncestorFlags> actRetainedAncestorFlags = output.actRetainedAncestorFlags;
  TypedIndexArray<bool> relDrivingDateIsActive = output.relDrivingDateIsActive;
  bool hasMore = (activity.predsOffset_activityType >> 3) >= 0;
  int relOffset = activity.predsOffset_activityType >> 3;

  // When the predecessor's ShiftingFlags has bit 2 or 4 set, Backward uses the finish-endpoint lag
  // routine and Forward the start-endpoint one; otherwise the ordinary applyLag is used.
  int applyImpulseLag(int predId, int date, int lag, ProcessedCalendar calendar)
  {
    if (impulse == Impulse.Backward && (actImpulse.rawArrayUnsafe[predId].ShiftingFlags & 6) != 0)
      return applyLagWithFinishEndpoint(date, lag, calendar);
    if (impulse == Impulse.Forward && (actImpulse.rawArrayUnsafe[predId].ShiftingFlags & 6) != 0)
      return applyLagWithStartEndpoint(date, lag, calendar);
    return applyLag(date, lag, calendar);
  }

  while (hasMore)
  {
    RelationshipInputs rel = schedule.predecessorRelationships.rawArrayUnsafe[relOffset];
    int relIndex = rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x1FFFFFF;
    // Same top-bit test as above; remLags is left untouched here.
    if ((rel.exists_ignored_hasLag_unused_isFinal_relType_id & unchecked((int)0xC0000000)) != int.MinValue)
    {
      relDrivingDates.rawArrayUnsafe[relIndex] = int.MinValue;
      relDrivingDateIsActive.rawArrayUnsafe[relIndex] = false;
    }
    else
    {
      int predId = rel.relatedId;
      ActivityInputs pred = schedule.activities.rawArrayUnsafe[predId];
      ActivityType predType = (ActivityType)(pred.predsOffset_activityType & 7);
      RelationshipType declaredType = (RelationshipType)((rel.exists_ignored_hasLag_unused_isFinal_relType_id >> 25) & 3);
      RelationshipType relType = declaredType;
      if (predType == ActivityType.StartMilestone)
      {
        if (declaredType == RelationshipType.FinishToStart)
          relType = RelationshipType.StartToStart;
        else if (declaredType == RelationshipType.FinishToFinish)
          relType = RelationshipType.StartToFinish;
      }
      else if (predType == ActivityType.FinishMilestone)
      {
        if (declaredType == RelationshipType.StartToStart)
          relType = RelationshipType.FinishToStart;
        else if (declaredType == RelationshipType.StartToFinish)
          relType = RelationshipType.FinishToFinish;
      }
      bool hasLag = (rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x20000000) != 0;
      int drivingDate;
      bool isActive;
      if (relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish)
      {
        int predFinish = output.actRemEarlyFinishes.rawArrayUnsafe[predId];
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          ProcessedCalendar calendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
          drivingDate = applyImpulseLag(predId, predFinish, lag, calendar);
          // A finished predecessor binds only if its lagged finish lands after the data date; an
          // unfinished one always binds.
          isActive = pred.actualFinishR < int.MaxValue ? drivingDate > inputDataDate : true;
        }
        else
        {
          drivingDate = predFinish;
          // Without lag, only an unfinished predecessor binds.
          isActive = pred.actualFinishR >= int.MaxValue;
        }
      }
      else if (pred.actualStartR < int.MaxValue)
      {
        // Any start-based link from a started predecessor runs from its start rather than its
        // remaining early start; when the predecessor's bit 8 is set, periodStartDataDate replaces
        // its actual start.
        int start = (pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 8) != 0
          ? schedule.periodStartDataDate
          : pred.actualStartR;
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          drivingDate = applyLag(start, lag, schedule.calendars.rawArrayUnsafe[pred.calendarId]);
          isActive = drivingDate > inputDataDate;
        }
        else
        {
          drivingDate = start;
          isActive = false;
        }
      }
      else
      {
        int predStart = output.actRemEarlyStarts.rawArrayUnsafe[predId];
        if (hasLag)
        {
          int lag = schedule.lags.rawArrayUnsafe[relIndex];
          ProcessedCalendar calendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
          drivingDate = applyImpulseLag(predId, predStart, lag, calendar);
        }
        else
        {
          drivingDate = predStart;
        }
        // An unstarted predecessor always binds, lag or not.
        isActive = true;
      }
      relDrivingDates.rawArrayUnsafe[relIndex] = drivingDate;
      relDrivingDateIsActive.rawArrayUnsafe[relIndex] = isActive;
      if (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)
      {
        logicalStart = Math.Max(logicalStart, drivingDate);
      }
      else
      {
        logicalFinish = Math.Max(logicalFinish, drivingDate);
      }
    }
    relOffset++;
    hasMore = (rel.exists_ignored_hasLag_unused_isFinal_relType_id & 0x8000000) == 0;
  }
  // External early start and resume dates still bound the start but set no retained flag here.
  if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 2) != 0)
  {
    logicalStart = Math.Max(logicalStart, schedule.activityExternalEarlyStarts[activity.id].Date);
  }
  if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 1) != 0)
  {
    logicalStart = Math.Max(logicalStart, schedule.activitySuspendResumeDates[activity.id].Item2);
  }
  // The flags are cleared to their default value rather than computed from the predecessors.
  actRetainedAncestorFlags.rawArrayUnsafe[activity.id] = default;
  (int, int) result;
  switch ((ActivityType)(activity.predsOffset_activityType & 7))
  {
    case ActivityType.StartMilestone:
      result = (Math.Max(logicalStart, logicalFinish), int.MinValue);
      break;
    case ActivityType.FinishMilestone:
      result = (int.MinValue, Math.Max(logicalStart, logicalFinish));
      break;
    default:
      result = (logicalStart, logicalFinish);
      break;
  }
  output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = result.Item1;
  output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id] = result.Item2;
  return result;
}
}
}
