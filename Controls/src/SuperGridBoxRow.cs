using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Controls;

/// <summary>
/// The row element of a SuperGridBox (its row template SuperListBoxItemTemplate0): one content
/// presenter per cell on screen, placed at its column's extent. A cell's look comes from the
/// resource SuperGridBoxCellTemplate{cellTemplateId}; without one the content shows as text.
/// The list box shifts the row for horizontal scrolling, so extents are used as they are.
/// </summary>
public class SuperGridBoxRow : Panel, ISuperGridBoxRow
{
    private readonly Dictionary<int, (ContentPresenter presenter, CoordinateInterval extent)> cells = new Dictionary<int, (ContentPresenter, CoordinateInterval)>();
    private readonly Dictionary<int, DataTemplate> cellTemplatesLookup = new Dictionary<int, DataTemplate>();
    private CoordinateInterval viewport;

    public int RowId { get; set; }

    public void RemoveAllCells()
    {
        Children.Clear();
        cells.Clear();
    }

    /// <summary>
    /// The row reaches to the right end of the viewport, so it covers the list's width however
    /// far it is scrolled.
    /// </summary>
    public void UpdateViewportX(CoordinateInterval viewport)
    {
        this.viewport = viewport;
        InvalidateMeasure();
    }

    public void AddOrUpdateCells(IReadOnlyList<SuperGridRowCellInfo> cellInfos)
    {
        foreach (var info in cellInfos)
        {
            if (cells.TryGetValue(info.colId, out var cell))
            {
                cells[info.colId] = (cell.presenter, info.extent);
            }
            else
            {
                var presenter = new ContentPresenter { ContentTemplate = SuperListBox.FindTemplate(this, cellTemplatesLookup, "SuperGridBoxCellTemplate", info.cellTemplateId) };
                Children.Add(presenter);
                cells.Add(info.colId, (presenter, info.extent));
            }
        }
        InvalidateMeasure();
    }

    /// <summary>
    /// Ids of columns this row holds no cell for are passed over.
    /// </summary>
    public void RemoveCells(IReadOnlyList<int> colIds)
    {
        foreach (var colId in colIds)
        {
            if (cells.Remove(colId, out var cell)) Children.Remove(cell.presenter);
        }
    }

    public void UpdateCellContent(int colId, object? content)
    {
        cells[colId].presenter.Content = content;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        double height = 0;
        foreach (var (presenter, extent) in cells.Values)
        {
            presenter.Measure(new Size(Math.Max(0, extent.Width), availableSize.Height));
            height = Math.Max(height, presenter.DesiredSize.Height);
        }
        return new Size(Math.Max(0, viewport.Finish), double.IsInfinity(availableSize.Height) ? height : availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        foreach (var (presenter, extent) in cells.Values)
        {
            presenter.Arrange(new Rect(extent.Start, 0, Math.Max(0, extent.Width), finalSize.Height));
        }
        return finalSize;
    }
}
