using System.Windows;

namespace Da.Views
{
    /// <summary>The schedule merge tool, bound by name to DatasetManagement.ScheduleMergeVM.</summary>
    public partial class ScheduleMergeWindow : Window
    {
        public ScheduleMergeWindow()
        {
            InitializeComponent();
        }
    }
}
