using System;
using System.Windows;

namespace Da
{
    /// <summary>
    /// The program's one start: the command line (--analyze, --help) when the arguments ask for it,
    /// else the main window on the Elmish loop (Program.run), whose licence check runs once the
    /// window is loaded.
    /// </summary>
    public sealed class App : Application
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (Headless.isHeadless(args))
                return Headless.run(args);
            var app = new App();
            var window = new Views.MainWindow();
            Program.run(window, new Program.Services(Core.BasicAnalysis.getService()));
            return app.Run(window);
        }
    }
}
