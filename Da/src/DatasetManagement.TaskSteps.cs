// The steps of the F# task builder as decompiled for DatasetManagement's stored-dataset open and
// load-failure refresh (from DatasetManagement.LoadResultClosures and DatasetManagement.Persistence.LoadClosures). Their await
// step calls a task-builder member that C# cannot name; DatasetManagement.LoadAndStore.cs awaits the same work.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using static Da.ScheduleCaching;

namespace Da
{
    public static partial class DatasetManagement
    {
        internal sealed partial class TryFinallyCompensation
        {
            /// <summary>
            /// Runs the stored compensation against the same state machine, so its result passes
            /// straight back to TryFinallyAsyncDynamic. For ResumableCode, true means the code ran
            /// to completion and false that it suspended.
            /// </summary>
            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                return this.compensation.Invoke(ref sm);
            }
        }

        /// <summary>
        /// Pairs a body with a compensation and runs them through
        /// ResumableCode.TryFinallyAsyncDynamic. That call runs the compensation after the body
        /// whether the body finished or threw, and lets the compensation itself suspend.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class TryFinallyStep
        {
            /// <summary>
            /// Code run inside the try. It is typed to unit, so it yields no value of its own.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                Microsoft.FSharp.Core.Unit> body;

            /// <summary>
            /// Code run after the body in every outcome. It is wrapped in a TryFinallyCompensation
            /// before being handed over.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                Microsoft.FSharp.Core.Unit> compensation;

            public TryFinallyStep(
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit> body,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit> compensation)
            {
                this.body = body;
                this.compensation = compensation;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // The compensation is passed as a new delegate over TryFinallyCompensation.Invoke
                // rather than as the field itself.
                return
                    ResumableCode.TryFinallyAsyncDynamic(ref sm, this.body,
                        new ResumableCode<TaskStateMachineData<OpenProjectModel>,
                            Microsoft.FSharp.Core.Unit>(
                            new TryFinallyCompensation(this.compensation).Invoke));
            }
        }

        /// <summary>
        /// Puts off building the code until the state machine runs it. Each Invoke calls the
        /// generator afresh, with null standing for F# unit, then runs the returned code on the
        /// same machine. Work begun inside the generator therefore starts only at that moment.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class DelayStep
        {
            /// <summary>
            /// Produces the code whose result is the final OpenProjectModel.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Microsoft.FSharp.Core.Unit,
                    ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
                generator;

            public DelayStep(
                FSharpFunc<
                        Microsoft.FSharp.Core.Unit,
                        ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                    > generator)
            {
                this.generator = generator;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // null is how F# represents the unit value at run time.
                return this.generator.Invoke(null).Invoke(ref sm);
            }
        }

        /// <summary>
        /// Sequences two pieces of code through ResumableCode.CombineDynamic. task1, which yields
        /// unit, runs first, and task2, which yields the model, runs after it. If task1 suspends,
        /// task2 waits until the machine resumes and task1 finishes.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class CombineStep
        {
            /// <summary>
            /// First stage, run only for its effects.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>,
                    Microsoft.FSharp.Core.Unit>
                task1;

            /// <summary>
            /// Second stage, whose OpenProjectModel is the result of the pair.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                task2;

            public CombineStep(
                ResumableCode<TaskStateMachineData<OpenProjectModel>, Microsoft.FSharp.Core.Unit>
                    task1,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>
                    task2)
            {
                this.task1 = task1;
                this.task2 = task2;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                return
                    ResumableCode.CombineDynamic(ref sm, this.task1,
                        this.task2);
            }
        }

