using System;
using System.Collections.Generic;
using System.Linq;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Da.CustomizationTests;
using ReportCore = Da.Report.Core;

namespace Tests.Da;

/// <summary>
/// The dataset model of the DEMO updates as the window holds it after the analysis, and the
/// network and report screens on it (see PipelineTests for the analysis, SimulationTests for the
/// updates: A1050, inside the chain A1040-A1050-A1060, grows from 40 to 56 h in period 1).
/// </summary>
public class ScreensTests
{
	static Annotations.DatasetModel<Unit> Model(DaFolder folder)
	{
		var r = PipelineTests.Run(folder, Updates.Value.loaded);
		return Annotations.createDatasetModel(folder.Metadata, PipelineTests.DatasetId, "DEMO", SimulationTests.Parameters(), new ElementHandle(0, 0), r.Item2, r.Item1,
			PipelineTests.ViewState(folder, r, new global::Controls.SuperGridBoxController()), (Unit)null, null, new global::Controls.SuperListBoxController(),
			new global::Da.Views.ActivityHistogramsTableController(), new global::Controls.SuperGridBoxController(), new LaneShadingProfile[0]);
	}

	/// <summary>The model with the network screen in the given modes.</summary>
	static Annotations.DatasetModel<Unit> WithModes(Annotations.DatasetModel<Unit> m, ColorsMode colors, LabelsMode labels)
	{
		var n = m.networkViewState;
		return new(m.datasetId, m.name, m.simulationSettings, m.schedule, m.partitioned, m.timelineState, m.cache, m.activityHistograms, m.reportData, m.arrowsAnalysis,
			new Annotations.NetworkViewState(n.isLegendPaneExpanded, colors, labels, n.annotationState, n.controller, n.chainLabels, n.chainFullLabels), null, m.elementViews, m.activityFind);
	}

	static Simulation.SimulationPtr Start(Simulation.DiffSimulation s) => new(s, FSharpValueOption<int>.ValueNone, s.diff.pre.dataDate);

	static Simulation.SimulationPtr End(Simulation.DiffSimulation s)
	{
		var events = s.streamedIrregularActuals.rawArrayUnsafe;
		return new(s, FSharpValueOption<int>.NewValueSome(events.Length - 1), events[^1].end_instant);
	}

	static NetworkRenderInputs Render(Annotations.DatasetModel<Unit> m, Simulation.SimulationPtr ptr) => Program.renderNetwork(m, ptr).Value.networkRenderInputs;

	[Fact]
	public void TheDatasetModelOpensOnTheFirstPeriodsStartWithItsReport()
	{
		using var folder = new DaFolder();
		var model = Model(folder);
		var timeline = model.timelineState;

		Assert.Equal((0, At(7, 8)), (timeline.currentEvent.PeriodIdx, timeline.currentEvent.Instant));
		// The start of period 1 on Mon 8 Jan, handing over Thu 1 Feb 16:00.
		Assert.Equal((new DateTime(2024, 1, 8, 8, 0, 0), new DateTime(2024, 2, 1, 16, 0, 0)), (timeline.renderedInstant, timeline.renderedTargetFinish));
		Assert.Equal((0, ReportSection.Overview, 0), (model.reportData.__currentPeriod, model.reportData.currentSection, model.arrowsAnalysis.viewModel.PeriodVM.PeriodId));
		Assert.Equal((0.0, false), (model.simulationSettings.nearCriticalHours, model.activityFind.isFindActive));
		// The dates are coloured a day each from the first data date to the latest finish, Tue 6 Feb.
		Assert.Equal(("Mon 8-Jan-24", "Tue 6-Feb-24"), (model.elementViews.timeRangeViews[0].label, model.elementViews.timeRangeViews[^1].label));
	}

	[Fact]
	public void TheFinishDateColoursRedderAsTheGrowthPushesTheHandover()
	{
		using var folder = new DaFolder();
		var model = WithModes(Model(folder), ColorsMode.FinishDateColors, LabelsMode.ActCodeOnly);
		var sim = model.partitioned.simulated.simulations[0];
		var ranges = model.elementViews.timeRangeViews;
		Color colorOf(NetworkRenderInputs r, string label) => r.ColorSets[r.VertexData.Single(v => v.label == label).colorSetId].Single();

		// A1090 hands over Thu 1 Feb at the start; A1050's growth pushes it to Tue 6 Feb, the last
		// and reddest range (its start is taken before the end's render repaints the vertices).
		var atStart = colorOf(Render(model, Start(sim)), "A1090");
		var atEnd = colorOf(Render(model, End(sim)), "A1090");
		Assert.Equal(ranges.Single(t => t.label == "Thu 1-Feb-24").color, atStart);
		Assert.Equal((ranges[^1].color, 242, 97, 97), (atEnd, (int)atEnd.R, (int)atEnd.G, (int)atEnd.B));
	}

