using System.Windows;

namespace Da.Views
{
    /// <summary>The XER catalog tool, bound by name to XerCatalog.ExportXerCatalogVM.</summary>
    public partial class XerCatalogWindow : Window
    {
        public XerCatalogWindow()
        {
            InitializeComponent();
        }
    }
}
