/*
 * Defines message cases for the program's update loop, raises messages through an external event,
 * wires UI controller events to a dispatch callback, and parses stored dock layout strings. Each
 * Msg subclass passes a fixed integer tag to the base constructor and keeps its payload in
 * readonly fields. setChangedEvents returns a function that takes a dispatch callback. Invoking
 * that function subscribes handlers that capture the callback and turn controller events into
 * messages. The three deserialize helpers share one body: a null string yields ValueNone, and any
 * other string goes to ScreenPaneState.deserialize.
 */
namespace Da;

using Controls;
using static Da.Arrows.Core;
using static Da.Arrows.View;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;

public static partial class Program {
    public partial class Msg {
        /// <summary>
        /// Tags 76, 77 and 78 separate the three reanalysis triggers, while each case carries the
        /// same dataset and results pair.
        /// </summary>
        public class ReanalysisCompletedAfterTargetChanged : Msg {
            internal readonly PartitionedDataset item1;
            internal readonly ArrowsAnalysisResults item2;
            internal ReanalysisCompletedAfterTargetChanged(PartitionedDataset item1, ArrowsAnalysisResults item2) : base(76) { this.item1 = item1; this.item2 = item2; }
        }
        public class ReanalysisCompletedAfterNearCriticalEdit : Msg {
            internal readonly PartitionedDataset item1;
            internal readonly ArrowsAnalysisResults item2;
            internal ReanalysisCompletedAfterNearCriticalEdit(PartitionedDataset item1, ArrowsAnalysisResults item2) : base(77) { this.item1 = item1; this.item2 = item2; }
        }
        public class ReanalysisCompletedAfterAnalysisSettingsUpdated : Msg {
            internal readonly PartitionedDataset item1;
            internal readonly ArrowsAnalysisResults item2;
            internal ReanalysisCompletedAfterAnalysisSettingsUpdated(PartitionedDataset item1, ArrowsAnalysisResults item2) : base(78) { this.item1 = item1; this.item2 = item2; }
        }
        /// <summary>
        /// Pairs the click kind with an integer id, tagged 79.
        /// </summary>
        public class SelectNetworkNode : Msg {
            internal readonly NodeClickType item1;
            internal readonly int item2;
            internal SelectNetworkNode(NodeClickType item1, int item2) : base(79) { this.item1 = item1; this.item2 = item2; }
        }
        public class SetAnnotationPages : Msg {
            internal readonly AnnotationPage[] item;
            internal SetAnnotationPages(AnnotationPage[] item) : base(80) { this.item = item; }
        }
        public class GoToNetworkActivity : Msg {
            internal readonly FSharpValueOption<int> item;
            internal GoToNetworkActivity(FSharpValueOption<int> item) : base(83) { this.item = item; }
        }
        /// <summary>
        /// The activity id is a ValueOption, so this case can hold no id at all, alongside a focus
        /// behavior value.
        /// </summary>
        public class GoToGanttActivity : Msg {
            internal readonly FSharpValueOption<int> item1;
            internal readonly ActivityFocusBehavior _focusBehvaior;
            internal GoToGanttActivity(FSharpValueOption<int> item1, ActivityFocusBehavior _focusBehvaior) : base(84) { this.item1 = item1; this._focusBehvaior = _focusBehvaior; }
        }
        /// <summary>
        /// Carries the event kind, a key slot number and the new key, so one message type serves
        /// every slot of every kind.
        /// </summary>
        public class ChangeRevisionSortKey : Msg {
            internal readonly SyntheticEventKind item1;
            internal readonly int _keyNumber;
            internal readonly RevisionKey item3;
            internal ChangeRevisionSortKey(SyntheticEventKind item1, int _keyNumber, RevisionKey item3) : base(85) { this.item1 = item1; this._keyNumber = _keyNumber; this.item3 = item3; }
        }
        public class ChangeRevisionSortKeyDirection : Msg {
            internal readonly SyntheticEventKind item1;
            internal readonly int _keyNumber;
            internal readonly RevisionKeyDirection item3;
            internal ChangeRevisionSortKeyDirection(SyntheticEventKind item1, int _keyNumber, RevisionKeyDirection item3) : base(86) { this.item1 = item1; this._keyNumber = _keyNumber; this.item3 = item3; }
        }
        public class ErrorOccurred : Msg {
            internal readonly Exception item;
            internal ErrorOccurred(Exception item) : base(91) { this.item = item; }
        }
        /// <summary>
        /// Stores the sequence reference as given and does not enumerate it here, so a lazy
        /// sequence is only evaluated where it is consumed.
        /// </summary>
        public class CompoundMsg : Msg {
            internal readonly IEnumerable<Msg> item;
            internal CompoundMsg(IEnumerable<Msg> item) : base(92) { this.item = item; }
        }
    }
    /// <summary>
    /// Running the lambda at once is the same as calling Trigger directly, so msg reaches
    /// externalMsgDispatched subscribers synchronously.
    /// </summary>
    public static void dispatchMsgEvent(Msg msg) =>
        new Action(() => externalMsgDispatched.Trigger(msg)).Invoke();

