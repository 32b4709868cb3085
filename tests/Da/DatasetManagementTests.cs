/*
 * Drives the open-schedules dialog through a DialogDriver over a throwaway DaFolder: each test
 * sends Msg values, sometimes runs the follow-up work up to a given step, and then checks the
 * model, the snapshots picked for loading and the stored sets on disk. Every test owns its folder
 * and dialog through using, so both are disposed when it ends. Several tests close a first dialog
 * and open a second one on the same folder to see what was persisted. Two helpers reduce the model
 * to the data-date days to load and unwrap a DatasetLoaded message.
 */
using System;
using System.IO;
using System.Linq;
using Da;
using Microsoft.FSharp.Core;
using Xunit;
using ExternalMsg = Da.DatasetManagement.ExternalMsg;
using Msg = Da.DatasetManagement.Msg;

namespace Tests.Da;

// The open-schedules dialog through DatasetManagement.update, on the updates of tests/Da/Xer (data
// dates 2024-01-08, 01-15, 01-22). unaligned.xer is update1 with A1010 finished at 15:30, rda.xer
// update1 with A1050 resource dependent.
public class DatasetManagementTests
{
	/// <summary>
	/// Keeps the order getSnapshotsToLoad returns and maps each snapshot to the day of its data
	/// date, so the three updates read as 8, 15 and 22. Tests that compare against a sorted array
	/// therefore also check the order.
	/// </summary>
	static int[] DaysToLoad(DatasetManagement.OpenProjectModel model) =>
		DatasetManagement.getSnapshotsToLoad(model).Select(s => s.projectInfo.DataDate.Day).ToArray();

	/// <summary>
	/// Each assert fails the test unless the message is Msg.External carrying DatasetLoaded. The
	/// helper then returns that message's third item, the loaded dataset.
	/// </summary>
	static ScheduleCaching.LoadedDataset Loaded(Msg msg) =>
		Assert.IsType<ExternalMsg.DatasetLoaded>(Assert.IsType<Msg.External>(msg).Item).Item3;

	[Fact]
	public void DroppedFilesShowTheirSnapshotsInDataDateOrder()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		// The files go in as 3, 1, 2, so the sorted asserts below show that the list follows data
		// date rather than the order of adding.
		dialog.AddFiles("update3.xer", "update1.xer", "update2.xer");

		Assert.Equal(new[] { "update1.xer", "update2.xer", "update3.xer" }, dialog.XerFiles().Select(f => Path.GetFileName(f.path)));
		Assert.Equal(new[] { 8, 15, 22 }, dialog.XerFiles().Select(f => f.snapshots.Single().projectInfo.DataDate.Day));
		Assert.Equal(new[] { 8, 15, 22 }, DaysToLoad(dialog.Model));
		// One snapshot per file, and all three count as active straight after adding.
		Assert.Equal(3, dialog.Model.nodeStats.numActiveSnapshots);
		Assert.Null(dialog.Model.processingMessage);
		// Until the user names the set, it takes the name the projects share.
		Assert.Equal(dialog.Snapshot("update1.xer").projectInfo.ProjectName, dialog.Model.analysisSetName);
		Assert.False(dialog.Model.hasNameBeenEdited);

