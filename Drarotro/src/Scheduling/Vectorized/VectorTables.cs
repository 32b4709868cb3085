/*
 * Builds two lane-index vectors once, when the class is first used: the static constructor writes
 * each position's index into Calendars.mi and its negation into Calendars.mj, then loads each
 * array into a Vector<int>.
 */
namespace Scheduling.Vectorized {
  static class VectorTables {
    internal static readonly global::System.Numerics.Vector<int> IndexVector;
    internal static readonly int[] LaneBuffer;
    internal static readonly global::System.Numerics.Vector<int> NegatedIndexVector;
    internal static readonly int[] NegatedIndexBuffer;
    internal static int Cursor;
    static VectorTables() {
      // initialize mutable array
      LaneBuffer = global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(global::System.Numerics.Vector<int>.Count);
      int index;
      // initialize mutable array
      index = 0;
      for (; index < global::Drarotro.Scheduling.Calendars.mi.Length; index += 1) {
        int n;
        n = index + 0;
        global::Drarotro.Scheduling.Calendars.mi[n] = n;
      }
      // The Vector<int> constructor reads the first Vector<int>.Count elements of mi and throws if
      // mi is shorter; with 8 lanes this gives 0,1,...,7.
      IndexVector = new global::System.Numerics.Vector<int>(global::Drarotro.Scheduling.Calendars.mi);
      // initialize mutable array
      NegatedIndexBuffer = global::Microsoft.FSharp.Collections.ArrayModule.ZeroCreate<int>(global::System.Numerics.Vector<int>.Count);
      int negatedIndex;
      // initialize mutable array
      negatedIndex = 0;
      for (; negatedIndex < global::Drarotro.Scheduling.Calendars.mj.Length; negatedIndex += 1) {
        int n_1;
        n_1 = negatedIndex + 0;
        // Lane 0 stays 0, since -0 is 0; with 8 lanes NegatedIndexVector becomes 0,-1,...,-7.
        global::Drarotro.Scheduling.Calendars.mj[n_1] = -n_1;
      }
      NegatedIndexVector = new global::System.Numerics.Vector<int>(global::Drarotro.Scheduling.Calendars.mj);
    }
  }
}
