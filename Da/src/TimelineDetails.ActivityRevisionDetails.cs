/*
 * Builds the detail records for four kinds of activity revision event on a schedule timeline: a
 * remaining-duration change, a suspend/resume date change, an external predecessor change and a
 * WBS reassignment. Each method casts the incoming annotated event to the one case it handles and
 * wraps the activity's view in a callout data context. It then composes a one-line summary that
 * serves as callout text. When a geometry lookup is supplied, that text and the activity's bar
 * geometry go through getSimpleActivityCalloutData; otherwise the empty callout is used. The
 * values are packed into a case-specific details object returned as ITimelineNodeDetails.
 */
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Calendars;
using System;
using System.Collections.Generic;

namespace Da;

public static partial class TimelineDetails
{
	/// <summary>
	/// Turns a forecast-duration change into remaining-duration details, with each figure given
	/// both in hours and in work days of the activity's own calendar. matchValue must be the
	/// AnnotatedForecastDurationChanged case, or the cast below throws InvalidCastException;
	/// unitVar is not read.
	/// </summary>
	internal static ITimelineNodeDetails remainingDurationDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, NetworkRenderInputs rendering, ScheduleInputs<Types.UnifiedCalendarVersion> inputs, int periodNum, Customization.CustomizedDiff diff, DateTime beforeDate, DateTime afterDate, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
	{
		var dActivityMatch = ((AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)matchValue);
		var matched = dActivityMatch.item;
		int activityIndex = matched.@event.activityIndex;
		// The work-day length comes from the calendar assigned to this activity, so two activities
		// with the same minutes can show different work-day counts.
		TimeConversionFactors conversionFactors = inputs.calendars.rawArrayUnsafe[inputs.activities.rawArrayUnsafe[activityIndex].calendarId].SourceCalendar.ConversionFactors;
		// Example: a calendar with 8 hours per day gives 480 minutes per work day.
		double minutesPerDay = conversionFactors.HoursPerDay * 60.0;
		// Durations are held in minutes; the remaining value is the period's effective remaining
		// duration, not the event's.
		int remainingDuration = diff.durations.effectiveActRemainingDurations.rawArrayUnsafe[activityIndex];
		// Change from the event's previous duration to the effective remaining value, in minutes.
		// For example, 1200 remaining against 960 previous gives 240, shown later as 4 h and 0.5
		// wd at 480 minutes per day. The value is negative when the remaining duration shrank.
		int deltaPrevious = remainingDuration - matched.@event.previousDurationMinutes;
		var activityCallout = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(activityIndex)), IconMode.End, RelationshipType.FinishStart);
		double previousHours = matched.@event.previousDurationMinutes / 60.0;
		double previousWorkDays = matched.@event.previousDurationMinutes / minutesPerDay;
		double forecastHours = matched.@event.forecastDurationMinutes / 60.0;
		double forecastWorkDays = matched.@event.forecastDurationMinutes / minutesPerDay;
		// The 0.# format prints at most one decimal and drops a trailing zero: at 480 minutes per
		// day, 960 minutes reads "2 wd (16 h)" and 1200 reads "2.5 wd (20 h)".
		string durationText = $"Rem. Duration: {previousWorkDays:0.#} wd ({previousHours:0.#} h) → {forecastWorkDays:0.#} wd ({forecastHours:0.#} h)";
		// Total float of Int32.MaxValue is treated as "no float"; predecessor change is read from
		// the float before when the activity gained relationships, otherwise from the float after.
		bool anyPredecessorChanged = diff.addedActivityRelationships.Contains(activityIndex) ? matched.beforeFloat < Int32.MaxValue : matched.afterFloat < Int32.MaxValue;
		// The two flags cannot both be true. A successor change is reported only when the activity
		// gained relationships, its float before was Int32.MaxValue and its float after is finite.
		bool anySuccessorChanged = !anyPredecessorChanged && matched.afterFloat < Int32.MaxValue;
		GeometryCalloutData calloutData;
		if (activityGeometryLookup.IsSome)
		{
			// The geometry dictionary is keyed by activity index; a missing key makes the indexer
			// throw KeyNotFoundException.
			calloutData = getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Item[activityIndex].geometry, calloutBarScalar, activityCallout.activityView, durationText);
		}
		else
		{
			// Without geometry, no callout is positioned and the details carry the empty callout.
			calloutData = GeometryCalloutDataModule.empty;
		}
		// Each minute value is passed as hours (divided by 60), then as work days (divided by
		// minutesPerDay), in the order remaining, previous, forecast, original, delta. Because all
		// of these are doubles, swapping two of them would still compile, so the order must match
		// the constructor's parameters.
		return new RemainingDurationRevisedDetails(anyPredecessorChanged, anySuccessorChanged, periodNum, beforeDate, afterDate, remainingDuration / 60.0, remainingDuration / minutesPerDay, previousHours, previousWorkDays, forecastHours, forecastWorkDays, matched.@event.originalDurationMinutes / 60.0, matched.@event.originalDurationMinutes / minutesPerDay, deltaPrevious / 60.0, deltaPrevious / minutesPerDay, activityCallout, calloutData);
	}

	/// <summary>
	/// Summarises a change to an activity's suspend and/or resume dates. matchValue must be the
	/// AnnotatedSuspendResumeChanged case; baseDate is the origin from which the event's minute
	/// offsets count.
	/// </summary>
	internal static ITimelineNodeDetails suspendResumeDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, NetworkRenderInputs rendering, DateTime baseDate, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
	{
		var dActivityMatch = ((AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)matchValue);
		var matched = dActivityMatch.item;
		// The option holds a minute offset from baseDate, not a day count, and the result is cut
		// to midnight. For example, baseDate at midnight plus 1,500 minutes (one day and one hour)
		// becomes midnight of the next day. An absent value maps to null.
		DateTime? toDate(FSharpValueOption<int> day) => day.IsSome ? DateOnly.FromDateTime(baseDate.AddMinutes(day.Item)).ToDateTime(TimeOnly.MinValue) : (DateTime?)null;
		// The short date format follows the current culture; an absent date reads "N/A".
		string toText(FSharpValueOption<int> day) => day.IsSome ? toDate(day).Value.ToShortDateString() : "N/A";
		var activityCallout = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(matched.@event.activityOid)), IconMode.End, RelationshipType.FinishStart);
		string activityInfo;
		FSharpValueOption<string> fsharpValueOption;
		// Only a value that actually changed adds a text segment; an unchanged pair, including two
		// absent values, adds none.
		if (matched.@event.previousSuspendDate.Equals(matched.@event.currentSuspendDate))
		{
			fsharpValueOption = FSharpValueOption<string>.ValueNone;
		}
		else
		{
			var valueOrDefault = toText(matched.@event.previousSuspendDate);
			var valueOrDefault2 = toText(matched.@event.currentSuspendDate);
			fsharpValueOption = FSharpValueOption<string>.NewValueSome($"Suspend: {valueOrDefault} → {valueOrDefault2}");
		}
		FSharpValueOption<string> fsharpValueOption2;
		if (matched.@event.previousResumeDate.Equals(matched.@event.currentResumeDate))
		{
			fsharpValueOption2 = FSharpValueOption<string>.ValueNone;
		}
		else
		{
			var valueOrDefault3 = toText(matched.@event.previousResumeDate);
			var valueOrDefault4 = toText(matched.@event.currentResumeDate);
			fsharpValueOption2 = FSharpValueOption<string>.NewValueSome($"Resume: {valueOrDefault3} → {valueOrDefault4}");
		}
		// Joins the segments: when both are present the text reads "Suspend: … → …, Resume: … →
		// …", and when one is present it is used alone. The event is expected to carry at least
		// one change; when neither changed, an exception is thrown.
		if (!fsharpValueOption.IsSome)
		{
			if (fsharpValueOption2.IsSome)
			{
				activityInfo = fsharpValueOption2.Item;
			}
			else
			{
				throw new Exception("impossible");
			}
		}
		else if (fsharpValueOption2.IsSome)
		{
			activityInfo = String.Concat(fsharpValueOption.Item, ", ", fsharpValueOption2.Item);
		}
		else
		{
			activityInfo = fsharpValueOption.Item;
		}
		// All four dates are passed through even when unchanged, with null standing for an absent
		// date.
		DateTime? suspendDate = toDate(matched.@event.previousSuspendDate);
		DateTime? suspendDateAfter = toDate(matched.@event.currentSuspendDate);
		DateTime? resumeDate = toDate(matched.@event.previousResumeDate);
		DateTime? resumeDateAfter = toDate(matched.@event.currentResumeDate);
		GeometryCalloutData calloutData;
		if (activityGeometryLookup.IsSome)
		{
			// Geometry is looked up by activityOid here, the same key used for the activity view.
			calloutData = getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Item[matched.@event.activityOid].geometry, calloutBarScalar, activityCallout.activityView, activityInfo);
		}
		else
		{
			calloutData = GeometryCalloutDataModule.empty;
		}
		return new SuspendResumeRevisedDetails(activityCallout, suspendDate, suspendDateAfter, resumeDate, resumeDateAfter, calloutData);
	}

	/// <summary>
	/// Describes an external predecessor that was added, modified or removed on an activity, with
	/// before and after relationship details and the forecast dates around the change. matchValue
	/// must be the AnnotatedActivityExternalPredecessorModified case.
	/// </summary>
	internal static ITimelineNodeDetails externalPredecessorDetails(Annotations.ScheduleElementViews views, PartitionedDataset partitioned, Guid annotationSetId, NetworkRenderInputs rendering, DateTime baseDate, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
	{
		var dActivityMatch = ((AnnotatedSyntheticEvent.AnnotatedActivityExternalPredecessorModified)matchValue);
		var matched = dActivityMatch.item;
		DateTime? toDate(FSharpValueOption<int> day) => day.IsSome ? DateOnly.FromDateTime(baseDate.AddMinutes(day.Item)).ToDateTime(TimeOnly.MinValue) : (DateTime?)null;
		var activityCallout = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(matched.@event.activityOid)), IconMode.End, RelationshipType.FinishStart);
		var source = matched.@event.changeDetails;
		(ExternalRelationshipDetails, ExternalRelationshipDetails, string) tuple;
		// changeDetails is expected to be one of three cases. Anything that is neither removed nor
		// modified is cast to the added case, and that cast throws otherwise. Removed fills only
		// the before slot, added only the after slot and modified both; the third element is the
		// heading used as callout text.
		if (!(source is ExternalRelationshipChange.ExternalRelRemoved removed))
		{
			if (!(source is ExternalRelationshipChange.ExternalRelModified modified))
			{
				var added = (ExternalRelationshipChange.ExternalRelAdded)source;
				Types.ExternalRelationshipWithDrivingDate item = added.item;
				tuple = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails, string>(null, mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item), "External Predecessor Added");
			}
			else
			{
				var item2 = modified.item;
				tuple = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails, string>(mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item2.before), mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item2.after), "External Predecessor Modified");
			}
		}
		else
		{
			Types.ExternalRelationshipWithDrivingDate item3 = removed.item;
			tuple = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails, string>(mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item3), null, "External Predecessor Removed");
		}
		string item4 = tuple.Item3;
		// The same three-way split runs again to build the before/after pair handed to the details
		// object, with null marking the side that does not exist.
		var source2 = matched.@event.changeDetails;
		(ExternalRelationshipDetails, ExternalRelationshipDetails) tuple3;
		if (!(source2 is ExternalRelationshipChange.ExternalRelRemoved removed2))
		{
			if (!(source2 is ExternalRelationshipChange.ExternalRelModified modified2))
			{
				var added2 = (ExternalRelationshipChange.ExternalRelAdded)source2;
				Types.ExternalRelationshipWithDrivingDate item5 = added2.item;
				tuple3 = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails>(null, mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item5));
			}
			else
			{
				var item6 = modified2.item;
				tuple3 = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails>(mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item6.before), mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item6.after));
			}
		}
		else
		{
			Types.ExternalRelationshipWithDrivingDate item7 = removed2.item;
			tuple3 = new ValueTuple<ExternalRelationshipDetails, ExternalRelationshipDetails>(mapExternalRelationshipDetails<ProcessedCalendar>(partitioned.unified.schedule, item7), null);
		}
		ExternalRelationshipDetails beforeExtRelDetails = tuple3.Item1;
		ExternalRelationshipDetails afterExtRelDetails = tuple3.Item2;
		// Forecast dates use the same minute-offset-to-midnight conversion as the suspend/resume
		// method, with null when absent.
		DateTime? forecastDateBefore = toDate(matched.@event.previousForecastDate);
		DateTime? forecastDateAfter = toDate(matched.@event.currentForecastDate);
		bool isResolved = matched.@event.isResolved;
		GeometryCalloutData calloutData;
		if (activityGeometryLookup.IsSome)
		{
			// The callout text is the heading chosen above, such as "External Predecessor Added".
			calloutData = getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Item[matched.@event.activityOid].geometry, calloutBarScalar, activityCallout.activityView, item4);
		}
		else
		{
			calloutData = GeometryCalloutDataModule.empty;
		}
		return new ExternalPredecessorModifiedDetails(activityCallout, beforeExtRelDetails, afterExtRelDetails, forecastDateBefore, forecastDateAfter, isResolved, calloutData);
	}

	/// <summary>
	/// Reports an activity moving from one WBS node to another. matchValue must be the
	/// AnnotatedActivityWbsNodeChanged case; fromId and toId index the unified WBS node table.
	/// </summary>
	internal static ITimelineNodeDetails wbsAssignmentDetails(Annotations.ScheduleElementViews views, PartitionedDataset partitioned, Guid annotationSetId, NetworkRenderInputs rendering, Customization.CustomizedDiff diff, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
	{
		var dActivityMatch = ((AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)matchValue);
		var matched = dActivityMatch.item;
		var activityCallout = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(matched.@event.activityOid)), IconMode.End, RelationshipType.FinishStart);
		Types.UnifiedWbsNode originalWbs = partitioned.unified.schedule.wbs.nodes.rawArrayUnsafe[matched.@event.fromId];
		Types.UnifiedWbsNode assignedWbs = partitioned.unified.schedule.wbs.nodes.rawArrayUnsafe[matched.@event.toId];
		// Names are resolved in two steps: the node's id indexes the diff's pre or post name
		// mapping, and that result indexes the shared names table. The old node uses the pre
		// mapping and the new node the post mapping, so each name is read as it stood on its side
		// of the revision.
		string activityInfo = String.Concat(
			"WBS: ",
			partitioned.unified.schedule.wbs.names.rawArrayUnsafe[diff.pre.wbsNodeName.rawArrayUnsafe[originalWbs.id]],
			" → ",
			partitioned.unified.schedule.wbs.names.rawArrayUnsafe[diff.post.wbsNodeName.rawArrayUnsafe[assignedWbs.id]]);
		// Each side is reported twice: as the node's full code and as its name resolved in the
		// same way as the callout text.
		string originalWbsName = originalWbs.fullCode;
		string beforeWbsName = partitioned.unified.schedule.wbs.names.rawArrayUnsafe[diff.pre.wbsNodeName.rawArrayUnsafe[originalWbs.id]];
		string assignedWbsName = assignedWbs.fullCode;
		string afterWbsName = partitioned.unified.schedule.wbs.names.rawArrayUnsafe[diff.post.wbsNodeName.rawArrayUnsafe[assignedWbs.id]];
		GeometryCalloutData calloutData;
		if (activityGeometryLookup.IsSome)
		{
			// The callout text is the "WBS: old → new" line built from the resolved names.
			calloutData = getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Item[matched.@event.activityOid].geometry, calloutBarScalar, activityCallout.activityView, activityInfo);
		}
		else
		{
			calloutData = GeometryCalloutDataModule.empty;
		}
		return new WbsAssignmentRevisedDetails(activityCallout, originalWbsName, beforeWbsName, assignedWbsName, afterWbsName, calloutData);
	}
}
