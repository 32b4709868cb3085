namespace Framework.Core;

/// <summary>
/// How the operation was invoked.
/// </summary>
public enum RunSource
{
	/// <summary>A human at the keyboard.</summary>
	Desktop,

	/// <summary>From the command line.</summary>
	CommandLine
}
