/*
 * Holds the small function objects and state holders that the Gantt code builds on. These are
 * three identical string-to-optional-bool parsers, can-execute and execute pairs for collapsing
 * and expanding all rows, and export step objects carrying what a step needs. There are also
 * helpers that run a step and turn its value-option result into an option or an int code, plus the
 * fields of a browse command and three details managers. The stateless function objects keep one
 * shared Instance each, while the others get their captured values through their constructors.
 */
namespace Da
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using static Da.Arrows.Core;
    using static Da.Customization;
    using Da.Shared;
    using Da.Views;
    using Elmish;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using UtilFs;
    using static Da.Serialization;
    using static ScheduleCaching;

    public static partial class Gantt
    {
        /// <summary>
        /// Wraps Bool.deserialize as an F# function value from a string to an optional bool.
        /// BoolDeserializer2 and BoolDeserializer3 have exactly the same body, so a change to
        /// parsing must be made in all three, or in Bool.deserialize itself, to keep them in step.
        /// </summary>
        [Serializable]
        internal sealed class BoolDeserializer1 : FSharpFunc<string, FSharpValueOption<bool>>
        {
            [DebuggerNonUserCode]
            internal BoolDeserializer1()
            {
            }

            public override FSharpValueOption<bool> Invoke(string str) => Bool.deserialize(str);

            /// <summary>
            /// The class has no fields, so this one shared object can serve every caller and no new
            /// instance is needed per use.
            /// </summary>
            internal static readonly BoolDeserializer1 Instance = new BoolDeserializer1();
        }

        /// <summary>
        /// Same behaviour as BoolDeserializer1, but a distinct type, so code that checks the
        /// function's type can tell the three apart.
        /// </summary>
        [Serializable]
        internal sealed class BoolDeserializer2 : FSharpFunc<string, FSharpValueOption<bool>>
        {
            [DebuggerNonUserCode]
            internal BoolDeserializer2()
            {
            }

            public override FSharpValueOption<bool> Invoke(string str) => Bool.deserialize(str);

            internal static readonly BoolDeserializer2 Instance = new BoolDeserializer2();
        }

        /// <summary>
        /// Third copy of the same parser; it also returns whatever Bool.deserialize returns for the
        /// input string, with no extra handling.
        /// </summary>
        [Serializable]
        internal sealed class BoolDeserializer3 : FSharpFunc<string, FSharpValueOption<bool>>
        {
            [DebuggerNonUserCode]
            internal BoolDeserializer3()
            {
            }

            public override FSharpValueOption<bool> Invoke(string str) => Bool.deserialize(str);

            internal static readonly BoolDeserializer3 Instance = new BoolDeserializer3();
        }

        /// <summary>
        /// Captures the controller so that Invoke, which has the object-to-bool shape of
        /// ICommand.CanExecute, can answer whether collapse-all is allowed.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName,
         CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CollapseAllCanExecute
        {
            public GanttController controller;

            public CollapseAllCanExecute(GanttController controller)
            {
                this.controller = controller;
            }

            /// <summary>
            /// Ignores the argument and calls isGroupingByWbs on each call, so the answer follows
            /// the controller's grouping at that moment, not its state when this object was built.
            /// </summary>
            internal bool Invoke(object arg) => Gantt.isGroupingByWbs(controller);
        }

        /// <summary>
        /// Holds the dispatch function for collapse-all; Invoke has the object-to-void shape of
        /// ICommand.Execute and discards its argument.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName,
         CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CollapseAllExecute
        {
            public FSharpFunc<Unit, Unit> dispatchCollapseAll;

            public CollapseAllExecute(FSharpFunc<Unit, Unit> dispatchCollapseAll)
            {
                this.dispatchCollapseAll = dispatchCollapseAll;
            }

            internal void Invoke(object _arg3)
            {
                // F# represents unit as null, so passing a null Unit is how the captured function
                // is called with ().
                dispatchCollapseAll.Invoke((Unit) null);
            }
        }

        /// <summary>
        /// Same rule as CollapseAllCanExecute: expand-all is offered only while isGroupingByWbs
        /// returns true for the captured controller.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName,
         CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ExpandAllCanExecute
        {
            public GanttController controller;

            public ExpandAllCanExecute(GanttController controller)
            {
                this.controller = controller;
            }

            internal bool Invoke(object arg) => Gantt.isGroupingByWbs(controller);
        }

        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName,
         CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ExpandAllExecute
        {
            public FSharpFunc<Unit, Unit> dispatchExpandAll;

            public ExpandAllExecute(FSharpFunc<Unit, Unit> dispatchExpandAll)
            {
                this.dispatchExpandAll = dispatchExpandAll;
            }

            /// <summary>
            /// Discards the command argument and calls the captured dispatch with unit, just as
            /// CollapseAllExecute does.
            /// </summary>
            internal void Invoke(object _arg4)
            {
                dispatchExpandAll.Invoke((Unit) null);
            }
        }

        [Serializable]
        internal sealed partial class ExportTimelineEventStep : FSharpFunc<Unit, FSharpValueOption<ExportError>>
        {
            /// <summary>
            /// Function taking an int progress value; the constructor stores it unchanged, and a
            /// null here is kept as null.
            /// </summary>
            public FSharpFunc<int, Unit> reportProgressPercent;

            public PartitionedDataset partitioned;

            /// <summary>
            /// This pointer is the one field that sets this step apart from the three diff steps,
            /// which hold a CustomizedDiff instead.
            /// </summary>
            public TimelineEventPtr selectedTimelineEventPtr;

            public ScheduleInputsOutputsCache inputsOutpusCache;

            public string directory;

            public DateTime baseDate;

            /// <summary>
            /// Dictionary keyed by a pair of ints; only the reference is stored, so every step
            /// built with the same dictionary sees the same entries.
            /// </summary>
            public Dictionary<(int, int), double> percentCompleteByKey;

            /// <summary>
            /// Stored exactly as passed; the constructor does no range or zero check on it.
            /// </summary>
            public double invNumFuncs;

            /// <summary>
            /// Only the reference is kept, so cancelling through this source is seen by every
            /// object holding the same source.
            /// </summary>
            public System.Threading.CancellationTokenSource linkedCts;

            [DebuggerNonUserCode]
            internal ExportTimelineEventStep(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned,
                         TimelineEventPtr selectedTimelineEventPtr, ScheduleInputsOutputsCache inputsOutpusCache,
                         string directory, DateTime baseDate,
                         Dictionary<(int, int), double> percentCompleteByKey, double invNumFuncs,
                         System.Threading.CancellationTokenSource linkedCts)
            {
                // The constructor does nothing but copy each argument to its field in order, with
                // no validation, so null or default values pass straight through.
                this.reportProgressPercent = reportProgressPercent;
                this.partitioned = partitioned;
                this.selectedTimelineEventPtr = selectedTimelineEventPtr;
                this.inputsOutpusCache = inputsOutpusCache;
                this.directory = directory;
                this.baseDate = baseDate;
                this.percentCompleteByKey = percentCompleteByKey;
                this.invNumFuncs = invNumFuncs;
                this.linkedCts = linkedCts;
            }
        }

        [Serializable]
        internal sealed partial class ExportDiffStep1 : FSharpFunc<Unit, FSharpValueOption<ExportError>>
        {
            /// <summary>
            /// ExportDiffStep1, ExportDiffStep2 and ExportDiffStep3 declare the same nine fields
            /// with the same constructor order, diff last, so a field added to one must be added to
            /// all three to keep them interchangeable.
            /// </summary>
            public FSharpFunc<int, Unit> reportProgressPercent;

            public PartitionedDataset partitioned;

            public ScheduleInputsOutputsCache inputsOutpusCache;

            public string directory;

            public DateTime baseDate;

            public Dictionary<(int, int), double> percentCompleteByKey;

            public double invNumFuncs;

            public System.Threading.CancellationTokenSource linkedCts;

            /// <summary>
            /// The one field not shared with ExportTimelineEventStep; it takes the place of the
            /// selected timeline event pointer.
            /// </summary>
            public CustomizedDiff diff;

            [DebuggerNonUserCode]
            internal ExportDiffStep1(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned,
                         ScheduleInputsOutputsCache inputsOutpusCache, string directory, DateTime baseDate,
                         Dictionary<(int, int), double> percentCompleteByKey, double invNumFuncs,
                         System.Threading.CancellationTokenSource linkedCts, CustomizedDiff diff)
            {
                // Copies each argument into its field with no checks; the shared dictionary and
                // cancellation source are held by reference.
                this.reportProgressPercent = reportProgressPercent;
                this.partitioned = partitioned;
                this.inputsOutpusCache = inputsOutpusCache;
                this.directory = directory;
                this.baseDate = baseDate;
                this.percentCompleteByKey = percentCompleteByKey;
                this.invNumFuncs = invNumFuncs;
                this.linkedCts = linkedCts;
                this.diff = diff;
            }
        }

        [Serializable]
        internal sealed partial class ExportDiffStep2 : FSharpFunc<Unit, FSharpValueOption<ExportError>>
        {
            public FSharpFunc<int, Unit> reportProgressPercent;

            public PartitionedDataset partitioned;

            public ScheduleInputsOutputsCache inputsOutpusCache;

            public string directory;

            public DateTime baseDate;

            public Dictionary<(int, int), double> percentCompleteByKey;

            public double invNumFuncs;

            public System.Threading.CancellationTokenSource linkedCts;

            public CustomizedDiff diff;

            [DebuggerNonUserCode]
            internal ExportDiffStep2(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned,
                         ScheduleInputsOutputsCache inputsOutpusCache, string directory, DateTime baseDate,
                         Dictionary<(int, int), double> percentCompleteByKey, double invNumFuncs,
                         System.Threading.CancellationTokenSource linkedCts, CustomizedDiff diff)
            {
                this.reportProgressPercent = reportProgressPercent;
                this.partitioned = partitioned;
                this.inputsOutpusCache = inputsOutpusCache;
                this.directory = directory;
                this.baseDate = baseDate;
                this.percentCompleteByKey = percentCompleteByKey;
                this.invNumFuncs = invNumFuncs;
                this.linkedCts = linkedCts;
                this.diff = diff;
            }
        }

        [Serializable]
        internal sealed partial class ExportDiffStep3 : FSharpFunc<Unit, FSharpValueOption<ExportError>>
        {
            public FSharpFunc<int, Unit> reportProgressPercent;

            public PartitionedDataset partitioned;

            public ScheduleInputsOutputsCache inputsOutpusCache;

            public string directory;

            public DateTime baseDate;

            public Dictionary<(int, int), double> percentCompleteByKey;

            public double invNumFuncs;

            public System.Threading.CancellationTokenSource linkedCts;

            public CustomizedDiff diff;

            [DebuggerNonUserCode]
            internal ExportDiffStep3(FSharpFunc<int, Unit> reportProgressPercent, PartitionedDataset partitioned,
                         ScheduleInputsOutputsCache inputsOutpusCache, string directory, DateTime baseDate,
                         Dictionary<(int, int), double> percentCompleteByKey, double invNumFuncs,
                         System.Threading.CancellationTokenSource linkedCts, CustomizedDiff diff)
            {
                this.reportProgressPercent = reportProgressPercent;
                this.partitioned = partitioned;
                this.inputsOutpusCache = inputsOutpusCache;
                this.directory = directory;
                this.baseDate = baseDate;
                this.percentCompleteByKey = percentCompleteByKey;
                this.invNumFuncs = invNumFuncs;
                this.linkedCts = linkedCts;
                this.diff = diff;
            }
        }

        /// <summary>
        /// Applies whatever step function it is given to unit and hands back the step's
        /// value-option result unchanged; it does no catching, so an exception from the step
        /// propagates to the caller.
        /// </summary>
        [Serializable]
        internal sealed class RunExportStep : FSharpFunc<FSharpFunc<Unit, FSharpValueOption<ExportError>>,
                                               FSharpValueOption<ExportError>>
        {
            [DebuggerNonUserCode]
            internal RunExportStep()
            {
            }

            public override FSharpValueOption<ExportError> Invoke(FSharpFunc<Unit, FSharpValueOption<ExportError>> func)
                => func.Invoke((Unit) null);

            internal static readonly RunExportStep Instance = new RunExportStep();
        }

        /// <summary>
        /// Turns a step's value-option result into an FSharpOption through
        /// UtilFs.ValueOption.toOption, giving a reference option type where the caller needs one.
        /// </summary>
        [Serializable]
        internal sealed class ExportResultToOption
            : FSharpFunc<FSharpValueOption<ExportError>, FSharpOption<ExportError>>
        {
            [DebuggerNonUserCode]
            internal ExportResultToOption()
            {
            }

            public override FSharpOption<ExportError> Invoke(FSharpValueOption<ExportError> _arg1)
                => UtilFs.ValueOption.toOption<ExportError>(_arg1);

            internal static readonly ExportResultToOption Instance = new ExportResultToOption();
        }

        /// <summary>
        /// Maps an export error to an int code. Unknown gives 4. Every other tag, listed or not,
        /// gives 0.
        /// </summary>
        [Serializable]
        internal sealed class ExportErrorToCode : FSharpFunc<ExportError, int>
        {
            [DebuggerNonUserCode]
            internal ExportErrorToCode()
            {
            }

            public override int Invoke(ExportError err)
            {
                switch (err.Tag)
                {
                    // These tags only break out of the switch, so they fall to the final return
                    // of 0.
                    case ExportError.Tags.CouldNotCreateDirectory:
                    case ExportError.Tags.DirectoryOverwriteScanFailed:
                    case ExportError.Tags.ScheduleExportFailed:
                        break;

                    case ExportError.Tags.Unknown: return 4;
                }

                return 0;
            }

            /// <summary>
            /// Stateless like the other function objects here, so one shared instance is enough.
            /// </summary>
            internal static readonly ExportErrorToCode Instance = new ExportErrorToCode();
        }

        [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class BrowseExportPathCommand : ICommand
        {
            internal ExportVM vm;

            /// <summary>
            /// F# event object typed with the EventHandler delegate and EventArgs payload, the
            /// shape that ICommand.CanExecuteChanged uses.
            /// </summary>
            internal FSharpEvent<EventHandler, EventArgs> ev;
        }

        [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class ScheduleDetailsManager
        {
            /// <summary>
            /// The three details managers share this layout of a cache, a controller, current
            /// values and optional dataset and simulation pointers, but only the schedule and
            /// selected-activity managers hold a trends field.
            /// </summary>
            internal ScheduleInputsOutputsCache inputsOutputsCache;

            internal ScheduleDetailsController controller;

            internal ScheduleInfoValues currentInfo;

            internal ScheduleInfoTrends currentTrends;

            /// <summary>
            /// ValueNone means no partitioned dataset is held, so code that reads this field must
            /// handle that case before using it.
            /// </summary>
            internal FSharpValueOption<PartitionedDataset> partitionedDataset;

            /// <summary>
            /// Same as the dataset field: ValueNone means no simulation pointer is set.
            /// </summary>
            internal FSharpValueOption<Simulation.SimulationPtr> simEventPtr;
        }

        [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class SelectedActivityDetailsManager
        {
            internal ScheduleInputsOutputsCache inputsOutputsCache;

            internal SelectedActivityDetailsController controller;

            internal SelectedActivityInfoValues currentInfo;

            internal SelectedActivityInfoTrends currentTrends;

            internal FSharpValueOption<PartitionedDataset> partitionedDataset;

            internal FSharpValueOption<Simulation.SimulationPtr> simEventPtr;
        }

        [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class SelectedWbsNodeDetailsManager
        {
            internal ScheduleInputsOutputsCache inputsOutputsCache;

            internal SelectedWbsNodeDetailsController controller;

            internal SelectedWbsNodeInfoValues currentInfo;

            /// <summary>
            /// Like the other two managers, both the dataset and the simulation pointer are
            /// optional and may be ValueNone.
            /// </summary>
            internal FSharpValueOption<PartitionedDataset> partitionedDataset;

            internal FSharpValueOption<Simulation.SimulationPtr> simEventPtr;
        }
    }
}
