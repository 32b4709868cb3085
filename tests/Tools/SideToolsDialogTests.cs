/*
 * Each test drives DatasetManagement.update through a DialogDriver over a temporary DaFolder,
 * sending messages and checking the model and the tool view models it creates. The tests open a
 * side window, check that an encoding change reaches the view model, the model and folder
 * metadata, then close it or find closing held back while busy.
 */
using System;
using System.Linq;
using Da;
using Tests.Da;
using Xunit;
using Msg = Da.DatasetManagement.Msg;

namespace Tests.Tools;

// The open-schedules dialog's side tool windows through DatasetManagement.update: opening and
// closing them, their encodings, and a busy tool holding the dialog open.
public class SideToolsDialogTests
{
	[Fact]
	public void The_catalog_window_opens_with_its_stored_encoding_changes_it_and_closes()
	{
		using var folder = new DaFolder();
		using var driver = new DialogDriver(folder);
		driver.Send(Msg.ShowExportXerCatalogDialog);
		var vm = driver.Model.exportXerCatalogVM.Value;
		Assert.Equal(driver.Model.xerCatalogEncodingIdx, vm.EncodingIdx);
		int analysisEncoding = driver.Model.encodingIdx;
		// The message returns 0 and moves only the catalog index; the analysis index keeps its
		// earlier value.
		Assert.Equal(0, driver.Send(Msg.NewUpdateAnalysisSetEncodingIdx(3)));
		Assert.Equal((3, 3, analysisEncoding), (vm.EncodingIdx, driver.Model.xerCatalogEncodingIdx, driver.Model.encodingIdx));
		// Stored as the code page, read again the next time the dialog opens.
		Assert.Equal(3, DatasetManagement.emptyOpenProjectModel(folder.Metadata).xerCatalogEncodingIdx);
		driver.Send(Msg.CloseExportXerCatalogDialog);
		Assert.True(driver.Model.exportXerCatalogVM.IsNone);
	}

	[Fact]
	public void The_merge_window_changes_its_encoding_and_its_cancel_button_closes_it_through_update()
	{
		using var folder = new DaFolder();
		using var driver = new DialogDriver(folder);
		driver.Send(Msg.ShowScheduleMergeDialog);
		var vm = driver.Model.scheduleMergeVM.Value;
		driver.Send(Msg.NewUpdateAnalysisSetEncodingIdx(2));
		Assert.Equal((2, 2), (vm.EncodingIdx, driver.Model.scheduleMergeEncodingIdx));
		// A model rebuilt from the folder metadata shows the index was saved.
		Assert.Equal(2, DatasetManagement.emptyOpenProjectModel(folder.Metadata).scheduleMergeEncodingIdx);
		((System.Windows.Input.ICommand)vm.CancelCommand).Execute(null);
		// Executing the command alone leaves the window open; the message read from the driver
		// must go through update.
		driver.Send(driver.RunUntil(33));
		Assert.True(driver.Model.scheduleMergeVM.IsNone);
	}

	[Fact]
	public void A_busy_tool_keeps_itself_and_the_dialog_open_and_closes_when_its_work_stops()
	{
		using var folder = new DaFolder();
		using var driver = new DialogDriver(folder);
		driver.Send(Msg.ShowScheduleMergeDialog);
		var vm = driver.Model.scheduleMergeVM.Value;
		// While busy, the close and cancel messages return 0 and only record the requests.
		vm.isBusy = true;
		Assert.Equal(0, driver.Send(Msg.CloseScheduleMergeDialog));
		Assert.True(driver.Model.scheduleMergeVM.IsSome);
		Assert.Equal(0, driver.Send(Msg.CancelDialog));
		Assert.True(vm.overallCloseRequested && vm.exitRequested);
		// Once the work stops the tool asks again, for the whole dialog.
		vm.isBusy = false;
		// The event carries the recorded overall flag.
		vm.closeRequestedEvent.Trigger(new object[] { vm.overallCloseRequested });
		Assert.Equal(2, driver.RunUntil(2).Tag);
	}
}
