using System;
using System.Collections.Generic;
using Controls;
using Drarotro;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Array = System.Array;
using static Da.Arrows.Core;
using static Drarotro.Scheduling.Calendars;
using ActivityType = global::Drarotro.ActivityType;

namespace Da.Core {

  public static partial class BasicAnalysis {

    #region Scheduling on the virtual network

    internal static ActivityType typeOf(ActivityInputs act) => (ActivityType)(act.predsOffset_activityType & 0x7);

    static bool isMilestone(ActivityType actType) =>
      actType == ActivityType.StartMilestone || actType == ActivityType.FinishMilestone;

    /// <summary>A relationship (milestone corrected) that leaves its predecessor's finish: FS, FF.</summary>
    static bool fromFinish(RelationshipType relType) => relType == RelationshipType.FS || relType == RelationshipType.FF;

    /// <summary>A relationship (milestone corrected) that bears on its successor's start: FS, SS.</summary>
    static bool toStart(RelationshipType relType) => relType == RelationshipType.FS || relType == RelationshipType.SS;

    /// <summary>A lag activity with a negative lag: a lead, which hands its successors its start.</summary>
    static bool isLead(Types.VirtualNetwork network, TypedIndexArray<int> lags, int actId) {
      var word = network.activityDescriptions.rawArrayUnsafe[actId]._word;
      return word >> 24 == 1 && lags.rawArrayUnsafe[word & 0xFFFFFF] < 0;
    }

    static TypedIndexArray<int> filled(int length, int value) {
      var array = new int[length];
      Array.Fill(array, value);
      return new TypedIndexArray<int>(array);
    }

    /// <summary>
    /// The logical start and finish of every activity of inputsOutputs' network: the latest date
    /// its FS and SS (start) or FF and SF (finish) predecessors allow, a milestone taking the later
    /// of the two for both, and the start no later than its remaining duration before the logical
    /// finish for an activity unfinished; its remaining start and finish as inputsOutputs
    /// schedules them, a lag activity whose lag is nought here (no dates of its own) at its logic
    /// as the arrows round it; and
    /// for every relationship the date its predecessor hands on (its candidate start): the
    /// predecessor's finish (FS, FF) or start (SS, SF), a lead's start either way. An actual date
    /// is clipped to the data date, and one the predecessor already had in startActs is taken
    /// from there, clipped to startDataDate, so both ends of a period see the same past.
    /// Int32.MinValue where no relationship bears.
    /// </summary>
    internal static Tuple<TypedIndexArray<int>, TypedIndexArray<int>, TypedIndexArray<int>, TypedIndexArray<int>, TypedIndexArray<int>>
      correctLogicalAndDrivingDates(TypedIndexArray<int> lags, int startDataDate, ActivityInputs[] startActs,
                                    VirtualScheduleInputsOutputs inputsOutputs) {
      var network = inputsOutputs.Network;
      var acts = inputsOutputs.Activities;
      var remStarts = TIArray.copy(inputsOutputs.ForwardPass.ActRemEarlyStarts);
      var remFinishes = TIArray.copy(inputsOutputs.ForwardPass.ActRemEarlyFinishes);
      var logicalStarts = filled(acts.Length, Int32.MinValue);
      var logicalFinishes = filled(acts.Length, Int32.MinValue);
      var candidateStarts = filled(network.network.numRelationships, Int32.MinValue);

      int dateOf(int actId, bool finish) {
        var past = finish ? startActs[actId].actualFinishR : startActs[actId].actualStartR;
        if (past < Int32.MaxValue)
          return Math.Min(startDataDate, past);
        var actual = finish ? acts[actId].actualFinishR : acts[actId].actualStartR;
        if (actual < Int32.MaxValue)
          return Math.Min(inputsOutputs.DataDate, actual);
        return (finish ? remFinishes : remStarts).rawArrayUnsafe[actId];
      }

      foreach (var actId in network.activityIds) {
        var actType = typeOf(acts[actId]);
        var logicalStart = Int32.MinValue;
        var logicalFinish = Int32.MinValue;
        foreach (var pred in network.GetPredecessors(actId)) {
          var relType = correctRelTypeForPredType(typeOf(acts[pred.RelatedActId]), pred.RelType, actType);
          var date = dateOf(pred.RelatedActId, fromFinish(relType) && !isLead(network.network, lags, pred.RelatedActId));
          candidateStarts.rawArrayUnsafe[pred.Id] = date;
          if (toStart(relType))
            logicalStart = Math.Max(logicalStart, date);
          else
            logicalFinish = Math.Max(logicalFinish, date);
        }
        if (isMilestone(actType)) {
          logicalStart = logicalFinish = Math.Max(logicalStart, logicalFinish);
        } else if (logicalFinish != Int32.MinValue && acts[actId].actualFinishR == Int32.MaxValue) {
          var cal = inputsOutputs.Calendars.rawArrayUnsafe[acts[actId].calendarId];
          logicalStart = Math.Max(logicalStart, cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(logicalFinish) - acts[actId].rd));
        }
        logicalStarts.rawArrayUnsafe[actId] = logicalStart;
        logicalFinishes.rawArrayUnsafe[actId] = logicalFinish;
        // A lag of nought here has no dates of its own: it lies where its logic puts it.
        if (remStarts.rawArrayUnsafe[actId] == Int32.MinValue && acts[actId].actualStartR == Int32.MaxValue) {
          var cal = inputsOutputs.Calendars.rawArrayUnsafe[acts[actId].calendarId];
          remStarts.rawArrayUnsafe[actId] = remFinishes.rawArrayUnsafe[actId] =
            getShiftedLogicalStart(null, startDataDate, acts[actId], cal, -1, Math.Max(logicalStart, logicalFinish));
        }
      }
      return Tuple.Create(logicalStarts, logicalFinishes, remStarts, remFinishes, candidateStarts);
    }

