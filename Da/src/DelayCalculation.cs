/*
 * Builds a unified, cross-snapshot view of schedules and groups snapshots for structural analysis.
 * Calendars, calendar versions, WBS nodes, activities and relationships get dense global ids. The
 * caller owns the dictionaries, arrays and FSharpRef counters; the helpers fill them in place as
 * each schedule is visited. The structure pass walks the snapshot diffs and grows one
 * activity/relationship set until adding a diff creates a cycle. At that point it closes a batch
 * with a topological order, analyzes all batches in parallel, and maps every snapshot index to the
 * structure of its batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSharp.Collections.ParallelSeq;
using UtilFs.Collections;
using static UtilFs.General;
using static UtilFs.Collections.Array;

namespace Da;

/// <summary>
/// Delay calculation module with analysis functions.
/// </summary>
public static partial class DelayCalculation
{
    /// <summary>
    /// Returns the first calendar whose Name equals "NO WORK HOURS" under C#'s ordinal string
    /// comparison, so a different casing or extra spaces do not match.
    /// </summary>
    public static FSharpValueOption<Drarotro.Calendar> tryFindCalendarWithNoWorkHours(Drarotro.Schedule schedule)
    {
        return tryFindv(FuncConvert.FromFunc<Drarotro.Calendar, bool>(cal => cal.Name == "NO WORK HOURS"), schedule.Calendars.rawArrayUnsafe);
    }

    /// <summary>
    /// Analyzes structure of dataset snapshots in parallel using topological sort and cycle detection.
    /// </summary>
    public static ScheduleCaching.StructureAnalyzedDataset analyzeStructureOfDataset(
        System.Threading.CancellationToken token,
        FSharpFunc<int, Unit> reportPercent,
        ScheduleCaching.DiffedDataset dataset)
    {
        // This pass reports progress only from 0 to 80 percent; the rest of the range is left to
        // analyzeIterBatch, which receives the same reportPercent callback.
        double REPORT_PERCENT_MAX = 80;
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        reportPercent.Invoke(0);

        var net = dataset.unified.schedule.network;

        // This stack and the per-activity visit states are scratch space that hasCycle and
        // topoSortInstances share across every iteration, so those calls must run one after
        // another, never concurrently.
        var visitStates = new System.Collections.Generic.Stack<int>();
        var visitStateByActGlobalId = new TypedIndexArray<ScheduleCaching.VisitState>(new ScheduleCaching.VisitState[net.numActivities]);

        var wbsNodes = dataset.unified.schedule.wbs.nodes;
        var snapshots = dataset.unified.snapshots;

        // The structure's activities and relationships, from snapshot 0's on. The flags are copied
        // because the loop changes them in place, and snapshot 0's own arrays must stay unchanged.
        var actInStructureByActGlobalId0 = snapshots.rawArrayUnsafe[0].activityExists;
        var actInStructureByActGlobalId = new TypedIndexArray<bool>(new bool[actInStructureByActGlobalId0.rawArrayUnsafe.Length]);
        System.Array.Copy(actInStructureByActGlobalId0.rawArrayUnsafe, actInStructureByActGlobalId.rawArrayUnsafe, actInStructureByActGlobalId.rawArrayUnsafe.Length);

        var relInStructureByRelGlobalId0 = snapshots.rawArrayUnsafe[0].relationshipExists;
        var relInStructureByRelGlobalId = new TypedIndexArray<bool>(new bool[relInStructureByRelGlobalId0.rawArrayUnsafe.Length]);
        System.Array.Copy(relInStructureByRelGlobalId0.rawArrayUnsafe, relInStructureByRelGlobalId.rawArrayUnsafe, relInStructureByRelGlobalId.rawArrayUnsafe.Length);

        // Before each non-empty diff is applied, the working flags are copied here, so these hold
        // the structure of the batch as it stood before that diff.
        var prevActInStructureByActGlobalId = new TypedIndexArray<bool>(new bool[actInStructureByActGlobalId.rawArrayUnsafe.Length]);
        var prevRelInStructureByRelGlobalId = new TypedIndexArray<bool>(new bool[relInStructureByRelGlobalId.rawArrayUnsafe.Length]);

        // Each entry is (index of the batch's first snapshot, topological order of its activities,
        // optional treeified schedule).
        var batches = new System.Collections.Generic.List<Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>>>();
        int snapshotId = 0;

        // Trees are built during this pass only for networks of at most 4000 activities; larger
        // ones store ValueNone instead.
        var treefyNotDeferred = net.numActivities <= 4000;

        // These timers feed only the Verbose log after the loop: sw1 times applying additions, sw2
        // times flag copies, sw3 cycle checks, sw4 tree building and sw5 topological sorts.
        var sw0 = new Stopwatch();
        var sw1 = new Stopwatch();
        var sw2 = new Stopwatch();
        var sw3 = new Stopwatch();
        var sw4 = new Stopwatch();
        var sw5 = new Stopwatch();

        sw0.Start();

        var prevsd = dataset.diffs;

        int snapIndex = 0;
        while (snapIndex <= prevsd.rawArrayUnsafe.Length - 1)
        {
            // With 3 diffs, the loop reports 0, 20 and 40 percent (snapIndex / 4 * 80, floored),
            // and the call after the loop reports 60.
            var prog = (double)snapIndex / (prevsd.rawArrayUnsafe.Length + 1) * REPORT_PERCENT_MAX;
            reportPercent.Invoke((int)Math.Floor(prog));

            var sd = dataset.diffs.rawArrayUnsafe[snapIndex * 1];
            token.ThrowIfCancellationRequested();

            // An empty diff leaves the working flags as they are, so the current batch simply
            // extends over this snapshot.
            if (sd.changes.Length == 0)
            {
                // This snapshot is unchanged from the last snapshot.
            }
            else
            {
                sw2.Start();
                // These copies must run before the additions, because the prev arrays are what the
                // batch is closed with if the additions create a cycle.
                System.Array.Copy(actInStructureByActGlobalId.rawArrayUnsafe, prevActInStructureByActGlobalId.rawArrayUnsafe, actInStructureByActGlobalId.rawArrayUnsafe.Length);
                System.Array.Copy(relInStructureByRelGlobalId.rawArrayUnsafe, prevRelInStructureByRelGlobalId.rawArrayUnsafe, relInStructureByRelGlobalId.rawArrayUnsafe.Length);
                sw2.Stop();

                sw1.Start();
                var batchesArr = sd.changes;
                for (int i = 0; i < batchesArr.Length; i++)
                {
                    // Every change batch in the diff is merged into the working flags, so the
                    // structure is the union of everything seen since the batch began.
                    ScheduleStructure.applyBatchAdditions(batchesArr[i], actInStructureByActGlobalId, relInStructureByRelGlobalId);
                }
                sw1.Stop();

                sw3.Start();
                // A cycle in the union means this diff cannot join the current batch. The batch is
                // closed at the previous snapshot and a new one begins here. With no cycle, the
                // union is kept and the loop moves on.
                if (hasCycle(net, visitStates, visitStateByActGlobalId, relInStructureByRelGlobalId))
                {
                    sw3.Stop();

                    sw5.Start();
                    // The sort uses the relationship flags from before this diff, because the
                    // union that includes this diff has just been found to contain a cycle.
                    var structureTopologicalOrder = topoSortInstances(net, visitStates, visitStateByActGlobalId, prevRelInStructureByRelGlobalId);
                    sw5.Stop();

                    FSharpValueOption<Trees.TreeifiedSchedule> treeifiedNow;

                    if (treefyNotDeferred)
                    {
                        // Activities are placed in the WBS by the assignment in the batch's first
                        // snapshot, not the last.
                        var nodeGlobalIdByActGlobalId = snapshots.rawArrayUnsafe[snapshotId].activityWbsNode;

                        sw4.Start();
                        var treeifiedSchedule = Trees.getTreefiedSchedule(
                            getGlobalIdsSortedByNodeId(wbsNodes, nodeGlobalIdByActGlobalId), structureTopologicalOrder, prevActInStructureByActGlobalId,
                            prevRelInStructureByRelGlobalId, net);
                        sw4.Stop();

                        treeifiedNow = FSharpValueOption<Trees.TreeifiedSchedule>.NewValueSome(treeifiedSchedule);
                    }
                    else
                    {
                        treeifiedNow = FSharpValueOption<Trees.TreeifiedSchedule>.ValueNone;
                    }

                    // snapshotId is still the first snapshot of the batch being closed at this
                    // point; it is advanced only after the flags are reset.
                    batches.Add(new Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>>(
                        snapshotId, structureTopologicalOrder, treeifiedNow));

                    sw2.Start();
                    // Resets the working flags to this snapshot's own activities and relationships,
                    // so the new batch does not carry changes from the batch just closed.
                    System.Array.Copy(sd.after.activityExists.rawArrayUnsafe, actInStructureByActGlobalId.rawArrayUnsafe, actInStructureByActGlobalId.rawArrayUnsafe.Length);
                    System.Array.Copy(sd.after.relationshipExists.rawArrayUnsafe, relInStructureByRelGlobalId.rawArrayUnsafe, relInStructureByRelGlobalId.rawArrayUnsafe.Length);
                    sw2.Stop();

                    // The next batch starts at this diff's after snapshot, whose projectId is its
                    // index (snapIndex + 1).
                    snapshotId = sd.after.projectId;
                }
                else
                {
                    sw3.Stop();
                }
            }

            snapIndex++;
        }

        sw0.Stop();

        Serilog.Log.Verbose(
            "total = {tot}, ba = {ba}, copy = {copy}, treeify = {treeify}, cycle = {cycle}, topo = {topo}",
            sw0.ElapsedMilliseconds, sw1.ElapsedMilliseconds, sw2.ElapsedMilliseconds,
            sw4.ElapsedMilliseconds, sw3.ElapsedMilliseconds, sw5.ElapsedMilliseconds);

        // Reports n/(n+1) of 80 percent for n diffs, matching the next value the loop would have
        // reported.
        reportPercent.Invoke((int)((double)prevsd.rawArrayUnsafe.Length / (prevsd.rawArrayUnsafe.Length + 1) * REPORT_PERCENT_MAX));

        // The last open batch is always closed here with the full accumulated flags, so batches,
        // and later oldIdx, hold at least one entry.
        var structureTopologicalOrder99 = topoSortInstances(
            net, visitStates, visitStateByActGlobalId, relInStructureByRelGlobalId);

        FSharpValueOption<Trees.TreeifiedSchedule> treeifiedNow99;
        if (treefyNotDeferred)
        {
            var nodeGlobalIdByActGlobalId = snapshots.rawArrayUnsafe[snapshotId].activityWbsNode;
            treeifiedNow99 = FSharpValueOption<Trees.TreeifiedSchedule>.NewValueSome(
                Trees.getTreefiedSchedule(
                    getGlobalIdsSortedByNodeId(wbsNodes, nodeGlobalIdByActGlobalId), structureTopologicalOrder99, actInStructureByActGlobalId,
                    relInStructureByRelGlobalId, net));
        }
        else
        {
            treeifiedNow99 = FSharpValueOption<Trees.TreeifiedSchedule>.ValueNone;
        }

        batches.Add(new Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>>(
            snapshotId, structureTopologicalOrder99, treeifiedNow99));

        reportPercent.Invoke((int)REPORT_PERCENT_MAX);

        // rawSnaps is seeded one batch at a time before the parallel stage, where each batch marks
        // itself done under a lock.
        var rawSnaps = new System.Collections.Generic.Dictionary<int, double>();
        // Seeding runs sequentially over all batches before any parallel work starts, so every
        // batch has an entry in rawSnaps before analyzeIterBatch runs.
        SeqModule.IterateIndexed(
            FuncConvert.FromAction<int, Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>>>(
                (index, batchTuple) => new InitPercentComplete(rawSnaps).Invoke(index, batchTuple)),
            batches);

        // ordered keeps results in batch order, so result i belongs to batches[i];
        // withCancellation stops the parallel work when the token is cancelled.
        var orderedBatches = PSeqModule.ordered(batches);
        var cancellableBatches = PSeqModule.withCancellation(token, orderedBatches);
        // Each batch receives its end snapshot index (exclusive): the next batch's first snapshot,
        // or the total snapshot count for the last batch. With batches starting at 0, 3 and 7 and
        // 10 snapshots, the ends are 3, 7 and 10.
        var iterBatches = PSeqModule.mapi(
            FuncConvert.FromFunc<int, Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>>, ScheduleStructure.Structure>(
                (index, batchTuple) => analyzeIterBatch(reportPercent, dataset, net, rawSnaps, index,
                    index + 1 < batches.Count ? batches[index + 1].Item1 : snapshots.rawArrayUnsafe.Length, batchTuple)),
            cancellableBatches);

        // Converting to an array forces the whole parallel sequence to run here.
        var oldIdx = new TypedIndexArray<ScheduleStructure.Structure>(SeqModule.ToArray<ScheduleStructure.Structure>(iterBatches));
        var newIdx = new TypedIndexArray<ScheduleStructure.Structure>(new ScheduleStructure.Structure[snapshots.rawArrayUnsafe.Length]);

        var iBatch = 0;
        // Every batch except the last fills snapshots from its iSnapFrom up to one before the next
        // batch's iSnapFrom. With starts 0, 3, 7 this assigns snapshots 0 to 2 and 3 to 6. The
        // result relies on iSnapFrom ascending with batch order.
        while (iBatch <= oldIdx.rawArrayUnsafe.Length - 2)
        {
            var batch = oldIdx.rawArrayUnsafe[iBatch * 1];

            var iSnapFrom = batch.iSnapFrom;
            var iSnapTo = oldIdx.rawArrayUnsafe[(iBatch + 1) * 1].iSnapFrom - 1;
            var i = iSnapFrom;
            while (i <= iSnapTo)
            {
                newIdx.rawArrayUnsafe[i * 1] = batch;
                i++;
            }

            iBatch++;
        }

        var all = oldIdx.rawArrayUnsafe;
        // The last batch covers everything from its iSnapFrom to the end, for example snapshots 7
        // to 9 of 10.
        var lastBatch = all[all.Length - 1];

        var arrLen = newIdx.rawArrayUnsafe.Length;
        var i99 = lastBatch.iSnapFrom;
        while (i99 < arrLen)
        {
            newIdx.rawArrayUnsafe[i99 * 1] = lastBatch;
            i99++;
        }

        // Both views are returned: one Structure per batch and one per snapshot, which several
        // snapshots may share, plus the total elapsed time.
        return new ScheduleCaching.StructureAnalyzedDataset(dataset, dataset.unified, oldIdx, newIdx, stopwatch.Elapsed);
    }

    /// <summary>
    /// Maps the three known calendar types one-to-one; any other enum value throws.
    /// </summary>
    internal static Types.UnifiedCalendarType toUnifiedCalType(Drarotro.CalendarType calType)
    {
        switch (calType)
        {
            case Drarotro.CalendarType.Base: return Types.UnifiedCalendarType.Base;
            case Drarotro.CalendarType.Project: return Types.UnifiedCalendarType.Project;
            case Drarotro.CalendarType.Resource: return Types.UnifiedCalendarType.Resource;
            default: throw new Exception("impossible");
        }
    }

    internal static Types.UnifiedCalendar addCal(
        Drarotro.Scheduling.Calendars.ProcessedCalendarCache processedCalendarCache,
        Dictionary<(string nam, Types.UnifiedCalendarType unifCalType), Types.UnifiedCalendar> globalCalByNameAndType,
        Dictionary<string, bool> globalCalNameHasMultipleTypes,
        Dictionary<(int sigId, Drarotro.TimeConversionFactors cf, int timeContext), Types.UnifiedCalendarVersion> versionByIdentity,
        Dictionary<int, System.Collections.Generic.List<(int projId, int indexInProject)>> versionsByCal,
        Drarotro.Schedule schedule,
        int projId,
        Drarotro.Calendar cal,
        Types.UnifiedCalendarType calType)
    {
        // A calendar is identified across projects by name plus type, so a Base and a Resource
        // calendar with the same name become two unified calendars.
        if (!globalCalByNameAndType.TryGetValue((cal.Name, calType), out var unifCal0))
        {
            // The id is the dictionary size before insertion, so unified calendar ids run 0, 1, 2,
            // ... in first-seen order; versionByIdentity ids are assigned the same way below.
            var nonDuplicatedId = globalCalByNameAndType.Count;
            var newCal = new Types.UnifiedCalendar(nonDuplicatedId, calType, cal.Name, false, UtilFs.Collections.TypedIndexArray<int>.Empty);
            globalCalByNameAndType.Add((cal.Name, calType), newCal);
            versionsByCal.Add(nonDuplicatedId, new System.Collections.Generic.List<(int, int)>());

            // A name seen for the first time is marked false. It becomes true when the same name
            // arrives with another type, because this branch runs only for a new (name, type)
            // pair.
            var existedAlready = globalCalNameHasMultipleTypes.ContainsKey(cal.Name);
            if (existedAlready)
            {
                globalCalNameHasMultipleTypes[cal.Name] = true;
            }
            else
            {
                globalCalNameHasMultipleTypes.Add(cal.Name, false);
            }

            unifCal0 = newCal;
        }

        // The processed calendar's Id serves as the calendar's time context. Together with the
        // conversion factors, it decides whether two projects share one version of a calendar.
        var timeContext = processedCalendarCache.GetProcessedCalendar(cal, 0).Id;
        var identity = (unifCal0.id, cal.ConversionFactors, timeContext);
        if (!versionByIdentity.TryGetValue(identity, out var unifCalVersion0))
        {
            var nonDuplicatedId = versionByIdentity.Count;
            // The version's label appends the data date of the first schedule that produced it,
            // and the version records that project's projId.
            var calVersion = new Types.UnifiedCalendarVersion(
                nonDuplicatedId, unifCal0.id, timeContext, 
                unifCal0.name + " [" + (schedule.ProjectInfo.DataDate.Value.ToString("d") + " version]"), 
                unifCal0.name, cal.ConversionFactors, projId);
            versionByIdentity.Add(identity, calVersion);
            unifCalVersion0 = calVersion;
        }

        // An entry is appended on every call, even when the version already existed. For example,
        // projects 1 and 2 sharing a version v add (1, v) and (2, v).
        versionsByCal[unifCal0.id].Add((projId, unifCalVersion0.id));
        return unifCal0;
    }

    internal static void buildTreeNodes(
        Drarotro.Helpers.AutoIncrementDictionary<string> fullCodeToNodeGlobalId,
        System.Collections.Generic.Dictionary<int, Types.UnifiedWbsNode> globalNodesById,
        Drarotro.Helpers.AutoIncrementDictionary<string> wbsNodeNames,
        TypedIndexArray<Drarotro.WbsNode> nodes,
        TypedIndexArray<System.Collections.Generic.List<int>> nodeIdToChildIds,
        TypedIndexArray<string> fullCodes,
        TypedIndexArray<int> nodeScheduleIdToGlobalId,
        Drarotro.WbsNode node)
    {
        // Codes are built top-down: every root gets "*", and a child gets its parent's full code,
        // a zero-width space, a dot and its ShortCode. Root nodes from any schedule therefore
        // share the "*" global id.
        var fullCode = node.ParentNodeId.IsNone
            ? "*"
            : ($"{fullCodes.rawArrayUnsafe[node.ParentNodeId.Value]}\u200b.{node.ShortCode}");
        fullCodes.rawArrayUnsafe[node.Id] = fullCode;

        // Global node ids are keyed by full code, so the same WBS path in different schedules gets
        // the same global id.
        var nodeGlobalId = fullCodeToNodeGlobalId.GetOrIncrement(fullCode);
        nodeScheduleIdToGlobalId.rawArrayUnsafe[node.Id] = nodeGlobalId;
        var wbsNodeNameGlobalId = wbsNodeNames.GetOrIncrement(node.Name);

        // A global node is created only the first time its full code appears; later schedules
        // reuse it and only recurse into children.
        var found = globalNodesById.TryGetValue(nodeGlobalId, out _);
        if (found == false)
        {
            if (node.ParentNodeId.IsSome)
            {
                // The parent is always already present, because recursion visits a parent before
                // its children and its global id was stored above.
                var parentNode = globalNodesById[nodeScheduleIdToGlobalId.rawArrayUnsafe[node.ParentNodeId.Value]];
                var globalNode = new Types.UnifiedWbsNode(
                    nodeGlobalId, node.ShortCode, fullCode, wbsNodeNameGlobalId, 
                    parentNode.depth + 1, FSharpValueOption<Types.UnifiedWbsNode>.NewValueSome(parentNode), 
                    new System.Collections.Generic.List<Types.UnifiedWbsNode>());
                
                globalNodesById.Add(nodeGlobalId, globalNode);
                parentNode.children.Add(globalNode);
            }
            else
            {
                globalNodesById.Add(nodeGlobalId, new Types.UnifiedWbsNode(
                    nodeGlobalId, node.ShortCode, fullCode, wbsNodeNameGlobalId, 0, 
                    FSharpValueOption<Types.UnifiedWbsNode>.ValueNone, 
                    new System.Collections.Generic.List<Types.UnifiedWbsNode>()));
            }
        }

        var childrenIds = nodeIdToChildIds.rawArrayUnsafe[node.Id];
        // Sort by node name.
        childrenIds.Sort((x, y) => string.Compare(nodes.rawArrayUnsafe[x].Name, nodes.rawArrayUnsafe[y].Name));

        foreach (var cid in childrenIds)
        {
            DelayCalculation.buildTreeNodes(
                fullCodeToNodeGlobalId, globalNodesById, wbsNodeNames, nodes, nodeIdToChildIds, fullCodes, nodeScheduleIdToGlobalId,
                nodes.rawArrayUnsafe[cid]);
        }
    }

    internal static void addActs(
        Drarotro.Helpers.AutoIncrementDictionary<(int actGlobalId, string actName)> activityNames,
        Dictionary<string, int> globalActIdByActCode,
        Dictionary<(int predActGlobalId, int succActGlobalId, Drarotro.RelationshipType relType), int> globalRelIdByGlobalActIds,
        Types.UnifiedRel[] globalPredRels,
        Types.RelsHandle[] globalPredHandles,
        System.Collections.Generic.List<(int relGlobalId, string predActCode, int succActGlobalId, Drarotro.RelationshipType relType)> deferredPredRels,
        string[] actCodes,
        FSharpRef<int> nextGlobalActId,
        FSharpRef<int> nextGlobalRelId,
        DelayCalculation.UnificationActivity act)
    {
        // Dictionary.Add throws if the activity code is already registered.
        globalActIdByActCode.Add(act.code, nextGlobalActId.contents);
        // The handle records the first relationship id and the count, so this activity's
        // predecessor relationships occupy one contiguous id range.
        globalPredHandles[nextGlobalActId.contents] = new Types.RelsHandle(nextGlobalRelId.contents, act.predecessors.Count);
        actCodes[nextGlobalActId.contents] = act.code;
        foreach (var name in act.names)
        {
            // Names are registered per (activity id, name) pair, so the same name on two
            // activities yields two entries.
            var x = activityNames.GetOrIncrement((nextGlobalActId.contents, name));
        }

        for (int i = 0; i <= act.predecessors.Count - 1; i++)
        {
            var (predAct, predType) = act.predecessors[i];
            // For example, with nextGlobalRelId at 10 and three predecessors, the relationships
            // take ids 10, 11 and 12.
            var relGlobalId = nextGlobalRelId.contents + i * 1;

            if (globalActIdByActCode.TryGetValue(predAct.code, out var globalPredActId))
            {
                // Add throws if the same predecessor, successor and relationship type pair has
                // already been recorded.
                globalRelIdByGlobalActIds.Add((globalPredActId, nextGlobalActId.contents, predType), relGlobalId);
                globalPredRels[relGlobalId] = new Types.UnifiedRel(relGlobalId, globalPredActId, nextGlobalActId.contents, predType);
            }
            else
            {
                // Wait for the predecessor activity to be added.
                deferredPredRels.Add((relGlobalId, predAct.code, nextGlobalActId.contents, predType));
            }
        }

        // Both counters advance only after all predecessors are processed, so the next activity's
        // range starts right after this one, at 13 in the example above.
        nextGlobalActId.contents++;
        nextGlobalRelId.contents += act.predecessors.Count * 1;
    }

    internal static Types.ExternalRelationshipWithDrivingDate addExtRel(
        System.DateTime baseDate,
        Drarotro.ProjectInfo extProj,
        FSharpValueOption<int> extCal,
        FSharpValueOption<int> drivingDate,
        Drarotro.ExternalRelationship extRel)
    {
        // Each date becomes a whole number of days after baseDate, truncated toward zero: 2.5 days
        // gives 2 and -1.5 gives -1. A missing date stays ValueNone.
        return new Types.ExternalRelationshipWithDrivingDate(
            extProj.ProjectId, extProj.ProjectName,
            ValueOption.Map(FuncConvert.FromFunc<DateTime, int>(v => (int)(v - baseDate).TotalDays), extProj.DataDate),
            extRel.externalActivityId, extRel.externalActivityName,
            ValueOption.Map(FuncConvert.FromFunc<DateTime, int>(v => (int)(v - baseDate).TotalDays), extRel.externalActivityRemStart),
            ValueOption.Map(FuncConvert.FromFunc<DateTime, int>(v => (int)(v - baseDate).TotalDays), extRel.externalActivityRemFinish),
            ValueOption.Map(FuncConvert.FromFunc<DateTime, int>(v => (int)(v - baseDate).TotalDays), extRel.externalActivityActualStart),
            ValueOption.Map(FuncConvert.FromFunc<DateTime, int>(v => (int)(v - baseDate).TotalDays), extRel.externalActivityActualFinish),
            extRel.relType, extRel.lag, extCal, drivingDate);
    }
}
