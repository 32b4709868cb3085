using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using UtilFs.Collections;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;
using VOpt = Microsoft.FSharp.Core.FSharpValueOption<int>;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>The internal calendar of the virtual activities: it works every minute.</summary>
        internal const string dummyCalendarName = "24h (virtual activities)";

        /// <summary>Slices of items sorted by key: handle k covers the items whose key is k.</summary>
        internal static Types.RelsHandle[] handlesOf(int[] sortedKeys, int count)
        {
            var handles = new Types.RelsHandle[count];
            var i = 0;
            for (var k = 0; k < count; k++)
            {
                var start = i;
                while (i < sortedKeys.Length && sortedKeys[i] == k) i++;
                handles[k] = new Types.RelsHandle(start, i - start);
            }
            return handles;
        }

        /// <summary>Minutes rounded to the nearest whole hour.</summary>
        internal static int toWholeHour(int minutes) => (int)Math.Round(minutes / 60.0, MidpointRounding.AwayFromZero) * 60;

        /// <summary>
        /// One schedule as a snapshot of the unified schedule, every array indexed by global id
        /// (activity, relationship, WBS node, calendar), and the global id of each of the
        /// schedule's activities. Instants are minutes from the base date, Int32.MaxValue where an
        /// actual date is missing and Int32.MinValue for a missing suspend or resume date;
        /// durations and lags are minutes. Where the global item is not in this schedule, its
        /// entries keep their type's none: false, 0, As Soon As Possible, Int32.MaxValue for dates.
        /// </summary>
        internal static Tuple<Types.ScheduleSnapshot, TypedIndexArray<int>> fhg(ScheduleCaching.LoadedDataset dataset, TypedIndexArray<Types.UnifiedCalendar> globalCalendars, TypedIndexArray<Types.UnifiedCalendarVersion> versions, Dictionary<int, TypedIndexArray<int>> wbsScheduleIdToGlobalIdByProject, Drarotro.Helpers.AutoIncrementDictionary<string> wbsNodeNames, Types.UnifiedWbs globalWbs, Drarotro.Helpers.AutoIncrementDictionary<(int, string)> activityNames, Dictionary<string, int> globalActIdByActCode, Dictionary<(int, int, RelationshipType), int> globalRelIdByGlobalActIds, int numActivities, int numRelationships, Dictionary<(string, Types.UnifiedCalendarType), int> calendarIdsByNameAndType, int idx, Types.ProjectInfoSDA projectInfo, Schedule schedule)
        {
            var baseDate = dataset.baseDate;
            var toMinutes = new DateToMinutes1(baseDate);
            int minutesOr(int none, FSharpValueOption<DateTime> date) => date.IsSome ? toMinutes.Invoke(date.Value) : none;
            var globalCalendarId = new GlobalCalendarId1(schedule.Calendars.rawArrayUnsafe
                .Select(c => calendarIdsByNameAndType[(c.Name, toUnifiedCalType(c.Type))]).ToArray());
            var acts = schedule.Activities.rawArrayUnsafe;
            var mapping = acts.Select(a => globalActIdByActCode[a.Code]).ToArray();
            var wbsIds = wbsScheduleIdToGlobalIdByProject[idx].rawArrayUnsafe;

            var exists = new bool[numActivities];
            var calendarId = new int[numActivities];
            var type = new ActivityType[numActivities];
            var constraint = ArrayModule.Create(numActivities, ActivityConstraint.AsSoonAsPossible);
            var calculationConstraint = new int[numActivities];
            var originalDuration = new int[numActivities];
            var remainingDuration = new int[numActivities];
            var percentComplete = new double[numActivities];
            var actualStart = ArrayModule.Create(numActivities, int.MaxValue);
            var actualFinish = ArrayModule.Create(numActivities, int.MaxValue);
            var wbsNode = new int[numActivities];
            var name = new int[numActivities];
            var xerIds = new int[numActivities];
            var xerFinishes = ArrayModule.Create(numActivities, int.MaxValue);
            var suspendResume = new Dictionary<int, (int, int)>();
            var externalEarlyStarts = new Dictionary<int, Drarotro.Scheduling.ExternalEarlyStartDate>();
            var explicitExternalEarlyStarts = new Dictionary<int, int>();
            var aligned = new List<Types.AlignedActivity<int, VOpt, VOpt, VOpt>>();
            // Aligning rounds actual dates and the remaining duration to whole hours (the base date
            // is a midnight), and lists what it changed.
            static VOpt align(ref int value, int none)
            {
                if (value == none || value % 60 == 0) return VOpt.ValueNone;
                value = toWholeHour(value);
                return VOpt.NewValueSome(value);
            }
            for (var i = 0; i < acts.Length; i++)
            {
                var a = acts[i];
                var g = mapping[i];
                exists[g] = true;
                calendarId[g] = globalCalendarId.Invoke(a.CalendarId);
                type[g] = a.ActivityType;
                constraint[g] = a.Constraint;
                calculationConstraint[g] = Drarotro.Helpers.mapActivityConstraint(baseDate, a.Constraint);
                originalDuration[g] = (int)Math.Round(a.OriginalDuration);
                remainingDuration[g] = (int)Math.Round(a.RemainingDuration);
                percentComplete[g] = a.PhysicalPercentComplete;
                actualStart[g] = minutesOr(int.MaxValue, a.ActualStart);
                actualFinish[g] = minutesOr(int.MaxValue, a.ActualFinish);
                wbsNode[g] = wbsIds[a.WbsNodeId];
                name[g] = activityNames.GetOrIncrement((g, a.Name));
                xerIds[g] = a.XerId;
                xerFinishes[g] = minutesOr(int.MaxValue, a.EarlyFinish);
                if (a.SuspendDate.IsSome || a.ResumeDate.IsSome)
                    suspendResume[g] = (minutesOr(int.MinValue, a.SuspendDate), minutesOr(int.MinValue, a.ResumeDate));
                if (a.ExternalEarlyStart.IsSome)
                {
                    explicitExternalEarlyStarts[g] = toMinutes.Invoke(a.ExternalEarlyStart.Value);
                    externalEarlyStarts[g] = new Drarotro.Scheduling.ExternalEarlyStartDate(explicitExternalEarlyStarts[g], true);
                }
                if (dataset.shouldAlignActivities)
                {
                    var start = align(ref actualStart[g], int.MaxValue);
                    var finish = align(ref actualFinish[g], int.MaxValue);
                    var remaining = align(ref remainingDuration[g], 0);
                    if (start.IsSome || finish.IsSome || remaining.IsSome)
                        aligned.Add(new Types.AlignedActivity<int, VOpt, VOpt, VOpt>(g, start, finish, remaining));
                }
            }

            var relationshipExists = new bool[numRelationships];
            var relationshipLag = new int[numRelationships];
            foreach (var r in schedule.Relationships.rawArrayUnsafe)
            {
                var rel = globalRelIdByGlobalActIds[(mapping[r.PredecessorId], mapping[r.SuccessorId], r.RelType)];
                relationshipExists[rel] = true;
                relationshipLag[rel] = r.Lag;
            }

            // The lag of an external relationship is counted on this activity's calendar when the
            // mode names this end, on the dummy calendar in 24-hour mode, else on the default one.
            var defaultCalendarId = ValueOption.Map(globalCalendarId, schedule.DefaultCalendarId);
            VOpt lagCalendar(int act, bool isSuccessor) => schedule.SchedulingOptions.LagCalendarMode switch
            {
                LagCalendarMode.Predecessor => isSuccessor ? VOpt.ValueNone : VOpt.NewValueSome(calendarId[mapping[act]]),
                LagCalendarMode.Successor => isSuccessor ? VOpt.NewValueSome(calendarId[mapping[act]]) : VOpt.ValueNone,
                LagCalendarMode.TwentyFourHour => VOpt.NewValueSome(calendarIdsByNameAndType[(dummyCalendarName, Types.UnifiedCalendarType.Internal)]),
                _ => defaultCalendarId,
            };
            Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]> external(Dictionary<int, ExternalRelationship[]> byActivity, bool isSuccessor) =>
                byActivity.ToDictionary(kv => mapping[kv.Key], kv => kv.Value.Select(r => addExtRel(baseDate, projectInfo.AllFileProjects[r.externalProjectId],
                    lagCalendar(kv.Key, isSuccessor), ValueOption.Map(toMinutes, r.relEarlyFinish), r)).ToArray());
            var externalPredecessors = external(schedule.ActivitiesWithExternalPredecessors, true);
            // Without an explicit date, an activity's external early start is the latest driving
            // date of its external predecessors.
            foreach (var (act, rels) in externalPredecessors)
            {
                var driving = rels.Where(r => r.drivingDate.IsSome).Select(r => r.drivingDate.Value).DefaultIfEmpty(int.MinValue).Max();
                if (driving != int.MinValue && !externalEarlyStarts.ContainsKey(act))
                    externalEarlyStarts[act] = new Drarotro.Scheduling.ExternalEarlyStartDate(driving, false);
            }

            var wbsNodeExists = new bool[globalWbs.nodes.rawArrayUnsafe.Length];
            var wbsNodeName = new int[wbsNodeExists.Length];
            foreach (var node in schedule.WbsNodes.rawArrayUnsafe)
            {
                wbsNodeExists[wbsIds[node.Id]] = true;
                wbsNodeName[wbsIds[node.Id]] = wbsNodeNames.GetOrIncrement(node.Name);
            }

            var converted = dataset.schedulesWithConvertedRdas.Any(s => s.Item1 == idx);
            // External relationships are in force only in a merged schedule; otherwise they act
            // through the external early starts.
            int[] activitiesWhere(Func<int, bool> f) => Enumerable.Range(0, numActivities).Where(g => exists[g] && f(g)).ToArray();
            var snapshot = new Types.ScheduleSnapshot(
                idx, projectInfo, dataset.snapshotCacheIds[idx], toMinutes.Invoke(projectInfo.DataDate), ValueOption.Map(toMinutes, projectInfo.CurrentFinish),
                new TypedIndexArray<bool>(wbsNodeExists), new TypedIndexArray<int>(wbsNodeName),
                new TypedIndexArray<Types.UnifiedCalendarVersion>(globalCalendars.rawArrayUnsafe.Select(c => versions[c.versions[idx]]).ToArray()),
                new TypedIndexArray<bool>(exists), new TypedIndexArray<int>(calendarId), new TypedIndexArray<ActivityType>(type),
                new TypedIndexArray<ActivityConstraint>(constraint), new TypedIndexArray<int>(calculationConstraint),
                new TypedIndexArray<int>(originalDuration), new TypedIndexArray<int>(remainingDuration), new TypedIndexArray<double>(percentComplete),
                new TypedIndexArray<int>(actualStart), new TypedIndexArray<int>(actualFinish), new TypedIndexArray<int>(wbsNode), new TypedIndexArray<int>(name),
                suspendResume, externalEarlyStarts, explicitExternalEarlyStarts,
                activitiesWhere(g => (calculationConstraint[g] & 7) == (int)Drarotro.Scheduling.ActivityConstraintType.ALAP),
                new TypedIndexArray<bool>(relationshipExists), new TypedIndexArray<int>(relationshipLag),
                externalPredecessors, external(schedule.ActivitiesWithExternalSuccessors, false),
                schedule.ActivitiesWithExternalPredecessors.Values.Concat(schedule.ActivitiesWithExternalSuccessors.Values)
                    .SelectMany(rels => rels).Select(r => r.externalProjectId).Distinct().Order().ToArray(),
                !projectInfo.IsInMergeMode, schedule.SchedulingOptions.UseExpectedFinishDates, schedule.SchedulingOptions.StartToStartLagMode,
                schedule.SchedulingOptions.ProgressedSchedulingMode, schedule.SchedulingOptions.LagCalendarMode, defaultCalendarId,
                activitiesWhere(g => converted && type[g] == ActivityType.ResourceDependent), aligned.ToArray(),
                new TypedIndexArray<int>(xerIds), new TypedIndexArray<int>(xerFinishes));
            return new Tuple<Types.ScheduleSnapshot, TypedIndexArray<int>>(snapshot, new TypedIndexArray<int>(mapping));
        }

        /// <summary>
        /// The virtual network that the arrows analysis schedules: virtual activity a (a below the
        /// activity count) is global activity a, and the others are added after them. A
        /// relationship that has a lag in some snapshot runs through a Lag activity (id: the
        /// relationship): pred -> lag from the predecessor's finish (FS, FF) or start (SS, SF),
        /// lag -> succ to the successor's start (FS, SS) or finish (FF, SF); any other
        /// relationship is one virtual relationship. An activity with a dated constraint in some
        /// snapshot gets a Constraint activity tied to its start (FS) or finish (FF) as the
        /// constraint bears; one with an external early start, an ExternalStart activity, and one
        /// with a suspend or resume date, a Resume activity, both tied to its start (FS). Virtual
        /// relationships are sorted by successor and carry their unified relationship, or -1.
        /// </summary>
        internal static Types.VirtualNetwork buildVirtualNetwork(Types.UnifiedNetwork network, Types.ScheduleSnapshot[] snapshots)
        {
            var descs = Enumerable.Range(0, network.numActivities).Select(Types.VirtualActivityDesc.ForActivity).ToList();
            var rels = new List<(int pred, int succ, RelationshipType type, int globalId)>();
            int add(Types.VirtualActivityDesc desc)
            {
                descs.Add(desc);
                return descs.Count - 1;
            }
            foreach (var r in network.unifiedRels.rawArrayUnsafe)
            {
                if (snapshots.Any(s => s.relationshipLag[r.id] != 0))
                {
                    var lag = add(Types.VirtualActivityDesc.ForLag(r.id));
                    rels.Add((r.predActId, lag, r.relType is RelationshipType.FS or RelationshipType.FF ? RelationshipType.FS : RelationshipType.SS, r.id));
                    rels.Add((lag, r.succActId, r.relType is RelationshipType.FS or RelationshipType.SS ? RelationshipType.FS : RelationshipType.FF, r.id));
                }
                else
                {
                    rels.Add((r.predActId, r.succActId, r.relType, r.id));
                }
            }
            for (var a = 0; a < network.numActivities; a++)
            {
                var codes = snapshots.Where(s => s.activityExists[a]).Select(s => s.activityCalculationConstraint[a] & 7).Where(c => c is >= 1 and <= 4).ToArray();
                if (codes.Length > 0)
                {
                    var c = add(Types.VirtualActivityDesc.ForConstraint(a));
                    if (codes.Any(k => k is 1 or 3)) rels.Add((c, a, RelationshipType.FS, -1));
                    if (codes.Any(k => k is 2 or 4)) rels.Add((c, a, RelationshipType.FF, -1));
                }
                if (snapshots.Any(s => s.activityExternalEarlyStarts.ContainsKey(a)))
                    rels.Add((add(Types.VirtualActivityDesc.ForExternalStart(a)), a, RelationshipType.FS, -1));
                if (snapshots.Any(s => s.activitySuspendResume.ContainsKey(a)))
                    rels.Add((add(Types.VirtualActivityDesc.ForResume(a)), a, RelationshipType.FS, -1));
            }
            var sorted = rels.OrderBy(r => r.succ).ToArray();
            return new Types.VirtualNetwork(descs.Count, sorted.Length, new TypedIndexArray<Types.VirtualActivityDesc>(descs.ToArray()),
                new TypedIndexArray<int>(Enumerable.Range(0, descs.Count).ToArray()),
                new TypedIndexArray<Types.RelsHandle>(handlesOf(sorted.Select(r => r.succ).ToArray(), descs.Count)),
                new TypedIndexArray<Types.VirtualRel>(sorted.Select((r, i) => new Types.VirtualRel(i, r.globalId, r.pred, r.succ, r.type)).ToArray()));
        }

        /// <summary>
        /// The snapshots on one global schedule. Calendars are one per name and type, with one
        /// version per working pattern and conversion factors, and an internal 24-hour one for the
        /// virtual activities; WBS nodes are one per full code; activities are one per code and
        /// relationships one per (predecessor, successor, type). Activity ids follow logic: an
        /// activity gets its id after its predecessors (those with the earlier actual finish
        /// first), and a link that only the union of the snapshots makes circular is resolved at
        /// the end.
        /// </summary>
        public static ScheduleCaching.UnifiedDataset unifyDataset(CancellationToken token, ScheduleCaching.LoadedDataset dataset)
        {
            var stopwatch = Stopwatch.StartNew();
            var baseDate = dataset.baseDate;
            var schedules = dataset.schedules.rawArrayUnsafe;
            var infos = dataset.projectInfos.rawArrayUnsafe;

            // Calendars, their processed patterns first reaching the latest current finish.
            var cache = new Drarotro.Scheduling.Calendars.ProcessedCalendarCache(baseDate);
            var calByNameAndType = new Dictionary<(string, Types.UnifiedCalendarType), Types.UnifiedCalendar>();
            var nameHasMultipleTypes = new Dictionary<string, bool>();
            var versionByIdentity = new Dictionary<(int, TimeConversionFactors, int), Types.UnifiedCalendarVersion>();
            var versionsByCal = new Dictionary<int, List<(int, int)>>();
            var processed = new List<ProcessedCalendar>();
            void addCalendar(int projId, Calendar cal, Types.UnifiedCalendarType calType)
            {
                addCal(cache, calByNameAndType, nameHasMultipleTypes, versionByIdentity, versionsByCal, schedules[projId], projId, cal, calType);
                var pc = cache.GetProcessedCalendar(cal, 0);
                if (pc.Id == processed.Count) processed.Add(pc);
            }
            for (var i = 0; i < schedules.Length; i++)
                foreach (var cal in schedules[i].Calendars.rawArrayUnsafe)
                    addCalendar(i, cal, toUnifiedCalType(cal.Type));
            addCalendar(0, new Calendar(-1, dummyCalendarName, CalendarType.Base,
                Enumerable.Repeat(new[] { new WorkShift(0, 1440) }, 7).ToArray(), System.Array.Empty<CalendarException>(),
                new TimeConversionFactors(24, 168, 730, 8760)), Types.UnifiedCalendarType.Internal);
            var latestFinish = ArrayModule.Fold(LaterDate.Instance, FSharpValueOption<DateTime>.ValueNone, ArrayModule.Map(ProjectDate.Instance, infos));
            ArrayModule.Iterate(new EnsureCalendarDomain(new DateToMinutes2(baseDate).Invoke(
                UtilFs.ValueOption.getOrElse(infos[infos.Length - 1].DataDate, latestFinish))), processed.ToArray());
            // A snapshot without a calendar keeps the version of the nearest snapshot before it
            // that has one, or else after it.
            int[] versionPerSnapshot(List<(int, int)> uses)
            {
                var v = ArrayModule.Create(schedules.Length, -1);
                foreach (var (projId, version) in uses)
                    if (v[projId] < 0) v[projId] = version;
                for (var i = 1; i < v.Length; i++)
                    if (v[i] < 0) v[i] = v[i - 1];
                for (var i = v.Length - 2; i >= 0; i--)
                    if (v[i] < 0) v[i] = v[i + 1];
                return v;
            }
            var calendars = new TypedIndexArray<Types.UnifiedCalendar>(calByNameAndType.Values.OrderBy(c => c.id)
                .Select(c => new Types.UnifiedCalendar(c.id, c.calType, c.name, nameHasMultipleTypes[c.name], new TypedIndexArray<int>(versionPerSnapshot(versionsByCal[c.id]))))
                .ToArray());
            var versions = new TypedIndexArray<Types.UnifiedCalendarVersion>(versionByIdentity.Values.OrderBy(v => v.id).ToArray());
            var calendarIdsByNameAndType = calByNameAndType.Select(CalendarIdByNameAndType.Instance.Invoke).ToDictionary(t => t.Item1, t => t.Item2);

            // WBS nodes, the roots of each schedule in sequence order.
            var fullCodeToNodeGlobalId = new Drarotro.Helpers.AutoIncrementDictionary<string>();
            var globalNodesById = new Dictionary<int, Types.UnifiedWbsNode>();
            var wbsNodeNames = new Drarotro.Helpers.AutoIncrementDictionary<string>();
            var wbsScheduleIdToGlobalIdByProject = new Dictionary<int, TypedIndexArray<int>>();
            for (var i = 0; i < schedules.Length; i++)
            {
                var nodes = schedules[i].WbsNodes;
                var children = new TypedIndexArray<List<int>>(ArrayModule.Initialize(nodes.rawArrayUnsafe.Length, FuncConvert.FromFunc<int, List<int>>(_ => new List<int>())));
                var roots = new List<int>();
                foreach (var node in nodes.rawArrayUnsafe)
                    (node.ParentNodeId.IsSome ? children[node.ParentNodeId.Value] : roots).Add(node.Id);
                roots.Sort(new WbsSeqNumComparer(nodes).Invoke);
                var ids = new TypedIndexArray<int>(new int[nodes.rawArrayUnsafe.Length]);
                var fullCodes = new TypedIndexArray<string>(new string[nodes.rawArrayUnsafe.Length]);
                foreach (var root in roots)
                    buildTreeNodes(fullCodeToNodeGlobalId, globalNodesById, wbsNodeNames, nodes, children, fullCodes, ids, nodes[root]);
                wbsScheduleIdToGlobalIdByProject.Add(i, ids);
            }
            var wbsNames = new string[wbsNodeNames.Count];
            foreach (var node in schedules.SelectMany(s => s.WbsNodes.rawArrayUnsafe))
                wbsNames[wbsNodeNames.GetOrIncrement(node.Name)] = node.Name;
            var wbs = new Types.UnifiedWbs(new TypedIndexArray<Types.UnifiedWbsNode>(globalNodesById.Values.OrderBy(n => n.id).ToArray()), new TypedIndexArray<string>(wbsNames));

            // Activities by code, with every name, the earliest actual finish and the union of
            // their predecessor links.
            var byCode = new Dictionary<string, UnificationActivity>();
            var firstSeen = new List<UnificationActivity>();
            var links = new HashSet<(string, string, RelationshipType)>();
            foreach (var schedule in schedules)
            {
                token.ThrowIfCancellationRequested();
                var acts = schedule.Activities.rawArrayUnsafe;
                foreach (var a in acts)
                {
                    if (!byCode.TryGetValue(a.Code, out var act))
                    {
                        act = new UnificationActivity(a.Code, new HashSet<string>(), DateTime.MaxValue, new List<(UnificationActivity, RelationshipType)>(), ScheduleCaching.VisitState.NotVisited);
                        byCode.Add(a.Code, act);
                        firstSeen.Add(act);
                    }
                    act.names.Add(a.Name);
                    if (a.ActualFinish.IsSome && a.ActualFinish.Value < act.earliestActualFinish) act.earliestActualFinish = a.ActualFinish.Value;
                }
                foreach (var r in schedule.Relationships.rawArrayUnsafe)
                {
                    var (pred, succ) = (acts[r.PredecessorId].Code, acts[r.SuccessorId].Code);
                    if (links.Add((pred, succ, r.RelType))) byCode[succ].predecessors.Add((byCode[pred], r.RelType));
                }
            }

            var numActivities = firstSeen.Count;
            var activityNames = new Drarotro.Helpers.AutoIncrementDictionary<(int, string)>();
            var globalActIdByActCode = new Dictionary<string, int>();
            var globalRelIdByGlobalActIds = new Dictionary<(int, int, RelationshipType), int>();
            var predRels = new Types.UnifiedRel[links.Count];
            var predHandles = new Types.RelsHandle[numActivities];
            var deferredPredRels = new List<(int, string, int, RelationshipType)>();
            var codes = new string[numActivities];
            var nextGlobalActId = new FSharpRef<int>(0);
            var nextGlobalRelId = new FSharpRef<int>(0);
            var byEarliestFinish = Comparer<(UnificationActivity, RelationshipType)>.Create(UnificationActivityComparer.Invoke);
            var stack = new Stack<UnificationActivity>();
            foreach (var root in firstSeen)
            {
                // Depth first: an activity is added once its predecessors are, and the one popped
                // first is the one with the earliest actual finish.
                stack.Push(root);
                while (stack.Count > 0)
                {
                    var act = stack.Peek();
                    if (act.visitState.IsNotVisited)
                    {
                        act.visitState = ScheduleCaching.VisitState.Visiting;
                        foreach (var (pred, _) in act.predecessors.OrderBy(p => p, byEarliestFinish))
                            if (pred.visitState.IsNotVisited) stack.Push(pred);
                    }
                    else if (stack.Pop().visitState.IsVisiting)
                    {
                        act.visitState = ScheduleCaching.VisitState.Visited;
                        addActs(activityNames, globalActIdByActCode, globalRelIdByGlobalActIds, predRels, predHandles, deferredPredRels, codes, nextGlobalActId, nextGlobalRelId, act);
                    }
                }
            }
            foreach (var (relId, predCode, succId, relType) in deferredPredRels)
            {
                var predId = globalActIdByActCode[predCode];
                globalRelIdByGlobalActIds.Add((predId, succId, relType), relId);
                predRels[relId] = new Types.UnifiedRel(relId, predId, succId, relType);
            }
            var succRels = predRels.OrderBy(r => r.predActId).ToArray();
            var relIdToSuccRelIdx = new int[succRels.Length];
            for (var k = 0; k < succRels.Length; k++) relIdToSuccRelIdx[succRels[k].id] = k;
            var names = new string[activityNames.Count];
            for (var g = 0; g < numActivities; g++)
                foreach (var n in byCode[codes[g]].names)
                    names[activityNames.GetOrIncrement((g, n))] = n;
            var firstNames = Enumerable.Range(0, numActivities).Select(g => activityNames.GetOrIncrement((g, byCode[codes[g]].names.First()))).ToArray();
            // Relationship ids run in blocks by successor, so the relationships by id are the
            // predecessor lists.
            var rels = new TypedIndexArray<Types.UnifiedRel>(predRels);
            var network = new Types.UnifiedNetwork(numActivities, predRels.Length, rels, rels, succRels, new TypedIndexArray<int>(relIdToSuccRelIdx),
                new TypedIndexArray<Types.RelsHandle>(predHandles), new TypedIndexArray<Types.RelsHandle>(handlesOf(succRels.Select(r => r.predActId).ToArray(), numActivities)),
                new TypedIndexArray<string>(codes), globalActIdByActCode, new TypedIndexArray<string>(names), new TypedIndexArray<int>(firstNames));

            var loaded = ArrayModule.MapIndexed(new LoadScheduleSnapshot(dataset, calendars, versions, calendarIdsByNameAndType, wbsScheduleIdToGlobalIdByProject, wbsNodeNames, wbs,
                activityNames, globalActIdByActCode, globalRelIdByGlobalActIds, numActivities, predRels.Length), ArrayModule.Zip(infos, schedules));
            var snapshots = loaded.Select(t => t.Item1).ToArray();
            var unified = new Types.UnifiedSchedule<ProcessedCalendar>(baseDate, network, buildVirtualNetwork(network, snapshots),
                new Types.UnifiedCalendars<ProcessedCalendar>(calendarIdsByNameAndType[(dummyCalendarName, Types.UnifiedCalendarType.Internal)], calendars, versions,
                    new TypedIndexArray<ProcessedCalendar>(processed.ToArray())),
                wbs);
            return new ScheduleCaching.UnifiedDataset(unified, new TypedIndexArray<Types.ScheduleSnapshot>(snapshots),
                snapshots.Any(s => s.alignedActivities.Length > 0), new TypedIndexArray<TypedIndexArray<int>>(loaded.Select(t => t.Item2).ToArray()), stopwatch.Elapsed);
        }
    }
}
