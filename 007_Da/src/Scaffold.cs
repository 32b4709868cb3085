// TEMPORARY: declarations that let the analysis core compile while its pieces are written.
// Every member here is replaced by its real version elsewhere and this file is deleted before
// the core lands on main. Nothing may call into it from a test.
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da
{
    // ---- structure area (ScheduleStructure, Trees, WbsTrees, structure analysis)
    public static partial class ScheduleStructure
    {
        /// <summary>A change of the network between two snapshots: activities and relationships that come or go together.</summary>
        public sealed class StructureChangeBatch
        {
        }

        /// <summary>
        /// The network shared by a run of snapshots, from iSnapFrom on: every relationship present
        /// in one of them, without a cycle, and its activities in topological order.
        /// </summary>
        public sealed class Structure
        {
            public int iSnapFrom { get; }
            public TypedIndexArray<int> topoOrdinals { get; }
            public TypedIndexArray<int> chainIdByActivityId { get; }
        }

        public static TypedIndexArray<bool> actHasConstraints(Types.ScheduleSnapshot snapshot) => throw new NotImplementedException();

        public static void applyBatchAdditions(StructureChangeBatch batch, TypedIndexArray<bool> actHasConstraints, TypedIndexArray<bool> relInStructure) => throw new NotImplementedException();

        public static int[][] getFragnets(List<int> activities, Types.UnifiedNetwork network, Types.ScheduleSnapshot snapshot) => throw new NotImplementedException();

        public static StructureChangeBatch[] batchStructureChanges(Types.UnifiedNetwork network, int[][] post, int[][] pre, List<int> insertedRelationships, List<int> removedRelationships) => throw new NotImplementedException();
    }

    public static partial class Trees
    {
        public sealed class TreeifiedSchedule
        {
        }

        public sealed class ChainLink
        {
            internal int gob;
        }

        public static TreeifiedSchedule getTreefiedSchedule(int[] sortedIds, int[] topoOrder, TypedIndexArray<bool> actHasConstraints, TypedIndexArray<bool> relInStructure, TypedIndexArray<Drarotro.ActivityType> actTypes, Types.UnifiedNetwork net) => throw new NotImplementedException();
    }

    public static partial class WbsTrees
    {
        public static Types.UnifiedWbsNode getDeepestCommonAncestor(Types.UnifiedWbsNode a, Types.UnifiedWbsNode b) => throw new NotImplementedException();
    }

    public static partial class DelayCalculation
    {
        internal static bool hasCycle(Types.UnifiedNetwork net, Stack<int> visitStates, TypedIndexArray<ScheduleCaching.VisitState> visitStateByActGlobalId, TypedIndexArray<bool> actHasConstraints, TypedIndexArray<bool> relInStructure) => throw new NotImplementedException();

        internal static int[] topoSortInstances(Types.UnifiedNetwork net, Stack<int> visitStates, TypedIndexArray<ScheduleCaching.VisitState> visitStateByActGlobalId, TypedIndexArray<bool> actHasConstraints, TypedIndexArray<bool> relInStructure) => throw new NotImplementedException();

        internal static int[] getGlobalIdsSortedByNodeId(TypedIndexArray<Types.UnifiedWbsNode> wbsNodes, TypedIndexArray<int> activityWbsNode) => throw new NotImplementedException();

        internal static ScheduleStructure.Structure analyzeIterBatch(FSharpFunc<int, Unit> reportPercent, ScheduleCaching.DiffedDataset dataset, Types.UnifiedNetwork net, TypedIndexArray<Types.UnifiedWbsNode> wbsNodes, Dictionary<int, double> rawSnaps, int index, Tuple<int, int[], FSharpValueOption<Trees.TreeifiedSchedule>> batch) => throw new NotImplementedException();

        internal sealed partial class RelationshipCounter
        {
            public override int Invoke(IReadOnlyList<Types.UnifiedRel> rels) => throw new NotImplementedException();
        }

        // ---- customization area (DelayCalculation.6.cs)
        internal sealed class ReportPeriodProgress : FSharpFunc<double, Unit>
        {
            internal ReportPeriodProgress(FSharpFunc<int, Unit> reportPercent, Dictionary<int, double> fractionCompleteByPeriod, double invNumPeriods, int periodId) { }

            public override Unit Invoke(double fraction) => throw new NotImplementedException();
        }
    }

    public static partial class Customization
    {
        public sealed class CustomizedDiff
        {
            internal int gkt;
            internal Types.ScheduleSnapshot gku;
        }
    }

    // ---- simulation area (Simulation.cs, ScheduleInputsOutputsCache)
    public static partial class Simulation
    {
        public sealed class DiffSimulation
        {
            internal Customization.CustomizedDiff giy;
            internal SimulationParameters giz;
        }

        public sealed class SimulationParameters
        {
            internal Drarotro.Scheduling.Engine.BackwardPassTarget git;
        }

        public sealed class SimulationPtr
        {
            internal DiffSimulation gkq;
            internal FSharpValueOption<int> gkr;
            internal int gks;
        }

        public static void playBackSimulation(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, TypedIndexArray<Types.ScheduleSnapshot> snapshots, TypedIndexArray<ScheduleStructure.Structure> structures, SimulationPtr ptr, ScheduleInputs<Types.UnifiedCalendarVersion> scheduleInputs) => throw new NotImplementedException();
    }

    public static partial class ScheduleCaching
    {
        public partial class ScheduleInputsOutputsCache
        {
            internal void writeDebug() => throw new NotImplementedException();

            internal ScheduleInputs<Types.UnifiedCalendarVersion> createScheduleInputs(CustomizedDataset dataset, int snapshotIdx) => throw new NotImplementedException();

            internal void rewindScheduleInputs<T>(CustomizedDataset dataset, int periodId, ScheduleInputs<T> inputs) => throw new NotImplementedException();

            internal static void calculateWbsOutputs<T, TNearCritical>(ScheduleInputs<T> inputs, ScheduleCalculationOutputs outputs, Types.UnifiedWbs wbs, TNearCritical nearCriticalMax, WbsOutputs wbsOutputs) => throw new NotImplementedException();
        }

        public partial class CachedScheduleInputs { public void Dispose() => throw new NotImplementedException(); }

        public partial class CachedScheduleInputsAndOutputs { public void Dispose() => throw new NotImplementedException(); }

        public partial class CachedScheduleOutputs { public void Dispose() => throw new NotImplementedException(); }
    }
}
