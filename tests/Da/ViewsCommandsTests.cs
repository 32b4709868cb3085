using System;
using System.Linq;
using Da;
using Da.Shared;
using Xunit;

namespace Tests.Da;

/// <summary>What the views hand the dataset's commands, through the commands' closures and update.</summary>
public class ViewsCommandsTests
{
	[Fact]
	public void ANetworkDoubleClickSelectsTheClickedNodesActivity()
	{
		using var window = new ShellScreensTests.Window();
		var dataset = window.Dataset;
		// the network drawn at the timeline's point; its vertex ids are its tree nodes' keys
		var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, dataset.timelineState.currentEvent);
		var nodes = ScheduleStructure.getVisualStructure(simPtr.currentSimulation.diff.mapping).Item.tree.treeNodeByKeyIndex.rawArrayUnsafe;
		var nodeId = Array.FindIndex(nodes, n => n.nodeType.Tag == Trees.NodeType.Tags.Activity);
		var activity = ((Trees.NodeType.Activity)nodes[nodeId].nodeType).item;

		// the parameters NetworkView hands SelectNodeCommand on a double click
		var msg = Program.NodeClickMsg.Instance.Invoke(new NodeClickParameters(nodeId, NodeClickType.Select), Tuple.Create(window.model, dataset));
		var cmd = Program.update(window.folder.Context(), null, msg.Item, window.model).Item2;
		var select = (Program.Msg.SelectActivity)ShellScreensTests.Run(cmd, 1).Single();
		Assert.Equal((activity, false), (select.item.ActId, select.item.FocusOnActivity));
	}
}
