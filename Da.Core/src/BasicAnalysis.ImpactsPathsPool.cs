using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using Controls;
using Da.Shared;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Da.Arrows.Core;

namespace Da.Core {

  public static partial class BasicAnalysis {

    #region Arrow impacts and driving paths

    /// <summary>The flags come in the reverse order of the fields.</summary>
    internal partial class ArrowFilter {
      internal ArrowFilter(HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows, bool includeConnectedLefts,
                           bool includeConnectedRights, bool includeParallelLefts, bool includeParallelRights) {
        (this.connectedActArrows, this.connectedRelArrows) = (connectedActArrows, connectedRelArrows);
        (this.includeConnectedRights, this.includeParallelRights) = (includeConnectedRights, includeParallelRights);
        (this.includeConnectedLefts, this.includeParallelLefts) = (includeConnectedLefts, includeParallelLefts);
      }
    }

    /// <summary>
    /// The arrows connected to arrowId: itself and every arrow upstream of it in halfStep's
    /// network, whose moves reach it through logic. From an activity's finish side (where its
    /// duration arrows lie) the walk takes all the activity's arrows and, unless it had finished
    /// at the period start, all its predecessors; from its start side only its start arrows and
    /// its FS and SS predecessors, none where its start is fixed: an actual start at the period
    /// start, or before the period start's data date in actualStarts (a start side with
    /// skippedPreds). A relationship's arrows come with it, and the walk goes on to its
    /// predecessor's finish (FS, FF) or start (SS, SF; a lead hands on its start).
    /// </summary>
    internal static void findConnectedProgressArrowsInternal(VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                                             VirtualScheduleInputsOutputs halfStepInputsOutputs,
                                                             TypedIndexArray<int> actualStarts, Stack<int> relStack,
                                                             Dictionary<int, ActivitySide> visitedActSides,
                                                             HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows,
                                                             ProgressArrows arrows, ArrowId arrowId) {
      var network = halfStepInputsOutputs.Network;
      var acts = halfStepInputsOutputs.Activities;
      var startActs = periodStartInputsOutputs.Activities;
      var lookup = arrows.lookup;
      relStack.Clear();
      visitedActSides.Clear();

      void addRel(int relId) {
        if (lookup.RelationshipLookup.TryGetValue(relId, out var run)) {
          for (var i = run.startIdx; i < run.startIdx + run.count; i++)
            connectedRelArrows.Add(i);
        }
        relStack.Push(relId);
      }

      void visit(int actId, bool finish) {
        if (visitedActSides.TryGetValue(actId, out var side) && (side.IsFinish || !finish))
          return;
        var startFixed = startActs[actId].actualStartR < Int32.MaxValue ||
                         actualStarts.rawArrayUnsafe[actId] < periodStartInputsOutputs.DataDate;
        visitedActSides[actId] = finish ? ActivitySide.Finish : ActivitySide.NewStart(startFixed);
        if (lookup.ActivityLookup.TryGetValue(actId, out var run)) {
          for (var i = run.startIdx; i < run.startIdx + run.count; i++) {
            if (finish || arrows.activityArrows.rawArrayUnsafe[i].Category.Equals(ProgressArrowCategory.Start))
              connectedActArrows.Add(i);
          }
        }
        if (finish ? startActs[actId].actualFinishR < Int32.MaxValue : startFixed)
          return;
        foreach (var pred in network.GetPredecessors(actId)) {
          if (finish || toStart(correctRelTypeForPredType(typeOf(acts[pred.RelatedActId]), pred.RelType, typeOf(acts[actId]))))
            addRel(pred.Id);
        }
      }

      if (arrowId.IsRelArrow) {
        connectedRelArrows.Add(arrowId.Item);
        addRel(arrows.relationshipArrows.rawArrayUnsafe[arrowId.Item].relId);
      } else {
        var arrow = arrows.activityArrows.rawArrayUnsafe[arrowId.Item];
        connectedActArrows.Add(arrowId.Item);
        visit(arrow.actId, arrow.Category.Equals(ProgressArrowCategory.Dur));
      }
      while (relStack.Count > 0) {
        var rel = network.network.predRels.rawArrayUnsafe[relStack.Pop()];
        var relType = correctRelTypeForPredType(typeOf(acts[rel.predActId]), rel.relType, typeOf(acts[rel.succActId]));
        visit(rel.predActId, fromFinish(relType) && !isLead(network.network, halfStepInputsOutputs.Lags, rel.predActId));
      }
    }

