/*
 * Each class here is a singleton F# function object that takes the pair of the application Model
 * and the Gantt dataset model, and either reads one view value or turns an untyped view parameter
 * into a Msg. Message builders check the parameter's runtime type first and return ValueNone, None
 * (null) or Msg.NoOp when it does not match. Most navigation and selection builders also return
 * nothing while a modal is open. The label and colour bindings share the static labelModes and
 * colorModes arrays: the list getters return them, the index getters search them and the setters
 * index into them, so one position means the same mode on every side.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        internal sealed partial class GanttChangeSubViewMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Da.Shared.SelectedActivityDetailsSubView, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            /// <summary>
            /// The chosen sub-view alone decides the message. The model and dataset pair is
            /// accepted only to match the two-argument shape of the other bindings and is never
            /// read.
            /// </summary>
            public override Da.Program.Msg Invoke(Da.Shared.SelectedActivityDetailsSubView subView, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => Msg.NewGanttChangeSelectedActivitySubView(subView);
            /// <summary>
            /// The type holds no state, so this one shared object serves every call.
            /// </summary>
            internal static readonly GanttChangeSubViewMsg Instance = new GanttChangeSubViewMsg();
        }

        /// <summary>
        /// Turns a find request, which carries a bar index and a target screen, into navigation to
        /// the activity on that row.
        /// </summary>
        [System.Serializable]
        internal sealed class FindNodeMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal FindNodeMsg() { }

            /// <summary>
            /// Four checks run in order: the parameter must be FindNodeParams, no modal may be
            /// open, the row must resolve to an activity, and the screen must be Network or Gantt.
            /// Any failed check gives ValueNone. For example, BarIdx 5 whose row resolves to
            /// activity 12 gives ValueSome(GoToNetworkActivity(ValueSome 12)) on the Network screen
            /// and ValueSome(GoToGanttActivity(ValueSome 12, ZoomToBar)) on the Gantt screen.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg> Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // The model supplies the modal state and the Gantt controller. The dataset
                // supplies the WBS and activity unification tree that is used to resolve the row.
                var model = tupledArg.Item1;
                var state = tupledArg.Item2;
                // The type test runs first, so a parameter of any other type yields ValueNone
                // without the model being read. The row lookup goes through
                // Gantt.getActIdFromRowId, not through the row directory directly, and a None
                // result stops the chain.
                return param is Da.Shared.FindNodeParams parameters
                    ? model.modalDisplay.Equals(ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)
                        ? Gantt.getActIdFromRowId(model.ganttController, state.ganttViewState.wbsActivityUnificationTree, parameters.BarIdx) is var actId && actId.IsSome
                            ? parameters.Screen.IsNetwork
                                ? Microsoft.FSharp.Core.FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToNetworkActivity(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(actId.Value)))
                                : parameters.Screen.IsGantt
                                    ? Microsoft.FSharp.Core.FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToGanttActivity(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(actId.Value), Da.Shared.ActivityFocusBehavior.ZoomToBar))
                                    : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone
                            : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone
                        : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone
                    : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone;
            }

            /// <summary>
            /// Stateless, so one shared instance is reused.
            /// </summary>
            internal static readonly FindNodeMsg Instance = new FindNodeMsg();
        }

        /// <summary>
        /// Navigates the Gantt view to an activity named by a string node id.
        /// </summary>
        [System.Serializable]
        internal sealed class GoToGanttActivityByNodeIdMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GoToGanttActivityByNodeIdMsg() { }

            /// <summary>
            /// The position of the code in the activityCodes array is used directly as the activity
            /// id. For example, with codes ["A", "B", "C"] and nodeId "C", IndexOf returns 2 and
            /// the result is GoToGanttActivity(ValueSome 2, ZoomToBar). Matching uses default
            /// string equality, so case and whitespace must agree exactly.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg> Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // Only the modal state is read from the model. Everything the lookup needs comes
                // from the dataset's schedule.
                var model = tupledArg.Item1;
                var state = tupledArg.Item2;
                // The activity is found by its code among the unified schedule's activity codes;
                // a code it doesn't hold gives no message.
                return param is string nodeId && System.Array.IndexOf(state.schedule.network.activityCodes.rawArrayUnsafe, nodeId) is var actId && actId >= 0
                    ? model.modalDisplay.Equals(ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)
                        ? Microsoft.FSharp.Core.FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToGanttActivity(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(actId), Da.Shared.ActivityFocusBehavior.ZoomToBar))
                        : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone
                    : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone;
            }

            /// <summary>
            /// Stateless, so one shared instance is reused.
            /// </summary>
            internal static readonly GoToGanttActivityByNodeIdMsg Instance = new GoToGanttActivityByNodeIdMsg();
        }

        /// <summary>
        /// Navigates to the activity on a Gantt row chosen by its bar index, reading the row
        /// directory directly.
        /// </summary>
        [System.Serializable]
        internal sealed class GoToGanttActivityByBarIdxMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GoToGanttActivityByBarIdxMsg() { }

            /// <summary>
            /// Unlike FindNodeMsg, this handler never checks the screen and always produces Gantt
            /// navigation with ZoomToBar.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg> Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                var model = tupledArg.Item1;
                var state = tupledArg.Item2;
                // A non-int parameter and an open modal are both rejected by this single
                // condition, and both fall through to ValueNone below.
                if (param is int barIdx && model.modalDisplay.Equals(ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer))
                {
                    // The bar index is used directly as a position in the row directory, so
                    // callers are expected to pass the index of an existing row.
                    Gantt.ActivityOrWbsNode node = state.ganttViewState.wbsActivityUnificationTree.rowDirectory.rawArrayUnsafe[barIdx];
                    // int.MinValue in actId marks a row without an activity, and such rows
                    // produce no navigation. For example, a bar index whose node holds
                    // int.MinValue returns ValueNone.
                    return node.actId != int.MinValue
                        ? Microsoft.FSharp.Core.FSharpValueOption<Msg>.NewValueSome(Msg.NewGoToGanttActivity(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(node.actId), Da.Shared.ActivityFocusBehavior.ZoomToBar))
                        : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone;
                }
                // Reached when the parameter is not an int or a modal is open.
                return Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone;
            }

            internal static readonly GoToGanttActivityByBarIdxMsg Instance = new GoToGanttActivityByBarIdxMsg();
        }

        /// <summary>
        /// Forwards a set-current-instant request from the view into a Msg.
        /// </summary>
        [System.Serializable]
        internal sealed class SetCurrentInstantMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetCurrentInstantMsg() { }

            /// <summary>
            /// Only a SetCurrentInstantParameter is forwarded. It goes to ckc still typed as
            /// object, together with the dataset and a null third argument, and the model is not
            /// passed. Any other parameter gives Msg.NoOp, because this binding returns a plain Msg
            /// rather than an option.
            /// </summary>
            public override Da.Program.Msg Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => param is Da.Shared.SetCurrentInstantParameter
                    ? ckc(param, tupledArg.Item2, null)
                    : Msg.NoOp;

            internal static readonly SetCurrentInstantMsg Instance = new SetCurrentInstantMsg();
        }

        /// <summary>
        /// Forwards a move-current-instant request from the view into a Msg.
        /// </summary>
        [System.Serializable]
        internal sealed class MoveCurrentInstantMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal MoveCurrentInstantMsg() { }

            /// <summary>
            /// This follows the same pattern as SetCurrentInstantMsg, except that ckd receives the
            /// model as well as the dataset, so whatever it builds can depend on application state
            /// too.
            /// </summary>
            public override Da.Program.Msg Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => param is Da.Shared.MoveCurrentInstantParameter
                    ? ckd(param, tupledArg.Item1, tupledArg.Item2, null)
                    : Msg.NoOp;

            internal static readonly MoveCurrentInstantMsg Instance = new MoveCurrentInstantMsg();
        }

        /// <summary>
        /// Supplies the network render inputs. The timeline's current event is converted to a
        /// simulation pointer over the dataset's partitioned simulations, renderNetwork runs on
        /// that pointer, and a None result becomes null, so consumers must accept a null
        /// NetworkRenderInputs.
        /// </summary>
        [System.Serializable]
        internal sealed class GetNetworkRenderInputs : FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Shared.NetworkRenderInputs>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetNetworkRenderInputs() { }

            /// <summary>
            /// The network at the timeline's current point rendered (none where the structure has no tree).
            /// </summary>
            public override Da.Shared.NetworkRenderInputs Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => renderNetwork(tupledArg.Item2, TimelineModule.convertToSimPtr(tupledArg.Item2.partitioned.simulated.simulations, tupledArg.Item2.timelineState.currentEvent)) is var visual && visual.IsSome ? visual.Item.networkRenderInputs : null;

            /// <summary>
            /// Stateless, so one shared instance is reused.
            /// </summary>
            internal static readonly GetNetworkRenderInputs Instance = new GetNetworkRenderInputs();
        }

        /// <summary>
        /// Returns the static labelModes array itself whatever the model holds. The choices
        /// therefore never vary with state, and their order defines the indices used by the index
        /// getter and the setter.
        /// </summary>
        [System.Serializable]
        internal sealed class GetLabelModes : FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Shared.LabelsMode[]>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetLabelModes() { }

            public override Da.Shared.LabelsMode[] Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _arg25)
                => labelModes;

            internal static readonly GetLabelModes Instance = new GetLabelModes();
        }

        /// <summary>
        /// Reports where the dataset's current network label mode sits in labelModes.
        /// </summary>
        [System.Serializable]
        internal sealed class GetSelectedLabelModeIndex : FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, int>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetSelectedLabelModeIndex() { }

            /// <summary>
            /// A fresh IsCurrentLabelsMode is built on every call to capture the current dataset,
            /// and FindIndex returns the first matching position. For example, if labelModes is [X,
            /// Y, Z] and the current mode is Y, the result is 1. F# Array.findIndex throws when
            /// nothing matches, so the current mode is expected to be one of labelModes.
            /// </summary>
            public override int Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => ArrayModule.FindIndex(new IsCurrentLabelsMode(tupledArg.Item2), labelModes);

            internal static readonly GetSelectedLabelModeIndex Instance = new GetSelectedLabelModeIndex();
        }

        /// <summary>
        /// A predicate closure over one dataset. It is created per call, not shared as a singleton,
        /// because it carries state.
        /// </summary>
        [System.Serializable]
        internal sealed class IsCurrentLabelsMode : FSharpFunc<Da.Shared.LabelsMode, bool>
        {
            /// <summary>
            /// The dataset captured at construction, whose networkViewState.labelsMode is the value
            /// compared against.
            /// </summary>
            public Annotations.DatasetModel<Gantt.GanttViewState> dataset;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsCurrentLabelsMode(Annotations.DatasetModel<Gantt.GanttViewState> dataset) { this.dataset = dataset; }

            /// <summary>
            /// Uses F# generic structural equality, so modes that carry data compare by content.
            /// </summary>
            public override bool Invoke(Da.Shared.LabelsMode mode)
                => mode.Equals(dataset.networkViewState.labelsMode, LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Maps a selected index from the view back to a label-mode message.
        /// </summary>
        [System.Serializable]
        internal sealed class SetLabelModeByIndexMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetLabelModeByIndexMsg() { }

            /// <summary>
            /// An index of -1 gives Msg.NoOp, and any other index picks that entry of labelModes.
            /// For example, idx 2 gives SetLabelsMode(labelModes[2]). The model pair is not read.
            /// </summary>
            public override Da.Program.Msg Invoke(int idx, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _arg26)
                => idx == (-1)
                    ? Msg.NoOp
                    : Msg.NewSetLabelsMode(labelModes[idx]);

            internal static readonly SetLabelModeByIndexMsg Instance = new SetLabelModeByIndexMsg();
        }

        /// <summary>
        /// Reads the legend pane's expanded flag from the dataset's network view state.
        /// </summary>
        [System.Serializable]
        internal sealed class GetIsLegendPaneExpanded : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetIsLegendPaneExpanded() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2.networkViewState.isLegendPaneExpanded;

            internal static readonly GetIsLegendPaneExpanded Instance = new GetIsLegendPaneExpanded();
        }

        /// <summary>
        /// Wraps the requested expanded flag in a message without comparing it to the current
        /// value.
        /// </summary>
        [System.Serializable]
        internal sealed class SetIsLegendPaneExpandedMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetIsLegendPaneExpandedMsg() { }

            public override Da.Program.Msg Invoke(bool isExpanded, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _arg27)
                => Msg.NewSetIsLegendPaneExpanded(isExpanded);

            internal static readonly SetIsLegendPaneExpandedMsg Instance = new SetIsLegendPaneExpandedMsg();
        }

        /// <summary>
        /// True for every colour mode except NoColors, so it answers whether any colouring is
        /// active.
        /// </summary>
        [System.Serializable]
        internal sealed class GetHasColors : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetHasColors() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => !tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.NoColors, LanguagePrimitives.GenericEqualityComparer);

            internal static readonly GetHasColors Instance = new GetHasColors();
        }

        /// <summary>
        /// Returns the static colorModes array itself, the colour counterpart of GetLabelModes. Its
        /// order defines the indices that the colour index getter and setter use.
        /// </summary>
        [System.Serializable]
        internal sealed class GetColorModes : FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Shared.ColorsMode[]>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetColorModes() { }

            public override Da.Shared.ColorsMode[] Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _arg28)
                => colorModes;

            internal static readonly GetColorModes Instance = new GetColorModes();
        }

        /// <summary>
        /// The colour counterpart of GetSelectedLabelModeIndex.
        /// </summary>
        [System.Serializable]
        internal sealed class GetSelectedColorModeIndex : FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, int>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetSelectedColorModeIndex() { }

            /// <summary>
            /// Finds the position in colorModes of networkViewState.colorMode, so the current mode
            /// is expected to appear in that array.
            /// </summary>
            public override int Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => ArrayModule.FindIndex(new IsCurrentColorsMode(tupledArg.Item2), colorModes);

            internal static readonly GetSelectedColorModeIndex Instance = new GetSelectedColorModeIndex();
        }

        /// <summary>
        /// A predicate closure capturing one dataset, compared against its colorMode.
        /// </summary>
        [System.Serializable]
        internal sealed class IsCurrentColorsMode : FSharpFunc<Da.Shared.ColorsMode, bool>
        {
            public Annotations.DatasetModel<Gantt.GanttViewState> dataset;

            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IsCurrentColorsMode(Annotations.DatasetModel<Gantt.GanttViewState> dataset) { this.dataset = dataset; }

            /// <summary>
            /// Compares with F# generic structural equality against the captured dataset's colour
            /// mode.
            /// </summary>
            public override bool Invoke(Da.Shared.ColorsMode mode)
                => mode.Equals(dataset.networkViewState.colorMode, LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Maps a selected colour index back to a message.
        /// </summary>
        [System.Serializable]
        internal sealed class SetColorModeByIndexMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetColorModeByIndexMsg() { }

            /// <summary>
            /// An index of -1 gives NoOp, and any other index takes that entry of colorModes. For
            /// example, idx 0 gives SetColorsMode(colorModes[0]).
            /// </summary>
            public override Da.Program.Msg Invoke(int idx, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _arg29)
                => idx == (-1)
                    ? Msg.NoOp
                    : Msg.NewSetColorsMode(colorModes[idx]);

            internal static readonly SetColorModeByIndexMsg Instance = new SetColorModeByIndexMsg();
        }

        /// <summary>
        /// Exposes the whole dataset model as one bound value.
        /// </summary>
        [System.Serializable]
        internal sealed class GetDatasetModel : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Annotations.DatasetModel<Gantt.GanttViewState>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetDatasetModel() { }

            /// <summary>
            /// Returns the dataset as it is, without reading the model.
            /// </summary>
            public override Annotations.DatasetModel<Gantt.GanttViewState> Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2;

            internal static readonly GetDatasetModel Instance = new GetDatasetModel();
        }

        /// <summary>
        /// Turns a network node click into a node-selection message.
        /// </summary>
        [System.Serializable]
        internal sealed class NodeClickMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal NodeClickMsg() { }

            /// <summary>
            /// The click type and node id are forwarded unchanged. Unlike
            /// GoToGanttActivityByNodeIdMsg, no activity lookup happens here. A
            /// non-NodeClickParameters parameter or an open modal gives ValueNone.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpValueOption<Da.Program.Msg> Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                var model = tupledArg.Item1;
                return param is Da.Shared.NodeClickParameters nodeClickParameters
                    ? model.modalDisplay.Equals(ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)
                        ? Microsoft.FSharp.Core.FSharpValueOption<Msg>.NewValueSome(Msg.NewSelectNetworkNode(nodeClickParameters.clickType, nodeClickParameters.nodeId))
                        : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone
                    : Microsoft.FSharp.Core.FSharpValueOption<Msg>.ValueNone;
            }

            internal static readonly NodeClickMsg Instance = new NodeClickMsg();
        }

        /// <summary>
        /// Navigates the Gantt view to an optional activity id. It returns a reference
        /// FSharpOption, where null stands for None.
        /// </summary>
        [System.Serializable]
        internal sealed class GoToGanttActivityOptionMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<object, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Microsoft.FSharp.Core.FSharpOption<Da.Program.Msg>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GoToGanttActivityOptionMsg() { }

            /// <summary>
            /// The parameter must be a boxed ValueOption of int. A ValueNone id is still accepted
            /// and yields Some(GoToGanttActivity(ValueNone, ZoomToBar)), because mapping ValueNone
            /// gives ValueNone.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<Da.Program.Msg> Invoke(object param, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                var model = tupledArg.Item1;
                // Both null results are F# None: one covers a parameter of the wrong type and the
                // other covers an open modal.
                return param is Microsoft.FSharp.Core.FSharpValueOption<int> actId
                    ? model.modalDisplay.Equals(ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer)
                        ? Microsoft.FSharp.Core.FSharpOption<Msg>.Some(Msg.NewGoToGanttActivity(ValueOption.Map(IdentityActivityId.Instance, actId), Da.Shared.ActivityFocusBehavior.ZoomToBar))
                        : null
                    : null;
            }

            internal static readonly GoToGanttActivityOptionMsg Instance = new GoToGanttActivityOptionMsg();
        }

        /// <summary>
        /// The identity function on activity ids, used as the mapping in
        /// GoToGanttActivityOptionMsg.
        /// </summary>
        [System.Serializable]
        internal sealed class IdentityActivityId : FSharpFunc<int, int>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal IdentityActivityId() { }

            /// <summary>
            /// Returns its input, so mapping with it leaves an id unchanged. For example, ValueSome
            /// 4 stays ValueSome 4.
            /// </summary>
            public override int Invoke(int id) => id;

            internal static readonly IdentityActivityId Instance = new IdentityActivityId();
        }

        /// <summary>
        /// True only when the network colour mode is WbsColors.
        /// </summary>
        [System.Serializable]
        internal sealed class GetIsWbsColors : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetIsWbsColors() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.WbsColors, LanguagePrimitives.GenericEqualityComparer);

            internal static readonly GetIsWbsColors Instance = new GetIsWbsColors();
        }

        /// <summary>
        /// True only when the network colour mode is CalendarColors.
        /// </summary>
        [System.Serializable]
        internal sealed class GetIsCalendarColors : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetIsCalendarColors() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.CalendarColors, LanguagePrimitives.GenericEqualityComparer);

            internal static readonly GetIsCalendarColors Instance = new GetIsCalendarColors();
        }

        /// <summary>
        /// True only when the network colour mode is ConstraintColors.
        /// </summary>
        [System.Serializable]
        internal sealed class GetIsConstraintColors : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetIsConstraintColors() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.ConstraintColors, LanguagePrimitives.GenericEqualityComparer);

            internal static readonly GetIsConstraintColors Instance = new GetIsConstraintColors();
        }

        /// <summary>
        /// True when the network colour mode is either StartDateColors or FinishDateColors, so both
        /// date colourings count as one group.
        /// </summary>
        [System.Serializable]
        internal sealed class GetIsDateColors : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetIsDateColors() { }

            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.StartDateColors, LanguagePrimitives.GenericEqualityComparer)
                    || tupledArg.Item2.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.FinishDateColors, LanguagePrimitives.GenericEqualityComparer);

            internal static readonly GetIsDateColors Instance = new GetIsDateColors();
        }

        /// <summary>
        /// Reads the annotation flag that belongs to the current screen.
        /// </summary>
        [System.Serializable]
        internal sealed class GetShowDelayAnnotations : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal GetShowDelayAnnotations() { }

            /// <summary>
            /// On the Network screen it reads annotationState.showDelayAnnotations. On the Gantt
            /// screen it reads ganttViewState.showHistoryAnnotations. On any other screen it is
            /// false.
            /// </summary>
            public override bool Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item1.screen.Equals(Da.Shared.Screen.Network, LanguagePrimitives.GenericEqualityComparer)
                    ? tupledArg.Item2.networkViewState.annotationState.showDelayAnnotations
                    : tupledArg.Item1.screen.Equals(Da.Shared.Screen.Gantt, LanguagePrimitives.GenericEqualityComparer)
                        ? tupledArg.Item2.ganttViewState.showHistoryAnnotations
                        : false;

            internal static readonly GetShowDelayAnnotations Instance = new GetShowDelayAnnotations();
        }

        /// <summary>
        /// Sets the annotation flag for whichever of the two screens is showing.
        /// </summary>
        [System.Serializable]
        internal sealed class SetShowDelayAnnotationsMsg : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SetShowDelayAnnotationsMsg() { }

            /// <summary>
            /// The same SetShowDelayAnnotations message serves both the Network and Gantt screens.
            /// Any other screen gives NoOp, which matches the getter reporting false there.
            /// </summary>
            public override Da.Program.Msg Invoke(bool show, System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item1.screen.Equals(Da.Shared.Screen.Network, LanguagePrimitives.GenericEqualityComparer)
                || tupledArg.Item1.screen.Equals(Da.Shared.Screen.Gantt, LanguagePrimitives.GenericEqualityComparer)
                    ? Msg.NewSetShowDelayAnnotations(show)
                    : Msg.NoOp;

            internal static readonly SetShowDelayAnnotationsMsg Instance = new SetShowDelayAnnotationsMsg();
        }

        /// <summary>
        /// Flips the annotation flag of the current screen.
        /// </summary>
        [System.Serializable]
        internal sealed class ToggleShowDelayAnnotationsMsg : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ToggleShowDelayAnnotationsMsg() { }

            /// <summary>
            /// Negates the flag the getter reads for that screen. For example, on the Gantt screen
            /// with showHistoryAnnotations true, the result is SetShowDelayAnnotations(false). On a
            /// screen that is neither Network nor Gantt the result is NoOp.
            /// </summary>
            public override Da.Program.Msg Invoke(System.Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
                => tupledArg.Item1.screen.IsNetwork
                    ? Msg.NewSetShowDelayAnnotations(!tupledArg.Item2.networkViewState.annotationState.showDelayAnnotations)
                    : tupledArg.Item1.screen.IsGantt
                        ? Msg.NewSetShowDelayAnnotations(!tupledArg.Item2.ganttViewState.showHistoryAnnotations)
                        : Msg.NoOp;

            internal static readonly ToggleShowDelayAnnotationsMsg Instance = new ToggleShowDelayAnnotationsMsg();
        }

        [System.Serializable]
        internal sealed partial class canMakeToggleAllArrowsMessage : Microsoft.FSharp.Core.FSharpFunc<System.Tuple<Da.Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Da.Program.Msg>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal canMakeToggleAllArrowsMessage() { }
        }
    }
}
