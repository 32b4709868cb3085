using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using Annotations;
using CheckerGui;
using Controls;
using Da.Algorithms;
using Da.DataPatches;
using Da.Json;
using Da.Report.ActivityHistograms;
using Da.Report.DaysAnalysis;
using Da.Report.EotPerformance;
using Da.Report.Imes;
using Da.Report.MainPage.Views;
using Da.Report.PeriodDetail;
using Da.Report.PerformanceLineAdv;
using Da.Report.PossibleChanges;
using Da.Report.PossibleChangesFinish;
using Da.Report.PossibleChangesFinish.Core;
using Da.Report.Views;
using Da.Shared;
using DocumentFormat.OpenXml.Spreadsheet;
using Elmish;
using Gantt;
using HashDepot;
using Microsoft.Experimental.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using PriMaster;
using ReorderTask;
using Report.EotPerformance;
using ScheduleStructure;
using Serilog;
using TreeLensText;
using TreeLensText.Rule;
using TreeLensText.Ast;
using TreeLensText.Interface;
using Trees;
using UtilFs;
using UtilFs.Core;
using static Da.Report.Core;
using Path = System.IO.Path;
using Utils = UtilFs.Core.Utils;
namespace Da;

public static partial class Program
{
  /// <summary>
  /// Update step run against the loaded dataset. When props is ValueNone (tag 0) the plain
  /// element-handle result is applied; otherwise the report-results variant receives props as well.
  /// Only the Dataset slot of the model changes and no commands follow.
  /// </summary>
  internal sealed class ii :
    FSharpFunc<DatasetModel<GanttViewState>,
      Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public FSharpValueOption<System.ValueTuple<FSharpValueOption<int>, bool, int,
      SuperListBoxSelectionOffsetMode>> props;


