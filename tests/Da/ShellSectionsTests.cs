using System;
using System.Linq;
using Da;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using Ctl = global::Controls;

namespace Tests.Da;

/// <summary>
/// The network's find, the report's sections, the histograms and the arrows screen as update takes
/// the window's messages, on the DEMO updates' analysis (see ShellScreensTests.Window).
/// </summary>
public class ShellSectionsTests
{
	static Tuple<Program.Model, Microsoft.FSharp.Collections.FSharpList<FSharpFunc<FSharpFunc<Program.Msg, Unit>, Unit>>> Update(ShellScreensTests.Window window, Program.Msg msg, Program.Model model) =>
		Program.update(window.folder.Context(), null, msg, model);

	static Program.Msg SelectNode(int nodeId) => Program.Msg.NewSelectTimelineNode(FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, Ctl.SuperListBoxSelectionOffsetMode>>.NewValueSome(
		(FSharpValueOption<int>.ValueNone, false, nodeId, Ctl.SuperListBoxSelectionOffsetMode.NoViewportTracking)));

	[Fact]
	public void AFoundActivitysVertexIsFocusedOnTheNetworkAndHighlightedWhileFindIsOn()
	{
		using var window = new ShellScreensTests.Window();
		var period1 = window.Dataset.partitioned.timeline.periodRoots.rawArrayUnsafe[0];
		var model = Update(window, Program.Msg.NewSelectScreen(Screen.Network), Update(window, SelectNode(period1.Id), window.model).Item1).Item1;
		var a1050 = CustomizationTests.Act(window.Dataset.partitioned.customized, "A1050");
		var find = Update(window, Program.Msg.NewFindActivity(new FindActivityArgs(a1050) { FocusOnActivity = true }), model);
		model = Update(window, Assert.Single(ShellScreensTests.Run(find.Item2, 1)), find.Item1).Item1;
		// A1050 is drawn in the chain A1040 ... A1060, the fifth vertex at period 1's start (see ScreensTests).
		var network = window.Dataset.networkViewState.controller;
		Assert.Equal((4, true), (network.FocusedVertex.Value, network.HighlightedVertex.IsNone));
		Update(window, Program.Msg.NewSetIsFindActive(true, false), model);
		Assert.Equal(4, network.HighlightedVertex.Value);
	}
}