    /// <summary>
    /// Whether the arrow drives the target in the impact schedule, and the target finish it
    /// drives there: forward from the arrow (from its activity's start for a start arrow, its
    /// finish for a duration arrow; from a driving relationship into its successor) along the
    /// relationships the backward pass found driving (backwardPassOutput), to the target activity
    /// or one finishing at the project finish. The activities and relationships on the way keep
    /// the latest target finish an arrow drives through them (an activity's start only where the
    /// walk moved it whole).
    /// </summary>
    internal static FSharpValueOption<Tuple<int>> recordArrowDrivingInfo(
      Types.VirtualNetworkSnapshot network, FSharpValueOption<int> targetActivityId, TypedIndexArray<int> remEarlyFinishes,
      TypedIndexArray<int> actualFinishes, TypedIndexArray<bool> backwardPassOutput, int projectFinish, Stack<int> actStack,
      Stack<int> relStack, HashSet<int> visitedActs, HashSet<int> visitedActs2, HashSet<int> visitedRels,
      List<int> drivenProjectFinishActs, List<int> sourceActs,
      TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish, TypedIndexArray<int> relLatestDrivenTargetFinish,
      ProgressArrows arrows, ArrowId arrowId) {
      var relDrives = backwardPassOutput.rawArrayUnsafe;
      visitedActs.Clear();
      visitedActs2.Clear();
      visitedRels.Clear();
      actStack.Clear();
      drivenProjectFinishActs.Clear();
      sourceActs.Clear();

      int finishOf(int actId) {
        var finish = actualFinishes.rawArrayUnsafe[actId];
        return finish < Int32.MaxValue ? finish : remEarlyFinishes.rawArrayUnsafe[actId];
      }

      // The walk moves activities whole, or only their finish (a duration arrow's, one reached
      // through its FF or SF predecessor), which reaches only the successors it leaves: FS, FF.
      // The stack and the visited set hold activity * 2 + 1 for whole, + 0 for the finish only.
      if (arrowId.IsRelArrow) {
        var relId = arrows.relationshipArrows.rawArrayUnsafe[arrowId.Item].relId;
        if (!relDrives[relId])
          return FSharpValueOption<Tuple<int>>.ValueNone;
        var rel = network.network.predRels.rawArrayUnsafe[relId];
        visitedRels.Add(relId);
        sourceActs.Add(rel.succActId);
        actStack.Push(rel.succActId * 2 + (toStart(rel.relType) ? 1 : 0));
      } else {
        var arrow = arrows.activityArrows.rawArrayUnsafe[arrowId.Item];
        sourceActs.Add(arrow.actId);
        actStack.Push(arrow.actId * 2 + (arrow.Category.Equals(ProgressArrowCategory.Start) ? 1 : 0));
      }
      while (actStack.Count > 0) {
        var visit = actStack.Pop();
        if (!visitedActs.Add(visit))
          continue;
        var actId = visit >> 1;
        var isTarget = targetActivityId.IsSome ? actId == targetActivityId.Item : finishOf(actId) == projectFinish;
        if (isTarget && visitedActs2.Add(actId))
          drivenProjectFinishActs.Add(actId);
        foreach (var succ in network.GetSuccessors(actId)) {
          if (relDrives[succ.Id] && ((visit & 1) == 1 || fromFinish(succ.RelType))) {
            visitedRels.Add(succ.Id);
            actStack.Push(succ.RelatedActId * 2 + (toStart(succ.RelType) ? 1 : 0));
          }
        }
      }
      if (drivenProjectFinishActs.Count == 0)
        return FSharpValueOption<Tuple<int>>.ValueNone;

      var drivenTargetFinish = targetActivityId.IsSome ? finishOf(targetActivityId.Item) : projectFinish;
      foreach (var visit in visitedActs) {
        var latest = actLatestDrivenTargetFinish.rawArrayUnsafe[visit >> 1];
        actLatestDrivenTargetFinish.rawArrayUnsafe[visit >> 1] = new ActDrivenTargetFinish(
          (visit & 1) == 1 ? Math.Max(latest.start, drivenTargetFinish) : latest.start, Math.Max(latest.finish, drivenTargetFinish));
      }
      foreach (var relId in visitedRels)
        relLatestDrivenTargetFinish.rawArrayUnsafe[relId] = Math.Max(relLatestDrivenTargetFinish.rawArrayUnsafe[relId], drivenTargetFinish);
      return FSharpValueOption<Tuple<int>>.NewValueSome(Tuple.Create(drivenTargetFinish));
    }

