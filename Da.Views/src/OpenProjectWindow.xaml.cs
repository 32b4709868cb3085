using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Da.Views
{
    /// <summary>
    /// The open-schedules dialog: the .xer files and folders of an analysis set, the stored sets,
    /// the encoding and the load, bound by name to DatasetManagement's model (OpenProjectModule).
    /// </summary>
    public partial class OpenProjectWindow : Window
    {
        public OpenProjectWindow()
        {
            InitializeComponent();
        }

        /// <summary>Files and folders dropped on the window go to the DropFiles command.</summary>
        void onDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths
                && DataContext != null
                && TypeDescriptor.GetProperties(DataContext)["DropFiles"]?.GetValue(DataContext) is ICommand dropFiles
                && dropFiles.CanExecute(paths))
                dropFiles.Execute(paths);
        }
    }
}
