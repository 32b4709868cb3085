/*
 * Update steps for the selection, activity-find and report-navigation messages, each written as a
 * closure over the current Model and the message's arguments that turns the active dataset into a
 * new Model plus a list of follow-up Elmish commands. Most of these closures rebuild a
 * DatasetModel with one or two fields swapped and hand it to WithDataset, leaving every other
 * field as it was. selectTimelineNodeAt converts a timeline node into event and simulation
 * pointers, pushes the new point into the Gantt data managers, and builds a fresh TimelineState.
 * selectActivityAt works from the node already stored in the timeline state, so a node must be
 * selected before an activity can be selected at it. The small projection classes and their static
 * instances (cnf, cng, cnh, cni) carry no state and can be shared.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Controls;
using static Da.Report.ActivityHistograms;
using Da.Shared;
using Elmish;
using Da.Views;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using ScheduleStructure = Da.ScheduleStructure;
using static Da.Annotations;
using static Da.Gantt;
using static Da.Report.Core;
namespace Da;

public static partial class Program
{
  /// <summary>
  /// Selects a timeline node when props holds a selection tuple; with ValueNone it calls cis with a
  /// null third argument instead. It never emits commands.
  /// </summary>
  internal sealed class ii :
    FSharpFunc<DatasetModel<GanttViewState>,
      Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>>
  {
    public Model model;

    /// <summary>
    /// The tuple, in order: instant to visit, whether the list box raises its selection-changed
    /// event, node id, and list box scroll mode. This is the same layout selectTimelineNodeAt takes
    /// apart.
    /// </summary>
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

      // A Tag of 0 is ValueNone.
      if (props.Tag == 0)
      {
        newDataset = cis(model, dataset, null);
      }
      else
      {
        newDataset = selectTimelineNodeAt(model, props.Item, dataset);
      }

      DatasetModel<GanttViewState> datasett = newDataset;


      // The modal display is passed through unchanged, so this closure only swaps the dataset.
      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        WithDataset(model, model.modalDisplay, datasett),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Maps a node pointer to its node id. It keeps no state, so the single cnf instance is shared.
  /// </summary>
  internal sealed class ij : FSharpFunc<TimelineNodePtr, int>
  {
    [DebuggerNonUserCode]
    internal ij()
    {
    }


    public override int Invoke(TimelineNodePtr nodePtr)
    {
      return nodePtr.NodeId;
    }

    internal static readonly ij cnf = new();
  }


  /// <summary>
  /// Projects a visual structure to its network render inputs. The shared instance is cng.
  /// </summary>
  internal sealed class ik :
    FSharpFunc<ScheduleStructure.VisualStructure, NetworkRenderInputs>
  {
    [DebuggerNonUserCode]
    internal ik()
    {
    }


    public override NetworkRenderInputs Invoke(ScheduleStructure.VisualStructure visual)
    {
      return visual.networkRenderInputs;
    }

    internal static readonly ik cng = new();
  }


  /// <summary>
  /// Selects an activity at the timeline's current node and does nothing if no node is selected.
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
      FSharpValueOption<TimelineNodePtr> nodePtr = dataset.timelineState.selectedNode;

      // When no node is selected, the same model comes back with no commands, so the activity
      // selection is dropped rather than deferred.
      return nodePtr.Tag == 0
        ? new
          Tuple<Model,
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
            model,
            FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
              .Empty
          )
        : selectActivityAt(model, args, dataset, nodePtr.Item);
    }
  }


  /// <summary>
  /// Returns its argument unchanged, for example 7 gives 7. The shared instance is cnh.
  /// </summary>
  internal sealed class im : FSharpFunc<int, int>
  {
    [DebuggerNonUserCode]
    internal im()
    {
    }


    public override int Invoke(int id)
    {
      return id * 1;
    }

    internal static readonly im cnh = new();
  }


  /// <summary>
  /// Projects an activity geometry to its integer geometry field. The shared instance is cni.
  /// </summary>
  internal sealed class io : FSharpFunc<Trees.ActivityGeometry, int>
  {
    [DebuggerNonUserCode]
    internal io()
    {
    }


    public override int Invoke(Trees.ActivityGeometry geom)
    {
      return geom.geometry;
    }

    internal static readonly io cni = new();
  }


  /// <summary>
  /// Captured state for a deferred call that centres the network view on a vertex.
  /// </summary>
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
    /// vertexId.Value throws on ValueNone, so a vertex id must be present before this runs.
    /// </summary>
    internal void Invoke()
    {
      dataset.networkViewState.controller.FocusOnVertex(vertexId.Value);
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
    /// rowId.Value throws when rowId is ValueNone, so this must only run with a row id present.
    /// </summary>
    internal void Invoke()
    {
      model.ganttController.FocusOnBar(new BarFocusArgs(rowId.Value, BarFocusBehavior.FocusOnBar));
    }
  }


  /// <summary>
  /// Looks up the element handle for the requested activity and sends it on as a SetActivityToFind
  /// message. The model itself is returned unchanged.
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
      // A null ActId becomes ValueNone, so the message then carries no handle but still carries
      // the focus flag.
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
  /// Resolves an activity id to its element handle through the dataset's global activity views,
  /// passing the id as ValueSome.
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
      return dataset.elementViews.globalActivityViews.GetActivityElementHandle(
        FSharpValueOption<int>.NewValueSome(actId * 1));
    }
  }


  /// <summary>
  /// Jumps the report to the section at a table-of-contents index and replaces only reportData in
  /// the dataset.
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
        goToSectionWithIdx(dataset.partitioned.simulated,
          model.reportTableOfContentsController, dataset.ganttViewState.laneShadingProfiles,
          dataset.reportData, dataset.arrowsAnalysis,
          dataset.activityHistograms, index);

      // This copies every field except reportData. The argument order must match the DatasetModel
      // constructor, so a new field there needs a new slot here as well.
      DatasetModel<GanttViewState> newdataset = new(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, report, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, dataset.activityFind);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        WithDataset(model, model.modalDisplay, newdataset),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Does the same as iu but targets a ReportSection value instead of an index.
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
        goToSection(dataset.partitioned.simulated,
          model.reportTableOfContentsController, dataset.ganttViewState.laneShadingProfiles,
          dataset.reportData, dataset.arrowsAnalysis,
          dataset.activityHistograms, section);

      DatasetModel<GanttViewState> newdataset = new(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, report, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, dataset.activityFind);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        WithDataset(model, model.modalDisplay, newdataset),
        FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
          .Empty);
    }
  }


  /// <summary>
  /// Sets the report's current period, or clears it when periodId is negative. It replaces both
  /// reportData and the activity histogram view.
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

      // Any negative periodId means no period. The combo box index is cleared and a message tells
      // the period combo boxes to refresh. The histograms are kept as they are.
      if (periodId < 0)
      {
        report = dataset.reportData.ClearComboBoxIndex();

        periodView = dataset.activityHistograms;

        cmd = Elmish.Cmd.OfFunc.result(Msg.RefreshCurrentPeriodComboBoxes);
      }
      else
      {
        // Progress, AccelExpl and Quickview already show per-period content, so they stay put. Any
        // other section triggers a jump to the section at index 1.
        switch (dataset.reportData.currentSection)
        {
          case ReportSection.Progress:
          case ReportSection.AccelExpl:
          case ReportSection.Quickview:
            cmd = FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>
              .Empty;

            break;
          default:
            cmd = Elmish.Cmd.OfFunc.result(
              Msg.NewGoToReportSectionIdx(1));

            break;
        }

        // setCurrentPeriod returns the updated report and histogram view together. Both are then
        // written into the new dataset.
        Tuple<ReportData, ActivityHistogramsView>
          tuple = setCurrentPeriod(
            dataset.partitioned.simulated,
            dataset.ganttViewState.laneShadingProfiles, dataset.reportData,
            dataset.arrowsAnalysis, dataset.activityHistograms,
            periodId);

        ReportData item = tuple.Item1;

        report = item;


        ActivityHistogramsView actsHistView =
          tuple.Item2;

        periodView = actsHistView;
      }

      DatasetModel<GanttViewState> newdataset = new(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, periodView, report, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, dataset.activityFind);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        WithDataset(model, model.modalDisplay, newdataset),
        cmd);
    }
  }


  /// <summary>
  /// Opens the period detail for periodId inside the Progress section. Unlike iw, it leaves
  /// reportData alone when periodId is not negative and lets the emitted messages do the work.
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

      if (periodId < 0)
      {
        report = dataset.reportData.ClearComboBoxIndex();

        cmd = Elmish.Cmd.OfFunc.result(Msg.RefreshCurrentPeriodComboBoxes);
      }
      else
      {
        switch (dataset.reportData.currentSection)
        {
          case ReportSection.Progress:
            {
              // No message is sent when the period already shown equals periodId, so choosing the
              // same period again does nothing.
              if (dataset.reportData.__currentPeriod != periodId)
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
              // Outside Progress, the batch lists the switch to Progress before the period detail.
              // If the period is already current, only the section switch is sent.
              if (dataset.reportData.__currentPeriod != periodId)
              {
                cmd = Elmish.Cmd.batch<FSharpList<FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>, Msg>(ListModule.OfArray(
                  new[]
                  {
                    Elmish.Cmd.OfFunc.result(Msg.NewGoToReportSection(
                      ReportSection.Progress)),
                    Elmish.Cmd.OfFunc.result(Msg.
                      NewGoToPeriodDetail(periodId))
                  }));
              }
              else
              {
                cmd =
                  Elmish.Cmd.OfFunc.result(Msg.NewGoToReportSection(
                    ReportSection.Progress));
              }

              break;
            }
        }

        // The report stays unchanged here; any change arrives later through the GoToReportSection
        // and GoToPeriodDetail messages.
        report = dataset.reportData;
      }

      DatasetModel<GanttViewState> newdataset = new(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, report, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, dataset.activityFind);


      return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
        Unit>>>(
        WithDataset(model, model.modalDisplay, newdataset),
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


    public override Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>,
      Unit>>> Invoke(DatasetModel<GanttViewState> dataset)
    {
      return chartDrilldownSelectors(model, periodId, dataset);
    }
  }




  /// <summary>
  /// The node (selection: the instant to visit, whether the list box tells of the change, the
  /// node id, how the list box scrolls) becomes the timeline's point: the list box selects it,
  /// the instant drawn is the one given (else the node's start) with the target finish there,
  /// the details pane shows the node's details and the Gantt shows the schedule at that point.
  /// </summary>
  static DatasetModel<GanttViewState> selectTimelineNodeAt(Model model,
    ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode> selection, DatasetModel<GanttViewState> dataset)
  {
    var (instantToVisit, raiseSelectionChanged, nodeId, offsetMode) = selection;
    // The timeline list box is told about the selection first, and it raises its own event only
    // when raiseSelectionChanged is true.
    model.timelineController.Select(nodeId, offsetMode, raiseSelectionChanged);
    var timeline = dataset.partitioned.timeline;
    // With no instant given, the node's start instant is used, so a node starting at 240 is drawn
    // at 240.
    var instant = instantToVisit.IsSome ? instantToVisit.Item : TimelineModule.getStartInstant(timeline.nodesById[nodeId]);
    var nodePtr = new TimelineNodePtr(timeline, nodeId, instant);
    var eventPtr = TimelineModule.convertToEventPtr(nodePtr);
    // The node pointer becomes an event pointer and then a simulation pointer. The simulation
    // pointer picks the simulation whose inputs, outputs and mapping describe the schedule at this
    // point.
    var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, eventPtr);
    var sim = simPtr.currentSimulation;
    // inputsOutputs is disposed when the method returns, so everything that reads it, such as the
    // details and the forward pass, must finish inside this method.
    using var inputsOutputs = dataset.cache.getInputsAndOutputs(dataset.partitioned.customized, simPtr);
    var visual = ScheduleStructure.getVisualStructure(sim.diff.mapping);
    // When the mapping yields no visual structure, null is passed in place of the network render
    // inputs.
    var details = TimelineDetails.getForNode(dataset.cache, dataset.elementViews, dataset.partitioned, inputsOutputs, dataset.networkViewState.annotationState.annotationSetId, visual.IsSome ? visual.Value.networkRenderInputs : null, nodePtr);
    // The target's finish in the schedule at the instant (inside an event, part of the event's move).
    var forward = inputsOutputs.outputs.forwardPass;
    // If the backward pass targets an activity, the finish is that activity's remaining early
    // finish, indexed by the target's item. Otherwise it is the project finish.
    var targetFinish = sim.giz.backwardPassTarget is Drarotro.Scheduling.Engine.BackwardPassTarget.Activity target ? forward.actRemEarlyFinishes.rawArrayUnsafe[target.Item] : forward.projectFinish;
    var gantt = dataset.ganttViewState;
    // The Gantt repository and the detail and predecessor/successor table managers are repointed
    // only while the Gantt controller has session parameters. Without them, these managers are
    // left at their previous point.
    if (model.ganttController.SessionParams.HasValue)
    {
      ((GanttDataRepository)model.ganttController.SessionParams.Value.repository).UpdateData(dataset.partitioned, simPtr);
      gantt.selectedActivityDetailsManager.UpdateDataset(dataset.partitioned, simPtr);
      gantt.predsTableManager.UpdateDataset(dataset.partitioned, simPtr);
      gantt.succsTableManager.UpdateDataset(dataset.partitioned, simPtr);
      gantt.selectedWbsNodeDetailsManager.UpdateDataset(dataset.partitioned, simPtr);
      gantt.scheduleDetailsManager.UpdateDataset(dataset.partitioned, simPtr);
    }
    // The rows are asked for again at the point unless the options are locked.
    gantt = setLockFilterSortGroup(dataset.partitioned, eventPtr, gantt.lockFilterSortGroup, gantt);
    // Both instants are minute offsets from the schedule's base date. For example, an instant of
    // 90 shows as the base date plus 1 hour 30 minutes. The revision sort keys carry over from the
    // previous timeline state.
    var state = new TimelineState(FSharpValueOption<TimelineNodePtr>.NewValueSome(nodePtr), eventPtr, dataset.schedule.baseDate.AddMinutes(instant),
      dataset.schedule.baseDate.AddMinutes(targetFinish), dataset.timelineState.revisionSortKeys, details);
    // Only timelineState and the Gantt view state are replaced, and the caller wraps the result
    // with WithDataset.
    return new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, state, dataset.cache, dataset.activityHistograms, dataset.reportData,
      dataset.arrowsAnalysis, dataset.networkViewState, gantt, dataset.elementViews, dataset.activityFind);
  }


  /// <summary>
  /// The activity (none: no activity) becomes the Gantt's selected row at the node's point, its
  /// bar brought into view when asked.
  /// </summary>
  static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> selectActivityAt(Model model, SelectActivityArgs args,
    DatasetModel<GanttViewState> dataset, TimelineNodePtr nodePtr)
  {
    // This is the same pointer chain as in selectTimelineNodeAt, so the row lookup sees the
    // schedule at the selected node.
    var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(nodePtr));
    // A missing ActId leaves rowId as ValueNone, and selectRow is still called with it.
    var rowId = FSharpValueOption<int>.ValueNone;
    if (args.ActId.HasValue)
    {
      // The inputs are disposed at the end of this block, after the row id has been read from
      // them.
      using var inputs = dataset.cache.getInputs(dataset.partitioned.customized, simPtr);
      rowId = getRowIdFromActId(model.ganttController, dataset.ganttViewState.wbsActivityUnificationTree, inputs.inputs, args.ActId.Value);
    }
    // The row is centred in the list box (SeekCenter).
    var gantt = selectRow(dataset.cache, dataset.partitioned, simPtr, dataset.ganttViewState, model.ganttController, model.ganttSlimController, SuperListBoxSelectionOffsetMode.SeekCenter, rowId);
    // Checking rowId here keeps the focus closure from reading Value on ValueNone. An activity
    // with no row is selected without focusing.
    if (args.FocusOnActivity && rowId.IsSome)
      new iq(model, rowId).Invoke();
    // Only the Gantt view state changes. The timeline state is kept and no commands are sent.
    return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
      WithDataset(model, model.modalDisplay, new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache,
        dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, gantt, dataset.elementViews, dataset.activityFind)),
      FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
  }
}
