using System.Diagnostics;
using System.Threading;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// The simulated dataset with its timeline in the given scheme; the timeline's nodes replace
        /// the list box's items.
        /// </summary>
        public static Arrows.Core.PartitionedDataset partitionDataset(CancellationToken token, Controls.SuperListBoxController timelineController,
            Shared.TimelinePartitionScheme scheme, Arrows.Core.SimulatedDataset dataset)
        {
            var stopwatch = Stopwatch.StartNew();
            var (timeline, intervalsAndInstants, workingIntervals) = TimelineModule.buildTimeline(token, scheme, dataset.simulations, dataset.customized);
            timelineController.Clear();
            TimelineModule.addToListBox(timelineController, timeline);
            return new Arrows.Core.PartitionedDataset(dataset, dataset.customized, dataset.analyzed, dataset.diffed, dataset.unified, timeline,
                intervalsAndInstants, workingIntervals, stopwatch.Elapsed);
        }
    }
}
