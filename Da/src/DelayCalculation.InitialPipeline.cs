using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Da.Arrows;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>How far the analysis is: the step it is in and the percent of the whole done.</summary>
        [Serializable]
        public sealed class CalculationProgress
        {
            public CalculationProgress(string step, int percent) => (this.step, this.percent) = (step, percent);

            public string step { get; }
            public int percent { get; }
        }

        /// <summary>
        /// The analysis of a loaded dataset: unified, diffed, its structure analysed, customized,
        /// simulated, with the virtual schedules of each period (through the schedule cache it
        /// returns), partitioned into the timeline of the scheme (into timelineController's list),
        /// and the basic analysis of each period with its scenarios: those of the previous view
        /// state for a period whose arrows are the same, else those stored for the dataset when
        /// datasetId names it. Progress rises through the steps to 100; a cancelled token gives
        /// Canceled.
        /// </summary>
        public static Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, View.ArrowsAnalysisResults>> initialPipeline(
            CancellationToken token, IProgress<CalculationProgress> progress, Types.ApplicationContext appCtx, Arrows.Core.IBasicAnalyzer basicAnalyzer,
            Simulation.SimulationParameters simParams, FSharpValueOption<string> datasetId, Controls.SuperListBoxController timelineController,
            Shared.TimelinePartitionScheme partitionScheme, FSharpValueOption<View.ArrowsAnalysisViewState> previousViewState, ScheduleCaching.LoadedDataset dataset)
        {
            var done = 0;
            void report(string step, int percent)
            {
                done = Math.Max(done, percent);
                progress.Report(new CalculationProgress(step, done));
            }
            // A step's own percents fill its share of the whole, from start on.
            FSharpFunc<int, Unit> within(string step, int start, int share) => FuncConvert.FromAction<int>(p => report(step, start + share * p / 100));
            try
            {
                token.ThrowIfCancellationRequested();
                report("Unifying the schedules", 0);
                var unified = unifyDataset(token, dataset);
                report("Comparing the schedules", 5);
                var diffed = diffDataset(simParams.TreatIrregularActualsAsProgress, unified);
                token.ThrowIfCancellationRequested();
                var analyzed = analyzeStructureOfDataset(token, within("Analysing the structure", 10, 10), diffed);
                var customized = customizeDataset(token, within("Preparing the periods", 20, 10), analyzed);
                var stopwatch = Stopwatch.StartNew();
                var simulations = Simulation.simulateDataset(token, within("Simulating the periods", 30, 40), simParams, customized);
                report("Scheduling the periods", 70);
                var snapshots = customized.snapshots.rawArrayUnsafe.Length;
                var cache = new ScheduleCaching.ScheduleInputsOutputsCache(unified.schedule, snapshots, snapshots, snapshots);
                var simulated = Arrows.Core.simulatedDatasetOf(token, cache, simParams, customized, simulations, stopwatch.Elapsed);
                report("Building the timeline", 80);
                var partitioned = partitionDataset(token, timelineController, partitionScheme, simulated);
                var results = analyzeArrows(token, within("Analysing the progress arrows", 85, 15), appCtx, basicAnalyzer, datasetId, previousViewState, simulated);
                report("Done", 100);
                return Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, View.ArrowsAnalysisResults>>.NewComplete(
                    new Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, View.ArrowsAnalysisResults>(partitioned, cache, results));
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, View.ArrowsAnalysisResults>>.Canceled;
            }
        }

        /// <summary>
        /// Each period's progress arrows (between its start and its half step), their analysis
        /// towards the simulation's target with none excluded, its report, and its scenarios.
        /// </summary>
        internal static View.ArrowsAnalysisResults analyzeArrows(CancellationToken token, FSharpFunc<int, Unit> reportPercent, Types.ApplicationContext appCtx,
            Arrows.Core.IBasicAnalyzer analyzer, FSharpValueOption<string> datasetId, FSharpValueOption<View.ArrowsAnalysisViewState> previousViewState, Arrows.Core.SimulatedDataset simulated)
        {
            var schedule = simulated.unified.schedule;
            var pool = analyzer.GetDataSetPool(schedule.virtualNetwork.numActivities, schedule.virtualNetwork.numRelationships);
            var periods = simulated.virtualInputsAndOutputs.rawArrayUnsafe;
            var results = new View.ArrowsAnalysisPeriodResults[periods.Length];
            for (var p = 0; p < periods.Length; p++)
            {
                token.ThrowIfCancellationRequested();
                var (start, half) = (periods[p].periodStart, periods[p].halfStep);
                var arrows = analyzer.DetermineProgressArrows(start, half);
                var analysis = analyzer.Analyze(pool, p, schedule, simulated.simulationParameters.backwardPassTarget, start, half, arrows, new HashSet<Arrows.Core.ArrowId>());
                var report = Arrows.Core.compilePeriodReport(pool, schedule, p, analysis);
                results[p] = new View.ArrowsAnalysisPeriodResults(arrows, report, scenariosOf(appCtx, datasetId, previousViewState, simulated, p, arrows));
                reportPercent.Invoke((p + 1) * 100 / periods.Length);
            }
            return new View.ArrowsAnalysisResults(analyzer, pool, new TypedIndexArray<View.ArrowsAnalysisPeriodResults>(results));
        }

        /// <summary>
        /// The scenarios a period starts with: the previous view state's for the period if its
        /// arrows are the same (they encode alike), else those stored for the dataset's arrowset
        /// of the period (from data date to data date) with these arrows, if any.
        /// </summary>
        static Database.PersistedScenario[] scenariosOf(Types.ApplicationContext appCtx, FSharpValueOption<string> datasetId,
            FSharpValueOption<View.ArrowsAnalysisViewState> previousViewState, Arrows.Core.SimulatedDataset simulated, int p, Arrows.Core.ProgressArrows arrows)
        {
            var encoded = Arrows.Core.encodeArrowset(simulated.unified.schedule, arrows);
            if (previousViewState.IsSome && p < previousViewState.Item.viewModel.periods.rawArrayUnsafe.Length)
            {
                var previous = previousViewState.Item.viewModel.periods.rawArrayUnsafe[p];
                if (previous.arrowsetId.encodedArrowset.AsSpan().SequenceEqual(encoded))
                {
                    return previous.ScenariosToKeep();
                }
            }
            if (datasetId.IsSome)
            {
                var diff = simulated.simulations.rawArrayUnsafe[p].diff;
                var baseDate = simulated.unified.schedule.baseDate;
                var arrowset = Database.tryGetArrowset(appCtx.database, Guid.Parse(datasetId.Item), baseDate.AddMinutes(diff.pre.dataDate),
                    baseDate.AddMinutes(diff.post.dataDate), 2, encoded);
                if (arrowset.IsSome)
                {
                    return Database.readScenarios(appCtx.database, arrowset.Item);
                }
            }
            return System.Array.Empty<Database.PersistedScenario>();
        }
    }
}