    /// <summary>
    /// An arrow's impact on the target finish. An excluded arrow has none (wasExcluded). A period
    /// whose target finish slipped or held (forward sweep) weighs its right arrows, the delays;
    /// one that gained weighs its left arrows: an arrow the other way round has no impact. The
    /// others are scheduled with their connected arrows (computeArrowImpact).
    /// </summary>
    internal static ArrowImpact getArrowImpact(Engine.BackwardPassTarget backwardPassTarget,
                                               VirtualScheduleInputsOutputs periodStartInputsOutputs,
                                               VirtualScheduleInputsOutputs halfStepInputsOutputs, ProgressArrows arrows,
                                               HashSet<ArrowId> excludedArrows, FSharpValueOption<int> virtTargetFinish,
                                               BasicAnalysisSchedulingOutputs scheduledActualVsRem, ArrowFilter sourceArrowFilter,
                                               BasicAnalysisSchedulingOutputs impacts,
                                               TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish,
                                               TypedIndexArray<int> relLatestDrivenTargetFinish, bool forwardSweep,
                                               HashSet<int> connectedActArrows, HashSet<int> connectedRelArrows,
                                               ArrowFilter allConnectedFilter, Dictionary<int, ActivitySide> visitedActSides,
                                               Stack<int> actStack, Stack<int> relStack, HashSet<int> visitedActs,
                                               HashSet<int> visitedActs2, HashSet<int> visitedRels, List<int> drivenProjectFinishActs,
                                               List<int> sourceActs, int originalTargetFinish, int targetFinish, ArrowId arrowId) {
      if (excludedArrows.Contains(arrowId))
        return new ArrowImpact(ArrowImpactfulness.NonImpactful, IntCoordinateInterval.Empty, true);
      var isRight = arrowId.IsRelArrow
        ? arrows.relationshipArrows.rawArrayUnsafe[arrowId.Item].IsRight
        : arrows.activityArrows.rawArrayUnsafe[arrowId.Item].IsRight;
      if (isRight != forwardSweep)
        return new ArrowImpact(ArrowImpactfulness.NonImpactful, IntCoordinateInterval.Empty, false);
      return computeArrowImpact(backwardPassTarget, periodStartInputsOutputs, halfStepInputsOutputs, arrows, virtTargetFinish,
                                scheduledActualVsRem, sourceArrowFilter, impacts, actLatestDrivenTargetFinish,
                                relLatestDrivenTargetFinish, forwardSweep, connectedActArrows, connectedRelArrows, allConnectedFilter,
                                visitedActSides, actStack, relStack, visitedActs, visitedActs2, visitedRels, drivenProjectFinishActs,
                                sourceActs, arrowId, originalTargetFinish, targetFinish);
    }