    /// <summary>
    /// Every call of the returned function adds a further set of handlers, so calling it twice
    /// sends each event through dispatch twice.
    /// </summary>
    public static FSharpFunc<FSharpFunc<Msg, Unit>, Unit> setChangedEvents(
        SuperListBoxController timelineController,
        GanttController ganttController,
        GanttController2 arrowsGanttController,
        SuperGridBoxController arrowsDetailController
    ) =>
        FSharpFunc<FSharpFunc<Msg, Unit>, Unit>.FromConverter(dispatch => {
            timelineController.SelectionChanged += source => {
                // Only click-driven selections dispatch, and a click with a null SelectedId sends
                // nothing. For an id of 12 the message holds ValueNone, false, 12 and AtLeast,
                // because multiplying by 1 leaves the id unchanged.
                if (source == SuperListBoxInteractionSource.Click)
                    if (timelineController.SelectedId == null) return;
                    else dispatch.Invoke(Msg.NewSelectTimelineNode(
                        FSharpValueOption<ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>>.NewValueSome(
                            new ValueTuple<FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode>(
                                FSharpValueOption<int>.ValueNone, false, timelineController.SelectedId.Value * 1, SuperListBoxSelectionOffsetMode.AtLeast)
                    )));
            };
            // Unlike the timeline handler, a null row id is still dispatched, as ValueNone. A row
            // id of 5 becomes ValueSome 5.
            ganttController.SelectedRowChanged += selectedRowId =>
                new Action(() => {
                    dispatch.Invoke(Msg.NewGanttSelectRow(
                        ValueOption.Map(
                            FSharpFunc<int, int>.FromConverter(id => id * 1),
                            ValueOption.OfNullable(selectedRowId)
                    )));
                }).Invoke();
            // Only Item1 of the selection tuple is forwarded, so the other tuple items do not
            // reach the message.
            arrowsGanttController.SelectionChanged
                += selection =>
                    dispatch.Invoke(Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewSelectRow(
                        ValueOption.Map(
                            FSharpFunc<int, int>.FromConverter(id => id * 1),
                            ValueOption.OfNullable(selection.Item1)
                    ))));
            // The event carries no argument, so the hovered id is read from the controller when
            // the event fires.
            arrowsDetailController.Rows.MouseOverChanged
                += () =>
                    dispatch.Invoke(Msg.NewForwardArrowsAnalysisMessage(ExternalMessage.NewHoverDetailRow(
                        arrowsDetailController.Rows.MouseOverId
                    )));
            // Null is how F# represents the unit value, so returning it ends the subscription
            // function.
            return null;
        });
    /// <summary>
    /// ValueOption.Bind skips deserialize on ValueNone and returns deserialize's own ValueOption
    /// unchanged, so a string that fails to parse can also yield ValueNone.
    /// </summary>
    public static FSharpValueOption<ScreenPaneState> deserializeDockState(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
    /// <summary>
    /// Same body as deserializeDockState, so the two return the same value for the same input.
    /// </summary>
    public static FSharpValueOption<ScreenPaneState> deserializeDockState2(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
    /// <summary>
    /// Same body as deserializeDockState, so a null input here also gives ValueNone.
    /// </summary>
    public static FSharpValueOption<ScreenPaneState> deserializeDockState3(string? str) =>
        ValueOption.Bind(
            FSharpFunc<string, FSharpValueOption<ScreenPaneState>>.FromConverter(s => Serialization.ScreenPaneState.deserialize(s)),
            ValueOption.OfObj(str)
        );
}
