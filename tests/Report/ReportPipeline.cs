using System;
using System.Threading;
using Da;
using Da.Arrows;
using Da.Shared;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using Tests.Da;
using ReportCore = global::Da.Report.Core;

namespace Tests.Report;

/// <summary>
/// The pipeline's result for the three DEMO updates (tests/Da/Xer), as the program builds it
/// after the load: simulated towards the project finish, partitioned into a compressed timeline,
/// and its report compiled. The report's settings are read from a database that isn't there, so
/// the charts keep their default modes.
/// </summary>
internal static class ReportPipeline
{
	static readonly FSharpFunc<int, Unit> Ignore = FuncConvert.FromAction<int>(_ => { });

	internal static readonly Types.DatabaseMetadata NoDatabase =
		new(new Types.ConnectionStrings("Data Source=/nonexistent/dir/main.db", "Data Source=/nonexistent/dir/cache.db"), "", "");

	internal sealed record Result(ScheduleCaching.ScheduleInputsOutputsCache cache, Core.PartitionedDataset partitioned, ReportCore.ReportData report);

	internal static readonly Lazy<Result> Updates = new(() =>
	{
		var customized = CustomizationTests.Updates.Value.customized;
		var parameters = new Simulation.SimulationParameters(Engine.BackwardPassTarget.ProjectFinish, 0, ActivityProgressMode.DecreasesOnlyCappedToWorkingTime, false, false);
		var cache = new ScheduleCaching.ScheduleInputsOutputsCache(customized.unified.schedule, 2, 2, 2);
		var simulated = Core.simulatedDatasetOf(CancellationToken.None, cache, parameters, customized,
			Simulation.simulateDataset(CancellationToken.None, Ignore, parameters, customized), TimeSpan.Zero);
		var partitioned = DelayCalculation.partitionDataset(CancellationToken.None, new global::Controls.SuperListBoxController(), TimelinePartitionScheme.Compressed, simulated);
		var report = ReportCore.compileReport(NoDatabase, cache, Guid.NewGuid(), System.Array.Empty<int>(), 3, FSharpValueOption<ReportCore.ReportDataVM>.ValueNone, partitioned);
		return new Result(cache, partitioned, report);
	});

	/// <summary>An instant of the updates' base date (Mon 2024-01-01 00:00): the day of the year from 0, the hour.</summary>
	internal static DateTime At(int month, int day, int hour) => new(2024, month, day, hour, 0, 0);
}
