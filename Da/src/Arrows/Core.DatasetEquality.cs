/*
 * Gives SimulatedDataset comparer-taking Equals and GetHashCode members that ignore the comparer
 * and use its plain ones. It also supplies equalsAfterSimulated, which PartitionedDataset's
 * comparer Equals calls once the simulated parts match. equalsAfterSimulated checks the remaining
 * eight fields and stops at the first mismatch. It uses F# generic equality with the comparer for
 * plain values, and each dataset part's own comparer Equals for the others.
 */
using System.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace Da.Arrows
{
    public static partial class Core
    {
        public sealed partial record SimulatedDataset
        {
            public bool Equals(SimulatedDataset obj, IEqualityComparer comp) => Equals(obj);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>Equality of a partitioned dataset's fields after its simulated dataset, under the given comparer.</summary>
        internal static bool equalsAfterSimulated(PartitionedDataset @this, PartitionedDataset obj, IEqualityComparer comp, Unit unitVar) =>
            GenericEqualityWithComparerIntrinsic(comp, @this.customized, obj.customized) && @this.analyzed.Equals(obj.analyzed, comp) && @this.diffed.Equals(obj.diffed, comp)
            && @this.unified.Equals(obj.unified, comp) && GenericEqualityWithComparerIntrinsic(comp, @this.timeline, obj.timeline)
            && GenericEqualityWithComparerIntrinsic(comp, @this.timelineIntervalsAndInstants, obj.timelineIntervalsAndInstants) && GenericEqualityWithComparerIntrinsic(comp, @this.calendarWorkingIntervals, obj.calendarWorkingIntervals)
            && GenericEqualityWithComparerIntrinsic(comp, @this.time, obj.time);
    }
}
