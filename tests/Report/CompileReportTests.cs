using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Tests.Da;
using Xunit;
using Main = global::Da.Report.Export.Main;
using ReportCore = global::Da.Report.Core;
using static Tests.Report.ReportPipeline;

namespace Tests.Report;

/// <summary>
/// compileReport on the DEMO updates. Working days run 08:00-16:00, Monday to Friday. The project
/// finishes Thu 1 Feb 16:00 in update 1, Mon 5 Feb 16:00 in update 2 and Wed 7 Feb 16:00 in
/// update 3. In period 1, A1020 finished a day late (480 working minutes more at complete) and
/// A1050's duration grew from 40 h to 56 h (960 more), both on the driving path: on update 1's
/// network the half step finishes Tue 6 Feb 16:00, three working days (Fri, Mon, Tue) after Thu 1
/// Feb; update 2's revisions then take a day back to Mon 5 Feb. Period 2 ran as update 2 planned
/// and its revisions moved the finish two working days, to Wed 7 Feb.
/// </summary>
public class CompileReportTests
{
	[Fact]
	public void EachPeriodCarriesTheProjectFinishAtItsStartHalfStepAndEnd()
	{
		var periods = Updates.Value.report.periods.rawArrayUnsafe;
		Assert.Equal(new[] { 1, 2 }, periods.Select(p => p.periodNumber));
		Assert.Equal(new[] { (At(1, 8, 8), At(1, 15, 8)), (At(1, 15, 8), At(1, 22, 8)) }, periods.Select(p => (p.periodStart, p.periodFinish)));
		Assert.Equal(new[] { (At(2, 1, 16), At(2, 6, 16), At(2, 5, 16)), (At(2, 5, 16), At(2, 5, 16), At(2, 7, 16)) },
			periods.Select(p => (p.targetFinishAtStart, p.targetFinishAtHalfStep, p.targetFinishAtFinish)));
		Assert.Equal(new[] { (3.0, -1.0, 2.0), (0.0, 2.0, 2.0) }, periods.Select(p => (p.progressImpactDays, p.revisionImpactDays, p.netImpactDays)));
		Assert.Equal(new[] { At(2, 1, 16), At(2, 5, 16), At(2, 7, 16) }, Updates.Value.report.overview.projectFinishChartData.targetFinishes);
	}

	[Fact]
	public void TheGrownActivityAndTheLateOneAreThePeriodsImpactfulProgress()
	{
		var period = Updates.Value.report.periods.rawArrayUnsafe[0];
		// The largest first: A1050 two days (960 working minutes), A1020 one (480).
		Assert.Equal(new[] { ("A1050", 2.0, true, 960), ("A1020", 1.0, true, 480) },
			period.progressTableEntries.Select(e => (e.code, e.workDays, e.isImpactful, e.stats.delta)));
		Assert.Empty(Updates.Value.report.periods.rawArrayUnsafe[1].progressTableEntries);
	}

	[Fact]
	public void ANewReportOfTheDatasetOffersItsLastExportsChoices()
	{
		using var folder = new DaFolder();
		var id = Guid.NewGuid();
		object dialog()
		{
			var vm = ReportCore.compileReport(folder.Metadata, Updates.Value.cache, id, System.Array.Empty<int>(), 3, FSharpValueOption<ReportCore.ReportDataVM>.ValueNone,
				Updates.Value.partitioned).exportVM;
			return (vm.IsInConsolidatedMode, vm.ConsolidatedPath, vm.SeparatedDirectory, vm.EnableMacros, vm.UseExportPrefix, vm.ExportPrefix,
				vm.IncludeProjectOverviewRevisions, vm.IncludeProjectOverviewLPs, vm.IncludeIntermediateLPs);
		}
		// Never exported: one workbook, nothing included.
		Assert.Equal((true, "", "", false, false, "", false, false, false), dialog());

		// An export stores its choices once saved (exporterLogic's last step): a folder of .xlsm
		// workbooks with a prefix, then one .xlsx workbook without; the folder and prefix stay.
		Main.storeExportSettings(folder.Metadata, id, Main.ExportMode.NewSeparated("/reports"), true, true, true, false, FSharpValueOption<string>.NewValueSome("Alpha"));
		Assert.Equal((false, "", "/reports", true, true, "Alpha", true, true, false), dialog());
		Main.storeExportSettings(folder.Metadata, id, Main.ExportMode.NewConsolidated("/reports/r.xlsx"), false, true, false, false, FSharpValueOption<string>.ValueNone);
		Assert.Equal((true, "/reports/r.xlsx", "/reports", false, false, "Alpha", true, false, false), dialog());
	}
}
