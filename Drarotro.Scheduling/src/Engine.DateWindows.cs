/*
 * Computes the start and finish instants an activity gets during scheduling passes, as integers
 * that a ProcessedCalendar converts to and from working time. ApplyForwardPassShift moves an
 * activity's remaining start and finish by a number of working minutes and writes them back into
 * the shared arrays. The backward helpers derive a (start, finish) window from a logical finish,
 * the remaining duration and the data date. RunBackwardPassOverActivities walks the activities in
 * reverse order of the sorted id array and passes each one to a processing or clearing routine.
 * ActShiftingStatus packs three shifting flags into one byte, and ImpulseData holds counters and
 * per-activity collections for the impulse logic.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using UtilFs.Collections;
using Microsoft.FSharp.Core;
using static Drarotro.Scheduling.Calendars;
using UtilFs;
using Microsoft.FSharp.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Control;
using System.Runtime.InteropServices;
using System.Collections;

namespace Drarotro.Scheduling;

public static partial class Engine
{
  /// <summary>
  /// Shifts one activity by minToShift working minutes and stores the result in actRemStarts and
  /// actRemFinishes in place. It also raises the project's post-ALAP finish, and it can record the
  /// activity in the pseudo-shifting set.
  /// </summary>
  internal static void ApplyForwardPassShift(
    bool isForwardImpulse, 
    HashSet<int> pseudoShiftingActsOutput, 
    ForwardPassOutput forwardOutput, 
    ActivityInputs activity, 
    TypedIndexArray<int> actRemStarts, 
    TypedIndexArray<int> actRemFinishes, 
    ProcessedCalendar calendar, 
    int minToShift, 
    Unit unitVar
  )
  {
    (int, int) plannedStartAndFinish;
    
    // Inside unchecked, adding minToShift to a working time wraps on overflow instead of throwing.
    unchecked
    {
      // The low three bits of the byte hold a type code, and subtracting 1 maps code 1 to case 0
      // and code 2 to case 1. Every other code, including 0, falls to default.
      switch ((activity.predsOffset_activityType & (byte)7) - 1)
      {
        // Type code 1 keeps only the start. The start is converted to working time, shifted, and
        // mapped back as a start, and the finish is set to the same instant. For example, if the
        // start maps to working minute 60 and minToShift is 30, the new start is
        // ToRealTimeStart(90).
        case 0:
        {
          ProcessedCalendar calendar1 = calendar;
          ProcessedCalendar calendar2 = calendar;
          int activityId = activity.id;
          int num = calendar1.ToRealTimeStart(calendar2.ToWorkingTime(actRemStarts.rawArrayUnsafe[activityId]) + minToShift);
          plannedStartAndFinish = (num, num);
          break;
        }
        // Type code 2 keeps only the finish. It is shifted the same way but mapped back with
        // ToRealTimeFinish, and the start is set to that same instant.
        case 1:
        {
          ProcessedCalendar calendar3 = calendar;
          ProcessedCalendar calendar4 = calendar;
          int activityId = activity.id;
          int num = calendar3.ToRealTimeFinish(calendar4.ToWorkingTime(actRemFinishes.rawArrayUnsafe[activityId]) + minToShift);
          plannedStartAndFinish = (num, num);
          break;
        }
        // Other types shift start and finish separately: the start is mapped back as a start and
        // the finish as a finish.
        default:
        {
          ProcessedCalendar calendar5 = calendar;
          ProcessedCalendar calendar6 = calendar;
          int activityId1 = activity.id;
          int num1 = calendar5.ToRealTimeStart(calendar6.ToWorkingTime(actRemStarts.rawArrayUnsafe[activityId1]) + minToShift);
          ProcessedCalendar calendar7 = calendar;
          ProcessedCalendar calendar8 = calendar;
          int activityId2 = activity.id;
          int num2 = calendar7.ToRealTimeFinish(calendar8.ToWorkingTime(actRemFinishes.rawArrayUnsafe[activityId2]) + minToShift);
          // The finish is clamped to be no earlier than the shifted start, so the stored window is
          // never inverted.
          plannedStartAndFinish = (num1, num1 >= num2 ? num1 : num2);
          break;
        }
      }
    }
    (int num3, int _) = plannedStartAndFinish;
    (int, int) tuple = plannedStartAndFinish;
    (int _, int num4) = tuple;
    ForwardPassOutput forwardPassOutput = forwardOutput;
    int postAlapProjectFinish = forwardOutput.postALAPProjectFinish;
    int num5 = num4;
    // The project finish only grows: it becomes the larger of its current value and this
    // activity's new finish.
    int num6 = num5 < postAlapProjectFinish ? postAlapProjectFinish : num5;
    forwardPassOutput.postALAPProjectFinish = num6;
    // These writes overwrite the inputs that were read above, so the reads have to happen first.
    actRemStarts.rawArrayUnsafe[activity.id] = num3;
    actRemFinishes.rawArrayUnsafe[activity.id] = num4;
    // Only forward impulses record the activity. Other calls stop after updating the dates.
    if (!isForwardImpulse)
      return;
    HashSet<int> hashSet = pseudoShiftingActsOutput;
    int id = activity.id;
    // HashSet.Add returns false if the id is already present, and that result is not acted on, so
    // repeated shifts add the id only once.
    bool flag = hashSet.Add(id);
  }

  /// <summary>
  /// Builds the early start and finish instants with a stability flag. The flag depends on the
  /// activity type, the rd value and the calendar, and all the instants are made through
  /// CreateNoMaxValue.
  /// </summary>
  internal static (InstantWithStability, InstantWithStability) ComputeEarlyStabilityPair(
    ForwardPassOutput forwardOutput, 
    ActivityInputs activity, 
    ProcessedCalendar calendar, 
    int remStart, 
    Unit unitVar
  )
  {
    unchecked
    {
      // For type code 2, both instants are the stored remaining early finish, and that finish is
      // always marked stable.
      if ((activity.predsOffset_activityType & (byte)7) == (byte)2)
      {
        InstantWithStability instantWithStability = InstantWithStability.CreateNoMaxValue(forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], true);
        return (instantWithStability, instantWithStability);
      }
      // The non-short-circuit | evaluates both tests. When rd is zero or the type code is 1, start
      // and finish are the same instant, built from remStart.
      if ((int)activity.rd == 0 | (activity.predsOffset_activityType & (byte)7) == (byte)1)
      {
        // remStart counts as stable when a round trip through working time gives back the same
        // instant, meaning it already sits on a calendar start. Bit 32 of the flags byte also
        // makes it stable.
        if (calendar.ToRealTimeStartUnsafe(calendar.ToWorkingTime(remStart)) == remStart || (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U)
        {
          InstantWithStability instantWithStability = InstantWithStability.CreateNoMaxValue(remStart, true);
          return (instantWithStability, instantWithStability);
        }
        InstantWithStability instantWithStability1 = InstantWithStability.CreateNoMaxValue(remStart, false);
        return (instantWithStability1, instantWithStability1);
      }
      // For the remaining types, the same round-trip-or-bit-32 test gives one flag that is shared
      // by the start and the finish.
      bool withStart = calendar.ToRealTimeStartUnsafe(calendar.ToWorkingTime(remStart)) == remStart || (uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U;
      InstantWithStability instantWithStability2 = InstantWithStability.CreateNoMaxValue(remStart, withStart);
      InstantWithStability start = instantWithStability2;
      // The finish comes from the forward output's stored remaining early finish, not from
      // remStart plus a duration.
      InstantWithStability instantWithStability3 = InstantWithStability.CreateNoMaxValue(forwardOutput.actRemEarlyFinishes.rawArrayUnsafe[activity.id], withStart);
      (InstantWithStability, InstantWithStability) tuple = new ValueTuple<InstantWithStability, InstantWithStability>(instantWithStability2, instantWithStability3);
      (InstantWithStability _, InstantWithStability finish) = tuple;
      return (start, finish);
    }
  }

  /// <summary>
  /// Returns a (start, finish) window for an activity whose latest start is derived from
  /// inputLogicalFinish. If the computed window does not end where that logical finish lands, it
  /// adds the activity id and the logical finish to the dictionary passed in.
  /// </summary>
  internal static (int, int) ComputeP6BugAdjustedWindow(
    int dataDate, 
    Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug, 
    ActivityInputs activity, 
    ProcessedCalendar calendar, 
    int remDuration, 
    int inputLogicalStart, 
    int inputLogicalFinish, 
    Unit unitVar
  )
  {
    unchecked
    {
      int workingTime = calendar.ToWorkingTime(inputLogicalFinish);
      // The latest start is remDuration working minutes before the logical finish. If the finish's
      // working time is smaller than remDuration, int.MinValue stands for "no latest start". For
      // example, working time 500 with remDuration 120 gives ToRealTimeStart(380).
      int num1 = workingTime < remDuration ? int.MinValue : calendar.ToRealTimeStart(workingTime - remDuration);
      int num2 = num1;
      // When the latest start is int.MinValue this test is always true, so the window is always
      // built forward from the start.
      if (inputLogicalStart >= num1 || dataDate > num1)
      {
        ProcessedCalendar calendar1 = calendar;
        // The forward start can never be earlier than dataDate.
        int num3 = inputLogicalStart < dataDate ? dataDate : inputLogicalStart;
        int num4 = calendar1.ToWorkingTime(num3);
        // The start snaps to a calendar start, and the finish is remDuration working minutes
        // later. The finish is then clamped so it is not earlier than the start.
        int num5 = calendar.ToRealTimeStartUnsafe(num4);
        int a = calendar.ToRealTimeFinish(num4 + remDuration);
        int num6 = num5 < a ? a : num5;
        // Only an activity whose logical start equals the computed latest start is checked against
        // the logical finish.
        if (inputLogicalStart != num2)
            return (num5, num6);
        // b is where the logical finish lands after ShiftToNextStartOrFinish. When the forward
        // finish matches it, nothing is recorded.
        int b = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
        if (num6 == b)
          return (num5, num6);
        Dictionary<int, int> dictionary = trueRemFinishesForActivitiesAffectedByP6Bug;
        int id = activity.id;
        int num7 = b;
        // Dictionary.Add throws if the id is already a key, so each activity can be recorded at
        // most once per dictionary.
        dictionary.Add(id, num7);
        return (num5, num6);
      }
      // When the logical start is before the latest start and the data date allows it, the window
      // starts at the latest start. It ends at the larger of that start and the shifted logical
      // finish.
      int start1 = num2;
      int b1 = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
      int num8 = num2 < b1 ? b1 : num2;
      return (start1, num8);
    }
  }

  /// <summary>
  /// Computes a backward-pass window. The latest start is taken from logicalFinish minus
  /// remDuration, and the candidate start is the later of logicalStart and dataDate. If the
  /// candidate start is not after the latest start, the window begins at the latest start.
  /// Otherwise it is rebuilt forward from the candidate start.
  /// </summary>
  internal static (int, int) ComputeBackwardImpulseWindow(
    int dataDate, 
    ActivityInputs activity, 
    int logicalStart, 
    int logicalFinish, 
    ProcessedCalendar calendar, 
    int remDuration, 
    bool hasBackwardImpulse, 
    Unit unitVar
  )
  {
    unchecked
    {
      int workingTime = calendar.ToWorkingTime(logicalFinish);
      int num1 = workingTime - remDuration;
      // A negative working time becomes int.MinValue. Otherwise the latest start is mapped with
      // ToRealTimeFinish when there is a backward impulse or bit 32 is set, and with
      // ToRealTimeStart in the other cases.
      int num2 = num1 < 0 ? int.MinValue : (hasBackwardImpulse ? calendar.ToRealTimeFinish(num1) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ToRealTimeFinish(num1) : calendar.ToRealTimeStart(num1)));
      int num3 = num2;
      // b is the floor for every returned finish: each path returns at least the shifted logical
      // finish.
      int b = calendar.ShiftToNextStartOrFinish(logicalFinish);
      int num4 = logicalStart < dataDate ? dataDate : logicalStart;
      int num5 = num4;
      // When the latest start is int.MinValue, this branch is taken only if the candidate start is
      // also int.MinValue.
      if (num5 <= num3)
      {
        int num6 = num3;
        return num6 >= b ? (num3, num6) : (num3, b);
      }
      int num7 = calendar.ToWorkingTime(num5);
      // The forward start is chosen like the latest start above, except that the bit-32 case calls
      // ShiftToNextStartOrFinish on the real instant instead of mapping a working time.
      int num8 = hasBackwardImpulse ? calendar.ToRealTimeFinish(num7) : (((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U) ? calendar.ShiftToNextStartOrFinish(num5) : calendar.ToRealTimeStart(num7));
      int num9 = num8;
      // The finish is remDuration working minutes after the forward start's working time, and it
      // is clamped so it is not earlier than the start.
      int a = calendar.ToRealTimeFinish(num7 + remDuration);
      int end1 = num9 < a ? a : num9;
      // Both arms give the larger of end1 and b, because when the start equals end1, comparing the
      // start with b is the same comparison.
      return (num9 != end1) ? (num9, end1 < b ? b : end1) : (num9, num9 < b ? b : num9);
    }
  }

  /// <summary>
  /// Runs the same steps as ComputeBackwardImpulseWindow, including the int.MinValue case and the
  /// finish floor b, without an unchecked block.
  /// </summary>
  internal static (int, int) ComputeBackwardLogicalWindow(
    int dataDate, 
    ActivityInputs activity, 
    int logicalStart, 
    int logicalFinish, 
    ProcessedCalendar calendar, 
    int remDuration, 
    bool hasBackwardImpulse, 
    Unit unitVar
  )
  {
    int workingTime = calendar.ToWorkingTime(logicalFinish);
    int num1 = workingTime - remDuration;
    int num2 = num1 < 0 ? int.MinValue : (hasBackwardImpulse ? calendar.ToRealTimeFinish(num1) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ToRealTimeFinish(num1) : calendar.ToRealTimeStart(num1)));
    int num3 = num2;
    int b = calendar.ShiftToNextStartOrFinish(logicalFinish);
    int num4 = logicalStart < dataDate ? dataDate : logicalStart;
    int num5 = num4;
    if (num5 <= num3)
    {
      int num6 = num3;
      return num6 >= b ? (num3, num6) : (num3, b);
    }
    int num7 = calendar.ToWorkingTime(num5);
    int num8 = hasBackwardImpulse ? calendar.ToRealTimeFinish(num7) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ShiftToNextStartOrFinish(num5) : calendar.ToRealTimeStart(num7));
    int num9 = num8;
    int a = calendar.ToRealTimeFinish(num7 + remDuration);
    int end1 = num9 < a ? a : num9;
    return num9 != end1 ? (num9, end1 < b ? b : end1) : (num9, num9 < b ? b : num9);
  }

  /// <summary>
  /// Same steps as ComputeBackwardImpulseWindow, with the parameters in a different order: the
  /// window comes from inputLogicalStart and inputLogicalFinish.
  /// </summary>
  internal static (int, int) ComputeBackwardInputWindow(
    int dataDate, 
    ActivityInputs activity, 
    ProcessedCalendar calendar, 
    int remDuration, 
    bool hasBackwardImpulse, 
    int inputLogicalStart, 
    int inputLogicalFinish, 
    Unit unitVar
  )
  {
    int workingTime = calendar.ToWorkingTime(inputLogicalFinish);
    int num1 = workingTime - remDuration;
    int num2 = num1 < 0 ? int.MinValue : (hasBackwardImpulse ? calendar.ToRealTimeFinish(num1) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ToRealTimeFinish(num1) : calendar.ToRealTimeStart(num1)));
    int num3 = num2;
    int b = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
    int num4 = inputLogicalStart < dataDate ? dataDate : inputLogicalStart;
    int num5 = num4;
    if (num5 <= num3)
    {
      int num6 = num3;
      return num6 >= b ? (num3, num6) : (num3, b);
    }
    int num7 = calendar.ToWorkingTime(num5);
    int num8 = hasBackwardImpulse ? calendar.ToRealTimeFinish(num7) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ShiftToNextStartOrFinish(num5) : calendar.ToRealTimeStart(num7));
    int num9 = num8;
    int a = calendar.ToRealTimeFinish(num7 + remDuration);
    int end1 = num9 < a ? a : num9;
    return num9 != end1 ? (num9, end1 < b ? b : end1) : (num9, num9 < b ? b : num9);
  }

  /// <summary>
  /// Same parameters and steps as ComputeBackwardInputWindow, so both return the same window for
  /// the same inputs.
  /// </summary>
  internal static (int, int) ComputeBackwardInputWindowAlt(
    int dataDate, 
    ActivityInputs activity, 
    ProcessedCalendar calendar, 
    int remDuration, 
    bool hasBackwardImpulse, 
    int inputLogicalStart, 
    int inputLogicalFinish, 
    Unit unitVar
  )
  {
    int workingTime = calendar.ToWorkingTime(inputLogicalFinish);
    int num1 = workingTime - remDuration;
    int num2 = num1 < 0 ? int.MinValue : (hasBackwardImpulse ? calendar.ToRealTimeFinish(num1) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ToRealTimeFinish(num1) : calendar.ToRealTimeStart(num1)));
    int num3 = num2;
    int b = calendar.ShiftToNextStartOrFinish(inputLogicalFinish);
    int num4 = inputLogicalStart < dataDate ? dataDate : inputLogicalStart;
    int num5 = num4;
    if (num5 <= num3)
    {
      int num6 = num3;
      return num6 >= b ? (num3, num6) : (num3, b);
    }
    int num7 = calendar.ToWorkingTime(num5);
    int num8 = hasBackwardImpulse ? calendar.ToRealTimeFinish(num7) : ((uint)(activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt & (byte)32) > 0U ? calendar.ShiftToNextStartOrFinish(num5) : calendar.ToRealTimeStart(num7));
    int num9 = num8;
    int a = calendar.ToRealTimeFinish(num7 + remDuration);
    int end1 = num9 < a ? a : num9;
    return num9 != end1 ? (num9, end1 < b ? b : end1) : (num9, num9 < b ? b : num9);
  }

  /// <summary>
  /// Visits the scheduled activities from the end of topoSortedActivityIds down to
  /// activeActivityOffset. Each activity is either processed or has its backward output cleared,
  /// and ids stored before that offset are never visited.
  /// </summary>
  internal static void RunBackwardPassOverActivities<T>(
    ScheduleInputs<T> schedule, 
    ScheduleCalculationBuffers buffers, 
    Engine.ImpulseData impulseData, 
    ForwardPassOutput forwardOutput, 
    BackwardPassOutput output, 
    bool isForwardImpulse, 
    FSharpValueOption<int> targetActivity, 
    Unit unitVar
  )
  {
    // Tag 0 of the forward-pass mode picks the first processing routine. impulseData, buffers and
    // isForwardImpulse are read only in the other branch.
    if (schedule.currentForwardPassMode.Tag == 0)
    {
      int lastIndex = schedule.topoSortedActivityIds.Length - 1;
      int firstIndex = schedule.activeActivityOffset;
      // Walking from the last index down to the first visits activities in the reverse of the
      // array's order.
      for (int index = lastIndex; index >= firstIndex; index--)
      {
        ActivityInputs activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index]];
        // The sign bit of exists_activityConstraint decides between processing and clearing. Any
        // activity without that bit still has its output cleared.
        if ((activity.exists_activityConstraint & int.MinValue) != 0)
          backwardPassProcessActivityP6RetainedLogic<T>(targetActivity, schedule, forwardOutput, output, activity);
        else
          backwardPassClearActivityOutput<T>(schedule, activity, output);
      }
    }
    else
    {
      int lastIndex = schedule.topoSortedActivityIds.Length - 1;
      int firstIndex = schedule.activeActivityOffset;
      for (int index = lastIndex; index >= firstIndex; index--)
      {
        ActivityInputs activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[index]];
        // This routine also gets the shared pseudo-shifting set from impulseData, together with
        // the calculation buffers.
        if ((activity.exists_activityConstraint & int.MinValue) != 0)
          backwardPassProcessActivitySDARetainedLogic<T>(targetActivity, schedule, buffers, isForwardImpulse, impulseData.PseudoShiftingAlapActs, forwardOutput, output, activity);
        else
          backwardPassClearActivityOutput<T>(schedule, activity, output);
      }
    }
  }

  [Serializable]
  [Struct]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public readonly partial struct ActShiftingStatus : IEquatable<Engine.ActShiftingStatus>, IStructuralEquatable, 
    IComparable<Engine.ActShiftingStatus>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// The flags byte: 4 marks start shifting, 2 finish shifting and 1 logical start shifting.
    /// Comparison, equality and hashing all use this byte alone.
    /// </summary>
    internal readonly byte ShiftingFlags;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public byte payload
    {
      [DebuggerNonUserCode] get => ShiftingFlags;
    }

    /// <summary>
    /// Statuses are ordered by the raw byte value, so a status with only the start bit (4) sorts
    /// after one with start and no other bits, and after finish plus logical start (3).
    /// </summary>
    public int CompareTo(Engine.ActShiftingStatus obj)
    {
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      byte num = ShiftingFlags;
      byte u = obj.ShiftingFlags;
      return ((int) num).CompareTo((int) u);
    }

    /// <summary>
    /// Unboxing throws InvalidCastException for another type and NullReferenceException for null.
    /// </summary>
    public int CompareTo(object obj) => this.CompareTo((Engine.ActShiftingStatus) obj);

    /// <summary>
    /// The comparer argument is not consulted; the byte values are compared directly.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      Engine.ActShiftingStatus actShiftingStatus = (Engine.ActShiftingStatus) obj;
      byte num = ShiftingFlags;
      byte u = actShiftingStatus.ShiftingFlags;
      return ((int) num).CompareTo((int) u);
    }

    /// <summary>
    /// num is always 0, so the hash is a fixed constant plus the flag byte. For example, flags 6
    /// hash to -1640531521.
    /// </summary>
    public override readonly int GetHashCode()
    {
      int num = 0;
      return -1640531527 + ((int) ShiftingFlags + ((num << 6) + (num >> 2)));
    }

    public readonly int GetHashCode(IEqualityComparer comp) => this.GetHashCode();

    public readonly bool Equals(Engine.ActShiftingStatus obj, IEqualityComparer comp) => ShiftingFlags == obj.ShiftingFlags;

    /// <summary>
    /// Anything that is not an ActShiftingStatus, null included, is unequal.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      switch (obj)
      {
        case Engine.ActShiftingStatus _:
          Engine.ActShiftingStatus u = (Engine.ActShiftingStatus) obj;
          return (int) ShiftingFlags == (int) u.ShiftingFlags;
        default:
          return false;
      }
    }

    public bool IsStartShifting => ((uint) ShiftingFlags & 4U) > 0U;

    public bool IsFinishShifting => ((uint) ShiftingFlags & 2U) > 0U;

    /// <summary>
    /// Mask 6 combines the start bit (4) and the finish bit (2), so the logical start bit alone
    /// does not count.
    /// </summary>
    public bool IsStartOrFinishShifting => ((uint) ShiftingFlags & 6U) > 0U;

    public bool IsLogicalStartShifting => ((uint) ShiftingFlags & 1U) > 0U;

    /// <summary>
    /// Prints the start, finish and logical start flags as three booleans, in that order.
    /// </summary>
    public override readonly string ToString()
    {
      return PrintfModule.PrintFormatToStringThen<string>(
        new PrintfFormat<string, Unit, string, string, System.Tuple<bool, bool, bool>>(
          "s = %P(); f = %P(); ls = %P()", 
          new object[3]
          {
            (object) !(((uint) ShiftingFlags & 4U) == 0U),
            (object) !(((uint) ShiftingFlags & 2U) == 0U),
            (object) !(((uint) ShiftingFlags & 1U) == 0U)
          }, 
          null
        )
      );
    }
    
    public bool Equals(Engine.ActShiftingStatus obj) => ShiftingFlags == obj.ShiftingFlags;

    public override readonly bool Equals(object obj)
    {
      switch (obj)
      {
        case Engine.ActShiftingStatus _:
          Engine.ActShiftingStatus u = (Engine.ActShiftingStatus) obj;
          Engine.ActShiftingStatus actShiftingStatus = u;
          return (int) ShiftingFlags == (int) actShiftingStatus.ShiftingFlags;
        default:
          return false;
      }
    }
  }

  [Microsoft.FSharp.Core.CompilationMapping(SourceConstructFlags.RecordType)]
  [Serializable]
  public sealed partial class ImpulseData
  (
    int minUntilNextPotentialIsShiftingChange, 
    int minUntilNextStartJump, 
    int minUntilNextFinishJump, 
    Dictionary<int, int> actMinRemainingBeforeStall, 
    TypedIndexArray<bool> eligibleForFinishImpulseOutput, 
    TypedIndexArray<bool> actIsBeingPushedOutput, 
    TypedIndexArray<Engine.ActShiftingStatus> actIsShiftingOutput, 
    HashSet<int> pseudoShiftingALAPActsOutput, 
    List<StableOnFinishMinuteSwitchback> stableOnFinishMinuteSwitchbacks
  ) : IEquatable<Engine.ImpulseData>, IStructuralEquatable
  {
    /// <summary>
    /// Mutable counters and per-activity outputs that the impulse logic shares. The three int
    /// fields have setters on their matching properties. The collections are exposed by reference,
    /// so callers write into them directly.
    /// </summary>
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int NextShiftingChangeMinutes = minUntilNextPotentialIsShiftingChange;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int NextStartJumpMinutes = minUntilNextStartJump;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public int NextFinishJumpMinutes = minUntilNextFinishJump;


    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Dictionary<int, int> MinRemainingBeforeStall = actMinRemainingBeforeStall;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TypedIndexArray<bool> EligibleForFinishImpulse = eligibleForFinishImpulseOutput;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TypedIndexArray<bool> IsBeingPushed = actIsBeingPushedOutput;
    
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal TypedIndexArray<Engine.ActShiftingStatus> ShiftingStatuses = actIsShiftingOutput;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal HashSet<int> PseudoShiftingAlapActs = pseudoShiftingALAPActsOutput;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal List<StableOnFinishMinuteSwitchback> StableOnFinishSwitchbacks = stableOnFinishMinuteSwitchbacks;

    /// <summary>
    /// Formats the whole record with %+A.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Engine.ImpulseData, string>>(
        new PrintfFormat<FSharpFunc<Engine.ImpulseData, string>, Unit, string, string, Engine.ImpulseData>("%+A")
      ).Invoke(this);
    }

    /// <summary>
    /// The field numbers 0 to 8 in these mappings follow the constructor's parameter order.
    /// </summary>
    [CompilationMapping( SourceConstructFlags.Field, 8)]
    public List<StableOnFinishMinuteSwitchback> stableOnFinishMinuteSwitchbacks
    {
      [DebuggerNonUserCode] get => StableOnFinishSwitchbacks;
    }

    [CompilationMapping(SourceConstructFlags.Field, 7)]
    public HashSet<int> pseudoShiftingALAPActsOutput
    {
      [DebuggerNonUserCode] get => PseudoShiftingAlapActs;
    }

    [CompilationMapping(SourceConstructFlags.Field, 6)]
    public TypedIndexArray<Engine.ActShiftingStatus> actIsShiftingOutput
    {
      [DebuggerNonUserCode] get => ShiftingStatuses;
    }

    [CompilationMapping(SourceConstructFlags.Field, 5)]
    public TypedIndexArray<bool> actIsBeingPushedOutput
    {
      [DebuggerNonUserCode] get => IsBeingPushed;
    }

    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public TypedIndexArray<bool> eligibleForFinishImpulseOutput
    {
      [DebuggerNonUserCode] get => EligibleForFinishImpulse;
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public Dictionary<int, int> actMinRemainingBeforeStall
    {
      [DebuggerNonUserCode] get => MinRemainingBeforeStall;
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public int minUntilNextFinishJump
    {
      [DebuggerNonUserCode] get => NextFinishJumpMinutes;
      [DebuggerNonUserCode] set => NextFinishJumpMinutes = value;
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public int minUntilNextStartJump
    {
      [DebuggerNonUserCode] get => NextStartJumpMinutes;
      [DebuggerNonUserCode] set => NextStartJumpMinutes = value;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public int minUntilNextPotentialIsShiftingChange
    {
      [DebuggerNonUserCode] get => NextShiftingChangeMinutes;
      [DebuggerNonUserCode] set => NextShiftingChangeMinutes = value;
    }

    /// <summary>
    /// Hashing is done by Engine.hashImpulseData with the comparer passed in.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      return (this == null) ? 0 : Engine.hashImpulseData(comp, this, null);
    }

    /// <summary>
    /// The parameterless overload uses the generic equality comparer.
    /// </summary>
    public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    public bool Equals(Engine.ImpulseData obj, IEqualityComparer comp)
    {
      // A non-null instance compared with null is unequal; otherwise the check is done by
      // Engine.impulseDataEquals.
      if (this != null)
        return obj != null && Engine.impulseDataEquals(this, obj, comp, null);
      return obj == null;
    }
  }
}