    [DebuggerNonUserCode]
    internal ii(Model model,
      FSharpValueOption<System.ValueTuple<FSharpValueOption<int>, bool, int,
        SuperListBoxSelectionOffsetMode>> props)
    {
      this.model = model;

      this.props = props;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      DatasetModel<GanttViewState> newDataset;

      // Tag 0 of FSharpValueOption is ValueNone.
      if (props.Tag == 0)
      {
        newDataset = handleGetElementHandle(model, dataset, null);
      }
      else
      {
        newDataset = handleGotElementHandleReportResults(model, props, dataset, null);
      }

      DatasetModel<GanttViewState> datasett = newDataset;


      // Every other model field is copied as is; Dataset is replaced with the new dataset wrapped
      // in ValueSome.
      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        new Model(model.SettingsData, model.CalendarExceptions,
          model.Files, model.CurrentlyShownDateCellColor,
          FSharpValueOption<DatasetModel<GanttViewState>>.
            NewValueSome(datasett),
          model.MaybeResults, model.Page,
          model.Minimized, model.LogZoom, model.LogSearch,
          model.LazyPageModel,
          model.FileIdToActivityHighlightLocalAnnot,
          model.ObjectPollCounter,
          model.VertexIdsFlight, model.ReportSettings,
          model.CalendarPopup, model.TimelineNodeId, model.CycleIdx,
          model.Time12HourFmt, model.CurrEventsPageNo,
          model.CurrEventsFileIdx, model.SearchFreeTextInEventsTab,
          model.EventsFilter, model.EventsSortColumn,
          model.EventsSortDescending
        ),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Projects a timeline node pointer to its index.
  /// </summary>
  internal sealed class ij : FSharpFunc<TimelineNodePtr, int>
  {
    [DebuggerNonUserCode]
    internal ij()
    {
    }


    public override int Invoke(TimelineNodePtr nodePtr)
    {
      return nodePtr.index;
    }

    internal static readonly ij cnf = new();
  }


  /// <summary>
  /// Projects a visual structure to its network render inputs.
  /// </summary>
  internal sealed class ik :
    FSharpFunc<VisualStructure, NetworkRenderInputs>
  {
    [DebuggerNonUserCode]
    internal ik()
    {
    }


    public override NetworkRenderInputs Invoke(VisualStructure visual)
    {
      return visual.NORender;
    }

    internal static readonly ik cng = new();
  }


  /// <summary>
  /// Selecting an activity needs a timeline node. When the Gantt viewer state has none (tag 0), the
  /// model is returned unchanged with no commands, so the selection is dropped rather than failing.
  /// </summary>
  internal sealed class il : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public SelectActivityArgs args;


    [DebuggerNonUserCode]
    internal il(Model model, SelectActivityArgs args)
    {
      this.model = model;

      this.args = args;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      FSharpValueOption<TimelineNodePtr> nodePtr = dataset.
        GanttViewerState.TimelineNodeId;

      return nodePtr.Tag == 0
        ? new
          Tuple<Model,
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
            model,
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
              .Empty
          )
        : handleSelectActivityWithNodePtr(model, args, dataset, nodePtr, null);
    }
  }


  internal sealed class im : FSharpFunc<int, int>
  {
    [DebuggerNonUserCode]
    internal im()
    {
    }


    public override int Invoke(int id)
    {
      // Multiplying by 1 leaves the id as it is; the function maps an id to itself.
      return id * 1;
    }

    internal static readonly im cnh = new();
  }


  /// <summary>
  /// Projects activity geometry to its activity id.
  /// </summary>
  internal sealed class io : FSharpFunc<ActivityGeometry, int>
  {
    [DebuggerNonUserCode]
    internal io()
    {
    }


    public override int Invoke(ActivityGeometry geom)
    {
      return geom.actId;
    }

    internal static readonly io cni = new();
  }


  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class ip
  {
    public DatasetModel<GanttViewState> dataset;

    public FSharpValueOption<int> vertexId;


    public ip(DatasetModel<GanttViewState> dataset, FSharpValueOption<int> vertexId)
    {
      this.dataset = dataset;

      this.vertexId = vertexId;
    }


    /// <summary>
    /// vertexId.Value throws when vertexId is ValueNone, so this must only run with a vertex id
    /// present.
    /// </summary>
    internal void Invoke()
    {
      handleGetRowHandle(dataset, dataset.GanttChart.GetVertexRowId(vertexId.Value));
    }
  }


  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [SpecialName]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class iq
  {
    public Model model;

    public FSharpValueOption<int> rowId;


    public iq(Model model, FSharpValueOption<int> rowId)
    {
      this.model = model;

      this.rowId = rowId;
    }


    /// <summary>
    /// Model.Dataset.Value throws when no dataset is loaded, so this must only run after a dataset
    /// exists.
    /// </summary>
    internal void Invoke()
    {
      resetReportVertices(model, model.Dataset.Value.GetRowGeomeryResults.MaybeSingleVertex(rowId));
    }
  }


  /// <summary>
  /// Resolves the requested activity to an element handle and defers the actual search to a
  /// SetActivityToFind message; the model itself is not changed here.
  /// </summary>
  internal sealed class ir : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public FindActivityArgs args;


    [DebuggerNonUserCode]
    internal ir(Model model, FindActivityArgs args)
    {
      this.model = model;

      this.args = args;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      // A null ActId becomes ValueNone and skips the lookup, so SetActivityToFind then carries no
      // handle.
      FSharpValueOption<ElementHandle> vertexId =
        ValueOption.Map(new it(dataset),
          ValueOption.OfNullable(args.ActId));

      return new
        Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
        >(model,
        Elmish.Cmd.OfFunc.result(Msg.NewSetActivityToFind(vertexId,
          args.FocusOnActivity)));
    }
  }


  /// <summary>
  /// Looks up the Gantt element handle for an activity id in the dataset's chart view.
  /// </summary>
  internal sealed class it : FSharpFunc<int, ElementHandle>
  {
    public DatasetModel<GanttViewState> dataset;


    [DebuggerNonUserCode]
    internal it(DatasetModel<GanttViewState> dataset)
    {
      this.dataset = dataset;
    }


    public override ElementHandle Invoke(int actId)
    {
      return dataset.GanttChart.View.GetActivityElementHandle(
        FSharpValueOption<int>.NewValueSome(actId * 1));
    }
  }


  /// <summary>
  /// Jumps to a report section by its position. Only ReportData is replaced in the dataset, the
  /// section index is not checked here, and no follow-up commands are issued.
  /// </summary>
  internal sealed class iu : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public int index;


    [DebuggerNonUserCode]
    internal iu(Model model, int index)
    {
      this.model = model;

      this.index = index;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      ReportData report =
        goToSectionWithIdx(dataset.ReportResults.panelReportResults,
          model.ReportSettings, dataset.PerfComboBoxOrder.Order,
          dataset.ReportData, dataset.TableEditorState,
          dataset.CurrentPeriodView, index);

      DatasetModel<GanttViewState> newdataset = new(dataset.Files, dataset.SchemaState,
          dataset.FileState, dataset.ViewerState, dataset.ReportResults,
          dataset.GanttViewerState,
          dataset.HighlightState, dataset.CurrentPeriodView, report,
          dataset.TableEditorState, dataset.DetailComboBoxOrder,
          dataset.PerfComboBoxOrder, dataset.GanttChart,
          dataset.RowGeometryResults);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        new Model(model.SettingsData, model.CalendarExceptions,
          model.Files, model.CurrentlyShownDateCellColor,
          FSharpValueOption<DatasetModel<GanttViewState>>.
            NewValueSome(newdataset),
          model.MaybeResults, model.Page,
          model.Minimized, model.LogZoom, model.LogSearch,
          model.LazyPageModel,
          model.FileIdToActivityHighlightLocalAnnot,
          model.ObjectPollCounter,
          model.VertexIdsFlight, model.ReportSettings,
          model.CalendarPopup, model.TimelineNodeId, model.CycleIdx,
          model.Time12HourFmt, model.CurrEventsPageNo,
          model.CurrEventsFileIdx, model.SearchFreeTextInEventsTab,
          model.EventsFilter, model.EventsSortColumn,
          model.EventsSortDescending
        ),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Same as the index-based jump, but the section is named directly by its ReportSection value.
  /// </summary>
  internal sealed class iv : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public ReportSection section;


    [DebuggerNonUserCode]
    internal iv(Model model, ReportSection section)
    {
      this.model = model;

      this.section = section;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      ReportData report =
        goToSection(dataset.ReportResults.panelReportResults,
          model.ReportSettings, dataset.PerfComboBoxOrder.Order,
          dataset.ReportData, dataset.TableEditorState,
          dataset.CurrentPeriodView, section);

      DatasetModel<GanttViewState> newdataset = new(dataset.Files, dataset.SchemaState,
          dataset.FileState, dataset.ViewerState, dataset.ReportResults,
          dataset.GanttViewerState,
          dataset.HighlightState, dataset.CurrentPeriodView, report,
          dataset.TableEditorState, dataset.DetailComboBoxOrder,
          dataset.PerfComboBoxOrder, dataset.GanttChart,
          dataset.RowGeometryResults);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        new Model(model.SettingsData, model.CalendarExceptions,
          model.Files, model.CurrentlyShownDateCellColor,
          FSharpValueOption<DatasetModel<GanttViewState>>.
            NewValueSome(newdataset),
          model.MaybeResults, model.Page,
          model.Minimized, model.LogZoom, model.LogSearch,
          model.LazyPageModel,
          model.FileIdToActivityHighlightLocalAnnot,
          model.ObjectPollCounter,
          model.VertexIdsFlight, model.ReportSettings,
          model.CalendarPopup, model.TimelineNodeId, model.CycleIdx,
          model.Time12HourFmt, model.CurrEventsPageNo,
          model.CurrEventsFileIdx, model.SearchFreeTextInEventsTab,
          model.EventsFilter, model.EventsSortColumn,
          model.EventsSortDescending
        ),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Sets the period shown by the current report section; the dataset's period view and ReportData
  /// are both updated from the result.
  /// </summary>
  internal sealed class iw : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public int periodId;


    [DebuggerNonUserCode]
    internal iw(Model model, int periodId)
    {
      this.model = model;

      this.periodId = periodId;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      ReportData report;

      ActivityHistogramsView periodView;

      FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmd;

      // A negative period id means no period is selected: the combo box index is cleared and the
      // period view is left as it was, then the period combo boxes are asked to refresh so they
      // show the cleared state.
      if (periodId < 0)
      {
        report = dataset.ReportData.ClearComboBoxIndex();

        periodView = dataset.CurrentPeriodView;

        cmd = Elmish.Cmd.OfFunc.result(Msg.RefreshCurrentPeriodComboBoxes);
      }
      else
      {
        // A non-negative period keeps the current section only when it is one that shows
        // per-period content; from any other section this also queues a jump to report section
        // index 1.
        switch (dataset.ReportData.CurrentSection)
        {
          case ReportSection.PeriodDetailSection:
          case ReportSection.PerformanceSection:
          case ReportSection.ActivityHistogramsSection:
            cmd = FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
              .Empty;

            break;
          default:
            cmd = Elmish.Cmd.OfFunc.result(
              Msg.NewGoToReportSectionIdx(1));

            break;
        }

        // setCurrentPeriod returns both the updated report data and the activity histogram view
        // for the chosen period; both go into the new dataset, so the histogram view stays in step
        // with the chosen period.
        Tuple<ReportData, ActivityHistogramsView>
          tuple = setCurrentPeriod(
            dataset.ReportResults.panelReportResults,
            dataset.PerfComboBoxOrder.Order, dataset.ReportData,
            dataset.TableEditorState, dataset.CurrentPeriodView,
            periodId);

        ReportData item = tuple.Item1;

        report = item;


        ActivityHistogramsView actsHistView =
          tuple.Item2;

        periodView = actsHistView;
      }

      DatasetModel<GanttViewState> newdataset = new(dataset.Files, dataset.SchemaState,
          dataset.FileState, dataset.ViewerState, dataset.ReportResults,
          dataset.GanttViewerState,
          dataset.HighlightState, periodView, report,
          dataset.TableEditorState, dataset.DetailComboBoxOrder,
          dataset.PerfComboBoxOrder, dataset.GanttChart,
          dataset.RowGeometryResults);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        new Model(model.SettingsData, model.CalendarExceptions,
          model.Files, model.CurrentlyShownDateCellColor,
          FSharpValueOption<DatasetModel<GanttViewState>>.
            NewValueSome(newdataset),
          model.MaybeResults, model.Page,
          model.Minimized, model.LogZoom, model.LogSearch,
          model.LazyPageModel,
          model.FileIdToActivityHighlightLocalAnnot,
          model.ObjectPollCounter,
          model.VertexIdsFlight, model.ReportSettings,
          model.CalendarPopup, model.TimelineNodeId, model.CycleIdx,
          model.Time12HourFmt, model.CurrEventsPageNo,
          model.CurrEventsFileIdx, model.SearchFreeTextInEventsTab,
          model.EventsFilter, model.EventsSortColumn,
          model.EventsSortDescending
        ),
        cmd);
    }
  }


  /// <summary>
  /// Handles choosing a period for the period detail section. It changes only the combo box state
  /// and leaves the rest to queued messages.
  /// </summary>
  internal sealed class ix : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public int periodId;


    [DebuggerNonUserCode]
    internal ix(Model model, int periodId)
    {
      this.model = model;

      this.periodId = periodId;
    }


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      ReportData report;

      FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> cmd;

      // Same negative-id rule as the current-period handler: clear the combo box index and refresh
      // the combo boxes, with no section change.
      if (periodId < 0)
      {
        report = dataset.ReportData.ClearComboBoxIndex();

        cmd = Elmish.Cmd.OfFunc.result(Msg.RefreshCurrentPeriodComboBoxes);
      }
      else
      {
        // Selecting a period always ends on the period detail section. From any other section two
        // messages are batched, the section change first and then the period detail, so the period
        // detail is loaded into the section that is about to be shown.
        switch (dataset.ReportData.CurrentSection)
        {
          case ReportSection.PeriodDetailSection:
            {
              // GoToPeriodDetail is queued only when the period differs from
              // ReportData.CurrentPeriod; re-selecting the shown period sends nothing, so the
              // detail is not rebuilt for the same value.
              if (dataset.ReportData.CurrentPeriod != periodId)
              {
                cmd =
                  Elmish.Cmd.OfFunc.result(Msg.NewGoToPeriodDetail(periodId));
              }
              else
              {
                cmd = FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
                  .Empty;
              }

              break;
            }
          default:
          {
              // When the period is already current, only the section change is queued, because the
              // detail for that period is already held in ReportData.
              if (dataset.ReportData.CurrentPeriod != periodId)
              {
                cmd = Elmish.Cmd.batch(ListModule.OfArray(
                  new[]
                  {
                    Elmish.Cmd.OfFunc.result(Msg.NewGoToReportSection(
                      ReportSection.PeriodDetailSection)),
                    Elmish.Cmd.OfFunc.result(Msg.
                      NewGoToPeriodDetail(periodId))
                  }));
              }
              else
              {
                cmd =
                  Elmish.Cmd.OfFunc.result(Msg.NewGoToReportSection(
                    ReportSection.PeriodDetailSection));
              }

              break;
            }
        }

        // ReportData is passed through unchanged here; the period itself is changed later by the
        // queued messages, not in this step.
        report = dataset.ReportData;
      }

      DatasetModel<GanttViewState> newdataset = new(dataset.Files, dataset.SchemaState,
          dataset.FileState, dataset.ViewerState, dataset.ReportResults,
          dataset.GanttViewerState,
          dataset.HighlightState, dataset.CurrentPeriodView, report,
          dataset.TableEditorState, dataset.DetailComboBoxOrder,
          dataset.PerfComboBoxOrder, dataset.GanttChart,
          dataset.RowGeometryResults);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        new Model(model.SettingsData, model.CalendarExceptions,
          model.Files, model.CurrentlyShownDateCellColor,
          FSharpValueOption<DatasetModel<GanttViewState>>.
            NewValueSome(newdataset),
          model.MaybeResults, model.Page,
          model.Minimized, model.LogZoom, model.LogSearch,
          model.LazyPageModel,
          model.FileIdToActivityHighlightLocalAnnot,
          model.ObjectPollCounter,
          model.VertexIdsFlight, model.ReportSettings,
          model.CalendarPopup, model.TimelineNodeId, model.CycleIdx,
          model.Time12HourFmt, model.CurrEventsPageNo,
          model.CurrEventsFileIdx, model.SearchFreeTextInEventsTab,
          model.EventsFilter, model.EventsSortColumn,
          model.EventsSortDescending
        ),
        cmd);
    }
  }


  internal sealed partial class iy : FSharpFunc<DatasetModel<GanttViewState>,
    Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    public int periodId;


    [DebuggerNonUserCode]
    internal iy(Model model, int periodId)
    {
      this.model = model;

      this.periodId = periodId;
    }
  }
}
