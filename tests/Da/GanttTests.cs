/*
 * Runs one delay analysis of the DEMO updates lazily and shares it across every test, then drives
 * the Gantt view state through its setter functions and checks rows, selection and exported XER
 * files. Each Screen owns its own data folder, controller and view state over that shared
 * analysis. A change goes through Screen.Rows, which waits for the structure processor's update
 * callback, applies the new structure and reads the row labels. Exports are parsed back with the
 * tools' schedule reader and compared with the updates' own data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Da;
using Da.Shared;
using Da.Views;
using Drarotro;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using Result = System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>;

namespace Tests.Da;

/// <summary>
/// The Gantt screen on the DEMO updates' analysis (see PipelineTests), at period 1's start (Mon 8
/// Jan): A1000, A1010 and A1030 complete, A1020 running, A1040 to A1090 not started; WBS DEMO
/// with CLS (A1070 to A1090), CON (A1030 to A1060) and DES (A1000 to A1020).
/// </summary>
public class GanttTests
{
	/// <summary>
	/// Runs initialPipeline once, on first use, and fails unless it completes rather than being
	/// cancelled. The temporary folder is disposed on return, but the result tuple is kept.
	/// </summary>
	static readonly Lazy<Result> Analysis = new(() =>
	{
		using var folder = new DaFolder();
		return Assert.IsType<Types.Cancellable<Result>.Complete>(DelayCalculation.initialPipeline(CancellationToken.None, new Progress<DelayCalculation.CalculationProgress>(),
			folder.Context(), global::Da.Core.BasicAnalysis.getService(), SimulationTests.Parameters(), FSharpValueOption<string>.ValueNone, new global::Controls.SuperListBoxController(),
			TimelinePartitionScheme.Weekly, FSharpValueOption<global::Da.Arrows.View.ArrowsAnalysisViewState>.ValueNone, Updates.Value.loaded)).Item;
	});

	sealed class Screen : IDisposable
	{
		public readonly DaFolder folder = new();
		public readonly GanttController controller = new();
		/// <summary>
		/// Starts at 0 and is released by the update callback given to Gantt.init; Rows waits on
		/// it.
		/// </summary>
		public readonly SemaphoreSlim updated = new(0);
		public readonly Guid id = Guid.NewGuid();
		/// <summary>
		/// Event pointer at the start of the first period's root, which is where the view is
		/// placed.
		/// </summary>
		public readonly TimelineEventPtr start;
		/// <summary>
		/// Every change replaces this field, so later changes build on earlier ones.
		/// </summary>
		public Gantt.GanttViewState state;

		public Screen()
		{
			var (partitioned, cache) = (Analysis.Value.Item1, Analysis.Value.Item2);
			var root = partitioned.timeline.periodRoots.rawArrayUnsafe[0];
			start = TimelineModule.convertToEventPtr(new TimelineNodePtr(partitioned.timeline, root.Id, TimelineModule.getStartInstant(root)));
			// A no-op callback, used for init's last two callbacks.
			var none = FuncConvert.FromAction<Unit>(_ => { });
			state = Gantt.init(folder.Metadata, id, partitioned, cache, controller, new GanttSlimController(), new global::Controls.SuperGridBoxController(), new global::Controls.SuperGridBoxController(),
				new ScheduleDetailsController(), new SelectedActivityDetailsController(), new SelectedWbsNodeDetailsController(), FuncConvert.FromAction<Unit>(_ => updated.Release()), none, none);
			// Places the view at period 1's start after the reanalysis.
			state = Gantt.updateViewStateAfterReanalysis(controller, partitioned, FSharpValueOption<TimelineEventPtr>.NewValueSome(start), state);
		}

		/// <summary>The rows' labels once the processor has given the rows for the change.</summary>
		public string[] Rows(Func<Gantt.GanttViewState, Gantt.GanttViewState> change)
		{
			state = change(state);
			// Each change must trigger one update callback within 30 seconds, or the test fails.
			Assert.True(updated.Wait(TimeSpan.FromSeconds(30)));
			// The inputs at the start pointer are disposed when Rows returns.
			using var inputs = Analysis.Value.Item2.getInputs(Analysis.Value.Item1.customized, TimelineModule.convertToSimPtr(Analysis.Value.Item1.simulated.simulations, start));
			Gantt.applyStructureUpdate(controller, inputs.inputs, state);
			var repository = (Gantt.GanttDataRepository)controller.SessionParams.Value.repository;
			// The first word of each visible row's label is an activity code or a WBS code.
			return controller.VisibleRowIds.Select(r => repository.GetRowLabel(r).Split(' ')[0]).ToArray();
		}

		public void Dispose()
		{
			// Waits for the processor's queue to stop and clear before the folder is removed.
			state.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
			folder.Dispose();
		}
	}

	[Fact]
	public void The_rows_are_the_instants_activities_sorted_filtered_and_grouped_by_wbs()
	{
		using var screen = new Screen();
		var (p, ptr) = (Analysis.Value.Item1, screen.start);
		Assert.Equal(new[] { "A1000", "A1010", "A1020", "A1030", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090" },
			screen.Rows(s => Gantt.setIsGroupedByWbs(screen.folder.Metadata, screen.id, p, ptr, false, s)));
		Assert.Equal(new[] { "A1090", "A1080", "A1070", "A1060", "A1050", "A1040", "A1030", "A1020", "A1010", "A1000" },
			screen.Rows(s => Gantt.setSortFieldIsAscending(screen.folder.Metadata, screen.id, p, ptr, false, s)));
		// Unstarted or in progress: the finished ones go.
		screen.Rows(s => Gantt.setSortFieldIsAscending(screen.folder.Metadata, screen.id, p, ptr, true, s));
		// With Unstarted on and matching any filter, the rows are the union of the two filters, so
		// the three finished activities drop out.
		screen.Rows(s => Gantt.setFilterIsActive(screen.folder.Metadata, screen.id, p, ptr, Gantt.BuiltInActivityFilter.Unstarted, true, s));
		Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090" },
			screen.Rows(s => Gantt.setFilterIsActive(screen.folder.Metadata, screen.id, p, ptr, Gantt.BuiltInActivityFilter.InProgress, true, s)));
		// The WBS nodes in the unified tree's order, each node's activities before its children.
		Assert.Equal(new[] { "DEMO", "CLS", "A1070", "A1080", "A1090", "CON", "A1040", "A1050", "A1060", "DES", "A1020" },
			screen.Rows(s => Gantt.setIsGroupedByWbs(screen.folder.Metadata, screen.id, p, ptr, true, s)));
		// Both filters at once: nothing is unstarted and in progress.
		Assert.Empty(screen.Rows(s => Gantt.setMustMatchAllFilters(screen.folder.Metadata, screen.id, p, ptr, true, s)));
		// Filter state is saved as a dataset setting holding the text "true".
		Assert.Equal("true", global::Da.Database.tryReadDatasetSetting(screen.folder.Metadata, screen.id, Gantt.GanttBuiltInFilterInProgressSetting).Value);
		// The driving path alone: its activities, none of them constrained.
		screen.Rows(s => Gantt.setFilterIsActive(screen.folder.Metadata, screen.id, p, ptr, Gantt.BuiltInActivityFilter.Unstarted, false, s));
		screen.Rows(s => Gantt.setFilterIsActive(screen.folder.Metadata, screen.id, p, ptr, Gantt.BuiltInActivityFilter.InProgress, false, s));
		screen.Rows(s => Gantt.setIsGroupedByWbs(screen.folder.Metadata, screen.id, p, ptr, false, s));
		Assert.Equal(new[] { "A1020", "A1040", "A1050", "A1060", "A1070", "A1080", "A1090" },
			screen.Rows(s => Gantt.setFilterIsActive(screen.folder.Metadata, screen.id, p, ptr, Gantt.BuiltInActivityFilter.DrivingPath, true, s)));
	}

	[Fact]
	public void Moving_the_selection_down_and_up_selects_the_next_row_and_its_links()
	{
		using var screen = new Screen();
		var (p, cache, ptr) = (Analysis.Value.Item1, Analysis.Value.Item2, screen.start);
		var rows = screen.Rows(s => Gantt.setIsGroupedByWbs(screen.folder.Metadata, screen.id, p, ptr, false, s));
		var sim = TimelineModule.convertToSimPtr(p.simulated.simulations, ptr);
		var slim = new GanttSlimController();
		// Row 3 in the flat order is A1030. One step down gives row 4, A1040, and selects that
		// activity too.
		var state = Gantt.selectRow(cache, p, sim, screen.state, screen.controller, slim, global::Controls.SuperListBoxSelectionOffsetMode.KeepOffset, FSharpValueOption<int>.NewValueSome(3));
		state = Gantt.moveSelectedRowDown(cache, p, sim, state, screen.controller, slim);
		Assert.Equal((4, "A1040"), (state.selectedRow.Value, rows[4]));
		Assert.Equal(4, state.selectedActivity.Value);
		// A1040's predecessors A1020 and A1030 (FS), its successor A1050.
		var codes = p.unified.schedule.network.activityCodes.rawArrayUnsafe;
		// Reads column 0 of every row of a relationship table and sorts it, so the link order does
		// not matter.
		string[] links(Gantt.RelationshipsTableManager table)
		{
			var ids = new System.Collections.Generic.List<int>();
			table.controller.Rows.CollectOrderedIds(ids);
			return table.GetGridCells(ids, new[] { 0 }).Select(c => (string)c.content).OrderBy(c => c).ToArray();
		}
		Assert.Equal(new[] { "A1020", "A1030" }, links(state.predsTableManager));
		Assert.Equal(new[] { "A1050" }, links(state.succsTableManager));
		state = Gantt.moveSelectedRowUp(cache, p, sim, state, screen.controller, slim);
		// Two steps up from row 4 reach row 2, A1020, whose details show it in progress.
		state = Gantt.moveSelectedRowUp(cache, p, sim, state, screen.controller, slim);
		Assert.Equal(("A1020", "In Progress"), (codes[state.selectedActivity.Value], state.selectedActivityDetailsManager.currentInfo.status));
	}

	[Fact]
	public void The_schedule_at_the_selected_entry_exports_as_a_xer_the_parser_reads_back()
	{
		using var screen = new Screen();
		var (p, cache, ptr) = (Analysis.Value.Item1, Analysis.Value.Item2, screen.start);
		var vm = screen.state.exportVM;
		vm.ExportDirectory = Path.Combine(screen.folder.Dir, "export");
		var result = Gantt.exportSchedules(FuncConvert.FromAction<int>(_ => { }), p, ptr, cache, vm, CancellationToken.None);
		// Complete with no ExportError means the export succeeded.
		Assert.True(Assert.IsType<Types.Cancellable<FSharpValueOption<Gantt.ExportError>>.Complete>(result).Item.IsNone);
		var file = Assert.Single(Directory.GetFiles(vm.ExportDirectory));
		Assert.Equal("Selected Timeline Entry Schedule (DD = 08-Jan-24).xer", Path.GetFileName(file), ignoreCase: true);
		var schedule = Assert.Single(Tests.Tools.ToolFolder.Schedules(file));
		// The exported data date is the start pointer's instant, 8 Jan 08:00.
		Assert.Equal(new DateTime(2024, 1, 8, 8, 0, 0), schedule.ProjectInfo.DataDate.Value);
		var a1020 = schedule.Activities.rawArrayUnsafe.Single(a => a.Code == "A1020");
		// A1020 keeps its actual start and a remaining duration of 960.
		Assert.Equal((new DateTime(2024, 1, 2, 8, 0, 0), 960.0), (a1020.ActualStart.Value, a1020.RemainingDuration));
		Assert.Equal(10, schedule.Activities.rawArrayUnsafe.Length);
		// The file just written would now be overwritten, so the count is 1.
		Assert.Equal(FSharpValueOption<int>.NewValueSome(1), Gantt.getNumberOfExportFilesToOverwrite(p, ptr, vm));
	}

	[Fact]
	public void Inside_a_period_a_finished_activity_exports_with_its_actual_dates_as_the_next_update_has_them()
	{
		using var screen = new Screen();
		var p = Analysis.Value.Item1;
		// Thu 11 Jan 08:00: A1020 finished Wed 16:00, A1040 started.
		var ev = p.timeline.timelineEventNodesByPeriod[0].Events.rawArrayUnsafe[2];
		// Exports the schedule at that event rather than at the period start.
		var ptr = TimelineModule.convertToEventPtr(new TimelineNodePtr(p.timeline, ev.Id, TimelineModule.getStartInstant(ev)));
		var vm = screen.state.exportVM;
		vm.ExportDirectory = Path.Combine(screen.folder.Dir, "export");
		Assert.IsType<Types.Cancellable<FSharpValueOption<Gantt.ExportError>>.Complete>(Gantt.exportSchedules(FuncConvert.FromAction<int>(_ => { }), p, ptr, Analysis.Value.Item2, vm, CancellationToken.None));
		var exported = Assert.Single(Tests.Tools.ToolFolder.Schedules(Assert.Single(Directory.GetFiles(vm.ExportDirectory)))).Activities.rawArrayUnsafe;
		var update2 = Tests.Tools.ToolFolder.Schedules(DaFolder.Xer("update2.xer"))[0].Activities.rawArrayUnsafe;
		// Joins five fields into one string, so a single equality check compares them all.
		string row(Activity[] acts, string code) => acts.Single(a => a.Code == code) is var a ? $"{a.PhysicalPercentComplete} {a.ActualStart} {a.ActualFinish} {a.EarlyStart} {a.EarlyFinish}" : null;
		// A1020's progress and dates match what update2 records.
		Assert.Equal(row(update2, "A1020"), row(exported, "A1020"));
		var a1040 = exported.Single(a => a.Code == "A1040");
		Assert.Equal((new DateTime(2024, 1, 11, 8, 0, 0), false), (a1040.ActualStart.Value, a1040.ActualFinish.IsSome));
	}

	[Fact]
	public void Each_periods_snapshots_export_at_its_start_and_half_step()
	{
		using var screen = new Screen();
		var vm = screen.state.exportVM;
		(vm.ExportMode, vm.ExportStartOfPeriod, vm.ExportHalfStep, vm.ExportDirectory) = (Gantt.ExportMode.PerPeriodSnapshots, true, true, Path.Combine(screen.folder.Dir, "export"));
		Assert.IsType<Types.Cancellable<FSharpValueOption<Gantt.ExportError>>.Complete>(Gantt.exportSchedules(FuncConvert.FromAction<int>(_ => { }), Analysis.Value.Item1, screen.start, Analysis.Value.Item2, vm, CancellationToken.None));
		// Two periods with two files each, compared after sorting by name.
		Assert.Equal(new[] { "Period 1 Half-Step (DD = 15-Jan-24).xer", "Period 1 Start (DD = 08-Jan-24).xer", "Period 2 Half-Step (DD = 22-Jan-24).xer", "Period 2 Start (DD = 15-Jan-24).xer" },
			Directory.GetFiles(vm.ExportDirectory).Select(Path.GetFileName).OrderBy(f => f));
		// Period 1's half step: update 1 progressed to update 2's data date, A1020 finished as update 2 has it.
		var halfStep = Assert.Single(Tests.Tools.ToolFolder.Schedules(Path.Combine(vm.ExportDirectory, "Period 1 Half-Step (DD = 15-Jan-24).xer")));
		var update2 = Tests.Tools.ToolFolder.Schedules(DaFolder.Xer("update2.xer"))[0];
		Assert.Equal(update2.ProjectInfo.DataDate, halfStep.ProjectInfo.DataDate);
		Assert.Equal(update2.Activities.rawArrayUnsafe.Single(a => a.Code == "A1020").ActualFinish, halfStep.Activities.rawArrayUnsafe.Single(a => a.Code == "A1020").ActualFinish);
	}
}
