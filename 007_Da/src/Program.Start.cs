using System;
using System.Net.Http;
using System.Threading.Tasks;
using Controls;
using Da.Shared;
using Da.Views;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da;

/// <summary>The main loop's start: the first model, the version check, the save on exit.</summary>
public static partial class Program
{
    internal const string appVersion = "0.86.0 [BETA]";

    internal const string appName = "Belrovel Delay Analyzer";

    /// <summary>A pane's state as last stored in its global setting, else the given one.</summary>
    static ScreenPaneState readPaneState(Types.DatabaseMetadata database, string key, ScreenPaneState byDefault)
    {
        var stored = ValueOption.Bind(FuncConvert.FromFunc<string, FSharpValueOption<ScreenPaneState>>(Serialization.ScreenPaneState.deserialize), Da.Database.tryReadGlobalSetting(database, key));
        return stored.IsSome ? stored.Item : byDefault;
    }

    /// <summary>
    /// The first model: the layout read back from the global settings (the five panes, open, and
    /// the Gantt's columns), the view controllers the window binds, the report screen, no dataset
    /// and no dialog; the command checks for a newer version.
    /// </summary>
    public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> initialValues(Types.ApplicationContext context)
    {
        var database = context.database;
        var panes = new PaneStates(
            readPaneState(database, PaneStates.arrowsBottomPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.timelinePaneKey, new ScreenPaneState(true, 320)),
            readPaneState(database, PaneStates.timelineDetailsPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.bottomPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.ganttPaneKey, new ScreenPaneState(true, 250)));
        var columns = ValueOption.Bind(FuncConvert.FromFunc<string, FSharpValueOption<GanttColumn[]>>(Serialization.GanttColumns.deserialize), Da.Database.tryReadGlobalSetting(database, "gantt columns"));
        var model = new Model(appName + " " + appVersion, panes, columns.IsSome ? columns.Item : new GanttColumn[0], ModalDisplay.NoModal,
            FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.ValueNone, new SuperGridBoxController(), new GanttController(),
            new SelectedActivityDetailsController(), new SuperGridBoxController(), new SelectedWbsNodeDetailsController(), new SuperGridBoxController(),
            new GanttSlimController(), new SuperGridBoxController(), new SuperListBoxController(), new ScheduleDetailsController(), new GanttController2(),
            new ActivityHistogramsTableController(), new SuperListBoxController(), Screen.Report, FSharpValueOption<double>.ValueNone,
            FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, false, new Helpers.CancellationSessionManager(), new CalculationProgressVM(),
            FSharpValueOption<string>.ValueNone);
        return Tuple.Create(model, Cmd.OfAsync.perform(FuncConvert.FromFunc<Unit, FSharpAsync<Msg>>(u => cic(cib(u))), null, FuncConvert.FromFunc<Msg, Msg>(msg => msg)));
    }

    /// <summary>Where the latest version of the program is published, as plain text.</summary>
    internal const string latestVersionUrl = "https://belrovel.com/latest_version.php?prod=sda";

    /// <summary>The latest version published, none where it can't be read.</summary>
    internal static FSharpAsync<FSharpValueOption<string>> cib(Unit unitVar) =>
        FSharpAsync.AwaitTask(Task.Run(async () =>
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var text = (await client.GetStringAsync(latestVersionUrl)).Trim();
                return text.Length == 0 ? FSharpValueOption<string>.ValueNone : FSharpValueOption<string>.NewValueSome(text);
            }
            catch (Exception)
            {
                return FSharpValueOption<string>.ValueNone;
            }
        }));

    /// <summary>NewVersionDetected when the latest version is another than this one's, else NoOp.</summary>
    internal static FSharpAsync<Msg> cic(FSharpAsync<FSharpValueOption<string>> latestVersion) =>
        FSharpAsync.AwaitTask(FSharpAsync.StartAsTask(latestVersion, null, null).ContinueWith(t =>
            t.Result.IsSome && t.Result.Item != appVersion ? Msg.NewNewVersionDetected(t.Result.Item) : Msg.NoOp));

    /// <summary>Before the program ends: the log session closed, its last logs sent.</summary>
    internal static FSharpFunc<Unit, FSharpAsync<Unit>> saveBeforeExit(Types.ApplicationContext appCtx) =>
        FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(u => FSharpAsync.AwaitTask(appCtx.appManager.Close()));

    /// <summary>The open-schedules dialog's dispatch while its update runs inside the main loop's: nothing.</summary>
    internal static readonly FSharpFunc<DatasetManagement.Msg, Unit> ignoreEvent = FuncConvert.FromAction<DatasetManagement.Msg>(msg => { });
}
