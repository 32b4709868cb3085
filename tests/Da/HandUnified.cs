using System;
using System.Collections.Generic;
using System.Linq;
using Da;
using Drarotro;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Da.Types;

namespace Tests.Da;

/// <summary>
/// A unified dataset built here from a loaded one, for the steps after unification: activities
/// are matched by code and relationships by their two activities and type, each numbered in the
/// order first seen; WBS nodes are unified by DelayCalculation.buildTreeNodes. The snapshots
/// carry the existence, type, WBS node, dates and lag of their schedule; what the diff and the
/// structure analysis don't read (calendars, names, virtual network) is left out or constant.
/// </summary>
static class HandUnified
{
	static int Minutes(DateTime baseDate, FSharpValueOption<DateTime> date) =>
		date.IsSome ? (int)(date.Value - baseDate).TotalMinutes : int.MaxValue;

	static TypedIndexArray<T> Fill<T>(int n, T value) => new(Enumerable.Repeat(value, n).ToArray());

	public static ScheduleCaching.UnifiedDataset Unify(ScheduleCaching.LoadedDataset loaded)
	{
		var schedules = loaded.schedules.rawArrayUnsafe;
		var codes = schedules.SelectMany(s => s.Activities.rawArrayUnsafe.Select(a => a.Code)).Distinct().ToArray();
		var actId = codes.Select((code, id) => (code, id)).ToDictionary(p => p.code, p => p.id);
		var rels = schedules.SelectMany(s => s.Relationships.rawArrayUnsafe.Select(r =>
			(pred: actId[s.Activities[r.PredecessorId].Code], succ: actId[s.Activities[r.SuccessorId].Code], r.RelType))).Distinct()
			.Select((r, id) => new UnifiedRel(id, r.pred, r.succ, r.RelType)).ToArray();
		var relId = rels.ToDictionary(r => (r.predActId, r.succActId, r.relType), r => r.id);

		var predRels = rels.OrderBy(r => r.succActId).ThenBy(r => r.id).ToArray();
		var succRels = rels.OrderBy(r => r.predActId).ThenBy(r => r.id).ToArray();
		TypedIndexArray<RelsHandle> Handles(UnifiedRel[] sorted, Func<UnifiedRel, int> act) => new(codes.Select((_, a) =>
			new RelsHandle(System.Array.FindIndex(sorted, r => act(r) >= a) is var i and >= 0 ? i : sorted.Length, sorted.Count(r => act(r) == a))).ToArray());
		var relIdToSuccRelIdx = new int[rels.Length];
		for (var i = 0; i < succRels.Length; i++)
			relIdToSuccRelIdx[succRels[i].id] = i;
		var names = schedules.SelectMany(s => s.Activities.rawArrayUnsafe).GroupBy(a => a.Code).Select(g => g.First().Name).ToArray();
		var network = new UnifiedNetwork(codes.Length, rels.Length, new(rels), new(predRels), succRels, new(relIdToSuccRelIdx),
			Handles(predRels, r => r.succActId), Handles(succRels, r => r.predActId), new(codes), actId, new(names), new(Enumerable.Range(0, codes.Length).ToArray()));

		var fullCodes = new global::Drarotro.Helpers.AutoIncrementDictionary<string>();
		var nodesById = new Dictionary<int, UnifiedWbsNode>();
		var wbsNames = new global::Drarotro.Helpers.AutoIncrementDictionary<string>();
		var nodeGlobalIds = schedules.Select(s =>
		{
			var nodes = s.WbsNodes;
			var childIds = new TypedIndexArray<List<int>>(nodes.rawArrayUnsafe.Select(_ => new List<int>()).ToArray());
			foreach (var n in nodes.rawArrayUnsafe.Where(n => n.ParentNodeId.IsSome))
				childIds[n.ParentNodeId.Value].Add(n.Id);
			var globalIds = new TypedIndexArray<int>(new int[nodes.rawArrayUnsafe.Length]);
			foreach (var root in nodes.rawArrayUnsafe.Where(n => n.ParentNodeId.IsNone))
				DelayCalculation.buildTreeNodes(fullCodes, nodesById, wbsNames, nodes, childIds, new(new string[nodes.rawArrayUnsafe.Length]), globalIds, root);
			return globalIds;
		}).ToArray();
		var wbs = new UnifiedWbs(new(nodesById.OrderBy(p => p.Key).Select(p => p.Value).ToArray()), TypedIndexArray<string>.Empty);

		var baseDate = loaded.baseDate;
		var snapshots = schedules.Select((s, idx) =>
		{
			var acts = new Activity[codes.Length];
			foreach (var a in s.Activities.rawArrayUnsafe)
				acts[actId[a.Code]] = a;
			TypedIndexArray<T> PerActivity<T>(Func<Activity, T> f, T absent) => new(acts.Select(a => a == null ? absent : f(a)).ToArray());
			var relExists = new bool[rels.Length];
			var lags = new int[rels.Length];
			foreach (var r in s.Relationships.rawArrayUnsafe)
			{
				var id = relId[(actId[s.Activities[r.PredecessorId].Code], actId[s.Activities[r.SuccessorId].Code], r.RelType)];
				relExists[id] = true;
				lags[id] = r.Lag;
			}
			var wbsExists = new bool[nodesById.Count];
			foreach (var g in nodeGlobalIds[idx].rawArrayUnsafe)
				wbsExists[g] = true;
			var options = s.SchedulingOptions;
			var none = FSharpValueOption<int>.ValueNone;
			return new ScheduleSnapshot(idx, loaded.projectInfos[idx], loaded.snapshotCacheIds[idx], Minutes(baseDate, s.ProjectInfo.DataDate),
				none, new(wbsExists), Fill(nodesById.Count, 0), TypedIndexArray<UnifiedCalendarVersion>.Empty,
				PerActivity(a => true, false), Fill(codes.Length, 0), PerActivity(a => a.ActivityType, ActivityType.TaskDependent),
				PerActivity(a => a.Constraint, ActivityConstraint.AsSoonAsPossible), Fill(codes.Length, 0),
				PerActivity(a => (int)a.OriginalDuration, 0), PerActivity(a => (int)a.RemainingDuration, 0), PerActivity(a => a.PhysicalPercentComplete, 0.0),
				PerActivity(a => Minutes(baseDate, a.ActualStart), int.MaxValue), PerActivity(a => Minutes(baseDate, a.ActualFinish), int.MaxValue),
				PerActivity(a => nodeGlobalIds[idx][a.WbsNodeId], -1), Fill(codes.Length, 0),
				new(), new(), new(), System.Array.Empty<int>(), new(relExists), new(lags), new(), new(), System.Array.Empty<int>(), false,
				options.UseExpectedFinishDates, options.StartToStartLagMode, options.ProgressedSchedulingMode, options.LagCalendarMode, none,
				System.Array.Empty<int>(), System.Array.Empty<AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>>(),
				PerActivity(a => a.XerId, 0), Fill(codes.Length, int.MaxValue));
		}).ToArray();

		// The structure analysis reads neither the virtual network nor the calendars.
		var schedule = new UnifiedSchedule<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>(baseDate, network, null, null, wbs);
		return new ScheduleCaching.UnifiedDataset(schedule, new(snapshots), false, TypedIndexArray<TypedIndexArray<int>>.Empty, TimeSpan.Zero);
	}
}
