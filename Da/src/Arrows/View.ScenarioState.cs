/*
 * Keeps per-scenario state for excluding progress arrows from a basic analysis: a label allocator
 * hands out prefix-plus-number default names, and a view model holds a scenario's excluded arrows,
 * its reference-counted period report and its pooled scheduling outputs. Restoring, toggling,
 * activating, resetting and analyzing each end by copying unmodified outputs or rerunning the
 * analyzer's Schedule into the scenario's own outputs buffer, and they notify bindings through one
 * F# event. A scenario reset while inactive is only marked stale, and Activate reschedules it
 * later. Two small value types give a Cached/Created result and a pair of x bounds, and a lazy
 * arrowset id queries the database once and then caches the id.
 */
using Controls;
using Da;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Drarotro.Scheduling.Calendars;
using static Drarotro.Scheduling.Engine;
using UtilFs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;

namespace Da.Arrows;

public static partial class View
{
    /// <summary>
    /// Tracks which numbers in labels of the form prefix followed by an integer are taken, so
    /// GetNextDefaultLabel can suggest a free one; labels without the prefix or with a non-integer
    /// tail are ignored by every method.
    /// </summary>
    public class DefaultScenarioLabelManager
    {
        internal string prefix;
        /// <summary>
        /// Lowest number that MarkLabelAvailable will move current back to.
        /// </summary>
        internal int minNum;
        /// <summary>
        /// Number the next default label will use; MarkLabelInUse moves it past taken numbers and
        /// MarkLabelAvailable moves it down when a lower number is freed.
        /// </summary>
        internal int current;
        /// <summary>
        /// Maps a label number to how many labels currently use it, so duplicate names are counted
        /// and a number is only freed when its last user releases it.
        /// </summary>
        internal Dictionary<int, int> inUse;

