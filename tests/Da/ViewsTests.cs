using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Da;
using Xunit;
using static Tests.Da.CustomizationTests;

namespace Tests.Da;

/// <summary>
/// The views' templates (Da.Views XAML read as XML: WPF does not run here) against what the code asks
/// for: the timeline list's row template per node kind, the arrows grid's cell template per column, and
/// the cells the grid's data source hands them.
/// </summary>
public class ViewsTests
{
	static XDocument Xaml(string xamlFile)
	{
		var dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "Da.sln"))) dir = Path.GetDirectoryName(dir);
		return XDocument.Load(Path.Combine(dir, "Da.Views", "src", xamlFile));
	}

	static string[] Keys(string xamlFile)
	{
		XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
		return Xaml(xamlFile).Descendants().Select(e => (string)e.Attribute(x + "Key")).Where(k => k != null).ToArray();
	}

	[Fact]
	public void TheTimelineRowsAndTheArrowsGridCellsFindTheirTemplates()
	{
		var rows = Keys("TimelineListTemplates.xaml");
		Assert.All(typeof(TimelineNodeType.Tags).GetFields().Select(f => (int)f.GetValue(null)), tag => Assert.Contains($"SuperListBoxItemTemplate{tag}", rows));

		using var folder = new DaFolder();
		var details = new global::Controls.SuperGridBoxController();
		var view = PipelineTests.ViewState(folder, PipelineTests.Run(folder, Updates.Value.loaded), details).viewModel;
		view.OpenView();
		var cells = Keys("ArrowsDetailTemplates.xaml");
		Assert.All(view.detailColumns, c => Assert.Contains($"SuperGridBoxCellTemplate{c.Item2.cellTemplateId}", cells));
		// Row 1, A1050's arrow: On, then what it moves; toggled, it is off.
		object[] row1() => details.DataSource.GetGridCells(new[] { 1 }, Enumerable.Range(0, view.detailColumns.Length).ToArray()).Select(c => c.content).ToArray();
		Assert.Equal(new object[] { Tuple.Create(1, true), "A1050" }, row1()[..2]);
		view.ToggleArrow(1);
		Assert.Equal(Tuple.Create(1, false), row1()[0]);
	}

	[Fact]
	public void TheNetworkViewIsHandedTheControllerTheFindAndSelectionsDrive()
	{
		// NetworkScreen's NetworkView binds Controller through the Dataset's model binding (VertexHoverDataLookup, the dataset model)
		var view = Xaml("NetworkScreen.xaml").Descendants().Single(e => e.Name.LocalName == "NetworkView");
		var path = ((string)view.Attribute("Controller") ?? "").Replace("{Binding ", "").TrimEnd('}').Split('.');
		Assert.Equal("VertexHoverDataLookup", path[0]);
		using var window = new ShellScreensTests.Window();
		object value = Program.GetDatasetModel.Instance.Invoke(Tuple.Create(window.model, window.Dataset));
		foreach (var name in path.Skip(1)) value = value.GetType().GetProperty(name).GetValue(value);
		Assert.Same(window.Dataset.networkViewState.controller, value);
	}
}
