/*
 * Runs a two-step tool: step 2 scans a folder of .xer files for milestones into a table, and step
 * 3 writes an Excel workbook with the dates of the chosen activities for each project. proceed
 * starts a cancellable session, runs the work on a worker thread, and applies the result in a
 * continuation on the scheduler it captured; finished and done then update the messages, the busy
 * state and the commands. The worker-side reporters add file counts to a shared FSharpRef under a
 * lock and scale them to a percentage, which CatalogProgress forwards to the view model. Every
 * command raises CanExecuteChanged from the single commandsChanged event, and all but
 * CancelCommand depend on the busy flag. exportCatalogWorkbook writes two header rows, then one
 * row for each project, with files sorted by path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Controls;
using Drarotro.Cs;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using static Drarotro.XerCatalogParser;

namespace Da
{
    // The XER catalog tool's state, its steps, its commands and the workbook it writes
    // (XerCatalog.cs holds the scans and the notifications).
    public static partial class XerCatalog
    {
        /// <summary>Counts the files a worker has read and reports the scan's share of the progress (up to 90%).</summary>
        internal static void reportMilestoneProgress(IProgress<int> progress, string[] files, double totalFiles, FSharpRef<int> filesProcessed, int count)
        {
            // Several workers can report at once on the same FSharpRef, so the add and the read
            // happen under one lock; each report then sees a total that includes its own files.
            int processed;
            lock (filesProcessed)
            {
                filesProcessed.contents += count;
                processed = filesProcessed.contents;
            }
            // The cast truncates. With totalFiles 40 and 20 processed, 90.0 * 20 / 40 = 45, so 45%
            // is reported.
            progress.Report((int)(90.0 * processed / totalFiles));
        }

        /// <summary>As reportMilestoneProgress, up to 80%: the workbook takes the rest.</summary>
        internal static void reportCatalogProgress(IProgress<int> progress, string[] files, double totalFiles, FSharpRef<int> filesProcessed, int count)
        {
            int processed;
            lock (filesProcessed)
            {
                filesProcessed.contents += count;
                processed = filesProcessed.contents;
            }
            // With 20 of 40 files read this reports 80.0 * 20 / 40 = 40%.
            progress.Report((int)(80.0 * processed / totalFiles));
        }

        /// <summary>Progress reported straight to the tool, on the reporting thread.</summary>
        internal sealed class CatalogProgress : IProgress<int>
        {
            internal readonly ExportXerCatalogVM vm;

            internal CatalogProgress(ExportXerCatalogVM vm)
            {
                this.vm = vm;
            }

            /// <summary>
            /// No synchronization context is captured here (unlike Progress&lt;T&gt;), so
            /// updatePercentComplete runs on the thread that calls Report.
            /// </summary>
            public void Report(int percent) => vm.updatePercentComplete(percent);
        }

        /// <summary>The milestones table's cells: ID, name and the number of projects, by the sorted list's entry.</summary>
        internal sealed class MilestoneTableDataSource : ISuperGridBoxDataSource
        {
            internal readonly ActivityStringsSortedList sortedStringsList;

            internal MilestoneTableDataSource(ActivityStringsSortedList sortedStringsList)
            {
                this.sortedStringsList = sortedStringsList;
            }

            /// <summary>
            /// Cells are produced lazily, only for the requested rows and columns, and the row id
            /// is used as the index into the sorted list. Column ids other than 0 to 2 produce no
            /// cell.
            /// </summary>
            public IEnumerable<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rowIds, IReadOnlyList<int> colIds)
            {
                foreach (int row in rowIds)
                {
                    foreach (int col in colIds)
                    {
                        switch (col)
                        {
                            case 0: yield return new SuperGridBoxCell(row, col, sortedStringsList.ActivityId(row)); break;
                            case 1: yield return new SuperGridBoxCell(row, col, sortedStringsList.Name(row)); break;
                            // "N0" groups thousands with no decimals in the current culture, e.g.
                            // 1234 becomes "1,234".
                            case 2: yield return new SuperGridBoxCell(row, col, sortedStringsList.NumProjects(row).ToString("N0")); break;
                        }
                    }
                }
            }
        }

        public partial class ExportXerCatalogVM
        {
            /// <summary>
            /// This is the event that every command's CanExecuteChanged is bound to, so one Trigger
            /// makes the UI ask all commands again.
            /// </summary>
            internal FSharpEvent<EventHandler, EventArgs> commandsChanged;

            /// <summary>The tool opens at step 2 (the folder and the workbook to write) with the encoding stored for it.</summary>
            public ExportXerCatalogVM(int encodingIdx)
            {
                this.encodingIdx = encodingIdx;
                ev = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
                closeRequestedEvent = new FSharpDelegateEvent<Action<bool>>();
                commandsChanged = new FSharpEvent<EventHandler, EventArgs>();
                cancellationManager = new Helpers.CancellationSessionManager();
                // IsStep2Visible is true from the start because the step begins at 2.
                currentStep = 2;
                xerDirectory = "";
                exportPath = "";
                enteredActivityId = "";
                resultMessage = "";
                selectedActivityIds = new ObservableCollection<string>();
                // -1 means no entry of selectedActivityIds is selected.
                selectedActivityIdIndex = -1;
                milestoneTableController = new SuperGridBoxController();
                // These stay ValueNone until proceed stores its task and the step-2 scan fills the
                // table.
                pendingOperation = FSharpValueOption<Task>.ValueNone;
                sortedActivityStringsList = FSharpValueOption<ActivityStringsSortedList>.ValueNone;
                milestonesTableSearchProvider = FSharpValueOption<ISuperSearchBoxProvider>.ValueNone;
                fileEncodings = new Dictionary<string, Encoding>();
                // Each command keeps a reference to this view model and the shared event, which is
                // its CanExecuteChanged source.
                browseXerDirCommand = new BrowseXerDirCommand { vm = this, ev = commandsChanged };
                browseExportPathCommand = new BrowseExportPathCommand { vm = this, ev = commandsChanged };
                proceedCommand = new ProceedCommand { vm = this, ev = commandsChanged };
                cancelCommand = new CancelCommand { vm = this, ev = commandsChanged };
                enterIdCommand = new EnterIdCommand { vm = this, ev = commandsChanged };
                removeIdCommand = new RemoveIdCommand { vm = this, ev = commandsChanged };
                removeAllIdsCommand = new RemoveAllIdsCommand { vm = this, ev = commandsChanged };
                selectIdFromTableCommand = new SelectIdFromTableCommand { vm = this, ev = commandsChanged };
            }

            public bool IsStep2Visible => currentStep >= 2;

            /// <summary>
            /// Step 2 scans the folder's milestones into the table and moves to step 3; step 3
            /// writes the catalog of the chosen activities. The work runs on a worker thread and
            /// its result comes back as the tool's message (on the caller's synchronization context
            /// when it has one). A close asked for meanwhile is asked again once the work stops.
            /// </summary>
            internal Task proceed()
            {
                // A call while busy, or before the inputs allow it, does nothing and returns a
                // completed task, so callers can always await the result.
                if (isBusy || !CanProceed)
                    return Task.CompletedTask;
                // The empty selection is rejected before a session starts or the busy flag is set,
                // so nothing has to be undone.
                if (currentStep >= 3 && selectedActivityIds.Count == 0)
                {
                    updateErrorMessage("Enter or pick at least one activity ID for the catalog.");
                    return Task.CompletedTask;
                }
                // The token reaches the worker. Cancelling it ends the work with
                // OperationCanceledException, which finished shows as "Cancelled.".
                CancellationToken token = cancellationManager.StartSession();
                IProgress<int> progress = new CatalogProgress(this);
                // The busy flag is set and the commands are re-queried before the work starts, so
                // the commands that check !isBusy are disabled for the whole run.
                updateIsBusy(true);
                updatePercentComplete(0);
                updateSuccessMessage("");
                commandsChanged.Trigger(this, EventArgs.Empty);
                // The scheduler is captured here, on the calling thread. From a UI thread the
                // continuations, which change bound properties, run back on it; with no context
                // they run on the thread pool.
                TaskScheduler scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
                Task work;
                if (currentStep < 3)
                {
                    work = Task.Run(() => scanMilestones(token, progress)).ContinueWith(t =>
                    {
                        // The table and the step change only when the scan succeeds; on failure or
                        // cancellation the tool stays at step 2.
                        if (finished(t))
                        {
                            (ActivityStringsSortedList list, int numProjects, List<(string path, Encoding encoding)> encodings) = t.Result;
                            updateStep2MilestonesTable(numProjects, list, FSharpValueOption<List<(string path, Encoding encoding)>>.NewValueSome(encodings));
                            updateStep(3);
                            updateSuccessMessage(string.Format("{0:N0} milestone(s) found in {1:N0} project(s); choose the activities to catalog.", list.Count, numProjects));
                        }
                        // done runs whatever the outcome, so the busy state is cleared after
                        // failures and cancellations too.
                        done();
                    }, scheduler);
                }
                else
                {
                    // Inputs are copied into locals on this thread, so the worker uses the values
                    // fixed at start and never reads the view model's fields from another thread.
                    string[] ids = selectedActivityIds.ToArray();
                    string directory = xerDirectory, path = exportPath;
                    bool subDirectories = includeSubDirectories;
                    work = Task.Run(() => createCatalog(token, progress, subDirectories, path, ids, directory, directory)).ContinueWith(t =>
                    {
                        if (finished(t))
                        {
                            updateSuccessMessage("Catalog created: \"" + path + "\"");
                            // The workbook is opened only after it was written successfully.
                            if (autoOpen)
                                openWorkbook(path);
                        }
                        done();
                    }, scheduler);
                }
                // This records the continuation task, so it completes only after the result has
                // been applied.
                pendingOperation = FSharpValueOption<Task>.NewValueSome(work);
                return work;
            }

            /// <summary>True when the work ran through; otherwise its failure becomes the message.</summary>
            internal bool finished(Task t)
            {
                // Task.Run was given no token, so an OperationCanceledException thrown inside
                // leaves the task faulted rather than canceled; both cases are checked.
                // t.Exception is an AggregateException, hence InnerException.
                if (t.IsCanceled || t.Exception?.InnerException is OperationCanceledException)
                    updateErrorMessage("Cancelled.");
                else if (t.Exception?.InnerException is ErrorMessageException message)
                    updateErrorMessage(message.Data0);
                else if (t.IsFaulted)
                    updateErrorMessage("Export failed for an unknown reason; please contact Belrovel.");
                else
                {
                    // The bar reaches 100% only on success; after a failure it keeps its last
                    // value.
                    updatePercentComplete(100);
                    return true;
                }
                return false;
            }

            internal void done()
            {
                updateIsBusy(false);
                // CanProceed is raised again because the step and the table may have changed
                // during the work.
                ev.Trigger(this, new PropertyChangedEventArgs("CanProceed"));
                commandsChanged.Trigger(this, EventArgs.Empty);
                // A close asked for while busy only set these flags, so the close is raised now
                // that the work has stopped. overallCloseRequested is passed as the argument.
                if (overallCloseRequested || exitRequested)
                    closeRequestedEvent.Trigger(new object[] { overallCloseRequested });
            }

            /// <summary>Opens the workbook with the program the shell links to it; a failure is let go.</summary>
            internal static void openWorkbook(string path)
            {
                try
                {
                    // UseShellExecute must be true to open a document by its file association; on
                    // .NET Core it defaults to false. Disposing releases the Process handle
                    // without waiting for the program.
                    using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })) { }
                }
                catch (Exception)
                {
                }
            }
        }

        public partial class BrowseXerDirCommand
        {
            public event EventHandler CanExecuteChanged
            {
                // Subscribing adds the handler to the shared commandsChanged event, so one Trigger
                // reaches every command's listeners.
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter)
            {
                // An F# None option is null at runtime, so null means the dialog was dismissed.
                // The property setter, not the field, is used so that the change is notified.
                FSharpOption<string> folder = DatasetManagement.chooseFolder("Choose the folder of .xer files to catalog", vm.xerDirectory);
                if (folder != null)
                    vm.XerDirectory = folder.Value;
            }
        }

        public partial class BrowseExportPathCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;
        }

        public partial class ProceedCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            /// <summary>
            /// Both checks are needed: the busy flag blocks a second run, and CanProceed blocks
            /// incomplete inputs.
            /// </summary>
            public bool CanExecute(object parameter) => !vm.isBusy && vm.CanProceed;

            public void Execute(object parameter) => vm.proceed();
        }

        /// <summary>Cancels the running step; otherwise closes the tool.</summary>
        public partial class CancelCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            /// <summary>
            /// Always executable, so it stays available while busy, when the other commands are
            /// disabled.
            /// </summary>
            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                // While busy it cancels the session; when idle it asks to close, passing false.
                if (vm.isBusy)
                    vm.Cancel();
                else
                    vm.closeRequestedEvent.Trigger(new object[] { false });
            }
        }

        public partial class EnterIdCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter) => vm.EnterId();
        }

        public partial class RemoveIdCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter) => vm.RemoveId();
        }

        public partial class RemoveAllIdsCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter) => vm.RemoveAllIds();
        }

        public partial class SelectIdFromTableCommand
        {
            public event EventHandler CanExecuteChanged
            {
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }

            public bool CanExecute(object parameter) => !vm.isBusy;

            public void Execute(object parameter) => vm.SelectIdFromTable();
        }

        /// <summary>
        /// Writes the catalog workbook: a row a project of each file, by path (external stubs only when
        /// asked for), with its file (and folder, when any file lies in a subfolder of the
        /// folder), project ID and name and data date, then each chosen activity's date (a start
        /// milestone's start, any other activity's finish; actual dates in bold). A file that
        /// could not be read gets a row that says why.
        /// </summary>
        internal static void exportCatalogWorkbook<TError>(CancellationToken token, bool anyInSubDirectory, bool includeExternalStubs, string[] fileNames, string xerDirectory,
            string[] selectedActivityIds, (string, FSharpResult<FileCatalog, TError>)[] results, string exportPath)
        {
            using (var package = new ExcelPackage())
            {
                ExcelWorksheet ws = package.Workbook.Worksheets.Add("Catalog");
                ws.Cells[1, 1].Value = "XER catalog";
                ws.Cells[1, 1].Style.Font.Size = 14;
                ws.Cells[1, 1].Style.Font.Bold = true;
                ws.Cells[2, 1].Value = xerDirectory;
                ws.Cells[2, 1].Style.Font.Color.SetColor(Color.Gray);
                // Row 4 holds the column headers and the activity IDs, and row 5 the activity
                // names. Data starts at row 6.
                const int idRow = 4, nameRow = 5;
                int col = 1;
                var headers = new List<string> { "File" };
                // Without Folder the fixed columns are File, Project ID, Project Name and Data
                // Date (1 to 4) and activities start at 5; with Folder they start at 6.
                if (anyInSubDirectory)
                    headers.Add("Folder");
                headers.AddRange(new[] { "Project ID", "Project Name", "Data Date" });
                foreach (string header in headers)
                    ws.Cells[idRow, col++].Value = header;
                int firstActivityCol = col;
                // The names of the chosen activities, as the first project that has each gives it.
                var names = new Dictionary<string, string>();
                // Results are scanned in their given order, and the first name found for an ID is
                // kept.
                foreach ((string, FSharpResult<FileCatalog, TError>) result in results)
                {
                    if (result.Item2.IsOk)
                    {
                        foreach (CatalogActivity activity in result.Item2.ResultValue.projects.SelectMany(p => p.activities))
                        {
                            if (!names.ContainsKey(activity.activityId))
                                names[activity.activityId] = activity.name;
                        }
                    }
                }
                foreach (string id in selectedActivityIds)
                {
                    ws.Cells[idRow, col].Value = id;
                    string name;
                    ws.Cells[nameRow, col++].Value = names.TryGetValue(id, out name) ? name : "(not found)";
                }
                // col is already one past the last activity column. With no Folder and two IDs it
                // ends at 7, so the range covers columns 1 to 6 of rows 4 and 5.
                ExcelRange headerCells = ws.Cells[idRow, 1, nameRow, col - 1];
                headerCells.Style.Font.Bold = true;
                headerCells.Style.Fill.PatternType = ExcelFillStyle.Solid;
                headerCells.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(217, 217, 217));
                // The activity names in row 5 keep the shading but lose the bold, so only the IDs
                // stand out.
                ws.Cells[nameRow, firstActivityCol, nameRow, col - 1].Style.Font.Bold = false;
                int row = nameRow + 1;
                // Files in name order, whatever order the folder listed them in.
                foreach (int i in Enumerable.Range(0, results.Length).OrderBy(i => results[i].Item1, StringComparer.OrdinalIgnoreCase))
                {
                    // Cancellation is checked once for each file, so a large workbook can stop
                    // part-way.
                    token.ThrowIfCancellationRequested();
                    (string path, FSharpResult<FileCatalog, TError> parsed) = results[i];
                    int c = 1;
                    ws.Cells[row, c++].Value = fileNames[i];
                    if (anyInSubDirectory)
                    {
                        string folder;
                        try
                        {
                            // GetRelativePath can throw for paths it cannot relate; the folder is
                            // then left blank.
                            folder = Path.GetRelativePath(xerDirectory, Path.GetDirectoryName(path));
                        }
                        catch (Exception)
                        {
                            folder = "";
                        }
                        // "." means the file lies directly in the chosen folder, so the cell stays
                        // empty.
                        ws.Cells[row, c++].Value = folder == "." ? "" : folder;
                    }
                    if (parsed.IsError)
                    {
                        // The reason appears in the Project ID column, in red, and the row holds
                        // no project data.
                        ws.Cells[row, c].Value = "could not be read: " + parsed.ErrorValue;
                        ws.Cells[row, c].Style.Font.Color.SetColor(Color.Red);
                        row++;
                        continue;
                    }
                    // Stubs are dropped unless asked for; a file left with no projects gets a
                    // single grey row.
                    CatalogProject[] projects = parsed.ResultValue.projects.Where(p => includeExternalStubs || !p.isExternalStub).ToArray();
                    if (projects.Length == 0)
                    {
                        ws.Cells[row, c].Value = "no projects";
                        ws.Cells[row, c].Style.Font.Color.SetColor(Color.Gray);
                        row++;
                        continue;
                    }
                    int projectCol = c;
                    foreach (CatalogProject project in projects)
                    {
                        // This is a reference comparison. The first project shares the row that
                        // already has the file name; each later project repeats the file name and
                        // copies the folder from the row above.
                        if (project != projects[0])
                        {
                            ws.Cells[row, 1].Value = fileNames[i];
                            if (anyInSubDirectory)
                                ws.Cells[row, 2].Value = ws.Cells[row - 1, 2].Value;
                        }
                        // Each project starts again at the Project ID column, so all projects of a
                        // file align.
                        c = projectCol;
                        ws.Cells[row, c++].Value = project.projectId;
                        ws.Cells[row, c++].Value = project.projectName;
                        // Without a valid data date the cell stays empty, but the column index
                        // still advances.
                        if (project.dataDate.HasValidDateTime)
                        {
                            ws.Cells[row, c].Value = project.dataDate.DateTime;
                            ws.Cells[row, c].Style.Numberformat.Format = "d-mmm-yy";
                        }
                        c++;
                        foreach (string id in selectedActivityIds)
                        {
                            // The first activity with that ID in the project is used. A project
                            // without it leaves the cell blank.
                            CatalogActivity activity = project.activities.FirstOrDefault(a => a.activityId == id);
                            if (activity != null)
                            {
                                // For example, a start milestone with an actual start shows that
                                // start in bold; a task with a planned finish shows that finish in
                                // normal weight.
                                FSharpValueOption<DateTime> date = activity.isStartMilestone ? activity.start : activity.finish;
                                if (date.IsSome)
                                {
                                    ExcelRange cell = ws.Cells[row, c];
                                    cell.Value = date.Value;
                                    cell.Style.Numberformat.Format = "d-mmm-yy";
                                    cell.Style.Font.Bold = activity.isStartMilestone ? activity.startIsActual : activity.finishIsActual;
                                }
                            }
                            // The column advances even when no date was written, so each ID keeps
                            // its own column.
                            c++;
                        }
                        row++;
                    }
                }
                // row is already past the last data row, so row + 1 leaves one blank row before
                // the note.
                ws.Cells[row + 1, 1].Value = "Dates in bold are actual dates.";
                ws.Cells[row + 1, 1].Style.Font.Italic = true;
                for (int i = 1; i < col; i++)
                    ws.Column(i).Width = i < firstActivityCol ? (headers[i - 1] == "Project Name" ? 40 : 16) : 12;
                // Freezing at row 6 and the first activity column keeps both header rows and the
                // file and project columns in view while scrolling.
                ws.View.FreezePanes(nameRow + 1, firstActivityCol);
                try
                {
                    package.SaveAs(new FileInfo(exportPath));
                }
                catch (Exception)
                {
                    // The save failure becomes an ErrorMessageException, which finished shows to
                    // the user as the tool's message.
                    throw new ErrorMessageException("Export failed: the catalog workbook could not be saved (is it open in another program, or is the folder protected?).");
                }
            }
        }
    }
}
