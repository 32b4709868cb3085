/*
 * Drives the shell's update function directly, building each starting model with initialValues
 * from a temporary folder's context. Settings written to that folder's database before the call
 * are read into the first model, and pane changes written back are read by the next initialValues.
 * The tests cover pane layout persistence, screen switching with no dataset, version notices, exit
 * handling, and a loaded dataset's title, report, sort keys, near-critical edit and export result.
 * The dataset test stops the Gantt structure processor in finally, so its queue is cleared even
 * when an assertion fails.
 */
using System;
using System.IO;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;

namespace Tests.Da;

/// <summary>The main loop as it runs: its first model, and update on messages that touch no WPF object.</summary>
public class ShellUpdateTests
{
	/// <summary>
	/// Passes null as update's second argument and keeps only the model (Item1), dropping the
	/// returned command.
	/// </summary>
	static Program.Model Update(DaFolder folder, Program.Msg msg, Program.Model model) => Program.update(folder.Context(), null, msg, model).Item1;

	[Fact]
	public void APaneLayoutChangeIsStoredAndTheNextStartReadsItBack()
	{
		using var folder = new DaFolder();
		// Both settings are written before initialValues runs, so the first model is built from
		// them.
		Database.tryWriteGlobalSetting(folder.Metadata, Program.PaneStates.ganttPaneKey, "wide");
		// The text "Activity ID=80" is read back as one GanttColumn named "Activity ID" with width
		// 80.
		Database.tryWriteGlobalSetting(folder.Metadata, "gantt columns", "Activity ID=80");
		var start = Program.initialValues(folder.Context()).Item1;
		Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]", true, true, false), (start.windowTitle, start.dataset.IsNone, start.modalDisplay.IsNoModal, start.isClosing));
		// a text in no pane's form leaves the pane open at its default size
		Assert.Equal(new Program.ScreenPaneState(true, 250), start.paneStates.gantt);
		Assert.Equal(new[] { new GanttColumn("Activity ID", 80) }, start.ganttColumns);

