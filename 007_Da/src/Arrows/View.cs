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
        public static ActivityContingencyState getActContingencyState(HashSet<Core.ArrowId> inactiveArrows, Core.ProgressArrows progressArrows, int actId)
        {
            bool containsActStart = false;
            bool containsActStartInactive = false;
            bool containsActEnd = false;
            bool containsActEndInactive = false;
            FSharpValueOption<Core.ActivityProgressArrows> actArrowsOpt = progressArrows.lookup.activityLookup.TryGet(actId);
            if (actArrowsOpt.IsSome)
            {
                // The activity's outgoing arrows occupy a contiguous block of activityArrowOut,
                // starting at firstActivityArrowOutIdx and holding activityArrowOutCount entries.
                int i = actArrowsOpt.Value.firstActivityArrowOutIdx;
                int upper = actArrowsOpt.Value.firstActivityArrowOutIdx + actArrowsOpt.Value.activityArrowOutCount - 1;
                // With a count of zero, upper is one below i and the loop body never runs. The
                // do/while needs this guard because it would otherwise run once.
                if (upper >= i)
                {
                    do
                    {
                        // Only arrows with bit 24 set are classified. The top four bits (flags >>
                        // 28) then select case 1 (end) or case 2 (start), and any other value is
                        // ignored.
                        uint flags = progressArrows.activityArrowOut.rawArrayUnsafe[i].flags;
                        if ((flags & 16777216) != 0)
                        {
                            switch (flags >> 28)
                            {
                                case 1:
                                    containsActEnd = true;
                                    // The ArrowId is built from the index into activityArrowOut,
                                    // so the inactive set must use that same indexing.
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
            return new ActivityContingencyState(containsActStart, containsActStartInactive, containsActEnd, containsActEndInactive);
        }

        /// <summary>
        /// Flag bit 25 and bit 26 are tested in that order, so an arrow with both set is decided by
        /// bit 25 alone. An arrow with neither bit always matches.
        /// </summary>
        public static bool doesActArrowMatchContingencyState(Core.ActivityProgressArrow arrow, ActivityContingencyState state)
        {
            // An arrow with bit 25 matches only while the activity has no start arrow.
            if ((arrow.flags & 33554432) != 0)
                return !state.containsActStart;
            // An arrow with bit 26 matches whenever a start arrow exists. Otherwise it matches
            // only if it also has bit 24 and containsActEndInactive is false.
            if ((arrow.flags & 67108864) != 0)
            {
                if (state.containsActStart)
                    return true;
                if ((arrow.flags & 16777216) != 0)
                    return !state.containsActEndInactive;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This applies the same bit tests as doesActArrowMatchContingencyState to relationship
        /// arrows. The two must be kept in step.
        /// </summary>
        public static bool doesRelArrowMatchContingencyState(Core.RelationshipProgressArrow arrow, ActivityContingencyState state)
        {
            if ((arrow.flags & 33554432) != 0)
                return !state.containsActStart;
            if ((arrow.flags & 67108864) != 0)
            {
                if (state.containsActStart)
                    return true;
                if ((arrow.flags & 16777216) != 0)
                    return !state.containsActEndInactive;
                return false;
            }
            return true;
        }

        /// <summary>
        /// This is the same decision made from the ArrowContingency tag. Tag 0 always matches, and
        /// tag 2 follows the bit-26 rule, with isIrregularActual in place of bit 24. Every other
        /// tag follows the bit-25 rule.
        /// </summary>
        public static bool doesArrowMatchContingencyState(Arrow arrow, ActivityContingencyState state)
        {
            ArrowContingency contingency = arrow.contingency;
            switch (contingency.Tag)
            {
                case 0:
                    return true;
                case 2:
                    if (state.containsActStart)
                        return true;
                    if (arrow.isIrregularActual)
                        return !state.containsActEndInactive;
                    return false;
                default:
                    return !state.containsActStart;
            }
        }

        public static LagDescription<string, string, string, string> getVirtualActivityLagDescriptionAtSnapshot<a>(
          int relId,
          Types.UnifiedSchedule<a> unifiedSchedule,
          Types.ScheduleSnapshot snapshot)
        {
            Types.UnifiedNetwork network = unifiedSchedule.network;
            string relTypeAbbrev = Helpers.printRelTypeAbbrev(network.allRelationships.rawArrayUnsafe[relId].relType);
            int relLag = snapshot.relLags.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].relId];
            // The lag is converted to days with the calendar of the relationship's start activity,
            // not the end activity. A different calendar would change the printed number for the
            // same lag.
            Drarotro.TimeConversionFactors timeConversionFactors = snapshot.calendarVersions.rawArrayUnsafe[snapshot.calendars.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].startActId]].timeConversionFactors;
            // The lag is divided by HoursPerDay * 60, so it is taken to be in minutes. For
            // example, 960 with an 8-hour day prints "+2d", and -480 prints "-1d". A negative lag
            // is negated before formatting so the explicit "-" prefix is not doubled.
            string str = relLag >= 0 ? PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, double>("+%P()d", new object[1]
            {
                 relLag / (timeConversionFactors.HoursPerDay * 60.0)
            }, null!)) : PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, double>("-%P()d", new object[1]
            {
                 -relLag / (timeConversionFactors.HoursPerDay * 60.0)
            }, null!));
            // Whole reads "start ⮞ type+lag ⮞ end". From, Lag and To carry the same three pieces
            // separately, so they must stay consistent with this format.
            string whole = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, string, string, string>>("%P() ⮞ %P()%P() ⮞ %P()", new object[4]
            {
                 network.activityIdLookups.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].startActId],
                 relTypeAbbrev,
                 str,
                 network.activityIdLookups.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].endActId]
            }, null!));
            string rawArrayUnsafe1 = network.activityIdLookups.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].startActId];
            string str1 = relTypeAbbrev + str;
            string rawArrayUnsafe2 = network.activityIdLookups.rawArrayUnsafe[network.allRelationships.rawArrayUnsafe[relId].endActId];
            return new LagDescription<string, string, string, string>(rawArrayUnsafe1, str1, rawArrayUnsafe2, whole);
        }

        public static string getVirtualActivityNameAtSnapshot<a>(
          Types.VirtualActivityDesc actDesc,
          Types.UnifiedSchedule<a> unifiedSchedule,
          Types.ScheduleSnapshot snapshot)
        {
            Types.UnifiedNetwork network = unifiedSchedule.network;
            // actAndType packs two fields: the bits above 24 select the kind of virtual activity,
            // and the low 24 bits (mask 16777215) hold the index that each case looks up. For
            // example, (1 << 24) | 7 means a lag description for relationship 7.
            switch (actDesc.actAndType >> 24)
            {
                case 0:
                    TypedIndexArray<string> taskActivityIdLookups = network.taskActivityIdLookups;
                    TypedIndexArray<int> fromActIdToTaskActId = snapshot.fromActIdToTaskActId;
                    int num1 = actDesc.actAndType & 16777215;
                    int taskActId = fromActIdToTaskActId.rawArrayUnsafe[num1];
                    return taskActivityIdLookups.rawArrayUnsafe[taskActId];
                case 1:
                    return View.getVirtualActivityLagDescriptionAtSnapshot<a>(actDesc.actAndType & 16777215, unifiedSchedule, snapshot).Whole;
                case 2:
                    // The constraint text comes from the activity's constraint in this snapshot.
                    // An unknown kind above 4 throws.
                    return View.ActCalcDescriptionAtSnapshot(actDesc, snapshot, null!);
                case 3:
                    {
                        string str1 = "ext. early start of ";
                        FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> earlyStartOpt = snapshot.externalEarlyStartDates.TryGet(actDesc.actAndType & 16777215);
                        string str2;
                        // When the activity has no external early start date, the text still reads
                        // "ext. early start of  for <id>", with no date.
                        if (earlyStartOpt.IsSome)
                        {
                            Drarotro.Scheduling.ExternalEarlyStartDate externalEarlyStartDate = earlyStartOpt.Value;
                            string prefix = str1;
                            int date = externalEarlyStartDate.Date;
                            // Snapshot dates are minute offsets from unifiedTimelineStart. They
                            // are printed as day, month and two-digit year without a time.
                            DateTime dateTime = unifiedSchedule.unifiedTimelineStart.AddMinutes(date);
                            string dateStr = dateTime.ToString("d-MMM-yy");
                            str2 = prefix + dateStr;
                        }
                        else
                        {
                            string prefix1 = str1;
                            str2 = prefix1 + "";
                        }
                        string str3 = " for ";
                        return str2 + str3 + network.activityIdLookups.rawArrayUnsafe[actDesc.actAndType & 16777215];
                    }
                case 4:
                    {
                        string str4 = "resume date of ";
                        FSharpValueOption<ValueTuple<int, int>> resumeDateOpt = snapshot.resumeDates.TryGet(actDesc.actAndType & 16777215);
                        string str5;
                        // Item2 equal to int.MinValue counts as no resume date. It prints the same
                        // text as a missing entry, with no date.
                        if (resumeDateOpt.IsSome && resumeDateOpt.Item.Item2 != int.MinValue)
                        {
                            string prefix = str4;
                            int valueAtStatus = resumeDateOpt.Item.Item2;
                            DateTime dateTime = unifiedSchedule.unifiedTimelineStart.AddMinutes(valueAtStatus);
                            string dateStr = dateTime.ToString("d-MMM-yy");
                            str5 = prefix + dateStr;
                        }
                        else
                        {
                            string prefix2 = str4;
                            str5 = prefix2 + "";
                        }
                        string str6 = " for ";
                        return str5 + str6 + network.activityIdLookups.rawArrayUnsafe[actDesc.actAndType & 16777215];
                    }
                default:
                    throw new Exception("impossible");
            }
        }

        public static ArrowsAnalysisViewState initReportForNewDataset(
          Types.DatabaseMetadata database,
          ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
          GanttController2 controller,
          global::Controls.SuperGridBoxController detailsController,
          LaneShadingProfile[] laneShadingProfiles,
          Core.SimulatedDataset dataset,
          Guid datasetId,
          TypedIndexArray<LazyArrowsetId> arrowsetIds,
          ArrowsAnalysisResults analysisResults)
        {
            // The order of this array sets the order of the detail grid columns. Each period view
            // model receives the same column array.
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
            }.Select<Core.ArrowDetailColumns, Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>>((x, i) =>
            {
                switch (x)
                {
                    case Core.ArrowDetailColumns.On:
                        CheckBoxSuperGridBoxColumn analysisArrowsSelectedOn = ViewDescriptions.analysisArrowsSelectedOn;
                        // The On column uses a fixed valueId and a white colour. Both are written
                        // into the shared ViewDescriptions instance, so every call sets the same
                        // values on that one object.
                        analysisArrowsSelectedOn.valueId = new Guid("bf0ca4da-b410-4a19-9f5c-0f4530e25abd");
                        analysisArrowsSelectedOn.color = new ValueTuple<int, int, int>(255, 255, 255);
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.On, analysisArrowsSelectedOn);
                    case Core.ArrowDetailColumns.Description:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.Description, ViewDescriptions.analRelArrowDescriptionCol);
                    case Core.ArrowDetailColumns.Arrow:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.Arrow, ViewDescriptions.analRelArrowArrowCol);
                    case Core.ArrowDetailColumns.ArrowStart:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.ArrowStart, ViewDescriptions.analRelArrowBoundEarlyCol);
                    case Core.ArrowDetailColumns.ArrowEnd:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.ArrowEnd, ViewDescriptions.analRelArrowBoundLateCol);
                    case Core.ArrowDetailColumns.ArrowSize:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.ArrowSize, ViewDescriptions.analRelArrowSizeCol);
                    case Core.ArrowDetailColumns.ImpactType:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.ImpactType, ViewDescriptions.analRelArrowImpactTypeCol);
                    case Core.ArrowDetailColumns.ImpactfulSize:
                        return new Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>(Core.ArrowDetailColumns.ImpactfulSize, ViewDescriptions.analRelArrowImpactfulSizeCol);
                    default:
                        throw new Exception("Unreachable");
                }
            }).ToArray();
            TypedIndexArray<ArrowsAnalysisPeriodResults> periodAnalyses = analysisResults.periodAnalyses;
            ArrowsAnalysisPeriodVM[] anonymousObjectArray;
            // This builds one view model per entry of periodAnalyses, in order. The position i is
            // also used to index dataset.periodInputsOutputs, dataset.simulations and arrowsetIds,
            // so those must be at least as long as periodAnalyses.
            anonymousObjectArray = periodAnalyses
                .rawArrayUnsafe
                .Select((result, i) => View.initPeriodForNewDataset(
                    inputsOutputsCache,
                    controller,
                    detailsController,
                    laneShadingProfiles,
                    dataset,
                    arrowsetIds,
                    analysisResults,
                    columns,
                    i,
                    result
                ))
                .ToArray();

            TypedIndexArray<ArrowsAnalysisPeriodVM> period = new TypedIndexArray<ArrowsAnalysisPeriodVM>(anonymousObjectArray);

            return new View.ArrowsAnalysisViewState(new ArrowsAnalysisVM(analysisResults.methodSett, controller, detailsController, laneShadingProfiles, columns, period));
        }

        internal static FSharpValueOption<int> translateSelectedRow(View.ArrowsAnalysisPeriodVM @this, Core.BasicAnalysisPeriodReport newReport)
        {
            // With no current selection, this returns none without consulting either report.
            FSharpValueOption<int> selectedRow = @this.selectedRow;
            if (selectedRow.IsNone)
                return FSharpValueOption<int>.ValueNone;
            // The old row is mapped through currentReportForPaths into newReport. The result may
            // be none if newReport has no matching row.
            return Core.findCorrespondingRow(selectedRow.Value, @this.currentReportForPaths, newReport);
        }

        internal static View.ArrowsAnalysisPeriodVM initPeriodForNewDataset(
            ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
            GanttController2 controller,
            global::Controls.SuperGridBoxController detailsController,
            LaneShadingProfile[] laneShadingProfiles,
            Core.SimulatedDataset dataset,
            TypedIndexArray<LazyArrowsetId> arrowsetIds,
            ArrowsAnalysisResults analysisResults,
            Tuple<Core.ArrowDetailColumns, global::Controls.SuperGridBoxColumn>[] columns,
            int idx,
            ArrowsAnalysisPeriodResults results)
        {
            // idx must be valid for periodInputsOutputs, simulations and arrowsetIds alike.
            Core.PeriodVirtualScheduleInputsOutputs periodInputsOutputs = dataset.periodInputsOutputs.rawArrayUnsafe[idx];
            View.SimulationArrowsAnalysisInfo analysisInfo = new View.SimulationArrowsAnalysisInfo(dataset, dataset.simulations.rawArrayUnsafe[idx], periodInputsOutputs.fromVsHowVSimp, periodInputsOutputs.toVsHowVSimp, results.reportWithEqualDecompositionWeights, results.reportWithDistributedDecompositionWeights);
            View.ArrowsAnalysisPeriodVM period;
            period = new View.ArrowsAnalysisPeriodVM(
                idx,
                analysisResults.dataset,
                analysisResults.methodSett,
                inputsOutputsCache,
                controller,
                detailsController,
                laneShadingProfiles,
                columns,
                results.ourReport,
                results.sureFireReport,
                arrowsetIds.rawArrayUnsafe[idx],
                idx == 0,
                analysisInfo
            );
            // Scenarios are initialised only after the constructor has run, so the returned view
            // model is ready to use.
            period.InitScenarios();
            return period;
        }

        public static void processExternalMessage(
          View.ArrowsAnalysisViewState viewState,
          View.ExternalMessage msg)
        {
            // Tag 6 is not handled here and throws. That message must go through
            // processExternalMessageAsync. Tags outside 0 to 13 are ignored.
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
                    // A new scenario is created before the dialog opens, so the dialog edits that
                    // new scenario.
                    viewState.viewModel.PeriodVM.NewScenario(false, true);
                    viewState.viewModel.PeriodVM.OpenScenarioDialog();
                    break;
                case 5:
                    viewState.viewModel.PeriodVM.DeleteScenario();
                    break;
                case 6:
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
                    int? rowId2 = ((View.ExternalMessage.HoverDetailRow) msg)._rowId;
                    // Setting HoverArrowId to null clears the hover.
                    viewState.viewModel.PeriodVM.HoverArrowId = rowId2;
                    break;
                case 13:
                    viewState.viewModel.PeriodVM.ResetViewportX();
                    break;
            }
        }

        /// <summary>
        /// Tags 1 to 4 print the constraint date with its time of day. Tag 0, and any unlisted tag,
        /// falls back to "ASAP".
        /// </summary>
        internal static string ActCalcDescriptionAtSnapshot(Types.VirtualActivityDesc actDesc, Types.ScheduleSnapshot snapshot, Unit unitVar)
        {
            Drarotro.ActivityConstraint constraint = snapshot.activityConstraints.rawArrayUnsafe[actDesc.actAndType & 16777215];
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
                // An EarlyDate constraint prints only its early part. Any paired late constraint
                // is not shown.
                case 5:
                    {
                        Drarotro.ActivityConstraint.EarlyDate earlyDate = (Drarotro.ActivityConstraint.EarlyDate) constraint;
                        ValueTuple<Drarotro.EarlyDateConstraint, FSharpValueOption<Drarotro.LateDateConstraint>> valueTuple = earlyDate.Item;
                        Drarotro.EarlyDateConstraint early = valueTuple.Item1;
                        if (early is Drarotro.EarlyDateConstraint.FinishOnOrAfter finishOnOrAfter)
                        {
                            return "Finish On Or After " + finishOnOrAfter.Item.ToString("d-MMM-yy HH:mm");
                        }
                        // Any early constraint that is not FinishOnOrAfter is cast to
                        // StartOnOrAfter. A third kind would make this cast throw.
                        Drarotro.EarlyDateConstraint.StartOnOrAfter startOnOrAfter = (Drarotro.EarlyDateConstraint.StartOnOrAfter) early;
                        return "Start On Or After " + startOnOrAfter.Item.ToString("d-MMM-yy HH:mm");
                    }
                // A LateDate constraint prints its accompanying early constraint and throws if
                // there is none. Its own late date never appears in the text.
                case 6:
                    {
                        Drarotro.ActivityConstraint.LateDate lateDate = (Drarotro.ActivityConstraint.LateDate) constraint;
                        ValueTuple<Drarotro.LateDateConstraint, FSharpValueOption<Drarotro.EarlyDateConstraint>> valueTuple = lateDate.Item;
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
                case 0:
                default:
                    return "ASAP";
            }
        }
    }
}
