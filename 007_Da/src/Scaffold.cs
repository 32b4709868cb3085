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
        }

        public partial class CachedScheduleInputs { public void Dispose() => throw new NotImplementedException(); }

        public partial class CachedScheduleInputsAndOutputs { public void Dispose() => throw new NotImplementedException(); }

        public partial class CachedScheduleOutputs { public void Dispose() => throw new NotImplementedException(); }
    }
}
