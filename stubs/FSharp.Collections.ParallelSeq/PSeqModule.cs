// Stand-in for the FSharp.Collections.ParallelSeq library (PSeq), which no registry serves: the
// members that Da calls, over PLINQ. Written from its callers.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;

namespace FSharp.Collections.ParallelSeq
{
    public static class PSeqModule
    {
        static ParallelQuery<T> toParallel<T>(IEnumerable<T> source) =>
            source as ParallelQuery<T> ?? source.AsParallel();

        /// <summary>Results come out in the order of the source.</summary>
        public static ParallelQuery<T> ordered<T>(IEnumerable<T> source) =>
            toParallel(source).AsOrdered();

        /// <summary>Enumerating the query throws OperationCanceledException once the token is cancelled.</summary>
        public static ParallelQuery<T> withCancellation<T>(CancellationToken token, IEnumerable<T> source) =>
            toParallel(source).WithCancellation(token);

        /// <summary>Maps each element with its index in the source.</summary>
        public static ParallelQuery<U> mapi<T, U>(FSharpFunc<int, FSharpFunc<T, U>> mapping, IEnumerable<T> source) =>
            toParallel(source).Select((x, i) => FSharpFunc<int, T>.InvokeFast(mapping, i, x));
    }
}