    /// <summary>
    /// Relationship arrows that stand for an activity's own arrow where the activity ran ahead of
    /// its logic, naming each relationship it ran ahead of. For the start (startDate not
    /// Int32.MaxValue) every FS or SS predecessor whose candidate start lies after startDate gets
    /// a Start arrow from its candidate to startDate. For the remaining work (finishDate not
    /// Int32.MaxValue: the remaining start of an activity still running, or the finish of one
    /// that finished, less the remaining duration it had at the period start) every such
    /// predecessor whose candidate lies after that remaining start gets a RemStart arrow to it. A
    /// relationship's arrows are added together, as one run of the lookup. Returns whether the
    /// start and whether the remaining work got arrows.
    /// </summary>
    internal static Tuple<bool, bool> makeOverlayArrowsWithOppositeGranularity(
      List<RelationshipProgressArrow> relationshipArrows, Dictionary<int, RelationshipProgressArrows> relArrowsDict,
      ActivityInputs[] halfStepActs, Types.VirtualNetworkSnapshot virtualNetwork, TypedIndexArray<int> halfStepCandidateStarts,
      int actId, ActivityInputs halfStepAct, ProcessedCalendar halfStepCal, ProgressArrowFlags virtFlags, int startRemDuration,
      int startDate, ProgressArrowFlags startFlags, int finishDate, ProgressArrowFlags finishFlags) {
      var remStart = finishDate == Int32.MaxValue || halfStepAct.actualFinishR == Int32.MaxValue
        ? finishDate
        : halfStepCal.ToRealTimeStartForPotentialNegative(halfStepCal.ToWorkingTime(finishDate) - startRemDuration);
      var startOverlaid = false;
      var finishOverlaid = false;
      var actType = typeOf(halfStepAct);
      foreach (var pred in virtualNetwork.GetPredecessors(actId)) {
        if (!toStart(correctRelTypeForPredType(typeOf(halfStepActs[pred.RelatedActId]), pred.RelType, actType)))
          continue;
        var candidate = halfStepCandidateStarts.rawArrayUnsafe[pred.Id];
        if (candidate == Int32.MinValue)
          continue;
        var first = relationshipArrows.Count;
        // Ahead means a later working minute: a finish at 16:00 hands on the next morning's start.
        if (startDate != Int32.MaxValue && halfStepCal.ToWorkingTime(candidate) > halfStepCal.ToWorkingTime(startDate)) {
          addRelationshipArrow(relationshipArrows, halfStepCal, pred, ProgressArrowType.Start, candidate, startDate, startFlags | virtFlags);
          startOverlaid = true;
        }
        if (remStart != Int32.MaxValue && halfStepCal.ToWorkingTime(candidate) > halfStepCal.ToWorkingTime(remStart)) {
          addRelationshipArrow(relationshipArrows, halfStepCal, pred, ProgressArrowType.RemStart, candidate, remStart, finishFlags | virtFlags);
          finishOverlaid = true;
        }
        if (relationshipArrows.Count > first)
          relArrowsDict.Add(pred.Id, new RelationshipProgressArrows(first, relationshipArrows.Count - first));
      }
      return Tuple.Create(startOverlaid, finishOverlaid);
    }

