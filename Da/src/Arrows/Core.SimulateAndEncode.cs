using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da.Arrows;

public static partial class Core
{
    /// <summary>
    /// The simulated dataset: for each period the virtual inputs and outputs at its start (the
    /// first snapshot as it stands, before any event) and at its half step (at the next data
    /// date with the progress and the duration adjustments played, before the revision), both
    /// on the first snapshot's virtual network, the half step compared with the start; those of
    /// the last snapshot; and the activities on any driving path of any simulation. The time is
    /// the simulation's (simulationTime) and this step's.
    /// </summary>
    public static SimulatedDataset simulatedDatasetOf(CancellationToken token, ScheduleCaching.ScheduleInputsOutputsCache cache, Simulation.SimulationParameters parameters,
        ScheduleCaching.CustomizedDataset dataset, TypedIndexArray<Simulation.DiffSimulation> simulations, TimeSpan simulationTime)
    {
        var stopwatch = Stopwatch.StartNew();
        var schedule = dataset.unified.schedule;
        var sims = simulations.rawArrayUnsafe;
        var periods = new PeriodVirtualScheduleInputsOutputs[sims.Length];
        for (var p = 0; p < sims.Length; p++)
        {
            token.ThrowIfCancellationRequested();
            var s = sims[p];
            var network = dataset.virtualNetworkSnapshots.rawArrayUnsafe[s.diff.pre.projectId];
            using var start = cache.checkOutInputs(dataset, new Simulation.SimulationPtr(s, FSharpValueOption<int>.ValueNone, s.diff.pre.dataDate));
            var periodStart = createVirtualInputsAndOutputs<ProcessedCalendar, Types.UnifiedCalendarVersion, Types.UnifiedCalendarVersion>(schedule, network,
                start.inputs, cache.createUpdatedOutputs(dataset, s, start.inputs), FSharpValueOption<Tuple<int, ScheduleInputs<Types.UnifiedCalendarVersion>, VirtualScheduleInputsOutputs>>.ValueNone);
            using var half = cache.checkOutInputs(dataset, new Simulation.SimulationPtr(s, FSharpValueOption<int>.NewValueSome(s.durations_adjustments_index), s.diff.post.dataDate));
            var halfStep = createVirtualInputsAndOutputs(schedule, network, half.inputs, cache.createUpdatedOutputs(dataset, s, half.inputs),
                FSharpValueOption<Tuple<int, ScheduleInputs<Types.UnifiedCalendarVersion>, VirtualScheduleInputsOutputs>>.NewValueSome(new(start.inputs.dataDate, start.inputs, periodStart)));
            periods[p] = new PeriodVirtualScheduleInputsOutputs(periodStart, halfStep);
        }

        var last = dataset.snapshots.rawArrayUnsafe.Length - 1;
        var finalInputs = cache.createScheduleInputs(dataset, last);
        var final = createVirtualInputsAndOutputs<ProcessedCalendar, Types.UnifiedCalendarVersion, Types.UnifiedCalendarVersion>(schedule,
            dataset.virtualNetworkSnapshots.rawArrayUnsafe[last], finalInputs, cache.createUpdatedOutputs(dataset, sims[sims.Length - 1], finalInputs),
            FSharpValueOption<Tuple<int, ScheduleInputs<Types.UnifiedCalendarVersion>, VirtualScheduleInputsOutputs>>.ValueNone);

        var isActInAnyDrivingPath = new bool[schedule.network.numActivities];
        foreach (var act in sims.SelectMany(s => s.drivingPaths.rawArrayUnsafe).SelectMany(paths => paths))
        {
            isActInAnyDrivingPath[act] = true;
        }
        return new SimulatedDataset(dataset, dataset.analyzed, dataset.diffed, dataset.unified, parameters, simulations, new TypedIndexArray<PeriodVirtualScheduleInputsOutputs>(periods),
            final, new TypedIndexArray<bool>(isActInAnyDrivingPath), simulationTime + stopwatch.Elapsed);
    }

    /// <summary>
    /// The arrowset as the database keeps it (encoding version 2): the count of activity arrows,
    /// each arrow's virtual activity (writeActDesc, with the arrow's type and flags), then the
    /// count of relationship arrows, each with its virtual relationship's predecessor (with the
    /// arrow's type and flags), type (RelationshipType) and successor. Activities are named by
    /// code, so the same arrows give the same bytes in another load of the dataset; their dates
    /// don't enter.
    /// </summary>
    public static byte[] encodeArrowset<a>(Types.UnifiedSchedule<a> unifiedSchedule, ProgressArrows arrows)
    {
        var descs = unifiedSchedule.virtualNetwork.activityDescriptions.rawArrayUnsafe;
        var rels = unifiedSchedule.virtualNetwork.predRels.rawArrayUnsafe;
        var codes = unifiedSchedule.network.activityCodes;
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(arrows.activityArrows.rawArrayUnsafe.Length);
            foreach (var arrow in arrows.activityArrows.rawArrayUnsafe)
            {
                writeActDesc(unifiedSchedule, writer, codes, (int)arrow.arrowType, (int)arrow.Flags, descs[arrow.actId]);
            }
            writer.Write(arrows.relationshipArrows.rawArrayUnsafe.Length);
            foreach (var arrow in arrows.relationshipArrows.rawArrayUnsafe)
            {
                var rel = rels[arrow.relId];
                writeActDesc(unifiedSchedule, writer, codes, (int)arrow.arrowType, (int)arrow.Flags, descs[rel.predActId]);
                writer.Write((byte)rel.relType);
                writeActDesc(unifiedSchedule, writer, codes, 0, 0, descs[rel.succActId]);
            }
        }
        return stream.ToArray();
    }
}
