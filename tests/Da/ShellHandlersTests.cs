/*
 * Drives the program's update function and its analysis entry point through a dataset's analysis
 * lifecycle: a dataset the open dialog loaded, a direct start of the analysis with settings
 * written to the metadata store beforehand, cancellation with two restoration steps, and the
 * search for a hung simulation nested in aggregate exceptions. Each test builds a fresh model from
 * Program.initialValues on its own temporary DaFolder and changes only the title, modal and dialog
 * through WithTitleAndModal. Where the commands update returns matter, ShellScreensTests.Run
 * executes them and waits for their messages.
 */
using System;
using Da;
using Microsoft.FSharp.Core;
using Xunit;
using Result = System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>;

namespace Tests.Da;

/// <summary>The main loop's handlers of the analysis lifecycle, on the DEMO updates (see PipelineTests).</summary>
public class ShellHandlersTests
{
	/// <summary>
	/// Copies every field of the model into a new Model, replacing the window title and the modal
	/// display; the dialog replaces datasetManagement only when one is given, otherwise the current
	/// value is kept. The constructor is positional, so any field added to Program.Model has to be
	/// inserted here at its place.
	/// </summary>
	static Program.Model WithTitleAndModal(Program.Model m, string title, Program.ModalDisplay modal, DatasetManagement.OpenProjectModel dialog = null) =>
		new(title, m.paneStates, m.ganttColumns, modal, m.dataset, m.arrowsDetailsController, m.ganttController, m.ganttSelectedActivityDetailsController, m.reportCumAccelDetailTableController, m.ganttSelectedWbsNodeDetailsController, m.ganttPredecessorsController, m.ganttSlimController, m.ganttSuccessorsController, m.timelineController, m.ganttScheduleDetailsController, m.reportSimpleAnalysisGanttController, m.reportActivityHistogramsTableController, m.reportTableOfContentsController, m.screen, m.nearCriticalEdit,
			dialog == null ? m.datasetManagement : FSharpValueOption<DatasetManagement.OpenProjectModel>.NewValueSome(dialog), m.isClosing, m.cancellation, m.calculationProgress, m.latestVersion);

