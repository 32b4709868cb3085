using System.Diagnostics;
using System.Threading;

namespace Da
{
    public static partial class DelayCalculation
    {
        /// <summary>
        /// The simulated dataset with its timeline in the given scheme. The timeline's list box is
        /// left as it is: the handlers on the window's thread refill it (collapsed nodes and the
        /// selection's offset kept) once the new timeline stands.
        /// </summary>
        public static Arrows.Core.PartitionedDataset partitionDataset(CancellationToken token, Controls.SuperListBoxController timelineController,
            Shared.TimelinePartitionScheme scheme, Arrows.Core.SimulatedDataset dataset)
        {
            var stopwatch = Stopwatch.StartNew();
            var (timeline, intervalsAndInstants, workingIntervals) = TimelineModule.buildTimeline(token, scheme, dataset.simulations, dataset.customized);
            return new Arrows.Core.PartitionedDataset(dataset, dataset.customized, dataset.analyzed, dataset.diffed, dataset.unified, timeline,
                intervalsAndInstants, workingIntervals, stopwatch.Elapsed);
        }
    }
}
