using System.Collections.Generic;

namespace Controls;

/// <summary>
/// The link from a grid controller to the SuperGridBox that shows it. Kept free of WPF types so
/// the controller works without a window.
/// </summary>
internal interface ISuperGridBoxView
{
    ISuperGridBoxDataSource? DataSource { set; }
    void AddColumns(IEnumerable<SuperGridBoxColumn> columns);
    void ClearColumns();
    void Refresh();
}

/// <summary>
/// The view-model side of a SuperGridBox. It keeps the columns and the data source, so they can
/// be set before a grid shows the controller, and hands them to each grid that takes it.
/// </summary>
public class SuperGridBoxController
{
    private readonly List<SuperGridBoxColumn> columns = new List<SuperGridBoxColumn>();
    private ISuperGridBoxDataSource? dataSource;
    private ISuperGridBoxView? gridBox;

    public SuperListBoxController Rows { get; } = new SuperListBoxController();

    /// <summary>
    /// Set by SuperGridBox when it takes or drops this controller. A new grid gets the data
    /// source before the columns, so the columns' first cells come from the current source.
    /// </summary>
    public SuperGridBox? GridBox
    {
        get { return (SuperGridBox?)gridBox; }
        set
        {
            gridBox = value;
            if (value is not null)
            {
                value.ClearColumns();
                value.DataSource = dataSource;
                value.AddColumns(columns);
            }
        }
    }

    public ISuperGridBoxDataSource? DataSource
    {
        get { return dataSource; }
        set
        {
            dataSource = value;
            if (gridBox is not null) gridBox.DataSource = value;
        }
    }

    public void AddColumns(IEnumerable<SuperGridBoxColumn> newColumns)
    {
        var added = new List<SuperGridBoxColumn>(newColumns);
        columns.AddRange(added);
        gridBox?.AddColumns(added);
    }

    public void ClearColumns()
    {
        columns.Clear();
        gridBox?.ClearColumns();
    }

    /// <summary>
    /// Re-fetches the content of the cells on screen; see SuperGridBox.Refresh.
    /// </summary>
    public void Refresh()
    {
        gridBox?.Refresh();
    }
}
