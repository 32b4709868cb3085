/*
 * Holds static startup state: an F# list of three help flags and a mutable shared counter starting
 * at zero.
 */
using Microsoft.FSharp.Collections;

namespace Da.StartupCode
{
    static class Headless
    {
        /// <summary>
        /// Nested Cons calls give the order --help, -h, /?, and the list ends with Empty.
        /// </summary>
        internal static readonly FSharpList<string> HelpFlags = FSharpList<string>.Cons("--help", FSharpList<string>.Cons("-h", FSharpList<string>.Cons("/?", FSharpList<string>.Empty)));
        internal static int Counter = 0;
    }
}
