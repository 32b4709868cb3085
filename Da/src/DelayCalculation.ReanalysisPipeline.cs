/*
 * Reruns the analysis of an already unified dataset under new simulation parameters, without
 * unifying again. It diffs the previous unified schedules, analyses their structure, prepares and
 * simulates the periods, then builds the timeline in the previous partition scheme. Finally it
 * analyses the progress arrows, taking scenarios from the previous view state or from those stored
 * for the dataset. The caller's schedule cache is filled in place, so only the partitioned dataset
 * and the results are returned. A cancelled token yields Canceled.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using Da.Arrows;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// The analysis of a dataset again under other simulation parameters (a backward-pass
        /// target, a near-critical threshold, the analysis settings): from its unified schedules on,
        /// as initialPipeline, into the timeline of the same scheme and the schedule cache it has;
        /// the scenarios kept from the arrows screen's state.
        /// </summary>
        public static Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, View.ArrowsAnalysisResults>> reanalysisPipeline(CancellationToken token,
            IProgress<CalculationProgress> progress, Types.ApplicationContext appCtx, Arrows.Core.IBasicAnalyzer basicAnalyzer, Simulation.SimulationParameters simParams,
            Guid datasetId, Controls.SuperListBoxController timelineController, View.ArrowsAnalysisViewState previousViewState, ScheduleCaching.ScheduleInputsOutputsCache cache,
            Arrows.Core.PartitionedDataset previous)
        {
            // Unlike initialPipeline, percents are not clamped to a running maximum. Example:
            // start 25, share 45, p 50 gives 25 + 45*50/100 = 25 + 22 = 47.
            FSharpFunc<int, Unit> within(string step, int start, int share) => FuncConvert.FromAction<int>(p => progress.Report(new CalculationProgress(step, start + share * p / 100)));
            try
            {
                progress.Report(new CalculationProgress("Comparing the schedules", 0));
                // The diff depends on TreatIrregularActualsAsProgress in simParams, so it is
                // recomputed from the unchanged unified schedules.
                var diffed = diffDataset(simParams.TreatIrregularActualsAsProgress, previous.unified);
                token.ThrowIfCancellationRequested();
                var analyzed = analyzeStructureOfDataset(token, within("Analysing the structure", 5, 10), diffed);
                var customized = customizeDataset(token, within("Preparing the periods", 15, 10), analyzed);
                var stopwatch = Stopwatch.StartNew();
                var simulations = Simulation.simulateDataset(token, within("Simulating the periods", 25, 45), simParams, customized);
                // The cache comes from the caller and is the one the previous run built.
                var simulated = Arrows.Core.simulatedDatasetOf(token, cache, simParams, customized, simulations, stopwatch.Elapsed);
                progress.Report(new CalculationProgress("Building the timeline", 80));
                var partitioned = partitionDataset(token, timelineController, previous.timeline.partitionScheme, simulated);
                // datasetId is always passed here, so stored scenarios are looked up whenever a
                // period's arrows differ from the previous view state's.
                var results = analyzeArrows(token, within("Analysing the progress arrows", 85, 15), appCtx, basicAnalyzer,
                    FSharpValueOption<string>.NewValueSome(datasetId.ToString()), FSharpValueOption<View.ArrowsAnalysisViewState>.NewValueSome(previousViewState), simulated);
                progress.Report(new CalculationProgress("Done", 100));
                return Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, View.ArrowsAnalysisResults>>.NewComplete(Tuple.Create(partitioned, results));
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Reached only when this token is cancelled; a cancellation raised for any other
                // token propagates.
                return Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, View.ArrowsAnalysisResults>>.Canceled;
            }
        }
    }
}
