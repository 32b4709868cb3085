using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Controls;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using static Drarotro.Scheduling.Engine;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da.Arrows;

public static partial class View
{
    /// <summary>The arrows analysis of a dataset: the analyzer and its pool, and each period's results.</summary>
    public sealed partial class ArrowsAnalysisResults
    {
        public ArrowsAnalysisResults(Core.IBasicAnalyzer analyzer, Core.IBasicAnalysisPool pool, TypedIndexArray<ArrowsAnalysisPeriodResults> periodResults) =>
            (this.analyzer, this.pool, this.periodResults) = (analyzer, pool, periodResults);

        public Core.IBasicAnalyzer analyzer { get; }
        public Core.IBasicAnalysisPool pool { get; }
        public TypedIndexArray<ArrowsAnalysisPeriodResults> periodResults { get; }
    }

    /// <summary>
    /// A period's progress arrows, its basic analysis with all of them (the report; its analysis's
    /// half step schedule is the period's unmodified one) and the scenarios it starts with.
    /// </summary>
    public sealed record ArrowsAnalysisPeriodResults(Core.ProgressArrows arrows, Core.BasicAnalysisPeriodReport report, Database.PersistedScenario[] scenarios);

    /// <summary>The arrows analysis as the window and the report show it.</summary>
    public sealed record ArrowsAnalysisViewState(ArrowsAnalysisVM viewModel);

