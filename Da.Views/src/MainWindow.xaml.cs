using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Da.Views
{
    /// <summary>
    /// The main window: the timeline pane, the four screens (report, arrows analysis, network,
    /// Gantt) and the modals, bound by name to the program's model (Program.bindings).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += onLoaded;
            arrowsGantt.ItemExpandedOrCollapsedByUser += onArrowsGanttRowsExpandedOrCollapsed;
        }

        /// <summary>The arrows Gantt's rows folded or unfolded by the user go to the Dataset's ArrowsAnalysisTableRowExpandedCollapsedCommand.</summary>
        void onArrowsGanttRowsExpandedOrCollapsed(Controls.SuperListBoxItemExpandedOrCollapsedByUserArgs args)
        {
            var dataset = DataContext == null ? null : TypeDescriptor.GetProperties(DataContext)["Dataset"]?.GetValue(DataContext);
            if (dataset != null && TypeDescriptor.GetProperties(dataset)["ArrowsAnalysisTableRowExpandedCollapsedCommand"]?.GetValue(dataset) is ICommand rows)
                rows.Execute(args);
        }

        /// <summary>The model's WindowLoadedCommand runs once the window is shown (the licence check).</summary>
        void onLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && TypeDescriptor.GetProperties(DataContext)["WindowLoadedCommand"]?.GetValue(DataContext) is ICommand loaded
                && loaded.CanExecute(null))
                loaded.Execute(null);
        }
    }

    /// <summary>Whether the screen (Da.Shared.Screen) has the tag a panel stands for.</summary>
    public sealed class ScreenIs : IMultiValueConverter
    {
        public static ScreenIs Instance { get; } = new ScreenIs();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values[0] is Da.Shared.Screen screen && values[1] is string tag && screen.Tag.ToString(CultureInfo.InvariantCulture) == tag;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
