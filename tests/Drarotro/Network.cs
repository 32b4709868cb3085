/*
 * Builds a small schedule by hand, packs it into ScheduleInputs and runs the engine's forward pass
 * and then its backward pass toward the project finish, so tests read dates, floats and link
 * results by index. Add and Link append to lists and return the new index, the id the accessors
 * take. Calculate rebuilds every input from those lists and the public settings on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarotro;
using Drarotro.Scheduling;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Array = System.Array;

namespace Tests.Drarotro;

/// <summary>
/// A small network packed into ScheduleInputs as the analysis packs a schedule: activities and
/// their contiguous predecessor/successor runs, lags, processed calendars from one cache,
/// topological order; then one forward and one backward pass as ScheduleCaching runs them.
/// Times are minutes from Monday 2024-01-01 00:00.
/// </summary>
internal sealed class Network
{
    public static readonly DateTime BaseDate = new DateTime(2024, 1, 1);

    /// <summary>
    /// Minutes since BaseDate, a Monday: At(3, 8) is 3 * 1440 + 480 = 4800, Thursday 8:00.
    /// </summary>
    public static int At(int day, int hour, int minute = 0) => day * 1440 + hour * 60 + minute;

    /// <summary>Monday to Friday 8:00-16:00, with the given dates off.</summary>
    public static Calendar Standard(params DateTime[] holidays)
    {
        // Shift bounds are minutes into the day: 480 to 960 is 8:00 to 16:00.
        WorkShift[] day = { new WorkShift(480, 960) };
        // Indexed from Sunday, so the empty first and last entries take Sunday and Saturday off;
        // each listed date becomes an exception with no shifts.
        var week = new[] { Array.Empty<WorkShift>(), day, day, day, day, day, Array.Empty<WorkShift>() };
        return new Calendar(1, "Standard", CalendarType.Base, week,
            holidays.Select(d => new CalendarException(d, Array.Empty<WorkShift>())).ToArray(), new TimeConversionFactors(8, 40, 172, 2000));
    }

    public static Calendar TwentyFourHour()
    {
        WorkShift[] day = { new WorkShift(0, 1440) };
        return new Calendar(2, "24h", CalendarType.Base, Enumerable.Repeat(day, 7).ToArray(), Array.Empty<CalendarException>(), new TimeConversionFactors(24, 168, 720, 8760));
    }

    /// <summary>
    /// An activity's calendar field is a position here; with no calendars given, Standard() takes
    /// position 0.
    /// </summary>
    private readonly List<Calendar> calendars = new List<Calendar>();
    private readonly List<(int calendar, int duration, ActivityType type, ActivityConstraint constraint, int actualStart, int actualFinish)> acts = new();
    private readonly List<(int pred, int succ, RelationshipType type, int lag)> rels = new();

    /// <summary>
    /// Read only by Calculate, so set them before calling it.
    /// </summary>
    public int DataDate = At(0, 8);
    public bool ProgressOverride;
    public LagCalendarMode LagMode = LagCalendarMode.Predecessor;
    public ForwardPassMode Mode = ForwardPassMode.P6;
    public ScheduleInputs<int> Inputs;
    public ScheduleCalculationOutputs Outputs;

    public Network(params Calendar[] calendars)
    {
        this.calendars.AddRange(calendars.Length > 0 ? calendars : new[] { Standard() });
    }

    public int Add(int duration, ActivityType type = ActivityType.TaskDependent, ActivityConstraint constraint = null,
        int actualStart = int.MaxValue, int actualFinish = int.MaxValue, int calendar = 0)
    {
        // A null constraint becomes AsSoonAsPossible; the index is the activity's position in
        // every per-activity input array.
        acts.Add((calendar, duration, type, constraint ?? ActivityConstraint.AsSoonAsPossible, actualStart, actualFinish));
        return acts.Count - 1;
    }

    public int Link(int pred, int succ, RelationshipType type, int lag = 0)
    {
        // The index is the id IsDriving and RelFloat take, and pack stores it in the link word.
        rels.Add((pred, succ, type, lag));
        return rels.Count - 1;
    }

    public Network Calculate()
    {
        int n = acts.Count;
        var cache = new Calendars.ProcessedCalendarCache(BaseDate);
        // All calendars, and the 24-hour lag calendar below, come from one cache, so a repeated
        // working pattern is processed once.
        var processed = calendars.Select(c => cache.GetProcessedCalendar(c, At(60, 0))).ToArray();
        var inputs = new ActivityInputs[n];
        var preds = new List<RelationshipInputs>();
        var succs = new List<RelationshipInputs>();
        var predsOffset = new int[n];
        var succsOffset = new int[n];
        // Each activity's incoming links form one contiguous run in preds and its outgoing links
        // one in succs. In NetworkTests' build, A gets predecessor offset -1 and successors rels
        // 0, 1, 3, 5 at succs 0 to 3; B's predecessor sits at preds 0, C's at preds 1.
        for (int a = 0; a < n; a++)
        {
            predsOffset[a] = pack(preds, Enumerable.Range(0, rels.Count).Where(r => rels[r].succ == a).ToList(), r => rels[r].pred);
            succsOffset[a] = pack(succs, Enumerable.Range(0, rels.Count).Where(r => rels[r].pred == a).ToList(), r => rels[r].succ);
        }
        for (int a = 0; a < n; a++)
        {
            var act = acts[a];
            int constraint = Helpers.mapActivityConstraint(BaseDate, act.constraint);
            // The activity type fills the low three bits and the predecessor offset the rest, so
            // -1 becomes -8 and keeps its sign. The mapped constraint gets the sign bit, and the
            // final byte is 4 when its low three bits are non-zero.
            inputs[a] = new ActivityInputs(a, act.calendar, (predsOffset[a] << 3) | (int)act.type, succsOffset[a], int.MinValue | constraint,
                act.duration, act.actualStart, act.actualFinish, (byte)((constraint & 7) != 0 ? 4 : 0));
        }
        // The second lag array is a separate copy, so the two share no storage.
        var lags = rels.Select(r => r.lag).ToArray();
        Inputs = new ScheduleInputs<int>(DataDate, new TypedIndexArray<ActivityInputs>(inputs), new TypedIndexArray<double>(new double[n]),
            new TypedIndexArray<int>(new int[n]), new TypedIndexArray<int>(new int[n]),
            new TypedIndexArray<ActivityConstraint>(acts.Select(x => x.constraint).ToArray()),
            new Dictionary<int, (int, int)>(), new Dictionary<int, ExternalEarlyStartDate>(),
            new TypedIndexArray<Calendars.ProcessedCalendar>(processed), new TypedIndexArray<int>(new int[processed.Length]),
            cache.GetProcessedCalendar(TwentyFourHour(), At(60, 0)), new TypedIndexArray<RelationshipInputs>(preds.ToArray()), succs.ToArray(),
            new TypedIndexArray<int>(lags), new TypedIndexArray<int>((int[])lags.Clone()), new TypedIndexArray<bool>(new bool[0]), new TypedIndexArray<int>(new int[0]),
            DataDate, false, false, false, ProgressOverride, LagMode, FSharpValueOption<int>.NewValueSome(0), 0, topologicalOrder(),
            Enumerable.Range(0, n).Where(a => acts[a].constraint.Equals(ActivityConstraint.AsLateAsPossible)).ToList(), 0, Mode);
        Outputs = Engine.createScheduleOutputs(n, rels.Count);
        // The forward pass must run first: the backward pass reads Outputs.forwardPass and fills
        // Outputs.backwardPass, which the accessors read.
        Engine.forwardPass(Inputs, Outputs.buffers, Outputs.forwardPass, false);
        Engine.backwardPass(Engine.BackwardPassTarget.ProjectFinish, Inputs, Outputs.buffers, Engine.Impulse.Default, Engine.ImpulseDataModule.empty, Outputs.forwardPass, Outputs.backwardPass);
        return this;
    }

    /// <summary>
    /// Appends one entry per link and returns where the run starts, or -1 for none; each entry
    /// pairs the word with the other end's activity.
    /// </summary>
    private int pack(List<RelationshipInputs> run, List<int> relIds, Func<int, int> relatedId)
    {
        if (relIds.Count == 0)
            return -1;
        int offset = run.Count;
        for (int i = 0; i < relIds.Count; i++)
        {
            var rel = rels[relIds[i]];
            // Sign bit always set, bit 29 for a non-zero lag, bit 27 on the run's last entry, the
            // type from bit 25, the relationship id in the low bits.
            int word = int.MinValue | (rel.lag != 0 ? 1 << 29 : 0) | (i == relIds.Count - 1 ? 1 << 27 : 0) | ((int)rel.type << 25) | relIds[i];
            run.Add(new RelationshipInputs(word, relatedId(relIds[i])));
        }
        return offset;
    }

    /// <summary>
    /// Kahn's order: start from activities with no incoming links and release a successor once all
    /// its links are counted. NetworkTests' build gives 0, 1, 2, 5, 3, 4. Activities on a cycle
    /// never reach zero and are left out.
    /// </summary>
    private int[] topologicalOrder()
    {
        var indegree = new int[acts.Count];
        foreach (var r in rels)
            indegree[r.succ]++;
        var order = new List<int>();
        var ready = new Queue<int>(Enumerable.Range(0, acts.Count).Where(a => indegree[a] == 0));
        while (ready.Count > 0)
        {
            int a = ready.Dequeue();
            order.Add(a);
            foreach (var r in rels.Where(r => r.pred == a))
                if (--indegree[r.succ] == 0)
                    ready.Enqueue(r.succ);
        }
        return order.ToArray();
    }

    public int ES(int a) => Outputs.forwardPass.actRemEarlyStarts[a];

    public int EF(int a) => Outputs.forwardPass.actRemEarlyFinishes[a];

    /// <summary>
    /// The smaller of the start and finish floats.
    /// </summary>
    public int TotalFloat(int a) => Math.Min(Outputs.backwardPass.actStartTotalFloats[a], Outputs.backwardPass.actFinishTotalFloats[a]);

    public int LateStart(int a) => Outputs.backwardPass.actRemLateStarts[a].Instant;

    public int LateFinish(int a) => Outputs.backwardPass.actRemLateFinishes[a].Instant;

    public bool IsDriving(int rel) => Outputs.backwardPass.relIsDriving[rel];

    public int RelFloat(int rel) => Outputs.backwardPass.relTotalFloat[rel];

    public int ProjectFinish => Outputs.forwardPass.projectFinish;
}
