using System;
using Da;
using Da.Shared;
using Xunit;

namespace Tests.Da;

/// <summary>
/// The shell's last pieces on the DEMO updates' analysis (weekly): the timeline's set current
/// instant command as update takes it.
/// </summary>
public class ShellRestTests
{
	[Fact]
	public void TheSetCurrentInstantCommandSelectsTheNodeAtTheInstant()
	{
		using var window = new ShellScreensTests.Window();
		var interval = window.Dataset.partitioned.timeline.timelineEventNodesByPeriod[1].progressIntervals[0];
		var inside = TimelineModule.getStartInstant(interval) + 60;
		var msg = Program.SetCurrentInstantMsg.Instance.Invoke(new SetCurrentInstantParameter(inside, false), Tuple.Create(window.model, window.Dataset));
		var timeline = Program.update(window.folder.Context(), null, msg, window.model).Item1.dataset.Value.timelineState;
		Assert.Equal((interval.Id, inside), (timeline.selectedNode.Value.NodeId, timeline.currentEvent.Instant));
		Assert.Same(Program.Msg.NoOp, Program.SetCurrentInstantMsg.Instance.Invoke(inside, Tuple.Create(window.model, window.Dataset)));
	}
}
