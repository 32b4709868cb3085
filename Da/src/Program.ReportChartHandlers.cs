/*
 * Report-chart event handlers: each takes the current model and dataset and returns a new model
 * plus an Elmish command list. Most of them compute new report data through a Report.Core function
 * and pass it to withReport, which rebuilds the dataset with only that field swapped and returns
 * an empty command. The drilldown handler keeps the report data but queues navigation messages.
 * The activity-histogram handlers pass their input to Report.ActivityHistograms and return the
 * model as given, with no command. The arrow message handler ignores its input.
 */
using System;
using Da.Shared;
using Elmish;
using Framework;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Command = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.Program.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Da;

public static partial class Program
{
    ///<summary>Handles a period drilldown on the cumulative acceleration chart, using a given evaluation period @periodId (a negative one clears the period selection)</summary>
    private static Tuple<Model, Command> chartDrilldownSelectors(Model model, int periodId,
                                                                 Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        Report.Core.ReportData reportData;
        Command cmd;
        // A negative periodId clears the combo-box selection and queues
        // RefreshCurrentPeriodComboBoxes, so the period combo boxes are refreshed in a later
        // update cycle rather than here.
        if (periodId < 0)
        {
            reportData = dataset.reportData.ClearComboBoxIndex();
            cmd        = Cmd.OfFunc.result(Msg.RefreshCurrentPeriodComboBoxes);
        }
        else
        {
            // Records each non-negative drilldown on the shared Serilog logger's named counter;
            // clearing the selection is not counted.
            Serilog.Log.Logger.IncrementCounter("Cum. Accel. chart period drilldown");

            // A click on the period that is already current still navigates to the AccelExpl
            // section when the user is elsewhere. It only skips the period-detail message.
            var periodChanged = dataset.reportData.__currentPeriod != periodId;
            // Three outcomes. If already in AccelExpl, send GoToPeriodDetail only when the period
            // changed, otherwise send nothing. If elsewhere and the period changed, batch
            // GoToReportSection then GoToPeriodDetail, for example current period 3 and periodId 5
            // from another section gives both messages. If elsewhere and the period is unchanged,
            // send only the section switch.
            if (dataset.reportData.currentSection == ReportSection.AccelExpl)
                cmd = periodChanged ? Cmd.OfFunc.result(Msg.NewGoToPeriodDetail(periodId)) : Command.Empty;
            else if (periodChanged)
                cmd = Cmd.batch<FSharpList<Command>, Msg>(
                          ListModule.OfArray(new[] { Cmd.OfFunc.result(Msg.NewGoToReportSection(ReportSection.AccelExpl)),
                                                     Cmd.OfFunc.result(Msg.NewGoToPeriodDetail(periodId)) }));
            else
                cmd = Cmd.OfFunc.result(Msg.NewGoToReportSection(ReportSection.AccelExpl));

            // The report data is left unchanged in this branch; any period change takes effect
            // through the queued GoToPeriodDetail message, not through this model update.
            reportData = dataset.reportData;
        }

        // withReport always pairs its model with an empty command, so only Item1 is kept and the
        // command chosen above replaces it.
        return Tuple.Create(withReport(model, dataset, reportData).Item1, cmd);
    }

    /// <summary>
    /// Copies every dataset field except reportData into a new DatasetModel and keeps the model's
    /// current modalDisplay. Any field added to DatasetModel must also be passed here, in
    /// constructor order.
    /// </summary>
    static Tuple<Model, Command> withReport(Model model, Annotations.DatasetModel<Gantt.GanttViewState> dataset, Report.Core.ReportData reportData) =>
        Tuple.Create(WithDataset(model, model.modalDisplay, new Annotations.DatasetModel<Gantt.GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState,
            dataset.cache, dataset.activityHistograms, reportData, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, dataset.activityFind)), Command.Empty);

    private static Tuple<Model, Command> periodComboBoxesRefresher(Model model,
                                                                   Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        // Recomputes the combo-box index from the report data; this handler adds no command of its
        // own.
        var reportData = dataset.reportData.RefreshComboBoxIndex();
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> chartSeriesModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartSeriesMode mode,
                                                                 Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        // The six mode selectors share one pattern: a Report.Core update function receives the
        // application database, the new mode and the current report data, and its result replaces
        // the dataset's report data. They cover series mode and x-axis mode for the
        // project-finish, cumulative-acceleration and remaining-duration charts.
        var reportData = Report.Core.updateProjectFinishChartSeriesMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> chartXAxisModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartXAxisMode mode,
                                                                Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        var reportData = Report.Core.updateProjectFinishChartXAxisMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> cumAccelChartSeriesModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartSeriesMode mode,
                                                                         Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        var reportData = Report.Core.updateCumAccelChartSeriesMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> cumAccelChartXAxisModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartXAxisMode mode,
                                                                        Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        var reportData = Report.Core.updateCumAccelChartXAxisMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> projectRemDurChartSeriesModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartSeriesMode mode,
                                                                              Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        var reportData = Report.Core.updateProjectRemDurChartSeriesMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> projectRemDurChartXAxisModeSelector(Types.ApplicationContext appCtx, Model model, CurCumChartXAxisMode mode,
                                                                             Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        var reportData = Report.Core.updateProjectRemDurChartXAxisMode(appCtx.database, mode, dataset.reportData);
        return withReport(model, dataset, reportData);
    }

    private static Tuple<Model, Command> activitiesChartTimeSeriesReorderHandler(Model model, ActivityTimeSeriesReorderedEventArgs args,
                                                                                 Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        // The model is returned exactly as received and the dataset is not rebuilt, so this
        // handler's only effect is the reorderTimeSeries call on the dataset's activity
        // histograms; the addition and removal handlers below follow the same pattern.
        Report.ActivityHistograms.reorderTimeSeries(dataset.activityHistograms, args);

        return Tuple.Create(model, Command.Empty);
    }

    private static Tuple<Model, Command> activitiesChartTimeSeriesAdditionHandler(Model model, ActivityTimeSeries timeSeries,
                                                                                  Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        Report.ActivityHistograms.addTimeSeries(dataset.activityHistograms, timeSeries);

        return Tuple.Create(model, Command.Empty);
    }

    private static Tuple<Model, Command> activitiesChartTimeSeriesRemovalHandler(Model model, ActivityTimeSeries timeSeries,
                                                                                 Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        Report.ActivityHistograms.removeTimeSeries(dataset.activityHistograms, timeSeries);

        return Tuple.Create(model, Command.Empty);
    }

    private static Tuple<Model, Command> arrowMsgHandler(Model model, Arrows.View.ExternalMessage msg,
                                                         Annotations.DatasetModel<Gantt.GanttViewState> dataset)
    {
        // The Arrows.View component should raise external messages only, so, in the unlikely case of having received
        // another type of message, we just return the current model
        return Tuple.Create(model, Command.Empty);
    }
}
