/*
 * Builds the detail view for a calendar-edited timeline event. It casts the event, gathers the
 * activities that use the edited calendar, and compares that calendar's previous and current
 * versions. The comparison fills one flat list of items that forms a tree: a root named after the
 * calendar, a Standard Week group with one entry per weekday, and an Exceptions group split into
 * Removed, Added, Updated and Unchanged. Several group headers start as placeholders and are
 * overwritten once their counts are known, so their indexes stay fixed while children are appended
 * after them. The method uses the class's shared static buffers and returns the tallies together
 * with both item lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Da.Annotations;
using static Da.Arrows.Core;
using Da.Shared;
using Drarotro;
using Drarotro.Scheduling;
using static Da.Types;

namespace Da {
  public static partial class TimelineDetails {
    internal static ITimelineNodeDetails calendarDefinitionRevisedDetails(
      ScheduleElementViews views, PartitionedDataset partitioned,
      ScheduleInputs<UnifiedCalendarVersion>
        inputs, AnnotatedSyntheticEvent matchValue, Unit unitVar
    ) {
      // The cast throws InvalidCastException if matchValue is any other event case, so only
      // calendar-edited events may be routed here.
      AnnotatedSyntheticEvent.AnnotatedCalendarEdited annotatedCalendarEdited =
        (AnnotatedSyntheticEvent.AnnotatedCalendarEdited)matchValue;
      Annotation<CalendarEditedEvent, int> annotation =
        annotatedCalendarEdited.item;
      // Index of the edited calendar; it selects both the matching activities below and the
      // calendar entry read after the loop.
      int tripIdx = annotation.@event.calendarIdx;
      List<Controls.SuperListBoxItem> activityItems =
        new List<Controls.SuperListBoxItem>();
      {
        TypedIndexArray<ActivityInputs>
          activities = inputs.activities;
        for (int index = 0; index < activities.rawArrayUnsafe.Length; index++) {
          int actIdx = index * 1;
          ActivityInputs activityInputs =
            activities.rawArrayUnsafe[actIdx];
          // An activity is listed only when the highest bit of exists_activityConstraint is set
          // (the mask is int.MinValue) and its calendarId equals the edited calendar; its item
          // uses the activity's own array index as key.
          if ((activityInputs.exists_activityConstraint &
               -2147483648) != 0 &&
              activityInputs.calendarId == tripIdx) {
            NetworkRevisionDetailActivityDataContext
                activityDataContext =
                  new NetworkRevisionDetailActivityDataContext(
                    views.globalActivityViews.GetActivityView(
                      FSharpValueOption<int>.NewValueSome(actIdx)),
                    IconMode.Successor,
                    RelationshipType.FF
                  );
            activityItems.Add(new Controls.SuperListBoxItem(actIdx,
              activityDataContext, default));
          }
        }
      }
      // prevVIdx and currVIdx point into the shared versions array; each version's processedId
      // then selects the processed calendar whose SourceCalendar supplies the shifts and
      // exceptions compared below.
      UnifiedCalendar unifiedCalendar =
        partitioned.unified.schedule.calendars.items.rawArrayUnsafe[tripIdx];
      UnifiedCalendarVersion prevVersion =
        partitioned.unified.schedule.calendars.versions.rawArrayUnsafe[
          annotation.@event.prevVIdx];
      UnifiedCalendarVersion currVersion =
        partitioned.unified.schedule.calendars.versions.rawArrayUnsafe[
          annotation.@event.currVIdx];
      Calendar prevCalendar =
        partitioned.unified.schedule.calendars.processedCalendars.rawArrayUnsafe[
          prevVersion.processedId].SourceCalendar;
      Calendar currCalendar =
        partitioned.unified.schedule.calendars.processedCalendars.rawArrayUnsafe[
          currVersion.processedId].SourceCalendar;
      List<Controls.SuperListBoxItem> list2 =
        new List<Controls.SuperListBoxItem>();
      int addedDays = 0;
      int removedDays = 0;
      int editedDays = 0;
      // The list is new, so the root always gets index 0; headers pass their own index to children
      // so those rows sit under them.
      int rootIdx = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(rootIdx, unifiedCalendar.name));
      // Placeholder for the Standard Week header, reserved here so its index precedes the weekday
      // rows; it is overwritten after the loop once the change count is known.
      int count = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(count));
      // Days run 0 to 6 in DayOfWeek order, Sunday first, matching both AbbreviatedDayNames and
      // the Convert.ToInt32(DayOfWeek) lookups into StandardShifts further down.
      for (int index = 0; index < 7; index++) {
        WorkShift[] shifts = prevCalendar.StandardShifts[index];
        WorkShift[] array = currCalendar.StandardShifts[index];
        string name =
          System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat
            .AbbreviatedDayNames[index];
        createItemsForCalendarDay(true, shifts, FSharpValueOption<string>.ValueNone,
          array, FSharpValueOption<string>.ValueNone, name, 20.0, count, 40.0,
          list2);
        // Whether a day changed is read from calendarDiffBuf as left by the call above, and an
        // empty buffer means unchanged. A changed day with no current shifts counts as removed,
        // one with no previous shifts as added, and anything else as edited.
        if (calendarDiffBuf.Count <= 0) {
          continue;
        }
        if (array.Length == 0) {
          removedDays++;
        } else if (shifts.Length == 0) {
          addedDays++;
        } else {
          editedDays++;
        }
      }
      int weekDaysEdited = addedDays + removedDays + editedDays;
      string text;
      // For example 0 gives "no changes", 1 gives "one week day edited" and 3 gives "3 week days
      // edited".
      if (weekDaysEdited < 2) {
        if (weekDaysEdited == 0) {
          text = "no changes";
        } else {
          text = "one week day edited";
        }
      } else {
        text = $"{weekDaysEdited} week days edited";
      }

      string label = text;
      var buf = new CalendarDiffLabeledShiftsDataContext("Standard Week",
        false, 89.0, weekDaysEdited > 0, SeqModule.Singleton(
          new CalendarDiffShiftLabel(
            CalendarDiffShiftLabelType.NoLabelIcon, label)), false, 20.0, true);
      // Overwrites the placeholder in place at the same index, under the root; the eighth argument
      // is true only when no weekday changed.
      list2[count] = new Controls.SuperListBoxItem(count, buf, rootIdx, 3, false,
        false, false, weekDaysEdited == 0, false);
      // These lists are shared static buffers, so stale entries from an earlier call must be
      // dropped before the merge refills them.
      removedExceptionIdxs.Clear();
      addedExceptionIdxs.Clear();
      retainedExceptionIdxPairs.Clear();
      unchangedExceptionAfterIdxs.Clear();
      CalendarException[] prevExceptions = prevCalendar.Exceptions;
      CalendarException[] currExceptions = currCalendar.Exceptions;
      int prevIdx = 0;
      int currIdx = 0;
      // This is a two-pointer merge by date, which pairs exceptions correctly only if both arrays
      // are sorted ascending by Date. An exhausted side reads as DateTime.MaxValue so the other
      // side drains. For example, prev dates d1,d2 and curr dates d2,d3 with d1<d2<d3 give removed
      // [0], retained pair (1,0) and added [1].
      while (prevIdx < prevExceptions.Length || currIdx < currExceptions.Length) {
        DateTime prevDate = (prevIdx < prevExceptions.Length)
          ? prevExceptions[prevIdx].Date
          : DateTime.MaxValue;
        DateTime currDate = (currIdx < currExceptions.Length)
          ? currExceptions[currIdx].Date
          : DateTime.MaxValue;
        if (prevDate < currDate) {
          removedExceptionIdxs.Add(prevIdx);
          prevIdx++;
        } else if (currDate < prevDate) {
          addedExceptionIdxs.Add(currIdx);
          currIdx++;
        } else {
          retainedExceptionIdxPairs.Add(
            new ValueTuple<int, int>(prevIdx, currIdx));
          prevIdx++;
          currIdx++;
        }
      }
      // The Exceptions header is a placeholder filled in at the very end. The Removed and Added
      // headers below are created at once because their counts are final after the merge.
      int exceptionsIdx = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(exceptionsIdx));
      CalendarDiffShiftLabel label2 = (removedExceptionIdxs.Count == 0)
        ? new CalendarDiffShiftLabel(
          CalendarDiffShiftLabelType.NoLabelIcon, "none")
        : new CalendarDiffShiftLabel(
          CalendarDiffShiftLabelType.NoLabelIcon,
          $"{removedExceptionIdxs.Count} exceptions removed");
      var buf2 =
        new CalendarDiffLabeledShiftsDataContext("Removed", false, 62.0,
          removedExceptionIdxs.Count > 0, SeqModule.Singleton(label2), false,
          40.0, removedExceptionIdxs.Count > 0);
      int index2 = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(index2, buf2, exceptionsIdx, 3, false,
        false, false, removedExceptionIdxs.Count == 0, false));
      using (var enumerator = removedExceptionIdxs.GetEnumerator()) {
        while (enumerator.MoveNext()) {
          int current = enumerator.Current;
          // A removed exception is shown against the current calendar's standard shifts for the
          // same weekday, tagged "(std.)".
          CalendarException calendarException = prevExceptions[current];
          DateTime other = calendarException.Date;
          // The pattern yields abbreviated weekday, unpadded day, abbreviated month and two-digit
          // year.
          string text2 = other.ToString("ddd, d-MMM-yy");
          createItemsForCalendarDay(true, calendarException.Shifts,
            FSharpValueOption<string>.ValueNone,
            currCalendar.StandardShifts[Convert.ToInt32(other.DayOfWeek)],
            FSharpValueOption<string>.NewValueSome("(std.)"), text2, 88.0, index2, 60.0,
            list2);
        }
      }
      CalendarDiffShiftLabel label3 = (addedExceptionIdxs.Count == 0)
        ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon,
          "none")
        : new CalendarDiffShiftLabel(
          CalendarDiffShiftLabelType.NoLabelIcon,
          $"{addedExceptionIdxs.Count} exceptions added");

      var buf3 =
        new CalendarDiffLabeledShiftsDataContext("Added", false, 62.0,
          addedExceptionIdxs.Count > 0, SeqModule.Singleton(label3), false,
          40.0, addedExceptionIdxs.Count > 0);
      int index3 = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(index3, buf3, exceptionsIdx, 3, false,
        false, false, addedExceptionIdxs.Count == 0, false));
      using (var enumerator = addedExceptionIdxs.GetEnumerator()) {
        while (enumerator.MoveNext()) {
          int current2 = enumerator.Current;
          // This mirrors the removed case: the previous calendar's standard shifts for that
          // weekday, tagged "(std.)", are set against the new exception's shifts.
          CalendarException calendarException2 = currExceptions[current2];
          DateTime other2 = calendarException2.Date;
          string text3 = other2.ToString("ddd, d-MMM-yy");
          createItemsForCalendarDay(true,
            prevCalendar.StandardShifts[Convert.ToInt32(other2.DayOfWeek)],
            FSharpValueOption<string>.NewValueSome("(std.)"),
            calendarException2.Shifts, FSharpValueOption<string>.ValueNone, text3,
            88.0, index3, 60.0, list2);
        }
      }
      int updatedCount = 0;
      int unchangedCount = 0;
      // The Updated header is a placeholder because updatedCount is known only after every
      // retained pair has been diffed.
      int updatedIdx = list2.Count;
      list2.Add(new Controls.SuperListBoxItem(updatedIdx));
      using (var enumerator = retainedExceptionIdxPairs.GetEnumerator()) {
        while (enumerator.MoveNext()) {
          ValueTuple<int, int> current3 = enumerator.Current;
          int idx = current3.Item1;
          int idx2 = current3.Item2;
          // The buffer is cleared per pair so that diffShifts reports only this pair's
          // differences. An empty result means the shifts did not change, and the current-side
          // index is kept for the Unchanged group.
          calendarDiffBuf.Clear();
          WorkShift[] shifts2 = prevExceptions[idx].Shifts;
          WorkShift[] shifts3 = currExceptions[idx2].Shifts;
          diffShifts(shifts2, shifts3, calendarDiffBuf);
          if (calendarDiffBuf.Count == 0) {
            unchangedCount++;
            unchangedExceptionAfterIdxs.Add(idx2);
          } else {
            updatedCount++;
            var dt = prevExceptions[idx].Date;
            createItemsForCalendarDay(false, shifts2, FSharpValueOption<string>.ValueNone,
              shifts3, FSharpValueOption<string>.ValueNone,
              dt.ToString("ddd, d-MMM-yy"), 88.0, updatedIdx, 60.0, list2);
          }
        }
      }
      CalendarDiffShiftLabel label4 = (updatedCount == 0)
        ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon,
          "none")
        : new CalendarDiffShiftLabel(
          CalendarDiffShiftLabelType.NoLabelIcon,
          $"{updatedCount} exceptions updated");

      var buf4 = new CalendarDiffLabeledShiftsDataContext("Updated", false,
        62.0, updatedCount > 0, SeqModule.Singleton(label4), false, 40.0,
        updatedCount > 0);
      // The header replaces its placeholder after its child rows were appended, so it keeps the
      // lower index.
      list2[updatedIdx] = new Controls.SuperListBoxItem(updatedIdx, buf4, exceptionsIdx, 3, false,
        false, false, updatedCount == 0, false);
      CalendarDiffShiftLabel label5 = (unchangedCount == 0)
        ? new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon,
          "none")
        : new CalendarDiffShiftLabel(
          CalendarDiffShiftLabelType.NoLabelIcon,
          $"{unchangedCount} exceptions unchanged");

      var buf5 =
        new CalendarDiffLabeledShiftsDataContext("Unchanged", false, 62.0,
          false, SeqModule.Singleton(label5), false, 40.0, unchangedCount > 0);
      int index4 = list2.Count;
      // Unlike the other groups, the Unchanged header always passes true as the eighth argument,
      // and buf5 passes false as its fourth argument regardless of the count.
      list2.Add(new Controls.SuperListBoxItem(index4, buf5, exceptionsIdx, 3, false,
        false, false, true, false));
      // The buffer is cleared so that the unchanged rows, which pass the same shifts on both
      // sides, start from an empty buffer.
      calendarDiffBuf.Clear();
      using (var enumerator = unchangedExceptionAfterIdxs.GetEnumerator()) {
        while (enumerator.MoveNext()) {
          int current4 = enumerator.Current;
          CalendarException calendarException3 = currExceptions[current4];
          DateTime other3 = calendarException3.Date;
          string text4 = other3.ToString("ddd, d-MMM-yy");
          createItemsForCalendarDay(false, calendarException3.Shifts,
            FSharpValueOption<string>.ValueNone, calendarException3.Shifts,
            FSharpValueOption<string>.ValueNone, text4, 88.0, index4, 60.0, list2);
        }
      }
      // Unchanged exceptions are not counted as edits; the wording follows the same zero/one/many
      // pattern as the weekday summary.
      int exceptionsEdited = removedExceptionIdxs.Count + addedExceptionIdxs.Count
                  + updatedCount;
      string text5;
      if (exceptionsEdited < 2) {
        if (exceptionsEdited == 0) {
          text5 = "no changes";
        } else {
          text5 = "one exception edited";
        }
      } else {
        text5 = $"{exceptionsEdited} exceptions edited";
      }

      string label6 = text5;
      var buf6 =
        new CalendarDiffLabeledShiftsDataContext("Exceptions", false, 89.0,
          exceptionsEdited > 0, SeqModule.Singleton(
            new CalendarDiffShiftLabel(CalendarDiffShiftLabelType.NoLabelIcon,
              label6)), false, 20.0, exceptionsEdited > 0);
      // This is the final overwrite of the Exceptions placeholder, placed under the root with its
      // total edit count.
      list2[exceptionsIdx] = new Controls.SuperListBoxItem(exceptionsIdx, buf6, rootIdx, 3, false,
        false, false, exceptionsEdited == 0, false);
      // The name is read again from the same calendar entry as unifiedCalendar. The result carries
      // the weekday and exception tallies, the item tree and the activity items with their count.
      return new CalendarDefinitionRevisedDetails(
        partitioned.unified.schedule.calendars.items.rawArrayUnsafe[tripIdx].name, addedDays,
        removedDays, editedDays, addedExceptionIdxs.Count,
        removedExceptionIdxs.Count, updatedCount,
        list2, activityItems.Count, activityItems);
    }
  }
}
