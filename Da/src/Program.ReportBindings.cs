/*
 * Supplies singleton F# function objects that map a state pair, a Program.Model plus a dataset
 * model over Gantt view state, either to report values for display or to Msg values. Getters read
 * fields of the report data, mostly from its overview. Setters ignore the state and wrap the
 * incoming value in the matching Msg case. Commands take an untyped parameter, act only when it
 * has the expected runtime type, and otherwise return Msg.NoOp or ValueNone. Several commands also
 * check the model's modal display before producing a message.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.FSharp.Core;
using Da.Shared;
using static Da.Report.Core;
using UtilFs.Collections;
using BindingState = System.Tuple<Da.Program.Model, Da.Annotations.DatasetModel<Da.Gantt.GanttViewState>>;

namespace Da {
    public static partial class Program {

        internal sealed partial class ActivateActivityCommand : OptimizedClosures.FSharpFunc<object, BindingState, Msg> {
            /// <summary>
            /// The first argument is the raw command parameter and the second the current state. A
            /// Msg is built only when the parameter is an ActivateActivityCommandOptions carrying
            /// an activity id.
            /// </summary>
            public override Msg Invoke(object param, BindingState state) {
                if (param is ActivateActivityCommandOptions options) {
                    FSharpValueOption<int> actId = options.actId;
                    // An options object whose actId is ValueNone falls through to NoOp, the same
                    // as a parameter of any other type, so activateActivityMsg is reached only
                    // with a present id.
                    if (actId.IsSome) {
                        // Both halves of the state, the whole options object and the id option
                        // itself are passed on, with null as the last argument.
                        return activateActivityMsg(state.Item1, state.Item2, options, actId, null);
                    }
                }
                return Msg.NoOp;
            }
            internal static readonly ActivateActivityCommand Instance = new ActivateActivityCommand();
        }

        /// Goes to the forward pass mode's change unless the analysis is under way.
        internal sealed class ForwardPassCommand : OptimizedClosures.FSharpFunc<object, BindingState, Msg> {
            /// <summary>
            /// The parameter must be a boxed ForwardPassMode. Anything else, including null, fails
            /// the type pattern and yields NoOp.
            /// </summary>
            public override Msg Invoke(object param, BindingState state) {
                if (param is Drarotro.Scheduling.ForwardPassMode mode) {
                    // While the analysis runs (its progress shown) a request is dropped rather
                    // than queued.
                    if (state.Item1.modalDisplay.IsCalculationProgress) {
                        return Msg.NoOp;
                    }
                    return goToForwardPassModeMsg(state.Item1, mode, null);
                }
                return Msg.NoOp;
            }
            /// <summary>
            /// The class has no fields, so this one shared instance serves every call.
            /// </summary>
            internal static readonly ForwardPassCommand Instance = new ForwardPassCommand();
        }

        /// True for engine event nodes raised by the given forward pass mode.
        internal sealed class IsEngineEventOfMode : FSharpFunc<TimelineNode, bool> {
            /// <summary>
            /// This is the mode the predicate compares against, set once by the constructor. Unlike
            /// the other types here there is no shared Instance, so each mode needs its own object.
            /// </summary>
            public Drarotro.Scheduling.ForwardPassMode mode;
            internal IsEngineEventOfMode(Drarotro.Scheduling.ForwardPassMode mode) {
                this.mode = mode;
            }
            public override bool Invoke(TimelineNode node) {
                // Nodes that are not engine events never match, whatever their mode.
                if (node.NodeType is TimelineNodeType.EngineEvent engineEvent) {
                    // Comparison goes through F#'s generic equality comparer, so it follows the
                    // mode type's own equality rather than a plain reference check.
                    return engineEvent.item.mode.Equals(mode, LanguagePrimitives.GenericEqualityComparer);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the whole report data object. The narrower getters below each read one part of
        /// that same object.
        /// </summary>
        internal sealed class GetReport : FSharpFunc<BindingState, ReportData> {
            public override ReportData Invoke(BindingState state) {
                return state.Item2.reportData;
            }
            internal static readonly GetReport Instance = new GetReport();
        }

        /// <summary>
        /// The project finish chart's series mode and x-axis mode are two separate fields of the
        /// report overview, each with its own getter and setter pair.
        /// </summary>
        internal sealed class GetProjectFinishChartSeriesMode : FSharpFunc<BindingState, CurCumChartSeriesMode> {
            public override CurCumChartSeriesMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.projectFinishChartSeriesMode;
            }
            internal static readonly GetProjectFinishChartSeriesMode Instance = new GetProjectFinishChartSeriesMode();
        }

        /// <summary>
        /// The state argument is ignored. This setter does not change the stored mode itself; it
        /// only builds the message that carries the chosen mode.
        /// </summary>
        internal sealed class SetProjectFinishChartSeriesMode : OptimizedClosures.FSharpFunc<CurCumChartSeriesMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartSeriesMode mode, BindingState state) {
                return Msg.NewSetProjectFinishChartSeriesMode(mode);
            }
            internal static readonly SetProjectFinishChartSeriesMode Instance = new SetProjectFinishChartSeriesMode();
        }

        /// <summary>
        /// Reads the x-axis counterpart of the series mode above, from the same overview.
        /// </summary>
        internal sealed class GetProjectFinishChartXAxisMode : FSharpFunc<BindingState, CurCumChartXAxisMode> {
            public override CurCumChartXAxisMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.projectFinishChartXAxisMode;
            }
            internal static readonly GetProjectFinishChartXAxisMode Instance = new GetProjectFinishChartXAxisMode();
        }

        internal sealed class SetProjectFinishChartXAxisMode : OptimizedClosures.FSharpFunc<CurCumChartXAxisMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartXAxisMode mode, BindingState state) {
                return Msg.NewSetProjectFinishChartXAxisMode(mode);
            }
            internal static readonly SetProjectFinishChartXAxisMode Instance = new SetProjectFinishChartXAxisMode();
        }

        /// <summary>
        /// The CumAccel chart follows the same getter and setter pattern, with its own series mode
        /// field.
        /// </summary>
        internal sealed class GetCumAccelChartSeriesMode : FSharpFunc<BindingState, CurCumChartSeriesMode> {
            public override CurCumChartSeriesMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.cumAccelChartSeriesMode;
            }
            internal static readonly GetCumAccelChartSeriesMode Instance = new GetCumAccelChartSeriesMode();
        }

        /// <summary>
        /// As with the other setters, the result depends only on the mode passed in.
        /// </summary>
        internal sealed class SetCumAccelChartSeriesMode : OptimizedClosures.FSharpFunc<CurCumChartSeriesMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartSeriesMode mode, BindingState state) {
                return Msg.NewSetCumAccelChartSeriesMode(mode);
            }
            internal static readonly SetCumAccelChartSeriesMode Instance = new SetCumAccelChartSeriesMode();
        }

        /// <summary>
        /// This is the CumAccel chart's x-axis field, independent of its series mode.
        /// </summary>
        internal sealed class GetCumAccelChartXAxisMode : FSharpFunc<BindingState, CurCumChartXAxisMode> {
            public override CurCumChartXAxisMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.cumAccelChartXAxisMode;
            }
            internal static readonly GetCumAccelChartXAxisMode Instance = new GetCumAccelChartXAxisMode();
        }

        internal sealed class SetCumAccelChartXAxisMode : OptimizedClosures.FSharpFunc<CurCumChartXAxisMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartXAxisMode mode, BindingState state) {
                return Msg.NewSetCumAccelChartXAxisMode(mode);
            }
            internal static readonly SetCumAccelChartXAxisMode Instance = new SetCumAccelChartXAxisMode();
        }

        /// <summary>
        /// The ProjectRemDur chart repeats the pattern with its own series and axis fields in the
        /// overview.
        /// </summary>
        internal sealed class GetProjectRemDurChartSeriesMode : FSharpFunc<BindingState, CurCumChartSeriesMode> {
            public override CurCumChartSeriesMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.projectRemDurChartSeriesMode;
            }
            internal static readonly GetProjectRemDurChartSeriesMode Instance = new GetProjectRemDurChartSeriesMode();
        }

        /// <summary>
        /// This setter also ignores the state and only wraps the mode.
        /// </summary>
        internal sealed class SetProjectRemDurChartSeriesMode : OptimizedClosures.FSharpFunc<CurCumChartSeriesMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartSeriesMode mode, BindingState state) {
                return Msg.NewSetProjectRemDurChartSeriesMode(mode);
            }
            internal static readonly SetProjectRemDurChartSeriesMode Instance = new SetProjectRemDurChartSeriesMode();
        }

        internal sealed class GetProjectRemDurChartXAxisMode : FSharpFunc<BindingState, CurCumChartXAxisMode> {
            public override CurCumChartXAxisMode Invoke(BindingState state) {
                return state.Item2.reportData.overview.projectRemDurChartXAxisMode;
            }
            internal static readonly GetProjectRemDurChartXAxisMode Instance = new GetProjectRemDurChartXAxisMode();
        }

        internal sealed class SetProjectRemDurChartXAxisMode : OptimizedClosures.FSharpFunc<CurCumChartXAxisMode, BindingState, Msg> {
            public override Msg Invoke(CurCumChartXAxisMode mode, BindingState state) {
                return Msg.NewSetProjectRemDurChartXAxisMode(mode);
            }
            internal static readonly SetProjectRemDurChartXAxisMode Instance = new SetProjectRemDurChartXAxisMode();
        }

        /// <summary>
        /// All four export commands ignore the state and return one fixed message each, so unlike
        /// the parameter-checking commands they never yield NoOp.
        /// </summary>
        internal sealed class LaunchReportExportCommand : FSharpFunc<BindingState, Msg> {
            public override Msg Invoke(BindingState state) {
                return Msg.LaunchReportExport;
            }
            internal static readonly LaunchReportExportCommand Instance = new LaunchReportExportCommand();
        }

        /// <summary>
        /// Returns the ExportReport message unconditionally.
        /// </summary>
        internal sealed class ExportReportCommand : FSharpFunc<BindingState, Msg> {
            public override Msg Invoke(BindingState state) {
                return Msg.ExportReport;
            }
            internal static readonly ExportReportCommand Instance = new ExportReportCommand();
        }

        /// <summary>
        /// Returns the CancelReportExport message unconditionally.
        /// </summary>
        internal sealed class CancelReportExportCommand : FSharpFunc<BindingState, Msg> {
            public override Msg Invoke(BindingState state) {
                return Msg.CancelReportExport;
            }
            internal static readonly CancelReportExportCommand Instance = new CancelReportExportCommand();
        }

        /// <summary>
        /// Returns the CloseReportExport message unconditionally.
        /// </summary>
        internal sealed class CloseReportExportCommand : FSharpFunc<BindingState, Msg> {
            public override Msg Invoke(BindingState state) {
                return Msg.CloseReportExport;
            }
            internal static readonly CloseReportExportCommand Instance = new CloseReportExportCommand();
        }

        /// <summary>
        /// Exposes the whole overview, the same object the chart mode getters above read from.
        /// </summary>
        internal sealed class GetProjectOverview : FSharpFunc<BindingState, ProjectOverviewData> {
            public override ProjectOverviewData Invoke(BindingState state) {
                return state.Item2.reportData.overview;
            }
            internal static readonly GetProjectOverview Instance = new GetProjectOverview();
        }

        /// <summary>
        /// Returns the array exposed by rawArrayUnsafe, which is the same array GetCurrentPeriod
        /// indexes.
        /// </summary>
        internal sealed class GetPeriods : FSharpFunc<BindingState, PeriodData[]> {
            public override PeriodData[] Invoke(BindingState state) {
                return state.Item2.reportData.periods.rawArrayUnsafe;
            }
            internal static readonly GetPeriods Instance = new GetPeriods();
        }

        internal sealed class GetCurrentPeriod : FSharpFunc<BindingState, PeriodData> {
            public override PeriodData Invoke(BindingState state) {
                // The index read here is the same __currentPeriod that GetDetailPeriodId reports.
                ReportData report = state.Item2.reportData;
                // The index is used directly against the raw array with no bounds check, so
                // the current period must lie within the periods; an empty period array or an
                // out-of-range index throws here.
                return report.periods.rawArrayUnsafe[report.__currentPeriod];
            }
            internal static readonly GetCurrentPeriod Instance = new GetCurrentPeriod();
        }

        internal sealed class GetCurrentSection : FSharpFunc<BindingState, ReportSection> {
            public override ReportSection Invoke(BindingState state) {
                // Reads the current section straight from the report data. Section changes arrive
                // through GoToReportSectionIdxCommand.
                return state.Item2.reportData.currentSection;
            }
            internal static readonly GetCurrentSection Instance = new GetCurrentSection();
        }

        internal sealed class GetActivityTimeSeries : FSharpFunc<BindingState, ObservableCollection<ActivityTimeSeries>> {
            public override ObservableCollection<ActivityTimeSeries> Invoke(BindingState state) {
                // A fresh collection of the histograms' active series on each read.
                return new ObservableCollection<ActivityTimeSeries>(state.Item2.activityHistograms.activeTimeSeries);
            }
            internal static readonly GetActivityTimeSeries Instance = new GetActivityTimeSeries();
        }

        /// <summary>
        /// Reorder events must arrive as ActivityTimeSeriesReorderedEventArgs. The args object is
        /// forwarded as is, and the state is not consulted.
        /// </summary>
        internal sealed class ActivityTimeSeriesReorderedCommand : OptimizedClosures.FSharpFunc<object, BindingState, Msg> {
            public override Msg Invoke(object param, BindingState state) {
                if (param is ActivityTimeSeriesReorderedEventArgs args) {
                    return Msg.NewActivityTimeSeriesReordered(args);
                }
                return Msg.NoOp;
            }
            internal static readonly ActivityTimeSeriesReorderedCommand Instance = new ActivityTimeSeriesReorderedCommand();
        }

        /// <summary>
        /// Only an ActivityTimeSeries parameter is accepted. A null parameter fails the type
        /// pattern and yields NoOp.
        /// </summary>
        internal sealed class AddActivityTimeSeriesCommand : OptimizedClosures.FSharpFunc<object, BindingState, Msg> {
            public override Msg Invoke(object param, BindingState state) {
                if (param is ActivityTimeSeries series) {
                    return Msg.NewAddActivityTimeSeries(series);
                }
                return Msg.NoOp;
            }
            internal static readonly AddActivityTimeSeriesCommand Instance = new AddActivityTimeSeriesCommand();
        }

        /// <summary>
        /// Mirrors the add command: the same type test, producing the removal message instead.
        /// </summary>
        internal sealed class RemoveActivityTimeSeriesCommand : OptimizedClosures.FSharpFunc<object, BindingState, Msg> {
            public override Msg Invoke(object param, BindingState state) {
                if (param is ActivityTimeSeries series) {
                    return Msg.NewRemoveActivityTimeSeries(series);
                }
                return Msg.NoOp;
            }
            internal static readonly RemoveActivityTimeSeriesCommand Instance = new RemoveActivityTimeSeriesCommand();
        }

        /// <summary>
        /// Shares its index with GetCurrentPeriod, so the id shown and the period returned come
        /// from the same field.
        /// </summary>
        internal sealed class GetDetailPeriodId : FSharpFunc<BindingState, int> {
            public override int Invoke(BindingState state) {
                return state.Item2.reportData.__currentPeriod;
            }
            internal static readonly GetDetailPeriodId Instance = new GetDetailPeriodId();
        }

        internal sealed class SetDetailPeriodId : OptimizedClosures.FSharpFunc<int, BindingState, Msg> {
            /// <summary>
            /// Unlike GoToPeriodDetailCommand, this setter builds GoToPeriodDetail without checking
            /// the modal display.
            /// </summary>
            public override Msg Invoke(int periodId, BindingState state) {
                return Msg.NewGoToPeriodDetail(periodId);
            }
            internal static readonly SetDetailPeriodId Instance = new SetDetailPeriodId();
        }

        /// Navigates to a report section, only while no modal is open.
        internal sealed class GoToReportSectionIdxCommand : OptimizedClosures.FSharpFunc<object, BindingState, FSharpValueOption<Msg>> {
            /// <summary>
            /// Example: a boxed int 2 with modalDisplay equal to NoModal gives
            /// ValueSome(GoToReportSectionIdx 2). The same 2 while any modal is shown, or a boxed
            /// long 2, or the string "2", gives ValueNone.
            /// </summary>
            public override FSharpValueOption<Msg> Invoke(object param, BindingState state) {
                // The type test runs first, so the modal comparison is skipped for parameters that
                // are not int.
                if (param is int sectionIdx
                    && state.Item1.modalDisplay.Equals(Program.ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)) {
                    return FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToReportSectionIdx(sectionIdx));
                }
                return FSharpValueOption<Msg>.ValueNone;
            }
            internal static readonly GoToReportSectionIdxCommand Instance = new GoToReportSectionIdxCommand();
        }

        /// Navigates to a period's detail, only while no modal is open.
        internal sealed class GoToPeriodDetailCommand : OptimizedClosures.FSharpFunc<object, BindingState, FSharpValueOption<Msg>> {
            /// <summary>
            /// The gate is the same as for sections: an exact boxed int and NoModal. The period id
            /// is passed through unchecked against the periods array.
            /// </summary>
            public override FSharpValueOption<Msg> Invoke(object param, BindingState state) {
                if (param is int periodId
                    && state.Item1.modalDisplay.Equals(Program.ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)) {
                    return FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToPeriodDetail(periodId));
                }
                return FSharpValueOption<Msg>.ValueNone;
            }
            internal static readonly GoToPeriodDetailCommand Instance = new GoToPeriodDetailCommand();
        }

        /// Navigates to a period's overview, only while no modal is open.
        internal sealed class GoToPeriodOverviewCommand : OptimizedClosures.FSharpFunc<object, BindingState, FSharpValueOption<Msg>> {
            /// <summary>
            /// Identical gating to the detail command; only the message case differs.
            /// </summary>
            public override FSharpValueOption<Msg> Invoke(object param, BindingState state) {
                if (param is int periodId
                    && state.Item1.modalDisplay.Equals(Program.ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)) {
                    return FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToPeriodOverview(periodId));
                }
                return FSharpValueOption<Msg>.ValueNone;
            }
            internal static readonly GoToPeriodOverviewCommand Instance = new GoToPeriodOverviewCommand();
        }

        internal sealed partial class NavigateCommand : OptimizedClosures.FSharpFunc<object, BindingState, FSharpValueOption<Msg>> {
            internal NavigateCommand() {
            }

            /// <summary>
            /// Both arguments go unchanged to goToPeriodCumAccel, which alone decides whether a
            /// message results.
            /// </summary>
            public override FSharpValueOption<Msg> Invoke(object param, BindingState state) => goToPeriodCumAccel(param, state);

            internal static readonly NavigateCommand Instance = new NavigateCommand();
        }
    }
}
