/*
 * Builds the text and child nodes for events on a schedule timeline. describeEventSpan turns an
 * event partition's start and finish into emphasised text fragments and a duration category. It
 * hands most spans to describeDaySpan, which in turn falls back to describeSpan, depending on
 * whether the ends fall on midnight or on a Sunday midnight. collectProgressEventNodes
 * binary-searches a node array for nodes covering an instant and appends them to the shared
 * progressEventNodesBuf. computeTargetFinishStats totals how much a partition's events push and
 * pull the target finish. The two create methods build a group node with nested children, drawing
 * every id from one shared counter that each call advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Da.Shared;

namespace Da
{
    public static partial class TimelineModule
    {
        /// <summary>
        /// Picks one of six phrasings from which end is midnight-aligned and whether both ends
        /// share a calendar date. Same-date phrasings are tagged Regular and multi-date ones
        /// IrregularRegular, and every branch puts the same array in the first and third
        /// description slots. Start alignment is tested first, so if both flags were set only the
        /// start branch would run.
        /// </summary>
        internal static (TimelineNodeDescription, TimelineEventDurationType) describeSpan(DateTime startDt, DateTime finishDt, bool startDtIsDayAligned, bool finishDtIsDayAligned)
        {
            TextFragment[] fragments;
            if (startDtIsDayAligned)
            {
              // A midnight start with a finish later the same day needs the date only once,
              // followed by "until" and the finish time.
              if ((DateTime.Equals(finishDt.Date, startDt.Date)))
              {
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM "), Shared.TextFragmentEmphasis.Strong), new Shared.TextFragment("until " + Shared.Helpers.getNiceTimeString(finishDt), Shared.TextFragmentEmphasis.None)};
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.Regular);
              } else
              {
                // The finish falls on a later date, so the start prints as a date alone, its time
                // being midnight, and the finish gets full date-time fragments.
                ArrayCollector<TextFragment> finishDateParts = new ArrayCollector<TextFragment>();
                finishDateParts.Add(new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium));
                finishDateParts.Add(new Shared.TextFragment(startDt.ToString("d-MMM "), Shared.TextFragmentEmphasis.Strong));
                finishDateParts.Add(new Shared.TextFragment("until ", Shared.TextFragmentEmphasis.None));
                fragments = finishDateParts.AddManyAndClose(Shared.Helpers.getNiceDateTimeFragments(finishDt));
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.IrregularRegular);
              }
            } else if (finishDtIsDayAligned)
            {
              // A day-aligned finish that closes the start's own calendar date means the span runs
              // to the next midnight. It would be a zero span only if start equalled finish, which
              // describeEventSpan filters out first.
              if ((DateTime.Equals(finishDt.AddDays(-1.0).Date, startDt.Date)))
              {
                // The finish is the next midnight, so the span is the rest of the start's day and
                // the finish is not printed at all.
                ArrayCollector<TextFragment> startDateParts = new ArrayCollector<TextFragment>();
                startDateParts.AddMany(Shared.Helpers.getNiceDateTimeFragments(startDt));
                startDateParts.Add(new TextFragment(" through end of day", TextFragmentEmphasis.None));
                fragments = startDateParts.Close();
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.Regular);
              } else
              {
                // A midnight finish belongs to the day before it, so the last day named is one day
                // earlier: a finish at Thursday midnight reads "through Wed".
                DateTime finishDt2 = finishDt.AddDays(-1.0);
                ArrayCollector<TextFragment> startDateParts = new ArrayCollector<TextFragment>();
                startDateParts.AddMany(Shared.Helpers.getNiceDateTimeFragments(startDt));
                startDateParts.Add(new TextFragment(" through ", TextFragmentEmphasis.None));
                startDateParts.Add(new TextFragment(finishDt2.ToString("ddd, "), TextFragmentEmphasis.Medium));
                startDateParts.Add(new TextFragment(finishDt2.ToString("d-MMM"), TextFragmentEmphasis.Strong));
                fragments = startDateParts.Close();
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.IrregularRegular);
              }
            } else
            {
              // Neither end is on midnight: a shared date gives one date and a "start - finish"
              // time range, otherwise both ends print in full with " until " between them.
              if ((DateTime.Equals(finishDt.Date, startDt.Date)))
              {
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM, "), Shared.TextFragmentEmphasis.Strong), new Shared.TextFragment(Shared.Helpers.getNiceTimeString(startDt) + " - " + Shared.Helpers.getNiceTimeString(finishDt), Shared.TextFragmentEmphasis.None)};
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.Regular);
              } else
              {
                ArrayCollector<TextFragment> finishDateParts = new ArrayCollector<TextFragment>();
                finishDateParts.AddMany(Shared.Helpers.getNiceDateTimeFragments(startDt));
                finishDateParts.Add(new TextFragment(" until ", TextFragmentEmphasis.None));
                fragments = finishDateParts.AddManyAndClose(Shared.Helpers.getNiceDateTimeFragments(finishDt));
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.IrregularRegular);
              }
            }
        }
    
        /// <summary>
        /// Handles spans with at least one midnight end. It checks a week-aligned finish first,
        /// then both ends on midnight, and leaves the rest to describeSpan. Unlike describeSpan,
        /// the week branch puts the short start text in the first slot and the start text plus "
        /// through end of week" in the third.
        /// </summary>
        internal static (TimelineNodeDescription, TimelineEventDurationType) describeDaySpan(SimulationEventPartition event_, DateTime startDt, DateTime finishDt, bool startDtIsDayAligned, bool finishDtIsDayAligned, bool finishDtIsWeekAligned)
        {
            TextFragment[] fragments;
            if (finishDtIsWeekAligned)
            {
              if ((DateTime.Equals(startDt, startDt.Date)))
              {
                ArrayCollector<TextFragment> finishDateParts = new ArrayCollector<TextFragment>();
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM"), Shared.TextFragmentEmphasis.Strong)};
                finishDateParts.AddMany(fragments);
                finishDateParts.Add(new Shared.TextFragment(" \u2006through end of week", Shared.TextFragmentEmphasis.None));
                return (new TimelineNodeDescription(fragments, null, finishDateParts.Close()), TimelineEventDurationType.IrregularRegular);
              } else
              {
                ArrayCollector<TextFragment> finishDateParts = new ArrayCollector<TextFragment>();
                fragments = Shared.Helpers.getNiceDateTimeFragments(startDt);
                finishDateParts.AddMany(fragments);
                finishDateParts.Add(new Shared.TextFragment(" \u2006through end of week", Shared.TextFragmentEmphasis.None));
                return (new TimelineNodeDescription(fragments, null, finishDateParts.Close()), TimelineEventDurationType.IrregularRegular);
              }
            } else if ((startDtIsDayAligned && finishDtIsDayAligned))
            {
              // The length comes from the partition's minute fields rather than the DateTimes.
              // 1440 minutes is exactly one day, so midnight to the next midnight reads "through
              // end of day" and is tagged IrregularIrregular.
              if (((event_.Finish_Minute - event_.Start_Minute) == 1440))
              {
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM "), Shared.TextFragmentEmphasis.Strong), new Shared.TextFragment("through end of day", Shared.TextFragmentEmphasis.None)};
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.IrregularIrregular);
              } else
              {
                // For a longer span, the finish midnight is stepped back a day so the last full
                // day is named: Monday 00:00 to Wednesday 00:00 reads "Mon, ... through Tue, ...".
                DateTime finishDt2 = finishDt.AddDays(-1.0);
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM "), Shared.TextFragmentEmphasis.Strong), new Shared.TextFragment("through ", Shared.TextFragmentEmphasis.None), new Shared.TextFragment(finishDt2.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(finishDt2.ToString("d-MMM"), Shared.TextFragmentEmphasis.Strong)};
                return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.IrregularRegular);
              }
            } else
            {
              // At most one end is on midnight here, so the general phrasing applies.
              return describeSpan(startDt, finishDt, startDtIsDayAligned, finishDtIsDayAligned);
            }
        }
    
        /// <summary>
        /// Entry point for describing an event partition. Equal start and finish minutes make a
        /// point event, shown as a single date-time with duration type None. Otherwise the midnight
        /// and Sunday-midnight flags decide the route.
        /// </summary>
        internal static (TimelineNodeDescription, TimelineEventDurationType) describeEventSpan(SimulationEventPartition event_, DateTime startDt, DateTime finishDt)
        {
            TextFragment[] fragments;
            if ((event_.Start_Minute == event_.Finish_Minute))
            {
              fragments = Shared.Helpers.getNiceDateTimeFragments(startDt);
              return (new TimelineNodeDescription(fragments, null, fragments), TimelineEventDurationType.None);
            } else
            {
              bool startIsMidnight = DateTime.Equals(startDt.Date, startDt);
              // A week start is midnight on a Sunday, taken from DateTime.DayOfWeek, so no culture
              // setting affects it.
              bool startIsWeekStart = startIsMidnight && startDt.DayOfWeek == DayOfWeek.Sunday;
              bool finishIsMidnight = DateTime.Equals(finishDt.Date, finishDt);
              bool finishIsWeekStart = finishIsMidnight && finishDt.DayOfWeek == DayOfWeek.Sunday;
              // When both ends are Sunday midnights, only the start date is printed, followed by "
              // through end of week" and tagged RegularIrregular; the finish date does not appear
              // in the text.
              if ((startIsWeekStart && finishIsWeekStart))
              {
                ArrayCollector<TextFragment> finishDateParts = new ArrayCollector<TextFragment>();
                fragments = new TextFragment[] {new Shared.TextFragment(startDt.ToString("ddd, "), Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment(startDt.ToString("d-MMM"), Shared.TextFragmentEmphasis.Strong)};
                finishDateParts.AddMany(fragments);
                finishDateParts.Add(new Shared.TextFragment(" \u2006through end of week", Shared.TextFragmentEmphasis.None));
                return (new TimelineNodeDescription(fragments, null, finishDateParts.Close()), TimelineEventDurationType.RegularIrregular);
              } else if (startIsWeekStart)
              {
                // The finish cannot be a Sunday midnight here, since the branch above took that
                // case, so passing false for the week flag matches finishIsWeekStart.
                return describeDaySpan(event_, startDt, finishDt, startDtIsDayAligned: true, finishDtIsDayAligned: finishIsMidnight, finishDtIsWeekAligned: false);
              } else
              {
                // This is the only call that can reach describeDaySpan's week branch: a
                // Sunday-midnight finish after a start that is not a week start.
                return describeDaySpan(event_, startDt, finishDt, startDtIsDayAligned: startIsMidnight, finishDtIsDayAligned: finishIsMidnight, finishDtIsWeekAligned: finishIsWeekStart);
              }
            }
        }
    
        /// <summary>
        /// Binary search over firstPeriodNodes between low and high inclusive, steered by each
        /// node's start instant, so the array is expected to be ordered by start. It stops at the
        /// first node found to contain the instant and examines a five-slot window around it.
        /// Matches are appended to progressEventNodesBuf in ascending index order; nothing is
        /// returned and the buffer is not cleared here.
        /// </summary>
        internal static void collectProgressEventNodes(int instant, TimelineNode[] firstPeriodNodes, int low, int high)
        {
          while (true)
          {
            // The range has emptied without a hit, meaning no node in it contains the instant, and
            // the method throws rather than returning nothing.
            if (low > high)
              throw new Exception("not found");
            // For example, low 0 and high 9 give mid 4.
            int mid = (low + high) / 2;
            TimelineNode nodeAt_mid = firstPeriodNodes[mid];
            if (TimelineModule.containsInstantInclusive(instant, nodeAt_mid))
            {
              // With mid 4 the window checks indexes 2 through 6, including mid itself. Nodes
              // further away are never examined, even if they also contain the instant.
              int backOffset_inclusive = mid - 2;
              int forwardOffset_inclusive = mid + 2;
              for (var offset = backOffset_inclusive; offset <= forwardOffset_inclusive; offset += 1)
              {
                // A slot is kept only if tryItemv yields a node and that node contains the instant
                // inclusively; every other slot is skipped.
                FSharpValueOption<TimelineNode> nodeAt_offset = ValueOption.Filter(FSharpFunc<TimelineNode, bool>.FromConverter(node => TimelineModule.containsInstantInclusive(instant, node)), UtilFs.Collections.Array.tryItemv(offset, firstPeriodNodes));
                if (nodeAt_offset.IsNone)
                  continue;
                progressEventNodesBuf.Add(nodeAt_offset.Value);
              }
              return;
            } else
            {
              // When mid misses, an instant before that node's start searches left and any other
              // instant searches right.
              if (instant < TimelineModule.getStartInstant(nodeAt_mid))
              {
                high = mid - 1;
                continue;
              } else
              {
                low = mid + 1;
                continue;
              }
            }
          }
        }
    
        /// <summary>
        /// Walks the partition's events from Event_idx_start to Event_idx_end inclusive in the
        /// simulation's streamed array, turning each into a signed amount. Non-negative amounts add
        /// to addCount and negative ones add their magnitude to pull2Count. The last field is the
        /// net addCount - pull2Count: amounts 5, -3 and 2 give add 7, pull 3 and net 4. The two
        /// zero arguments are constants.
        /// </summary>
        internal static TargetFinishStats computeTargetFinishStats(Simulation.DiffSimulation simulation, int initialTargetFinish, SimulationEventPartition partition)
        {
            int addCount = 0;
            int pull2Count = 0;
            int endIdx_inclusive = partition.Event_idx_end;
            for (int idx = partition.Event_idx_start; idx <= endIdx_inclusive; idx = idx + 1)
            {
              Simulation.SimulationEvent ev = simulation.streamedIrregularActuals.rawArrayUnsafe[idx];
              int remaining;
              switch (ev.detail.Tag)
              {
                // Tag 3 events are prorated over the partition, tags 4 to 7 throw, and every other
                // tag counts its whole amount.
                case 3:
                  int afterPull_start = partition.Start_Minute;
                  int pr_start = ev.go_instant;
                  int overlapStart;
                  // The overlap runs from the later of the two starts to the earlier of the two
                  // finishes.
                  if (afterPull_start < pr_start)
                    overlapStart = pr_start;
                  else
                    overlapStart = afterPull_start;
                  int afterPull_finish = partition.Finish_Minute;
                  int pr_finish = ev.end_instant;
                  int overlapFinish;
                  if (afterPull_finish < pr_finish)
                    overlapFinish = afterPull_finish;
                  else
                    overlapFinish = pr_finish;
                  // An engine event moves the target finish as its span runs, so the partition
                  // takes the share of its amount that its overlap with the event's span holds:
                  // partition 100..200 and event 150..300 moving it 300 give 300 * 50 / 150 = 100.
                  // The shares are differences of running totals, so an event's shares over
                  // adjoining partitions add up to its amount exactly.
                  int eventLength = pr_finish - pr_start;
                  // A zero-length event can't be prorated, so it counts in full. The products are
                  // taken in long so amount times minutes cannot overflow int, and each running
                  // total is truncated by integer division before the subtraction.
                  remaining = eventLength == 0 ? ev.amount
                    : (int)((long)ev.amount * (overlapFinish - pr_start) / eventLength - (long)ev.amount * (overlapStart - pr_start) / eventLength);
                  break;
                case 4:
                case 5:
                case 6:
                case 7:
                  // Reaching one of these detail tags aborts the whole computation with an
                  // exception.
                  throw new Exception("impossible");
                default:
                  remaining = ev.amount;
                  break;
              }
              // A zero amount goes to addCount, where it changes nothing.
              if (remaining >= 0)
                addCount = addCount + remaining;
              else
                pull2Count = pull2Count - remaining;
            }
            return new TargetFinishStats(initialTargetFinish, addCount, 0, pull2Count, 0, addCount - pull2Count);
        }
    
        /// <summary>
        /// Builds a three-level tree under the direction's actual-date adjustments group. The group
        /// can hold an "Actual Starts" and an "Actual Finishes" subgroup, each created only when it
        /// has entries, with one leaf per actual. The counter timelineNodeId is incremented before
        /// each id is read, so ids follow creation order. If both arrays are empty, the group is
        /// returned with no children and a count of 0.
        /// </summary>
        internal static TimelineNode createIrregularActualsNode<TMsg, TSnapshot>(Types.UnifiedSchedule<TMsg> unifiedSchedule, IReadOnlyList<TimelineNode> emptyReadOnlyList, FSharpRef<int> timelineNodeId, int timelineEventIdx, int periodId, SimulationEventPartition partition, TargetFinishStats stats, TimelineNode parentNode, int siblingIdx, Types.ScheduleSnapshot periodBeforeSnapshot, TSnapshot periodAfterSnapshot, Simulation.IrregularActuals actuals)
        {
            List<TimelineNode> childNodes = new List<TimelineNode>();
            // Direction tag 1 labels the group "Future"; any other tag labels it "Past".
            string direction = actuals.dir.Tag == 1 ? "Future" : "Past";
            // The count shown is starts plus finishes combined.
            TextFragment[] groupFragments = new TextFragment[] {new Shared.TextFragment(direction + " Actual Date Adjustments", Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment($" ({actuals.irregularActualStarts.Length + actuals.irregularActualFinishes.Length})", Shared.TextFragmentEmphasis.None)};
            // The props store the same combined count and the stats, together with a bar size
            // computed from those stats.
            ImproperProgressActualsProps eventProps = new ImproperProgressActualsProps(timelineEventIdx, periodId, actuals.dir, actuals.irregularActualStarts.Length + actuals.irregularActualFinishes.Length, new TimelineNodeDescription(groupFragments, null, groupFragments), partition, stats, TimelineModule.pushPullBarSize(stats));
            // With the counter at 10 on entry, the group takes 11, the starts subgroup takes 12
            // with 13 in its props, and its first leaf takes 14.
            timelineNodeId.contents = timelineNodeId.contents + 1;
            // childNodes is still empty here; subgroups are added after this node exists because
            // each one needs groupNode as its parent.
            TimelineNode groupNode = new TimelineNode(timelineNodeId.contents, TimelineNodeType.NewImproperProgressActualsEvent(eventProps), FSharpValueOption<TimelineNode>.NewValueSome(parentNode), siblingIdx, childNodes);
            if (actuals.irregularActualStarts.Length > 0)
            {
              List<TimelineNode> subgroupChildNodes = new List<TimelineNode>();
              TextFragment[] subgroupFragments = new TextFragment[] {new Shared.TextFragment("Actual Starts", Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment($" ({actuals.irregularActualStarts.Length})", Shared.TextFragmentEmphasis.None)};
              timelineNodeId.contents = timelineNodeId.contents + 1;
              // Each subgroup draws two ids: one for the node and the next one, which is stored in
              // its props.
              int subgroupNodeId = timelineNodeId.contents;
              timelineNodeId.contents = timelineNodeId.contents + 1;
              // The sibling index is childNodes.Count at creation, so the starts subgroup gets 0
              // and the finishes subgroup gets 1, or 0 when there were no starts.
              TimelineNode subgroupNode = new TimelineNode(subgroupNodeId, TimelineNodeType.NewImproperProgressActualsGroup(new ImproperProgressActualsGroupProps(timelineNodeId.contents, periodId, actuals.dir, true, actuals.irregularActualStarts.Length, new TimelineNodeDescription(subgroupFragments, null, subgroupFragments))), FSharpValueOption<TimelineNode>.NewValueSome(groupNode), childNodes.Count, subgroupChildNodes);
              Simulation.IrregularActualStart[] pact = actuals.irregularActualStarts;
              int pati = 0;
              while (pati < pact.Length)
              {
                Simulation.IrregularActualStart iact = pact[pati];
                bool iisStart = true;
                int itaskId = iact.actual.activity;
                string itaskCode = unifiedSchedule.network.activityCodes.rawArrayUnsafe[itaskId];
                // The task name is looked up through the before-period snapshot's name of the
                // activity, whereas the code is looked up directly by id. The task must therefore
                // exist in the earlier snapshot.
                string itaskName = unifiedSchedule.network.activityNames.rawArrayUnsafe[periodBeforeSnapshot.activityName.rawArrayUnsafe[itaskId]];
                // The leaf records the actual's new instant next to the before-period snapshot's
                // actual start for the same task.
                ImproperProgressActualProps actProps = new ImproperProgressActualProps(iisStart, itaskId, iact.actual.instant, periodBeforeSnapshot.activityActualStart.rawArrayUnsafe[itaskId], itaskCode, itaskName);
                timelineNodeId.contents = timelineNodeId.contents + 1;
                // Leaves share the emptyReadOnlyList passed in as their child list and take their
                // position in subgroupChildNodes as sibling index.
                subgroupChildNodes.Add(new TimelineNode(timelineNodeId.contents, TimelineNodeType.NewImproperProgressActual(actProps), FSharpValueOption<TimelineNode>.NewValueSome(subgroupNode), subgroupChildNodes.Count, emptyReadOnlyList));
                pati = pati + 1;
              }
              childNodes.Add(subgroupNode);
            }
            if (actuals.irregularActualFinishes.Length > 0)
            {
              // Mirrors the starts block, with isStart false and the before-period actual finish
              // as the earlier value.
              List<TimelineNode> subgroupChildNodes = new List<TimelineNode>();
              TextFragment[] subgroupFragments = new TextFragment[] {new Shared.TextFragment("Actual Finishes", Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment($" ({actuals.irregularActualFinishes.Length})", Shared.TextFragmentEmphasis.None)};
              timelineNodeId.contents = timelineNodeId.contents + 1;
              int subgroupNodeId = timelineNodeId.contents;
              timelineNodeId.contents = timelineNodeId.contents + 1;
              TimelineNode subgroupNode = new TimelineNode(subgroupNodeId, TimelineNodeType.NewImproperProgressActualsGroup(new ImproperProgressActualsGroupProps(timelineNodeId.contents, periodId, actuals.dir, false, actuals.irregularActualFinishes.Length, new TimelineNodeDescription(subgroupFragments, null, subgroupFragments))), FSharpValueOption<TimelineNode>.NewValueSome(groupNode), childNodes.Count, subgroupChildNodes);
              Simulation.IrregularActualFinish[] iact = actuals.irregularActualFinishes;
              int iacti = 0;
              while (iacti < iact.Length)
              {
                Simulation.IrregularActualFinish iact2 = iact[iacti];
                bool iisStart_ = false;
                int itaskId_ = iact2.actual.activity;
                string itaskCode_ = unifiedSchedule.network.activityCodes.rawArrayUnsafe[itaskId_];
                string itaskName_ = unifiedSchedule.network.activityNames.rawArrayUnsafe[periodBeforeSnapshot.activityName.rawArrayUnsafe[itaskId_]];
                ImproperProgressActualProps actProps = new ImproperProgressActualProps(iisStart_, itaskId_, iact2.actual.instant, periodBeforeSnapshot.activityActualFinish.rawArrayUnsafe[itaskId_], itaskCode_, itaskName_);
                timelineNodeId.contents = timelineNodeId.contents + 1;
                subgroupChildNodes.Add(new TimelineNode(timelineNodeId.contents, TimelineNodeType.NewImproperProgressActual(actProps), FSharpValueOption<TimelineNode>.NewValueSome(subgroupNode), subgroupChildNodes.Count, emptyReadOnlyList));
                iacti = iacti + 1;
              }
              childNodes.Add(subgroupNode);
            }
            return groupNode;
        }
    
        /// <summary>
        /// Builds a group node labelled with the adjustment count and one child leaf per duration
        /// adjustment, in array order. The group draws two ids from the shared counter, one for the
        /// node and the next for its props, and then each leaf takes the next id. An empty array
        /// yields a group with no children and a "(0)" label. The stats feed both the props and
        /// pushPullBarSize.
        /// </summary>
        internal static TimelineNode createDurationAdjustmentsNode<TMsg, TSnapshot>(Types.UnifiedSchedule<TMsg> unifiedSchedule, IReadOnlyList<TimelineNode> emptyReadOnlyList, FSharpRef<int> timelineNodeId, int timelineEventIdx, int periodId, SimulationEventPartition partition, TargetFinishStats stats, TimelineNode parentNode, int siblingIdx, Types.ScheduleSnapshot periodBeforeSnapshot, TSnapshot periodAfterSnapshot, Simulation.DurationAdjustment[] adjustments)
        {
            List<TimelineNode> childNodes = new List<TimelineNode>();
            timelineNodeId.contents = timelineNodeId.contents + 1;
            int groupNodeId = timelineNodeId.contents;
            TextFragment[] groupFragments = new TextFragment[] {new Shared.TextFragment("Remaining Duration Adjustments", Shared.TextFragmentEmphasis.Medium), new Shared.TextFragment($" ({adjustments.Length})", Shared.TextFragmentEmphasis.None)};
            timelineNodeId.contents = timelineNodeId.contents + 1;
            DurationAdjustmentsProps groupProps = new DurationAdjustmentsProps(timelineEventIdx, timelineNodeId.contents, periodId, adjustments.Length, new TimelineNodeDescription(groupFragments, null, groupFragments), partition, stats, TimelineModule.pushPullBarSize(stats));
            // Leaves are added to childNodes after this point because each one needs groupNode as
            // its parent.
            TimelineNode groupNode = new TimelineNode(groupNodeId, TimelineNodeType.NewDurationAdjustmentsEvent(groupProps), FSharpValueOption<TimelineNode>.NewValueSome(parentNode), siblingIdx, childNodes);
            Simulation.DurationAdjustment[] operators = adjustments;
            int numOperators = 0;
            while (numOperators < operators.Length)
            {
              Simulation.DurationAdjustment adjustment = operators[numOperators];
              // Each leaf carries the activity id, its duration before and the new remaining
              // duration. The code is looked up by id and the name through the before-period
              // snapshot, as for actuals.
              DurationAdjustmentProps adjustmentProps = new DurationAdjustmentProps(adjustment.activity, adjustment.durationBefore, adjustment.newRemainingDuration, unifiedSchedule.network.activityCodes.rawArrayUnsafe[adjustment.activity], unifiedSchedule.network.activityNames.rawArrayUnsafe[periodBeforeSnapshot.activityName.rawArrayUnsafe[adjustment.activity]]);
              timelineNodeId.contents = timelineNodeId.contents + 1;
              // The sibling index is the leaf's position among the group's children.
              childNodes.Add(new TimelineNode(timelineNodeId.contents, TimelineNodeType.NewDurationAdjustment(adjustmentProps), FSharpValueOption<TimelineNode>.NewValueSome(groupNode), childNodes.Count, emptyReadOnlyList));
              numOperators = numOperators + 1;
            }
            return groupNode;
        }
    }
}
