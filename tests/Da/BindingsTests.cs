/*
 * Checks the sort-key closures of the dataset bindings by invoking them directly on a state tuple
 * whose second item holds the revision lists' sort keys. stateOf builds that state with two chosen
 * levels and every other level set to Float Before ascending. The tests then read back the index,
 * label list and direction each closure derives, and compare the messages that a selection or
 * direction change produces.
 */
using System;
using Da;
using Da.Shared;
using Xunit;
using SortKey = System.ValueTuple<Da.Shared.RevisionKey, Da.Shared.RevisionKeyDirection>;
using State = System.Tuple<System.Tuple<int, int>, Da.TimelineModule.RevisionSortKeys>;

namespace Tests.Da;

// The dataset bindings' closures that touch no WPF object: the revision lists' sort keys.
public class BindingsTests
{
	static State stateOf(SortKey network1, SortKey calendarPrimary)
	{
		// Filler for every level the tests don't set, so only network1 and calendarPrimary differ
		// from it.
		var k = (RevisionKey.FloatBefore, RevisionKeyDirection.Ascending);
		// network1 goes first and calendarPrimary sixth; every other place takes k.
		var keys = new TimelineModule.RevisionSortKeys(network1, k, k, k, k, calendarPrimary, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k, k);
		return Tuple.Create(Tuple.Create(0, 0), keys);
	}

	[Fact]
	public void ASortLevelShowsItsKeyAndDirectionAndChangesThemByKindAndLevel()
	{
		var state = stateOf((RevisionKey.NumAddedRelationships, RevisionKeyDirection.Descending), (RevisionKey.ActivityId, RevisionKeyDirection.Ascending));

		// the network revisions' first level: its key's place among the labels, then a choice
		var idx = new Program.NetworkRevisedKey1SelectedIndex<int, int>().Invoke(state);
		Assert.Equal("Added Relationships", new Program.NetworkRevisedKeyLabelsGetter<int, int>().Invoke(state)[idx]);
		// Descending reads as not ascending.
		Assert.False(new Program.NetworkRevisedKey1IsAsc<int, int>().Invoke(state));
		// The entry one before "Added Relationships" maps to NumRemovedActivities, sent as a level
		// 1 key change of the structure-changed kind.
		Assert.Equal(Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.StructureChangedKind, 1, RevisionKey.NumRemovedActivities),
			new Program.NetworkRevisedKey1Selected<int, int>().Invoke(idx - 1, state));
		Assert.Equal(Program.Msg.NewChangeRevisionSortKeyDirection(SyntheticEventKind.StructureChangedKind, 1, RevisionKeyDirection.Ascending),
			new Program.NetworkRevisedKey1IsAscChanged<int, int>().Invoke(true, state));

		// the calendar reassignments sort by an activity's floats or ID
		Assert.Equal(new[] { "Float Before", "Float After", "Activity ID" }, new Program.CalendarSortLabels<int, int>().Invoke(state));
		// Activity ID is third in the calendar labels, hence index 2.
		Assert.Equal(2, new Program.CalendarPrimaryIndex<int, int>().Invoke(state));
		// Index 1 picks Float After, which the secondary setter reports as level 2 of the
		// calendar-reassigned kind.
		Assert.Equal(Program.Msg.NewChangeRevisionSortKey(SyntheticEventKind.CalendarReassignedKind, 2, RevisionKey.FloatAfter),
			new Program.SetCalendarSecondaryKey<int, int>().Invoke(1, state));
	}

	[Fact]
	public void TheDefaultSortLevelsAreKeysTheirListsOffer()
	{
		// each drop-down finds its level's key among its list's keys (one not found throws)
		var state = Tuple.Create(Tuple.Create(0, 0), Program.defaultRevisionSortKeys);
		Assert.Equal(new[] { 1, 5, 0, 1, 3, 1, 0 }, new[] { new Program.NetworkRevisedKey1SelectedIndex<int, int>().Invoke(state),
			new Program.NetworkRevisedKey3SelectedIndex<int, int>().Invoke(state), new Program.CalendarDefinitionRevisedKeySelectedIndex<int, int>().Invoke(state),
			new Program.CalendarPrimaryIndex<int, int>().Invoke(state), new Program.ForecastDurationChangedKey1Index<int, int>().Invoke(state),
			new Program.to<int, int>().Invoke(state), new Program.uk<int, int>().Invoke(state) });
	}
}
