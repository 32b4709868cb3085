using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Da;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static class SimulationEventPartitionModule
{
	/// <summary>
	/// Exposed to F# as a module value, read as zero: the instant 0 with no events.
	/// </summary>
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
	public static SimulationEventPartition zero { get; } = new SimulationEventPartition(0, 0, 0, -1);
}
