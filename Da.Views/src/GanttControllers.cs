using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Controls;
using Da.Shared;

namespace Da.Views
{
    // Stand-ins for the Gantt chart's controllers. The chart's drawing (bars, links, lanes) is a
    // renderer that is not rebuilt here: these controllers keep what the program reads and writes
    // (rows, selection, highlight, focus, viewport) and show the rows as a plain list, through a
    // SuperListBoxController that any SuperListBox can show.

    /// <summary>How the chart brings a bar into view.</summary>
    public enum BarFocusBehavior
    {
        FocusOnBar
    }

    /// <summary>A request to bring a row's bar into view.</summary>
    public sealed class BarFocusArgs
    {
        public BarFocusArgs(int rowId, BarFocusBehavior behavior)
        {
            this.rowId = rowId;
            this.behavior = behavior;
        }

        public int rowId { get; }
        public BarFocusBehavior behavior { get; }
    }

    /// <summary>
    /// What a Gantt session shows: the repository its rows come from, and the span (minutes from
    /// the dataset's base date) its current instant may move in.
    /// </summary>
    public readonly struct GanttControlSessionParams
    {
        public GanttControlSessionParams(IGanttDataRepository repository, CoordinateInterval currentInstantBounds)
        {
            this.repository = repository;
            this.currentInstantBounds = currentInstantBounds;
        }

        public IGanttDataRepository repository { get; }
        public CoordinateInterval currentInstantBounds { get; }
    }

    /// <summary>
    /// Stands in for the Gantt screen's chart controller (the chart's renderer is not rebuilt): it
    /// keeps the rows in display order with their tree, the selected, highlighted and focused row,
    /// and shows the rows as a plain list (Rows), each with its label from the session's
    /// repository. A user's selection in the list raises SelectedRowChanged.
    /// </summary>
    public class GanttController
    {
        readonly HashSet<int> parentRowIds = new HashSet<int>();
        readonly HashSet<int> collapsedRowIds = new HashSet<int>();
        readonly List<int> orderedIds = new List<int>();

        public GanttController()
        {
            Rows.SelectionChanged += source =>
            {
                if (source == SuperListBoxInteractionSource.User) SelectedRowChanged?.Invoke(Rows.SelectedId);
            };
        }

        /// <summary>The rows as a plain list.</summary>
        public SuperListBoxController Rows { get; } = new SuperListBoxController();

        public GanttControlSessionParams? SessionParams { get; set; }

        public int? HighlightedRow { get; private set; }

        public int? FocusedRow { get; private set; }

        public event Action<int?> SelectedRowChanged;

        /// <summary>
        /// Shows these rows, in this order, each under its parent (-1: a top row); the collapsed
        /// ones hide their children. The selection stays on its row if the row is still there.
        /// </summary>
        public void SetRows(IReadOnlyList<int> rowIds, IReadOnlyList<int> parents, IEnumerable<int> collapsed)
        {
            var selected = Rows.SelectedId;
            var repository = SessionParams.Value.repository;
            parentRowIds.Clear();
            collapsedRowIds.Clear();
            collapsedRowIds.UnionWith(collapsed);
            var items = new List<SuperListBoxItem>(rowIds.Count);
            for (int i = 0; i < rowIds.Count; i++)
            {
                int? parent = parents[i] < 0 ? null : parents[i];
                if (parent is int p) parentRowIds.Add(p);
                items.Add(new SuperListBoxItem(rowIds[i], repository.GetRowLabel(rowIds[i]), parent, 0, true, false, false, collapsedRowIds.Contains(rowIds[i])));
            }
            Rows.Clear();
            Rows.AddRange(items);
            if (selected is int row && rowIds.Contains(row)) Rows.Select(row, SuperListBoxSelectionOffsetMode.KeepOffset, false);
        }

        /// <summary>The rows shown, in display order (collapsed rows' children left out).</summary>
        public IReadOnlyList<int> VisibleRowIds
        {
            get
            {
                orderedIds.Clear();
                Rows.CollectOrderedIds(orderedIds);
                return orderedIds.ToArray();
            }
        }

        public bool HasChildren(int rowId) => parentRowIds.Contains(rowId);

        public void SelectRow(int? rowId, SuperListBoxSelectionOffsetMode offsetMode, bool raiseSelectedRowChanged)
        {
            Rows.Select(rowId, offsetMode, false);
            if (raiseSelectedRowChanged) SelectedRowChanged?.Invoke(rowId);
        }

