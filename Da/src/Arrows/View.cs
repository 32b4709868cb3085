/*
 * Builds display text and filter decisions for the arrows analysis view, and routes view messages
 * to the view model. Per-activity arrows are scanned into an ActivityContingencyState, and the
 * three match functions test single arrows against that state. Virtual activities are named from a
 * packed descriptor word whose top byte picks the kind and whose low 24 bits give an index into
 * the snapshot or network arrays. A new dataset builds one period view model per period result.
 * Most messages are handled synchronously, and only UpdateAnalysis runs as a task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Da.Shared;
using Da.Views;
using Controls;

#nullable enable
namespace Da.Arrows
{
    /// <summary>
    /// Immutable holder for the three parts of a relationship lag label and the full combined
    /// label, so callers can show either the parts or the whole.
    /// </summary>
    public sealed class LagDescription<TFrom, TLag, TTo, TWhole>
    {
        public LagDescription(TFrom from, TLag lag, TTo to, TWhole whole)
        {
            From = from;
            Lag = lag;
            To = to;
            Whole = whole;
        }

        public TFrom From { get; }
        public TLag Lag { get; }
        public TTo To { get; }
        public TWhole Whole { get; }
    }

    public static partial class View
    {
        /// <summary>
        /// Scans every progress arrow of one activity and records which of two arrow kinds occur,
        /// and for each kind whether some arrow of it is absent from inactiveArrows. An activity
        /// with no entry in the lookup returns all four flags false.
        /// </summary>
        public static ActivityContingencyState getActContingencyState(HashSet<Core.ArrowId> inactiveArrows, Core.ProgressArrows progressArrows, int actId)
        {
            bool containsActStart = false;
            bool containsActStartInactive = false;
            bool containsActEnd = false;
            bool containsActEndInactive = false;
            FSharpValueOption<Core.ActivityProgressArrows> actArrowsOpt = progressArrows.lookup.activityLookup.TryGet(actId);
            if (actArrowsOpt.IsSome)
            {
                // The activity's arrows are a contiguous slice of activityArrows. For example,
                // startIdx 10 and count 3 visit indices 10, 11 and 12. A count of 0 makes upper
                // smaller than i, so the loop body never runs.
                int i = actArrowsOpt.Value.startIdx;
                int upper = actArrowsOpt.Value.startIdx + actArrowsOpt.Value.count - 1;
                if (upper >= i)
                {
                    do
                    {
                        // Only arrows with bit 24 of the word set are considered. The top four
                        // bits then choose the kind, and values other than 1 and 2 are ignored.
                        uint flags = (uint)progressArrows.activityArrows.rawArrayUnsafe[i]._word;
                        if ((flags & 16777216) != 0)
                        {
                            switch (flags >> 28)
                            {
                                case 1:
                                    containsActEnd = true;
                                    // The arrow id is built from the absolute array index i, not
                                    // the offset inside the slice, so it must match how ids in
                                    // inactiveArrows were created.
                                    if (!inactiveArrows.Contains(Core.ArrowId.NewActArrow(i)))
                                    {
                                        containsActEndInactive = true;
                                    }
                                    break;
                                case 2:
                                    containsActStart = true;
                                    if (!inactiveArrows.Contains(Core.ArrowId.NewActArrow(i)))
                                    {
                                        containsActStartInactive = true;
                                    }
                                    break;
                            }
                        }
                        ++i;
                    }
                    while (i != upper + 1);
                }
            }
            // Argument order matters: the start pair comes before the end pair.
            return new ActivityContingencyState(containsActStart, containsActStartInactive, containsActEnd, containsActEndInactive);
        }

        /// <summary>
        /// Bit 25 is tested first, so it decides alone even when bit 26 is also set. A bit-26 arrow
        /// matches when the state has an irregular start arrow. Otherwise it needs bit 24 set and
        /// no active irregular remaining start arrow. An arrow with neither bit always matches.
        /// </summary>
        public static bool doesActArrowMatchContingencyState(Core.ActivityProgressArrow arrow, ActivityContingencyState state)
        {
            if ((arrow._word & 33554432) != 0)
                return !state.hasIrregularStartArrow;
            if ((arrow._word & 67108864) != 0)
            {
                if (state.hasIrregularStartArrow)
                    return true;
                if ((arrow._word & 16777216) != 0)
                    return !state.hasActiveIrregularRemStartArrow;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same decision as the activity-arrow version, applied to the relationship arrow's word,
        /// so the two must be kept in step when either changes.
        /// </summary>
        public static bool doesRelArrowMatchContingencyState(Core.RelationshipProgressArrow arrow, ActivityContingencyState state)
        {
            if ((arrow._word & 33554432) != 0)
                return !state.hasIrregularStartArrow;
            if ((arrow._word & 67108864) != 0)
            {
                if (state.hasIrregularStartArrow)
                    return true;
                if ((arrow._word & 16777216) != 0)
                    return !state.hasActiveIrregularRemStartArrow;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tag-based form of the same rule: tag 0 always matches, tag 2 follows the bit-26 branch
        /// with isIrregularActual in the place of bit 24, and every other tag follows the bit-25
        /// branch.
        /// </summary>
        public static bool doesArrowMatchContingencyState(Arrow arrow, ActivityContingencyState state)
        {
            ArrowContingency contingency = arrow.contingency;
            switch (contingency.Tag)
            {
                case 0:
                    return true;
                case 2:
                    if (state.hasIrregularStartArrow)
                        return true;
                    if (arrow.isIrregularActual)
                        return !state.hasActiveIrregularRemStartArrow;
                    return false;
                default:
                    return !state.hasIrregularStartArrow;
            }
        }

        /// <summary>
        /// Builds the label for a relationship: predecessor code, type abbreviation plus signed lag
        /// in days, and successor code.
        /// </summary>
        public static LagDescription<string, string, string, string> getVirtualActivityLagDescriptionAtSnapshot<a>(
          int relId,
          Types.UnifiedSchedule<a> unifiedSchedule,
          Types.ScheduleSnapshot snapshot)
        {
            Types.UnifiedNetwork network = unifiedSchedule.network;
            string relTypeAbbrev = Helpers.printRelTypeAbbrev(network.unifiedRels.rawArrayUnsafe[relId].relType);
            // The lag is looked up by the relationship's own id, while relId only indexes
            // unifiedRels.
            int relLag = snapshot.relationshipLag.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].id];
            // The conversion factors come from the predecessor activity's calendar, so the same
            // minute lag can show different day counts for different predecessors.
            Drarotro.TimeConversionFactors timeConversionFactors = snapshot.calendarVersion.rawArrayUnsafe[snapshot.activityCalendarId.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].predActId]].conversionFactors;
            // The lag is divided by minutes per working day. For example, a lag of 960 with 8
            // hours per day gives 2, printed after a literal plus sign and followed by the letter
            // d. A negative lag is negated before formatting so that only the literal minus sign
            // appears. A zero lag gets the plus sign.
            string str = relLag >= 0 ? PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, double>("+%P()d", new object[1]
            {
                 relLag / (timeConversionFactors.HoursPerDay * 60.0)
            }, null!)) : PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, double>("-%P()d", new object[1]
            {
                 -relLag / (timeConversionFactors.HoursPerDay * 60.0)
            }, null!));
            // The combined label joins the predecessor code, the type and lag text, and the
            // successor code with arrow glyphs, so Whole carries the same text as the three
            // separate parts.
            string whole = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string, string, string>>("%P() ⮞ %P()%P() ⮞ %P()", new object[4]
            {
                 network.activityCodes.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].predActId],
                 relTypeAbbrev,
                 str,
                 network.activityCodes.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].succActId]
            }, null!));
            string rawArrayUnsafe1 = network.activityCodes.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].predActId];
            string str1 = relTypeAbbrev + str;
            string rawArrayUnsafe2 = network.activityCodes.rawArrayUnsafe[network.unifiedRels.rawArrayUnsafe[relId].succActId];
            return new LagDescription<string, string, string, string>(rawArrayUnsafe1, str1, rawArrayUnsafe2, whole);
        }

        /// <summary>
        /// The top byte of the descriptor selects the kind of virtual activity and the low 24 bits
        /// give its index. For example, a word of 0x01000005 is kind 1 with relationship index 5.
        /// </summary>
        public static string getVirtualActivityNameAtSnapshot<a>(
          Types.VirtualActivityDesc actDesc,
          Types.UnifiedSchedule<a> unifiedSchedule,
          Types.ScheduleSnapshot snapshot)
        {
            Types.UnifiedNetwork network = unifiedSchedule.network;
            switch (actDesc._word >> 24)
            {
                case 0:
                    return network.activityCodes.rawArrayUnsafe[actDesc._word & 16777215];
                case 1:
                    // Kind 1 indexes relationships, not activities, and reuses only the combined
                    // lag label.
                    return View.getVirtualActivityLagDescriptionAtSnapshot<a>(actDesc._word & 16777215, unifiedSchedule, snapshot).Whole;
                case 2:
                    return View.ActCalcDescriptionAtSnapshot(actDesc, snapshot, null!);
                case 3:
                    {
                        string str1 = "ext. early start of ";
                        // Kind 3 shows the external early start, stored as minutes after the
                        // schedule's base date. When no early start is recorded, the date text is
                        // empty, leaving the fixed prefix directly before " for ".
                        FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> earlyStartOpt = snapshot.activityExternalEarlyStarts.TryGet(actDesc._word & 16777215);
                        string str2;
                        if (earlyStartOpt.IsSome)
                        {
                            Drarotro.Scheduling.ExternalEarlyStartDate externalEarlyStartDate = earlyStartOpt.Value;
                            string prefix = str1;
                            int date = externalEarlyStartDate.Date;
                            DateTime dateTime = unifiedSchedule.baseDate.AddMinutes(date);
                            string dateStr = dateTime.ToString("d-MMM-yy");
                            str2 = prefix + dateStr;
                        }
                        else
                        {
                            string prefix1 = str1;
                            str2 = prefix1 + "";
                        }
                        string str3 = " for ";
                        return str2 + str3 + network.activityCodes.rawArrayUnsafe[actDesc._word & 16777215];
                    }
                case 4:
                    {
                        string str4 = "resume date of ";
                        // Kind 4 uses the second value of the suspend/resume pair. int.MinValue in
                        // that slot is treated like a missing entry, so the label then has no
                        // date.
                        FSharpValueOption<ValueTuple<int, int>> resumeDateOpt = snapshot.activitySuspendResume.TryGet(actDesc._word & 16777215);
                        string str5;
                        if (resumeDateOpt.IsSome && resumeDateOpt.Item.Item2 != int.MinValue)
                        {
                            string prefix = str4;
                            int valueAtStatus = resumeDateOpt.Item.Item2;
                            DateTime dateTime = unifiedSchedule.baseDate.AddMinutes(valueAtStatus);
                            string dateStr = dateTime.ToString("d-MMM-yy");
                            str5 = prefix + dateStr;
                        }
                        else
                        {
                            string prefix2 = str4;
                            str5 = prefix2 + "";
                        }
                        string str6 = " for ";
                        return str5 + str6 + network.activityCodes.rawArrayUnsafe[actDesc._word & 16777215];
                    }
                default:
                    // Any kind above 4 throws, so new descriptor kinds must be added here.
                    throw new Exception("impossible");
            }
        }

        /// <summary>
        /// Creates the top-level view state for a dataset, sharing one column set across all
        /// periods.
        /// </summary>
        public static ArrowsAnalysisViewState initReportForNewDataset(
          Types.DatabaseMetadata database,
          ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
          GanttController2 controller,
          global::Controls.SuperGridBoxController detailsController,
          Core.SimulatedDataset dataset,
          Guid datasetId,
          TypedIndexArray<LazyArrowsetId> arrowsetIds,
          ArrowsAnalysisResults analysisResults)
        {
            // The eight detail columns are created in this order, and each column's position is
            // passed to CreateDetailColumn, so reordering this array changes the index each column
            // receives.
            Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>[] columns = new Core.ArrowDetailColumns[8]
            {
                 Core.ArrowDetailColumns.On,
                 Core.ArrowDetailColumns.Description,
                 Core.ArrowDetailColumns.Arrow,
                 Core.ArrowDetailColumns.ArrowStart,
                 Core.ArrowDetailColumns.ArrowEnd,
                 Core.ArrowDetailColumns.ArrowSize,
                 Core.ArrowDetailColumns.ImpactType,
                 Core.ArrowDetailColumns.ImpactfulSize
            }.Select((x, i) => CreateDetailColumn(i, x)).ToArray();
            TypedIndexArray<ArrowsAnalysisPeriodResults> periodAnalyses = analysisResults.periodResults;
            ArrowsAnalysisPeriodVM[] anonymousObjectArray;
            // Each period result is paired by position with the dataset's per-period inputs,
            // simulations and arrowset ids, so those arrays need at least as many entries as
            // periodResults.
            anonymousObjectArray = periodAnalyses
                .rawArrayUnsafe
                .Select((result, i) => View.initPeriodForNewDataset(
                    inputsOutputsCache,
                    detailsController,
                    dataset,
                    arrowsetIds,
                    analysisResults,
                    columns,
                    i,
                    result
                ))
                .ToArray();

            TypedIndexArray<ArrowsAnalysisPeriodVM> period = new TypedIndexArray<ArrowsAnalysisPeriodVM>(anonymousObjectArray);

            return new View.ArrowsAnalysisViewState(new ArrowsAnalysisVM(analysisResults.analyzer, controller, detailsController, columns, period));
        }

        /// <summary>
        /// Carries a row selection from the report currently used for paths over to a newly
        /// produced report. No selection stays no selection, and Core.findCorrespondingRow decides
        /// how rows are matched.
        /// </summary>
        internal static FSharpValueOption<int> translateSelectedRow(View.ArrowsAnalysisPeriodVM @this, Core.BasicAnalysisPeriodReport newReport)
        {
            FSharpValueOption<int> selectedRow = @this.selectedRow;
            if (selectedRow.IsNone)
                return FSharpValueOption<int>.ValueNone;
            return Core.findCorrespondingRow(selectedRow.Value, @this.currentReportForPaths, newReport);
        }

        /// <summary>
        /// Builds the view model for the period at idx and prepares its scenarios.
        /// </summary>
        internal static View.ArrowsAnalysisPeriodVM initPeriodForNewDataset(
            ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
            global::Controls.SuperGridBoxController detailsController,
            Core.SimulatedDataset dataset,
            TypedIndexArray<LazyArrowsetId> arrowsetIds,
            ArrowsAnalysisResults analysisResults,
            Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>[] columns,
            int idx,
            ArrowsAnalysisPeriodResults results)
        {
            Core.PeriodVirtualScheduleInputsOutputs periodInputsOutputs = dataset.virtualInputsAndOutputs.rawArrayUnsafe[idx];
            // The analysis info bundles the dataset, this period's simulation, its start and half
            // step, and the report along with its scheduled actual-versus-remaining data.
            View.SimulationArrowsAnalysisInfo analysisInfo = new View.SimulationArrowsAnalysisInfo(dataset, dataset.simulations.rawArrayUnsafe[idx], periodInputsOutputs.periodStart, periodInputsOutputs.halfStep, results.report, results.report.analysis.scheduledActualVsRem);
            View.ArrowsAnalysisPeriodVM period;
            period = new View.ArrowsAnalysisPeriodVM(
                idx,
                analysisResults.pool,
                analysisResults.analyzer,
                inputsOutputsCache,
                detailsController,
                columns,
                results.arrows,
                results.scenarios,
                arrowsetIds.rawArrayUnsafe[idx],
                idx == 0,
                analysisInfo
            );
            // InitScenarios runs after the constructor, so the period is fully built before its
            // scenarios are set up.
            period.InitScenarios();
            return period;
        }

        /// <summary>
        /// UpdateAnalysis (tag 6) waits for the analysis: the current period's scenario is analysed
        /// on a worker thread. Any other message is processed at once.
        /// </summary>
        public static System.Threading.Tasks.Task processExternalMessageAsync(View.ArrowsAnalysisViewState viewState, View.ExternalMessage msg)
        {
            if (msg.Tag != 6)
            {
                processExternalMessage(viewState, msg);
                return System.Threading.Tasks.Task.CompletedTask;
            }
            // The period is read before the task starts, so the update applies to the period that
            // was current when the message arrived even if the selection changes later.
            var period = viewState.viewModel.PeriodVM;
            return System.Threading.Tasks.Task.Run(period.UpdateAnalysis);
        }

        /// <summary>
        /// Runs a message synchronously against the view model. Tags without a case are ignored
        /// silently.
        /// </summary>
        public static void processExternalMessage(
          View.ArrowsAnalysisViewState viewState,
          View.ExternalMessage msg)
        {
            switch (msg.Tag)
            {
                case 0:
                    View.ExternalMessage.ToggleArrow toggleArrow = (View.ExternalMessage.ToggleArrow) msg;
                    viewState.viewModel.ToggleArrow(toggleArrow._arrowId);
                    break;
                case 1:
                    View.ExternalMessage.ToggleConnectedArrows toggleConnectedArrows = (View.ExternalMessage.ToggleConnectedArrows) msg;
                    viewState.viewModel.ToggleConnectedArrows(toggleConnectedArrows._arrowId);
                    break;
                case 2:
                    viewState.viewModel.ToggleRightArrows();
                    break;
                case 3:
                    viewState.viewModel.ToggleAllArrows();
                    break;
                case 4:
                    // The new scenario is created before the dialog opens, so the dialog acts on
                    // that scenario.
                    viewState.viewModel.PeriodVM.NewScenario(false, true);
                    viewState.viewModel.PeriodVM.OpenScenarioDialog();
                    break;
                case 5:
                    viewState.viewModel.PeriodVM.DeleteScenario();
                    break;
                case 6:
                    // UpdateAnalysis is refused here because it has to run through
                    // processExternalMessageAsync.
                    throw new Exception("must call processExternalMessageAsync");
                case 7:
                    View.ExternalMessage.DemonstratePathImpact demonstratePathImpact = (View.ExternalMessage.DemonstratePathImpact) msg;
                    viewState.viewModel.DemonstratePathImpact(demonstratePathImpact._pathIdx);
                    break;
                case 8:
                    IReadOnlyCollection<int> rowIds1 = ((View.ExternalMessage.CollapseRows) msg)._rowIds;
                    viewState.viewModel.PeriodVM.CollapseRows(rowIds1);
                    break;
                case 9:
                    IReadOnlyCollection<int> rowIds2 = ((View.ExternalMessage.ExpandRows) msg)._rowIds;
                    viewState.viewModel.PeriodVM.ExpandRows(rowIds2);
                    break;
                case 10:
                    FSharpValueOption<int> pathIdx1 = ((View.ExternalMessage.ExpandPath) msg)._pathIdx;
                    viewState.viewModel.PeriodVM.ExpandPath(pathIdx1);
                    break;
                case 11:
                    FSharpValueOption<int> item1 = ((View.ExternalMessage.SelectRow) msg).item;
                    viewState.viewModel.PeriodVM.UpdateSelectedRow(item1);
                    break;
                case 12:
                    // The row id is nullable and is passed unchanged to the period's HoverArrowId.
                    int? rowId2 = ((View.ExternalMessage.HoverDetailRow) msg)._rowId;
                    viewState.viewModel.PeriodVM.HoverArrowId = rowId2;
                    break;
                case 13:
                    viewState.viewModel.PeriodVM.ResetViewportX();
                    break;
            }
        }

        /// <summary>
        /// Describes the constraint of the activity at the descriptor's low 24 bits as text, with
        /// dates formatted as day-month-year and 24-hour time.
        /// </summary>
        internal static string ActCalcDescriptionAtSnapshot(Types.VirtualActivityDesc actDesc, Types.ScheduleSnapshot snapshot, Unit unitVar)
        {
            Drarotro.ActivityConstraint constraint = snapshot.activityConstraint.rawArrayUnsafe[actDesc._word & 16777215];
            switch (constraint.Tag)
            {
                case 1:
                    return "Start On " + ((Drarotro.ActivityConstraint.StartOn) constraint).Item.ToString("d-MMM-yy HH:mm");
                case 2:
                    return "Finish On " + ((Drarotro.ActivityConstraint.FinishOn) constraint).Item.ToString("d-MMM-yy HH:mm");
                case 3:
                    return "Mandatory Start On " + ((Drarotro.ActivityConstraint.MandatoryStart) constraint).Item.ToString("d-MMM-yy HH:mm");
                case 4:
                    return "Mandatory Finish On " + ((Drarotro.ActivityConstraint.MandatoryFinish) constraint).Item.ToString("d-MMM-yy HH:mm");
                case 5:
                    {
                        Drarotro.ActivityConstraint.EarlyDate earlyDate = (Drarotro.ActivityConstraint.EarlyDate) constraint;
                        // For an early-date constraint, only the early part is described, and any
                        // late part in the pair is ignored.
                        ValueTuple<Drarotro.EarlyDateConstraint, FSharpValueOption<Drarotro.LateDateConstraint>> valueTuple = earlyDate.Item;
                        Drarotro.EarlyDateConstraint early = valueTuple.Item1;
                        if (early is Drarotro.EarlyDateConstraint.FinishOnOrAfter finishOnOrAfter)
                        {
                            return "Finish On Or After " + finishOnOrAfter.Item.ToString("d-MMM-yy HH:mm");
                        }
                        // Anything that is not FinishOnOrAfter is cast to StartOnOrAfter, so a
                        // third early-date kind would fail with an invalid cast.
                        Drarotro.EarlyDateConstraint.StartOnOrAfter startOnOrAfter = (Drarotro.EarlyDateConstraint.StartOnOrAfter) early;
                        return "Start On Or After " + startOnOrAfter.Item.ToString("d-MMM-yy HH:mm");
                    }
                case 6:
                    {
                        Drarotro.ActivityConstraint.LateDate lateDate = (Drarotro.ActivityConstraint.LateDate) constraint;
                        ValueTuple<Drarotro.LateDateConstraint, FSharpValueOption<Drarotro.EarlyDateConstraint>> valueTuple = lateDate.Item;
                        // A late-date constraint is still described by its early part, and one
                        // without an early part throws.
                        FSharpValueOption<Drarotro.EarlyDateConstraint> valueOption = valueTuple.Item2;
                        if (valueOption.IsNone)
                            throw new Exception("impossible");
                        Drarotro.EarlyDateConstraint early1 = valueOption.Value;
                        if (early1 is Drarotro.EarlyDateConstraint.FinishOnOrAfter finishOnOrAfter)
                        {
                            return "Finish On Or After " + finishOnOrAfter.Item.ToString("d-MMM-yy HH:mm");
                        }
                        Drarotro.EarlyDateConstraint.StartOnOrAfter startOnOrAfter1 = (Drarotro.EarlyDateConstraint.StartOnOrAfter) early1;
                        return "Start On Or After " + startOnOrAfter1.Item.ToString("d-MMM-yy HH:mm");
                    }
                case 7:
                    return "ALAP";
                // Tag 0 and any unrecognized tag both fall back to the ASAP label.
                case 0:
                default:
                    return "ASAP";
            }
        }
    }
}
