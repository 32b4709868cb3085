/*
 * Builds the detail records shown for several kinds of timeline node. Each method casts the node
 * type it is handed to one specific case, reads that case's properties and returns an
 * ITimelineNodeDetails. Minute offsets are turned into dates relative to baseDate, and durations
 * are turned into hours and working days. The two activity methods also format a short addendum
 * and build callout geometry, but only when an activity geometry lookup is supplied. The caller
 * must pass a matchValue of the matching case, or the cast throws InvalidCastException.
 */
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using System;
using System.Collections.Generic;
using System.Linq;
using UtilFs.Collections;

namespace Da
{
  public static partial class TimelineDetails
  {
    /// <summary>
    /// Collects the dates and day shifts of a schedule-revised event, using the simulation and the
    /// stats of the enclosing TimelinePeriod.
    /// </summary>
    internal static ITimelineNodeDetails scheduleRevisedEventDetails(PartitionedDataset partitioned, DateTime baseDate, TimelineNode node, int periodNum, Customization.CustomizedDiff diff, Simulation.DiffSimulation simulation, DateTime beforeDate, DateTime afterDate, bool projectFinishIsTarget, TimelineNodeType matchValue, Unit unitVar)
    {
      TimelineNodeType.ScheduleRevisedEvent scheduleRevisedEvent = (TimelineNodeType.ScheduleRevisedEvent)matchValue;
      ScheduleRevisedEventProps obj = scheduleRevisedEvent.item;
      // Total change count summed over every simulation.gje entry; it is zero when that sequence
      // is empty.
      int num = simulation.gje.Sum(tuple => tuple.Item2.changes.Length);
      TimelinePeriodProps timelinePeriodProps;
      TimelineNodeType root = TimelineModule.getRoot(node).NodeType;
      // The root of the node's tree must be a TimelinePeriod (Tag 0), because its stats drive the
      // shifts below; any other root throws.
      if (root.Tag == 0)
        timelinePeriodProps = ((TimelineNodeType.TimelinePeriod)root).item;
      else
        throw new Exception("impossible");
      TypedIndexArray<Customization.CustomizedDiff> sequence = partitioned.customized.diffs;
      // Assumes diffs is non-empty; an empty array makes the index -1 and the lookup throws.
      int index = sequence.rawArrayUnsafe.Length - 1;
      // Gives -1 when this diff is the last one by periodId, so there is no following period;
      // otherwise it gives the next period number.
      int nextPeriodNum = diff.periodId == sequence.rawArrayUnsafe[index].periodId ? -1 : periodNum + 1;
      DateTime prevDate = baseDate.AddMinutes((double)simulation.gjt);
      // Net shift in minutes, turned into days by dividing by 1440; for example, pushed 2880 and
      // pulled 1440 gives 1440 minutes, which is 1.0 day.
      int num4 = timelinePeriodProps.stats.pushed - timelinePeriodProps.stats.pulled;
      double num5 = (double)num4 / 1440.0;
      // Shifts the simulated time gjt by the same net push; for example, gjt 2880 with a net shift
      // of 1440 places currDate three days after baseDate.
      int num6 = simulation.gjt + timelinePeriodProps.stats.pushed - timelinePeriodProps.stats.pulled;
      DateTime currDate = baseDate.AddMinutes((double)num6);
      int num7 = timelinePeriodProps.stats.revisionPushed - timelinePeriodProps.stats.revisionPulled;
      double num8 = (double)num7 / 1440.0;
      DateTime nextDate = baseDate.AddMinutes((double)simulation.gjv);
      // Joins the text of every long-description fragment with no separator.
      string reason = string.Concat(obj.description.longText.Select(f => f.text));
      return new ScheduleRevisedEventDetails(periodNum, nextPeriodNum, beforeDate, afterDate, projectFinishIsTarget, prevDate, num5, currDate, num8, nextDate, num, reason);
    }

