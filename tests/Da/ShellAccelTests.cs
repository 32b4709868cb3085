using System;
using System.Collections.Generic;
using System.Linq;
using Da;
using Da.Shared;
using Xunit;

namespace Tests.Da;

/// <summary>The report's cumulative acceleration detail as update fills it, on the DEMO updates analysed towards the handover.</summary>
public class ShellAccelTests
{
	[Fact]
	public void APeriodsAccelerationDetailGivesEachActivitysShareOfTheChartsChanges()
	{
		using var folder = new DaFolder();
		var (ctx, services) = (folder.Context(), new Program.Services(global::Da.Core.BasicAnalysis.getService()));
		var r = PipelineTests.Run(folder, CustomizationTests.Updates.Value.loaded);
		var model = Program.update(ctx, services, Program.Msg.NewDatasetInitialized(TimeSpan.FromSeconds(1), PipelineTests.DatasetId, "DEMO", r.Item2, r.Item3, r.Item1),
			Program.initialValues(ctx).Item1).Item1;
		void send(Program.Msg msg)
		{
			var (m, cmd) = Program.update(ctx, services, msg, model);
			model = m;
			foreach (var next in ShellScreensTests.Run(cmd, cmd.Length)) send(next);
		}
		try
		{
			// The handover chosen as the target (analysed again), then the drilldown on the chart's period 2.
			send(Program.Msg.NewSetTargetActivityView(new ElementHandle(1, CustomizationTests.Act(r.Item1.customized, "A1090"))));
			send(Program.Msg.NewGoToPeriodCumAccel(1));
			var dataset = model.dataset.Value;
			Assert.Equal((ReportSection.AccelExpl, 1), (dataset.reportData.currentSection, dataset.reportData.__currentPeriod));
			var table = model.reportCumAccelDetailTableController;
			string[] rows()
			{
				var ids = new List<int>();
				table.Rows.CollectOrderedIds(ids);
				return ids.Select(row => string.Join(" ", table.DataSource.GetGridCells(new[] { row }, new[] { 0, 1, 2, 3 }).Select(c => c.content))).ToArray();
			}
			// Mon 15 to Mon 22 Jan, the hours left before the handover: A1040 finished its 16 h and A1050 worked 24 of
			// its 56 h (Wed 17 to Mon 22) by the half step; update 3 added A1100's 40 h (A1070, gone there, is not walked).
			Assert.Equal(new[] { "A1040 Excavation -16 0", "A1050 Foundations -24 0", "A1100 Cladding 0 40", "Total  -40 40" }, rows());
			// Their sum is the chart's period 2: progress took 40 h away, the revisions added 40 h.
			var chart = dataset.reportData.overview.cumAccelChartData;
			var changes = dataset.activityHistograms.CumAccerDetail.CumAccelPeriodTotals.CumulativeByActivity.Values;
			Assert.Equal((0L, 2400L, 2400L, 0L), (chart.progressIncreases[1], chart.progressDecreases[1], chart.revisionIncreases[1], chart.revisionDecreases[1]));
			Assert.Equal((0L, -2400L, 2400L, 0L), (changes.Sum(c => Math.Max(0, c.progress)), changes.Sum(c => Math.Min(0, c.progress)),
				changes.Sum(c => Math.Max(0, c.revision)), changes.Sum(c => Math.Min(0, c.revision))));

			// Period 1, Mon 8 to Mon 15 Jan: A1020 finished its last 16 h, A1040 worked 16 of its 32 h, and A1050's growth
			// from 40 to 56 h is one of the period's events before the half step (see SimulationTests).
			send(Program.Msg.NewGoToPeriodDetail(0));
			Assert.Equal(new[] { "A1020 Design and permits -16 0", "A1040 Excavation -16 0", "A1050 Foundations 16 0", "Total  -16 0" }, rows());
			Assert.Equal((960L, 1920L, 0L, 0L), (chart.progressIncreases[0], chart.progressDecreases[0], chart.revisionIncreases[0], chart.revisionDecreases[0]));
		}
		finally
		{
			model.dataset.Value.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue().Wait();
		}
	}
}
