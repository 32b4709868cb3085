using System.Collections.Generic;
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
            DataContextChanged += onDataContextChanged;
        }

        /// <summary>The open side tool windows, by the model property that holds their view model.</summary>
        readonly Dictionary<string, Window> toolWindows = new Dictionary<string, Window>();

        /// <summary>The side tools: the model property of each tool's view model, and the command that closes it.</summary>
        static readonly (string vm, string close)[] tools = { ("ExportXerCatalogVM", "CloseExportXerCatalogDialog"), ("ScheduleMergeVM", "CloseScheduleMergeDialog") };

        void onDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyPropertyChanged old)
                old.PropertyChanged -= onModelChanged;
            if (e.NewValue is INotifyPropertyChanged model)
                model.PropertyChanged += onModelChanged;
            foreach (var tool in tools)
                showOrCloseTool(tool);
        }

        void onModelChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var tool in tools)
            {
                if (e.PropertyName == tool.vm)
                    Dispatcher.Invoke(() => showOrCloseTool(tool));
            }
        }

        object property(string name) => DataContext == null ? null : TypeDescriptor.GetProperties(DataContext)[name]?.GetValue(DataContext);

        /// <summary>
        /// Opens a tool's window (beside this one, so the encoding here stays at hand) when the
        /// model has its view model, and closes it when the model drops it. Closing the window
        /// asks the model, which keeps a busy tool open.
        /// </summary>
        void showOrCloseTool((string vm, string close) tool)
        {
            object vm = property(tool.vm);
            Window window;
            toolWindows.TryGetValue(tool.vm, out window);
            if (vm != null && window == null)
            {
                window = tool.vm == "ExportXerCatalogVM" ? new XerCatalogWindow() : new ScheduleMergeWindow();
                window.DataContext = vm;
                window.Owner = this;
                window.Closing += (s, e) =>
                {
                    if (!toolWindows.ContainsKey(tool.vm))
                        return;
                    e.Cancel = true;
                    if (property(tool.close) is ICommand close && close.CanExecute(null))
                        close.Execute(null);
                };
                toolWindows[tool.vm] = window;
                window.Show();
            }
            else if (vm == null && window != null)
            {
                toolWindows.Remove(tool.vm);
                window.Close();
            }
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
