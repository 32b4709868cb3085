/*
 * Runs the backward pass of a schedule calculation, resets the forward-pass, backward-pass and
 * scratch buffers so they can be reused, and supplies helpers that align, shift or pin an
 * activity's dates against a processed calendar. Activity data lives in arrays indexed by activity
 * id through rawArrayUnsafe. Several helpers branch on the low three bits of
 * predsOffset_activityType, and they treat type codes 1 and 2 and a zero remaining duration rd as
 * single-instant cases. backwardPass reads a ForwardPassOutput and fills a BackwardPassOutput. The
 * shift helpers rewrite the remaining start and finish arrays in place and raise
 * postALAPProjectFinish as a running maximum.
 */
namespace Drarotro.Scheduling;

using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

public static partial class Engine
{
  /// <summary>
  /// Fills output over the active range. When useProgressOverride is set it works activity by
  /// activity; otherwise it hands the work to RunBackwardPassOverActivities. The generic parameter
  /// only travels with ScheduleInputs. When target names a single activity, the project-finish
  /// flags are reset afterwards for every active activity.
  /// </summary>
  public static void backwardPass<a>(
      Engine.BackwardPassTarget target,
      ScheduleInputs<a> schedule,
      ScheduleCalculationBuffers buffers,
      Engine.Impulse impulse,
      Engine.ImpulseData impulseData,
      ForwardPassOutput forwardOutput,
      BackwardPassOutput output)
  {
    // Records the data date these results were computed against; clearBackwardPassOutput sets it
    // back to 0.
    output.inputDataDate = schedule.dataDate;
    // flag is true only for a forward impulse, and it is passed down unchanged on either path.
    var flag = impulse == Engine.Impulse.Forward;
    // A targeted run carries the activity id as ValueSome; any other target becomes ValueNone.
    var fOption = (target is Engine.BackwardPassTarget.Activity i)
      ? FSharpValueOption<int>.NewValueSome(i.item)
      : FSharpValueOption<int>.ValueNone;
    if (schedule.useProgressOverride)
    {
      // Walks the topological order from its end down to activeActivityOffset, so entries below
      // the offset are never visited. With 10 ids and an offset of 3, indices 9 down to 3 are
      // processed.
      for (var index5 = schedule.topoSortedActivityIds.Length - 1; index5 >= schedule.activeActivityOffset; index5 += -1)
      {
        // topoSortedActivityIds holds activity ids, and those ids index the activity array
        // directly.
        var activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index5]];
        // Masking with int.MinValue keeps only the sign bit, so the test is true exactly when the
        // top bit of exists_activityConstraint is set. Those activities get the progress-override
        // treatment, and every other activity has its output cleared.
        if ((uint)(activity.exists_activityConstraint & int.MinValue) > 0)
          Engine.backwardPassProcessActivityProgressOverride(fOption, schedule, flag, impulseData.PseudoShiftingAlapActs, forwardOutput, output, activity);
        else
          Engine.backwardPassClearActivityOutput(schedule, activity, output);
      }
    }
    else
      Engine.RunBackwardPassOverActivities(schedule, buffers, impulseData, forwardOutput, output, flag, fOption, null);
    // Only a targeted run goes on to reset the project-finish flags.
    if (!(target is Engine.BackwardPassTarget.Activity))
      return;
    var rawArrayUnsafe = output.actTotalFloatDrivenByProjectFinish.rawArrayUnsafe;
    var num = schedule.activeActivityOffset;
    // The fill runs from activeActivityOffset to the end of the array. With a length of 10 and an
    // offset of 3, that is 7 entries, indices 3 to 9. Entries below the offset keep what the pass
    // wrote.
    var length2 = output.actTotalFloatDrivenByProjectFinish.rawArrayUnsafe.Length - schedule.activeActivityOffset;
    ArrayModule.Fill<bool>(rawArrayUnsafe, num, length2, false);
  }

  /// <summary>
  /// Empties the scratch buffers so a new calculation starts without the previous run's contents.
  /// Arrays keep their length; only their values are zeroed.
  /// </summary>
  public static void clearBuffers(ScheduleCalculationBuffers buffers)
  {
    // AsSpan gives a view over the backing array, so Fill writes in place without allocating.
    var span3 = buffers.actBackwardRemStarts.rawArrayUnsafe.AsSpan<int>();
    span3.Fill(0);
    buffers.logicSourceIds.Clear();
    buffers.criticalSetVisitationStack.Clear();
  }

  /// <summary>
  /// Returns every forward-pass result to zero or its default value, so the next run starts from a
  /// blank state. This includes projectFinish and postALAPProjectFinish, and the latter is raised
  /// as a running maximum by the shift helpers.
  /// </summary>
  public static void clearForwardPassOutput(ForwardPassOutput output)
  {
    output.inputDataDate = 0;
    output.actStatuses.rawArrayUnsafe.AsSpan<ActivityStatus>().Fill(new ActivityStatus());
    output.actRetainedAncestorFlags.rawArrayUnsafe.AsSpan<ActivityRetainedAncestorFlags>().Fill(new ActivityRetainedAncestorFlags());
    output.relDrivingDates.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.relDrivingDateIsActive.rawArrayUnsafe.AsSpan<bool>().Fill(false);
    output.actRemEarlyStarts.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.actRemEarlyFinishes.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.actLogicalEarlyStarts.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.actLogicalEarlyFinishes.rawArrayUnsafe.AsSpan<int>().Fill(0);
    // This collection is emptied rather than filled, so its count drops to zero.
    output.trueRemFinishesForActivitiesAffectedByP6Bug.Clear();
    output.projectFinish = 0;
    output.postALAPProjectFinish = 0;
  }

  /// <summary>
  /// Does for the backward results what clearForwardPassOutput does for the forward ones: arrays
  /// keep their size and only their contents are reset.
  /// </summary>
  public static void clearBackwardPassOutput(BackwardPassOutput output)
  {
    output.inputDataDate = 0;
    output.actStartTotalFloats.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.actFinishTotalFloats.rawArrayUnsafe.AsSpan<int>().Fill(0);
    output.actRemLateStarts.rawArrayUnsafe.AsSpan<InstantWithStability>().Fill(new InstantWithStability());
    output.actRemLateFinishes.rawArrayUnsafe.AsSpan<InstantWithStability>().Fill(new InstantWithStability());
    output.actLogicalLateStarts.rawArrayUnsafe.AsSpan<InstantWithStability>().Fill(new InstantWithStability());
    output.actTotalFloatDrivenByProjectFinish.rawArrayUnsafe.AsSpan<bool>().Fill(false);
    output.actStartWeakCriticalityCutoff.rawArrayUnsafe.AsSpan<int>().Fill(0);
    // Span.Clear writes the default WeakCriticality into every element, which has the same effect
    // as filling with a default value.
    output.actWeakCriticality.rawArrayUnsafe.AsSpan<WeakCriticality>().Clear();
    output.relIsDriving.rawArrayUnsafe.AsSpan<bool>().Fill(false);
    output.relTotalFloat.rawArrayUnsafe.AsSpan<int>().Fill(0);
  }

  /// <summary>
  /// Hashes all nine impulse fields in a fixed order. The first six go through F#'s generic hashing
  /// with comp, and the last three ints are mixed in as their own hash values. unitVar is not read.
  /// </summary>
  internal static int hashImpulseData(
    System.Collections.IEqualityComparer comp,
    Engine.ImpulseData impulseData,
    Unit unitVar)
  {
    // Mixes value into the running hash by adding the value, the constant, current shifted left by
    // 6 and current shifted right by 2. In C#'s default unchecked context the sum wraps on
    // overflow. Starting from 0, combining 5 gives -1640531527 + 5 = -1640531522.
    static int combine(int current, int value) => -1640531527 + (value + ((current << 6) + (current >> 2)));

    // The seed is 0. Each step feeds the previous hash back in, so changing the order of the
    // combine calls would change the result.
    var hash = 0;
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.StableOnFinishSwitchbacks));
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.PseudoShiftingAlapActs));
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.ShiftingStatuses));
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.IsBeingPushed));
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.EligibleForFinishImpulse));
    hash = combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, impulseData.MinRemainingBeforeStall));
    hash = combine(hash, impulseData.NextFinishJumpMinutes);
    hash = combine(hash, impulseData.NextStartJumpMinutes);
    hash = combine(hash, impulseData.NextShiftingChangeMinutes);
    return hash;
  }

  /// <summary>
  /// Snaps a real start and a real finish onto the calendar, then makes them consistent through the
  /// remaining duration rd. Each end derives the other end by adding or subtracting rd in working
  /// time, and each end keeps the earlier of its two candidates. unitVar is unused.
  /// </summary>
  internal static (InstantWithStability, InstantWithStability) alignBothLogicalDates(
    ActivityInputs activity,
    Calendars.ProcessedCalendar calendar,
    InstantWithStability logicalStart,
    InstantWithStability logicalFinish,
    Unit unitVar)
  {
    var instant1 = logicalStart.Instant;
    // Both instants are mapped into working time once, and those values drive both the snapping
    // and the rd arithmetic below.
    var workingTime1 = calendar.ToWorkingTime (instant1);
    var instant2 = logicalFinish.Instant;
    var workingTime2 = calendar.ToWorkingTime (instant2);
    InstantWithStability instantWithStability1;
    // A stable start is kept when mapping it to working time and back with ToRealTimeStartUnsafe
    // returns the same instant. Otherwise it moves to ToRealTimeFinishUnsafe of that working time,
    // and bit 32 of the packed activity flags decides whether the moved value is stable.
    if (logicalStart.IsStable)
    {
      instantWithStability1 =
        calendar.ToRealTimeStartUnsafe (workingTime1) != instant1
          ? InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (workingTime1), (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U)
          : InstantWithStability.CreateNoMaxValue (instant1, true);
    }
    else
    {
      // An unstable start is compared with the snapped candidate, and the smaller one under
      // InstantWithStability's generic ordering is kept. Because the test is strict, a tie goes to
      // the candidate.
      var withStability = InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (workingTime1), (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U);
      instantWithStability1 = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (logicalStart, withStability) ? logicalStart : withStability;
    }
    // The finish implied by the start is working start plus rd. It is converted with
    // ToRealTimeStart and marked stable when the aligned start is stable; otherwise it uses
    // ToRealTimeFinish and is marked unstable.
    var valueTuple1 = instantWithStability1.IsStable
      ? (instantWithStability1, InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeStart (workingTime1 + activity.rd), true))
      : (instantWithStability1, InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinish (workingTime1 + activity.rd), false));
    var instantWithStability2 = valueTuple1.Item1;
    var instantWithStability3 = valueTuple1.Item2;
    InstantWithStability instantWithStability4;
    // The finish is snapped the same way as the start, except that a moved value is always stable
    // instead of taking bit 32.
    if (logicalFinish.IsStable)
    {
      instantWithStability4 = calendar.ToRealTimeStartUnsafe (workingTime2) != instant2 ? InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (workingTime2), true) : InstantWithStability.CreateNoMaxValue (instant2, true);
    }
    else
    {
      var withStability = InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (workingTime2), true);
      instantWithStability4 = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (logicalFinish, withStability) ? logicalFinish : withStability;
    }
    var instantWithStability5 = instantWithStability4;
    // The start implied by the finish is working finish minus rd, using the same stable or
    // unstable conversion choice.
    var valueTuple2 = instantWithStability5.IsStable
      ? (InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeStart (workingTime2 - activity.rd), true), instantWithStability5)
      : (InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinish (workingTime2 - activity.rd), false), instantWithStability5);
    var instantWithStability6 = valueTuple2.Item1;
    var instantWithStability7 = valueTuple2.Item2;
    InstantWithStability instantWithStability8;
    // Each end keeps the minimum of its two candidates. A tie resolves to the finish-derived start
    // here, and to the aligned finish on the next step. So if adding rd to the start lands before
    // the aligned finish, that derived finish is returned.
    instantWithStability8 = !LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (instantWithStability2, instantWithStability6) ? instantWithStability6 : instantWithStability2;
    InstantWithStability instantWithStability9;
    instantWithStability9 = !LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (instantWithStability3, instantWithStability7) ? instantWithStability7 : instantWithStability3;
    return (instantWithStability8, instantWithStability9);
  }

  /// <summary>
  /// Handles a pair where one end is InstantWithStability.MaxValue. The real end is snapped as in
  /// alignBothLogicalDates, and the other end is rebuilt from it through rd. If neither end is
  /// MaxValue, the call is forwarded to alignBothLogicalDates. If both are, the first branch runs
  /// and works from the finish.
  /// </summary>
  internal static (InstantWithStability, InstantWithStability) alignLogicalDatesWithMaxValues(
      ActivityInputs activity,
      Calendars.ProcessedCalendar calendar,
      InstantWithStability logicalStart,
      InstantWithStability logicalFinish,
      Unit unitVar)
  {
    InstantWithStability instantWithStability1;
    // A missing start is rebuilt from the finish as finish working time minus rd.
    if (logicalStart.IsMaxValue)
    {
      var instant = logicalFinish.Instant;
      var time = calendar.ToWorkingTime (instant);
      InstantWithStability instantWithStability4;
      if (logicalFinish.IsStable)
      {
        instantWithStability4 = calendar.ToRealTimeStartUnsafe (time) != instant ? InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (time), true) : InstantWithStability.CreateNoMaxValue (instant, true);
      }
      else
      {
        var withStability = InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinishUnsafe (time), true);
        instantWithStability4 = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (logicalFinish, withStability) ? logicalFinish : withStability;
      }
      InstantWithStability instantWithStability5 = instantWithStability4;
      InstantWithStability instantWithStability6;
      // A stable finish yields a stable start through ToRealTimeStart; an unstable one yields an
      // unstable start through ToRealTimeFinish.
      instantWithStability6 = !instantWithStability5.IsStable ? InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinish (time - activity.rd), false) : InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeStart (time - activity.rd), true);
      return (instantWithStability6, instantWithStability5);
    }
    // A missing finish is rebuilt as start working time plus rd. The start is snapped with bit 32
    // deciding stability, as on the start path of alignBothLogicalDates.
    if (logicalFinish.IsMaxValue)
    {
      var instant = logicalStart.Instant;
      var time = calendar.ToWorkingTime (instant);
      InstantWithStability instantWithStability7;
      if (logicalStart.IsStable)
             instantWithStability7 =
                          calendar.ToRealTimeStartUnsafe (time) !=
                          instant
                            ? InstantWithStability.CreateNoMaxValue (
                                calendar.ToRealTimeFinishUnsafe (time), (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U)
                            : InstantWithStability.CreateNoMaxValue (instant,
                                true);
      else
      {
        var withStability =
                      InstantWithStability.CreateNoMaxValue (
                        calendar.ToRealTimeFinishUnsafe (time), (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U);
        instantWithStability7 =
                        LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (
                          logicalStart, withStability)
                          ? logicalStart
                          : withStability;
      }
      instantWithStability1 = instantWithStability7;
      InstantWithStability instantWithStability10;
      instantWithStability10 = !instantWithStability1.IsStable ? InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeFinish (time + activity.rd), false) : InstantWithStability.CreateNoMaxValue (calendar.ToRealTimeStart (time + activity.rd), true);
      return (instantWithStability1, instantWithStability10);
    }
    return Engine.alignBothLogicalDates (activity, calendar, logicalStart, logicalFinish, null);
  }

  /// <summary>
  /// Picks the alignment from the activity's type code in the low three bits of
  /// predsOffset_activityType. Code 2 collapses both dates to one instant first. Code 1 or a zero
  /// rd collapses them next. Any other activity goes through alignLogicalDatesWithMaxValues.
  /// </summary>
  internal static (InstantWithStability, InstantWithStability) alignLogicalDates(
      ActivityInputs activity,
      Calendars.ProcessedCalendar calendar,
      InstantWithStability logicalStart,
      InstantWithStability logicalFinish,
      Unit unitVar)
  {
    InstantWithStability instantWithStability1;
    InstantWithStability instantWithStability2;
    if ((activity.predsOffset_activityType & 7) == 2)
    {
      // For type code 2, the earlier of the two dates becomes the single instant, with a tie
      // giving the finish. It is snapped with stability forced to true and returned as both start
      // and finish.
      instantWithStability1 = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (logicalStart, logicalFinish) ? logicalStart : logicalFinish;
      var instant = instantWithStability1.Instant;
      var time = calendar.ToWorkingTime (instant);
      InstantWithStability withStability;
      if (instantWithStability1.IsStable)
                withStability =
                              calendar.ToRealTimeStartUnsafe (time) ==
                              instant
                                ? InstantWithStability.CreateNoMaxValue (
                                    instant, true)
                                : InstantWithStability.CreateNoMaxValue (
                                    calendar.ToRealTimeFinishUnsafe (time),
                                    true);
             else
             {
                          var withStability1 =
                            InstantWithStability.CreateNoMaxValue (
                              calendar.ToRealTimeFinishUnsafe (time), true);
                          withStability =
                            LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (
                              instantWithStability1, withStability1)
                              ? instantWithStability1
                              : withStability1;
             }
             var instantWithStability3 = withStability;
             return (instantWithStability3, instantWithStability3);
    }
    // Code 1 or an activity with no remaining duration also collapses to the earlier date, but a
    // snapped instant takes its stability from bit 32 instead of true. Code 2 never reaches this
    // point because it returned above.
    if (activity.rd == 0 || (activity.predsOffset_activityType & 7) == 1)
    {
      instantWithStability2 = LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (logicalStart, logicalFinish) ? logicalStart : logicalFinish;
      var instant = instantWithStability2.Instant;
      var time = calendar.ToWorkingTime (instant);
      InstantWithStability withStability;
      if (instantWithStability2.IsStable)
                withStability =
                              calendar.ToRealTimeStartUnsafe (time) ==
                              instant
                                ? InstantWithStability.CreateNoMaxValue (
                                    instant,
                                    true)
                                : InstantWithStability.CreateNoMaxValue (
                                    calendar.ToRealTimeFinishUnsafe (time),
                                    (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) >
                                    0U);
             else
             {
                          var withStability1 =
                            InstantWithStability.CreateNoMaxValue (
                              calendar.ToRealTimeFinishUnsafe (time),
                              (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) >
                              0U);
                          withStability =
                            LanguagePrimitives.HashCompare.GenericLessThanIntrinsic (
                              instantWithStability2, withStability1)
                              ? instantWithStability2
                              : withStability1;
             }
             var instantWithStability4 = withStability;
             return (instantWithStability4, instantWithStability4);
    }
    return Engine.alignLogicalDatesWithMaxValues (activity, calendar, logicalStart, logicalFinish, null);
  }

  /// <summary>
  /// Moves an activity's remaining dates by minToShift units of working time, exactly as
  /// shiftActivity does. On a forward impulse it also records the activity id in
  /// pseudoShiftingActsOutput, where a HashSet ignores an id that is already present.
  /// </summary>
  internal static void shiftActivityAndTrackPseudoShifting(
    bool isForwardImpulse,
    HashSet<int> pseudoShiftingActsOutput,
    ForwardPassOutput forwardOutput,
    ActivityInputs activity,
    UtilFs.Collections.TypedIndexArray<int> actRemStarts,
    UtilFs.Collections.TypedIndexArray<int> actRemFinishes,
    Calendars.ProcessedCalendar calendar,
    int minToShift,
    Unit unitVar)
  {
    int shiftedStart;
    int shiftedFinish;
    // Type code 1 shifts the start and copies it to the finish. Code 2 shifts the finish and
    // copies it to the start. Other codes shift each end separately.
    switch (activity.predsOffset_activityType & 7)
    {
      case 1:
        shiftedStart = calendar.ToRealTimeStart (calendar.ToWorkingTime (actRemStarts.rawArrayUnsafe[activity.id]) + minToShift);
        shiftedFinish = shiftedStart;
        break;
      case 2:
        shiftedStart = calendar.ToRealTimeFinish (calendar.ToWorkingTime (actRemFinishes.rawArrayUnsafe[activity.id]) + minToShift);
        shiftedFinish = shiftedStart;
        break;
      default:
        shiftedStart = calendar.ToRealTimeStart (calendar.ToWorkingTime (actRemStarts.rawArrayUnsafe[activity.id]) + minToShift);
        var finish = calendar.ToRealTimeFinish (calendar.ToWorkingTime (actRemFinishes.rawArrayUnsafe[activity.id]) + minToShift);
        // If the shifted finish would fall before the shifted start, it is raised to the start, so
        // the pair is never inverted.
        shiftedFinish = shiftedStart < finish ? finish : shiftedStart;
        break;
    }
    // postALAPProjectFinish is a running maximum over every shifted finish, so it only grows until
    // clearForwardPassOutput resets it.
    forwardOutput.postALAPProjectFinish = forwardOutput.postALAPProjectFinish >= shiftedFinish ? forwardOutput.postALAPProjectFinish : shiftedFinish;
    // The arrays are written in place, overwriting the values read above.
    actRemStarts.rawArrayUnsafe[activity.id] = shiftedStart;
    actRemFinishes.rawArrayUnsafe[activity.id] = shiftedFinish;
    if (!isForwardImpulse)
      return;
    pseudoShiftingActsOutput.Add (activity.id);
  }

  /// <summary>
  /// Builds an activity's forward-pass start and finish as stability-tagged instants. Unlike
  /// pinLateDatesToEarlyDates, bit 32 of the activity flags can also make the result stable.
  /// </summary>
  internal static (
      InstantWithStability forwardPassStart,
      InstantWithStability forwardPassFinish) getForwardPassDates(
      ForwardPassOutput forwardOutput,
      ActivityInputs activity,
      Calendars.ProcessedCalendar calendar,
      int remStart,
      Unit unitVar)
  {
    InstantWithStability tuple2_2;
    if ((activity.predsOffset_activityType & 7) == 2)
    {
      // Type code 2 uses the early finish for both ends, always stable; remStart is not consulted.
      tuple2_2 = InstantWithStability.CreateNoMaxValue (forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], true);
      return (tuple2_2, tuple2_2);
    }
    if (activity.rd == 0 || (activity.predsOffset_activityType & 7) == 1)
    {
      // remStart counts as stable when it survives the round trip through working time, or when
      // bit 32 is set.
      var flag = calendar.ToRealTimeStartUnsafe (calendar.ToWorkingTime (remStart)) == remStart || (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U;
      tuple2_2 = InstantWithStability.CreateNoMaxValue (remStart, flag);
      return (tuple2_2, tuple2_2);
    }
    var flag1 = calendar.ToRealTimeStartUnsafe (calendar.ToWorkingTime (remStart)) == remStart || (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & 32) > 0U;
    // Every other activity keeps remStart as its start and the early finish as its finish, both
    // with the stability decided from remStart.
    return (InstantWithStability.CreateNoMaxValue (remStart, flag1), InstantWithStability.CreateNoMaxValue (forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], flag1));
  }

  /// <summary>
  /// Performs the same shift as shiftActivityAndTrackPseudoShifting, but records no id.
  /// </summary>
  internal static void shiftActivity(
    ForwardPassOutput forwardOutput,
    ActivityInputs activity,
    UtilFs.Collections.TypedIndexArray<int> actRemStarts,
    UtilFs.Collections.TypedIndexArray<int> actRemFinishes,
    Calendars.ProcessedCalendar calendar,
    int minToShift,
    Unit unitVar)
  {
    int shiftedStart;
    int shiftedFinish;
    switch (activity.predsOffset_activityType & 7)
    {
      case 1:
        shiftedStart = calendar.ToRealTimeStart (calendar.ToWorkingTime (actRemStarts.rawArrayUnsafe[activity.id]) + minToShift);
        shiftedFinish = shiftedStart;
        break;
      case 2:
        shiftedStart = calendar.ToRealTimeFinish (calendar.ToWorkingTime (actRemFinishes.rawArrayUnsafe[activity.id]) + minToShift);
        shiftedFinish = shiftedStart;
        break;
      default:
        shiftedStart = calendar.ToRealTimeStart (calendar.ToWorkingTime (actRemStarts.rawArrayUnsafe[activity.id]) + minToShift);
        var finish = calendar.ToRealTimeFinish (calendar.ToWorkingTime (actRemFinishes.rawArrayUnsafe[activity.id]) + minToShift);
        // If the shifted finish would fall before the shifted start, it is raised to the start.
        shiftedFinish = shiftedStart < finish ? finish : shiftedStart;
        break;
    }
    // The project finish after the shift is the largest shifted finish seen so far.
    forwardOutput.postALAPProjectFinish = forwardOutput.postALAPProjectFinish >= shiftedFinish ? forwardOutput.postALAPProjectFinish : shiftedFinish;
    actRemStarts.rawArrayUnsafe[activity.id] = shiftedStart;
    actRemFinishes.rawArrayUnsafe[activity.id] = shiftedFinish;
  }

  /// <summary>
  /// Makes an activity read as fully critical. The project-finish flag is cleared, both floats are
  /// set to 0, all four WeakCriticality flags are set to true, and the late dates are set from the
  /// forward dates.
  /// </summary>
  internal static void pinLateDatesToEarlyDates(
    ForwardPassOutput forwardOutput,
    ActivityInputs activity,
    UtilFs.Collections.TypedIndexArray<InstantWithStability> actLateStarts,
    UtilFs.Collections.TypedIndexArray<InstantWithStability> actLateFinishes,
    UtilFs.Collections.TypedIndexArray<bool> actTotalFloatDrivenByProjectFinish,
    UtilFs.Collections.TypedIndexArray<int> actStartTotalFloats,
    UtilFs.Collections.TypedIndexArray<int> actFinishTotalFloats,
    UtilFs.Collections.TypedIndexArray<WeakCriticality> actWeakCriticality,
    Calendars.ProcessedCalendar calendar,
    int remStart,
    Unit unitVar)
  {
    actTotalFloatDrivenByProjectFinish.rawArrayUnsafe[activity.id] = false;
    actStartTotalFloats.rawArrayUnsafe[activity.id] = 0;
    actFinishTotalFloats.rawArrayUnsafe[activity.id] = 0;
    actWeakCriticality.rawArrayUnsafe[activity.id] = new WeakCriticality (true, true, true, true);
    InstantWithStability instantWithStability1;
    InstantWithStability instantWithStability2;
    // An actualFinishR below int.MaxValue sets both late dates to MaxValue instead of real
    // instants.
    if (activity.actualFinishR < int.MaxValue)
    {
      instantWithStability1 = InstantWithStability.MaxValue;
      instantWithStability2 = InstantWithStability.MaxValue;
    }
    else
    {
      // Otherwise the late dates follow the same type rules as getForwardPassDates, except that
      // bit 32 is never consulted. Stability comes only from whether remStart survives the round
      // trip through working time.
      if ((activity.predsOffset_activityType & 7) == 2)
      {
        instantWithStability2 = InstantWithStability.CreateNoMaxValue (forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], true);
        instantWithStability1 = instantWithStability2;
      }
      else if (activity.rd == 0 || (activity.predsOffset_activityType & 7) == 1)
      {
        var isStable = calendar.ToRealTimeStartUnsafe (calendar.ToWorkingTime (remStart)) == remStart;
        instantWithStability2 = InstantWithStability.CreateNoMaxValue (remStart, isStable);
        instantWithStability1 = instantWithStability2;
      }
      else
      {
        var isStable = calendar.ToRealTimeStartUnsafe (calendar.ToWorkingTime (remStart)) == remStart;
        var withStability = InstantWithStability.CreateNoMaxValue (remStart, isStable);
        instantWithStability1 = withStability;
        instantWithStability2 = InstantWithStability.CreateNoMaxValue (forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], isStable);
      }
    }
    actLateStarts.rawArrayUnsafe[activity.id] = instantWithStability1;
    actLateFinishes.rawArrayUnsafe[activity.id] = instantWithStability2;
  }
}
