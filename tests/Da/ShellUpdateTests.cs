using System;
using Da;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;

namespace Tests.Da;

/// <summary>The main loop as it runs: its first model, and update on messages that touch no WPF object.</summary>
public class ShellUpdateTests
{
	[Fact]
	public void TheFirstModelHasTheStoredLayoutAndNoDataset()
	{
		using var folder = new DaFolder();
		Database.tryWriteGlobalSetting(folder.Metadata, Program.PaneStates.timelinePaneKey, "collapsed;120");
		Database.tryWriteGlobalSetting(folder.Metadata, Program.PaneStates.ganttPaneKey, "wide");
		Database.tryWriteGlobalSetting(folder.Metadata, "gantt columns", "Activity ID=80");
		var model = Program.initialValues(folder.Context()).Item1;
		Assert.Equal(new Program.ScreenPaneState(false, 120), model.paneStates.timeline);
		// a text in no pane's form leaves the pane open at its default size
		Assert.Equal(new Program.ScreenPaneState(true, 250), model.paneStates.gantt);
		Assert.Equal(new[] { new global::Da.Shared.GanttColumn("Activity ID", 80) }, model.ganttColumns);
		Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]", true, true, false), (model.windowTitle, model.dataset.IsNone, model.modalDisplay.IsNoModal, model.isClosing));
	}

	[Fact]
	public void TheAnalysedDatasetIsShownWithItsReportAndTheSetsName()
	{
		using var folder = new DaFolder();
		var r = PipelineTests.Run(folder, Updates.Value.loaded);
		var start = Program.initialValues(folder.Context()).Item1;
		var model = Program.datasetInitialized(folder.Context(), start, TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1).Item1;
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
		}
		finally
		{
			dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
		}
	}
}