		// The same file again is the same node.
		var ids = dialog.XerFiles().Select(f => f.nodeId).ToArray();
		dialog.AddFiles("update2.xer");
		// Comparing the whole id array in order also shows that no extra node was appended.
		Assert.Equal(ids, dialog.XerFiles().Select(f => f.nodeId));
	}

	[Fact]
	public void AFolderBringsItsXerFilesBeneathIt()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		var dir = Path.Combine(folder.Dir, "schedules");
		Directory.CreateDirectory(Path.Combine(dir, "older"));
		File.Copy(DaFolder.Xer("update2.xer"), Path.Combine(dir, "update2.xer"));
		File.Copy(DaFolder.Xer("update1.xer"), Path.Combine(dir, "older", "update1.xer"));
		// The assertions below index only the first two children and the loaded days, so they show
		// that the text file adds no snapshot.
		File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a schedule");

		// Passing Some(dir) stands in for the folder picker returning that path.
		dialog.SendAndRun(Msg.NewBrowseForFolderCompleted(FSharpOption<string>.Some(dir)), 36);

		var root = Assert.IsType<DatasetManagement.OpenedFolder>(Assert.Single(dialog.Model.rootNodes));
		Assert.Equal(dir, root.displayPath);
		// Files come before folders.
		Assert.Equal("update2.xer", Assert.IsType<DatasetManagement.OpenedXerFile>(root.children[0]).displayPath);
		var older = Assert.IsType<DatasetManagement.OpenedFolder>(root.children[1]);
		Assert.Equal("older", older.displayPath);
		Assert.Equal("update1.xer", Assert.IsType<DatasetManagement.OpenedXerFile>(Assert.Single(older.children)).displayPath);
		// Sorted before comparing, so the check holds whatever order the tree walk yields.
		Assert.Equal(new[] { 8, 15 }, DaysToLoad(dialog.Model).OrderBy(d => d));
	}

	[Fact]
	public void AFolderInsideAnOpenedOneJoinsItsTreeOnce()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		var dir = Path.Combine(folder.Dir, "schedules");
		var deep = Path.Combine(dir, "new", "deep");
		Directory.CreateDirectory(deep);
		File.Copy(DaFolder.Xer("update1.xer"), Path.Combine(dir, "update1.xer"));
		// The first open builds the tree for dir, which holds only update1.xer.
		dialog.SendAndRun(Msg.NewBrowseForFolderCompleted(FSharpOption<string>.Some(dir)), 36);
		// A folder under one not in the tree yet: "new" is made, and "deep" is named without its separator, once.
		File.Copy(DaFolder.Xer("update2.xer"), Path.Combine(deep, "update2.xer"));
		dialog.SendAndRun(Msg.NewBrowseForFolderCompleted(FSharpOption<string>.Some(deep)), 36);
		var root = Assert.IsType<DatasetManagement.OpenedFolder>(dialog.Model.rootNodes[0]);
		// children[0] is update1.xer because files come first, so index 1 is the folder made for
		// "new".
		var made = Assert.IsType<DatasetManagement.OpenedFolder>(root.children[1]).children;
		Assert.Equal(new[] { "deep" }, made.Select(n => ((DatasetManagement.OpenedFolder)n).displayPath));
		var deepFolder = (DatasetManagement.OpenedFolder)made[0];
		// Comparing name and count as one tuple shows that "deep" holds exactly the one schedule.
		Assert.Equal(("update2.xer", 1), (Assert.IsType<DatasetManagement.OpenedXerFile>(deepFolder.children[0]).displayPath, deepFolder.children.Length));
		// Added again, the folder keeps its place and gives its own id.
		var again = DatasetManagement.addFolderToNodes(new(), new(), new FSharpRef<int>(dialog.Model.nextNodeId), deep).Invoke(dialog.Model.rootNodes);
		Assert.Equal(deepFolder.nodeId, again.Item1);
		// Assert.Same shows that the same root array comes back, so adding an existing folder
		// rebuilds nothing.
		Assert.Same(dialog.Model.rootNodes, again.Item2);
	}

	[Fact]
	public void ExcludingAndRemovingChangeWhatIsLoaded()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("update1.xer", "update2.xer", "update3.xer");
		var files = dialog.XerFiles();

		// Deactivating update2's snapshot drops day 15 from the load and the active count.
		dialog.Send(Msg.NewSetSnapshotIsActive(dialog.Snapshot("update2.xer").nodeId, false));
		Assert.Equal(new[] { 8, 22 }, DaysToLoad(dialog.Model));
		Assert.Equal(2, dialog.Model.nodeStats.numActiveSnapshots);

		// files[2] is update3.xer's node. Switching the node off removes day 22, and switching it
		// back brings back only 22, so the excluded snapshot from the step above stays out.
		dialog.Send(Msg.NewSetNodeIsActive(files[2].nodeId, false));
		Assert.Equal(new[] { 8 }, DaysToLoad(dialog.Model));
		dialog.Send(Msg.NewSetNodeIsActive(files[2].nodeId, true));
		Assert.Equal(new[] { 8, 22 }, DaysToLoad(dialog.Model));

		// Removing update1's node takes the file out of the list, and with it day 8.
		dialog.Send(Msg.NewRemoveNode(files[0].nodeId));
		Assert.Equal(new[] { "update2.xer", "update3.xer" }, dialog.XerFiles().Select(f => Path.GetFileName(f.path)));
		Assert.Equal(new[] { 22 }, DaysToLoad(dialog.Model));

		// Reactivating every snapshot brings back 15 but not 8, because a removed file is gone
		// rather than inactive.
		dialog.Send(Msg.NewSetAllSnapshotsAreActive(true));
		Assert.Equal(new[] { 15, 22 }, DaysToLoad(dialog.Model));
	}

	[Fact]
	public void LoadingGivesDatasetLoadedWithTheThreeSnapshots()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("update1.xer", "update2.xer", "update3.xer");

		dialog.Send(Msg.LoadDataset);
		// The processing message gives the count of snapshots being loaded, here 3.
		Assert.True(dialog.Model.isBusy);
		Assert.Equal("Loading 3 snapshot(s)...", dialog.Model.processingMessage.Value);
		// While busy, the dialog takes no other change.
		Assert.Equal(0, dialog.Send(Msg.NewRemoveNode(dialog.XerFiles()[0].nodeId)));
		Assert.Equal(3, dialog.XerFiles().Length);

		// Runs the queued work until step 38, whose result must be an External DatasetLoaded.
		var loaded = Assert.IsType<ExternalMsg.DatasetLoaded>(Assert.IsType<Msg.External>(dialog.RunUntil(38)).Item);
		Assert.Equal(new[] { 8, 15, 22 }, loaded.Item3.projectInfos.rawArrayUnsafe.Select(p => p.DataDate.Day));
		Assert.Equal(dialog.Model.analysisSetName, loaded.datasetName);
		// The three updates need no alignment prompt, so the loaded set keeps
		// shouldAlignActivities false.
		Assert.False(loaded.Item3.shouldAlignActivities);
		// The set is stored in the data folder.
		Assert.True(File.Exists(Path.Combine(loaded.storedDataset.path, "info")));
		Assert.True(File.Exists(Path.Combine(loaded.storedDataset.path, "files")));
		// The stored set is a directory directly under the data folder, holding info and files
		// entries.
		Assert.Equal(folder.Dir, Path.GetDirectoryName(loaded.storedDataset.path));
	}

	[Fact]
	public void CancellingClosesTheDialogOnceTheSavesAreDone()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.Send(Msg.CancelDialog);
		// With nothing opened, cancelling still ends in the external CloseDialog message once the
		// run reaches step 38.
		Assert.True(Assert.IsType<Msg.External>(dialog.RunUntil(38)).Item.IsCloseDialog);
	}

	[Fact]
	public void AnEmptySelectionIsNotLoaded()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		// With no files at all, LoadDataset gives 0 and starts nothing.
		Assert.Equal(0, dialog.Send(Msg.LoadDataset));

		dialog.AddFiles("update1.xer", "update2.xer");
		dialog.Send(Msg.NewSetAllSnapshotsAreActive(false));
		// With files present but every snapshot inactive, the result is the same: no busy state
		// and no message.
		Assert.Equal(0, dialog.Send(Msg.LoadDataset));
		Assert.False(dialog.Model.isBusy);
		Assert.Null(dialog.Model.processingMessage);
	}

	[Fact]
	public void AStoredSetIsListedAndOpensWithItsNameAndFiles()
	{
		using var folder = new DaFolder();
		DatasetManagement.StoredDataset stored;
		int update2Snapshot;
		using (var dialog = new DialogDriver(folder))
		{
			dialog.AddFiles("update1.xer", "update2.xer", "update3.xer");
			update2Snapshot = dialog.Snapshot("update2.xer").nodeId;
			// Excluding update2 before the load is what the reopened dialog must remember.
			dialog.Send(Msg.NewSetSnapshotIsActive(update2Snapshot, false));
			dialog.Send(Msg.NewUpdateAnalysisSetName("Warehouse delay"));
			dialog.Send(Msg.LoadDataset);
			// Keeps only the stored-set handle; the first dialog is disposed when this block ends.
			stored = Assert.IsType<ExternalMsg.DatasetLoaded>(Assert.IsType<Msg.External>(dialog.RunUntil(38)).Item).storedDataset;
		}

		// A second driver on the same folder sees only what the first one persisted.
		using var reopened = new DialogDriver(folder);
		// LoadDialog, run to step 1, fills storedDatasets from disk.
		reopened.SendAndRun(Msg.LoadDialog, 1);
		var listed = Assert.Single(reopened.Model.storedDatasets);
		Assert.Equal("Warehouse delay", listed.name);
		Assert.Equal(stored.id, listed.id);
		Assert.Null(reopened.Model.processingMessage);

		// Opens the set by its datasetNumber and runs to step 37, which rebuilds the file list.
		reopened.SendAndRun(Msg.NewOpenStoredDataset(listed.datasetNumber), 37);
		var model = reopened.Model;
		Assert.Equal("Warehouse delay", model.analysisSetName);
		// The opened set is selected at index 0, its position in storedDatasets.
		Assert.Equal(0, model.selectedStoredDatasetIdx.Value);
		Assert.Equal(new[] { "update1.xer", "update2.xer", "update3.xer" }, reopened.XerFiles().Select(f => Path.GetFileName(f.path)));
		// The excluded snapshot stays out, and the loaded ones keep their load time.
		Assert.Equal(new[] { 8, 22 }, DaysToLoad(model));
		Assert.True(reopened.Snapshot("update1.xer").lastSuccessfulLoadTime.IsSome);
		// update2 was excluded when the set was loaded, so it never got a load time.
		Assert.True(reopened.Snapshot("update2.xer").lastSuccessfulLoadTime.IsNone);
		Assert.Empty(model.storageErrors);

		// A new set starts empty and no longer writes into the stored one.
		reopened.Send(Msg.OpenNewDataset);
		Assert.Empty(reopened.Model.rootNodes);
		Assert.Null(reopened.Model.selectedStoredDatasetIdx);
		// A new set takes this placeholder name.
		Assert.Equal("[New Analysis Set]", reopened.Model.analysisSetName);
	}

	[Fact]
	public void RenamingAnOpenedSetIsKeptOnceTheDialogCloses()
	{
		using var folder = new DaFolder();
		using (var dialog = new DialogDriver(folder))
		{
			dialog.AddFiles("update1.xer", "update2.xer");
			dialog.Send(Msg.LoadDataset);
			dialog.RunUntil(38);
		}
		using (var reopened = new DialogDriver(folder))
		{
			reopened.SendAndRun(Msg.LoadDialog, 1);
			reopened.SendAndRun(Msg.NewOpenStoredDataset(reopened.Model.storedDatasets[0].datasetNumber), 37);
			reopened.Send(Msg.NewUpdateAnalysisSetName("Renamed"));
			// The rename shows in the stored list straight away, before any save completes.
			Assert.Equal("Renamed", reopened.Model.storedDatasets[0].name);
			reopened.Send(Msg.CancelDialog);
			// Cancelling and running to step 38 lets pending saves finish before the dialog is
			// disposed.
			reopened.RunUntil(38);
		}
		// A third dialog on the folder proves the new name was written to disk.
		using var third = new DialogDriver(folder);
		third.SendAndRun(Msg.LoadDialog, 1);
		Assert.Equal("Renamed", Assert.Single(third.Model.storedDatasets).name);
	}

	[Fact]
	public void AQuickLoadRequestedWhileTheSetOpensLoadsItOnceOpen()
	{
		using var folder = new DaFolder();
		using (var dialog = new DialogDriver(folder))
		{
			dialog.AddFiles("update1.xer", "update2.xer");
			dialog.Send(Msg.LoadDataset);
			dialog.RunUntil(38);
		}
		using var reopened = new DialogDriver(folder);
		reopened.SendAndRun(Msg.LoadDialog, 1);
		// Send without running leaves the open pending when the quick-load request arrives.
		reopened.Send(Msg.NewOpenStoredDataset(reopened.Model.storedDatasets[0].datasetNumber));
		reopened.Send(Msg.RequestQuickLoad);
		// The request is only recorded here, since the open is still in flight.
		Assert.True(reopened.Model.isQuickLoadRequested);

		// Running on delivers the set as soon as it is open, with both stored snapshots.
		Assert.Equal(new[] { 8, 15 }, Loaded(reopened.RunUntil(38)).projectInfos.rawArrayUnsafe.Select(p => p.DataDate.Day));
	}

	[Fact]
	public void TheEncodingIsReadWithAndKeptAsTheDefault()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("update1.xer");
		// The file is first read with the 1252 code page.
		Assert.Equal(1252, dialog.Snapshot("update1.xer").projectInfo.FileEncoding.CodePage);
		var utf8 = Types.tryGetEncodingIdxByCodePage(65001).Value;

		// Switching the set's encoding re-reads its snapshots, as the code page check after it
		// shows.
		dialog.SendAndRun(Msg.NewUpdateAnalysisSetEncodingIdx(utf8), 36);
		Assert.Equal(utf8, dialog.Model.encodingIdx);
		Assert.Equal(65001, dialog.Snapshot("update1.xer").projectInfo.FileEncoding.CodePage);

		dialog.Send(Msg.MakeCurrentEncodingDefault);
		// The default is kept as a global setting holding the code page as text.
		Assert.Equal("65001", Database.tryReadGlobalSetting(folder.Metadata, DatasetManagement.UserDefaultEncodingCodePageSetting).Value);
		Assert.Equal(utf8, dialog.Model.defaultEncodingIdx);
		// A fresh model built from the same metadata starts with UTF-8 as both the current and the
		// default encoding.
		var next = DatasetManagement.emptyOpenProjectModel(folder.Metadata);
		Assert.Equal(utf8, next.encodingIdx);
		Assert.Equal(utf8, next.defaultEncodingIdx);
	}

	[Fact]
	public void ARefusedFileGetsItsDescribedError()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("update1.xer", "unreadable.xer");

		dialog.SendAndRun(Msg.LoadDataset, 36);

		// Errors are keyed by the snapshot's nodeId and hold a title and a detail text.
		var (title, detail) = dialog.Model.dataErrors[dialog.Snapshot("unreadable.xer").nodeId];
		Assert.Equal("Couldn't read file", title);
		Assert.StartsWith("The data for calendar 'Standard 5 Day' could not be read:", detail);
		Assert.False(dialog.Model.dataErrors.ContainsKey(dialog.Snapshot("update1.xer").nodeId));
		// Only the unreadable file counts; the load ends, not busy and with no message.
		Assert.Equal(1, dialog.Model.nodeStats.numActiveSnapshotsWithDataErrors);
		Assert.False(dialog.Model.isBusy);
		Assert.Null(dialog.Model.processingMessage);
	}

	[Fact]
	public void ACycleIsDescribedWithItsActivities()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("update2.xer", "cycle.xer");

		dialog.SendAndRun(Msg.LoadDataset, 36);

		var (title, detail) = dialog.Model.dataErrors[dialog.Snapshot("cycle.xer").nodeId];
		Assert.StartsWith("The schedule contains at least one activity cycle", title);
		// The first line is kept and the rest are sorted, so the check does not depend on which
		// activity the cycle listing starts from.
		Assert.Equal(new[] { "An example cycle:", "• [A1040] Excavation", "• [A1050] Foundations" },
			detail.Split('\n').Take(1).Concat(detail.Split('\n').Skip(1).OrderBy(l => l)));
	}

	[Fact]
	public void ActivitiesOffTheHourAreListedAndAlignedWhenTheUserSaysSo()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("unaligned.xer", "update2.xer");

		// Step 23 leaves the dialog idle, with the unaligned-activities list filled.
		dialog.SendAndRun(Msg.LoadDataset, 23);

		Assert.False(dialog.Model.isBusy);
		var items = dialog.Model.unalignedActivitiesItems.Value;
		// The first item is a header tuple whose first two fields are 1 and DEMO.
		var header = Assert.IsType<Tuple<int, string, string>>(items[0].dataContext);
		Assert.Equal((1, "DEMO"), (header.Item1, header.Item2));
		var row = Assert.IsType<Tuple<string, string, string>>(items[1].dataContext);
		Assert.Equal(("A1010", "Site survey"), (row.Item1, row.Item2));
		// The row names A1010 and describes its off-hour date, starting with "act. finish = ".
		Assert.StartsWith("act. finish = ", row.Item3);
		Assert.Equal(2, items.Length);

		dialog.Send(Msg.NewSetShouldAlignActivities(true));
		// Submitting with alignment switched on resumes the load, and the loaded set carries the
		// choice.
		dialog.Send(Msg.SubmitUnalignedActivities);
		Assert.True(Loaded(dialog.RunUntil(38)).shouldAlignActivities);
		Assert.True(dialog.Model.unalignedActivitiesItems.IsNone);
	}

	[Theory]
	[InlineData("unaligned.xer", 23)]
	[InlineData("rda.xer", 27)]
	public void CancellingAPromptDropsThePendingLoadAndTheNextLoadKeepsItsStoredSet(string file, int prompt)
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles(file);
		dialog.SendAndRun(Msg.LoadDataset, prompt);
		// The stored set made before the prompt appeared.
		var stored = dialog.Model.loadedDataset.Value.Item1;

		// Cancelling at either prompt gives 0 and clears the pending load and both item lists.
		Assert.Equal(0, dialog.Send(prompt == 23 ? Msg.CancelUnalignedActivities : Msg.CancelRdaConversion));
		Assert.True(dialog.Model.loadedDataset.IsNone);
		Assert.True(dialog.Model.unalignedActivitiesItems.IsNone && dialog.Model.rdaConversionItems.IsNone);
		// The stored set is kept and stays selected.
		Assert.Equal(stored.id, Assert.Single(dialog.Model.storedDatasets).id);
		Assert.Equal(0, dialog.Model.selectedStoredDatasetIdx.Value);

		dialog.SendAndRun(Msg.LoadDataset, prompt);
		Assert.Equal(stored.id, dialog.Model.loadedDataset.Value.Item1.id);
		// A single dataset_ directory shows that the second load reused the stored set instead of
		// writing another.
		Assert.Single(Directory.GetDirectories(folder.Dir, "dataset_*"));
	}

	[Fact]
	public void ResourceDependentActivitiesAreConvertedOnSubmit()
	{
		using var folder = new DaFolder();
		using var dialog = new DialogDriver(folder);
		dialog.AddFiles("rda.xer");
		dialog.SendAndRun(Msg.LoadDataset, 27);

		var items = dialog.Model.rdaConversionItems.Value;
		// The header's first field is 1, followed by one row for A1050 with its name.
		Assert.Equal(1, Assert.IsType<Tuple<int, string, string>>(items[0].dataContext).Item1);
		Assert.Equal(Tuple.Create("A1050", "Foundations"), items[1].dataContext);

		dialog.Send(Msg.SubmitRdaConversion);
		var loaded = Loaded(dialog.RunUntil(38));
		Assert.Empty(loaded.schedulesWithUnconvertedRdas);
		// After conversion, no schedule is left unconverted, and the converted list is the single
		// pair (0, 1).
		Assert.Equal(new[] { (0, 1) }, loaded.schedulesWithConvertedRdas);
		Assert.True(dialog.Snapshot("rda.xer").rdaConversionTime.IsSome);
		Assert.True(dialog.Model.rdaConversionItems.IsNone);
	}
}