		var p = start.paneStates;
		var timeline = new Program.ScreenPaneState(false, 120);
		// Copies every pane state from the start model except the timeline, which becomes closed
		// at size 120.
		var panes = new Program.PaneStates(p.arrowsBottom, timeline, p.timelineDetails, p.bottom, p.gantt);
		// The message carries the whole PaneStates plus the key and state of the pane that
		// changed. The model keeps that same object, and a fresh initialValues on this folder
		// reads the stored timeline back.
		var model = Update(folder, Program.Msg.NewUpdatePanes(panes, Program.PaneStates.timelinePaneKey, timeline), start);
		Assert.Same(panes, model.paneStates);
		Assert.Equal(timeline, Program.initialValues(folder.Context()).Item1.paneStates.timeline);
	}

	[Fact]
	public void TheScreenChangesWithoutADataset()
	{
		using var folder = new DaFolder();
		var model = Update(folder, Program.Msg.NewSelectScreen(Screen.Gantt), Program.initialValues(folder.Context()).Item1);
		Assert.Same(Screen.Gantt, model.screen);
	}

	[Fact]
	public void AnotherVersionPublishedIsNoticedAndKept()
	{
		// Runs cic synchronously on an already completed task that yields the given published
		// version, and returns the message it produces.
		Program.Msg check(string published) => Microsoft.FSharp.Control.FSharpAsync.RunSynchronously(Program.cic(Microsoft.FSharp.Control.FSharpAsync.AwaitTask(
			System.Threading.Tasks.Task.FromResult(FSharpValueOption<string>.NewValueSome(published)))), null, null);
		// The running version gives NoOp. A different version gives a message that update stores
		// in latestVersion.
		Assert.Same(Program.Msg.NoOp, check("0.86.0 [BETA]"));
		var notice = check("0.87.0");
		using var folder = new DaFolder();
		Assert.Equal("0.87.0", Update(folder, notice, Program.initialValues(folder.Context()).Item1).latestVersion.Item);
	}

	[Fact]
	public void ExitSavesAndDropsEveryMessageButShutDown()
	{
		using var folder = new DaFolder();
		// Exit returns a closing model showing "Saving" and a non-empty command.
		var (closing, cmd) = Program.update(folder.Context(), null, Program.Msg.Exit, Program.initialValues(folder.Context()).Item1);
		Assert.Equal((true, "Saving"), (closing.isClosing, ((Program.ModalDisplay.SimpleMessage)closing.modalDisplay).Item));
		Assert.False(cmd.IsEmpty);
		// Once isClosing is set, any other message returns the same model instance and an empty
		// command.
		var (after, none) = Program.update(folder.Context(), null, Program.Msg.NewSelectScreen(Screen.Gantt), closing);
		Assert.Same(closing, after);
		Assert.True(none.IsEmpty);
	}

	[Fact]
	public void TheAnalysedDatasetIsShownWithItsReportAndTheSetsName()
	{
		using var folder = new DaFolder();
		var r = PipelineTests.Run(folder, Updates.Value.loaded);
		// The title gains the set's name after a separator, and the dataset keeps the id, name and
		// partitioned value it was given.
		var model = Update(folder, Program.Msg.NewDatasetInitialized(TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1),
			Program.initialValues(folder.Context()).Item1);
		var dataset = model.dataset.Item;
		try
		{
			Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]  \u2662  DEMO", true), (model.windowTitle, model.modalDisplay.IsNoModal));
			Assert.Equal((PipelineTests.DatasetId, "DEMO", r.Item1), (dataset.datasetId, dataset.name, dataset.partitioned));
			// the report of the two periods, on period 1's start (Mon 8 Jan) and its overview
			Assert.Equal(2, dataset.reportData.periods.rawArrayUnsafe.Length);
			Assert.Equal((0, new DateTime(2024, 1, 8, 8, 0, 0)), (dataset.timelineState.currentEvent.PeriodIdx, dataset.timelineState.renderedInstant));
			// the Gantt's rows are the window's controller's, at that point
			Assert.True(model.ganttController.SessionParams.HasValue);
			Assert.Equal(2, dataset.arrowsAnalysis.viewModel.periods.rawArrayUnsafe.Length);

			// the revision lists' order: the lag list's third level, then the calendar list's second level's direction
			var lag = Update(folder, Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.LagChangedKind, 3, RevisionKey.Delta), model);
			var keys = Update(folder, Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.CalendarReassignedKind, 2, RevisionKeyDirection.Descending), lag)
				.dataset.Item.timelineState.revisionSortKeys;
			// The lag change shows up in gbg with ascending order. The calendar change only flips
			// CalendarSecondary's direction, and its key stays ActivityId.
			Assert.Equal((RevisionKey.Delta, RevisionKeyDirection.Ascending), keys.gbg);
			Assert.Equal((RevisionKey.ActivityId, RevisionKeyDirection.Descending), keys.CalendarSecondary);
			Assert.Equal(dataset.timelineState.revisionSortKeys.gbf, keys.gbf);

			// the near-critical edit opened, typed in and cancelled leaves the threshold as it was
			var edited = Update(folder, Program.Msg.NewEditNearCritical(6.5), Update(folder, Program.Msg.StartNearCriticalEdit, model));
			Assert.Equal((true, 6.5), (edited.dataset.Item.simulationSettings.isEditingNearCritical, edited.dataset.Item.simulationSettings.nearCriticalHours));
			// Cancelling clears the flag and restores the threshold to 0.0, the dataset's starting
			// value.
			var cancelled = Update(folder, Program.Msg.CancelNearCriticalEdit, edited).dataset.Item.simulationSettings;
			Assert.Equal((false, 0.0), (cancelled.isEditingNearCritical, cancelled.nearCriticalHours));

			// A workbook written with auto-open on and no program to open it with: the outcome is shown all the same.
			var export = dataset.reportData.exportVM;
			(export.AutoOpen, export.IsInConsolidatedMode, export.ConsolidatedPath) = (true, true, Path.Combine(folder.Dir, "report.xlsx"));
			// Creates the workbook path as an empty file before the completion message is sent.
			File.WriteAllText(export.ConsolidatedPath, "");
			// The returned model is discarded because update writes the result message onto the
			// same export view model that is read below.
			Update(folder, Program.Msg.NewOnReportExportComplete(Types.Cancellable<FSharpValueOption<global::Da.Report.Core.ExportError>>.NewComplete(
				FSharpValueOption<global::Da.Report.Core.ExportError>.ValueNone)), model);
			Assert.Equal("The report was exported.", export.ResultMessage);
		}
		finally
		{
			// Waits until the processor has stopped and its queue is cleared, so no request
			// outlives the test.
			dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
		}
	}
}