        /// <summary>
        /// The shown rows below the row, nearest first. SkipParentsWithVisibleChildren passes over
        /// expanded parents; every Gantt row is selectable, so the selectable mode keeps them all.
        /// </summary>
        public IEnumerable<int> GetRowIdsDownwardAfter(int rowId, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
        {
            var ids = VisibleRowIds;
            return ids.Skip(indexOf(ids, rowId) + 1).Where(id => keeps(id, treeMode));
        }

        /// <summary>The shown rows above the row, nearest first (see GetRowIdsDownwardAfter).</summary>
        public IEnumerable<int> GetRowIdsUpwardBefore(int rowId, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
        {
            var ids = VisibleRowIds;
            return ids.Take(Math.Max(indexOf(ids, rowId), 0)).Reverse().Where(id => keeps(id, treeMode));
        }

        int indexOf(IReadOnlyList<int> ids, int rowId)
        {
            for (int i = 0; i < ids.Count; i++)
                if (ids[i] == rowId) return i;
            return ids.Count;
        }

        bool keeps(int rowId, SuperListBoxTreeMode treeMode) =>
            treeMode != SuperListBoxTreeMode.SkipParentsWithVisibleChildren || !parentRowIds.Contains(rowId) || collapsedRowIds.Contains(rowId);

        public void ScrollToTop() => Rows.ScrollToTop();

        public void ScrollToBottom() => Rows.ScrollToBottom();

        /// <summary>Marks a row (null: none); the chart draws it at once or on its next frame.</summary>
        public void SetHighlightedRow(int? rowId, bool immediately)
        {
            HighlightedRow = rowId;
        }

        /// <summary>Brings the row's bar into view: the list selects nothing, it keeps the row to show.</summary>
        public void FocusOnBar(BarFocusArgs args)
        {
            FocusedRow = args.rowId;
        }
    }

    /// <summary>
    /// Stands in for the slim Gantt beside the relationships tables (its renderer is not rebuilt):
    /// the rows of the selected activity's links in the tables' order and the viewport they share.
    /// </summary>
    public class GanttSlimController
    {
        readonly List<int> rowIds = new List<int>();

        /// <summary>The Gantt rows shown; a complemented id (~row) is a further link to the row above's activity.</summary>
        public IReadOnlyList<int> RowIds => rowIds;

        public double ViewportTopY { get; private set; }

        public void ClearRows() => rowIds.Clear();

        public void AddRows(IEnumerable<int> rows) => rowIds.AddRange(rows);

        public void SetViewportTopY(double viewportTopY) => ViewportTopY = viewportTopY;
    }

    /// <summary>
    /// A row of the arrows screen's Gantt: its id, its parent (null: a top row), its label, whether it
    /// starts collapsed and, for a driving path's row, the path's index.
    /// </summary>
    public sealed class GanttControl2RowParams
    {
        public GanttControl2RowParams(int rowId, int? parentRowId, string label, bool isCollapsed, int? pathIdx = null)
        {
            this.rowId = rowId;
            this.parentRowId = parentRowId;
            this.label = label;
            this.isCollapsed = isCollapsed;
            this.pathIdx = pathIdx;
        }

        public int rowId { get; }
        public int? parentRowId { get; }
        public string label { get; }
        public bool isCollapsed { get; }
        public int? pathIdx { get; }
    }

    /// <summary>
    /// Stands in for the arrows screen's Gantt chart controller (its renderer is not rebuilt): the
    /// rows, shown as a plain list; a user's selection raises SelectionChanged with the row.
    /// </summary>
    public class GanttController2
    {
        readonly HashSet<int> rowIds = new HashSet<int>();
        readonly List<int> orderedIds = new List<int>();

        public GanttController2()
        {
            Rows.SelectionChanged += source => SelectionChanged?.Invoke((Rows.SelectedId, source));
        }

        public SuperListBoxController Rows { get; } = new SuperListBoxController();

        public event Action<ValueTuple<int?, SuperListBoxInteractionSource>> SelectionChanged;

        public void SetRows(IEnumerable<GanttControl2RowParams> rows)
        {
            rowIds.Clear();
            Rows.Clear();
            Rows.AddRange(rows.Select(r =>
            {
                rowIds.Add(r.rowId);
                // A path's row is shown by template 1 (its label and the path's commands), the others as their label.
                return r.pathIdx.HasValue ? new SuperListBoxItem(r.rowId, r, r.parentRowId, 1, true, false, false, r.isCollapsed)
                    : new SuperListBoxItem(r.rowId, r.label, r.parentRowId, 0, true, false, false, r.isCollapsed);
            }).ToList());
        }

        public bool HasRow(int rowId) => rowIds.Contains(rowId);

        /// <summary>Whether the row is shown: it is there and no collapsed row hides it.</summary>
        public bool IsRowVisible(int rowId)
        {
            orderedIds.Clear();
            Rows.CollectOrderedIds(orderedIds);
            return orderedIds.Contains(rowId);
        }
    }

    /// <summary>
    /// A command from two functions; WPF asks it again whenever its CommandManager suggests
    /// (focus or input changed).
    /// </summary>
    public class CommandManagerCommand : ICommand
    {
        readonly Func<object, bool> canExecute;
        readonly Action<object> execute;

        public CommandManagerCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }

    /// <summary>Base of the details panes' controllers: the panes bind to their values by name.</summary>
    public abstract class DetailsController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void changed(params string[] names)
        {
            foreach (var name in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The schedule details pane: the schedule at the Gantt's instant and its trends (null: no dataset).</summary>
    public class ScheduleDetailsController : DetailsController
    {
        public ScheduleInfoValues Values { get; private set; }
        public ScheduleInfoTrends Trends { get; private set; }

        public void Update(ScheduleInfoValues values, ScheduleInfoTrends trends)
        {
            (Values, Trends) = (values, trends);
            changed(nameof(Values), nameof(Trends));
        }
    }

    /// <summary>The selected activity's details pane (null: no activity selected).</summary>
    public class SelectedActivityDetailsController : DetailsController
    {
        public SelectedActivityInfoValues Values { get; private set; }
        public SelectedActivityInfoTrends Trends { get; private set; }

        public void Update(SelectedActivityInfoValues values, SelectedActivityInfoTrends trends)
        {
            (Values, Trends) = (values, trends);
            changed(nameof(Values), nameof(Trends));
        }
    }

    /// <summary>The selected WBS node's details pane (null: no node selected).</summary>
    public class SelectedWbsNodeDetailsController : DetailsController
    {
        public SelectedWbsNodeInfoValues Values { get; private set; }

        public void Update(SelectedWbsNodeInfoValues values)
        {
            Values = values;
            changed(nameof(Values));
        }
    }
}
