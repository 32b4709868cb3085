/*
 * Finds a loop in the relationship graph by a depth-first search that starts from each activity
 * not yet reached, in index order. It keeps its own path stack instead of recursing, so a long
 * chain of activities cannot overflow the call stack. Each activity is marked unvisited, on the
 * current path, or finished. Reaching an activity that is already on the path closes a loop, and
 * the path from that activity onward is returned.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class EngineHelpers
    {
        /// <summary>
        /// Looks for a closed loop of relationships, which no pass can schedule. Returns the
        /// activities of the first loop found, each a predecessor of the next and the last a
        /// predecessor of the first, or ValueNone.
        /// </summary>
        public static FSharpValueOption<Activity[]> DetectCycle(Schedule schedule)
        {
            Activity[] activities = schedule.Activities.rawArrayUnsafe;
            // Each predecessor's outgoing edges are collected by array index, so relationship IDs
            // must be valid indices into Activities. An activity with no successors keeps a null
            // list.
            var successors = new List<int>[activities.Length];
            foreach (Relationship relationship in schedule.Relationships.rawArrayUnsafe)
                (successors[relationship.PredecessorId] ??= new List<int>()).Add(relationship.SuccessorId);
            // 0 not visited, 1 on the current path, 2 finished.
            var state = new byte[activities.Length];
            var path = new List<int>();
            // This list runs parallel to path: entry k is the position of the next successor to
            // try for path[k]. It lets a frame resume where it left off after its deeper frames
            // are popped.
            var nextSuccessor = new List<int>();
            for (int root = 0; root < activities.Length; root++)
            {
                if (state[root] != 0)
                    continue;
                state[root] = 1;
                path.Add(root);
                nextSuccessor.Add(0);
                while (path.Count > 0)
                {
                    int top = path.Count - 1;
                    List<int> succs = successors[path[top]];
                    if (succs != null && nextSuccessor[top] < succs.Count)
                    {
                        // The cursor moves forward before the successor is examined, so each edge
                        // is tried exactly once.
                        int succ = succs[nextSuccessor[top]++];
                        if (state[succ] == 1)
                        {
                            // Example: path [0, 3, 5] and 5 → 3 gives from = 1, so the cycle is
                            // [3, 5]. An activity related to itself gives a cycle of one.
                            int from = path.IndexOf(succ);
                            var cycle = new Activity[path.Count - from];
                            for (int i = 0; i < cycle.Length; i++)
                                cycle[i] = activities[path[from + i]];
                            return FSharpValueOption<Activity[]>.NewValueSome(cycle);
                        }
                        // A finished activity (state 2) is skipped because its whole reach has
                        // already been searched without closing a loop.
                        if (state[succ] == 0)
                        {
                            state[succ] = 1;
                            path.Add(succ);
                            nextSuccessor.Add(0);
                        }
                    }
                    else
                    {
                        // Once every successor has been tried, the activity is marked finished and
                        // its frame is popped. The search then continues with the parent's next
                        // successor.
                        state[path[top]] = 2;
                        path.RemoveAt(top);
                        nextSuccessor.RemoveAt(top);
                    }
                }
            }
            return FSharpValueOption<Activity[]>.ValueNone;
        }
    }
}