    /// <summary>The start offset working minutes after date; the arrow's own end x2 where it is that working minute.</summary>
    static int shiftStart(ProcessedCalendar cal, int date, int offset, int x2) {
      if (offset == 0)
        return date;
      var wt = cal.ToWorkingTime(date) + offset;
      return x2 != Int32.MaxValue && cal.ToWorkingTime(x2) == wt ? x2 : cal.ToRealTimeStartForPotentialNegative(wt);
    }

    /// <summary>
    /// The part of an activity's dates an arrow moves, by the activity's status at the period
    /// start (as determineProgressArrowsSRD made them): 1 its start (Start arrows of an activity
    /// not started; ActualStart arrows of one started or finished), 2 the start of its remaining
    /// work (RemStart arrows of a started one; the Past RemStart of a finished one that reopened,
    /// from its old finish), 3 its duration (Dur, RemDur, ActualDur). 0 for the arrows that only
    /// offer another reading of the same move (a started or finished activity's Start and Dur
    /// arrows, a reopened one's RemStart from its logic), which the schedule leaves out.
    /// </summary>
    static int chainOf(ActivityStatus status, ActivityProgressArrow arrow) {
      var type = arrow.arrowType;
      switch (status) {
        case ActivityStatus.NotStarted:
          return type == ProgressArrowType.Start ? 1 : type == ProgressArrowType.Dur ? 3 : 0;
        case ActivityStatus.Started:
          return type == ProgressArrowType.ActualStart ? 1 : type == ProgressArrowType.RemStart ? 2 : type == ProgressArrowType.RemDur ? 3 : 0;
        default:
          if (type == ProgressArrowType.ActualStart)
            return 1;
          if (type == ProgressArrowType.RemStart)
            return arrow.IsPast ? 2 : 0;
          return getArrowCategory(type).Equals(ProgressArrowCategory.Dur) ? 3 : 0;
      }
    }

    static ActivityStatus statusOf(ActivityInputs act) =>
      act.actualFinishR < Int32.MaxValue ? ActivityStatus.Finished
      : act.actualStartR < Int32.MaxValue ? ActivityStatus.Started : ActivityStatus.NotStarted;