    /// <summary>A scenario's excluded arrows as stored: their count, then each arrow's kind (0 activity, 1 relationship) and index.</summary>
    public static byte[] encodeArrowIds(IEnumerable<Core.ArrowId> arrowIds)
    {
        var ids = arrowIds.OrderBy(a => a).ToArray();
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(ids.Length);
            foreach (var id in ids)
            {
                writer.Write((byte)id.Tag);
                writer.Write(id.Item);
            }
        }
        return stream.ToArray();
    }

    public static HashSet<Core.ArrowId> decodeArrowIds(byte[] encoded)
    {
        using var reader = new BinaryReader(new MemoryStream(encoded));
        var ids = new HashSet<Core.ArrowId>();
        for (var n = reader.ReadInt32(); n > 0; n--)
        {
            ids.Add(reader.ReadByte() == 0 ? Core.ArrowId.NewActArrow(reader.ReadInt32()) : Core.ArrowId.NewRelArrow(reader.ReadInt32()));
        }
        return ids;
    }

    public partial class ExternalMessage
    {
        /// <summary>The case's field, null for the cases without one: equality and hashing compare it after the tag.</summary>
        static object payload(ExternalMessage m) => m switch
        {
            ToggleArrow x => x._arrowId, ToggleConnectedArrows x => x._arrowId, DemonstratePathImpact x => x._pathIdx,
            CollapseRows x => x._rowIds, ExpandRows x => x._rowIds, ExpandPath x => x._pathIdx, SelectRow x => x.item,
            HoverDetailRow x => x._rowId, _ => null
        };

        static int payloadHash(IEqualityComparer comp, ExternalMessage m, Unit _) => m._tag * 31 + (payload(m) is { } p ? comp.GetHashCode(p) : 0);

        static bool payloadEqualsWith(ExternalMessage a, ExternalMessage b, IEqualityComparer comp, Unit _) => payload(a) is { } p ? comp.Equals(p, payload(b)) : payload(b) == null;

        static bool payloadEquals(ExternalMessage a, ExternalMessage b, Unit _) => Equals(payload(a), payload(b));
    }

    public partial class DelegateCommand
    {
        public DelegateCommand(FSharpFunc<object, bool> canExecute, FSharpFunc<object, Unit> action) =>
            (this.canExecute, this.action, @event) = (canExecute, action, new FSharpDelegateEvent<EventHandler>());

        public bool CanExecute(object parameter) => canExecute.Invoke(parameter);

        public void Execute(object parameter) => action.Invoke(parameter);

        public event EventHandler CanExecuteChanged
        {
            add => @event.Publish.AddHandler(value);
            remove => @event.Publish.RemoveHandler(value);
        }
    }

    public partial class LazyArrowsetId
    {
        public LazyArrowsetId(DateTime periodStart, DateTime periodFinish, byte[] encodedArrowset, Guid datasetId, Types.DatabaseMetadata database, Core.ProgressArrows arrows) =>
            (this.periodStart, this.periodFinish, this.encodedArrowset, this.datasetId, this.database, this.arrows, id) =
            (periodStart, periodFinish, encodedArrowset, datasetId, database, arrows, FSharpValueOption<long>.ValueNone);

        /// <summary>Takes the id of the arrowset the database holds for this period with the same arrows, if it holds one (stores nothing).</summary>
        public void LoadIfExists()
        {
            if (id.IsNone)
            {
                id = Database.tryGetArrowset(database, datasetId, periodStart, periodFinish, 2, encodedArrowset);
            }
        }
    }

    public partial class LazyScenarioId
    {
        public LazyScenarioId(bool isReadOnly, bool isDefaultCreated, Types.DatabaseMetadata database, LazyArrowsetId arrowsetId, FSharpValueOption<long> id) =>
            (this.isReadOnly, this.isDefaultCreated, this.database, this.arrowsetId, this.id) = (isReadOnly, isDefaultCreated, database, arrowsetId, id);

        /// <summary>
        /// The scenario's row id; the first call stores the scenario (and its period's arrowset,
        /// if that is not stored yet) with the given name, description and excluded arrows.
        /// </summary>
        public ValueTuple<LazyIdAction, long> Get(string name, string description, HashSet<Core.ArrowId> excludedArrows)
        {
            if (id.IsSome)
            {
                return new ValueTuple<LazyIdAction, long>(LazyIdAction.Cached, id.Item);
            }
            var arrowset = arrowsetId.Get().Item2;
            var created = Database.createScenario(database, arrowset, name, description, isDefaultCreated, isReadOnly, encodeArrowIds(excludedArrows));
            id = FSharpValueOption<long>.NewValueSome(created);
            return new ValueTuple<LazyIdAction, long>(LazyIdAction.Created, created);
        }
    }

    public partial class ScenarioExcludedArrowsData
    {
        internal int nextListBoxId;

        /// <summary>The given arrows excluded, each with its list box row; all toggled since the (unmodified) analysis.</summary>
        public ScenarioExcludedArrowsData(HashSet<Core.ArrowId> excludedArrows)
        {
            (this.excludedArrows, arrowsToggledSinceLastAnalysis) = (excludedArrows, new HashSet<Core.ArrowId>(excludedArrows));
            (listBoxIdToArrowId, arrowIdToListBoxId) = (new Dictionary<int, Core.ArrowId>(), new Dictionary<Core.ArrowId, int>());
            foreach (var arrow in excludedArrows.Order())
            {
                var id = ProduceNextListBoxId();
                (listBoxIdToArrowId[id], arrowIdToListBoxId[arrow]) = (arrow, id);
            }
        }

        /// <summary>A list box id not given before, so a row removed and added again gets a new one.</summary>
        public int ProduceNextListBoxId() => nextListBoxId++;

        public void Clear()
        {
            arrowsToggledSinceLastAnalysis.Clear();
            listBoxIdToArrowId.Clear();
            excludedArrows.Clear();
            arrowIdToListBoxId.Clear();
        }
    }

    public partial class ScenarioVM
    {
        public ScenarioVM(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, Core.IBasicAnalysisPool pool, SuperListBoxController listBoxController,
            ScenarioExcludedArrowsData excludedArrowData, DefaultScenarioLabelManager defaultLabelManager, LazyScenarioId dbId, Core.IBasicAnalyzer basicAnalyzer,
            Core.ProgressArrows arrows, string name, string description, Core.BasicAnalysisPeriodReport unmodifiedReport, Core.BasicAnalysisSchedulingOutputs outputs)
        {
            (this.unifiedSchedule, this.pool, this.listBoxController, isReadOnly, isDefaultCreated) = (unifiedSchedule, pool, listBoxController, dbId.isReadOnly, dbId.isDefaultCreated);
            (this.excludedArrowData, this.defaultLabelManager, this.dbId, this.basicAnalyzer, this.arrows) = (excludedArrowData, defaultLabelManager, dbId, basicAnalyzer, arrows);
            (ev, this.name, this.description, analysisReport) = (new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>(), name, description, unmodifiedReport.AddRef());
            // Outputs are those of the unmodified analysis until the exclusions are scheduled.
            (isSchedulingOutputsStale, this.outputs) = (excludedArrowData.excludedArrows.Count > 0, outputs);
            persistMetadataCommand = new DelegateCommand(FuncConvert.FromFunc<object, bool>(_ => !isReadOnly), FuncConvert.FromAction<object>(_ => persistMetadata()));
        }

        /// <summary>The stored scenario keeps the arrows now excluded (it is stored now if it was not yet).</summary>
        internal void persistExcludedArrows()
        {
            if (isReadOnly) return;
            var (action, id) = dbId.Get(name, description, excludedArrowData.excludedArrows);
            if (!action.IsCreated)
            {
                Database.updateScenarioArrows(dbId.database, id, encodeArrowIds(excludedArrowData.excludedArrows));
            }
        }

        /// <summary>
        /// Excludes (or includes) the given arrows that are not so yet, stores the exclusions,
        /// refills the list box of excluded arrows and schedules the period without them.
        /// </summary>
        internal void setArrowsExcluded(IEnumerable<Core.ArrowId> arrowIds, bool exclude, Core.VirtualScheduleInputsOutputs periodStart,
            Core.VirtualScheduleInputsOutputs halfStep, BackwardPassTarget analysisTarget)
        {
            if (isReadOnly) return;
            foreach (var arrow in arrowIds.Where(a => excludedArrowData.excludedArrows.Contains(a) != exclude).ToArray())
            {
                toggleArrow(arrow);
            }
            persistExcludedArrows();
            if (listBoxController.IsAttached)
            {
                listBoxController.Clear();
                InitArrows(new List<int>(), new List<SuperListBoxItem>());
            }
            basicAnalyzer.Schedule(analysisTarget, periodStart, halfStep, arrows, excludedArrowData.excludedArrows, analysisReport.analysis, outputs);
            isSchedulingOutputsStale = false;
            ev.Trigger(this, new PropertyChangedEventArgs("AnalysisRequiresUpdate"));
            ev.Trigger(this, new PropertyChangedEventArgs("NumExcludedArrows"));
        }
    }

    public partial class ArrowsAnalysisPeriodVM : ISuperGridBoxDataSource
    {
        /// <summary>The scenarios stored for the period (or kept from the analysis before), made into view models by InitScenarios.</summary>
        internal Database.PersistedScenario[] storedScenarios;

        /// <summary>
        /// The period's arrows and its unmodified analysis (simulationInfo's report) with the
        /// period's scenarios; the view spans the period start to the later of the target finishes.
        /// </summary>
        public ArrowsAnalysisPeriodVM(int periodId, Core.IBasicAnalysisPool pool, Core.IBasicAnalyzer basicAnalyzer, ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache,
            SuperGridBoxController detailRowsController, Tuple<Core.ArrowDetailColumns, SuperGridBoxColumn>[] detailColumns, Core.ProgressArrows arrows,
            Database.PersistedScenario[] storedScenarios, LazyArrowsetId arrowsetId, bool isCurrentScenarioActive, SimulationArrowsAnalysisInfo simulationInfo)
        {
            (this.periodId, this.pool, this.basicAnalyzer, this.inputsOutputsCache, this.detailRowsController, this.detailColumns) =
                (periodId, pool, basicAnalyzer, inputsOutputsCache, detailRowsController, detailColumns);
            (this.arrows, this.storedScenarios, this.arrowsetId, this.isCurrentScenarioActive, this.simulationInfo) = (arrows, storedScenarios, arrowsetId, isCurrentScenarioActive, simulationInfo);
            ev = new FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
            (currentReportForPaths, currentReportForPathsExcludedArrows, emptySet) = (simulationInfo.report, new HashSet<Core.ArrowId>(), new HashSet<Core.ArrowId>());
            currentReportForPathsAnalysisTarget = simulationInfo.dataset.simulationParameters.backwardPassTarget;
            (currentCollapsedPathNumbers, scenarios) = (new HashSet<int>(), new ObservableCollection<ScenarioVM>());
            (currentScenarioArrowsListBoxController, currentScenarioArrowsSortBuf, currentScenarioArrowsAddRowsBuf) = (new SuperListBoxController(), new List<int>(), new List<SuperListBoxItem>());
            scenarioDefaultLabelManager = new DefaultScenarioLabelManager { prefix = "Scenario ", minNum = 1, current = 1, inUse = new Dictionary<int, int>() };
            instant = ReportInstant.PeriodHalfStep;
            var analysis = simulationInfo.report.analysis;
            currentXBounds = currentXBoundsCompact = new IntCoordinateInterval(simulationInfo.simulation.diff.pre.dataDate, Math.Max(analysis.originalTargetFinish, analysis.targetFinish));
            currentViewportX = new CoordinateInterval(currentXBounds.Start, currentXBounds.Finish);
            ClearSelectedRowTexts();
        }

        Core.VirtualScheduleInputsOutputs PeriodStart => simulationInfo.beforeVirtualInputsOutputs;

        Core.VirtualScheduleInputsOutputs HalfStep => simulationInfo.afterVirtualInputsOutputs;

        Types.UnifiedSchedule<ProcessedCalendar> Schedule => simulationInfo.dataset.unified.schedule;

        public bool RequestDialogOpen => requestDialogOpen;

        public bool RequestNameTextBoxSelected => requestNameTextBoxSelected;

        public IReadOnlyCollection<int> CollapsedPathNumbers => currentCollapsedPathNumbers;

        /// <summary>
        /// The detail grid's cells, by the column's kind (detailColumns): On the row with whether the
        /// current scenario keeps the arrow, then what the arrow moves (an activity or a relationship's
        /// ends), its type, its ends, its size and its impact on the target finish (hours) in the report
        /// the paths show.
        /// </summary>
        public IEnumerable<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rowIds, IReadOnlyList<int> colIds)
        {
            var cells = new List<SuperGridBoxCell>();
            var excluded = CurrentScenarioOrNull?.ExcludedArrowData.excludedArrows ?? emptySet;
            var analysis = currentReportForPaths.analysis;
            string date(int x) => Schedule.baseDate.AddMinutes(x).ToString("dd-MMM-yy HH:mm");
            string hours(int minutes) => $"{minutes / 60.0:0.#} h";
            foreach (var row in rowIds)
            {
                var arrowId = ArrowOfRow(row);
                int x1, x2;
                Core.ProgressArrowType type;
                Core.ArrowImpact impact;
                string what;
                if (arrowId.IsActArrow)
                {
                    var arrow = arrows.activityArrows.rawArrayUnsafe[arrowId.Item];
                    (x1, x2, type, impact, what) = (arrow.x1, arrow.x2, arrow.arrowType, analysis.actArrowImpacts.rawArrayUnsafe[arrowId.Item], Core.virtualActivityLabel(Schedule, arrow.actId));
                }
                else
                {
                    var arrow = arrows.relationshipArrows.rawArrayUnsafe[arrowId.Item];
                    var rel = Schedule.virtualNetwork.predRels.rawArrayUnsafe[arrow.relId];
                    (x1, x2, type, impact, what) = (arrow.x1, arrow.x2, arrow.arrowType, analysis.relArrowImpacts.rawArrayUnsafe[arrowId.Item],
                        $"{Core.virtualActivityLabel(Schedule, rel.predActId)} ⮞ {Core.virtualActivityLabel(Schedule, rel.succActId)}");
                }
                foreach (var col in colIds)
                {
                    object content = detailColumns[col].Item1.Tag switch
                    {
                        0 => new Tuple<int, bool>(row, !excluded.Contains(arrowId)),
                        1 => what,
                        2 => type.ToString(),
                        3 => date(x1),
                        4 => date(x2),
                        5 => hours(x2 - x1),
                        6 => impact.impactfulness.IsImpactful ? "Impactful" : impact.impactfulness.IsNearImpactful ? "Near impactful" : "Not impactful",
                        _ => hours(impact.interval.Width)
                    };
                    cells.Add(new SuperGridBoxCell(row, col, content));
                }
            }
            return cells;
        }

        /// <summary>The arrow a detail row shows: the activity arrows' rows first, then the relationship arrows'.</summary>
        public Core.ArrowId ArrowOfRow(int rowId)
        {
            var numActArrows = arrows.activityArrows.rawArrayUnsafe.Length;
            return rowId < numActArrows ? Core.ArrowId.NewActArrow(rowId) : Core.ArrowId.NewRelArrow(rowId - numActArrows);
        }

        ScenarioVM createScenario(FSharpValueOption<long> id, string name, string description, bool isDefaultCreated, bool isReadOnly, HashSet<Core.ArrowId> excluded)
        {
            var outputs = pool.RentOutputs(arrows.activityArrows.rawArrayUnsafe.Length, arrows.relationshipArrows.rawArrayUnsafe.Length);
            simulationInfo.schedulingOutputs.CopyTo(outputs);
            return new ScenarioVM(Schedule, pool, currentScenarioArrowsListBoxController, new ScenarioExcludedArrowsData(excluded), scenarioDefaultLabelManager,
                new LazyScenarioId(isReadOnly, isDefaultCreated, arrowsetId.database, arrowsetId, id), basicAnalyzer, arrows, name, description, simulationInfo.report, outputs);
        }

        /// <summary>The period's stored scenarios, the first of them current; a new default one where there are none.</summary>
        public void InitScenarios()
        {
            foreach (var s in storedScenarios)
            {
                // Id 0 is a scenario kept from the analysis before that was not stored yet.
                var id = s.id > 0 ? FSharpValueOption<long>.NewValueSome(s.id) : FSharpValueOption<long>.ValueNone;
                scenarioDefaultLabelManager.MarkLabelInUse(s.name);
                scenarios.Add(createScenario(id, s.name, s.description, s.isDefaultCreated, s.isReadOnly, decodeArrowIds(s.encodedArrowIds)));
            }
            if (scenarios.Count == 0)
            {
                NewScenario(true, false);
            }
            else
            {
                SelectScenario(0);
            }
        }

        /// <summary>The scenario at idx becomes current: its stale schedule is caught up and its excluded arrows listed.</summary>
        public void SelectScenario(int idx)
        {
            currentScenarioIdx = idx;
            var scenario = scenarios[idx];
            var lastAnalysis = new HashSet<Core.ArrowId>(scenario.ExcludedArrowData.excludedArrows);
            lastAnalysis.SymmetricExceptWith(scenario.ExcludedArrowData.arrowsToggledSinceLastAnalysis);
            scenario.Activate(lastAnalysis, currentScenarioArrowsSortBuf, currentScenarioArrowsAddRowsBuf, PeriodStart, HalfStep, currentReportForPathsAnalysisTarget);
            ev.Trigger(this, new PropertyChangedEventArgs("CurrentScenario"));
        }

        /// <summary>A scenario with the next default name and no excluded arrows, made current.</summary>
        public void NewScenario(bool isDefaultCreated, bool selectNameTextBox)
        {
            scenarios.Add(createScenario(FSharpValueOption<long>.ValueNone, scenarioDefaultLabelManager.GetNextDefaultLabel(), "", isDefaultCreated, false, new HashSet<Core.ArrowId>()));
            SelectScenario(scenarios.Count - 1);
            requestNameTextBoxSelected = selectNameTextBox;
            ev.Trigger(this, new PropertyChangedEventArgs("RequestNameTextBoxSelected"));
        }

        /// <summary>The current scenario analysed again without its excluded arrows.</summary>
        public void UpdateAnalysis() =>
            CurrentScenarioOrNull?.UpdateAnalysis(periodId, PeriodStart, HalfStep, simulationInfo.report, currentReportForPathsAnalysisTarget);

        public void OpenScenarioDialog()
        {
            requestDialogOpen = true;
            ev.Trigger(this, new PropertyChangedEventArgs("RequestDialogOpen"));
        }

        /// <summary>The current scenario goes (from the database too) unless it is read-only; the one before it becomes current.</summary>
        public void DeleteScenario()
        {
            var scenario = CurrentScenarioOrNull;
            if (scenario == null || scenario.IsReadOnly) return;
            scenarios.RemoveAt(currentScenarioIdx);
            scenarioDefaultLabelManager.MarkLabelAvailable(scenario.Name);
            if (scenario.DbId.id.IsSome)
            {
                Database.deleteScenario(scenario.DbId.database, scenario.DbId.id.Item);
            }
            scenario.ReleaseResources();
            if (scenarios.Count == 0)
            {
                NewScenario(true, false);
            }
            else
            {
                SelectScenario(Math.Max(0, currentScenarioIdx - 1));
            }
        }

        /// <summary>A new scenario that keeps only the arrows of the driving path pathIdx, analysed: what the path's arrows alone do.</summary>
        public void DemonstratePathImpact(int pathIdx)
        {
            var path = currentReportForPaths.analysis.pathsForBackPaths[pathIdx];
            var keep = new HashSet<Core.ArrowId>(path.arrows.ToArray());
            NewScenario(false, false);
            var scenario = scenarios[currentScenarioIdx];
            scenario.Name = $"Path {pathIdx + 1} impact";
            scenario.setArrowsExcluded(AllArrows().Where(a => !keep.Contains(a)), true, PeriodStart, HalfStep, currentReportForPathsAnalysisTarget);
            scenario.analyze(periodId, PeriodStart, HalfStep, simulationInfo.report, currentReportForPathsAnalysisTarget);
        }

        internal IEnumerable<Core.ArrowId> AllArrows() =>
            Enumerable.Range(0, arrows.activityArrows.rawArrayUnsafe.Length).Select(Core.ArrowId.NewActArrow)
                .Concat(Enumerable.Range(0, arrows.relationshipArrows.rawArrayUnsafe.Length).Select(Core.ArrowId.NewRelArrow));

        /// <summary>The arrows leave the current scenario's schedule; if all have left it already, they come back.</summary>
        internal void ToggleArrows(Core.ArrowId[] arrowIds)
        {
            var scenario = CurrentScenarioOrNull;
            if (scenario == null) return;
            var exclude = !arrowIds.All(scenario.ExcludedArrowData.excludedArrows.Contains);
            scenario.setArrowsExcluded(arrowIds, exclude, PeriodStart, HalfStep, currentReportForPathsAnalysisTarget);
        }

        internal void ToggleAllArrows() =>
            CurrentScenarioOrNull?.ToggleAllArrows(PeriodStart, HalfStep, simulationInfo.report, simulationInfo.schedulingOutputs, currentReportForPathsAnalysisTarget);

        /// <summary>The arrow and those upstream of it as the current scenario schedules them.</summary>
        internal Core.ArrowId[] ConnectedArrows(Core.ArrowId arrow)
        {
            var (acts, rels) = (new HashSet<int>(), new HashSet<int>());
            basicAnalyzer.FindConnectedProgressArrows(PeriodStart, HalfStep, CurrentScenarioOrNull?.SchedulingOutputs ?? simulationInfo.schedulingOutputs, arrows, arrow, acts, rels);
            return acts.Select(Core.ArrowId.NewActArrow).Concat(rels.Select(Core.ArrowId.NewRelArrow)).Append(arrow).Distinct().ToArray();
        }

        /// <summary>The delays: the arrows that move their activity (or relationship) later.</summary>
        internal Core.ArrowId[] RightArrows() =>
            Enumerable.Range(0, arrows.activityArrows.rawArrayUnsafe.Length).Where(i => arrows.activityArrows.rawArrayUnsafe[i].IsRight).Select(Core.ArrowId.NewActArrow)
                .Concat(Enumerable.Range(0, arrows.relationshipArrows.rawArrayUnsafe.Length).Where(i => arrows.relationshipArrows.rawArrayUnsafe[i].x1 < arrows.relationshipArrows.rawArrayUnsafe[i].x2).Select(Core.ArrowId.NewRelArrow))
                .ToArray();

        /// <summary>The paths of the given rows (path rows and their activities' rows) fold up in the Gantt.</summary>
        public void CollapseRows(IReadOnlyCollection<int> rowIds) => setPathsCollapsed(rowIds, true);

        public void ExpandRows(IReadOnlyCollection<int> rowIds) => setPathsCollapsed(rowIds, false);

        void setPathsCollapsed(IReadOnlyCollection<int> rowIds, bool collapsed)
        {
            var rows = currentReportForPaths.ganttRowDirectory.rawMemoryUnsafe.Span;
            foreach (var row in rowIds)
            {
                if (collapsed) currentCollapsedPathNumbers.Add(rows[row].pathIdx);
                else currentCollapsedPathNumbers.Remove(rows[row].pathIdx);
            }
            isSubdirectoryStale = true;
            ev.Trigger(this, new PropertyChangedEventArgs("CollapsedPathNumbers"));
        }

        /// <summary>The path unfolds; none unfolds them all.</summary>
        public void ExpandPath(FSharpValueOption<int> pathIdx)
        {
            if (pathIdx.IsSome) currentCollapsedPathNumbers.Remove(pathIdx.Item);
            else currentCollapsedPathNumbers.Clear();
            isSubdirectoryStale = true;
            ev.Trigger(this, new PropertyChangedEventArgs("CollapsedPathNumbers"));
        }

        /// <summary>
        /// The selected Gantt row and the texts of the detail pane: a path row its number; an
        /// activity row its code and name, a lag its relationship's ends and lag.
        /// </summary>
        public void UpdateSelectedRow(FSharpValueOption<int> row)
        {
            selectedRow = row;
            selectedActivityIdInDetailPane = FSharpValueOption<int>.ValueNone;
            ClearSelectedRowTexts();
            if (row.IsSome)
            {
                var info = currentReportForPaths.ganttRowDirectory.rawMemoryUnsafe.Span[row.Item];
                if (!info.rowType.IsActivity)
                {
                    SelectedRowBadgeText = $"Path {info.pathIdx + 1}";
                }
                else
                {
                    var actId = currentReportForPaths.activityRowDetail.Span[info.rowDetailIdx].actId;
                    var word = Schedule.virtualNetwork.activityDescriptions.rawArrayUnsafe[actId]._word;
                    selectedActivityIdInDetailPane = FSharpValueOption<int>.NewValueSome(actId);
                    if ((word >> 24) == 1)
                    {
                        var lag = getVirtualActivityLagDescriptionAtSnapshot(word & 16777215, Schedule, simulationInfo.simulation.diff.pre);
                        (SelectedRowBadgeText, SelectedRowPrimaryCodeText, SelectedRowLagText, SelectedRowSuccessorCodeText) = ("Lag", lag.From, lag.Lag, lag.To);
                    }
                    else
                    {
                        var network = Schedule.network;
                        SelectedRowPrimaryCodeText = getVirtualActivityNameAtSnapshot(Schedule.virtualNetwork.activityDescriptions.rawArrayUnsafe[actId], Schedule, simulationInfo.simulation.diff.pre);
                        SelectedRowPrimaryNameText = network.activityNames.rawArrayUnsafe[word & 16777215];
                    }
                }
            }
            ev.Trigger(this, new PropertyChangedEventArgs("SelectedRow"));
            ev.Trigger(this, new PropertyChangedEventArgs("SelectedActivityIdInDetailPane"));
        }

        /// <summary>The Gantt's rows: a row a driving path (folded where collapsed), then its activities' rows under it.</summary>
        internal List<Da.Views.GanttControl2RowParams> GanttRows()
        {
            var rows = currentReportForPaths.ganttRowDirectory.rawMemoryUnsafe.Span;
            var result = new List<Da.Views.GanttControl2RowParams>(rows.Length);
            var pathRow = 0;
            for (var row = 0; row < rows.Length; row++)
            {
                var info = rows[row];
                if (!info.rowType.IsActivity)
                {
                    pathRow = row;
                    result.Add(new Da.Views.GanttControl2RowParams(row, null, $"Path {info.pathIdx + 1}", currentCollapsedPathNumbers.Contains(info.pathIdx), info.pathIdx));
                    continue;
                }
                var actId = currentReportForPaths.activityRowDetail.Span[info.rowDetailIdx].actId;
                result.Add(new Da.Views.GanttControl2RowParams(row, pathRow,
                    getVirtualActivityNameAtSnapshot(Schedule.virtualNetwork.activityDescriptions.rawArrayUnsafe[actId], Schedule, simulationInfo.simulation.diff.pre), false));
            }
            return result;
        }

        public int? HoverArrowId
        {
            get => hoverArrowId;
            set
            {
                hoverArrowId = value;
                ev.Trigger(this, new PropertyChangedEventArgs("HoverArrowId"));
            }
        }

        /// <summary>The Gantt shows the whole period again.</summary>
        public void ResetViewportX()
        {
            currentViewportX = new CoordinateInterval(currentXBounds.Start, currentXBounds.Finish);
            ev.Trigger(this, new PropertyChangedEventArgs("CurrentViewportX"));
        }

        /// <summary>The period's scenarios become active (their stale schedules caught up) or inactive.</summary>
        internal void SetActive(bool isActive)
        {
            isCurrentScenarioActive = isActive;
            if (isActive && CurrentScenarioOrNull != null) SelectScenario(currentScenarioIdx);
            ev.Trigger(this, new PropertyChangedEventArgs("IsCurrentScenarioActive"));
        }

        /// <summary>The scenarios as stored rows: id 0 where one is not stored yet.</summary>
        internal Database.PersistedScenario[] ScenariosToKeep() => scenarios.Select(s => new Database.PersistedScenario(s.DbId.id.IsSome ? s.DbId.id.Item : 0,
            s.Name, s.Description, s.IsDefaultCreated, s.IsReadOnly, encodeArrowIds(s.ExcludedArrowData.excludedArrows))).ToArray();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => ev.Publish.AddHandler(value);
            remove => ev.Publish.RemoveHandler(value);
        }
    }

    /// <summary>
    /// The arrows screen's view model: a period view model for each period, one of them current;
    /// the arrows' detail grid shows the current period's arrows while the screen is open.
    /// </summary>
    public class ArrowsAnalysisVM : INotifyPropertyChanged
    {
        internal static Dictionary<Core.Lookahead, string> lookaheadToString;
        internal static Dictionary<Core.Lookahead, int> lookaheadToIndex;
        internal static Core.Lookahead[] indexToLookahead;
        internal static int initCount;

        internal Core.IBasicAnalyzer analyzer;
        internal Da.Views.GanttController2 ganttController;
        internal SuperGridBoxController detailsController;
        internal Tuple<Core.ArrowDetailColumns, SuperGridBoxColumn>[] detailColumns;
        internal TypedIndexArray<ArrowsAnalysisPeriodVM> periods;
        internal int currentPeriodIdx;
        internal bool isViewOpen;
        internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev = new();

        public ArrowsAnalysisVM(Core.IBasicAnalyzer analyzer, Da.Views.GanttController2 ganttController, SuperGridBoxController detailsController,
            Tuple<Core.ArrowDetailColumns, SuperGridBoxColumn>[] detailColumns, TypedIndexArray<ArrowsAnalysisPeriodVM> periods) =>
            (this.analyzer, this.ganttController, this.detailsController, this.detailColumns, this.periods) = (analyzer, ganttController, detailsController, detailColumns, periods);

        public ArrowsAnalysisPeriodVM PeriodVM => periods.rawArrayUnsafe[currentPeriodIdx];

        public TypedIndexArray<ArrowsAnalysisPeriodVM> Periods => periods;

        public bool IsViewOpen => isViewOpen;

        /// <summary>The period becomes current and active, the one before inactive; the grid follows if the screen shows.</summary>
        public void SwitchToPeriod(int periodId, bool isViewOpen)
        {
            if (periodId != currentPeriodIdx) PeriodVM.SetActive(false);
            currentPeriodIdx = periodId;
            PeriodVM.SetActive(true);
            this.isViewOpen = isViewOpen;
            if (isViewOpen) OpenView();
            ev.Trigger(this, new PropertyChangedEventArgs("PeriodVM"));
        }

        /// <summary>
        /// The screen opens: the Gantt gets the current period's rows, the detail grid the columns
        /// and a row for each of its arrows.
        /// </summary>
        public void OpenView()
        {
            isViewOpen = true;
            ganttController.SetRows(PeriodVM.GanttRows());
            detailsController.ClearColumns();
            detailsController.DataSource = PeriodVM;
            detailsController.AddColumns(detailColumns.Select(c => c.Item2));
            detailsController.Rows.Clear();
            var numArrows = PeriodVM.arrows.activityArrows.rawArrayUnsafe.Length + PeriodVM.arrows.relationshipArrows.rawArrayUnsafe.Length;
            detailsController.Rows.AddRange(Enumerable.Range(0, numArrows).Select(row => new SuperListBoxItem(row, PeriodVM, null, 0, true, true, false, false, false)));
        }

        public void ToggleArrow(int rowId) => PeriodVM.ToggleArrows(new[] { PeriodVM.ArrowOfRow(rowId) });

        public void ToggleConnectedArrows(int rowId) => PeriodVM.ToggleArrows(PeriodVM.ConnectedArrows(PeriodVM.ArrowOfRow(rowId)));

        public void ToggleRightArrows() => PeriodVM.ToggleArrows(PeriodVM.RightArrows());

        public void ToggleAllArrows() => PeriodVM.ToggleAllArrows();

        public void DemonstratePathImpact(int pathIdx) => PeriodVM.DemonstratePathImpact(pathIdx);

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => ev.Publish.AddHandler(value);
            remove => ev.Publish.RemoveHandler(value);
        }
    }
}
