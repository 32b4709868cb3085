/*
 * Lays out a grid whose rows come from an embedded SuperListBox and whose columns are virtualized
 * horizontally: only columns whose computed extent meets the current horizontal viewport get a
 * header Border on the header canvas and cells in each active row. updateColumnHeaders is the
 * central pass. It runs on resize, on horizontal scrolling and on column changes; it recomputes
 * every column's extent from its width, rents or returns pooled headers, and pushes the viewport
 * and the visible-column list into each active row. Rows join and leave through the list box's
 * activation events and are tracked by id. Cell content is pulled from DataSource.GetGridCells
 * only for the row and column ids that have just become visible, or for all visible ones on
 * Refresh.
 */
using Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Controls
{
    /// <summary>
    /// Interaction logic for SuperGridBox.xaml
    /// </summary>
    public partial class SuperGridBox : UserControl, ISuperGridBoxView
    {
        /// <summary>
        /// Caches DataTemplates by header template id so each resource lookup happens once per id;
        /// nothing in this class ever clears it.
        /// </summary>
        private Dictionary<int, DataTemplate> headerTemplatesLookup = new Dictionary<int, DataTemplate>();

        /// <summary>
        /// Reusable id lists, cleared at the start of each use; depending on the method they hold
        /// row ids or column ids, so their contents only mean something within a single method
        /// call.
        /// </summary>
        private List<int> intScratchList = new List<int>();
        private List<int> intScratchList2 = new List<int>();

        /// <summary>
        /// All columns in display order; each Column's Extent is rewritten by updateColumnHeaders
        /// as a running sum of widths.
        /// </summary>
        private List<Column> columns = new List<Column>();

        /// <summary>
        /// Keyed by column id, this holds only the columns currently intersecting the horizontal
        /// viewport, with the header Border shown for each; its keys are the column ids that have
        /// cells in active rows.
        /// </summary>
        private Dictionary<int, (Column column, Border border)> activeColumnHeaderLookup = new Dictionary<int, (Column, Border)>();

        /// <summary>
        /// Hidden header Borders kept for reuse, split by kind as returnColumnHeader decides:
        /// default ones hold a TextBlock child, templated ones a ContentControl. Pooled Borders
        /// remain children of the header canvas.
        /// </summary>
        private Stack<Border> defaultHeaderPool = new Stack<Border>();
        private Stack<Border> templatedHeaderPool = new Stack<Border>();

        /// <summary>
        /// Viewport from the last layout pass; newly activated rows receive it so they line up with
        /// rows already shown.
        /// </summary>
        private CoordinateInterval currentHorizontalViewport;
        /// <summary>
        /// Sum of all column widths from the last layout pass, used as the desired width in
        /// MeasureOverride.
        /// </summary>
        private double currentTotalColumnWidth;

        /// <summary>
        /// When false, value changes of the horizontal scroll bar do not start a layout pass.
        /// </summary>
        bool processScrollBarValueChange = true;

        /// <summary>
        /// Active rows by row id, filled on activation and emptied on deactivation; each stored row
        /// has had its RowId set to its key.
        /// </summary>
        private Dictionary<int, ISuperGridBoxRow> rowsById = new Dictionary<int, ISuperGridBoxRow>();
        /// <summary>
        /// Batch of cell descriptions (column id, cell template id, extent) handed to rows; it is
        /// rebuilt before each use.
        /// </summary>
        private List<SuperGridRowCellInfo> addOrUpdateCellsBuffer = new List<SuperGridRowCellInfo>();

        private ISuperGridBoxDataSource? dataSource;

        /// <summary>
        /// Each change callback below forwards to the instance method of the same name. Defaults:
        /// header height 34, gray header background, black header text, transparent selection
        /// brushes, no external vertical scroll bar, no space reserved for a hidden horizontal bar.
        /// </summary>
        public static readonly DependencyProperty controllerProperty = DependencyProperty.Register("Controller", typeof(SuperGridBoxController), typeof(SuperGridBox), new FrameworkPropertyMetadata(null, onControllerChanged));
        public static readonly DependencyProperty columnHeaderHeightProperty = DependencyProperty.Register("ColumnHeaderHeight", typeof(double), typeof(SuperGridBox), new FrameworkPropertyMetadata((double)34, onColumnHeaderHeightChanged));
        public static readonly DependencyProperty columnHeaderBackgroundProperty = DependencyProperty.Register("ColumnHeaderBackground", typeof(Brush), typeof(SuperGridBox), new FrameworkPropertyMetadata(Brushes.Gray, onColumnHeaderBackgroundChanged));
        public static readonly DependencyProperty columnHeaderForegroundProperty = DependencyProperty.Register("ColumnHeaderForeground", typeof(Brush), typeof(SuperGridBox), new FrameworkPropertyMetadata(Brushes.Black, onColumnHeaderForegroundChanged));
        public static readonly DependencyProperty selectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(SuperGridBox), new FrameworkPropertyMetadata(Brushes.Transparent, onSelectionBrushChanged));
        public static readonly DependencyProperty unfocusedBrushProperty = DependencyProperty.Register("UnfocusedSelectionBrush", typeof(Brush), typeof(SuperGridBox), new FrameworkPropertyMetadata(Brushes.Transparent, onUnfocusedSelectionBrushChanged));
        public static readonly DependencyProperty externalVerticalScrollBarProperty = DependencyProperty.Register("ExternalVerticalScrollBar", typeof(ScrollBar), typeof(SuperGridBox), new FrameworkPropertyMetadata(null, onExternalVerticalScrollBarPropertyChanged));
        public static readonly DependencyProperty reserveSpaceForHorizontalScrollBarProperty = DependencyProperty.Register("ReserveSpaceForHorizontalScrollBar", typeof(bool), typeof(SuperGridBox), new FrameworkPropertyMetadata(false, onReserveSpaceForHorizontalScrollBarPropertyChanged));

        /// <summary>
        /// Handlers are attached after InitializeComponent because HorizontalScrollBar and
        /// RowsListBox only exist once it has run.
        /// </summary>
        public SuperGridBox()
        {
            this.InitializeComponent();

            this.HorizontalScrollBar.ValueChanged += HorizontalScrollBar_ValueChanged;

            this.RowsListBox.InternalRowsActivated += RowsListBox_InternalRowsActivated;
            this.RowsListBox.InternalRowsDeactivated += RowsListBox_InternalRowsDeactivated;
            this.RowsListBox.ViewportTopYChanged += RowsListBox_ViewportTopYChanged;
            this.RowsListBox.ItemExpandedOrCollapsedByUser += RowsListBox_ItemExpandedOrCollapsedByUser;
        }

        public SuperGridBoxController? Controller
        {
            get { return (SuperGridBoxController?)GetValue(controllerProperty); }
            set { SetValue(controllerProperty, value); }
        }
        private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onControllerChanged(args.OldValue as SuperGridBoxController);
        }

        public double ColumnHeaderHeight
        {
            get { return (double)GetValue(columnHeaderHeightProperty); }
            set { SetValue(columnHeaderHeightProperty, value); }
        }
        private static void onColumnHeaderHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onColumnHeaderHeightChanged();
        }

        public Brush ColumnHeaderBackground
        {
            get { return (Brush)GetValue(columnHeaderBackgroundProperty); }
            set { SetValue(columnHeaderBackgroundProperty, value); }
        }
        private static void onColumnHeaderBackgroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onColumnHeaderBackgroundChanged();
        }

        public Brush ColumnHeaderForeground
        {
            get { return (Brush)GetValue(columnHeaderForegroundProperty); }
            set { SetValue(columnHeaderForegroundProperty, value); }
        }
        private static void onColumnHeaderForegroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onColumnHeaderForegroundChanged();
        }

        public Brush? SelectionBrush
        {
            get { return (Brush?)GetValue(selectionBrushProperty); }
            set { SetValue(selectionBrushProperty, value); }
        }
        private static void onSelectionBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onSelectionBrushChanged();
        }

        public Brush? UnfocusedSelectionBrush
        {
            get { return (Brush?)GetValue(unfocusedBrushProperty); }
            set { SetValue(unfocusedBrushProperty, value); }
        }
        private static void onUnfocusedSelectionBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onUnfocusedSelectionBrushChanged();
        }

        public ScrollBar? ExternalVerticalScrollBar
        {
            get { return (ScrollBar?)GetValue(externalVerticalScrollBarProperty); }
            set { SetValue(externalVerticalScrollBarProperty, value); }
        }
        private static void onExternalVerticalScrollBarPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onExternalVerticalScrollBarPropertyChanged();
        }

        public bool ReserveSpaceForHorizontalScrollBar
        {
            get { return (bool)GetValue(reserveSpaceForHorizontalScrollBarProperty); }
            set { SetValue(reserveSpaceForHorizontalScrollBarProperty, value); }
        }
        private static void onReserveSpaceForHorizontalScrollBarPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((SuperGridBox)sender).onReserveSpaceForHorizontalScrollBarPropertyChanged();
        }
                
        public SuperListBox Rows { get { return RowsListBox; } }
                
        /// <summary>
        /// Setting the source fetches nothing by itself; content from a new source appears on the
        /// next Refresh, row activation or layout pass.
        /// </summary>
        public ISuperGridBoxDataSource? DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                onDataSourceChanged();
            }
        }

        public event Action<double>? ViewportTopYChanged;
        public event Action<SuperListBoxItemExpandedOrCollapsedByUserArgs>? ItemsExpandedOrCollapsedByUser;
        /// <summary>
        /// Runs when the list box brings rows into view. The presenter's single visual child is
        /// taken as the row; if it is not found, ApplyTemplate is forced once and the lookup
        /// retried, and presenters still lacking an ISuperGridBoxRow are skipped. Accepted rows are
        /// registered, rebuilt with cells for every visible column, and then filled with content
        /// for just those rows.
        /// </summary>
        private void RowsListBox_InternalRowsActivated(IReadOnlyList<(int, SuperListBox.SuperListBoxItemContentPresenter)> activatedRows)
        {
            intScratchList.Clear();

            foreach (var (rowId, contentPresenter) in activatedRows)
            {
                ISuperGridBoxRow? rowContent = null;

                if (VisualTreeHelper.GetChildrenCount(contentPresenter) == 1)
                {
                    rowContent = VisualTreeHelper.GetChild(contentPresenter, 0) as ISuperGridBoxRow;
                }

                if (rowContent == null)
                {
                    contentPresenter.ApplyTemplate();
                    if (VisualTreeHelper.GetChildrenCount(contentPresenter) == 1)
                    {
                        rowContent = VisualTreeHelper.GetChild(contentPresenter, 0) as ISuperGridBoxRow;
                    }
                }

                if (rowContent != null)
                {
                    intScratchList.Add(rowId);
                    // Dictionary.Add throws if the row id is already active, so a row id has to be
                    // deactivated before it can be activated again.
                    rowsById.Add(rowId, rowContent);
                    rowContent.RowId = rowId;
                }
            }

            addOrUpdateCellsBuffer.Clear();
            intScratchList2.Clear();
            // intScratchList2 collects the visible column ids, for the data source request below.
            foreach (var (colId, (column, colHeaderBorder)) in activeColumnHeaderLookup)
            {
                
                addOrUpdateCellsBuffer.Add(new SuperGridRowCellInfo(colId, column.cellTemplateId, column.Extent));
                intScratchList2.Add(colId);
            }

            foreach (var rowId in intScratchList)
            {
                var rowCell = rowsById[rowId];
                // A reused row may still carry cells from when it was last active, possibly for
                // columns no longer visible, so all of them are dropped first.
                rowCell.RemoveAllCells();
                // The row gets the current horizontal viewport before it receives its cells.
                rowCell.UpdateViewportX(currentHorizontalViewport);
                rowCell.AddOrUpdateCells(addOrUpdateCellsBuffer);
            }

            // Without a data source, new rows keep empty cells; their layout has already been set
            // above.
            if (DataSource == null) return;

            // Requests the cross product of new row ids and visible column ids; the rowsById
            // indexer below throws if a returned cell names a row that is not active.
            var cellsFromSource = DataSource.GetGridCells(intScratchList, intScratchList2);

            foreach (var cell in cellsFromSource)
            {
                rowsById[cell.rowId].UpdateCellContent(cell.colId, cell.content);
            }
        }
        /// <summary>
        /// Only forgets the rows; cells they still hold are cleared by RemoveAllCells if the row is
        /// activated again.
        /// </summary>
        private void RowsListBox_InternalRowsDeactivated(IReadOnlyList<int> deactivatedRows)
        {
            foreach (var rowId in deactivatedRows)
            {
                rowsById.Remove(rowId);
            }
        }

        /// <summary>
        /// Re-reads content for every active row and visible column without changing layout;
        /// returns early when there is no data source.
        /// </summary>
        public void Refresh()
        {
            if (DataSource == null) return;

            intScratchList.Clear();
            foreach (var (rowId, row) in rowsById)
            {
                intScratchList.Add(rowId);
            }

            intScratchList2.Clear();
            foreach (var (colId, (column, colHeaderBorder)) in activeColumnHeaderLookup)
            {
                intScratchList2.Add(colId);
            }

            var cellsFromSource = DataSource.GetGridCells(intScratchList, intScratchList2);

            foreach (var cell in cellsFromSource)
            {
                rowsById[cell.rowId].UpdateCellContent(cell.colId, cell.content);
            }
        }

        /// <summary>
        /// Appends after existing columns. Each starts with an extent of [0, initialWidth]; only
        /// its width matters, because updateColumnHeaders replaces the start with the running total
        /// of the widths before it.
        /// </summary>
        public void AddColumns(IEnumerable<SuperGridBoxColumn> columns)
        {
            foreach (var item in columns)
            {
                this.columns.Add(new Column(item.id, item.headerTemplateId, item.headerToolTipId, item.cellTemplateId, item.label) { Extent = new CoordinateInterval(0, item.initialWidth) });
            }

            updateColumnHeaders();
        }

        /// <summary>
        /// Order matters: rows drop all cells, headers go back to the pools while
        /// activeColumnHeaderLookup still lists them, and only then is the lookup emptied, so the
        /// following layout pass finds no columns to place.
        /// </summary>
        public void ClearColumns()
        {
            columns.Clear();
            foreach (var row in rowsById.Values)
            {
                row.RemoveAllCells();
            }
            foreach (var (col, header) in activeColumnHeaderLookup.Values)
            {
                returnColumnHeader(header);
            }
            activeColumnHeaderLookup.Clear();
            updateColumnHeaders();
        }

        public double ViewportTopY { get { return RowsListBox.ViewportTopY; } }
        public void SetViewportTopY(double viewportTopY)
        {
            RowsListBox.SetViewportTopY(viewportTopY, false);
        }

        /// <summary>
        /// A new size changes the viewport width and may show or hide the horizontal scroll bar, so
        /// the whole header and cell layout is recomputed.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            updateColumnHeaders();
        }

        private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (processScrollBarValueChange)
            {
                updateColumnHeaders();
            }
        }

        /// <summary>
        /// Runs in four steps: lay columns end to end, choose the viewport and scroll bar state,
        /// drop columns that left the viewport, then place or rent headers for visible columns and
        /// fetch content only for the newly visible ones.
        /// </summary>
        private void updateColumnHeaders()
        {
            double currentTotalWidth = 0;

            for (int i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                // Example: widths 100, 150 and 80 give extents [0,100], [100,250] and [250,330],
                // and a total of 330.
                var endX = currentTotalWidth + column.Extent.Width;
                column.Extent = new CoordinateInterval(currentTotalWidth, endX);
                currentTotalWidth = endX;
            }

            // Without an external vertical scroll bar, 18 units of the control's width are not
            // counted as room for columns; ActualWidth 300 gives 282.
            var actualWidthLessScrollBarWidth = ExternalVerticalScrollBar == null ? ActualWidth - 18 : ActualWidth;

            CoordinateInterval viewport;

            // Continuing the example, 330 > 282, so the bar shows with Maximum 330 - 282 = 48;
            // both branches set the same Maximum and differ only in ViewportSize, which is kept at
            // least 1.
            if (currentTotalWidth > actualWidthLessScrollBarWidth)
            {
                if (HorizontalScrollBar.Visibility != Visibility.Visible) HorizontalScrollBar.Visibility = Visibility.Visible;

                if (RowsListBox.IsScrollBarVisible)
                {
                    HorizontalScrollBar.Maximum = currentTotalWidth - actualWidthLessScrollBarWidth;
                    HorizontalScrollBar.ViewportSize = Math.Max(actualWidthLessScrollBarWidth, 1);
                }
                else
                {
                    HorizontalScrollBar.Maximum = currentTotalWidth - actualWidthLessScrollBarWidth;
                    HorizontalScrollBar.ViewportSize = Math.Max(ActualWidth, 1);
                }

                // The viewport spans the full ActualWidth from the scroll offset, so Value 40 with
                // width 300 gives [40, 340].
                viewport = new CoordinateInterval(HorizontalScrollBar.Value, HorizontalScrollBar.Value + ActualWidth);
            }
            else
            {
                // When all columns fit, the bar hides, keeping its layout space only if
                // ReserveSpaceForHorizontalScrollBar is set, and the viewport starts at 0 whatever
                // the bar's last Value was.
                if (HorizontalScrollBar.Visibility == Visibility.Visible) HorizontalScrollBar.Visibility = ReserveSpaceForHorizontalScrollBar ? Visibility.Hidden : Visibility.Collapsed;
                viewport = new CoordinateInterval(0, ActualWidth);
            }

            // The row list box receives the viewport start as its horizontal translation, so rows
            // scroll in step with the headers.
            RowsListBox.SetViewportTranslationX(viewport.Start);

            // Columns that no longer meet the viewport return their header to a pool; ids are
            // gathered first because the dictionary cannot be changed while being enumerated, then
            // removed from the lookup and from every active row.
            intScratchList.Clear();
            foreach (var (colId, (column, border)) in activeColumnHeaderLookup)
            {
                if (!column.Extent.IntersectsWithClosed(viewport))
                {
                    intScratchList.Add(colId);
                    returnColumnHeader(border);
                }
            }
            foreach (var colId in intScratchList)
            {
                activeColumnHeaderLookup.Remove(colId);
            }
            foreach (var (rowId, row) in rowsById)
            {
                row.RemoveCells(intScratchList);
            }

            // From here intScratchList holds only newly visible column ids, while the buffer lists
            // every visible column so rows also get updated extents for cells they already have.
            intScratchList.Clear();
            addOrUpdateCellsBuffer.Clear();
            foreach (var column in columns)
            {
                if (column.Extent.IntersectsWithClosed(viewport))
                {
                    if (activeColumnHeaderLookup.TryGetValue(column.id, out var existingHeader))
                    {
                        var (_, border) = existingHeader;
                        var width = column.Extent.Width;
                        // Headers sit on the canvas relative to the viewport: with viewport start
                        // 40, column [100,250] gets Left 60 and Width 150.
                        var left = column.Extent.Start - viewport.Start;
                        border.Width = width;
                        Canvas.SetLeft(border, left);
                        addOrUpdateCellsBuffer.Add(new SuperGridRowCellInfo(column.id, column.cellTemplateId, column.Extent));
                    }
                    else
                    {
                        // rentColumnHeader returns a Border that is already on the canvas and
                        // visible; only its size and position are set here.
                        var header = rentColumnHeader(column);
                        header.Width = column.Extent.Width;
                        Canvas.SetLeft(header, column.Extent.Start - viewport.Start);
                        activeColumnHeaderLookup.Add(column.id, (column, header));
                        intScratchList.Add(column.id);
                        addOrUpdateCellsBuffer.Add(new SuperGridRowCellInfo(column.id, column.cellTemplateId, column.Extent));
                    }
                }
            }

            // Each active row gets the new viewport and the full visible-column list, while
            // intScratchList2 collects the row ids for the fetch.
            intScratchList2.Clear();
            foreach (var (rowId, row) in rowsById)
            {
                row.UpdateViewportX(viewport);
                row.AddOrUpdateCells(addOrUpdateCellsBuffer);

                intScratchList2.Add(rowId);
            }

            if (DataSource != null)
            {
                // Only newly visible columns are requested, for all active rows, as columns
                // already shown keep their content; when none became visible the request carries
                // an empty column list.
                var newCells = DataSource.GetGridCells(intScratchList2, intScratchList);

                foreach (var cell in newCells)
                {
                    rowsById[cell.rowId].UpdateCellContent(cell.colId, cell.content);
                }
            }

            // Stored after every row is updated, for rows activated later and for MeasureOverride.
            currentHorizontalViewport = viewport;
            currentTotalColumnWidth = currentTotalWidth;
        }
        /// <summary>
        /// Switches between Hidden and Collapsed only while the bar is not shown; a Visible bar is
        /// left alone and the setting applies the next time a layout pass hides it.
        /// </summary>
        private void onReserveSpaceForHorizontalScrollBarPropertyChanged()
        {
            if (HorizontalScrollBar.Visibility == Visibility.Collapsed)
            {
                if (ReserveSpaceForHorizontalScrollBar)
                {
                    HorizontalScrollBar.Visibility = Visibility.Hidden;
                }
            }
            else if (HorizontalScrollBar.Visibility == Visibility.Hidden && !ReserveSpaceForHorizontalScrollBar)
            {
                HorizontalScrollBar.Visibility = Visibility.Collapsed;
            }
        }

        private void onColumnHeaderHeightChanged()
        {
            ColumnHeaderCanvas.Height = ColumnHeaderHeight;
        }

        /// <summary>
        /// Visible headers and pooled default headers get the brush, so a default header rented
        /// later already has it; the templated pool is not visited.
        /// </summary>
        private void onColumnHeaderBackgroundChanged()
        {
            foreach (var (key, (column, border)) in activeColumnHeaderLookup)
            {
                border.Background = this.ColumnHeaderBackground;
            }

            foreach (var item in defaultHeaderPool)
            {
                item.Background = this.ColumnHeaderBackground;
            }
        }

        /// <summary>
        /// Only headers whose child is a TextBlock, that is default headers, get the new text
        /// brush.
        /// </summary>
        private void onColumnHeaderForegroundChanged()
        {
            foreach (var (key, (column, border)) in activeColumnHeaderLookup)
            {
                var textBlock = border.Child as TextBlock;
                if (textBlock != null)
                {
                    textBlock.Foreground = this.ColumnHeaderForeground;
                }
            }

            foreach (var item in defaultHeaderPool)
            {
                var textBlock = item.Child as TextBlock;
                if (textBlock != null)
                {
                    textBlock.Foreground = this.ColumnHeaderForeground;
                }
            }
        }

        private void onSelectionBrushChanged()
        {
            Rows.SelectionBrush = this.SelectionBrush;
        }

        private void onUnfocusedSelectionBrushChanged()
        {
            Rows.UnfocusedSelectionBrush = this.UnfocusedSelectionBrush;
        }

        private void onExternalVerticalScrollBarPropertyChanged()
        {
            RowsListBox.ExternalScrollBar = this.ExternalVerticalScrollBar;
        }

        /// <summary>
        /// Returns a visible header Border for the column, reused from the matching pool when
        /// possible. New Borders are added to the header canvas and stay there, since returning one
        /// only hides it. The tooltip resource key is "SuperGridBoxHeaderToolTip" followed by the
        /// id; if no ToolTip is found the header has none.
        /// </summary>
        private Border rentColumnHeader(Column col)
        {
            ToolTip? tooltip = null;
            if (col.headerToolTipId != null)
            {
                var toolTipKey = $"SuperGridBoxHeaderToolTip{col.headerToolTipId}";
                tooltip = TryFindResource(toolTipKey) as ToolTip;
            }

            if (col.headerTemplateId == null)
            {
                // A pooled default Border only needs a new label, tooltip and visibility; its
                // brushes are kept current by the brush change handlers.
                if (defaultHeaderPool.Count > 0)
                {
                    var b = defaultHeaderPool.Pop();
                    ((TextBlock)b.Child).Text = col.label;
                    b.ToolTip = tooltip;
                    b.Visibility = Visibility.Visible;
                    return b;
                }
                else
                {
                    // Height is the canvas height less 1, matched by the top margin of 1; a
                    // 34-high canvas gives 33. ColumnHeaderCanvas_SizeChanged keeps this rule.
                    Border styledBorder = new Border
                    {
                        Height = Math.Max(0, ColumnHeaderCanvas.ActualHeight - 1),
                        Margin = new Thickness(0, 1, 0, 0),
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        BorderBrush = Brushes.White,
                        Background = ColumnHeaderBackground,
                        Padding = new Thickness(4, 1, 2, 1),
                    };

                    TextBlock text = new TextBlock
                    {
                        Foreground = ColumnHeaderForeground,
                        Text = col.label,

                        TextWrapping = TextWrapping.WrapWithOverflow,
                        TextTrimming = TextTrimming.None,
                        LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                        LineHeight = 13,

                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                    };
                    styledBorder.Child = text;
                    styledBorder.ToolTip = tooltip;

                    ColumnHeaderCanvas.Children.Add(styledBorder);
                    return styledBorder;
                }
            }
            else
            {
                // Template ids resolve to resources named "SuperGridBoxHeaderTemplate" followed by
                // the id; unlike a missing tooltip, a missing template throws.
                if (headerTemplatesLookup.TryGetValue(col.headerTemplateId.Value, out var template) == false)
                {
                    var headerTemplateKey = $"SuperGridBoxHeaderTemplate{col.headerTemplateId}";
                    template = TryFindResource(headerTemplateKey) as DataTemplate;
                    if (template == null) throw new Exception($"couldn't find a resource with key {$"SuperGridBoxHeaderTemplate{col.headerTemplateId}"}");
                    headerTemplatesLookup.Add(col.headerTemplateId.Value, template);
                }
                if (templatedHeaderPool.Count > 0)
                {
                    var border = templatedHeaderPool.Pop();
                    border.ToolTip = tooltip;
                    var contentElement = (ContentControl)border.Child;
                    // A pooled templated Border may have served a column with a different
                    // template, so both template and content are reassigned; the Column record
                    // itself is the content.
                    contentElement.ContentTemplate = template;
                    contentElement.Content = col;
                    border.Visibility = Visibility.Visible;
                    return border;
                }
                else
                {
                    Border styledBorder = new Border
                    {
                        Height = Math.Max(0, ColumnHeaderCanvas.ActualHeight - 1),
                        Margin = new Thickness(0, 1, 0, 0),
                        BorderThickness = new Thickness(1, 0, 1, 0),
                        BorderBrush = Brushes.White,
                        Background = ColumnHeaderBackground,
                    };
                    styledBorder.Child = new ContentControl { Content = col, ContentTemplate = template };
                    styledBorder.ToolTip = tooltip;

                    ColumnHeaderCanvas.Children.Add(styledBorder);
                    return styledBorder;
                }
            }
        }

        /// <summary>
        /// Applies the same height rule as rentColumnHeader to every canvas child, hidden pooled
        /// headers included, so reused headers already have the right height.
        /// </summary>
        private void ColumnHeaderCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged)
            {
                foreach (var child in ColumnHeaderCanvas.Children)
                {
                    var childAsElement = child as FrameworkElement;
                    if (childAsElement != null)
                    {
                        childAsElement.Height = Math.Max(0, e.NewSize.Height - 1);
                    }
                }
            }
        }

        /// <summary>
        /// The pool is picked by child type: a ContentControl child marks a templated header, any
        /// other child a default one. Hidden keeps the Border on the canvas for reuse.
        /// </summary>
        private void returnColumnHeader(Border header)
        {
            header.Visibility = Visibility.Hidden;
            if (header.Child is ContentControl)
            {
                templatedHeaderPool.Push(header);
            }
            else
            {
                defaultHeaderPool.Push(header);
            }
        }

        /// <summary>
        /// Desired width is the total column width plus 18 when there is no external vertical bar,
        /// clamped to the constraint; columns totalling 330 under a 1000-wide constraint give 348.
        /// Height comes from measuring the first visual child.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double desiredWidth = currentTotalColumnWidth + (ExternalVerticalScrollBar == null ? 18 : 0);
            if (VisualChildrenCount > 0)
            {
                var child = GetVisualChild(0) as UIElement;
                if (child != null)
                {
                    child.Measure(constraint);
                    return new Size(Math.Min(constraint.Width, desiredWidth), Math.Min(constraint.Height, child.DesiredSize.Height));
                }
            }
            return new Size(0, 0);
        }

        private void onDataSourceChanged()
        {
        }

        /// <summary>
        /// Keeps a two-way link: the old controller's Rows is detached and its GridBox cleared
        /// before the new controller's Rows is handed to the list box and its GridBox set to this
        /// grid.
        /// </summary>
        private void onControllerChanged(SuperGridBoxController? oldController)
        {
            if (oldController is not null)
            {
                oldController.Rows.DetachController();
                oldController.GridBox = null;
            }

            var controller = Controller;
            if (controller is not null)
            {
                RowsListBox.Controller = controller.Rows;
                controller.GridBox = this;
            }
        }

        private void ColumnHeaderCanvas_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Re-raises the inner list box's vertical scroll position so callers can follow this grid.
        /// </summary>
        private void RowsListBox_ViewportTopYChanged(double viewportTopY)
        {
            ViewportTopYChanged?.Invoke(viewportTopY);
        }

        private void RowsListBox_ItemExpandedOrCollapsedByUser(SuperListBoxItemExpandedOrCollapsedByUserArgs args)
        {
            ItemsExpandedOrCollapsedByUser?.Invoke(args);
        }

        /// <summary>
        /// Extent is a mutable field beside the positional members; layout passes overwrite its
        /// start and keep its width.
        /// </summary>
        private record Column(int id, int? headerTemplateId, int? headerToolTipId, int cellTemplateId, string label)
        {
            public CoordinateInterval Extent;
        }
    }
}