    /// <summary>
    /// The driving paths of the period, back from the target along the relationships the
    /// backward pass found driving (backwardPassOutput; of scheduledActualVsRem or
    /// scheduledForwardPass, whichever it is), no further than the activities still unfinished
    /// at the period start. A path runs back from a sink (the target activity, or an activity
    /// driving the target through no driving successor) through, at each activity, the
    /// predecessor whose relationship carries the latest target finish an arrow drove (then the
    /// longest path, then by label); every other driving predecessor starts a path of its own
    /// that ends at that activity (duplicateLastAct). A path that reaches an activity of an
    /// earlier path stops there (duplicateFirstAct). Each path lists its activities and the
    /// relationships between them in logic order, its relationships' and activities' arrows,
    /// and the latest target finish its arrows drove (the schedule's target finish where none
    /// did). The activities, relationships and arrows of all paths lie in three rented buffers.
    /// </summary>
    internal static Tuple<BasicAnalysisPath[], int[], int[], ArrowId[]> identifyPaths<a>(
      IBasicAnalysisPool pool, Types.UnifiedSchedule<a> unifiedSchedule, Types.VirtualNetworkSnapshot network,
      VirtualScheduleInputsOutputs periodStartInputsOutputs, BasicAnalysisSchedulingOutputs scheduledForwardPass,
      BasicAnalysisSchedulingOutputs scheduledActualVsRem, FSharpValueOption<int> virtTargetFinish, ProgressArrows arrows,
      TypedIndexArray<ActDrivenTargetFinish> actLatestDrivenTargetFinish, TypedIndexArray<int> relLatestDrivenTargetFinish,
      TypedIndexArray<bool> backwardPassOutput, TypedIndexArray<RelDrivingStatusBackwardPass> relDrivingStatusesBackwardPass) {
      var schedule = backwardPassOutput == scheduledActualVsRem.backwardPassOutput ? scheduledActualVsRem : scheduledForwardPass;
      var relDrives = backwardPassOutput.rawArrayUnsafe;
      var predRels = network.network.predRels.rawArrayUnsafe;
      var startActs = periodStartInputsOutputs.Activities;
      var labels = new Dictionary<int, string>();
      string label(int actId) => labels.TryGetValue(actId, out var l) ? l : labels[actId] = getVirtActLabel(unifiedSchedule, network, actId);
      bool inPeriod(int actId) => startActs[actId].actualFinishR >= periodStartInputsOutputs.DataDate;

      int[] drivingPreds(int actId) {
        var rels = new List<int>();
        foreach (var pred in network.GetPredecessors(actId)) {
          if (relDrives[pred.Id] && inPeriod(pred.RelatedActId))
            rels.Add(pred.Id);
        }
        return rels.OrderByDescending(r => relLatestDrivenTargetFinish.rawArrayUnsafe[r])
                   .ThenByDescending(r => relDrivingStatusesBackwardPass.rawArrayUnsafe[r] == RelDrivingStatusBackwardPass.DrivingLongestPath)
                   .ThenBy(r => label(predRels[r].predActId), StringComparer.Ordinal).ToArray();
      }

      var sinks = new List<int>();
      if (virtTargetFinish.IsSome) {
        sinks.Add(virtTargetFinish.Item);
      } else {
        foreach (var actId in network.activityIds) {
          var hasDrivingSucc = false;
          foreach (var succ in network.GetSuccessors(actId))
            hasDrivingSucc |= relDrives[succ.Id];
          if (schedule.backwardPassDrivesTarget.rawArrayUnsafe[actId] && inPeriod(actId) && !hasDrivingSucc)
            sinks.Add(actId);
        }
        sinks.Sort((x, y) => string.CompareOrdinal(label(x), label(y)));
      }

      // Each path back: its last activity, and the driving relationship into it where it is a branch.
      var pending = new Queue<(int act, int rel)>(sinks.Select(s => (s, -1)));
      var onPath = new HashSet<int>();
      var found = new List<(List<int> acts, List<int> rels, bool duplicateFirst, bool duplicateLast)>();
      while (pending.Count > 0) {
        var (last, viaRel) = pending.Dequeue();
        if (viaRel < 0 && onPath.Contains(last))
          continue;
        var acts = new List<int> { last };
        var rels = new List<int>();
        var duplicateFirst = false;
        var current = last;
        if (viaRel >= 0) {
          rels.Add(viaRel);
          current = predRels[viaRel].predActId;
          acts.Add(current);
          duplicateFirst = onPath.Contains(current);
        }
        while (!duplicateFirst) {
          var preds = drivingPreds(current);
          if (preds.Length == 0)
            break;
          foreach (var branch in preds.Skip(1))
            pending.Enqueue((current, branch));
          rels.Add(preds[0]);
          current = predRels[preds[0]].predActId;
          acts.Add(current);
          duplicateFirst = onPath.Contains(current);
        }
        onPath.UnionWith(acts);
        acts.Reverse();
        rels.Reverse();
        found.Add((acts, rels, duplicateFirst, viaRel >= 0));
      }

      var arrowsOf = found.Select(path => {
        var ids = new List<ArrowId>();
        for (var i = 0; i < path.acts.Count; i++) {
          if (i > 0 && arrows.lookup.RelationshipLookup.TryGetValue(path.rels[i - 1], out var relRun))
            ids.AddRange(Enumerable.Range(relRun.startIdx, relRun.count).Select(ArrowId.NewRelArrow));
          if (arrows.lookup.ActivityLookup.TryGetValue(path.acts[i], out var actRun))
            ids.AddRange(Enumerable.Range(actRun.startIdx, actRun.count).Select(ArrowId.NewActArrow));
        }
        return ids;
      }).ToList();

      var actBuf = pool.RentActIdArray(Math.Max(1, found.Sum(p => p.acts.Count)));
      var relBuf = pool.RentRelIdArray(Math.Max(1, found.Sum(p => p.rels.Count)));
      var arrowBuf = pool.RentArrowIdArray(Math.Max(1, arrowsOf.Sum(ids => ids.Count)));
      var paths = new BasicAnalysisPath[found.Count];
      int actOffset = 0, relOffset = 0, arrowOffset = 0;
      for (var p = 0; p < found.Count; p++) {
        var (acts, rels, duplicateFirst, duplicateLast) = found[p];
        var drivenTargetFinish = Int32.MinValue;
        foreach (var actId in acts) {
          var latest = actLatestDrivenTargetFinish.rawArrayUnsafe[actId];
          drivenTargetFinish = Math.Max(drivenTargetFinish, Math.Max(latest.start, latest.finish));
        }
        foreach (var relId in rels)
          drivenTargetFinish = Math.Max(drivenTargetFinish, relLatestDrivenTargetFinish.rawArrayUnsafe[relId]);
        if (drivenTargetFinish == Int32.MinValue)
          drivenTargetFinish = schedule.GetTargetFinish(virtTargetFinish);
        acts.CopyTo(actBuf, actOffset);
        rels.CopyTo(relBuf, relOffset);
        arrowsOf[p].CopyTo(arrowBuf, arrowOffset);
        paths[p] = new BasicAnalysisPath(p, drivenTargetFinish, duplicateFirst, duplicateLast,
                                         new ReadOnlyMemory<int>(actBuf, actOffset, acts.Count),
                                         new ReadOnlyMemory<int>(relBuf, relOffset, rels.Count),
                                         new ReadOnlyMemory<ArrowId>(arrowBuf, arrowOffset, arrowsOf[p].Count));
        (actOffset, relOffset, arrowOffset) = (actOffset + acts.Count, relOffset + rels.Count, arrowOffset + arrowsOf[p].Count);
      }
      return Tuple.Create(paths, actBuf, relBuf, arrowBuf);
    }