        /// <summary>
        /// The empty step: Invoke reports completion at once without touching the machine. It keeps
        /// no state, so it is a static class with a static Invoke.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class ZeroStep
        {
            internal static bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                return true;
            }
        }

        /// <summary>
        /// Its type matches DelayStep.generator. When invoked, it calls refreshXerFiles with the
        /// captured list and model, then binds the resulting task to ReturnContinuation. The model
        /// that the refresh produces thus becomes the result unchanged.
        /// </summary>
        [Serializable]
        internal sealed class RefreshXersStep :
            FSharpFunc<Microsoft.FSharp.Core.Unit,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
        {
            /// <summary>
            /// The model and the list of (int, string) pairs are captured when the step is built
            /// and are read only at Invoke.
            /// </summary>
            public OpenProjectModel projectModel;
            public List<Tuple<int, string>> xersToRefresh;

            [DebuggerNonUserCode]
            internal RefreshXersStep(OpenProjectModel projectModel, List<Tuple<int, string>> xersToRefresh)
            {
                this.projectModel = projectModel;
                this.xersToRefresh = xersToRefresh;
            }

            public override ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel> Invoke(
                Microsoft.FSharp.Core.Unit unitVar)
            {
                // refreshXerFiles is called here, inside Invoke, so each Invoke starts a separate
                // refresh.
                var task =
                    refreshXerFiles(this.xersToRefresh,
                        this.projectModel);
                // The shared continuation, which just returns the awaited model.
                var continuation = ReturnContinuation.Instance;
                // Await the refresh task, then hand its result to the continuation.
                return new ResumableCode<TaskStateMachineData<OpenProjectModel>,
                        OpenProjectModel>(
                    new BindStep(task, continuation).Invoke);
            }
        }

        /// <summary>
        /// Final step: stores v as the state machine's result and reports completion, so the task
        /// finishes with that model.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ReturnStep
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public OpenProjectModel v;

            public ReturnStep(OpenProjectModel v)
            {
                this.v = v;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                // Data.Result is the value the finished task yields.
                sm.Data.Result = this.v;
                return true;
            }
        }

        /// <summary>
        /// Turns an awaited model into a ReturnStep for it. It holds no state, so one shared
        /// Instance serves every bind.
        /// </summary>
        [Serializable]
        internal sealed class ReturnContinuation :
            FSharpFunc<OpenProjectModel,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>>
        {
            [DebuggerNonUserCode]
            internal ReturnContinuation()
            {
            }

            public override ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel> Invoke(
                OpenProjectModel v)
            {
                return new ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>(
                    new ReturnStep(v).Invoke);
            }

            /// <summary>
            /// The one shared instance; with the constructor internal, this is the usual way to get
            /// one.
            /// </summary>
            internal static readonly ReturnContinuation Instance = new ReturnContinuation();
        }

        /// <summary>
        /// Await step for a Task&lt;OpenProjectModel&gt;. It passes the machine, the task and the
        /// continuation to the HighPriority task-builder member. The result is true when the
        /// continuation's code has completed, and false when the machine suspended on the task and
        /// will resume later.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class BindStep
        {
            /// <summary>
            /// The task whose result is awaited.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Task<OpenProjectModel> task;

            /// <summary>
            /// Receives the task's result and returns the code to run next.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<OpenProjectModel,
                ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>> continuation;

            public BindStep(
                Task<OpenProjectModel> task,
                FSharpFunc<OpenProjectModel,
                    ResumableCode<TaskStateMachineData<OpenProjectModel>, OpenProjectModel>> continuation)
            {
                this.task = task;
                this.continuation = continuation;
            }

            internal bool Invoke(
                ref ResumableStateMachine<TaskStateMachineData<OpenProjectModel>> sm)
            {
                return
                    TaskBuilderExtensions.HighPriority.__n42f5c17c0795311728964aa3<
                        OpenProjectModel,
                        OpenProjectModel, OpenProjectModel>(ref sm, this.task, this.continuation);
            }
        }


        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal partial struct OpenProjectStateMachine : IAsyncStateMachine,
            IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>
        {
            /// <summary>
            /// Task state shared by the steps; ReturnStep writes the final model into its Result.
            /// </summary>
            public TaskStateMachineData<OpenProjectModel> Data;
            /// <summary>
            /// The point at which execution resumes after a suspension; the interface below exposes
            /// it read-only.
            /// </summary>
            public int ResumptionPoint;
            /// <summary>
            /// Load failures carried by this machine, each paired with the SnapshotToLoad it
            /// belongs to.
            /// </summary>
            public Tuple<SnapshotToLoad, LoadFailure>[] snapshotErrors;
            public OpenProjectModel projectModel;
            /// <summary>
            /// Awaiter for a Task&lt;OpenProjectModel&gt;, kept across a suspension so the result
            /// can be read when the machine resumes.
            /// </summary>
            public TaskAwaiter<OpenProjectModel> awaiter;

            int IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>.ResumptionPoint
            {
                get { return this.ResumptionPoint; }
            }

            TaskStateMachineData<OpenProjectModel> IResumableStateMachine<TaskStateMachineData<OpenProjectModel>>.Data
            {
                get { return this.Data; }
                set { this.Data = value; }
            }
        }


        public static partial class Persistence
        {

[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal partial struct OpenProjectStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine, global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>>
{
	/// <summary>
	/// Same layout as the outer OpenProjectStateMachine, but this machine carries appCtx and model
	/// and awaits an array of StoredDataset.
	/// </summary>
	public global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel> Data;

	public int ResumptionPoint;

	public global::Da.Types.ApplicationContext appCtx;

	public global::Da.DatasetManagement.OpenProjectModel model;

	/// <summary>
	/// Awaiter for a Task&lt;StoredDataset[]&gt;, kept across the suspension.
	/// </summary>
	public global::System.Runtime.CompilerServices.TaskAwaiter<global::Da.DatasetManagement.StoredDataset[]> awaiter;

	int global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>>.ResumptionPoint
	{
		get
		{
			return ResumptionPoint;
		}
	}

	global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel> global::Microsoft.FSharp.Core.CompilerServices.IResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>>.Data
	{
		get
		{
			return Data;
		}
		set
		{
			Data = value;
		}
	}
}

/// <summary>
/// Same role as DelayStep: each Invoke calls the generator with unit and runs the code it returns
/// on the given machine.
/// </summary>
[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal sealed class OpenProjectTaskCode
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> generator;

    public OpenProjectTaskCode(global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> generator)
    {
        this.generator = generator;
    }

    internal bool Invoke(ref global::Microsoft.FSharp.Core.CompilerServices.ResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>> sm)
    {
        return generator.Invoke(null).Invoke(ref sm);
    }
}

/// <summary>
/// Starts loading one stored dataset. It picks the dataset from dun by index, reads its serialized
/// form on the thread pool and awaits that read, then continues in RestoreSerializedDatasetCode.
/// The chain runs LoadStoredDatasetCode, AwaitSerializedDatasetCode, RestoreSerializedDatasetCode,
/// AwaitOpenProjectModelCode and then FinishStoredDatasetCode. Each step captures what the next one
/// needs.
/// </summary>
[global::System.Serializable]
internal sealed class LoadStoredDatasetCode : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>>
{
    /// <summary>
    /// Index into dun of the dataset to load. It is passed along so later steps know which entry
    /// they serve.
    /// </summary>
    public int storedDatasetIdx;

    public global::Da.DatasetManagement.OpenProjectModel openProjectModel;

    [global::System.Diagnostics.DebuggerNonUserCode]
    internal LoadStoredDatasetCode(int storedDatasetIdx, global::Da.DatasetManagement.OpenProjectModel openProjectModel)
    {
        this.storedDatasetIdx = storedDatasetIdx;
        this.openProjectModel = openProjectModel;
    }

    public override global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel> Invoke(global::Microsoft.FSharp.Core.Unit unitVar)
    {
        // The entry is taken once and passed on, so later steps use this StoredDataset object
        // rather than indexing dun again. An index outside dun fails here, before any read starts.
        global::Da.DatasetManagement.StoredDataset storedDataset = this.openProjectModel.dun[this.storedDatasetIdx];
        // Task.Run performs the read on a thread-pool thread, so the thread driving the load is
        // not held while the dataset is read.
        global::System.Threading.Tasks.Task<global::Da.DatasetManagement.Persistence.SerializedDataset> task = global::System.Threading.Tasks.Task.Run<global::Da.DatasetManagement.Persistence.SerializedDataset>(new global::Da.DatasetManagement.Persistence.ReadSerializedDatasetClosure(storedDataset).Invoke);
        // The continuation gets the index, the model and the entry: everything the restore step
        // needs besides the read result.
        global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.Persistence.SerializedDataset, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation = new global::Da.DatasetManagement.Persistence.RestoreSerializedDatasetCode(this.storedDatasetIdx, this.openProjectModel, storedDataset);
        // Await the read, then continue with RestoreSerializedDatasetCode.
        return new global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>(new global::Da.DatasetManagement.Persistence.AwaitSerializedDatasetCode(task, continuation).Invoke);
    }
}

/// <summary>
/// Receives the read SerializedDataset and turns its ebp and ebq arrays into one array of (path,
/// PathType) entries. It then clears the model, starts addFilesAndFolders on it, awaits that task
/// and continues in FinishStoredDatasetCode.
/// </summary>
[global::System.Serializable]
internal sealed class RestoreSerializedDatasetCode : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.Persistence.SerializedDataset, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>>
{
    public int storedDatasetIdx;

    public global::Da.DatasetManagement.OpenProjectModel openProjectModel;

    public global::Da.DatasetManagement.StoredDataset storedDataset;

    [global::System.Diagnostics.DebuggerNonUserCode]
    internal RestoreSerializedDatasetCode(int storedDatasetIdx, global::Da.DatasetManagement.OpenProjectModel openProjectModel, global::Da.DatasetManagement.StoredDataset storedDataset)
    {
        this.storedDatasetIdx = storedDatasetIdx;
        this.openProjectModel = openProjectModel;
        this.storedDataset = storedDataset;
    }

    public override global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel> Invoke(global::Da.DatasetManagement.Persistence.SerializedDataset serializedDataset)
    {
        // The ebp entries become folder entries.
        string[] ebp = serializedDataset.ebp;
        // SeqModule.Map is lazy: ToFolderPathEntry runs only when the collector below enumerates
        // the sequence, which happens after the model has been cleared.
        global::System.Collections.Generic.IEnumerable<(string, global::Da.DatasetManagement.PathType)> folderEntries = global::Microsoft.FSharp.Collections.SeqModule.Map(global::Da.DatasetManagement.Persistence.ToFolderPathEntry.Instance, ebp);
        global::Da.DatasetManagement.Persistence.ToFilePathEntry toFilePathEntry = global::Da.DatasetManagement.Persistence.ToFilePathEntry.Instance;
        // Each ebq item is first turned into a path by XerFileLookupPath, then that path into a
        // file entry by ToFilePathEntry; this mapping is lazy too.
        global::System.Collections.Generic.IEnumerable<(string, global::Da.DatasetManagement.PathType)> fileEntries = global::Microsoft.FSharp.Collections.SeqModule.Map(toFilePathEntry, global::Microsoft.FSharp.Collections.SeqModule.Map(global::Da.DatasetManagement.Persistence.XerFileLookupPath.Instance, serializedDataset.ebq));
        global::Da.DatasetManagement.OpenProjectModel openProjectModel = this.openProjectModel;
        // The model is rebuilt with storedDataset.encodingIdx in place of its original value in that
        // position, and only then cleared. The project is therefore reset under the stored label,
        // and every other field is carried over unchanged.
        global::Da.DatasetManagement.OpenProjectModel clearedModel = global::Da.DatasetManagement.clearDataset(new global::Da.DatasetManagement.OpenProjectModel(openProjectModel.dua, openProjectModel.dub, openProjectModel.duc, openProjectModel.dud, openProjectModel.due, openProjectModel.duf, openProjectModel.dug, openProjectModel.duh, openProjectModel.dui, openProjectModel.duj, openProjectModel.duk, openProjectModel.dul, openProjectModel.dum, openProjectModel.dun, openProjectModel.duo, openProjectModel.dup, openProjectModel.duq, openProjectModel.dur, openProjectModel.dus, openProjectModel.dut, openProjectModel.duu, openProjectModel.duv, openProjectModel.duw, openProjectModel.dux, this.storedDataset.encodingIdx, openProjectModel.duz));
        // A default ArrayCollector starts empty; AddMany and AddManyAndClose then fill it in
        // order.
        global::Microsoft.FSharp.Core.CompilerServices.ArrayCollector<(string, global::Da.DatasetManagement.PathType)> collector = default(global::Microsoft.FSharp.Core.CompilerServices.ArrayCollector<(string, global::Da.DatasetManagement.PathType)>);
        // Folder entries go in first.
        collector.AddMany(folderEntries);
        // File entries are appended after the folders and the finished array is returned. Example:
        // two ebp paths and three ebq items give five entries, with folders at positions 0 and 1
        // and files at 2 to 4. The task adds them to clearedModel, not to the model captured by
        // this step.
        global::System.Threading.Tasks.Task<global::Da.DatasetManagement.OpenProjectModel> task = global::Da.DatasetManagement.addFilesAndFolders(collector.AddManyAndClose(fileEntries), clearedModel);
        // The continuation carries the index, the StoredDataset and the whole SerializedDataset,
        // so later steps can use parts of it beyond ebp and ebq.
        global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.OpenProjectModel, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation = new global::Da.DatasetManagement.Persistence.FinishStoredDatasetCode(this.storedDatasetIdx, this.storedDataset, serializedDataset);
        // Await the add, then continue with FinishStoredDatasetCode.
        return new global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>(new global::Da.DatasetManagement.Persistence.AwaitOpenProjectModelCode(task, continuation).Invoke);
    }
}

[global::System.Serializable]
internal sealed partial class FinishStoredDatasetCode : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.OpenProjectModel, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>>
{
    /// <summary>
    /// Values captured for the step that runs once addFilesAndFolders has produced the model.
    /// </summary>
    public int storedDatasetIdx;

    public global::Da.DatasetManagement.StoredDataset storedDataset;

    public global::Da.DatasetManagement.Persistence.SerializedDataset serializedDataset;

    [global::System.Diagnostics.DebuggerNonUserCode]
    internal FinishStoredDatasetCode(int storedDatasetIdx, global::Da.DatasetManagement.StoredDataset storedDataset, global::Da.DatasetManagement.Persistence.SerializedDataset serializedDataset)
    {
        this.storedDatasetIdx = storedDatasetIdx;
        this.storedDataset = storedDataset;
        this.serializedDataset = serializedDataset;
    }
}

/// <summary>
/// Await step for a Task&lt;OpenProjectModel&gt;, laid out like BindStep, with the member's type
/// arguments left to inference.
/// </summary>
[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal sealed class AwaitOpenProjectModelCode
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	public global::System.Threading.Tasks.Task<global::Da.DatasetManagement.OpenProjectModel> task;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	public global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.OpenProjectModel, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation;

	public AwaitOpenProjectModelCode(global::System.Threading.Tasks.Task<global::Da.DatasetManagement.OpenProjectModel> task, global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.OpenProjectModel, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation)
	{
		this.task = task;
		this.continuation = continuation;
	}

	internal bool Invoke(ref global::Microsoft.FSharp.Core.CompilerServices.ResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>> sm)
	{
		// Returns true when the continuation's code completed and false when the machine suspended
		// on the task.
		return global::Microsoft.FSharp.Control.TaskBuilderExtensions.HighPriority.__n42f5c17c0795311728964aa3(ref sm, this.task, this.continuation);
	}
}

/// <summary>
/// Same await step for the Task&lt;SerializedDataset&gt; of the thread-pool read; it differs from
/// AwaitOpenProjectModelCode only in the awaited type.
/// </summary>
[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal sealed class AwaitSerializedDatasetCode
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	public global::System.Threading.Tasks.Task<global::Da.DatasetManagement.Persistence.SerializedDataset> task;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	public global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.Persistence.SerializedDataset, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation;

	public AwaitSerializedDatasetCode(global::System.Threading.Tasks.Task<global::Da.DatasetManagement.Persistence.SerializedDataset> task, global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.Persistence.SerializedDataset, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>> continuation)
	{
		this.task = task;
		this.continuation = continuation;
	}

	internal bool Invoke(ref global::Microsoft.FSharp.Core.CompilerServices.ResumableStateMachine<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>> sm)
	{
		return global::Microsoft.FSharp.Control.TaskBuilderExtensions.HighPriority.__n42f5c17c0795311728964aa3(ref sm, this.task, this.continuation);
	}
}

[global::System.Serializable]
internal sealed partial class RestoreStoredDatasetLookupsCode : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.OpenProjectModel, global::Microsoft.FSharp.Core.CompilerServices.ResumableCode<global::Microsoft.FSharp.Control.TaskStateMachineData<global::Da.DatasetManagement.OpenProjectModel>, global::Da.DatasetManagement.OpenProjectModel>>
{
    /// <summary>
    /// Index and entry of the dataset being restored, carried over from the steps before.
    /// </summary>
    public int storedDatasetIdx;

    public global::Da.DatasetManagement.StoredDataset storedDataset;

    /// <summary>
    /// Folder paths from the serialized data, held as a set so duplicates collapse and membership
    /// tests are quick.
    /// </summary>
    public global::System.Collections.Generic.HashSet<string> serializedInactiveFolderPaths;

    /// <summary>
    /// Keyed by string, with each value pairing a flag and an array of SerializedSnapshot; a
    /// Dictionary holds one value per key.
    /// </summary>
    public global::System.Collections.Generic.Dictionary<string, (bool, global::Da.DatasetManagement.Persistence.SerializedSnapshot[])> serializedXerFilesLookup;

    /// <summary>
    /// Integer ids kept in a set, so adding an id twice keeps one copy.
    /// </summary>
    public global::System.Collections.Generic.HashSet<int> inactiveIds;
}

        }
    }
}
