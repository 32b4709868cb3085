using System;
using Da;
using Xunit;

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
}
