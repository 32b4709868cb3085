namespace Da;

using Controls;
using Da.Arrows.Core;
using Da.Arrows.View;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

public static partial class Program {
    public partial class Msg {
        public class ReanalysisCompletedAfterTargetChanged : Msg {
            public PartitionedDataset Item1;
            public ArrowsAnalysisResults Item2;
        }
        public class ReanalysisCompletedAfterNearCriticalEdit : Msg {
            public PartitionedDataset Item1;
            public ArrowsAnalysisResults Item2;
        }
        public class ReanalysisCompletedAfterAnalysisSettingsUpdated : Msg {
            public PartitionedDataset Item1;
            public ArrowsAnalysisResults Item2;
        }
        public class SelectNetworkNode : Msg {
            public NodeClickType Item1;
            public int Item2;
        }
        public class SetAnnotationPages : Msg {
            public AnnotationPage[] Item;
        }
        public class GoToNetworkActivity : Msg {
            public FSharpValueOption<int> Item;
        }
        public class GoToGanttActivity : Msg {
            public FSharpValueOption<int> Item1;
            public ActivityFocusBehavior focusBehvaior;
        }
        public class ChangeRevisionSortKey : Msg {
            public SyntheticEventKind Item1;
            public int keyNumber;
            public RevisionKey Item3;
        }
        public class ChangeRevisionSortKeyDirection : Msg {
            public SyntheticEventKind Item1;
            public int keyNumber;
            public RevisionKeyDirection Item3;
        }
        public class ErrorOccurred : Msg {
            public Exception Item;
        }
        /// <summary>
        /// Bundles several messages into one so they can be dispatched together.
        /// </summary>
        public class CompoundMsg : Msg {
            public IEnumerable<Msg> Item;
        }
    }
    /// <summary>
    /// Raises externalMsgDispatched for messages that originate outside the Elmish dispatch loop.
    /// </summary>
    public static void dispatchMsgEvent(Msg msg) =>
        new Action(() => externalMsgDispatched.Trigger(msg)).Invoke();

    /// <summary>
    /// Wires the four view controllers to the dispatch function supplied by the Elmish loop. Every
    /// handler is attached on each invocation and never detached, so calling the returned function
    /// twice would dispatch each event twice.
    /// </summary>
    public static FSharpFunc<FSharpFunc<Msg, Unit>, Unit> setChangedEvents(
        SuperListBoxController timelineController,
        GanttController ganttController,
        GanttController2 arrowsGanttController,
        SuperGridBoxController arrowsDetailController
    ) =>
        FSharpFunc<FSharpFunc<Msg, Unit>, Unit>.FromConverter(dispatch => {
            timelineController.SelectionChanged += source => {
                // Only clicks are forwarded; selection changes from any other interaction source
                // are ignored here, so programmatic selection does not loop back as a message. A
                // click with no selected id sends nothing.
                if (source == SuperListBoxInteractionSource.Click)
                    if (timelineController.SelectedId == null) return;
                    else dispatch.Invoke(Msg.NewSelectTimelineNode(
                        FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>>.NewValueSome(
                            new ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>(
                                FSharpValueOption<int>.ValueNone, false, timelineController.SelectedId.Value * 1, SuperListBoxSelectionOffsetMode.AtLeast)
                    )));
            };
            ganttController.SelectedRowChanged += selectedRowId =>
                new Action(() => {
                    // A null row id becomes ValueNone, so deselecting the Gantt row still
                    // dispatches a message that clears the selection.
                    dispatch.Invoke(Msg.NewGanttSelectRow(
                        ValueOption.Map(
                            FSharpFunc<int, int>.FromConverter(id => id * 1),
                            ValueOption.OfNullable(selectedRowId)
                    )));
                }).Invoke();
            arrowsGanttController.SelectionChanged
                += selection =>
                    dispatch.Invoke(Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewSelectRow(
                        ValueOption.Map(
                            FSharpFunc<int, int>.FromConverter(id => id * 1),
                            ValueOption.OfNullable(selection.Item1)
                    ))));
            // Reads MouseOverId when the event fires rather than taking it from event arguments,
            // so the message carries whatever row is hovered at that moment.
            arrowsDetailController.Rows.MouseOverChanged
                += () =>
                    dispatch.Invoke(Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewHoverDetailRow(
                        arrowsDetailController.Rows.MouseOverId
                    )));
            // The function must return Unit, and F# represents Unit as null on the .NET side.
            return null;
        });
    /// <summary>
    /// A null string gives ValueNone without calling the deserializer; otherwise the result is
    /// whatever deserialize returns, which may itself be ValueNone.
    /// </summary>
    public static FSharpValueOption<ScreenPaneState> deserializeDockState(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
    public static FSharpValueOption<ScreenPaneState> deserializeDockState2(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
    public static FSharpValueOption<ScreenPaneState> deserializeDockState3(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
}