    /// <summary>
    /// Schedules afterInputsOutputs' network from the period start with the arrows arrowFilter
    /// includes, in topological order. An activity's logic comes from its predecessors as
    /// scheduled here, each relationship's candidate start moved by its included relationship
    /// arrows (Start arrows for an activity not started at the period start, RemStart arrows
    /// for the remaining work of one that had started). Then, by the activity's status at the
    /// period start: one not started starts at its logic (no earlier than the period start's data
    /// date) moved by its start arrows and runs its period-start duration moved by its duration
    /// arrows; one started keeps its actual start (moved by its ActualStart arrows) and resumes
    /// its remaining duration at its logic, both moved by their arrows; one finished keeps its
    /// actual dates, moved by theirs, unless its arrows reopen it. Its logic is that of its FS and
    /// SS predecessors, or its duration before that of its FF and SF ones, whichever is later.
    /// With every arrow included this is the half step's schedule.
    /// What lies before the half step's data date counts as actual (getActualizedDates). A
    /// relationship drives (relDrivingStatesForwardPass) where its candidate sets the logic an
    /// activity is held at, directly for one not started, through retained logic for the
    /// remaining work of one started; it drives the candidate start too where no arrow of the
    /// activity moved it from there.
    /// </summary>
    internal static void forwardPassWithProgressArrowsSRD(VirtualScheduleInputsOutputs beforeInputsOutputs,
                                                          VirtualScheduleInputsOutputs afterInputsOutputs,
                                                          ProgressArrows arrows, ArrowFilter arrowFilter,
                                                          BasicAnalysisSchedulingOutputs outputs) {
      var network = afterInputsOutputs.Network;
      var beforeActs = beforeInputsOutputs.Activities;
      var afterActs = afterInputsOutputs.Activities;
      var cals = afterInputsOutputs.Calendars.rawArrayUnsafe;
      var beforeDataDate = beforeInputsOutputs.DataDate;
      var afterDataDate = afterInputsOutputs.DataDate;
      var beforeRemStarts = beforeInputsOutputs.ForwardPass.ActRemEarlyStarts.rawArrayUnsafe;
      var beforeRemFinishes = beforeInputsOutputs.ForwardPass.ActRemEarlyFinishes.rawArrayUnsafe;
      var actArrows = arrows.activityArrows.rawArrayUnsafe;
      var relArrows = arrows.relationshipArrows.rawArrayUnsafe;
      var starts = outputs.remEarlyStarts.rawArrayUnsafe;
      var finishes = outputs.remEarlyFinishes.rawArrayUnsafe;
      var actualStarts = outputs.actualStarts.rawArrayUnsafe;
      var actualFinishes = outputs.actualFinishes.rawArrayUnsafe;
      var candidates = outputs.relCandidateStartDates.rawArrayUnsafe;
      var drivingStates = outputs.relDrivingStatesForwardPass.rawArrayUnsafe;
      Array.Fill(actualStarts, Int32.MaxValue);
      Array.Fill(actualFinishes, Int32.MaxValue);
      Array.Fill(starts, Int32.MinValue);
      Array.Fill(finishes, Int32.MinValue);
      Array.Fill(outputs.logicalStarts.rawArrayUnsafe, Int32.MinValue);
      Array.Clear(outputs.remDurations.rawArrayUnsafe);
      Array.Clear(outputs.activitySegments.rawArrayUnsafe);
      Array.Fill(candidates, Int32.MinValue);
      Array.Clear(drivingStates);
      var projectFinish = Int32.MinValue;
      // The arrows' offsets by the part of the activity they move (chainOf), and the last included one's end.
      var offsets = new int[4];
      var ends = new int[4];

      foreach (var actId in network.activityIds) {
        var act = afterActs[actId];
        var beforeAct = beforeActs[actId];
        var cal = cals[act.calendarId];
        var actType = typeOf(act);
        var status = statusOf(beforeAct);
        var relArrowType = status == ActivityStatus.NotStarted ? ProgressArrowType.Start : ProgressArrowType.RemStart;

        var logicalStart = Int32.MinValue;
        var logicalFinish = Int32.MinValue;
        var preds = network.GetPredecessors(actId);
        foreach (var pred in preds) {
          var predId = pred.RelatedActId;
          var relType = correctRelTypeForPredType(typeOf(afterActs[predId]), pred.RelType, actType);
          var date = fromFinish(relType) && !isLead(network.network, afterInputsOutputs.Lags, predId)
            ? (actualFinishes[predId] < Int32.MaxValue ? actualFinishes[predId] : finishes[predId])
            : (actualStarts[predId] < Int32.MaxValue ? actualStarts[predId] : starts[predId]);
          if (date != Int32.MinValue && arrows.lookup.RelationshipLookup.TryGetValue(pred.Id, out var relRun)) {
            for (var i = relRun.startIdx; i < relRun.startIdx + relRun.count; i++) {
              var arrow = relArrows[i];
              if (arrow.arrowType == relArrowType && arrowFilter.IsRelArrowIncluded(i, arrow.IsRight))
                date = shiftStart(cal, date, arrow.workingTimeOffset, arrow.x2);
            }
          }
          candidates[pred.Id] = date;
          if (toStart(relType))
            logicalStart = Math.Max(logicalStart, date);
          else
            logicalFinish = Math.Max(logicalFinish, date);
        }
        if (isMilestone(actType))
          logicalStart = logicalFinish = Math.Max(logicalStart, logicalFinish);

        Array.Clear(offsets);
        Array.Fill(ends, Int32.MaxValue);
        var reopens = false;
        var resumes = false;
        if (arrows.lookup.ActivityLookup.TryGetValue(actId, out var run)) {
          for (var i = run.startIdx; i < run.startIdx + run.count; i++) {
            var arrow = actArrows[i];
            var chain = chainOf(status, arrow);
            reopens |= status == ActivityStatus.Finished && chain > 1 && arrow.arrowType != ProgressArrowType.ActualDur;
            resumes |= status == ActivityStatus.Finished && chain == 2;
            if (chain == 0 || !arrowFilter.IsActArrowIncluded(i, arrow.IsRight))
              continue;
            offsets[chain] += arrow.workingTimeOffset;
            ends[chain] = arrow.x2;
          }
        }

        var pastStart = Math.Min(beforeDataDate, beforeAct.actualStartR);
        var pastFinish = Math.Min(beforeDataDate, beforeAct.actualFinishR);
        int duration;
        switch (status) {
          case ActivityStatus.Finished:
            // A reopened activity's arrows measure its new duration from nothing.
            duration = reopens ? 0 : cal.ToWorkingTime(pastFinish) - cal.ToWorkingTime(pastStart);
            break;
          default:
            duration = cal.ToWorkingTime(beforeRemFinishes[actId]) - cal.ToWorkingTime(beforeRemStarts[actId]);
            break;
        }
        duration += offsets[3];
        // An FF or SF predecessor holds the start its duration before the logical finish.
        var startFromFinish = status == ActivityStatus.Finished || isMilestone(actType) || logicalFinish == Int32.MinValue
          ? Int32.MinValue
          : cal.ToRealTimeStartForPotentialNegative(cal.ToWorkingTime(logicalFinish) - duration);
        var logic = Math.Max(logicalStart, startFromFinish);
        var logicAnchor = getShiftedLogicalStart(null, beforeDataDate, act, cal, -1, logic);
        int start, remStart = Int32.MaxValue, finishAnchor;
        switch (status) {
          case ActivityStatus.NotStarted:
            start = finishAnchor = shiftStart(cal, logicAnchor, offsets[1], ends[1]);
            break;
          case ActivityStatus.Started:
            start = shiftStart(cal, pastStart, offsets[1], ends[1]);
            remStart = finishAnchor = shiftStart(cal, logicAnchor, offsets[2], ends[2]);
            break;
          default:
            start = shiftStart(cal, pastStart, offsets[1], ends[1]);
            if (resumes)
              remStart = shiftStart(cal, pastFinish, offsets[2], ends[2]);
            finishAnchor = resumes ? remStart : start;
            break;
        }
        var finish = getAfterFinish(beforeAct, cal, finishAnchor, duration, 0, ends[3]);

        var dates = getActualizedDates(afterInputsOutputs, afterDataDate, actId, act, cal, new FSharpRef<int>(logic),
                                       new FSharpRef<int>(logicalFinish), start, remStart > afterDataDate ? remStart : Int32.MaxValue,
                                       finish, beforeDataDate);
        var segments = dates.Item6;
        actualStarts[actId] = dates.Item1;
        actualFinishes[actId] = dates.Item2;
        outputs.logicalStarts.rawArrayUnsafe[actId] = dates.Item3;
        outputs.remDurations.rawArrayUnsafe[actId] = dates.Item5;
        outputs.activitySegments.rawArrayUnsafe[actId] = segments;
        starts[actId] = dates.Item2 == Int32.MaxValue && segments.secondSegmentStart <= segments.extentFinish
          ? Math.Max(segments.extentStart, segments.secondSegmentStart)
          : start;
        finishes[actId] = finish;
        projectFinish = Math.Max(projectFinish, finish);

        // Logic holds the start of one not started, the remaining work of one started.
        var kind = status == ActivityStatus.NotStarted ? RelDrivingStateForwardPass.DrivingDirect
          : status == ActivityStatus.Started ? RelDrivingStateForwardPass.DrivingRetained : RelDrivingStateForwardPass.NotDriving;
        var held = status == ActivityStatus.NotStarted ? start : remStart;
        // The data date holds it where its logic lies in an earlier working minute.
        var logicHolds = kind != RelDrivingStateForwardPass.NotDriving && logic != Int32.MinValue &&
                         cal.ToWorkingTime(logic) >= cal.ToWorkingTime(beforeDataDate) && held >= logicAnchor;
        foreach (var pred in preds) {
          var candidate = candidates[pred.Id];
          var relType = correctRelTypeForPredType(typeOf(afterActs[pred.RelatedActId]), pred.RelType, actType);
          var drives = logicHolds && (toStart(relType)
            ? candidate == logicalStart && logicalStart == logic
            : candidate == logicalFinish && (isMilestone(actType) || startFromFinish == logic));
          var logical = drives ? kind : RelDrivingStateForwardPass.NotDriving;
          drivingStates[pred.Id] = new RelDrivingStatusForwardPass(logical, held == logicAnchor ? logical : RelDrivingStateForwardPass.NotDriving);
        }
      }
      outputs.projectFinish = projectFinish;
    }

