/*
 * Turns the current pair of application model and dataset model into displayed values and
 * Program.Msg values for the dataset's panels: the arrows commands, annotation paging, the
 * simulation target, near-critical threshold editing, the analysis settings dialog, the WBS tree,
 * schedule element views and activity find. Getter classes read one field out of the DatasetModel,
 * sometimes gated by the Program.Model. Matching set_ and command classes turn a new value or an
 * action into a message, with NoOp where nothing should happen. No class here changes the model
 * itself, so every change has to travel through a returned message. Each class is a stateless F#
 * function object with one static @instance, so a single object serves every use.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Elmish.WPF;
using Da.Shared;

namespace Da
{
    public static partial class Program
    {
        internal sealed partial class canMakeToggleAllArrowsMessage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            /// <summary>
            /// Arrow commands are only sent when ArrowsAnalysis is in its Tag 1 case and the
            /// dataset's report section is Arrows. The same gate is repeated in
            /// canMakeToggleRightArrowsMessage and canMakeNewScenarioMessage, so a change to it has
            /// to be made in all three.
            /// </summary>
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // Item1 is the application-wide model, read here only for its screen tag; Item2 is
                // the current dataset, read only for its report section.
                Program.Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                // The tag test comes first, so an Arrows section alone never enables the command.
                // Both conditions must hold, or the binding yields NoOp and the click or key press
                // never reaches the arrows view.
                bool canShowArrows = model.screen.Tag == 1 && sdata.reportData.currentSection == global::Da.Shared.ReportSection.Arrows;
                Program.Msg result;
                if (canShowArrows)
                {
                    // ForwardArrowsAnalysisMessage wraps an ExternalMessage aimed at the arrows
                    // view; ToggleAllArrows is the only payload this class ever sends.
                    result = Program.Msg.NewForwardArrowsAnalysisMessage(global::Da.Arrows.View.ExternalMessage.ToggleAllArrows);
                }
                else
                {
                    // NoOp keeps the function total: every input pair maps to some message, even
                    // when the gate fails.
                    result=Program.Msg.NoOp;
                }

                return result;
            }

            /// <summary>
            /// The class has no fields, so one shared instance is enough; every class below uses
            /// the same pattern.
            /// </summary>
            internal static readonly Program.canMakeToggleAllArrowsMessage @instance = new Program.canMakeToggleAllArrowsMessage();
        }

        /// <summary>
        /// Same shape as canMakeToggleAllArrowsMessage, differing only in the payload,
        /// ToggleRightArrows. Example: Tag 1 with the Arrows section sends the forward message,
        /// while Tag 1 with any other section, or any other tag, sends NoOp.
        /// </summary>
        [Serializable]
        internal sealed class canMakeToggleRightArrowsMessage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Program.Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                // The && short-circuits, so reportData.currentSection is read only when the screen
                // tag is 1.
                bool canShowArrows = model.screen.Tag == 1 && sdata.reportData.currentSection == global::Da.Shared.ReportSection.Arrows;
                Program.Msg result;
                if (canShowArrows)
                {
                    result = Program.Msg.NewForwardArrowsAnalysisMessage(global::Da.Arrows.View.ExternalMessage.ToggleRightArrows);
                }
                else
                {
                    result=Program.Msg.NoOp;
                }

                return result;
            }

            internal static readonly Program.canMakeToggleRightArrowsMessage @instance = new Program.canMakeToggleRightArrowsMessage();
        }

        /// <summary>
        /// Third class guarded by the arrows gate; when it passes, it asks the arrows view for a
        /// new scenario through ExternalMessage.NewScenario.
        /// </summary>
        [Serializable]
        internal sealed class canMakeNewScenarioMessage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // As in the two classes above, the model supplies only the screen tag and the
                // dataset supplies only the section.
                Program.Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                bool canShowArrows = model.screen.Tag == 1 && sdata.reportData.currentSection == global::Da.Shared.ReportSection.Arrows;
                Program.Msg result;
                if (canShowArrows)
                {
                    result = Program.Msg.NewForwardArrowsAnalysisMessage(global::Da.Arrows.View.ExternalMessage.NewScenario);
                }
                else
                {
                    result=Program.Msg.NoOp;
                }

                return result;
            }

            internal static readonly Program.canMakeNewScenarioMessage @instance = new Program.canMakeNewScenarioMessage();
        }

        /// <summary>
        /// Getter half of the annotation pages pair; set_annotationsPages below is the setter half.
        /// </summary>
        [Serializable]
        internal sealed class annotationsPages : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, FSharpValueOption<AnnotationPage[]>>
        {
            public override FSharpValueOption<AnnotationPage[]> Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // Always wraps the array in ValueSome, even when it is empty, so this getter never
                // reports ValueNone.
                return FSharpValueOption<AnnotationPage[]>.NewValueSome(tupledArg.Item2.networkViewState.annotationState.pages);
            }

            internal static readonly Program.annotationsPages @instance = new Program.annotationsPages();
        }
        /// <summary>
        /// Setter for the annotation pages. The current state pair is ignored, and only the
        /// incoming value decides which message is sent.
        /// </summary>
        [Serializable]
        internal sealed class set_annotationsPages : OptimizedClosures.FSharpFunc<FSharpValueOption<AnnotationPage[]>, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(
                FSharpValueOption<AnnotationPage[]> pages,
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state
            )
            {
                Program.Msg result;

                // ValueNone yields NoOp rather than clearing the pages. ValueSome, even of an
                // empty array, is forwarded as SetAnnotationPages.
                if (pages.IsSome)
                {
                    // pages.Value is read only after the IsSome check, because reading Value on
                    // ValueNone throws.
                    result = Program.Msg.NewSetAnnotationPages(pages.Value);
                }
                else
                {
                    result=Program.Msg.NoOp;
                }

                return result;
            }

            internal static readonly Program.set_annotationsPages @instance = new Program.set_annotationsPages();
        }
        /// <summary>
        /// Raw zero-based index of the current annotation page, passed through unchecked;
        /// pageNumber shifts it by one and curAnnotationPage guards it against the array.
        /// </summary>
        [Serializable]
        internal sealed class curAnnotationPageIndex : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, int>
        {
            public override int Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                return tupledArg.Item2.networkViewState.annotationState.pageIndex;
            }

            internal static readonly Program.curAnnotationPageIndex @instance = new Program.curAnnotationPageIndex();
        }
        /// <summary>
        /// One-based page number for display, derived from the same index as
        /// curAnnotationPageIndex.
        /// </summary>
        [Serializable]
        internal sealed class pageNumber : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, int>
        {
            public override int Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // Example: pageIndex 0 gives 1 and pageIndex 4 gives 5. The result is not compared
                // with the page count, so an out-of-range index still produces a number.
                return tupledArg.Item2.networkViewState.annotationState.pageIndex+1;
            }

            internal static readonly Program.pageNumber @instance = new Program.pageNumber();
        }
        /// <summary>
        /// Resolves the stored index to a page and falls back to Program.emptyAnnotationPage, so
        /// the result is never an out-of-range array read.
        /// </summary>
        [Serializable]
        internal sealed class curAnnotationPage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, AnnotationPage>
        {
            public override AnnotationPage Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.AnnotationState activePages = tupledArg.Item2.networkViewState.annotationState;
                int index = activePages.pageIndex;
                AnnotationPage[] pages = activePages.pages;
                // Both ends are checked, so a negative index and an index equal to the length both
                // fail. Example: with 3 pages, indexes 0 to 2 select a page while 3 or -1 fall
                // back; with 0 pages every index falls back.
                bool isInBounds = 0 <= index && index < pages.Length;

                AnnotationPage result;
                if (isInBounds)
                {
                    // In range, the page object stored in the array is returned directly.
                    result = pages[index];
                }
                else
                {
                    result=Program.emptyAnnotationPage;
                }

                return result;
            }

            internal static readonly Program.curAnnotationPage @instance = new Program.curAnnotationPage();
        }
        /// <summary>
        /// Paging commands. prevAnnotationPage and nextAnnotationPage ignore the state and return
        /// their fixed message every time, with no range check here, so the message is still sent
        /// on the first or last page.
        /// </summary>
        [Serializable]
        internal sealed class prevAnnotationPage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.PrevAnnotationPage;
            }

            internal static readonly Program.prevAnnotationPage @instance = new Program.prevAnnotationPage();
        }
        [Serializable]
        internal sealed class nextAnnotationPage : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.NextAnnotationPage;
            }

            internal static readonly Program.nextAnnotationPage @instance = new Program.nextAnnotationPage();
        }
        /// <summary>
        /// Getter for the dataset's simulation target, read from simulationSettings.targetHandle;
        /// the Program.Model half of the pair is unused.
        /// </summary>
        [Serializable]
        internal sealed class targetActivityView : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, global::Da.Shared.ElementHandle>
        {
            public override global::Da.Shared.ElementHandle Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.simulationSettings.targetHandle;
            }

            internal static readonly Program.targetActivityView @instance = new Program.targetActivityView();
        }
        /// <summary>
        /// Setter paired with targetActivityView. Whatever handle arrives is wrapped in
        /// SetTargetActivityView without being compared to the current one, so setting the same
        /// handle again still sends a message.
        /// </summary>
        [Serializable]
        internal sealed class set_targetActivityView : OptimizedClosures.FSharpFunc<global::Da.Shared.ElementHandle, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(
                global::Da.Shared.ElementHandle handle,
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state
            )
            {
                return Program.Msg.NewSetTargetActivityView(handle);
            }

            internal static readonly Program.set_targetActivityView @instance = new Program.set_targetActivityView();
        }
        /// <summary>
        /// Returns simulationSettings.isEditingNearCritical, so the value is true exactly when that
        /// flag is set in the dataset.
        /// </summary>
        [Serializable]
        internal sealed class showDates : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            public override bool Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.simulationSettings.isEditingNearCritical;
            }

            internal static readonly Program.showDates @instance = new Program.showDates();
        }
        /// <summary>
        /// Current near-critical threshold as a double, taken from
        /// simulationSettings.nearCriticalHours.
        /// </summary>
        [Serializable]
        internal sealed class taskSequenceNearCriticalThreshold : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, double>
        {
            public override double Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.simulationSettings.nearCriticalHours;
            }

            internal static readonly Program.taskSequenceNearCriticalThreshold @instance = new Program.taskSequenceNearCriticalThreshold();
        }
        /// <summary>
        /// Setter for that threshold. The incoming number is wrapped in EditNearCritical unchanged,
        /// with no range or NaN check here, and the state pair is unused. Example: 8.5 becomes
        /// EditNearCritical(8.5).
        /// </summary>
        [Serializable]
        internal sealed class editNearCritical
            :
            OptimizedClosures.FSharpFunc<double, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(
                double num,
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                return Program.Msg.NewEditNearCritical(num);
            }

            internal static readonly Program.editNearCritical @instance = new Program.editNearCritical();
        }
        /// <summary>
        /// The near-critical edit commands start, cancel, submit and clear each ignore the state
        /// and return one fixed message, so from this code's side they behave the same in every
        /// state.
        /// </summary>
        [Serializable]
        internal sealed class startNearCriticalMbox : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.StartNearCriticalEdit;
            }

            internal static readonly Program.startNearCriticalMbox @instance = new Program.startNearCriticalMbox();
        }
        [Serializable]
        internal sealed class cancelNearCriticalMbox : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.CancelNearCriticalEdit;
            }

            internal static readonly Program.cancelNearCriticalMbox @instance = new Program.cancelNearCriticalMbox();
        }
        [Serializable]
        internal sealed class submitNearCriticalMbox : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.SubmitNearCriticalEdit;
            }

            internal static readonly Program.submitNearCriticalMbox @instance = new Program.submitNearCriticalMbox();
        }
        [Serializable]
        internal sealed class clearNearCriticalMbox : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.ClearNearCritical;
            }

            internal static readonly Program.clearNearCriticalMbox @instance = new Program.clearNearCriticalMbox();
        }
        /// <summary>
        /// Returns the editedSettings view model held in the dataset's simulation settings. The
        /// open, update and close commands that follow are fixed messages that never look at the
        /// state.
        /// </summary>
        [Serializable]
        internal sealed class analysisSettingsModel : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Annotations.SimulationSettingsVM>
        {
            public override Annotations.SimulationSettingsVM Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.simulationSettings.editedSettings;
            }

            internal static readonly Program.analysisSettingsModel @instance = new Program.analysisSettingsModel();
        }
        [Serializable]
        internal sealed class openSettingsDialog : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                return Program.Msg.OpenAnalysisSettings;
            }

            internal static readonly Program.openSettingsDialog @instance = new Program.openSettingsDialog();
        }
        [Serializable]
        internal sealed class updateSettings : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                return Program.Msg.UpdateAnalysisSettings;
            }

            internal static readonly Program.updateSettings @instance = new Program.updateSettings();
        }
        [Serializable]
        internal sealed class closeSettingsDialog : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                return Program.Msg.CloseAnalysisSettings;
            }

            internal static readonly Program.closeSettingsDialog @instance = new Program.closeSettingsDialog();
        }
        /// <summary>
        /// Reads elementViews.wbsRootNodes from the dataset; the Program.Model half of the pair is
        /// unused.
        /// </summary>
        [Serializable]
        internal sealed class nodeList : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, WbsTrees.WbsNodeView[]>
        {
            public override WbsTrees.WbsNodeView[] Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> x = tupledArg.Item2;
                // The tree binding takes the sequence of top-level WBS nodes.
                return x.elementViews.wbsRootNodes;
            }

            internal static readonly Program.nodeList @instance = new Program.nodeList();
        }
        /// <summary>
        /// Projects a node view to the integer id of the node it wraps, so each tree item can be
        /// identified by a plain int.
        /// </summary>
        [Serializable]
        internal sealed class nodeId : FSharpFunc<WbsTrees.WbsNodeView, int>
        {
            public override int Invoke(WbsTrees.WbsNodeView node)
            {
                return node.node.id;
            }

            internal static readonly Program.nodeId @instance = new Program.nodeId();
        }
        /// <summary>
        /// Ignores its Unit argument and returns wbsNodeBindings instantiated with the
        /// (Program.Model, DatasetModel) pair as the outer model, so every node binding sees that
        /// pair together with its own WbsNodeView.
        /// </summary>
        [Serializable]
        internal sealed class wbsData : FSharpFunc<Unit, FSharpList<Binding<Tuple<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, WbsTrees.WbsNodeView>, Program.Msg>>>
        {
            public override FSharpList<Binding<Tuple<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, WbsTrees.WbsNodeView>, Program.Msg>> Invoke(Unit unitArg)
            {
                return Program.wbsNodeBindings<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>>();
            }

            internal static readonly Program.wbsData @instance = new Program.wbsData();
        }
        /// <summary>
        /// This getter and the three after it each reach into elementViews and return one member:
        /// constraint views, calendar views, time range views or global activity views.
        /// </summary>
        [Serializable]
        internal sealed class taskSequenceActivityConstraintViews : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Annotations.ActivityConstraintView[]>
        {
            public override Annotations.ActivityConstraintView[] Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                Annotations.ScheduleElementViews view = sdata.elementViews;
                return view.constraintViews;
            }

            internal static readonly Program.taskSequenceActivityConstraintViews @instance = new Program.taskSequenceActivityConstraintViews();
        }
        [Serializable]
        internal sealed class taskSequenceCalendarViews : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Types.CalendarView[]>
        {
            public override Types.CalendarView[] Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                Annotations.ScheduleElementViews view = sdata.elementViews;
                // Calendar views are the only ones here read through rawArrayUnsafe, which yields
                // the plain array that the return type needs.
                return view.calendarViews.rawArrayUnsafe;
            }

            internal static readonly Program.taskSequenceCalendarViews @instance = new Program.taskSequenceCalendarViews();
        }
        [Serializable]
        internal sealed class taskSequenceYearViews : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Annotations.TimeRangeView[]>
        {
            public override Annotations.TimeRangeView[] Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                Annotations.ScheduleElementViews view = sdata.elementViews;
                return view.timeRangeViews;
            }

            internal static readonly Program.taskSequenceYearViews @instance = new Program.taskSequenceYearViews();
        }
        /// <summary>
        /// Returns the whole GlobalActivityViews value rather than an array, unlike the three
        /// getters above it.
        /// </summary>
        [Serializable]
        internal sealed class globalActivityViews : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Annotations.GlobalActivityViews>
        {
            public override Annotations.GlobalActivityViews Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                Annotations.ScheduleElementViews view = sdata.elementViews;
                return view.globalActivityViews;
            }

            internal static readonly Program.globalActivityViews @instance = new Program.globalActivityViews();
        }
        /// <summary>
        /// Reads openSearchAutomatically from the find state, not isFindActive; findDropdownVisible
        /// below is the one that reads isFindActive.
        /// </summary>
        [Serializable]
        internal sealed class findActivityActive : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            public override bool Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.activityFind.openSearchAutomatically;
            }

            internal static readonly Program.findActivityActive @instance = new Program.findActivityActive();
        }
        [Serializable]
        internal sealed class findDropdownVisible : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            public override bool Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                return sdata.activityFind.isFindActive;
            }

            internal static readonly Program.findDropdownVisible @instance = new Program.findDropdownVisible();
        }
        /// <summary>
        /// Setter for the find dropdown. It passes the new flag straight through with false as the
        /// second argument, whereas toggleMenubarFind passes true, so the two sources produce
        /// distinguishable messages.
        /// </summary>
        [Serializable]
        internal sealed class toggleFindActivity : OptimizedClosures.FSharpFunc<bool, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(bool isActive, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state)
            {
                return Program.Msg.NewSetIsFindActive(isActive, false);
            }

            internal static readonly Program.toggleFindActivity @instance = new Program.toggleFindActivity();
        }
        /// <summary>
        /// True only when find is active and an activity has also been chosen.
        /// </summary>
        [Serializable]
        internal sealed class updateFindIsActive : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, bool>
        {
            public override bool Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Annotations.DatasetModel<Gantt.GanttViewState> x = tupledArg.Item2;
                bool result;
                // Truth table: inactive gives false whatever is chosen; active with ValueNone
                // gives false; active with ValueSome gives true.
                if (x.activityFind.isFindActive)
                {
                    result = x.activityFind.activityToFind.IsSome;
                }
                else
                {
                    result = false;
                }

                return result;
            }

            internal static readonly Program.updateFindIsActive @instance = new Program.updateFindIsActive();
        }
        /// <summary>
        /// Menu bar toggle: flips the current find flag, but only while no modal is displayed.
        /// </summary>
        [Serializable]
        internal sealed class toggleMenubarFind : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                Program.Model model = tupledArg.Item1;
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                // F#'s GenericEqualityComparer compares the ModalDisplay union value with the
                // NoModal case structurally, so any other case, whatever it carries, fails the
                // test.
                bool noModalOpen = model.modalDisplay.Equals(Program.ModalDisplay.NoModal, LanguagePrimitives.GenericEqualityComparer);
                if (noModalOpen)
                {
                    // Example: isFindActive false sends SetIsFindActive(true, true), and
                    // isFindActive true sends SetIsFindActive(false, true).
                    return Program.Msg.NewSetIsFindActive(!sdata.activityFind.isFindActive, true);
                }

                // With a modal open, the toggle becomes NoOp and the find state stays as it is.
                return Program.Msg.NoOp;
            }

            internal static readonly Program.toggleMenubarFind @instance = new Program.toggleMenubarFind();
        }
        /// <summary>
        /// Getter for the chosen activity's handle. ValueOption.Map keeps ValueNone as ValueNone
        /// and otherwise replaces the ActivityToFind with its Handle through activityHandle.
        /// </summary>
        [Serializable]
        internal sealed class activityToFindHandle : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, FSharpValueOption<global::Da.Shared.ElementHandle>>
        {
            public override FSharpValueOption<global::Da.Shared.ElementHandle> Invoke(
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg
            )
            {
                Annotations.DatasetModel<Gantt.GanttViewState> sdata = tupledArg.Item2;
                FSharpValueOption<Annotations.ActivityToFind> value1 = sdata.activityFind.activityToFind;
                return ValueOption.Map<Annotations.ActivityToFind, global::Da.Shared.ElementHandle>(Program.activityHandle.@instance, value1);
            }

            internal static readonly Program.activityToFindHandle @instance = new Program.activityToFindHandle();
        }
        /// <summary>
        /// The projection shared by the Map calls in activityToFindHandle and viewSimDur, which
        /// keeps those two consistent.
        /// </summary>
        [Serializable]
        internal sealed class activityHandle : FSharpFunc<Annotations.ActivityToFind, global::Da.Shared.ElementHandle>
        {
            public override global::Da.Shared.ElementHandle Invoke(Annotations.ActivityToFind activity)
            {
                return activity.Handle;
            }

            internal static readonly Program.activityHandle @instance = new Program.activityHandle();
        }
        /// <summary>
        /// Setter: forwards the handle, which may be ValueNone, in SetActivityToFind with true as
        /// the second argument; the state pair is unused.
        /// </summary>
        [Serializable]
        internal sealed class set_activityToFindHandle : OptimizedClosures.FSharpFunc<FSharpValueOption<global::Da.Shared.ElementHandle>, Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            public override Program.Msg Invoke(
                FSharpValueOption<global::Da.Shared.ElementHandle> handle,
                Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> _state
            )
            {
                return Program.Msg.NewSetActivityToFind(handle, true);
            }

            internal static readonly Program.set_activityToFindHandle @instance = new Program.set_activityToFindHandle();
        }
        [Serializable]
        internal sealed partial class viewSimDur : FSharpFunc<Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>>, Program.Msg>
        {
            /// <summary>The found activity focused again (as the find box's choice does); nothing without one.</summary>
            public override Program.Msg Invoke(Tuple<Program.Model, Annotations.DatasetModel<Gantt.GanttViewState>> tupledArg)
            {
                // The same projection as activityToFindHandle, computed inline from Item2's find
                // state.
                FSharpValueOption<global::Da.Shared.ElementHandle> handle = ValueOption.Map<Annotations.ActivityToFind, global::Da.Shared.ElementHandle>(Program.activityHandle.@instance, tupledArg.Item2.activityFind.activityToFind);
                // In the ValueSome case it builds the same message as set_activityToFindHandle,
                // including the true flag.
                return handle.IsSome ? Program.Msg.NewSetActivityToFind(handle, true) : Program.Msg.NoOp;
            }

            internal static readonly Program.viewSimDur @instance = new Program.viewSimDur();
        }
    }
}
