/*
 * A user control whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace Da.Views
{
    public partial class NetworkScreen : UserControl
    {
        public NetworkScreen()
        {
            InitializeComponent();
        }
    }
}
