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
        internal static bool fln(PartitionedDataset @this, PartitionedDataset obj, IEqualityComparer comp, Unit unitVar) =>
            GenericEqualityWithComparerIntrinsic(comp, @this.fpx, obj.fpx) && @this.fpy.Equals(obj.fpy, comp) && @this.fpz.Equals(obj.fpz, comp)
            && @this.fqa.Equals(obj.fqa, comp) && GenericEqualityWithComparerIntrinsic(comp, @this.fqb, obj.fqb)
            && GenericEqualityWithComparerIntrinsic(comp, @this.fqc, obj.fqc) && GenericEqualityWithComparerIntrinsic(comp, @this.fqd, obj.fqd)
            && GenericEqualityWithComparerIntrinsic(comp, @this.fqe, obj.fqe);
    }
}
