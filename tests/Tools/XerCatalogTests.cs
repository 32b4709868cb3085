using System;
using System.IO;
using System.Linq;
using Da;
using OfficeOpenXml;
using Xunit;

namespace Tests.Tools;

// The XER catalog tool: its two steps from the proceed command, and the workbook it writes.
public class XerCatalogTests
{
	/// <summary>
	/// Waiting on the pending operation lets the asserts see the finished step rather than one
	/// still running.
	/// </summary>
	static void Proceed(XerCatalog.ExportXerCatalogVM vm)
	{
		((System.Windows.Input.ICommand)vm.ProceedCommand).Execute(null);
		vm.pendingOperation.Value.Wait();
	}

	/// <summary>
	/// EPPlus cells are 1-based, so this returns columns 1 to cols of the row.
	/// </summary>
	static object[] Row(ExcelWorksheet ws, int row, int cols) => Enumerable.Range(1, cols).Select(c => ws.Cells[row, c].Value).ToArray();

	[Fact]
	public void The_catalog_of_the_updates_lists_their_projects_and_the_chosen_milestones_dates()
	{
		using var folder = new ToolFolder();
		var vm = new XerCatalog.ExportXerCatalogVM(1);
		string input = folder.CopyIn("in", "update1.xer", "update2.xer", "update3.xer");
		// A .xer file that is not a schedule must become an error row in the catalog, not stop the
		// run.
		File.WriteAllText(Path.Combine(input, "notes.xer"), "not a schedule");
		vm.XerDirectory = input;
		vm.ExportPath = Path.Combine(folder.Dir, "catalog.xlsx");
		Assert.Equal("Go to Step 3", vm.ProceedButtonText);
		Assert.False(vm.IsStep3Visible);

		// Step 2: the milestones of the folder's projects, with the number of projects that have each.
		Proceed(vm);
		Assert.False(vm.ResultMessageIsError, vm.ResultMessage);
		Assert.True(vm.IsStep3Visible);
		Assert.Equal("Create Catalog", vm.ProceedButtonText);
		var list = vm.sortedActivityStringsList.Value;
		Assert.Equal(new[] { ("A1000", "Notice to proceed", 3), ("A1090", "Handover", 3) },
			list.OrderedIndices.Select(i => (list.ActivityId(i), list.Name(i), list.NumProjects(i))));
		Assert.Equal("2 milestone(s) found in 3 project(s); choose the activities to catalog.", vm.ResultMessage);

		// Step 3 refuses to run without a chosen activity.
		Proceed(vm);
		Assert.True(vm.ResultMessageIsError);
		// The last ordered index is A1090. Chosen ids keep the order in which they were added,
		// which becomes the column order of the workbook.
		vm.MilestoneTableController.Rows.Select(list.OrderedIndices.Last(), global::Controls.SuperListBoxSelectionOffsetMode.None, false);
		vm.SelectIdFromTable();
		vm.EnteredActivityId = "A1060";
		vm.EnterId();
		Assert.Equal(new[] { "A1090", "A1060" }, vm.SelectedActivityIds);
		Proceed(vm);
		Assert.False(vm.ResultMessageIsError, vm.ResultMessage);
		Assert.Equal($"Catalog created: \"{vm.ExportPath}\"", vm.ResultMessage);

		using var package = new ExcelPackage(new FileInfo(vm.ExportPath));
		var ws = package.Workbook.Worksheets["Catalog"];
		// Row 4 holds the headers and row 5 the milestone names. Files start at row 6, with the
		// unreadable file first.
		Assert.Equal(new object[] { "File", "Project ID", "Project Name", "Data Date", "A1090", "A1060" }, Row(ws, 4, 6));
		Assert.Equal(new object[] { null, null, null, null, "Handover", "Steel erection" }, Row(ws, 5, 6));
		Assert.Equal("notes", ws.Cells[6, 1].Value);
		Assert.StartsWith("could not be read: the file is not a valid .xer file", (string)ws.Cells[6, 2].Value);
		// Parsing with the invariant culture keeps the expected dates independent of the machine's
		// settings.
		DateTime D(string s) => DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		// The dates are compared as DateTime values, so the cells must hold dates, not text.
		Assert.Equal(new object[] { "update1", "DEMO", "Demo Warehouse", D("2024-01-08 08:00"), D("2024-02-01 16:00"), D("2024-01-30 16:00") }, Row(ws, 7, 6));
		Assert.Equal(new object[] { "update2", "DEMO", "Demo Warehouse", D("2024-01-15 08:00"), D("2024-02-05 16:00"), D("2024-02-02 16:00") }, Row(ws, 8, 6));
		Assert.Equal(new object[] { "update3", "DEMO", "Demo Warehouse", D("2024-01-22 08:00"), D("2024-02-07 16:00"), D("2024-02-02 16:00") }, Row(ws, 9, 6));
	}

	[Fact]
	public void A_missing_or_empty_folder_is_refused_with_its_message()
	{
		using var folder = new ToolFolder();
		var vm = new XerCatalog.ExportXerCatalogVM(1);
		vm.ExportPath = Path.Combine(folder.Dir, "catalog.xlsx");
		vm.XerDirectory = Path.Combine(folder.Dir, "nowhere");
		Proceed(vm);
		Assert.True(vm.ResultMessageIsError);
		Assert.Equal("Export failed: could not find the specified .xers folder.", vm.ResultMessage);
		vm.XerDirectory = folder.Sub("empty");
		Proceed(vm);
		// An empty folder gets its own message, shows no step 3 and writes no workbook.
		Assert.Equal("The folder selected in Step 1 does not contain any .xer files.", vm.ResultMessage);
		Assert.False(vm.IsStep3Visible);
		Assert.False(File.Exists(vm.ExportPath));
		// The catalog step on a folder emptied after step 2 still writes the (empty) catalog.
		vm.createCatalog(System.Threading.CancellationToken.None, new Progress<int>(), false, vm.ExportPath, new[] { "A1090" }, vm.XerDirectory, vm.XerDirectory);
		Assert.True(File.Exists(vm.ExportPath));
	}
}
