using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Da;

[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static class SimulationEventPartitionModule
{
	/// <summary>
	/// Exposed to F# as a module value, read as zero.
	/// </summary>
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
	public static SimulationEventPartition zero => h.bsb.gch;
}
