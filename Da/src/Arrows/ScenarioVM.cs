/*
 * Holds part of a scenario view model, an immutable record of one period's simulation results, and
 * the fields and bindable properties of a period view model. Toggling an arrow on a scenario
 * updates two arrow sets and a two-way map between arrow ids and list box ids, and returns whether
 * the list box should gain or lose a row. Saving scenario metadata either creates the database row
 * or updates name and description on a row that already exists. The record gets structural
 * equality and hashing over its six fields, and pointers to the period's start and half step. In
 * the period view model, setters publish changes through one shared event, and the current
 * scenario is read from an index into the scenario collection.
 */
namespace Da.Arrows;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.FSharp.Core;
using Controls;
using Da.Shared;
using Da.Views;
using static Drarotro.Scheduling.Engine;
using UtilFs.Collections;

public static partial class View
{
    /// A view model providing data for different types of scenario selectors/list displays.
    public partial class ScenarioVM : INotifyPropertyChanged
    {
        /// <summary>
        /// The arrow-id-to-list-box-id map decides the action. If it already holds the arrow, both
        /// map entries are removed and Remove carries the old id. Otherwise a fresh id is entered
        /// in both directions and Add carries it. For example, the first toggle of an arrow stores
        /// id n and returns Add(n), and the next toggle of the same arrow returns Remove(n) and
        /// leaves neither map holding it.
        /// </summary>
        internal ToggleArrowAction toggleArrow(Core.ArrowId arrow)
        {
            // Both sets are passed to toggle before the maps are touched, so the excluded set and
            // the record of changes since the last analysis get the same change whichever branch
            // follows.
            toggle(excludedArrowData.excludedArrows, arrow);
            toggle(excludedArrowData.arrowsToggledSinceLastAnalysis, arrow);

            if (excludedArrowData.arrowIdToListBoxId.TryGetValue(arrow, out int existingId))
            {
                excludedArrowData.arrowIdToListBoxId.Remove(arrow);
                // Both directions have to go together, because the two maps are inverses; if one
                // were left behind, a lookup by list box id would return an arrow that is no
                // longer listed.
                excludedArrowData.listBoxIdToArrowId.Remove(existingId);
                return ToggleArrowAction.NewRemove(existingId);
            }

            // A new id is taken only on the add path, and the same id is written into both maps so
            // they stay inverse.
            int b = excludedArrowData.ProduceNextListBoxId();
            excludedArrowData.arrowIdToListBoxId.Add(arrow, b);
            excludedArrowData.listBoxIdToArrowId.Add(b, arrow);
            return ToggleArrowAction.NewAdd(b);
        }

        /// <summary>
        /// dbId.Get gets the name, the description and the excluded arrows, and returns the row id
        /// plus what it did. When it just created the row, those values went into the creation, so
        /// no separate update is needed.
        /// </summary>
        internal void persistMetadata()
        {
            (LazyIdAction action, long id) = dbId.Get(name, description, excludedArrowData.excludedArrows);

            if (!action.IsCreated)
            {
                // On this path only name and description are written; the excluded arrows are not
                // passed on.
                Database.updateScenarioMetadata(dbId.database, id, name, description);
            }
        }
    }

    /// An object to keep track of simulation results in the context of a specific arrows analysis.
    [Serializable]
    public sealed class SimulationArrowsAnalysisInfo : IEquatable<SimulationArrowsAnalysisInfo>, IStructuralEquatable
    {
        /// <summary>
        /// This field and the five that follow are set by the constructor and exposed read-only
        /// through properties of the same name. Equality and hashing are built from all six.
        /// </summary>
        internal Core.SimulatedDataset datasetField;

        internal Simulation.DiffSimulation simulationField;

        internal Core.VirtualScheduleInputsOutputs beforeVirtualInputsOutputsField;

        internal Core.VirtualScheduleInputsOutputs afterVirtualInputsOutputsField;

        internal Core.BasicAnalysisPeriodReport reportField;

        internal Core.BasicAnalysisSchedulingOutputs schedulingOutputsField;

        public Core.SimulatedDataset dataset
        {
            get
            {
                return datasetField;
            }
        }

        public Simulation.DiffSimulation simulation
        {
            get
            {
                return simulationField;
            }
        }

        public Core.VirtualScheduleInputsOutputs beforeVirtualInputsOutputs
        {
            get
            {
                return beforeVirtualInputsOutputsField;
            }
        }

        public Core.VirtualScheduleInputsOutputs afterVirtualInputsOutputs
        {
            get
            {
                return afterVirtualInputsOutputsField;
            }
        }

        public Core.BasicAnalysisPeriodReport report
        {
            get
            {
                return reportField;
            }
        }

        public Core.BasicAnalysisSchedulingOutputs schedulingOutputs
        {
            get
            {
                return schedulingOutputsField;
            }
        }

