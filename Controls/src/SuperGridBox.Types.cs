using System;
using System.Collections.Generic;

namespace Controls;

/// <summary>
/// A column as callers describe it. The grid copies these values into its own column record, so
/// changing one after AddColumns has no effect on a grid that already shows it.
/// </summary>
public record SuperGridBoxColumn(int id, string label, int? headerTemplateId, int? headerToolTipId, int cellTemplateId, double initialWidth);

/// <summary>
/// A column of check boxes. valueId names the value the boxes show and color is the box colour as
/// (r, g, b); both are read by the cell template.
/// </summary>
public record CheckBoxSuperGridBoxColumn(int id, string label, int? headerTemplateId, int? headerToolTipId, int cellTemplateId, double initialWidth)
    : SuperGridBoxColumn(id, label, headerTemplateId, headerToolTipId, cellTemplateId, initialWidth)
{
    public Guid valueId;
    public (int, int, int) color;
}

/// <summary>
/// The content of one cell, returned by ISuperGridBoxDataSource.GetGridCells.
/// </summary>
public record struct SuperGridBoxCell(int rowId, int colId, object? content);

/// <summary>
/// What a row needs to place one cell: the column, its cell template id and its extent.
/// </summary>
public record struct SuperGridRowCellInfo(int colId, int cellTemplateId, CoordinateInterval extent);

public interface ISuperGridBoxDataSource                                    // supplies cell contents on demand
{
    /// <summary>
    /// Returns a cell for every row and column pair asked for that has content. The grid looks
    /// each cell's rowId up among its active rows, so no other row may be returned.
    /// </summary>
    IEnumerable<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rowIds, IReadOnlyList<int> colIds);
}

/// <summary>
/// Implemented by the root element of a grid row's template. The grid keeps the row's cells in
/// step with the columns on screen.
/// </summary>
public interface ISuperGridBoxRow
{
    int RowId { set; }

    void RemoveAllCells();
    void UpdateViewportX(CoordinateInterval viewport);
    void AddOrUpdateCells(IReadOnlyList<SuperGridRowCellInfo> cells);
    void RemoveCells(IReadOnlyList<int> colIds);
    void UpdateCellContent(int colId, object? content);
}
