/*
 * Runs the structure analysis on XER updates and checks its results: topological order, the change
 * batches between snapshots, fragnets, chains, the activity tree, the split into a new structure
 * on a cycle, and WBS common ancestors. Analyze loads the files into a temporary folder and then
 * unifies, diffs and analyzes them in that order, the order the pipeline needs. The small helpers
 * map between activity codes and ids, so each assertion reads in codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Da;
using Microsoft.FSharp.Core;
using Xunit;
using static Da.ScheduleStructure;

namespace Tests.Da;

// The updates of tests/Da/Xer, as relationships: A1000->A1010, A1010->A1020 (SS), A1010->A1030,
// A1020->A1040, A1030->A1040, A1040->A1050, A1050->A1060, A1060->A1070 (SS), A1060->A1080 (FF),
// A1070->A1080, A1070->A1090, A1080->A1090. update2 drops A1070->A1080; update3 drops A1070 with
// its two other links and adds A1100 with A1060->A1100 (SS) and A1100->A1080. WBS: DEMO holds
// DES (A1000-A1020), CON (A1030-A1060, A1100) and CLS (A1070-A1090).
public class StructureTests
{
	static ScheduleCaching.StructureAnalyzedDataset Analyze(params string[] files)
	{
		using var folder = new DaFolder();
		var unified = DelayCalculation.unifyDataset(System.Threading.CancellationToken.None, folder.Load(files));
		var diffed = DelayCalculation.diffDataset(false, unified);
		// The progress callback discards the counts it is given; false keeps irregular actuals
		// from being taken as progress in the diff.
		return DelayCalculation.analyzeStructureOfDataset(CancellationToken.None, FuncConvert.FromAction<int>(_ => { }), diffed);
	}

	static Types.UnifiedNetwork Net(ScheduleCaching.StructureAnalyzedDataset d) => d.unified.schedule.network;

	static int Act(ScheduleCaching.StructureAnalyzedDataset d, string code) => Net(d).activityCodeToId[code];

	static string Code(ScheduleCaching.StructureAnalyzedDataset d, int act) => Net(d).activityCodes[act];

	/// <summary>
	/// Uses Single, so it fails if the pair has no relationship or more than one; the id is the
	/// unified one shared by all snapshots.
	/// </summary>
	static int Rel(ScheduleCaching.StructureAnalyzedDataset d, string pred, string succ) =>
		Net(d).unifiedRels.rawArrayUnsafe.Single(r => r.predActId == Act(d, pred) && r.succActId == Act(d, succ)).id;

	/// <summary>
	/// Writes a batch as sign, activity codes, a bar, then links: "+A1100 |
	/// A1060&gt;A1100,A1100&gt;A1080". A batch with no activities gives "- | A1070&gt;A1080".
	/// </summary>
	static string Describe(ScheduleCaching.StructureAnalyzedDataset d, StructureChangeBatch batch) =>
		(batch.isAddition ? "+" : "-") + string.Join(",", batch.activities.Select(a => Code(d, a))) + " | " +
		string.Join(",", batch.relationships.Select(r => Net(d).unifiedRels[r]).Select(r => Code(d, r.predActId) + ">" + Code(d, r.succActId)));

	[Fact]
	public void AnAcyclicDatasetHasOneStructureInTopologicalOrder()
	{
		var d = Analyze("update1.xer", "update2.xer", "update3.xer");

		var structure = Assert.Single(d.structures.rawArrayUnsafe);
		Assert.Equal(0, structure.iSnapFrom);
		Assert.All(d.structuresByProject.rawArrayUnsafe, s => Assert.Same(structure, s));
		// The sorted ids are exactly 0 to 10, so each of the 11 activities (A1000 to A1100)
		// appears once.
		Assert.Equal(Enumerable.Range(0, 11), structure.topoSortedActivityIds.OrderBy(a => a));
		// 12 links in update 1 plus the 2 that update 3 adds; the links that update 2 and update 3
		// drop still count in the union.
		Assert.Equal(14, Net(d).numRelationships);
		Assert.All(Net(d).unifiedRels.rawArrayUnsafe, r => Assert.True(structure.topoOrdinals[r.predActId] < structure.topoOrdinals[r.succActId]));
		// Ordering ids by their ordinals gives back the sorted list, so each ordinal is that
		// activity's position in it.
		Assert.Equal(structure.topoSortedActivityIds, Enumerable.Range(0, 11).OrderBy(a => structure.topoOrdinals[a]));
	}

	[Fact]
	public void TheDiffBatchesTheLoneRelationshipAndEachFragnetWithItsLinks()
	{
		var d = Analyze("update1.xer", "update2.xer", "update3.xer");
		var changes = d.diffed.diffs.rawArrayUnsafe.Select(diff => diff.changes.Select(b => Describe(d, b))).ToArray();

		// The first diff is update 1 to update 2: one relationship removed and no activities.
		Assert.Equal(new[] { "- | A1070>A1080" }, changes[0]);
		Assert.Equal(new[] { "-A1070 | A1060>A1070,A1070>A1090", "+A1100 | A1060>A1100,A1100>A1080" }, changes[1]);
	}

	[Fact]
	public void FragnetsAreTheActivitiesThatTheSnapshotsLinksConnect()
	{
		var d = Analyze("update1.xer", "update2.xer", "update3.xer");
		// Fragnets come back in the order of their first member in this list; A1080 comes first,
		// so its fragnet leads.
		var acts = new List<int> { Act(d, "A1080"), Act(d, "A1020"), Act(d, "A1070") };
		string[][] Fragnets(int snapshot) => ScheduleStructure.getFragnets(acts, Net(d), d.unified.snapshots[snapshot])
			.Select(f => f.Select(a => Code(d, a)).ToArray()).ToArray();

		Assert.Equal(new[] { new[] { "A1070", "A1080" }, new[] { "A1020" } }, Fragnets(0));
		// update2 no longer links A1070 to A1080.
		Assert.Equal(new[] { new[] { "A1080" }, new[] { "A1020" }, new[] { "A1070" } }, Fragnets(1));
	}

	[Fact]
	public void AChainRunsWhereALinkIsTheOnlyOneOutOfItsPredecessorAndIntoItsSuccessor()
	{
		var d = Analyze("update1.xer", "update2.xer", "update3.xer");
		var chainIds = d.structures[0].chainIdByActivityId;
		// Chain ids are not compared, only which activities share one; the codes in each group and
		// the list of groups are both sorted. A1010 has two successors, so A1000 and A1010 form a
		// chain while A1020 stands alone; A1040 has two predecessors, so the chain starts there.
		var chains = Net(d).activityCodes.rawArrayUnsafe.GroupBy(code => chainIds[Act(d, code)]).Select(g => string.Join(",", g.OrderBy(c => c)));

		// Over the union of the three updates A1060 has three successors and A1080 three predecessors.
		Assert.Equal(new[] { "A1000,A1010", "A1020", "A1030", "A1040,A1050,A1060", "A1070", "A1080", "A1090", "A1100" }, chains.OrderBy(c => c));
	}

	[Fact]
	public void TheTreeHangsEachNodeUnderItsNearestSuccessorAndTheSinksUnderTheRoot()
	{
		var d = Analyze("update1.xer", "update2.xer", "update3.xer");
		// Nine nodes: the root, two chain nodes (A1000-A1010 and A1040-A1060) and six single
		// activities.
		var nodes = d.structures[0].tree.Value.treeNodeByKeyIndex.rawArrayUnsafe;
		// Finds the node holding an activity as its own node or as one link of a chain; Single
		// fails for an activity held by no node.
		Trees.TreeNode Node(string code) => nodes.Single(n => n.nodeType switch
		{
			Trees.NodeType.Activity a => a.Item == Act(d, code),
			Trees.NodeType.SimpleChain c => c.Item.Any(l => l.activity == Act(d, code)),
			_ => false,
		});
		string[] Children(Trees.TreeNode n) => n.children.Select(e => Code(d, FirstActivity(e.child))).ToArray();
		// A chain is named by its first activity; any node that is neither a chain nor an activity
		// fails the cast.
		int FirstActivity(Trees.TreeNode n) => n.nodeType is Trees.NodeType.SimpleChain c ? c.Item[0].activity : ((Trees.NodeType.Activity)n.nodeType).Item;

		Assert.Equal(9, nodes.Length);
		Assert.Equal(Trees.NodeType.Tags.Root, nodes[0].nodeType.Tag);
		var chain = Assert.IsType<Trees.NodeType.SimpleChain>(Node("A1050").nodeType).Item;
		Assert.Equal(new[] { "A1040", "A1050", "A1060" }, chain.Select(l => Code(d, l.activity)));
		// The chain's second link records the relationship that leads into it from A1040.
		Assert.Equal(Rel(d, "A1040", "A1050"), chain[1].relationship.Value);
		Assert.Equal(new[] { "A1090" }, Children(nodes[0]));
		// A1090 has no successor, so it hangs under the root through an edge with no relationship,
		// written -1.
		Assert.Equal(-1, Node("A1090").successors.Single().relationship);
		// A1070 precedes both A1080 and A1090; A1080 comes first, so A1090 gets A1070 as a cross edge.
		Assert.Equal(new[] { "A1080" }, Children(Node("A1090")));
		Assert.Equal(new[] { Rel(d, "A1070", "A1090") }, Node("A1090").crossPredecessors.Select(e => e.relationship));
		Assert.Equal(new[] { "A1080", "A1090" }, Node("A1070").successors.Select(e => Code(d, FirstActivity(e.parent))));
		// In WBS order: CON (A1030) sorts before DES (A1020) by name.
		Assert.Equal(new[] { "A1030", "A1020" }, Children(Node("A1040")));
	}

	[Fact]
	public void ARelationshipThatClosesACycleWithAnEarlierSnapshotStartsANewStructure()
	{
		// loop1 links A2000->A2010, loop2 A2010->A2000: each is acyclic, their union is not.
		var d = Analyze("loop1.xer", "loop2.xer");

		// The first structure starts at snapshot 0 and the second at snapshot 1, where
		// A2010->A2000 closes the cycle; each project maps to its own structure.
		Assert.Equal(new[] { 0, 1 }, d.structures.rawArrayUnsafe.Select(s => s.iSnapFrom));
		Assert.Equal(d.structures.rawArrayUnsafe, d.structuresByProject.rawArrayUnsafe);
		Assert.Equal(new[] { "A2000", "A2010" }, d.structures[0].topoSortedActivityIds.Select(a => Code(d, a)));
		Assert.Equal(new[] { "A2010", "A2000" }, d.structures[1].topoSortedActivityIds.Select(a => Code(d, a)));
	}

	[Fact]
	public void TheDeepestCommonAncestorIsTheFirstNodeOnBothPathsToTheRoot()
	{
		var d = Analyze("update1.xer");
		var wbs = d.unified.schedule.wbs.nodes;
		Types.UnifiedWbsNode Node(string shortCode) => wbs.rawArrayUnsafe.Single(n => n.shortCode == shortCode);

		Assert.Equal("DEMO", WbsTrees.getDeepestCommonAncestor(Node("CON"), Node("CLS")).shortCode);
		Assert.Equal("CON", WbsTrees.getDeepestCommonAncestor(Node("CON"), Node("CON")).shortCode);
		Assert.Equal("DEMO", WbsTrees.getDeepestCommonAncestor(Node("CLS"), Node("DEMO")).shortCode);

		// Returns a function giving the level of the deepest WBS node holding both ends of every
		// relationship passed in. A1040, A1050 and A1060 all sit in CON, at level 1 under DEMO;
		// adding A1060->A1080 brings in CLS, so the common node is DEMO at level 0.
		var level = DelayCalculation.relsCommonAncestorLevel(wbs, d.unified.snapshots[0].activityWbsNode);
		var inCon = new[] { Net(d).unifiedRels[Rel(d, "A1040", "A1050")], Net(d).unifiedRels[Rel(d, "A1050", "A1060")] };
		Assert.Equal(1, level.Invoke(inCon));
		Assert.Equal(0, level.Invoke(inCon.Append(Net(d).unifiedRels[Rel(d, "A1060", "A1080")]).ToArray()));
	}
}