        /// <summary>
        /// Stores each argument as given, with no checks; equality and hashing later read
        /// datasetField directly, so they need a non-null dataset.
        /// </summary>
        public SimulationArrowsAnalysisInfo(
            Core.SimulatedDataset dataset,
            Simulation.DiffSimulation simulation,
            Core.VirtualScheduleInputsOutputs beforeVirtualInputsOutputs,
            Core.VirtualScheduleInputsOutputs afterVirtualInputsOutputs,
            Core.BasicAnalysisPeriodReport report,
            Core.BasicAnalysisSchedulingOutputs schedulingOutputs)
        {
            datasetField = dataset;
            simulationField = simulation;
            beforeVirtualInputsOutputsField = beforeVirtualInputsOutputs;
            afterVirtualInputsOutputsField = afterVirtualInputsOutputs;
            reportField = report;
            schedulingOutputsField = schedulingOutputs;
        }

        /// <summary>
        /// Formats the whole record with the F# structured "%+A" format, which prints every field
        /// with its name.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<SimulationArrowsAnalysisInfo, string>, Unit, string, string, SimulationArrowsAnalysisInfo>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Hashes the six fields in reverse declaration order, folding each into the running value
        /// with Mix. On the first step hash is 0, so the result is -1640531527 plus the scheduling
        /// outputs' hash. Later steps also add the shifted running value. C# integer arithmetic is
        /// unchecked by default here, so sums that overflow wrap around instead of throwing.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            static int Mix(int hash, int value) => -1640531527 + (value + ((hash << 6) + (hash >> 2)));

