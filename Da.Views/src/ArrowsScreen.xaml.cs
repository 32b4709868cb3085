using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Controls;
using Da.Shared;

namespace Da.Views
{
    public partial class ArrowsScreen : UserControl
    {
        public ArrowsScreen()
        {
            InitializeComponent();
            MouseDoubleClick += onDoubleClick;
        }

        /// <summary>
        /// A double click on an arrow's row of the detail grid runs the Dataset's
        /// ArrowsAnalysisArrowClickedCommand on that arrow: the left button toggles it, the right
        /// one its connected arrows too.
        /// </summary>
        void onDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            while (element != null && element is not SuperGridBox)
            {
                if (element is System.Windows.Controls.Primitives.ButtonBase) return; // the On check box toggles by its own click
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            var clicked = DataContext == null ? null : TypeDescriptor.GetProperties(DataContext)["ArrowsAnalysisArrowClickedCommand"]?.GetValue(DataContext) as ICommand;
            if ((element as SuperGridBox)?.Controller?.Rows.SelectedId is int arrow && clicked != null)
                clicked.Execute(new ArrowClickedArgs(e.ChangedButton == MouseButton.Right ? ArrowClickType.RclArrowPositions : ArrowClickType.LclArrowPositions, arrow));
        }
    }
}