	[Fact]
	public void TheLabelsShowTheCodesOrCodesAndNamesAndAChainByItsEnds()
	{
		using var folder = new DaFolder();
		var model = Model(folder);
		var start = Start(model.partitioned.simulated.simulations[0]);

		Assert.Equal(new[] { "FIN", "A1000 and A1010", "A1020", "A1030", "A1040 ... 1 ... A1060", "A1070", "A1100", "A1080", "A1090" },
			Render(model, start).VertexData.Select(v => v.label));
		var named = Render(WithModes(model, ColorsMode.NoColors, LabelsMode.ActCodeAndName), start).VertexData;
		Assert.Equal(("A1020: Design and permits", "A1040: Excavation ... 1 ... A1060: Steel erection"), (named[2].label, named[4].label));
		Assert.All(Render(WithModes(model, ColorsMode.NoColors, LabelsMode.NoLabel), start).VertexData, v => Assert.Equal("", v.label));
	}

	[Fact]
	public void ChoosingAPeriodMovesTheReportAndTheArrowsScreenToItAndSectionsRememberTheirChild()
	{
		using var folder = new DaFolder();
		var model = Model(folder);
		var toc = new global::Controls.SuperListBoxController();
		var simulated = model.partitioned.simulated;
		var (report, histograms) = ReportCore.initTableOfContents(simulated, toc, new LaneShadingProfile[0], model.arrowsAnalysis, model.activityHistograms, model.reportData);
		var ids = new List<int>();
		toc.CollectOrderedIds(ids);
		Assert.Equal(new[] { 0, 6, 1, 2, 7, 3, 4, 5 }, ids);

		report = ReportCore.goToSection(simulated, toc, new LaneShadingProfile[0], report, model.arrowsAnalysis, histograms, ReportSection.Arrows);
		(report, histograms) = ReportCore.setCurrentPeriod(simulated, new LaneShadingProfile[0], report, model.arrowsAnalysis, histograms, 1);
		// Period 2 runs from Mon 15 Jan; the arrows screen, open, shows its arrows.
		Assert.Equal((1, 1, new DateTime(2024, 1, 15, 8, 0, 0)), (report.__currentPeriod, histograms.currentPeriod, report.vm.PeriodStart));
		Assert.Equal((1, true), (model.arrowsAnalysis.viewModel.PeriodVM.PeriodId, model.arrowsAnalysis.viewModel.IsViewOpen));
		// Back to the overview and into the analysis period again: its last child, Arrows.
		report = ReportCore.goToSectionWithIdx(simulated, toc, new LaneShadingProfile[0], report, model.arrowsAnalysis, histograms, 0);
		report = ReportCore.goToSectionWithIdx(simulated, toc, new LaneShadingProfile[0], report, model.arrowsAnalysis, histograms, 1);
		Assert.Equal((4, ReportSection.Arrows), (report.currentTableOfContentsIndex, report.currentSection));
	}

	[Fact]
	public void AChartModeIsKeptAndTheNextReportOpensWithIt()
	{
		using var folder = new DaFolder();
		var model = Model(folder);
		Assert.Equal(CurCumChartSeriesMode.Cumulative, model.reportData.overview.cumAccelChartSeriesMode);

		var report = ReportCore.updateCumAccelChartSeriesMode(folder.Metadata, CurCumChartSeriesMode.Current, model.reportData);
		report = ReportCore.updateProjectFinishChartXAxisMode(folder.Metadata, CurCumChartXAxisMode.PeriodNumber, report);
		Assert.Equal((CurCumChartSeriesMode.Current, CurCumChartXAxisMode.PeriodNumber), (report.overview.cumAccelChartSeriesMode, report.overview.projectFinishChartXAxisMode));
		var again = Model(folder).reportData.overview;
		Assert.Equal((CurCumChartSeriesMode.Current, CurCumChartXAxisMode.PeriodNumber, CurCumChartSeriesMode.Current),
			(again.cumAccelChartSeriesMode, again.projectFinishChartXAxisMode, again.projectRemDurChartSeriesMode));
	}
}
