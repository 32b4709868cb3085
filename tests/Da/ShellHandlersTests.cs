using System;
using Da;
using Microsoft.FSharp.Core;
using Xunit;
using Result = System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>;

namespace Tests.Da;

/// <summary>The main loop's handlers of the analysis lifecycle, on the DEMO updates (see PipelineTests).</summary>
public class ShellHandlersTests
{
	static Program.Model WithTitleAndModal(Program.Model m, string title, Program.ModalDisplay modal) =>
		new(title, m.ckm, m.ckn, modal, m.ckp, m.ckq, m.ckr, m.cks, m.ckt, m.cku, m.ckv, m.ckw, m.ckx, m.cky, m.ckz, m.cla, m.clb, m.clc, m.cld, m.cle, m.clf, m.clg, m.clh, m.cli, m.clj);

	[Fact]
	public async System.Threading.Tasks.Task StartingTheAnalysisOfALoadedDatasetGivesTheAnalysedDatasetWithItsStoredSettings()
	{
		using var folder = new DaFolder();
		var ctx = folder.Context();
		var model = Program.initialValues(ctx).Item1;
		var id = Guid.NewGuid();
		Database.tryWriteDatasetSetting(folder.Metadata, id, "activity progress mode (RD changes)", "all changes");
		Database.tryWriteDatasetSetting(folder.Metadata, id, "treat irregular actuals as progress", "true");
		var stored = new DatasetManagement.StoredDataset(id, 1, folder.Dir, 0, "DEMO", DateTime.Now, DateTime.Now, Tuple.Create(0, 86, 0), Tuple.Create(0, 86, 0));

		var run = await Program.startDatasetAnalysis(ctx, new Program.Services(global::Da.Core.BasicAnalysis.getService()), model, null, stored,
			CustomizationTests.Updates.Value.loaded, new Progress<DelayCalculation.CalculationProgress>(), null);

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
		var model = WithTitleAndModal(Program.initialValues(folder.Context()).Item1, "Belrovel Delay Analyzer 0.86.0 [BETA]  ♢  DEMO", Program.ModalDisplay.CalculationProgress);

		var (restored, cmd) = Program.cip(folder.Context(), Program.Msg.NewCancelDatasetProcessing(Program.RestorationStep.NewRestorePrevTitle("Belrovel Delay Analyzer 0.86.0 [BETA]")), model, null);

		Assert.Equal(("Belrovel Delay Analyzer 0.86.0 [BETA]", true, true), (restored.windowTitle, restored.modalDisplay.IsNoModal, cmd.IsEmpty));
		Assert.Same(model.timelineController, restored.timelineController);
	}

	[Fact]
	public void WithoutADatasetRestoringTheBackwardPassTargetOnlyClosesTheProgress()
	{
		using var folder = new DaFolder();
		var model = WithTitleAndModal(Program.initialValues(folder.Context()).Item1, "T", Program.ModalDisplay.CalculationProgress);
		var step = Program.RestorationStep.NewRestoreBackwardPassTarget(global::Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish, default);

		var restored = Program.cip(folder.Context(), Program.Msg.NewCancelDatasetProcessing(step), model, null).Item1;

		Assert.Equal(("T", true, true), (restored.windowTitle, restored.modalDisplay.IsNoModal, restored.dataset.IsNone));
	}

	[Fact]
	public void AHungSimulationIsFoundInsideAnAggregate()
	{
		var hung = new Simulation.HungSimulation("period 1");
		Assert.True(Program.cjz(new AggregateException(new InvalidOperationException(), new AggregateException(hung))));
		Assert.False(Program.cjz(new AggregateException(new InvalidOperationException())));
	}
}