            int hash = 0;
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, schedulingOutputsField));
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, reportField));
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, afterVirtualInputsOutputsField));
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, beforeVirtualInputsOutputsField));
            hash = Mix(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, simulationField));
            // The dataset is hashed with its own comparer-aware GetHashCode rather than the
            // generic helper, so a null dataset would throw here.
            hash = Mix(hash, datasetField.GetHashCode(comp));
            return hash;
        }

        /// <summary>
        /// Delegates to the comparer overload with the F# generic equality comparer, so both hash
        /// entry points mix the fields the same way.
        /// </summary>
        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// A null argument gives false. Otherwise the dataset is compared first and the other five
        /// fields in declaration order, and the comparison stops at the first field that differs.
        /// </summary>
        public bool Equals(SimulationArrowsAnalysisInfo obj, IEqualityComparer comp)
        {
            if (obj == null)
            {
                return false;
            }

            return datasetField.Equals(obj.datasetField, comp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, simulationField, obj.simulationField)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, beforeVirtualInputsOutputsField, obj.beforeVirtualInputsOutputsField)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, afterVirtualInputsOutputsField, obj.afterVirtualInputsOutputsField)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, reportField, obj.reportField)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, schedulingOutputsField, obj.schedulingOutputsField);
        }

        /// <summary>
        /// Any object that is not of this type, null included, compares unequal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is SimulationArrowsAnalysisInfo a)
            {
                return Equals(a, comp);
            }

            return false;
        }

        /// <summary>
        /// The pointer for the start of the period has no step index and uses the data date from
        /// before the diff.
        /// </summary>
        public Simulation.SimulationPtr BeforeSimPtr =>
            new Simulation.SimulationPtr(simulation, FSharpValueOption<int>.ValueNone, simulation.diff.pre.dataDate);

        /// <summary>
        /// Unlike BeforeSimPtr, this pointer carries a step index, so it points inside the
        /// simulation rather than at its start.
        /// </summary>
        public Simulation.SimulationPtr AfterSimPtr
        {
            get
            {
                // The "after" pointer is the half step: the next data date with the progress and
                // the duration adjustments played, before the revision.
                return new Simulation.SimulationPtr(simulation, FSharpValueOption<int>.NewValueSome(simulation.durations_adjustments_index), simulation.diff.post.dataDate);
            }
        }

        /// <summary>
        /// Uses the F# equivalence-relation equality, under which NaN values compare equal to
        /// themselves, so this overload can differ from the comparer-based Equals on such values.
        /// </summary>
        public bool Equals(SimulationArrowsAnalysisInfo obj)
        {
            if (obj == null)
            {
                return false;
            }

            return datasetField.Equals(obj.datasetField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(simulationField, obj.simulationField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(beforeVirtualInputsOutputsField, obj.beforeVirtualInputsOutputsField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(afterVirtualInputsOutputsField, obj.afterVirtualInputsOutputsField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(reportField, obj.reportField)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(schedulingOutputsField, obj.schedulingOutputsField);
        }

        public override bool Equals(object obj)
        {
            if (obj is SimulationArrowsAnalysisInfo a)
            {
                return Equals(a);
            }

            return false;
        }
    }

    /// A view model providing a full set of data for an Arrows analysis period, in the form expected by the UI framework's views. Handles visibility of paths, rows of activities/path components, rows of table underneath the Gantt, IDs for rendering it all, scenarios (as view models), etc.
    [Serializable]
    public partial class ArrowsAnalysisPeriodVM : INotifyPropertyChanged
    {
        /// <summary>
        /// The fields from here to the end of the list are the view model's mutable state; the
        /// properties below expose some of them to views.
        /// </summary>
        internal Core.IBasicAnalysisPool pool;
        internal int periodId;
        internal ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache;
        internal SuperGridBoxController detailRowsController;
        internal Tuple<Core.ArrowDetailColumns, SuperGridBoxColumn>[] detailColumns;
        internal Core.IBasicAnalyzer basicAnalyzer;
        internal LazyArrowsetId arrowsetId;
        internal Core.ProgressArrows arrows;
        /// <summary>
        /// Every setter in this class raises PropertyChanged through this event, passing the
        /// property's name as a string.
        /// </summary>
        internal Microsoft.FSharp.Control.FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
        internal SimulationArrowsAnalysisInfo simulationInfo;
        internal Core.BasicAnalysisPeriodReport currentReportForPaths;
        internal FSharpValueOption<Core.BasicAnalysisPeriodReport> currentReportForFullPaths;
        internal BackwardPassTarget currentReportForPathsAnalysisTarget;
        internal HashSet<Core.ArrowId> currentReportForPathsExcludedArrows;
        internal Core.Lookahead currentLookahead;
        internal bool isSubdirectoryStale;
        internal HashSet<int> subdirectoryLookup;
        internal HashSet<int> currentCollapsedPathNumbers;
        internal HashSet<int> tempPathRowIds;
        internal bool isViewportLocked;
        internal bool processViewportTopYAdjustments;
        internal CoordinateInterval currentViewportX;
        internal double currentViewportTopY;
        internal double currentViewportTopYForFullPaths;
        internal FSharpValueOption<CoordinateInterval> currentUnlockedViewportForFullPaths;
        internal bool isCurrentXBoundsStale;
        internal IntCoordinateInterval currentXBounds;
        internal IntCoordinateInterval currentXBoundsCompact;
        internal IntCoordinateInterval minXBounds;
        internal IntCoordinateInterval minXBoundsCompact;
        internal FSharpValueOption<int> selectedRow;
        internal FSharpValueOption<int> selectedRowForFullPaths;
        internal FSharpValueOption<int> selectedActivityIdInDetailPane;
        internal string selectedRowBadgeText;
        internal string selectedRowPrimaryCodeText;
        internal string selectedRowPrimaryNameText;
        internal string selectedRowLagText;
        internal string selectedRowSuccessorCodeText;
        internal string selectedRowSuccessorNameText;
        internal Nullable<int> hoverArrowId;
        internal System.Collections.ObjectModel.ObservableCollection<View.ScenarioVM> scenarios;
        /// <summary>
        /// Index into scenarios; a value not below scenarios.Count means there is no current
        /// scenario.
        /// </summary>
        internal int currentScenarioIdx;
        internal SuperListBoxController currentScenarioArrowsListBoxController;
        /// <summary>
        /// This field and the next are kept as fields rather than locals, so the same lists can be
        /// refilled on each rebuild of the excluded-arrows list.
        /// </summary>
        internal List<int> currentScenarioArrowsSortBuf;
        internal List<SuperListBoxItem> currentScenarioArrowsAddRowsBuf;
        internal DefaultScenarioLabelManager scenarioDefaultLabelManager;
        internal ReportInstant instant;
        internal bool isCurrentScenarioActive;
        internal bool isCurrentHistorical;
        internal bool requestDialogOpen;
        internal bool requestNameTextBoxSelected;
        internal HashSet<Core.ArrowId> emptySet;
        internal List<Tuple<int, SuperListBoxItem>> detailTableRowsBuffer;
        internal Dictionary<int, string> virtualActivityNameCache;

        internal ScheduleCaching.ScheduleInputsOutputsCache InputsOutputsCache
        {
            get
            {
                return inputsOutputsCache;
            }
        }

        internal SimulationArrowsAnalysisInfo CurrentSimulationInfo
        {
            get
            {
                return simulationInfo;
            }
        }

        internal Core.ProgressArrows Arrows
        {
            get
            {
                return arrows;
            }
        }

        internal Tuple<Core.ArrowDetailColumns, SuperGridBoxColumn>[] DetailColumns
        {
            get
            {
                return detailColumns;
            }
        }

        public int PeriodId
        {
            get
            {
                return periodId;
            }
        }

        /// <summary>
        /// Reads through simulationInfo, so simulationInfo must be set before this is bound. It is
        /// the same date that BeforeSimPtr uses.
        /// </summary>
        public int PeriodStartDate
        {
            get
            {
                return simulationInfo.simulation.diff.pre.dataDate;
            }
        }

        /// <summary>
        /// The data date from after the diff, which AfterSimPtr also uses.
        /// </summary>
        public int PeriodHalfStepDate
        {
            get
            {
                return simulationInfo.simulation.diff.post.dataDate;
            }
        }

        public View.ReportInstant CurrentInstant
        {
            get
            {
                return instant;
            }
        }

        public bool IsCurrentScenarioActive
        {
            get
            {
                return isCurrentScenarioActive;
            }
        }

        public bool IsViewportLocked
        {
            get
            {
                return isViewportLocked;
            }

            // Raises the change event even when the new value equals the old one.
            set
            {
                isViewportLocked = value;
                ev.Trigger(this, new PropertyChangedEventArgs("IsViewportLocked"));
            }
        }

        public CoordinateInterval CurrentViewportX
        {
            get
            {
                return currentViewportX;
            }
        }

        public double CurrentViewportTopY
        {
            get
            {
                return currentViewportTopY;
            }
        }

        public IntCoordinateInterval CurrentXBounds
        {
            get
            {
                return currentXBounds;
            }
        }

        public IntCoordinateInterval CurrentXBoundsCompact
        {
            get
            {
                return currentXBoundsCompact;
            }
        }

        public FSharpValueOption<int> SelectedRow
        {
            get
            {
                return selectedRow;
            }
        }

        public FSharpValueOption<int> SelectedActivityIdInDetailPane
        {
            get
            {
                return selectedActivityIdInDetailPane;
            }
        }

        /// <summary>
        /// This setter and the five selected-row text setters below share one pattern: store the
        /// value, then raise PropertyChanged with the property's literal name. Renaming a property
        /// needs the string changed too.
        /// </summary>
        public string SelectedRowBadgeText
        {
            get
            {
                return selectedRowBadgeText;
            }

            set
            {
                selectedRowBadgeText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowBadgeText"));
            }
        }

        public string SelectedRowPrimaryCodeText
        {
            get
            {
                return selectedRowPrimaryCodeText;
            }

            set
            {
                selectedRowPrimaryCodeText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowPrimaryCodeText"));
            }
        }

        public string SelectedRowPrimaryNameText
        {
            get
            {
                return selectedRowPrimaryNameText;
            }

            set
            {
                selectedRowPrimaryNameText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowPrimaryNameText"));
            }
        }

        public string SelectedRowLagText
        {
            get
            {
                return selectedRowLagText;
            }

            set
            {
                selectedRowLagText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowLagText"));
            }
        }

        public string SelectedRowSuccessorCodeText
        {
            get
            {
                return selectedRowSuccessorCodeText;
            }

            set
            {
                selectedRowSuccessorCodeText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowSuccessorCodeText"));
            }
        }

        public string SelectedRowSuccessorNameText
        {
            get
            {
                return selectedRowSuccessorNameText;
            }

            set
            {
                selectedRowSuccessorNameText = value;
                ev.Trigger(this, new PropertyChangedEventArgs("SelectedRowSuccessorNameText"));
            }
        }

        /// <summary>
        /// Goes through the property setters, not the fields, so bound views get six change
        /// notifications. The texts are set to empty strings, not null.
        /// </summary>
        public void ClearSelectedRowTexts()
        {
            SelectedRowBadgeText = "";
            SelectedRowPrimaryCodeText = "";
            SelectedRowPrimaryNameText = "";
            SelectedRowLagText = "";
            SelectedRowSuccessorCodeText = "";
            SelectedRowSuccessorNameText = "";
        }

        public ObservableCollection<ScenarioVM> Scenarios
        {
            get
            {
                return scenarios;
            }
        }

        public SuperListBoxController ScenarioExcludedArrowsListBoxController
        {
            get
            {
                return currentScenarioArrowsListBoxController;
            }
        }

        /// <summary>
        /// Checks only the upper bound: with three scenarios, index 2 gives the third one and index
        /// 3 gives ValueNone. A negative index is not guarded and would throw from the collection's
        /// indexer.
        /// </summary>
        public FSharpValueOption<ScenarioVM> CurrentScenario
        {
            get
            {
                if (currentScenarioIdx < scenarios.Count) {
                    return FSharpValueOption<ScenarioVM>.NewValueSome(scenarios[currentScenarioIdx]);
                }

                return FSharpValueOption<ScenarioVM>.ValueNone;
            }
        }

        /// <summary>
        /// Same bound rule as CurrentScenario, but returns null instead of ValueNone, for callers
        /// that cannot take an F# option.
        /// </summary>
        public ScenarioVM CurrentScenarioOrNull
        {
            get
            {
                if (currentScenarioIdx < scenarios.Count) {
                    return scenarios[currentScenarioIdx];
                }

                return null;
            }
        }
    }
}
