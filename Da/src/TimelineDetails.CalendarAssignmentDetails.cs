/*
 * Builds the detail views that a timeline shows for two revision events: an activity being moved
 * to a different calendar, and an activity's actual finish being changed. For a calendar
 * reassignment it looks up the old and new calendars, compares their standard weeks day by day,
 * and pairs up their exception dates in a single merge pass. It then emits a flat list of list-box
 * items, in which child rows point to header rows by index. Several scratch collections
 * (calendarDiffBuf and the exception index lists) are shared fields, so they are cleared before
 * each use. Both methods attach callout geometry only when an activity geometry lookup is
 * supplied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static Da.Annotations;
using static Da.Arrows.Core;
using Da.Shared;

namespace Da {

    public static partial class TimelineDetails {

        /// <summary>
        /// Throws InvalidCastException unless matchValue is the calendar-reassigned case. It
        /// resolves each calendar through two tables: the event's version index selects a
        /// UnifiedCalendarVersion, whose processedId selects a processed calendar, whose
        /// SourceCalendar is compared. The returned details carry counts of added, removed and
        /// changed working days and exceptions, the item list, and optional callout data.
        /// </summary>
        internal static Da.Shared.ITimelineNodeDetails calendarAssignmentRevisedDetails(Annotations.ScheduleElementViews views, Da.Arrows.Core.PartitionedDataset partitioned, Guid annotationSetId, Da.Shared.NetworkRenderInputs rendering, Customization.CustomizedDiff diff, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Microsoft.FSharp.Core.Unit unitVar) {
            AnnotatedSyntheticEvent.AnnotatedCalendarReassigned annotatedCalendarReassigned = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)matchValue;
            var eventTuple = annotatedCalendarReassigned.item;
            ActivityCalendarReassignedEvent calendarEvent = eventTuple.@event;
            Types.UnifiedCalendarVersion unifiedVersionBefore = partitioned.unified.schedule.calendars.versions.rawArrayUnsafe[calendarEvent.beforeCalendarVersionIdx]; // we pop out these two calendars
            Types.UnifiedCalendarVersion unifiedVersionAfter = partitioned.unified.schedule.calendars.versions.rawArrayUnsafe[calendarEvent.afterCalendarVersionIdx];  // and show them side-by-side
            Drarotro.Calendar before = partitioned.unified.schedule.calendars.processedCalendars.rawArrayUnsafe[unifiedVersionBefore.processedId].SourceCalendar;
            Drarotro.Calendar after = partitioned.unified.schedule.calendars.processedCalendars.rawArrayUnsafe[unifiedVersionAfter.processedId].SourceCalendar;

            List<Controls.SuperListBoxItem> items = new List<Controls.SuperListBoxItem>();

            int addedWorkingDays = 0, removedWorkingDays = 0, changedWorkingDays = 0;

            NetworkRevisionDetailActivityDataContext newRevisionDetailDataContext
                = new NetworkRevisionDetailActivityDataContext(
                    views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(calendarEvent.activityIdx)),
                    Shared.IconMode.Null, Drarotro.RelationshipType.StartFinish);
            CalendarAssigmentRevisedRootNodeDataContext calendarReassignmentDataContext
                = new CalendarAssigmentRevisedRootNodeDataContext(
                    newRevisionDetailDataContext, unifiedVersionBefore.calName, unifiedVersionAfter.calName);
            int rootItemIdx = items.Count;
            // The root item has no parent (null) and sits at index 0; every group header below
            // names rootItemIdx or exceptionsItemIdx as its parent.
            items.Add(new Controls.SuperListBoxItem(rootItemIdx, calendarReassignmentDataContext, null, 0, false, false, false, false, false));

            // standard week
            int standardWeekItemIdx = items.Count;
            // A blank item reserves this slot so the header comes before its seven day rows; it is
            // overwritten once the changed-day counts are known.
            items.Add(new Controls.SuperListBoxItem(standardWeekItemIdx, null, null, 0, false, false, false, false, false));

            for (int dayIdx = 0; dayIdx < 7; ++dayIdx) {
                Drarotro.WorkShift[] formerShifts = before.StandardShifts[dayIdx];
                Drarotro.WorkShift[] latterShifts = after.StandardShifts[dayIdx];
                // .NET's AbbreviatedDayNames starts on Sunday and follows the current culture, so
                // dayIdx 0 is labelled with the local short name for Sunday. The same Sunday-first
                // order is used when exceptions index StandardShifts by (int)DayOfWeek.
                string legendLabel = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[dayIdx];
                createItemsForCalendarDay(true, formerShifts, FSharpValueOption<string>.ValueNone, latterShifts, FSharpValueOption<string>.ValueNone, legendLabel, 20d, standardWeekItemIdx, 40d, items);
                // A day counts as changed when calendarDiffBuf is non-empty after the call. It is
                // classed as removed when the new calendar has no shifts that day, as added when
                // the old calendar had none, and as changed otherwise.
                if (calendarDiffBuf.Count > 0) {
                    if (latterShifts.Length == 0)
                        ++removedWorkingDays;
                    else if (formerShifts.Length == 0)
                        ++addedWorkingDays;
                    else
                        ++changedWorkingDays;
                }
            }

            // For example, one added day and two changed days give 3, which produces "3 week days
            // edited"; exactly 1 uses the wording "one week day edited".
            int changedWeekDays = addedWorkingDays + removedWorkingDays + changedWorkingDays;
            string weekSummary = changedWeekDays == 0
                ? "no changes"
                : changedWeekDays == 1
                    ? "one week day edited"
                    : $"{changedWeekDays} week days edited";
            CalendarDiffLabeledShiftsDataContext standardWeekDataContext = new CalendarDiffLabeledShiftsDataContext("Standard Week", false, 89d, changedWeekDays > 0,
                SeqModule.Singleton(new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, weekSummary)), false, 20d, true);
            // The reserved slot is replaced in place, with the same index, a parent of
            // rootItemIdx, and the eighth flag set only when no week day changed.
            items[standardWeekItemIdx] = new Controls.SuperListBoxItem(standardWeekItemIdx, standardWeekDataContext, rootItemIdx, 3, false, false, false, changedWeekDays == 0, false);

            #region CALENDAR DIFF — exceptions
            // These lists are shared fields, so the results of the previous call must be cleared
            // before the merge refills them.
            removedExceptionIdxs.Clear();
            addedExceptionIdxs.Clear();
            retainedExceptionIdxPairs.Clear();
            unchangedExceptionAfterIdxs.Clear();

            Drarotro.CalendarException[] formerExceptions = before.Exceptions;
            Drarotro.CalendarException[] latterExceptions = after.Exceptions;
            int formerCalendarException = 0, latterCalendarException = 0;
            // This is a two-pointer merge by date, and it only pairs matching dates correctly if
            // both exception arrays are sorted by Date in ascending order. An exhausted side reads
            // as DateTime.MaxValue, so the remaining entries on the other side sort first.
            // Example: old dates {1st, 5th} and new dates {5th, 9th} give removed old index 0, the
            // retained pair (1, 0) and added new index 1.
            while (formerCalendarException < formerExceptions.Length || latterCalendarException < latterExceptions.Length) {
                DateTime formerCalendarDateTime;
                if (formerCalendarException < formerExceptions.Length)
                    formerCalendarDateTime = formerExceptions[formerCalendarException].Date;
                else
                    formerCalendarDateTime = DateTime.MaxValue;
                DateTime latterCalendarDateTime;
                if (latterCalendarException < latterExceptions.Length)
                    latterCalendarDateTime = latterExceptions[latterCalendarException].Date;
                else
                    latterCalendarDateTime = DateTime.MaxValue;
                if (DateTime.Compare(formerCalendarDateTime, latterCalendarDateTime) < 0) {
                    removedExceptionIdxs.Add(formerCalendarException++);
                } else if (DateTime.Compare(latterCalendarDateTime, formerCalendarDateTime) < 0) {
                    addedExceptionIdxs.Add(latterCalendarException++);
                } else {
                    retainedExceptionIdxPairs.Add((formerCalendarException, latterCalendarException));
                    ++formerCalendarException; ++latterCalendarException;
                }
            }

            int exceptionsItemIdx = items.Count;
            // This reserves the Exceptions header slot; it is filled in at the end of the region,
            // after all four subgroups and their totals exist.
            items.Add(new Controls.SuperListBoxItem(exceptionsItemIdx, null, null, 0, false, false, false, false, false));

            // removed exceptions
            CalendarDiffShiftLabel calendarDiffShiftLabel = removedExceptionIdxs.Count == 0
                ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, "none")
                : new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, $"{removedExceptionIdxs.Count} exceptions removed");
            // The Removed header is added straight away, because its count is already final after
            // the merge.
            CalendarDiffLabeledShiftsDataContext calendarDiffLabeledShiftsDataContext = new CalendarDiffLabeledShiftsDataContext("Removed", false, 62d, removedExceptionIdxs.Count > 0,
                SeqModule.Singleton(calendarDiffShiftLabel), false, 40d, removedExceptionIdxs.Count > 0);
            int removedItemIdx = items.Count;
            items.Add(new Controls.SuperListBoxItem(removedItemIdx, calendarDiffLabeledShiftsDataContext, exceptionsItemIdx, 3, false, false, false, removedExceptionIdxs.Count == 0, false));

            foreach (int removedCalendarException in removedExceptionIdxs) {
                Drarotro.CalendarException calendarException = formerExceptions[removedCalendarException];
                string exceptionDateLabel = $"{calendarException.Date:ddd, d-MMM-yy}";

                // A removed exception day now falls back to the new calendar's standard shifts for
                // that weekday, so that is the "(std.)" right-hand side of the comparison.
                createItemsForCalendarDay(true, calendarException.Shifts, FSharpValueOption<string>.ValueNone,
                    after.StandardShifts[(int)calendarException.Date.DayOfWeek], FSharpValueOption<string>.NewValueSome("(std.)"), exceptionDateLabel, 88d, removedItemIdx, 60d,
                    items);
            }

            // added exceptions
            CalendarDiffShiftLabel calendarDiffShiftLabel1 = addedExceptionIdxs.Count == 0
                ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, "none")
                : new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, $"{addedExceptionIdxs.Count} exceptions added");
            CalendarDiffLabeledShiftsDataContext calendarDiffLabeledShiftsDataContext1 = new CalendarDiffLabeledShiftsDataContext("Added", false, 62d, addedExceptionIdxs.Count > 0,
                SeqModule.Singleton(calendarDiffShiftLabel1), false, 40d, addedExceptionIdxs.Count > 0);
            int addedItemIdx = items.Count;
            items.Add(new Controls.SuperListBoxItem(addedItemIdx, calendarDiffLabeledShiftsDataContext1, exceptionsItemIdx, 3, false, false, false, addedExceptionIdxs.Count == 0, false));

            foreach (int addedCalendarException in addedExceptionIdxs) {
                Drarotro.CalendarException calendarException = latterExceptions[addedCalendarException];
                string exceptionDateLabel = $"{calendarException.Date:ddd, d-MMM-yy}";

                // An added exception replaces what the old calendar's standard week gave that
                // weekday, so the old standard shifts, tagged "(std.)", form the left side.
                createItemsForCalendarDay(true, before.StandardShifts[(int)calendarException.Date.DayOfWeek], FSharpValueOption<string>.NewValueSome("(std.)"),
                    calendarException.Shifts, FSharpValueOption<string>.ValueNone, exceptionDateLabel, 88d, addedItemIdx, 60d, items);
            }

            // updated exceptions
            int updatedExceptions = 0, unchangedExceptions = 0;
            int updatedItemIdx = items.Count;
            // This reserves the Updated header, because which retained pairs actually differ is
            // only known after diffShifts has run on each of them.
            items.Add(new Controls.SuperListBoxItem(updatedItemIdx, null, null, 0, false, false, false, false, false));

            foreach ((int before_exceptionIdx, int after_exceptionIdx) in retainedExceptionIdxPairs) {
                // The shared buffer is cleared for each pair, so its count reflects only this
                // pair's shift differences.
                calendarDiffBuf.Clear();
                Drarotro.WorkShift[] formerShifts = formerExceptions[before_exceptionIdx].Shifts, latterShifts = latterExceptions[after_exceptionIdx].Shifts;
                diffShifts(formerShifts, latterShifts, calendarDiffBuf);

                if (calendarDiffBuf.Count == 0) {
                    ++unchangedExceptions;
                    // The new-side index is kept so that these days can be listed under the
                    // Unchanged header, which is added only after all updated rows.
                    unchangedExceptionAfterIdxs.Add(after_exceptionIdx);
                } else {
                    ++updatedExceptions;
                    createItemsForCalendarDay(false, formerShifts, FSharpValueOption<string>.ValueNone, latterShifts, FSharpValueOption<string>.ValueNone, $"{formerExceptions[before_exceptionIdx].Date:ddd, d-MMM-yy}", 88d, updatedItemIdx, 60d, items);
                }
            }

            CalendarDiffShiftLabel calendarDiffShiftLabel2 = updatedExceptions == 0
                ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, "none")
                : new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, $"{updatedExceptions} exceptions updated");
            CalendarDiffLabeledShiftsDataContext calendarDiffLabeledShiftsDataContext2 = new CalendarDiffLabeledShiftsDataContext("Updated", false, 62d, updatedExceptions > 0,
                SeqModule.Singleton(calendarDiffShiftLabel2), false, 40d, updatedExceptions > 0);
            // The Updated header is set in place at its reserved index. Its eighth flag is set
            // only when no retained exception differs.
            items[updatedItemIdx] = new Controls.SuperListBoxItem(updatedItemIdx, calendarDiffLabeledShiftsDataContext2, exceptionsItemIdx, 3, false, false, false, updatedExceptions == 0, false);

            // unchanged exceptions
            CalendarDiffShiftLabel calendarDiffShiftLabel3 = unchangedExceptions == 0
                ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, "none")
                : new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, $"{unchangedExceptions} exceptions unchanged");
            // The fourth argument is fixed to false here, whereas the other subgroups pass true
            // when their count is positive.
            CalendarDiffLabeledShiftsDataContext calendarDiffLabeledShiftsDataContext3 = new CalendarDiffLabeledShiftsDataContext("Unchanged", false, 62d, false,
                SeqModule.Singleton(calendarDiffShiftLabel3), false, 40d, unchangedExceptions > 0);
            int unchangedItemIdx = items.Count;
            // The eighth flag is always true for the Unchanged group, whatever its count.
            items.Add(new Controls.SuperListBoxItem(unchangedItemIdx, calendarDiffLabeledShiftsDataContext3, exceptionsItemIdx, 3, false, false, false, true, false));

            // This leaves the shared buffer empty before the unchanged days are drawn; each of
            // them passes the same shifts as both before and after.
            calendarDiffBuf.Clear();
            foreach (int unchangedCalendarException in unchangedExceptionAfterIdxs) {
                Drarotro.CalendarException calendarException = latterExceptions[unchangedCalendarException];
                createItemsForCalendarDay(false, calendarException.Shifts, FSharpValueOption<string>.ValueNone, calendarException.Shifts,
                    FSharpValueOption<string>.ValueNone, $"{calendarException.Date:ddd, d-MMM-yy}", 88d, unchangedItemIdx, 60d, items);
            }

            // Unchanged exceptions are excluded from this total, so retained dates with identical
            // shifts do not count as edits.
            int changedExceptions = removedExceptionIdxs.Count + addedExceptionIdxs.Count + updatedExceptions;
            string exceptionsSummary = changedExceptions == 0
                ? "no changes"
                : changedExceptions == 1
                    ? "one exception edited"
                    : $"{changedExceptions} exceptions edited";
            CalendarDiffLabeledShiftsDataContext exceptionsDataContext = new CalendarDiffLabeledShiftsDataContext("Exceptions", false, 89d, changedExceptions > 0,
                SeqModule.Singleton(new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon, exceptionsSummary)), false, 20d, changedExceptions > 0);
            // The Exceptions header replaces its reserved slot and is parented to the root, which
            // mirrors the Standard Week header.
            items[exceptionsItemIdx] = new Controls.SuperListBoxItem(exceptionsItemIdx, exceptionsDataContext, rootItemIdx, 3, false, false, false, changedExceptions == 0, false);
            #endregion

            string idealDescriptorComment = "Assigned Calendar: " + calendarReassignmentDataContext.beforeCalendarName + " → " + calendarReassignmentDataContext.afterCalendarName;
            // Callout data is built only when a geometry lookup is present. The Dictionary indexer
            // then requires an entry for the activity's index, or it throws KeyNotFoundException.
            return new Da.Shared.CalendarAssignmentRevisedDetails(calendarReassignmentDataContext.activityView, calendarReassignmentDataContext.beforeCalendarName, calendarReassignmentDataContext.afterCalendarName,
                addedWorkingDays, removedWorkingDays, changedWorkingDays, addedExceptionIdxs.Count, removedExceptionIdxs.Count, updatedExceptions, items,
                activityGeometryLookup.IsNone
                    ? Da.Shared.GeometryCalloutDataModule.empty
                    : getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[calendarEvent.activityIdx].geometry, calloutBarScalar,
                        newRevisionDetailDataContext.activityView, idealDescriptorComment));
        }

        /// <summary>
        /// Throws InvalidCastException unless matchValue is the actual-finish-changed case.
        /// beforeDate and afterDate are passed through unchanged to the description, and only the
        /// event's optional offsets are used to build the callout text.
        /// </summary>
        internal static Da.Shared.ITimelineNodeDetails actualFinishRevisedDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, Da.Shared.NetworkRenderInputs rendering, DateTime baseDate, DateTime beforeDate, DateTime afterDate, double calloutBarScalar, FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Microsoft.FSharp.Core.Unit unitVar) {
            AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged annotatedActualFinishImproperlyChanged = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)matchValue;
            var eventTuple = annotatedActualFinishImproperlyChanged.item;
            ActualFinishImproperlyChangedEvent finishEvent = eventTuple.@event;
            NetworkRevisionDetailActivityDataContext revisionDetailDataContext
                = new NetworkRevisionDetailActivityDataContext(
                    views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(finishEvent.activityIdx)),
                    Shared.IconMode.Null, Drarotro.RelationshipType.StartFinish);
            // The event's finish values are optional minute offsets from baseDate: baseDate plus
            // 90 gives a time 1 h 30 min later. ValueNone maps to a null DateTime.
            Da.Shared.ActualDateImproperlyChangedDescription actualDateImproperlyChangedDescription
                = new Da.Shared.ActualDateImproperlyChangedDescription(
                    false,
                    ValueOption.ToNullable(ValueOption.Map(FSharpFunc<int, DateTime>.FromConverter(i => baseDate.AddMinutes(i)), finishEvent.beforeFinishDay)),
                    ValueOption.ToNullable(ValueOption.Map(FSharpFunc<int, DateTime>.FromConverter(i => baseDate.AddMinutes(i)), finishEvent.afterFinishDay)),
                    beforeDate, afterDate);
            // A null date prints as "N/A", and a present date is formatted with the current
            // culture's default DateTime format.
            string idealDescriptorComment = $"Actual Finish: {(actualDateImproperlyChangedDescription.beforeDate != null ? $"{actualDateImproperlyChangedDescription.beforeDate.Value}" : "N/A")}" +
                $" → {(actualDateImproperlyChangedDescription.afterDate != null ? $"{actualDateImproperlyChangedDescription.afterDate.Value}" : "N/A")}";
            // As in the calendar case, callout data is built only when a geometry lookup is given,
            // and that lookup must contain the activity's index.
            return new Da.Shared.ActualFinishRevisedDetails(revisionDetailDataContext,
                actualDateImproperlyChangedDescription.beforeDate, actualDateImproperlyChangedDescription.afterDate, actualDateImproperlyChangedDescription,
                activityGeometryLookup.IsNone
                    ? Da.Shared.GeometryCalloutDataModule.empty
                    : getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[finishEvent.activityIdx].geometry, calloutBarScalar,
                        revisionDetailDataContext.activityView, idealDescriptorComment));
        }
    }
}
