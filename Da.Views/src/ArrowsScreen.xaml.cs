using System.Windows.Controls;

namespace Da.Views
{
    public partial class ArrowsScreen : UserControl
    {
        public ArrowsScreen()
        {
            InitializeComponent();
        }
    }
}
