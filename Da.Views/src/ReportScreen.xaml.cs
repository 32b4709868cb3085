/*
 * Loads the control's markup in its constructor and adds nothing more.
 */
using System.Windows.Controls;

namespace Da.Views
{
    public partial class ReportScreen : UserControl
    {
        public ReportScreen()
        {
            InitializeComponent();
        }
    }
}