    internal static ITimelineNodeDetails improperProgressActualDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, NetworkRenderInputs rendering, DateTime baseDate, TimelineNode node, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, TimelineNodeType matchValue, Unit unitVar)
    {
      TimelineNodeType.ImproperProgressActual improperProgressEvent = (TimelineNodeType.ImproperProgressActual) matchValue;
      ImproperProgressActualProps obj = improperProgressEvent.item;
      // Wraps the activity's global view for the details; the icon mode and relationship type are
      // left at their defaults.
      TimelineDetails.NetworkRevisionDetailActivityDataContext activityDataContext = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(obj.activity)), default(IconMode), default(RelationshipType));
      bool inGroup = false;
      // Assumes the node has a parent; Parent.Value throws otherwise.
      TimelineNodeType root = node.Parent.Value.NodeType;
      // Counts as grouped only when the parent is an ImproperProgressActualsGroup (Tag 7) whose
      // phase has Tag 0.
      if (root.Tag == 7)
      {
        TimelineNodeType.ImproperProgressActualsGroup improperProgressGroup = (TimelineNodeType.ImproperProgressActualsGroup) root;
        inGroup = improperProgressGroup.item.phase.Tag == 0;
      }
      DateTime? newDate;
      // int.MaxValue marks a missing date, which becomes null and is later printed as "N/A".
      if (obj.newDate == int.MaxValue)
        newDate = null;
      else
        newDate = baseDate.AddMinutes((double) obj.newDate);
      DateTime? origDate;
      if (obj.origDate == int.MaxValue)
        origDate = null;
      else
        origDate = baseDate.AddMinutes((double) obj.origDate);
      // The callout text shows the original date and the new one.
      string str2 = origDate.HasValue ? origDate.Value.ToString() : "N/A";
      string str4 = newDate.HasValue ? newDate.Value.ToString() : "N/A";
      // The three %P() holes take, in order, Start or Finish, the original date and the new date,
      // giving for example "Actual Start: <orig> → <new>".
      string message = "Actual %P(): %P() → %P()";
      object[] prms = new object[3];
      prms[0] = obj.isStart ? "Start" : "Finish";
      prms[1] = str2;
      prms[2] = str4;
      string addendum = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string>(message, prms, null));
      // Callout geometry is built only when a lookup is given, and the lookup must contain the
      // activity or the Dictionary indexer throws; without a lookup the empty callout is used.
      GeometryCalloutData geometryCalloutData = activityGeometryLookup.IsValueSome
        ? getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[obj.activity].geometry, calloutBarScalar, activityDataContext.activityView, addendum)
        : GeometryCalloutDataModule.empty;
      return new ImproperProgressActualDetails((object) activityDataContext, inGroup, obj.isStart, newDate, origDate, geometryCalloutData);
    }

    internal static ITimelineNodeDetails durationAdjustmentDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, NetworkRenderInputs rendering, ScheduleInputs<Types.UnifiedCalendarVersion> inputs, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, TimelineNodeType matchValue, Unit unitVar)
    {
      TimelineNodeType.DurationAdjustment durationAdjustment = (TimelineNodeType.DurationAdjustment) matchValue;
      DurationAdjustmentProps obj = durationAdjustment.item;
      TimelineDetails.NetworkRevisionDetailActivityDataContext activityDataContext = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(obj.activity)), default(IconMode), default(RelationshipType));
      // The activity's own calendar supplies HoursPerDay, so the working-day figures follow that
      // calendar.
      int calendarId = inputs.activities.rawArrayUnsafe[obj.activity].calendarId;
      TimeConversionFactors conversionFactors = inputs.calendars.rawArrayUnsafe[calendarId].SourceCalendar.ConversionFactors;
      // Durations are in minutes, so dividing by 60 gives hours and dividing by HoursPerDay*60
      // gives working days; for example, 960 minutes on an 8-hour calendar is 16 h and 2 wd.
      double num1 = (double) obj.durationBefore / 60.0;
      double num2 = (double) obj.durationBefore / (conversionFactors.HoursPerDay * 60.0);
      double num3 = (double) obj.newRemainingDuration / 60.0;
      double num4 = (double) obj.newRemainingDuration / (conversionFactors.HoursPerDay * 60.0);
      // The "0.#" format keeps at most one decimal; the arguments go working days first, then
      // hours, to match the holes.
      string addendum = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string>("Rem. Duration: %P() wd (%P() h) → %P() wd (%P() h)", new object[4]
      {
        num2.ToString("0.#"),
        num1.ToString("0.#"),
        num4.ToString("0.#"),
        num3.ToString("0.#")
      }, null));
      GeometryCalloutData geometryCalloutData = activityGeometryLookup.IsValueSome
        ? getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[obj.activity].geometry, calloutBarScalar, activityDataContext.activityView, addendum)
        : GeometryCalloutDataModule.empty;
      return new DurationAdjustmentDetails((object) activityDataContext, num1, num2, num3, num4, geometryCalloutData);
    }

    internal static ITimelineNodeDetails revisionGroupDetails(TimelineNode node, int periodNum, Customization.CustomizedDiff diff, TimelineNodeType matchValue, Unit unitVar)
    {
      TimelineNodeType.ScheduleRevisionGroup scheduleRevisionGroup = (TimelineNodeType.ScheduleRevisionGroup) matchValue;
      ScheduleRevisionGroupProps obj = scheduleRevisionGroup.item;
      SyntheticEventKind kind = obj.kind;
      // Picks the group-details type from the event kind; most kinds carry only the group's count.
      switch (kind.Tag)
      {
        case 1:
          // Maps each child to four structure-change counts and adds them pairwise; Seq.reduce
          // throws if the node has no children.
          ValueTuple<int, int, int, int> tuple2 = SeqModule.Reduce<ValueTuple<int, int, int, int>>(AddStructureChangeCounts1.Instance, SeqModule.Map<TimelineNode, ValueTuple<int, int, int, int>>(StructureChangeCountsOfChild1.Instance, node.Children));
          return new NetworkRevisedWithInversionGroupDetails(periodNum, tuple2.Item1, tuple2.Item2, tuple2.Item3, tuple2.Item4);
        case 2:
          return new CalendarDefinitionRevisedGroupDetails(obj.count);
        case 3:
          return new CalendarAssignmentRevisedGroupDetails(obj.count);
        case 4:
          return new ActivityTypeRevisedGroupDetails(obj.count);
        case 5:
          return new ConstraintRevisedGroupDetails(obj.count);
        case 6:
          return new ActualStartRevisedGroupDetails(obj.count);
        case 7:
          return new ActualFinishRevisedGroupDetails(obj.count);
        case 8:
          return new RemainingDurationRevisedGroupDetails(obj.count);
        case 9:
          return new SuspendResumeRevisedGroupDetails(obj.count);
        case 10:
          return new WbsAssignmentRevisedGroupDetails(obj.count);
        case 11:
          return new ActivityNameRevisedGroupDetails(obj.count);
        case 12:
          // Passes whether external relationships are honoured, which is the negation of the
          // post-state ignore flag.
          return new ExternalEarlyStartRevisedGroupDetails(obj.count, !diff.post.ignoreExternalRelationships);
        case 13:
          return new ExternalPredecessorModifiedGroupDetails(obj.count);
        case 14:
          return new LagRevisedGroupDetails(obj.count);
        case 15:
          return new WbsNodeAddedOrRemovedGroupDetails(obj.count);
        case 16:
          return new WbsNodeNameRevisedGroupDetails(obj.count);
        case 17:
          return new SchedulingOptionChangedGroupDetails(obj.count);
        default:
          // Uses the same child-count summing as case 1 but also passes the group count; any tag
          // not listed above falls here.
          ValueTuple<int, int, int, int> tuple1 = SeqModule.Reduce<ValueTuple<int, int, int, int>>(AddStructureChangeCounts2.Instance, SeqModule.Map<TimelineNode, ValueTuple<int, int, int, int>>(StructureChangeCountsOfChild2.Instance, node.Children));
          return new NetworkRevisedGroupDetails(periodNum, tuple1.Item1, tuple1.Item2, tuple1.Item3, tuple1.Item4, obj.count);
      }
    }
  }
}