    #endregion

    #region Pool

    /// <summary>
    /// Hands out the schedules and arrays of a dataset's analyses (from ArrayPool's shared pools)
    /// and takes them back. A rent belongs to the current generation, or, while one is open
    /// (StartNewGeneration), to the new one; committing it returns the old generation's rents
    /// (ClearOldGen) or keeps them (MergeNewGenWithOld), cancelling it returns its own. Return
    /// refuses what the pool did not hand out or already has back; TryReturn ignores it.
    /// </summary>
    public partial class BasicAnalysisPool {
      public BasicAnalysisPool(int numActs, int numRels) {
        (this.numActs, this.numRels, lockObj) = (numActs, numRels, new object());
        outputsPool = new Dictionary<ValueTuple<int, int>, Stack<BasicAnalysisSchedulingOutputs>>();
        (currentGenRents, newGenRents) = (new HashSet<object>(), new HashSet<object>());
      }

      T rent<T>(T item) where T : class {
        lock (lockObj)
          (hasNewGen ? newGenRents : currentGenRents).Add(item);
        return item;
      }

      void giveBack(object item, bool strict) {
        lock (lockObj) {
          if (currentGenRents.Remove(item) || newGenRents.Remove(item))
            returnRents(new HashSet<object> { item });
          else if (strict)
            throw new InvalidOperationException("The pool has not handed this out, or has it back already.");
        }
      }