        /// <summary>
        /// Releases one use of the label's number, removing it from inUse when the count reaches
        /// zero; releasing a number that is not tracked does nothing.
        /// </summary>
        public void MarkLabelAvailable(ReadOnlySpan<char> label)
        {
            if (label.StartsWith(this.prefix.AsSpan()))
            {
                int number = 0;
                if (int.TryParse(label.Slice(this.prefix.Length), out number))
                {
                    FSharpValueOption<int> countOption = General.tryGetValue<int, int>(this.inUse, number);
                    if (countOption.Tag != 0)
                    {
                        int count = countOption.Item;
                        // A count of 1 means this was the last label with the number. Example:
                        // prefix "Scenario ", current 3, releasing "Scenario 1" with count 1
                        // removes 1 and sets current to 1, so it is offered next.
                        if (count <= 1)
                        {
                            bool _ = this.inUse.Remove(number);
                            // current only moves down, and never below minNum, so freeing a number
                            // above current or below minNum leaves the suggestion unchanged.
                            if (number < this.current && number >= this.minNum)
                            {
                                this.current = number;
                            }
                        }
                        else
                        {
                            this.inUse[number] = count - 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one use of the label's number; a new number equal to current pushes current upward
        /// until it reaches a number not in inUse.
        /// </summary>
        public void MarkLabelInUse(ReadOnlySpan<char> label)
        {
            if (label.StartsWith(this.prefix.AsSpan()))
            {
                int number = 0;
                if (int.TryParse(label.Slice(this.prefix.Length), out number))
                {
                    FSharpValueOption<int> countOption = General.tryGetValue<int, int>(this.inUse, number);
                    if (countOption.Tag != 0)
                    {
                        int count = countOption.Item;
                        this.inUse[number] = count + 1;
                    }
                    else
                    {
                        this.inUse.Add(number, 1);
                        // Example: inUse {2}, current 1, claiming "Scenario 1" adds 1, then the
                        // loop steps past 1 and 2 and stops at current 3.
                        if (number == this.current)
                        {
                            while (this.inUse.ContainsKey(this.current))
                            {
                                this.current += 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds prefix plus current and claims it at once, so a second call without a release
        /// returns a different number.
        /// </summary>
        public string GetNextDefaultLabel()
        {
            View.DefaultScenarioLabelManager self = this;
            // The format joins the prefix and the current number with nothing between them, e.g.
            // prefix "Scenario " and current 3 give "Scenario 3".
            string ret = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string>("%P()%P()", new object[] { this.prefix, this.current }, (Type[])null));
            self.MarkLabelInUse(ret);
            return ret;
        }

        /// <summary>
        /// True when the text after the prefix parses as an int, which is the same test the Mark
        /// methods use before counting a label.
        /// </summary>
        public bool IsLabelDefault(ReadOnlySpan<char> label)
        {
            if (label.StartsWith(this.prefix.AsSpan()))
            {
                return int.TryParse(label.Slice(this.prefix.Length), out int _);
            }
            return false;
        }
    }
}

public static partial class View
{
    public partial class ScenarioVM : INotifyPropertyChanged
    {
        private readonly Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule;
        private readonly Core.IBasicAnalysisPool pool;
        private readonly SuperListBoxController listBoxController;
        private readonly bool isReadOnly;
        private readonly bool isDefaultCreated;
        /// <summary>
        /// Holds the excluded arrows, the set toggled since the last analysis and the map from
        /// list-box row ids to arrow ids.
        /// </summary>
        private readonly ScenarioExcludedArrowsData excludedArrowData;
        private readonly View.DefaultScenarioLabelManager defaultLabelManager;
        private readonly View.LazyScenarioId dbId;
        private readonly Core.IBasicAnalyzer basicAnalyzer;
        private readonly Core.ProgressArrows arrows;
        /// <summary>
        /// Backs the explicit INotifyPropertyChanged event; every property notification in this
        /// class is triggered through it.
        /// </summary>
        private readonly FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
        private string name;
        private string description;
        /// <summary>
        /// Reference-counted report: every replacement calls Release on the old one, and an
        /// unmodified report that is shared in is taken with AddRef.
        /// </summary>
        private Core.BasicAnalysisPeriodReport analysisReport;
        /// <summary>
        /// Set only by Reset on an inactive scenario; Activate then reschedules and clears it.
        /// </summary>
        private bool isSchedulingOutputsStale;
        /// <summary>
        /// Buffer owned by a pool that Schedule and CopyTo write in place; ReleaseResources gives
        /// it back.
        /// </summary>
        private Core.BasicAnalysisSchedulingOutputs outputs;
        private readonly View.DelegateCommand persistMetadataCommand;

        public View.LazyScenarioId DbId { get => this.dbId; }

        public bool IsDefaultCreated { get => this.isDefaultCreated; }

        public bool IsReadOnly { get => this.isReadOnly; }

        public View.DelegateCommand PersistMetadataCommand { get => this.persistMetadataCommand; }

        public string Name
        {
            get => this.name;
            set
            {
                // On a real change the old name's number is released before the new one is
                // claimed, so renaming a label to itself never reaches the label manager.
                if (!string.Equals(this.name, value))
                {
                    this.defaultLabelManager.MarkLabelAvailable(this.name);
                    this.defaultLabelManager.MarkLabelInUse(value);
                    this.name = value;
                    this.ev.Trigger(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string Description
        {
            get => this.description;
            set
            {
                // Unlike Name, this notifies on every assignment, even when the value is
                // unchanged.
                this.description = value;
                this.ev.Trigger(this, new PropertyChangedEventArgs("Description"));
            }
        }

        public bool IsSchedulingOutputsStale { get => this.isSchedulingOutputsStale; }

        public Core.BasicAnalysisSchedulingOutputs SchedulingOutputs { get => this.outputs; }

        public Core.BasicAnalysisPeriodReport AnalysisReport { get => this.analysisReport; }

        public View.ScenarioExcludedArrowsData ExcludedArrowData { get => this.excludedArrowData; }

        public int NumExcludedArrows { get => this.excludedArrowData.excludedArrows.Count; }

        /// <summary>
        /// True while the excluded set differs from the one the current analysis report was built
        /// with, as tracked by analyze, Activate and Reset.
        /// </summary>
        public bool AnalysisRequiresUpdate { get => this.excludedArrowData.arrowsToggledSinceLastAnalysis.Count > 0; }

        /// <summary>
        /// Flips membership: adds the item when absent and removes it when HashSet.Add reports it
        /// was already present.
        /// </summary>
        internal void toggle<T>(HashSet<T> set, T item)
        {
            if (set.Add(item))
            {
            }
            else
            {
                bool _ = set.Remove(item);
                return;
            }
        }

        /// <summary>
        /// Both buffers are caller-owned scratch space. They must be empty on entry, since sortBuf
        /// is sorted as a whole. They are cleared again on exit so they can be reused. A row holds
        /// its arrow's detail row and description (GetArrowDescription).
        /// </summary>
        public void InitArrows(List<int> sortBuf, List<SuperListBoxItem> addRowsBuf)
        {
            foreach (KeyValuePair<int, Core.ArrowId> kv in excludedArrowData.listBoxIdToArrowId)
            {
                sortBuf.Add(kv.Key);
            }
            sortBuf.Sort();
            int lastIndex = sortBuf.Count - 1;
            // Rows are appended from the highest list-box id down to the lowest, and the
            // controller gets them in one AddRange call.
            for (int index = lastIndex; index >= 0; index--)
            {
                int listBoxId = sortBuf[index];
                addRowsBuf.Add(new SuperListBoxItem(listBoxId, GetArrowDescription(listBoxId), null, 0, false, false, false, false, false));
            }
            this.listBoxController.AddRange((IEnumerable<SuperListBoxItem>)addRowsBuf);
            sortBuf.Clear();
            addRowsBuf.Clear();
        }

        /// <summary>
        /// Returns the scenario to having no excluded arrows: it shares the unmodified report,
        /// copies the unmodified outputs over its own buffer and clears the list box, so no
        /// rescheduling is needed.
        /// </summary>
        public void RestoreArrows(
          Core.BasicAnalysisPeriodReport unmodifiedAnalysisReport,
          Core.BasicAnalysisSchedulingOutputs unmodifiedOutputs)
        {
            View.ScenarioVM self = this;
            // The old report is released before the field is overwritten, so its reference is
            // dropped exactly once.
            this.analysisReport.Release();
            this.analysisReport = unmodifiedAnalysisReport.AddRef();
            unmodifiedOutputs.CopyTo(this.outputs);
            this.isSchedulingOutputsStale = false;
            this.excludedArrowData.Clear();
            self.persistExcludedArrows();
            if (this.listBoxController.IsAttached)
            {
                this.listBoxController.Clear();
            }
            this.ev.Trigger(this, new PropertyChangedEventArgs("AnalysisRequiresUpdate"));
            this.ev.Trigger(this, new PropertyChangedEventArgs("NumExcludedArrows"));
        }

        /// <summary>
        /// Works as an all-or-nothing switch: with no arrows excluded it excludes every activity
        /// arrow and then every relationship arrow and reschedules; with any arrow excluded it
        /// restores the unmodified state instead.
        /// </summary>
        public void ToggleAllArrows(
          Core.VirtualScheduleInputsOutputs periodStart,
          Core.VirtualScheduleInputsOutputs halfStep,
          Core.BasicAnalysisPeriodReport unmodifiedAnalysisReport,
          Core.BasicAnalysisSchedulingOutputs unmodifiedOutputs,
          BackwardPassTarget analysisTarget)
        {
            View.ScenarioVM self = this;
            if (excludedArrowData.excludedArrows.Count == 0)
            {
                List<SuperListBoxItem> list = new();
                int lastActIndex = this.arrows.activityArrows.rawArrayUnsafe.Length - 1;
                for (int index = 0; index <= lastActIndex; ++index)
                {
                    // Each arrow is toggled by index into the raw arrow arrays; a result with tag
                    // 1 makes the method throw, and any other result carries the new row's
                    // list-box id.
                    ToggleArrowAction action = self.toggleArrow(Core.ArrowId.NewActArrow(index * 1));
                    if (action.Tag == 1)
                    {
                        throw new Exception("impossible");
                    }
                    int listBoxId = action.Item;

                    list.Add(new SuperListBoxItem(listBoxId, GetArrowDescription(listBoxId), null, 0, false, false, false, false, false));
                }
                int lastRelIndex = this.arrows.relationshipArrows.rawArrayUnsafe.Length - 1;
                for (int index = 0; index <= lastRelIndex; ++index)
                {
                    ToggleArrowAction action = self.toggleArrow(Core.ArrowId.NewRelArrow(index * 1));
                    if (action.Tag == 1)
                        throw new Exception("impossible");
                    int listBoxId = action.Item;

                    list.Add(new SuperListBoxItem(listBoxId, GetArrowDescription(listBoxId), (int?)null, 0, false, false, false, false, false));
                }
                // Exclusions are persisted and rows shown before the notifications, so bindings
                // that re-read the count see every arrow.
                self.persistExcludedArrows();
                if (this.listBoxController.IsAttached)
                {
                    this.listBoxController.AddRange((IEnumerable<SuperListBoxItem>)list);
                }
                this.ev.Trigger(this, new PropertyChangedEventArgs("AnalysisRequiresUpdate"));
                this.ev.Trigger(this, new PropertyChangedEventArgs("NumExcludedArrows"));
                // Schedule runs with the full excluded set against the current report's analysis,
                // which is not recomputed here.
                this.basicAnalyzer.Schedule(analysisTarget, periodStart, halfStep, this.arrows, this.excludedArrowData.excludedArrows, this.analysisReport.analysis, this.outputs);
                this.isSchedulingOutputsStale = false;
            }
            else
            {
                self.RestoreArrows(unmodifiedAnalysisReport, unmodifiedOutputs);
            }
        }

        /// <summary>
        /// Prepares a scenario that becomes the visible one: it recomputes which arrows differ from
        /// the last analysis, catches up on deferred scheduling and rebuilds the list box from the
        /// excluded-arrow map.
        /// </summary>
        public void Activate(
          HashSet<Core.ArrowId> lastAnalysisExcludedArrows,
          List<int> sortBuf,
          List<SuperListBoxItem> addRowsBuf,
          Core.VirtualScheduleInputsOutputs periodStart,
          Core.VirtualScheduleInputsOutputs halfStep,
          BackwardPassTarget analysisTarget)
        {
            this.excludedArrowData.arrowsToggledSinceLastAnalysis.Clear();
            // Symmetric difference of the current and last-analysed excluded sets. Example:
            // excluded {A, B} and last analysed {B, C} give {A, C}, so AnalysisRequiresUpdate is
            // true.
            this.excludedArrowData.arrowsToggledSinceLastAnalysis.UnionWith(this.excludedArrowData.excludedArrows);
            this.excludedArrowData.arrowsToggledSinceLastAnalysis.SymmetricExceptWith((IEnumerable<Core.ArrowId>)lastAnalysisExcludedArrows);
            if (this.isSchedulingOutputsStale)
            {
                this.basicAnalyzer.Schedule(analysisTarget, periodStart, halfStep, this.arrows, this.excludedArrowData.excludedArrows, this.analysisReport.analysis, this.outputs);
                this.isSchedulingOutputsStale = false;
            }
            // The list box is filled only when a controller is attached; the scratch buffers are
            // passed on to InitArrows, which requires them to be empty.
            if (this.listBoxController.IsAttached)
            {
                this.listBoxController.Clear();
                this.InitArrows(sortBuf, addRowsBuf);
            }
        }

        /// <summary>
        /// Rebases the scenario on a new unmodified report while keeping its exclusions; an active
        /// scenario reschedules now, an inactive one only marks its outputs stale.
        /// </summary>
        public void Reset(
          bool isActive,
          Core.BasicAnalysisPeriodReport unmodifiedAnalysisReport,
          Core.BasicAnalysisSchedulingOutputs unmodifiedOutputs,
          Core.VirtualScheduleInputsOutputs periodStart,
          Core.VirtualScheduleInputsOutputs halfStep,
          BackwardPassTarget analysisTarget)
        {
            this.analysisReport.Release();
            this.analysisReport = unmodifiedAnalysisReport.AddRef();
            // The new report has no arrows excluded, so every currently excluded arrow counts as
            // toggled since that analysis.
            this.excludedArrowData.arrowsToggledSinceLastAnalysis.Clear();
            this.excludedArrowData.arrowsToggledSinceLastAnalysis.UnionWith(this.excludedArrowData.excludedArrows);
            if (isActive)
            {
                // With nothing excluded the unmodified outputs are already right and are copied,
                // which avoids a Schedule call.
                if (this.excludedArrowData.arrowsToggledSinceLastAnalysis.Count == 0)
                {
                    unmodifiedOutputs.CopyTo(this.outputs);
                }
                else
                {
                    this.basicAnalyzer.Schedule(analysisTarget, periodStart, halfStep, this.arrows, this.excludedArrowData.excludedArrows, this.analysisReport.analysis, this.outputs);
                }
                this.isSchedulingOutputsStale = false;
                this.ev.Trigger(this, new PropertyChangedEventArgs("AnalysisRequiresUpdate"));
            }
            else
            {
                this.isSchedulingOutputsStale = true;
            }
        }

        /// <summary>
        /// Does nothing unless arrows changed since the last analysis; otherwise replaces the
        /// report and reschedules into the scenario's outputs.
        /// </summary>
        internal void analyze(
          int periodId,
          Core.VirtualScheduleInputsOutputs periodStart,
          Core.VirtualScheduleInputsOutputs halfStep,
          Core.BasicAnalysisPeriodReport unmodifiedReport,
          BackwardPassTarget analysisTarget)
        {
            if (this.excludedArrowData.arrowsToggledSinceLastAnalysis.Count > 0)
            {
                View.ScenarioVM self = this;
                self.analysisReport.Release();
                // With no exclusions left, the shared unmodified report is reused under a new
                // reference instead of running a fresh analysis.
                if (this.excludedArrowData.excludedArrows.Count == 0)
                {
                    self.analysisReport = unmodifiedReport.AddRef();
                }
                else
                {
                    // The analysis takes the pool, period id and unified schedule together with
                    // the excluded set, and its result is compiled into a period report for that
                    // period.
                    Core.BasicAnalysis analysis = this.basicAnalyzer.Analyze(this.pool, periodId, this.unifiedSchedule, analysisTarget, periodStart, halfStep, this.arrows, this.excludedArrowData.excludedArrows);
                    self.analysisReport = Core.compilePeriodReport<ProcessedCalendar>(this.pool, this.unifiedSchedule, periodId, analysis);
                }
                // The toggled set is cleared before scheduling, so the scenario counts as up to
                // date with the report it has just built.
                this.excludedArrowData.arrowsToggledSinceLastAnalysis.Clear();
                this.basicAnalyzer.Schedule(analysisTarget, periodStart, halfStep, this.arrows, excludedArrowData.excludedArrows, this.analysisReport.analysis, this.outputs);
                this.isSchedulingOutputsStale = false;
            }
        }

        /// <summary>The scenario's analysis with its excluded arrows, and its schedule; the notification goes through the UI dispatcher.</summary>
        public void UpdateAnalysis(
          int periodId,
          Core.VirtualScheduleInputsOutputs periodStart,
          Core.VirtualScheduleInputsOutputs halfStep,
          Core.BasicAnalysisPeriodReport unmodifiedReport,
          BackwardPassTarget analysisTarget)
        {
            analyze(periodId, periodStart, halfStep, unmodifiedReport, analysisTarget);
            postAnalysisRequiresUpdate();
        }

        /// <summary>
        /// Queues the notification on the application's UI dispatcher without waiting for it, so
        /// handlers run on the UI thread even when UpdateAnalysis is called from another thread,
        /// and UpdateAnalysis returns before they run.
        /// </summary>
        void postAnalysisRequiresUpdate()
        {
            DispatcherOperation p = Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ev.Trigger(this, new PropertyChangedEventArgs("AnalysisRequiresUpdate"));
            });
        }

        /// <summary>
        /// Drops this scenario's report reference and returns its outputs to the pool they came
        /// from; the fields still point at both afterwards, so no other member should run after
        /// this call.
        /// </summary>
        public void ReleaseResources()
        {
            this.analysisReport.Release();
            Core.BasicAnalysisSchedulingOutputs outputs = this.outputs;
            outputs.pool.ReturnOutputs(outputs);
        }

        /// <summary>
        /// Returns a row id and short text for an excluded arrow; the Dictionary indexer throws
        /// KeyNotFoundException for a list-box id that is not in the map.
        /// </summary>
        public Tuple<int, string> GetArrowDescription(int listBoxId)
        {
            Core.ArrowId arrowId = this.excludedArrowData.listBoxIdToArrowId[listBoxId];
            string description = Core.getArrowShortDescription<ProcessedCalendar>(this.arrows, this.unifiedSchedule, arrowId);
            int rowId;
            // Tag-1 arrows are shifted past all activity arrows so the two kinds never share a row
            // id. Example: with 10 activity arrows, a tag-1 arrow with item 3 gets row 13, and a
            // tag-0 arrow with item 3 gets row 3.
            if (arrowId.Tag == 1)
                rowId = arrowId.item + this.arrows.activityArrows.rawArrayUnsafe.Length;
            else
                rowId = arrowId.item;

            return new Tuple<int, string>(rowId, description);
        }

        /// <summary>
        /// Handlers are attached to the F# event's published side, so each ev.Trigger call in this
        /// class reaches them.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                this.ev.Publish.AddHandler(value);
            }

            remove
            {
                this.ev.Publish.RemoveHandler(value);
            }
        }
    }

    /* union */
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public readonly struct LazyIdAction : IEquatable<View.LazyIdAction>, IComparable, IComparable<View.LazyIdAction>, IStructuralEquatable, IStructuralComparable
    {
        /// <summary>
        /// Cached is tag 0 and Created is tag 1; equality, ordering and hashing all use only this
        /// tag.
        /// </summary>
        internal readonly int _tag;

        public static View.LazyIdAction Cached { get; } = new View.LazyIdAction(0);

        [DebuggerNonUserCodeAttribute]
        public bool IsCached { get => Tag == 0; }

        public static View.LazyIdAction Created { get; } = new View.LazyIdAction(1);

        [DebuggerNonUserCodeAttribute]
        public bool IsCreated { get => Tag == 1; }

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(View.LazyIdAction))]
        [DebuggerNonUserCodeAttribute]
        internal LazyIdAction(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCodeAttribute]
        public int Tag { get => _tag; }

        [DebuggerNonUserCodeAttribute]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<View.LazyIdAction, string>>(new PrintfFormat<FSharpFunc<View.LazyIdAction, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<View.LazyIdAction, string>>(new PrintfFormat<FSharpFunc<View.LazyIdAction, string>, Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag, so Cached sorts before Created; the result is the tag difference, -1, 0
        /// or 1.
        /// </summary>
        public int CompareTo(View.LazyIdAction obj)
        {
            int tag = this._tag;
            int otherTag = obj._tag;
            return tag != otherTag ? tag - otherTag : 0;
        }

        /// <summary>
        /// Unboxing throws when obj is null or is not a LazyIdAction.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((View.LazyIdAction)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            View.LazyIdAction objB = (View.LazyIdAction)obj;
            int tag = this._tag;
            int _tag = objB._tag;
            return tag != _tag ? tag - _tag : 0;
        }

        /// <summary>
        /// The hash is the tag itself, so the comparer argument is ignored.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return this._tag;
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(View.LazyIdAction obj, IEqualityComparer comp)
        {
            int tag = this._tag;
            int _tag = obj._tag;
            return tag == _tag;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is View.LazyIdAction _)
            {
                View.LazyIdAction other = (View.LazyIdAction)obj;
                return this.Equals(other, comp);
            }
            else
                return false;
        }

        public bool Equals(View.LazyIdAction obj)
        {
            return this._tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            if (obj is View.LazyIdAction _)
                return this.Equals((View.LazyIdAction)obj);
            else
                return false;
        }
    }

    public readonly partial struct FoundXBounds : IEquatable<View.FoundXBounds>, IStructuralEquatable
    {
        /// <summary>
        /// Holds two x intervals, with the first given as xBounds and the second as xBoundsCompact.
        /// </summary>
        public FoundXBounds(IntCoordinateInterval xBounds, IntCoordinateInterval xBoundsCompact)
        {
            this._firstBounds = xBounds;
            this._secondBounds = xBoundsCompact;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public IntCoordinateInterval xBounds { [DebuggerNonUserCode] get => this._firstBounds; }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public IntCoordinateInterval xBoundsCompact { [DebuggerNonUserCode] get => this._secondBounds; }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FoundXBounds, string>>(new PrintfFormat<FSharpFunc<FoundXBounds, string>, Unit, string, string>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            // Folds in the second interval's hash first and then the first's, mixing the running
            // value by shifts at each step; equal pairs therefore hash equally under the same
            // comparer.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IntCoordinateInterval>(comp, this._secondBounds) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IntCoordinateInterval>(comp, this._firstBounds) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(View.FoundXBounds obj, IEqualityComparer comp)
        {
            // Compares the first intervals and checks the second only when the first are equal.
            return !LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IntCoordinateInterval>(comp, this._firstBounds, obj._firstBounds) ? false : LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IntCoordinateInterval>(comp, this._secondBounds, obj._secondBounds);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is FoundXBounds)
            {
                FoundXBounds other = (FoundXBounds)obj;
                return this.Equals(other, comp);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(View.FoundXBounds obj)
        {
            return !LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IntCoordinateInterval>(this._firstBounds, obj._firstBounds) ? false : LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<IntCoordinateInterval>(this._secondBounds, obj._secondBounds);
        }

        public override bool Equals(object obj)
        {
            if (obj is FoundXBounds)
                return this.Equals((FoundXBounds)obj);
            else
                return false;
        }
    }

    public partial class LazyArrowsetId
    {
        internal DateTime periodStart;
        internal DateTime periodFinish;
        /// <summary>
        /// Encoded arrowset bytes passed unchanged to the database call together with the dataset
        /// and period.
        /// </summary>
        internal byte[] encodedArrowset;
        internal Guid datasetId;
        internal Types.DatabaseMetadata database;
        internal Core.ProgressArrows arrows;
        /// <summary>
        /// Empty until the first Get call, then holds the database id for every later call.
        /// </summary>
        internal FSharpValueOption<long> id;

        /// <summary>
        /// Goes to the database at most once per instance: the first call stores the returned id
        /// and reports Created, and later calls return the stored id with Cached.
        /// </summary>
        public ValueTuple<View.LazyIdAction, long> Get()
        {
            FSharpValueOption<long> arrowsetIdOption = this.id;
            if (arrowsetIdOption.Tag == 0)
            {
                // Created marks the call that reached the database; the stored id is reused
                // afterwards even if the database changes.
                long arrowsetId = Da.Database.getOrCreateArrowset(this.database, this.datasetId, this.periodStart, this.periodFinish, 2, this.encodedArrowset);
                this.id = FSharpValueOption<long>.NewValueSome(arrowsetId);
                return new ValueTuple<View.LazyIdAction, long>(View.LazyIdAction.Created, arrowsetId);
            }
            else
            {
                return new ValueTuple<View.LazyIdAction, long>(View.LazyIdAction.Cached, arrowsetIdOption.Item);
            }
        }

    }
}
