using System;
using System.Threading;
using Da;
using Da.Arrows;
using Da.Shared;
using Microsoft.FSharp.Core;
using Tests.Da;
using Xunit;
using ReportCore = global::Da.Report.Core;

namespace Tests.Report;

/// <summary>
/// The pipeline's result for the three DEMO updates (tests/Da/Xer), as the program builds it
/// after the load (initialPipeline, towards the project finish, into a compressed timeline), and
/// its report compiled. The report's settings are read from a database that isn't there, so
/// the charts keep their default modes.
/// </summary>
internal static class ReportPipeline
{
	internal static readonly Types.DatabaseMetadata NoDatabase =
		new(new Types.ConnectionStrings("Data Source=/nonexistent/dir/main.db", "Data Source=/nonexistent/dir/cache.db"), "", "");

	internal sealed record Result(ScheduleCaching.ScheduleInputsOutputsCache cache, Core.PartitionedDataset partitioned, ReportCore.ReportData report);

	internal static readonly Lazy<Result> Updates = new(() => Run(CustomizationTests.Updates.Value.loaded));

	/// <summary>The pipeline's result and report for a loaded dataset.</summary>
	internal static Result Run(ScheduleCaching.LoadedDataset loaded)
	{
		using var folder = new DaFolder();
		var (partitioned, cache, _) = Assert.IsType<Types.Cancellable<Tuple<Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, View.ArrowsAnalysisResults>>.Complete>(
			DelayCalculation.initialPipeline(CancellationToken.None, new Progress<DelayCalculation.CalculationProgress>(), folder.Context(), global::Da.Core.BasicAnalysis.getService(),
				SimulationTests.Parameters(), FSharpValueOption<string>.ValueNone, new global::Controls.SuperListBoxController(), TimelinePartitionScheme.Compressed,
				FSharpValueOption<View.ArrowsAnalysisViewState>.ValueNone, loaded)).Item;
		var report = ReportCore.compileReport(NoDatabase, cache, Guid.NewGuid(), System.Array.Empty<int>(), 3, FSharpValueOption<ReportCore.ReportDataVM>.ValueNone, partitioned);
		return new Result(cache, partitioned, report);
	}

	/// <summary>A date of 2024 at an hour.</summary>
	internal static DateTime At(int month, int day, int hour) => new(2024, month, day, hour, 0, 0);
}
