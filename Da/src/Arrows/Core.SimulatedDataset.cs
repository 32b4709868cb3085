using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Collections;
namespace Da.Arrows
{
  /// <summary>
  /// Library <c>Da.Arrows.Core</c>
  /// </summary>
  public static partial class Core
  {
    /// <summary>
    /// Dataset Type for Simulation
    /// </summary>
    public sealed partial class SimulatedDataset : IEquatable<SimulatedDataset>, IStructuralEquatable
    {
      /// <summary>
      /// Hashing uses F#'s generic equality comparer, the same default that the comparer-based
      /// Equals path expects.
      /// </summary>
      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(SimulatedDataset obj, IEqualityComparer comp) {
        // The comparer-based path checks fpm generically, fpn with the comparer, and then fll. The
        // checks stop at the first false.
        return (object) this != null
          ? (object) obj != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fpm, obj.fpm) && fpn.Equals(obj.fpn, comp) && Core.fll(this, obj, comp, null)
          : (object) obj == null;
      }

      /// <summary>
      /// A non-null object of any other type is never equal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) => obj is SimulatedDataset SimulatedDataset ? Equals(SimulatedDataset, comp) : false;
      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString() => "[SimulatedDataset]";
      /// <summary>
      /// Plain equality hands the whole comparison to flm, so it can differ from the comparer-based
      /// overload above.
      /// </summary>
      public bool Equals(SimulatedDataset obj) {
        return (object) this != null
          ? (object) obj != null && Core.flm(this, obj, null)
          : (object) obj == null;
      }
      public override bool Equals(object obj) => obj is SimulatedDataset SimulatedDataset ? Equals(SimulatedDataset) : false;
    }
    /// <summary>
    /// Dataset Partition into seperate Structure Types for Simulation and Visualization
    /// </summary>
  }
}
