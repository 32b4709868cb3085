/*
 * Wires the application's main window to an Elmish.WPF loop, with a separate trial path for the
 * Drarotro schedule parser. The bindings list maps each view property or command name to a read of
 * the Model or to a Msg, and pane and column edits made in the view come back as messages. run
 * builds the application context, passes initialValues and update (both closed over that context)
 * and bindings into mkProgramWpf, layers the subscription and error handler on top, and starts the
 * loop on the given window. drarotroTest and handleProjectInfos first parse a file's project list
 * and then each project's schedule, breaking into the debugger on any parse error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using Da.Shared;
using Da.Views;
using Elmish;
using Elmish.WPF;
using Framework;
using KeyLibrary;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Controls;
using DM = Da.DatasetManagement;
using Extensions = Elmish.WPF.Extensions;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// Builds the whole binding list afresh on each call, ignoring its argument, and converts
        /// it to the F# list that mkProgramWpf expects. The five pane bindings share one pattern:
        /// the setter rebuilds PaneStates from the current model with only its own slot replaced,
        /// and sends UpdatePanes with that pane's key and the new state. For example, when the view
        /// sets TimelinePaneState to y, the new PaneStates keeps arrowsBottom, timelineDetails,
        /// bottom and gantt from m and puts y second. OpenProjectWindow exists only while
        /// datasetManagement is Some, and a close request from that window sends
        /// DatasetManagement(CancelDialog). OpenCommand can run only when no such dialog is open
        /// and the model is not closing. The Dataset sub-model has bindings only while a dataset is
        /// loaded.
        /// </summary>
        public static FSharpList<Binding<Model, Msg>> bindings<T>(T unused) =>
            ListModule.OfArray(new Binding<Model, Msg>[]
            {
                Binding.oneWay<Model, string, Msg>(FuncConvert.FromFunc((Model m) => "0.86.0 [BETA]")).Invoke("Version"),
                Binding.cmdParam<Model, Msg>(FuncConvert.FromFunc((object p, Model m) => Msg.NewGoToUrl((string)p)), null).Invoke("GoToUrlCommand"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => Msg.NewGoToVersionsWebpage(true)), null).Invoke("GoToCurrentVersionCommand"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => m.latestVersion.IsSome)).Invoke("HasNewVersion"),
                Binding.oneWayOpt<Model, string, Msg>(FuncConvert.FromFunc((Model m) => m.latestVersion)).Invoke("NewVersion"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => Msg.NewGoToVersionsWebpage(false)), null).Invoke("GoToNewVersionCommand"),
                Binding.cmdParam<Model, Msg>(FuncConvert.FromFunc((object p, Model m) => copyText(p)), null).Invoke("CopyTextCommand"),
                Binding.twoWay<Model, ScreenPaneState, Msg>(FuncConvert.FromFunc((Model m) => m.paneStates.arrowsBottom), FuncConvert.FromFunc((ScreenPaneState y, Model m) => Msg.NewUpdatePanes(new PaneStates(y, m.paneStates.timeline, m.paneStates.timelineDetails, m.paneStates.bottom, m.paneStates.gantt), PaneStates.arrowsBottomPaneKey, y)), null).Invoke("ArrowsBottomPaneState"),
                Binding.twoWay<Model, ScreenPaneState, Msg>(FuncConvert.FromFunc((Model m) => m.paneStates.timeline), FuncConvert.FromFunc((ScreenPaneState y, Model m) => Msg.NewUpdatePanes(new PaneStates(m.paneStates.arrowsBottom, y, m.paneStates.timelineDetails, m.paneStates.bottom, m.paneStates.gantt), PaneStates.timelinePaneKey, y)), null).Invoke("TimelinePaneState"),
                Binding.twoWay<Model, ScreenPaneState, Msg>(FuncConvert.FromFunc((Model m) => m.paneStates.timelineDetails), FuncConvert.FromFunc((ScreenPaneState y, Model m) => Msg.NewUpdatePanes(new PaneStates(m.paneStates.arrowsBottom, m.paneStates.timeline, y, m.paneStates.bottom, m.paneStates.gantt), PaneStates.timelineDetailsPaneKey, y)), null).Invoke("TimelineDetailsPaneState"),
                Binding.twoWay<Model, ScreenPaneState, Msg>(FuncConvert.FromFunc((Model m) => m.paneStates.bottom), FuncConvert.FromFunc((ScreenPaneState y, Model m) => Msg.NewUpdatePanes(new PaneStates(m.paneStates.arrowsBottom, m.paneStates.timeline, m.paneStates.timelineDetails, y, m.paneStates.gantt), PaneStates.bottomPaneKey, y)), null).Invoke("BottomPaneState"),
                Binding.twoWay<Model, ScreenPaneState, Msg>(FuncConvert.FromFunc((Model m) => m.paneStates.gantt), FuncConvert.FromFunc((ScreenPaneState y, Model m) => Msg.NewUpdatePanes(new PaneStates(m.paneStates.arrowsBottom, m.paneStates.timeline, m.paneStates.timelineDetails, m.paneStates.bottom, y), PaneStates.ganttPaneKey, y)), null).Invoke("GanttPaneState"),
                Binding.oneWay<Model, SuperGridBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.arrowsDetailsController)).Invoke("ArrowsDetailsController"),
                Binding.oneWay<Model, ActivityHistogramsTableController, Msg>(FuncConvert.FromFunc((Model m) => m.reportActivityHistogramsTableController)).Invoke("ReportActivityHistogramsTableController"),
                Binding.oneWay<Model, SuperGridBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.reportCumAccelDetailTableController)).Invoke("ReportCumAccelDetailTableController"),
                Binding.oneWay<Model, GanttController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttController)).Invoke("GanttController"),
                Binding.oneWay<Model, SelectedActivityDetailsController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttSelectedActivityDetailsController)).Invoke("GanttSelectedActivityDetailsController"),
                Binding.oneWay<Model, SelectedWbsNodeDetailsController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttSelectedWbsNodeDetailsController)).Invoke("GanttSelectedWbsNodeDetailsController"),
                Binding.oneWay<Model, SuperGridBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttPredecessorsController)).Invoke("GanttPredecessorsController"),
                Binding.oneWay<Model, SuperGridBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttSuccessorsController)).Invoke("GanttSuccessorsController"),
                Binding.oneWay<Model, GanttSlimController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttSlimController)).Invoke("GanttSlimController"),
                Binding.oneWay<Model, ScheduleDetailsController, Msg>(FuncConvert.FromFunc((Model m) => m.ganttScheduleDetailsController)).Invoke("GanttScheduleDetailsController"),
                Binding.twoWay<Model, GanttColumn[], Msg>(FuncConvert.FromFunc((Model m) => m.ganttColumns), FuncConvert.FromFunc((GanttColumn[] y, Model m) => Msg.NewUpdateGanttColumns(y)), null).Invoke("GanttColumns"),
                Extensions.CmdC<Msg, Model>(Msg.CheckLicense, null).Invoke("WindowLoadedCommand"),
                Binding.oneWay<Model, string, Msg>(FuncConvert.FromFunc((Model m) => m.windowTitle)).Invoke("WindowTitle"),
                Binding.twoWay<Model, Screen, Msg>(FuncConvert.FromFunc((Model m) => m.screen), FuncConvert.FromFunc((Screen y, Model m) => Msg.NewSelectScreen(y)), null).Invoke("Screen"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => m.dataset.IsSome)).Invoke("IsNetworkScreenEnabled"),
                Binding.oneWay<Model, string, Msg>(FuncConvert.FromFunc((Model m) => m.dataset.IsSome ? m.dataset.Item.name : "")).Invoke("OpenDatasetName"),
                Binding.subModelWin<Model, DM.OpenProjectModel, DM.Msg, Msg, OpenProjectWindow>(FuncConvert.FromFunc((Model m) => m.datasetManagement.IsSome ? WindowState<DM.OpenProjectModel>.NewVisible(m.datasetManagement.Item) : WindowState<DM.OpenProjectModel>.Closed), FuncConvert.FromFunc((DM.Msg x) => Msg.NewDatasetManagement(x)), FuncConvert.FromFunc((Unit u) => OpenProjectModule.bindings<Model>()), FuncConvert.FromFunc((Unit u) => new OpenProjectWindow()), FSharpOption<Msg>.Some(Msg.NewDatasetManagement(DM.Msg.CancelDialog)), FSharpOption<bool>.Some(true)).Invoke("OpenProjectWindow"),
                Extensions.CmdC<Msg, Model>(Msg.OpenDataset, FuncConvert.FromFunc((Model m) => m.datasetManagement.IsNone && !m.isClosing), null).Invoke("OpenCommand"),
                Binding.oneWay<Model, SuperListBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.timelineController)).Invoke("TimelineController"),
                Binding.oneWay<Model, SuperListBoxController, Msg>(FuncConvert.FromFunc((Model m) => m.reportTableOfContentsController)).Invoke("ReportTableOfContentsController"),
                Binding.oneWay<Model, GanttController2, Msg>(FuncConvert.FromFunc((Model m) => m.reportSimpleAnalysisGanttController)).Invoke("ReportSimpleAnalysisGanttController"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => m.dataset.IsSome)).Invoke("IsDatasetLoaded"),
                Binding.subModelOpt<Model, Annotations.DatasetModel<Gantt.GanttViewState>, Msg>(FuncConvert.FromFunc((Model m) => m.dataset), FuncConvert.FromFunc((Unit u) => datasetBindings()), null).Invoke("Dataset"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => isModalVisible(m))).Invoke("IsModalMessageVisible"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => hasModalContent(m))).Invoke("IsBusyIconVisible"),
                Binding.oneWayOpt<Model, string, Msg>(FuncConvert.FromFunc((Model m) => getSimpleMessage(m))).Invoke("ModalSimpleMessage"),
                Binding.oneWayOpt<Model, CalculationProgressVM, Msg>(FuncConvert.FromFunc((Model m) => getCalculationProgress(m))).Invoke("ModalCalculationProgressVM"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => isReportExportVisible(m))).Invoke("AreReportExportSettingsVisible"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => isGanttExportVisible(m))).Invoke("AreGanttExportSettingsVisible"),
                Binding.oneWay<Model, bool, Msg>(FuncConvert.FromFunc((Model m) => isAnalysisOptionsVisible(m))).Invoke("AreAnalysisSettingsVisible"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => cancelCalculation(m)), null).Invoke("CancelProcessingCommand"),
                Extensions.CmdC<Msg, Model>(Msg.ManageLicense, FuncConvert.FromFunc((Model m) => false), null).Invoke("ManageLicenseCommand"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => changeReportingSetting(m)), null).Invoke("ChangeReportingSettingCommand"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => flushLogs(m)), null).Invoke("FlushLogsCommand"),
                Binding.cmd<Model, Msg>(FuncConvert.FromFunc((Model m) => requestExit(m)), null).Invoke("ExitCommand"),
            });

        /// <summary>The copy command: its parameter's text goes to the clipboard; the model stays.</summary>
        static Msg copyText(object text)
        {
            // A parameter that is null or not a string puts an empty string on the clipboard, so
            // SetText is never handed null.
            Clipboard.SetText(text as string ?? "");
            // NoOp lets the command go through update without changing the model; the clipboard
            // write is the command's only effect.
            return Msg.NoOp;
        }

        /// <summary>
        /// Entry point for the UI loop: it must be given the window the bindings attach to, and
        /// services, which update receives with every message.
        /// </summary>
        public static void run(Window window, Services services)
        {
            // The manager takes the product id, the version text (the same text the Version
            // binding shows), the window title and the licence page. It also supplies the base
            // directory used on the next line.
            var appManager = new AppManager(Products.SDA, "0.86.0 [BETA]", "Belrovel Delay Analyzer", "https://belrovel.com/support/get_license.php");
            // Application data lives in a "data" subfolder of the manager's AppDirectory, and this
            // path goes to the context setup.
            var appDirectory = Path.Combine(appManager.AppDirectory, "data");
            // Only the context is kept. It is closed over by both initialValues and update, so
            // both work on the same application context; the second element of the tuple is
            // discarded.
            var (context, _) = AppSetup.createApplicationContext(appManager, window, appDirectory);

            // These settings are passed unchanged to startElmishLoop below and are not read
            // anywhere else here.
            var elmConfig = new ElmConfig(false, false, false, 1);
            // One subscription delegate is shared: withSubscription below hands it, with the
            // controllers' events, to the loop's dispatch once the first model stands.
            var subscription = FuncConvert.FromAction<FSharpFunc<Msg, Unit>>(subscribeToExternalMsgs);
            // Wrapping order matters. mkProgramWpf builds the base program, withSubscription adds
            // to it, and withErrorHandler is applied last, on the outside: a loop error is shown
            // and logged (onLoopError).
            var program =
                ProgramModule.withErrorHandler(FuncConvert.FromAction<Tuple<string, Exception>>(error => onLoopError(error.Item1, error.Item2)),
                    ProgramModule.withSubscription(FuncConvert.FromFunc((Model m) => subscriptions(subscription, m)),
                        Elmish.WPF.Program.mkProgramWpf(
                            FuncConvert.FromFunc((Unit u) => initialValues(context)),
                            FuncConvert.FromFunc((Msg msg, Model model) => update(context, services, msg, model)),
                            FuncConvert.FromFunc((Unit u) => bindings(u)))));
            // The window is passed as the root element of the loop, so the binding names above are
            // what its XAML resolves. The message loop begins at this point.
            Elmish.WPF.Program.startElmishLoop(elmConfig, (FrameworkElement)window, program);
        }

        /// <summary>
        /// Test program to ensure the Drarotro C# package is working as expected.
        /// </summary>
        public static void drarotroTest(string xerPath)
        {
            // No encoding is passed, so the parser picks the encoding itself. This call reads only
            // the file's project list, not any schedule.
            var xerTest = XerParser.ParseProjectInfos(FSharpValueOption<Encoding>.ValueNone, xerPath);
            // Only a successful read goes on to the per-project schedule parse. The unit argument
            // is passed as null, which is how F# unit is represented at the .NET level.
            if (!xerTest.IsError)
            {
                handleProjectInfos(xerTest, null);
                // Returning here means the break below is reached only when the project list could
                // not be parsed.
                return;
            }
            // Pauses an attached debugger with xerTest in scope so the ParseProjectInfosError can
            // be inspected.
            Debugger.Break();
        }

        /// <summary>
        /// The trial read goes on to each of the file's projects: its schedule is parsed as the
        /// analysis would (default options, the file's own encoding). A schedule that fails to
        /// parse stops in an attached debugger too, the parse result there to inspect.
        /// </summary>
        internal static void handleProjectInfos(FSharpResult<XerFileProjects, XerParser.ParseProjectInfosError> matchValue, Unit unitVar)
        {
            // Reading ResultValue is valid only because the caller checked IsError first. Only the
            // normalProjects list is walked.
            foreach (ProjectInfo projectInfo in matchValue.ResultValue.normalProjects)
            {
                // CancellationToken.None means this parse cannot be cancelled. The schedule is
                // parsed using XerParser.Options.Default.
                var schedule = XerParser.ParseSchedule(System.Threading.CancellationToken.None, FSharpValueOption<Encoding>.ValueNone, XerParser.Options.Default, projectInfo);
                // A successful schedule is discarded; only failures are acted on.
                if (schedule.IsError)
                {
                    // After the break the loop continues, so every project in the list is tried
                    // even when an earlier one fails.
                    Debugger.Break();
                }
            }
        }
    }
}
