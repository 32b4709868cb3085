/*
 * Holds the small function objects that the delay calculation passes to F# collection and helper
 * functions as mappers, predicates, folders and comparers. One group inspects parsed schedule
 * snapshots: it finds the earliest date that comes from external relationships and checks whether
 * resource-dependent activities were converted. Another group copies id maps, WBS data, a base
 * date or calendar settings out of the surrounding computation, so a later call can translate
 * local calendar ids to global ones, turn dates into minute offsets, or read an activity's WBS
 * code. LoadScheduleSnapshot and InitPercentComplete hold the shared dictionaries and counters and
 * feed them to per-snapshot work in order of snapshot index.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class DelayCalculation
    {
        internal sealed partial class EarliestExternalDrivingDate : global::Microsoft.FSharp.Core.FSharpFunc<global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>>, global::System.DateTime>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal EarliestExternalDrivingDate(global::Da.CachedSnapshot<global::System.Guid, ScheduleCaching.SnapshotToLoad>[] sortedSnapshots)
            {
                // Stores a reference to the caller's array, not a copy. Invoke reads it by the
                // index in each item, so that index must fall within this array and must line up
                // with the order of the parsed snapshots.
                this.sortedSnapshots = sortedSnapshots;
            }
            /// <summary>
            /// Returns the smallest date among the early finish of every external relationship and
            /// the data date of every external project it points to. Example: one relationship with
            /// early finish 10 March to a project with data date 5 March, and a second with no
            /// early finish to a project with data date 8 March, gives 5 March.
            /// </summary>
            public override global::System.DateTime Invoke(global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>> item)
            {
                global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output> parsed = item.Item2;
                int snapshotIndex = item.Item1;
                // The project table comes from the cached snapshot at the same index, while the
                // relationships come from the parsed output in item.Item2.
                var projectsById = sortedSnapshots[snapshotIndex].snapshot.projectInfo.AllFileProjects;
                // MaxValue is the starting point of the minimum, so a snapshot with no external
                // relationships returns DateTime.MaxValue rather than a real date.
                global::System.DateTime earliest = global::System.DateTime.MaxValue;
                var predecessorsByActivity = parsed.output.Schedule.ActivitiesWithExternalPredecessors;
                var enumerator = predecessorsByActivity.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        var entry = enumerator.Current;
                        // Each entry's value holds all the external relationships of one activity,
                        // and the inner loop walks them in array order.
                        global::Drarotro.ExternalRelationship[] relationships = entry.Value;
                        int count = relationships.Length;
                        int index = 0;
                        for (; index < count; index = index + 1)
                        {
                            global::Drarotro.ExternalRelationship relationship = relationships[index];
                            global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime> optionalDate = relationship.relEarlyFinish;
                            // A relationship with no early finish adds nothing here, but its
                            // external project's data date is still taken into account below.
                            if (optionalDate.IsSome)
                            {
                                global::System.DateTime finish = optionalDate.Item;
                                // On equal dates the argument is chosen, which is the same value,
                                // so the tie has no effect on the result.
                                earliest = global::System.DateTime.Compare(earliest, finish) < 0 ? earliest : finish;
                            }
                            // Every relationship's externalProjectId must be a key of the
                            // snapshot's project table, because the indexer is used without a
                            // prior check.
                            global::Drarotro.ProjectInfo project = projectsById[relationship.externalProjectId];
                            optionalDate = project.DataDate;
                            // A project without a data date falls back to MaxValue, so it can
                            // never lower the minimum.
                            global::System.DateTime dataDate = global::UtilFs.ValueOption.getOrElse<global::System.DateTime>(global::System.DateTime.MaxValue, optionalDate);
                            earliest = global::System.DateTime.Compare(earliest, dataDate) < 0 ? earliest : dataDate;
                        }
                    }
                }
                finally
                {
                    // The enumerator is released even if an indexer or lookup in the loop throws.
                    enumerator.Dispose();
                }
                return earliest;
            }
        }
        /// <summary>
        /// Returns the snapshot's hasConvertedRdas flag, but only when its parsed output counts at
        /// least one resource-dependent activity.
        /// </summary>
        [global::System.Serializable]
        internal sealed class HasConvertedRdas : global::Microsoft.FSharp.Core.FSharpFunc<global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>>, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal HasConvertedRdas()
            {
            }
            public override bool Invoke(global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>> item)
            {
                global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output> parsed = item.Item2;
                // If the count is zero or below, the flag is ignored and the result is false,
                // whatever value it holds.
                if (parsed.output.AdvancedFeatureStats.NumResourceDependentActivities > 0)
                {
                    return parsed.hasConvertedRdas;
                }
                return false;
            }
            /// <summary>
            /// The object keeps no state, so this one shared instance serves every caller.
            /// </summary>
            internal static readonly global::Da.DelayCalculation.HasConvertedRdas Instance = new global::Da.DelayCalculation.HasConvertedRdas();
        }
        /// <summary>
        /// Mirrors HasConvertedRdas with the flag inverted. These two are not complements: a
        /// snapshot with no resource-dependent activities returns false from both.
        /// </summary>
        [global::System.Serializable]
        internal sealed class HasUnconvertedRdas : global::Microsoft.FSharp.Core.FSharpFunc<global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>>, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal HasUnconvertedRdas()
            {
            }
            public override bool Invoke(global::System.ValueTuple<int, global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output>> item)
            {
                global::Da.LoadedSnapshot<bool, Drarotro.XerParser.Output> parsed = item.Item2;
                if (parsed.output.AdvancedFeatureStats.NumResourceDependentActivities > 0)
                {
                    // With at least one resource-dependent activity, exactly one of the two
                    // predicates is true for a given snapshot.
                    return !parsed.hasConvertedRdas;
                }
                return false;
            }
            internal static readonly global::Da.DelayCalculation.HasUnconvertedRdas Instance = new global::Da.DelayCalculation.HasUnconvertedRdas();
        }
        /// <summary>
        /// Projects an int pair onto its first element, so (3, 7) maps to 3.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FirstItem : global::Microsoft.FSharp.Core.FSharpFunc<global::System.ValueTuple<int, int>, int>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal FirstItem()
            {
            }
            public override int Invoke(global::System.ValueTuple<int, int> pair)
            {
                return pair.Item1;
            }
            internal static readonly global::Da.DelayCalculation.FirstItem Instance = new global::Da.DelayCalculation.FirstItem();
        }
        [global::System.Serializable]
        internal sealed class ProjectDate : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Types.ProjectInfoSDA, global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ProjectDate()
            {
            }
            /// <summary>
            /// Projects the date field CurrentFinish of ProjectInfoSDA. This value may be absent.
            /// </summary>
            public override global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime> Invoke(global::Da.Types.ProjectInfoSDA info)
            {
                return info.CurrentFinish;
            }
            internal static readonly global::Da.DelayCalculation.ProjectDate Instance = new global::Da.DelayCalculation.ProjectDate();
        }
        /// <summary>
        /// Folds optional dates into the latest date present, treating an absent value as "no date
        /// yet" rather than as an earliest or latest date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LaterDate : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>, global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>, global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal LaterDate()
            {
            }
            public override global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime> Invoke(global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime> accum, global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime> cf)
            {
                // With no accumulated date, the candidate becomes the result, whether it is
                // present or absent.
                if (accum.IsNone)
                {
                    return cf.IsSome ? cf : global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>.ValueNone;
                }
                // An absent candidate leaves the accumulated date unchanged, so absent values
                // never push the result down.
                if (cf.IsNone)
                {
                    return accum;
                }
                global::System.DateTime candidate = cf.Item;
                global::System.DateTime current = accum.Item;
                // When both dates are present the later one wins. Example: an accumulator of 2 May
                // and a candidate of 9 May give ValueSome 9 May, and on equal dates the
                // accumulator is kept.
                global::System.DateTime later = global::System.DateTime.Compare(current, candidate) < 0 ? candidate : current;
                return global::Microsoft.FSharp.Core.FSharpValueOption<global::System.DateTime>.NewValueSome(later);
            }
            internal static readonly global::Da.DelayCalculation.LaterDate Instance = new global::Da.DelayCalculation.LaterDate();
        }
        /// <summary>
        /// Applies EnsureDomainRealTime to each processed calendar it is given, using the same
        /// captured maximum each time.
        /// </summary>
        [global::System.Serializable]
        internal sealed class EnsureCalendarDomain : global::Microsoft.FSharp.Core.FSharpFunc<global::Drarotro.Scheduling.Calendars.ProcessedCalendar, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// This limit is fixed when the object is built and is handed unchanged to every
            /// calendar.
            /// </summary>
            public int initialCalendarDomainMax;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal EnsureCalendarDomain(int initialCalendarDomainMax)
            {
                this.initialCalendarDomainMax = initialCalendarDomainMax;
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Drarotro.Scheduling.Calendars.ProcessedCalendar pc)
            {
                pc.EnsureDomainRealTime(initialCalendarDomainMax);
                // F# represents the unit value as null, so returning null completes the action.
                return null;
            }
        }
        [global::System.Serializable]
        internal sealed class CalendarIdByNameAndType : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.KeyValuePair<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, global::Da.Types.UnifiedCalendar>, global::System.Tuple<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, int>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal CalendarIdByNameAndType()
            {
            }
            /// <summary>
            /// Pairs the (name, type) key with the calendar's id. The key is kept unchanged,
            /// so duplicate keys in the source stay duplicated in the output.
            /// </summary>
            public override global::System.Tuple<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, int> Invoke(global::System.Collections.Generic.KeyValuePair<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, global::Da.Types.UnifiedCalendar> kvp)
            {
                return new global::System.Tuple<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, int>(kvp.Key, kvp.Value.id);
            }
            internal static readonly global::Da.DelayCalculation.CalendarIdByNameAndType Instance = new global::Da.DelayCalculation.CalendarIdByNameAndType();
        }
        /// <summary>
        /// Orders WBS node ids by the SeqNum of the node each one indexes, smallest first.
        /// </summary>
        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class WbsSeqNumComparer
        {
            /// <summary>
            /// The node array is kept by reference, so Invoke always sees the current contents of
            /// the caller's array.
            /// </summary>
            public global::UtilFs.Collections.TypedIndexArray<global::Drarotro.WbsNode> nodes;

            public WbsSeqNumComparer(global::UtilFs.Collections.TypedIndexArray<global::Drarotro.WbsNode> nodes)
            {
                this.nodes = nodes;
            }
            internal int Invoke(int id1, int id2)
            {
                // Both ids index the raw array directly and must be in range. Example: with SeqNum
                // 4 at id1 and 2 at id2 the result is positive, so id2 is ordered first.
                int seqNum = nodes.rawArrayUnsafe[id1].SeqNum;
                return seqNum.CompareTo(nodes.rawArrayUnsafe[id2].SeqNum);
            }
        }
        [global::System.Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName()]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal static class UnificationActivityComparer
        {
            /// <summary>
            /// Compares only the activities in each pair; the relationship type is ignored. The
            /// negation reverses the natural order of earliestActualFinishValue, so a sort using this comparer puts
            /// larger values first.
            /// </summary>
            internal static int Invoke(global::System.ValueTuple<global::Da.DelayCalculation.UnificationActivity, global::Drarotro.RelationshipType> left, global::System.ValueTuple<global::Da.DelayCalculation.UnificationActivity, global::Drarotro.RelationshipType> right)
            {
                global::Da.DelayCalculation.UnificationActivity leftActivity = left.Item1;
                global::Da.DelayCalculation.UnificationActivity rightActivity = right.Item1;
                // Equal earliestActualFinishValue values compare as 0, so the relative order of
                // such pairs depends on the sort algorithm that uses this comparer.
                return -leftActivity.earliestActualFinishValue.CompareTo(rightActivity.earliestActualFinishValue);
            }
        }
        /// <summary>
        /// Turns a DateTime into a minute count relative to a base date that is captured when the
        /// object is built.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes1 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            /// <summary>
            /// The base date is copied in at construction, so later changes to the caller's
            /// variable do not affect this object.
            /// </summary>
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes1(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                // The result is whatever dateTimeToMin returns for the captured base and the given
                // date, so every date is measured against the same origin.
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        /// <summary>
        /// Behaves like DateToMinutes1, measuring each date in minutes from its own captured base
        /// date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes2 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes2(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        /// <summary>
        /// Behaves like DateToMinutes1, measuring each date in minutes from its own captured base
        /// date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes3 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes3(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        /// <summary>
        /// Behaves like DateToMinutes1, measuring each date in minutes from its own captured base
        /// date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes4 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes4(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        [global::System.Serializable]
        internal sealed partial class DateToMinutes5 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            /// <summary>
            /// The captured base date from which this object's date conversions are measured.
            /// </summary>
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes5(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
        }
        /// <summary>
        /// Maps a schedule-local calendar id to its global id with a plain array lookup.
        /// </summary>
        [global::System.Serializable]
        internal sealed class GlobalCalendarId1 : global::Microsoft.FSharp.Core.FSharpFunc<int, int>
        {
            public int[] calScheduleIdToGlobalId;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal GlobalCalendarId1(int[] calScheduleIdToGlobalId)
            {
                // The lookup array is kept by reference, so entries written after construction are
                // visible to later calls.
                this.calScheduleIdToGlobalId = calScheduleIdToGlobalId;
            }
            public override int Invoke(int calScheduleId)
            {
                // The local id is the array index. An id outside the array throws
                // IndexOutOfRangeException. Example: with the map [5; 2; 9], id 1 gives 2.
                return calScheduleIdToGlobalId[calScheduleId];
            }
        }
        /// <summary>
        /// Same lookup as GlobalCalendarId1: an array index from the local calendar id to its
        /// global id.
        /// </summary>
        [global::System.Serializable]
        internal sealed class GlobalCalendarId2 : global::Microsoft.FSharp.Core.FSharpFunc<int, int>
        {
            public int[] calScheduleIdToGlobalId;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal GlobalCalendarId2(int[] calScheduleIdToGlobalId)
            {
                this.calScheduleIdToGlobalId = calScheduleIdToGlobalId;
            }
            public override int Invoke(int calScheduleId)
            {
                return calScheduleIdToGlobalId[calScheduleId];
            }
        }
        /// <summary>
        /// Same lookup as GlobalCalendarId1: an array index from the local calendar id to its
        /// global id.
        /// </summary>
        [global::System.Serializable]
        internal sealed class GlobalCalendarId3 : global::Microsoft.FSharp.Core.FSharpFunc<int, int>
        {
            public int[] calScheduleIdToGlobalId;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal GlobalCalendarId3(int[] calScheduleIdToGlobalId)
            {
                this.calScheduleIdToGlobalId = calScheduleIdToGlobalId;
            }
            public override int Invoke(int calScheduleId)
            {
                return calScheduleIdToGlobalId[calScheduleId];
            }
        }
        /// <summary>
        /// Behaves like DateToMinutes1, converting dates to minutes from its captured base date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes6 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes6(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        /// <summary>
        /// Predicate that selects a calendar whose XerId equals the captured id, for example in a
        /// search over a calendar collection.
        /// </summary>
        [global::System.Serializable]
        internal sealed class CalendarXerIdMatches : global::Microsoft.FSharp.Core.FSharpFunc<global::Drarotro.Calendar, bool>
        {
            public int xerId;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal CalendarXerIdMatches(int xerId)
            {
                this.xerId = xerId;
            }
            public override bool Invoke(global::Drarotro.Calendar c)
            {
                // Plain integer equality on the id. If several calendars share the id, each of
                // them matches.
                return c.XerId == xerId;
            }
        }
        /// <summary>
        /// Behaves like DateToMinutes1, converting dates to minutes from its captured base date.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DateToMinutes7 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.DateTime, int>
        {
            public global::System.DateTime baseDate;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DateToMinutes7(global::System.DateTime baseDate)
            {
                this.baseDate = baseDate;
            }
            public override int Invoke(global::System.DateTime dt)
            {
                return global::Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
            }
        }
        /// <summary>
        /// Gathers the unified calendars, WBS, name tables, id maps and counts, so that each
        /// snapshot index and its project and schedule can be passed to fhg with the same shared
        /// state.
        /// </summary>
        [global::System.Serializable]
        internal sealed class LoadScheduleSnapshot : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, global::System.Tuple<global::Da.Types.ProjectInfoSDA, global::Drarotro.Schedule>, global::System.Tuple<global::Da.Types.ScheduleSnapshot, global::UtilFs.Collections.TypedIndexArray<int>>>
        {
            /// <summary>
            /// All reference-typed fields hold the caller's instances, not copies, so each Invoke
            /// works on the same objects and any changes fhg makes to them carry over to the next
            /// call.
            /// </summary>
            public global::Da.ScheduleCaching.LoadedDataset dataset;
            public global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedCalendar> globalCalendars;
            public global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedCalendarVersion> versions;
            /// <summary>
            /// Keys are (calendar name, calendar type) pairs. It is passed to fhg last among the
            /// shared fields, not in its constructor position.
            /// </summary>
            public global::System.Collections.Generic.Dictionary<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, int> calendarIdsByNameAndType;
            /// <summary>
            /// Keyed by an int project key, and each value is a TypedIndexArray of ints, which
            /// keeps schedule-local WBS ids apart for each project.
            /// </summary>
            public global::System.Collections.Generic.Dictionary<int, global::UtilFs.Collections.TypedIndexArray<int>> wbsScheduleIdToGlobalIdByProject;
            public global::Drarotro.Helpers.AutoIncrementDictionary<string> wbsNodeNames;
            public global::Da.Types.UnifiedWbs globalWbs;
            public global::Drarotro.Helpers.AutoIncrementDictionary<global::System.ValueTuple<int, string>> activityNames;
            /// <summary>
            /// Keyed by activity code, so the same code seen in different snapshots finds the same
            /// global activity id.
            /// </summary>
            public global::System.Collections.Generic.Dictionary<string, int> globalActIdByActCode;
            /// <summary>
            /// Keyed by the two activity ids and the relationship type, so two links between the
            /// same activities with different types get separate entries.
            /// </summary>
            public global::System.Collections.Generic.Dictionary<global::System.ValueTuple<int, int, global::Drarotro.RelationshipType>, int> globalRelIdByGlobalActIds;
            /// <summary>
            /// Both counts are ints and are copied by value at construction, so each call passes
            /// the same numbers to fhg, whatever the caller's variables hold later.
            /// </summary>
            public int numActivities;
            public int numRelationships;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal LoadScheduleSnapshot(global::Da.ScheduleCaching.LoadedDataset dataset, global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedCalendar> globalCalendars, global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedCalendarVersion> versions, global::System.Collections.Generic.Dictionary<global::System.ValueTuple<string, global::Da.Types.UnifiedCalendarType>, int> calendarIdsByNameAndType, global::System.Collections.Generic.Dictionary<int, global::UtilFs.Collections.TypedIndexArray<int>> wbsScheduleIdToGlobalIdByProject, global::Drarotro.Helpers.AutoIncrementDictionary<string> wbsNodeNames, global::Da.Types.UnifiedWbs globalWbs, global::Drarotro.Helpers.AutoIncrementDictionary<global::System.ValueTuple<int, string>> activityNames, global::System.Collections.Generic.Dictionary<string, int> globalActIdByActCode, global::System.Collections.Generic.Dictionary<global::System.ValueTuple<int, int, global::Drarotro.RelationshipType>, int> globalRelIdByGlobalActIds, int numActivities, int numRelationships)
            {
                this.dataset = dataset;
                this.globalCalendars = globalCalendars;
                this.versions = versions;
                this.calendarIdsByNameAndType = calendarIdsByNameAndType;
                this.wbsScheduleIdToGlobalIdByProject = wbsScheduleIdToGlobalIdByProject;
                this.wbsNodeNames = wbsNodeNames;
                this.globalWbs = globalWbs;
                this.activityNames = activityNames;
                this.globalActIdByActCode = globalActIdByActCode;
                this.globalRelIdByGlobalActIds = globalRelIdByGlobalActIds;
                this.numActivities = numActivities;
                this.numRelationships = numRelationships;
            }
            /// <summary>
            /// The snapshot index comes first, and the tuple holds the project info and the parsed
            /// schedule, which are unpacked into separate arguments.
            /// </summary>
            public override global::System.Tuple<global::Da.Types.ScheduleSnapshot, global::UtilFs.Collections.TypedIndexArray<int>> Invoke(int idx, global::System.Tuple<global::Da.Types.ProjectInfoSDA, global::Drarotro.Schedule> tupledArg)
            {
                // The argument order differs from the constructor's: calendarIdsByNameAndType
                // comes after the two counts and just before the index, so a change to fhg's
                // signature must be matched here.
                return global::Da.DelayCalculation.fhg(dataset, globalCalendars, versions, wbsScheduleIdToGlobalIdByProject, wbsNodeNames, globalWbs, activityNames, globalActIdByActCode, globalRelIdByGlobalActIds, numActivities, numRelationships, calendarIdsByNameAndType, idx, tupledArg.Item1, tupledArg.Item2);
            }
        }
        /// <summary>
        /// Materialises a read-only collection of external relationship changes into a new array
        /// with Seq.toArray, keeping the collection's enumeration order.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ExternalChangesToArray1 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange>, global::Da.ExternalRelationshipChange[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ExternalChangesToArray1()
            {
            }
            public override global::Da.ExternalRelationshipChange[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange> source)
            {
                // The returned array is separate from the source collection, so changes made to it
                // later do not reach the source.
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.ExternalRelationshipChange>(source);
            }
            internal static readonly global::Da.DelayCalculation.ExternalChangesToArray1 Instance = new global::Da.DelayCalculation.ExternalChangesToArray1();
        }
        /// <summary>
        /// Copies a read-only collection of external relationships with driving dates into a new
        /// array, in enumeration order.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DrivingRelationshipsToArray1 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate>, global::Da.Types.ExternalRelationshipWithDrivingDate[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DrivingRelationshipsToArray1()
            {
            }
            public override global::Da.Types.ExternalRelationshipWithDrivingDate[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate> source)
            {
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.Types.ExternalRelationshipWithDrivingDate>(source);
            }
            internal static readonly global::Da.DelayCalculation.DrivingRelationshipsToArray1 Instance = new global::Da.DelayCalculation.DrivingRelationshipsToArray1();
        }
        /// <summary>
        /// Same conversion as ExternalChangesToArray1, from a read-only collection of changes into
        /// a fresh array.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ExternalChangesToArray2 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange>, global::Da.ExternalRelationshipChange[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ExternalChangesToArray2()
            {
            }
            public override global::Da.ExternalRelationshipChange[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange> source)
            {
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.ExternalRelationshipChange>(source);
            }
            internal static readonly global::Da.DelayCalculation.ExternalChangesToArray2 Instance = new global::Da.DelayCalculation.ExternalChangesToArray2();
        }
        /// <summary>
        /// Same conversion as DrivingRelationshipsToArray1, from a read-only collection into a
        /// fresh array.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DrivingRelationshipsToArray2 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate>, global::Da.Types.ExternalRelationshipWithDrivingDate[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DrivingRelationshipsToArray2()
            {
            }
            public override global::Da.Types.ExternalRelationshipWithDrivingDate[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate> source)
            {
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.Types.ExternalRelationshipWithDrivingDate>(source);
            }
            internal static readonly global::Da.DelayCalculation.DrivingRelationshipsToArray2 Instance = new global::Da.DelayCalculation.DrivingRelationshipsToArray2();
        }
        /// <summary>
        /// Same conversion as ExternalChangesToArray1, from a read-only collection of changes into
        /// a fresh array.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ExternalChangesToArray3 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange>, global::Da.ExternalRelationshipChange[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ExternalChangesToArray3()
            {
            }
            public override global::Da.ExternalRelationshipChange[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.ExternalRelationshipChange> source)
            {
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.ExternalRelationshipChange>(source);
            }
            internal static readonly global::Da.DelayCalculation.ExternalChangesToArray3 Instance = new global::Da.DelayCalculation.ExternalChangesToArray3();
        }
        /// <summary>
        /// Same conversion as DrivingRelationshipsToArray1, from a read-only collection into a
        /// fresh array.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DrivingRelationshipsToArray3 : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate>, global::Da.Types.ExternalRelationshipWithDrivingDate[]>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DrivingRelationshipsToArray3()
            {
            }
            public override global::Da.Types.ExternalRelationshipWithDrivingDate[] Invoke(global::System.Collections.Generic.IReadOnlyCollection<global::Da.Types.ExternalRelationshipWithDrivingDate> source)
            {
                return global::Microsoft.FSharp.Collections.SeqModule.ToArray<global::Da.Types.ExternalRelationshipWithDrivingDate>(source);
            }
            internal static readonly global::Da.DelayCalculation.DrivingRelationshipsToArray3 Instance = new global::Da.DelayCalculation.DrivingRelationshipsToArray3();
        }
        /// <summary>
        /// Extracts an activity id from a started event by clearing the top bit of its bxq field.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StartedActivityId : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.ActivityStartedEvent, int>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal StartedActivityId()
            {
            }
            public override int Invoke(global::Da.ActivityStartedEvent ase)
            {
                // Masking with int.MaxValue zeroes the sign bit, so the result is never negative.
                // Example: a field whose bits are 0x80000005 yields 5, and 7 stays 7.
                return ase.bxq & int.MaxValue;
            }
            internal static readonly global::Da.DelayCalculation.StartedActivityId Instance = new global::Da.DelayCalculation.StartedActivityId();
        }
        /// <summary>
        /// Extracts an activity id from a finished event by clearing the top bit of its bxs field.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FinishedActivityId : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.ActivityFinishedEvent, int>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal FinishedActivityId()
            {
            }
            public override int Invoke(global::Da.ActivityFinishedEvent afe)
            {
                // The same sign-bit mask as StartedActivityId, so the id is always in the range 0
                // to int.MaxValue.
                return afe.bxs & int.MaxValue;
            }
            internal static readonly global::Da.DelayCalculation.FinishedActivityId Instance = new global::Da.DelayCalculation.FinishedActivityId();
        }
        /// <summary>
        /// Projects an added-or-removed WBS node event onto its isAdded flag, for use as a
        /// predicate or a grouping key.
        /// </summary>
        [global::System.Serializable]
        internal sealed class WbsNodeEventFlag : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.WbsNodeAddedOrRemovedEvent, bool>
        {
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal WbsNodeEventFlag()
            {
            }
            public override bool Invoke(global::Da.WbsNodeAddedOrRemovedEvent props)
            {
                return props.isAdded;
            }
            internal static readonly global::Da.DelayCalculation.WbsNodeEventFlag Instance = new global::Da.DelayCalculation.WbsNodeEventFlag();
        }
        [global::System.Serializable]
        internal sealed partial class DiffSnapshots : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, global::System.Tuple<global::Da.Types.ScheduleSnapshot, global::Da.Types.ScheduleSnapshot>, global::Da.DiffedSnapshots>
        {
            /// <summary>
            /// The flag and the unified dataset are captured once and apply to every pair of
            /// snapshots this object is given.
            /// </summary>
            public bool treatIrregularActualsAsProgress;
            public global::Da.ScheduleCaching.UnifiedDataset dataset;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal DiffSnapshots(bool treatIrregularActualsAsProgress, global::Da.ScheduleCaching.UnifiedDataset dataset)
            {
                this.treatIrregularActualsAsProgress = treatIrregularActualsAsProgress;
                this.dataset = dataset;
            }
        }
        [global::System.Serializable]
        internal sealed partial class RelationshipCounter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.IReadOnlyList<global::Da.Types.UnifiedRel>, int>
        {
            /// <summary>
            /// Keeps the global WBS node table and the activity-to-node map by reference, for use
            /// when it processes lists of unified relationships.
            /// </summary>
            public global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes;
            public global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal RelationshipCounter(global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes, global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
            {
                this.globalWbsNodes = globalWbsNodes;
                this.actWbsNodes = actWbsNodes;
            }
        }
        [global::System.Serializable]
        internal sealed class ActivityWbsName : global::Microsoft.FSharp.Core.FSharpFunc<int, string>
        {
            /// <summary>
            /// Activity ids index actWbsNodes, and the node ids stored there index globalWbsNodes.
            /// The two arrays must therefore agree on the node numbering.
            /// </summary>
            public global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes;
            public global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ActivityWbsName(global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes, global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
            {
                this.globalWbsNodes = globalWbsNodes;
                this.actWbsNodes = actWbsNodes;
            }
            /// <summary>
            /// Looks up the activity's WBS node by its global activity id, then returns that node's
            /// fullCode field. Both indexes go straight into the raw arrays, so the activity id and the
            /// stored node id must be in range.
            /// </summary>
            public override string Invoke(int globalActId)
            {
                int wbsNodeId = actWbsNodes.rawArrayUnsafe[globalActId];
                return globalWbsNodes.rawArrayUnsafe[wbsNodeId].fullCode;
            }
        }
        /// <summary>
        /// Returns the WBS full code of the first activity in a chain, using the same two lookups
        /// as ActivityWbsName.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ChainWbsName : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Trees.ChainLink[], string>
        {
            public global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes;
            public global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal ChainWbsName(global::UtilFs.Collections.TypedIndexArray<global::Da.Types.UnifiedWbsNode> globalWbsNodes, global::UtilFs.Collections.TypedIndexArray<int> actWbsNodes)
            {
                this.globalWbsNodes = globalWbsNodes;
                this.actWbsNodes = actWbsNodes;
            }
            public override string Invoke(global::Da.Trees.ChainLink[] chainLinks)
            {
                // Only the first link decides the result, and an empty chain throws
                // IndexOutOfRangeException. Example: a chain starting at activity 12, whose node
                // id is 3, returns the fullCode of node 3.
                int activityId = chainLinks[0].activity;
                int wbsNodeId = actWbsNodes.rawArrayUnsafe[activityId];
                return globalWbsNodes.rawArrayUnsafe[wbsNodeId].fullCode;
            }
        }
        /// <summary>
        /// Sets up one percent-complete entry per structure index, starting each at zero.
        /// </summary>
        [global::System.Serializable]
        internal sealed class InitPercentComplete : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, global::System.Tuple<int, int[], global::Microsoft.FSharp.Core.FSharpValueOption<global::Da.Trees.TreeifiedSchedule>>, global::Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// The dictionary is the caller's own, so the entries added here are visible to the
            /// caller after the iteration.
            /// </summary>
            public global::System.Collections.Generic.Dictionary<int, double> percentCompleteByStructure;
            [global::System.Diagnostics.DebuggerNonUserCode()]
            internal InitPercentComplete(global::System.Collections.Generic.Dictionary<int, double> percentCompleteByStructure)
            {
                this.percentCompleteByStructure = percentCompleteByStructure;
            }
            public override global::Microsoft.FSharp.Core.Unit Invoke(int idx, global::System.Tuple<int, int[], global::Microsoft.FSharp.Core.FSharpValueOption<global::Da.Trees.TreeifiedSchedule>> structure)
            {
                // Dictionary.Add throws ArgumentException on an index that is already present, so
                // each index may be seen only once on a given dictionary. The structure tuple
                // itself is not used.
                percentCompleteByStructure.Add(idx, 0d);
                return null;
            }
        }
    }
}