	[Fact]
	public void TheDatasetTheDialogLoadedIsAnalysedUnderItsNameBehindTheProgress()
	{
		using var folder = new DaFolder();
		var ctx = folder.Context();
		var start = Program.initialValues(ctx).Item1;
		// The model starts with the open-project dialog set, so the IsNone check below shows that
		// handling the loaded message closed it.
		var model = WithTitleAndModal(start, start.windowTitle, start.modalDisplay, DatasetManagement.emptyOpenProjectModel(folder.Metadata));
		// The stored record's id is what the DatasetInitialized message hands back as item2.
		var stored = new DatasetManagement.StoredDataset(Guid.NewGuid(), 1, folder.Dir, 0, "DEMO", DateTime.Now, DateTime.Now, Tuple.Create(0, 86, 0), Tuple.Create(0, 86, 0));
		var loaded = DatasetManagement.Msg.NewExternal(DatasetManagement.ExternalMsg.NewDatasetLoaded(stored, "DEMO", CustomizationTests.Updates.Value.loaded));

		var (waiting, cmd) = Program.update(ctx, new Program.Services(global::Da.Core.BasicAnalysis.getService()), Program.Msg.NewDatasetManagement(loaded), model);

		// The title gains the dataset's name after the separator, the calculation progress modal
		// is shown and the dialog is gone, all before any command has run.
		Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]  \u2662  DEMO", Program.ModalDisplay.CalculationProgress, true), (waiting.windowTitle, waiting.modalDisplay, waiting.datasetManagement.IsNone));
		// the first command shows the window (WPF), the other runs the analysis
		var analysed = Assert.IsType<Program.Msg.DatasetInitialized>(Assert.Single(ShellScreensTests.Run(cmd.Tail, 1)));
		// Item6 carries the timeline; the DEMO updates analysed here give it two period roots.
		Assert.Equal((stored.id, "DEMO", 2), (analysed.item2, analysed.item3, analysed.item6.timeline.periodRoots.rawArrayUnsafe.Length));
	}

	[Fact]
	public async System.Threading.Tasks.Task StartingTheAnalysisOfALoadedDatasetGivesTheAnalysedDatasetWithItsStoredSettings()
	{
		using var folder = new DaFolder();
		var ctx = folder.Context();
		var model = Program.initialValues(ctx).Item1;
		var id = Guid.NewGuid();
		// Both settings are stored under the dataset's id before the analysis starts, and the
		// asserts below show the stored strings are read back as ActivityProgressMode.AllChanges
		// and true.
		Database.tryWriteDatasetSetting(folder.Metadata, id, "activity progress mode (RD changes)", "all changes");
		Database.tryWriteDatasetSetting(folder.Metadata, id, "treat irregular actuals as progress", "true");
		var stored = new DatasetManagement.StoredDataset(id, 1, folder.Dir, 0, "DEMO", DateTime.Now, DateTime.Now, Tuple.Create(0, 86, 0), Tuple.Create(0, 86, 0));

		// The progress reporter has no handler; the result is a Cancellable, which this test
		// expects to be Complete.
		var run = await Program.startDatasetAnalysis(ctx, new Program.Services(global::Da.Core.BasicAnalysis.getService()), model, null, stored,
			CustomizationTests.Updates.Value.loaded, new Progress<DelayCalculation.CalculationProgress>(), null);

		// Item follows the Result alias order: partitioned dataset, cache, arrows results.
		var partitioned = Assert.IsType<Types.Cancellable<Result>.Complete>(run).Item.Item1;
		Assert.Equal(2, partitioned.timeline.periodRoots.rawArrayUnsafe.Length);
		var parameters = partitioned.simulated.simulationParameters;
		// the settings not stored take their defaults: towards the project finish, no synthetic actuals
		Assert.Equal((ActivityProgressMode.AllChanges, true, false, true),
			(parameters.ActivityProgressMode, parameters.TreatIrregularActualsAsProgress, parameters.UseSyntheticActuals, parameters.backwardPassTarget.Equals(global::Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish)));
	}

	[Fact]
	public void CancellingTheAnalysisRestoresThePreviousTitleAndClosesTheProgress()
	{
		using var folder = new DaFolder();
		// The model looks like one that update left while an analysis runs: title with the dataset
		// name and the progress modal open.
		var model = WithTitleAndModal(Program.initialValues(folder.Context()).Item1, "Belrovel Delay Analyzer 0.86.0 [BETA]  ♢  DEMO", Program.ModalDisplay.CalculationProgress);

		// The cancel message carries the title to put back; no services are passed, and the
		// handling does without them.
		var (restored, cmd) = Program.update(folder.Context(), null, Program.Msg.NewCancelDatasetProcessing(Program.RestorationStep.NewRestorePrevTitle("Belrovel Delay Analyzer 0.86.0 [BETA]")), model);

		// No follow-up commands, and the controllers are carried over rather than recreated, as
		// the Same check on the timeline controller shows.
		Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]", true, true), (restored.windowTitle, restored.modalDisplay.IsNoModal, cmd.IsEmpty));
		Assert.Same(model.timelineController, restored.timelineController);
	}

	[Fact]
	public void WithoutADatasetRestoringTheBackwardPassTargetOnlyClosesTheProgress()
	{
		using var folder = new DaFolder();
		// The initial model holds no dataset, so restoring the backward pass target finds nothing
		// to change and only the modal closes.
		var model = WithTitleAndModal(Program.initialValues(folder.Context()).Item1, "T", Program.ModalDisplay.CalculationProgress);
		var step = Program.RestorationStep.NewRestoreBackwardPassTarget(global::Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish, default);

		var restored = Program.update(folder.Context(), null, Program.Msg.NewCancelDatasetProcessing(step), model).Item1;

		Assert.Equal(("T", true, true), (restored.windowTitle, restored.modalDisplay.IsNoModal, restored.dataset.IsNone));
	}

	[Fact]
	public void AHungSimulationIsFoundInsideAnAggregate()
	{
		var hung = new Simulation.HungSimulation("period 1");
		// The hung simulation is the second inner exception of a nested aggregate, so
		// isHungSimulationException has to look past the first inner exception and into nested
		// aggregates.
		Assert.True(Program.isHungSimulationException(new AggregateException(new InvalidOperationException(), new AggregateException(hung))));
		// An aggregate holding only other exceptions gives false.
		Assert.False(Program.isHungSimulationException(new AggregateException(new InvalidOperationException())));
	}
}