    /// <summary>
    /// Marks what drives the target: the target activity (backwardPassTarget's, on the virtual
    /// network) or every activity finishing at the project finish, then, back from them, every
    /// relationship that drives its successor's logic (relDrivingStatesForwardPass) and its
    /// predecessor. A relationship that drives its successor's candidate start too lies on the
    /// longest path (DrivingLongestPath, else Driving); an activity reached through direct
    /// driving only is in direct mode (OnLongestPathDirect), else retained.
    /// </summary>
    internal static void backwardPass(Engine.BackwardPassTarget backwardPassTarget, Types.VirtualNetworkSnapshot network,
                                      BasicAnalysisSchedulingOutputs outputs) {
      var drives = outputs.backwardPassDrivesTarget.rawArrayUnsafe;
      var direct = outputs.backwardPassInDirectMode.rawArrayUnsafe;
      var relDrives = outputs.backwardPassOutput.rawArrayUnsafe;
      var relStatuses = outputs.relDrivingStatusesBackwardPass.rawArrayUnsafe;
      var states = outputs.relDrivingStatesForwardPass.rawArrayUnsafe;
      Array.Clear(drives);
      Array.Clear(direct);
      Array.Clear(relDrives);
      Array.Clear(relStatuses);
      var stack = new Stack<int>();

      void reach(int actId, bool isDirect) {
        if (drives[actId] && (direct[actId] || !isDirect))
          return;
        drives[actId] = true;
        direct[actId] = isDirect;
        stack.Push(actId);
      }

      if (backwardPassTarget is Engine.BackwardPassTarget.Activity target) {
        reach(network.network.activityVirtualIds.rawArrayUnsafe[target.Item], true);
      } else {
        foreach (var actId in network.activityIds) {
          var finish = outputs.actualFinishes.rawArrayUnsafe[actId];
          if ((finish < Int32.MaxValue ? finish : outputs.remEarlyFinishes.rawArrayUnsafe[actId]) == outputs.projectFinish)
            reach(actId, true);
        }
      }
      while (stack.Count > 0) {
        var actId = stack.Pop();
        foreach (var pred in network.GetPredecessors(actId)) {
          var state = states[pred.Id];
          if (state.LogicalStartState == RelDrivingStateForwardPass.NotDriving)
            continue;
          relDrives[pred.Id] = true;
          relStatuses[pred.Id] = state.CandidateStartState == RelDrivingStateForwardPass.NotDriving
            ? RelDrivingStatusBackwardPass.Driving
            : RelDrivingStatusBackwardPass.DrivingLongestPath;
          reach(pred.RelatedActId, direct[actId] && state.LogicalStartState == RelDrivingStateForwardPass.DrivingDirect);
        }
      }
      var longest = outputs.actLongestPathStatuses.rawArrayUnsafe;
      for (var i = 0; i < longest.Length; i++) {
        longest[i] = !drives[i] ? ActLongestPathStatus.NotOnLongestPath
          : direct[i] ? ActLongestPathStatus.OnLongestPathDirect : ActLongestPathStatus.OnLongestPathRetained;
      }
    }

    #endregion
  }
}
