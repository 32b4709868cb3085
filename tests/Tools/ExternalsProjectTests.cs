using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Da;
using OfficeOpenXml;
using Xunit;

namespace Tests.Tools;

// The external relationships tool on the DEMO updates and two projects that hold each other as
// stubs (ext_a.xer: ALPHA with a BETA stub; ext_b.xer: BETA with ALPHA and GAMMA stubs).
public class ExternalsProjectTests
{
	[Fact]
	public void The_workbook_chains_the_updates_into_a_lineage_links_the_stubs_and_lists_the_missing_project()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "update1.xer", "update2.xer", "update3.xer", "ext_a.xer", "ext_b.xer");
		// A file that is no schedule is left out.
		File.WriteAllText(Path.Combine(input, "notes.xer"), "not a schedule");
		string path = ExternalsProject.runInternal(false, CancellationToken.None, Encoding.UTF8, false, input);
		Assert.Equal(Path.Combine(input, "External Relationships.xlsx"), path);
		using var package = new ExcelPackage(new FileInfo(path));
		var sheets = package.Workbook.Worksheets.Select(w => w.Name).ToArray();
		Assert.Equal(new[] { "Lineage 1", "Lineage 2", "Lineage 3", "Missing Externals" }, sheets);

		// DEMO's three updates, one snapshot after the other, each with its link id, data date, ID and name.
		var demo = package.Workbook.Worksheets["Lineage 1"];
		Assert.Equal(("Lineage 1", 3.0, "Schedules"), ((string)demo.Cells[2, 2].Value, Convert.ToDouble(demo.Cells[3, 2].Value), (string)demo.Cells[3, 4].Value));
		var snapshots = Enumerable.Range(1, demo.Dimension.End.Row).Where(r => demo.Cells[r, 2].Value as string == "snapshot")
			.Select(r => (Convert.ToInt32(demo.Cells[r, 5].Value), (DateTime)demo.Cells[r, 6].Value, (string)demo.Cells[r, 7].Value, (string)demo.Cells[r, 8].Value)).ToArray();
		Assert.Equal(new[] { (1, new DateTime(2024, 1, 8, 8, 0, 0), "DEMO", "Demo Warehouse"), (2, new DateTime(2024, 1, 15, 8, 0, 0), "DEMO", "Demo Warehouse"),
			(3, new DateTime(2024, 1, 22, 8, 0, 0), "DEMO", "Demo Warehouse") }, snapshots);

		// ALPHA's stub of BETA is matched to BETA's own snapshot (link id 5), with a link to where
		// it stands, and the relationship between them with its dates.
		var alpha = package.Workbook.Worksheets["Lineage 2"];
		Assert.Equal((4, "ALPHA", "Alpha Plant"), (Convert.ToInt32(alpha.Cells[7, 5].Value), (string)alpha.Cells[7, 7].Value, (string)alpha.Cells[7, 8].Value));
		Assert.Equal(("stub", "BETA", "Beta Substation"), ((string)alpha.Cells[9, 4].Value, (string)alpha.Cells[9, 7].Value, (string)alpha.Cells[9, 8].Value));
		Assert.Equal(("match", 5), ((string)alpha.Cells[10, 4].Value, Convert.ToInt32(alpha.Cells[10, 5].Value)));
		Assert.Equal("'Lineage 3'!E7", ((ExcelHyperLink)alpha.Cells[10, 5].Hyperlink).ReferenceAddress);
		Assert.Equal(new object[] { "pred stub", "B1000", "Beta energize" }, Enumerable.Range(6, 3).Select(c => alpha.Cells[12, c].Value));
		Assert.Equal(new DateTime(2024, 3, 6, 16, 0, 0), alpha.Cells[12, 10].Value);
		Assert.Equal(new DateTime(2024, 3, 6, 16, 0, 0), alpha.Cells[12, 13].Value);
		Assert.Equal("FS", alpha.Cells[12, 15].Value);
		Assert.Equal(new DateTime(2024, 3, 7, 8, 0, 0), alpha.Cells[12, 17].Value);
		Assert.Equal(new DateTime(2024, 3, 7, 8, 0, 0), alpha.Cells[12, 20].Value);
		Assert.Equal(("A1010", "Alpha install"), ((string)alpha.Cells[12, 22].Value, (string)alpha.Cells[12, 23].Value));
		Assert.Equal(("pred match", "B1000", "Beta energize"), ((string)alpha.Cells[13, 6].Value, (string)alpha.Cells[13, 7].Value, (string)alpha.Cells[13, 8].Value));

		// BETA links back to ALPHA, and its stub of GAMMA has no match.
		var beta = package.Workbook.Worksheets["Lineage 3"];
		Assert.Equal(1.0, Convert.ToDouble(beta.Cells[5, 2].Value));
		Assert.Equal("'Lineage 2'!E7", ((ExcelHyperLink)beta.Cells[10, 5].Hyperlink).ReferenceAddress);
		Assert.Equal(("stub", "GAMMA", "no match"), ((string)beta.Cells[15, 4].Value, (string)beta.Cells[15, 7].Value, (string)beta.Cells[16, 4].Value));

		// GAMMA is in no file of the folder.
		var missing = package.Workbook.Worksheets["Missing Externals"];
		Assert.Equal(new object[] { "Proj ID", "Data Date", "Proj Name", "#References" }, Enumerable.Range(2, 4).Select(c => missing.Cells[1, c].Value));
		Assert.Equal(new object[] { "GAMMA", new DateTime(2024, 2, 26, 8, 0, 0), "Gamma Works", 1.0 }, Enumerable.Range(2, 4).Select(c => missing.Cells[2, c].Value));
		Assert.Null(missing.Cells[3, 2].Value);
	}

	[Fact]
	public void Each_row_of_a_snapshot_marks_a_stub_date_moved_since_the_earlier_snapshot()
	{
		using var folder = new ToolFolder();
		string input = folder.CopyIn("in", "ext_a.xer", "ext_b.xer");
		// A week later BETA's stub finishes two days later and also drives A1020.
		string later = File.ReadAllText(Path.Combine(input, "ext_a.xer")).Replace("2024-03-04 08:00", "2024-03-11 08:00").Replace("2024-03-06 16:00", "2024-03-08 16:00")
			.Replace("%E", "%R\t2604\t2112\t2300\t2101\t2201\tPR_FS\t0\t\t\n%E");
		File.WriteAllText(Path.Combine(input, "ext_a2.xer"), later);
		string path = ExternalsProject.runInternal(false, CancellationToken.None, Encoding.UTF8, false, input);
		using var package = new ExcelPackage(new FileInfo(path));
		var alpha = package.Workbook.Worksheets["Lineage 1"];
		var rows = Enumerable.Range(1, alpha.Dimension.End.Row).Where(r => alpha.Cells[r, 6].Value as string == "pred stub").ToArray();
		// The later-date marker beside each B1000 date: none in the first snapshot, one on both rows of the second.
		Assert.Equal(new object[] { null, "►", "►" }, rows.Select(r => alpha.Cells[r, 11].Value));
	}

	[Fact]
	public void A_missing_folder_or_one_without_xer_files_is_refused_with_its_message()
	{
		using var folder = new ToolFolder();
		var empty = Assert.Throws<XerCatalog.ErrorMessageException>(() => ExternalsProject.runInternal(false, CancellationToken.None, Encoding.UTF8, false, folder.Sub("empty")));
		Assert.Equal("The folder does not contain any .xer files.", empty.Data0);
		var missing = Assert.Throws<XerCatalog.ErrorMessageException>(() => ExternalsProject.runInternal(false, CancellationToken.None, Encoding.UTF8, false, Path.Combine(folder.Dir, "nowhere")));
		Assert.Equal("Export failed: could not find the specified .xers folder.", missing.Data0);
	}
}
