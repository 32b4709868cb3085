/*
 * Read-only helpers let the view query the Elmish model's modal state and dataset, and small
 * handlers turn user actions into `Msg` values, all without changing the model. Shared arrays list
 * every labels, colours and timeline-partition option, and shared empty values stand in where no
 * page or element is chosen. `subscriptions` joins the external message stream with the
 * controllers' selection events. `onLoopError` reports failures of the update loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Da.Shared;
using Da.UtilFsCandidates;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// An annotation page built from an empty int array, so it holds no entries; one instance
        /// is shared.
        /// </summary>
        internal static readonly AnnotationPage emptyAnnotationPage = new AnnotationPage(Array.Empty<int>());

        /// <summary>
        /// A handle whose two parts are both zero.
        /// </summary>
        internal static readonly ElementHandle emptyElementHandle = new ElementHandle(0, 0);

        /// <summary>
        /// All three labels modes, in the order a selector would list them.
        /// </summary>
        internal static readonly LabelsMode[] allLabelsModes =
        {
            LabelsMode.NoLabel, LabelsMode.ActCodeOnly, LabelsMode.ActCodeAndName
        };

        /// <summary>
        /// All six colour modes, from no colouring to colouring by finish date.
        /// </summary>
        internal static readonly ColorsMode[] allColorsModes =
        {
            ColorsMode.NoColors, ColorsMode.WbsColors, ColorsMode.CalendarColors,
            ColorsMode.ConstraintColors, ColorsMode.StartDateColors, ColorsMode.FinishDateColors
        };

        internal static readonly TimelinePartitionScheme[] allPartitionSchemes =
        {
            TimelinePartitionScheme.Compressed, TimelinePartitionScheme.Daily, TimelinePartitionScheme.Weekly
        };

        internal static readonly AnnotationPage defaultAnnotationPage = new AnnotationPage(Array.Empty<int>());

        /// <summary>
        /// Passes the dataset option through unchanged, so callers get `ValueNone` while no dataset
        /// is loaded.
        /// </summary>
        internal static FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> getDataset(Model m)
        {
            return m.dataset;
        }

        internal static bool isModalVisible(Model m)
        {
            // Any display other than `NoModal` counts as visible, including the export and
            // analysis-options dialogs.
            return !m.modalDisplay.Equals(ModalDisplay.NoModal);
        }

        internal static bool hasModalContent(Model m)
        {
            // Only the simple-message and calculation-progress displays count here, so an export
            // dialog is visible yet gives false.
            return m.modalDisplay.IsSimpleMessage || m.modalDisplay.IsCalculationProgress;
        }

        internal static FSharpValueOption<string> getSimpleMessage(Model m)
        {
            if (m.modalDisplay.IsSimpleMessage)
            {
                // The cast cannot fail because `IsSimpleMessage` was checked first; `Item` carries
                // the text to show.
                var message = (ModalDisplay.SimpleMessage)m.modalDisplay;
                return FSharpValueOption<string>.NewValueSome(message.Item);
            }
            return FSharpValueOption<string>.ValueNone;
        }

        internal static FSharpValueOption<CalculationProgressVM> getCalculationProgress(Model m)
        {
            if (m.modalDisplay.IsCalculationProgress)
            {
                // The progress view model comes from the model's own field, not from the union
                // case.
                return FSharpValueOption<CalculationProgressVM>.NewValueSome(m.calculationProgress);
            }
            return FSharpValueOption<CalculationProgressVM>.ValueNone;
        }

        internal static bool isReportExportVisible(Model m)
        {
            return m.modalDisplay.Equals(ModalDisplay.ReportExport);
        }

        internal static bool isGanttExportVisible(Model m)
        {
            return m.modalDisplay.Equals(ModalDisplay.GanttExport);
        }

        internal static bool isAnalysisOptionsVisible(Model m)
        {
            return m.modalDisplay.Equals(ModalDisplay.AnalysisOptions);
        }

        internal static Msg cancelCalculation(Model m)
        {
            // Asks the cancellation holder to stop the running session and returns `NoOp`, so the
            // model itself does not change here.
            m.cancellation.TryCancelCurrentSession();
            return Msg.NoOp;
        }

        internal static bool isIdle(Model m)
        {
            // Idle requires both no modal and no dataset-management operation, so a running
            // dataset job with no dialog still counts as busy.
            if (m.modalDisplay.Equals(ModalDisplay.NoModal))
            {
                return m.datasetManagement.IsNone;
            }
            return false;
        }

        internal static Msg changeReportingSetting(Model m)
        {
            return Msg.ChangeReportingSetting;
        }

        internal static Msg flushLogs(Model m)
        {
            return Msg.FlushLogs;
        }

        internal static Msg requestExit(Model m)
        {
            // Exit is ignored while calculation progress is shown, so a calculation must end or be
            // cancelled before the app can close.
            if (m.modalDisplay.IsCalculationProgress)
            {
                return Msg.NoOp;
            }
            return Msg.Exit;
        }

        internal static void subscribeToExternalMsgs(FSharpFunc<Msg, Unit> dispatch)
        {
            // Each message published on `externalMsgDispatched` is forwarded to the loop's
            // dispatch function.
            CommonExtensions.AddToObservable(externalMsgDispatched.Publish, dispatch);
        }

        /// <summary>
        /// The model is read only for its four controllers; the result always holds exactly two
        /// subscriptions.
        /// </summary>
        internal static FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> subscriptions(
            FSharpFunc<FSharpFunc<Msg, Unit>, Unit> subToExternalMsgs, Model m)
        {
            // The external messages, and the selections of the timeline, the Gantt, the arrows
            // screen's Gantt and its details grid (the model's controllers stay for the run).
            return ListModule.OfArray(new[] { subToExternalMsgs,
                setChangedEvents(m.timelineController, m.ganttController, m.reportSimpleAnalysisGanttController, m.arrowsDetailsController) });
        }

        internal static void onLoopError(string msg, Exception ex)
        {
            // The full exception text, stack trace included, is shown to the user.
            MessageBox.Show($"An error ocurred; please contact Belrovel:\n\n{ex}");
            // Logging is skipped while a debugger is attached, so the error is only logged in runs
            // without one.
            if (!Debugger.IsAttached)
            {
                Framework.Log.Error(ex, "elmish loop error: {msg}", msg);
            }
        }
    }
}