      internal void CommitNewGeneration(BasicAnalysisPoolGenerationCommitMode mode) {
        lock (lockObj) {
          if (!hasNewGen)
            return;
          if (mode.IsClearOldGen) {
            returnRents(currentGenRents);
            (currentGenRents, newGenRents) = (newGenRents, currentGenRents);
          } else {
            currentGenRents.UnionWith(newGenRents);
          }
          newGenRents.Clear();
          hasNewGen = false;
        }
      }

      internal void CancelNewGeneration() {
        lock (lockObj) {
          if (!hasNewGen)
            return;
          returnRents(newGenRents);
          newGenRents.Clear();
          hasNewGen = false;
        }
      }

      public IBasicAnalysisPoolGeneration StartNewGeneration() {
        lock (lockObj) {
          if (hasNewGen)
            throw new InvalidOperationException("A new generation is open already.");
          hasNewGen = true;
        }
        return new PoolGeneration { pool = this };
      }

      public BasicAnalysisSchedulingOutputs RentOutputs(int numActArrows, int numRelArrows) {
        BasicAnalysisSchedulingOutputs outputs = null;
        lock (lockObj) {
          if (outputsPool.TryGetValue(new ValueTuple<int, int>(numActArrows, numRelArrows), out var stack) && stack.Count > 0)
            outputs = stack.Pop();
        }
        return rent(outputs ?? new BasicAnalysisSchedulingOutputs(this, numActs, numRels, numActArrows, numRelArrows));
      }

      public int[] RentActIdArray(int minLength) => rent(ArrayPool<int>.Shared.Rent(minLength));
      public int[] RentRelIdArray(int minLength) => rent(ArrayPool<int>.Shared.Rent(minLength));
      public ArrowId[] RentArrowIdArray(int minLength) => rent(ArrayPool<ArrowId>.Shared.Rent(minLength));
      Arrow[] global::UtilFsCandidates.IArrayPool<Arrow>.Rent(int minimumLength) => rent(ArrayPool<Arrow>.Shared.Rent(minimumLength));
      PathInfo[] global::UtilFsCandidates.IArrayPool<PathInfo>.Rent(int minimumLength) => rent(ArrayPool<PathInfo>.Shared.Rent(minimumLength));
      ActivityRowDetailInfo[] global::UtilFsCandidates.IArrayPool<ActivityRowDetailInfo>.Rent(int minimumLength) =>
        rent(ArrayPool<ActivityRowDetailInfo>.Shared.Rent(minimumLength));
      int[] global::UtilFsCandidates.IArrayPool<int>.Rent(int minimumLength) => rent(ArrayPool<int>.Shared.Rent(minimumLength));
      GanttRowDirectoryInfo[] global::UtilFsCandidates.IArrayPool<GanttRowDirectoryInfo>.Rent(int minimumLength) =>
        rent(ArrayPool<GanttRowDirectoryInfo>.Shared.Rent(minimumLength));

      public void ReturnOutputs(BasicAnalysisSchedulingOutputs outputs) => giveBack(outputs, true);
      public void ReturnActIdArray(int[] array) => giveBack(array, true);
      public void ReturnRelIdArray(int[] array) => giveBack(array, true);
      public void ReturnArrowIdArray(ArrowId[] array) => giveBack(array, true);
      public void TryReturnOutputs(BasicAnalysisSchedulingOutputs outputs) => giveBack(outputs, false);
      public void TryReturnActIdArray(int[] array) => giveBack(array, false);
      public void TryReturnRelIdArray(int[] array) => giveBack(array, false);
      public void TryReturnArrowIdArray(ArrowId[] array) => giveBack(array, false);
      public void TryReturn(GanttRowDirectoryInfo[] array) => giveBack(array, false);
      public void TryReturn(int[] array) => giveBack(array, false);
      public void TryReturn(ActivityRowDetailInfo[] array) => giveBack(array, false);
      public void TryReturn(PathInfo[] array) => giveBack(array, false);
      public void TryReturn(Arrow[] array) => giveBack(array, false);

      public bool HasOutstandingRents {
        get {
          lock (lockObj)
            return currentGenRents.Count + newGenRents.Count > 0;
        }
      }
    }

    #endregion
  }
}
