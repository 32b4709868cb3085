using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;
using Inputs = Drarotro.Scheduling.ScheduleInputs<Da.Types.UnifiedCalendarVersion>;

namespace Da;

public static partial class ScheduleCaching
{
    public partial class ScheduleInputsOutputsCache
    {
        /// <summary>
        /// One kind of cached instance: its entries by key with their recency (most recent
        /// first), its spare instances, its count against its target, and how an entry holds its
        /// key, value and readers.
        /// </summary>
        sealed class Kind<TEntry, T> where T : class
        {
            internal Kind(Dictionary<(int, int), LinkedListNode<TEntry>> entries, LinkedList<TEntry> recency, Stack<T> spare, Func<int> total, int target,
                Func<TEntry, (int, int)> key, Func<TEntry, Lazy<T>> value, Func<TEntry, int> readers, Func<(int, int), Lazy<T>, int, TEntry> entry)
            {
                (this.entries, this.recency, this.spare, this.total, this.target) = (entries, recency, spare, total, target);
                (this.key, this.value, this.readers, this.entry) = (key, value, readers, entry);
            }

            internal readonly Dictionary<(int, int), LinkedListNode<TEntry>> entries;
            internal readonly LinkedList<TEntry> recency;
            internal readonly Stack<T> spare;
            internal readonly Func<int> total;
            internal readonly int target;
            internal readonly Func<TEntry, (int, int)> key;
            internal readonly Func<TEntry, Lazy<T>> value;
            internal readonly Func<TEntry, int> readers;
            internal readonly Func<(int, int), Lazy<T>, int, TEntry> entry;
        }

        readonly Kind<InputsCacheEntry, Inputs> inputsKind;
        readonly Kind<OutputsCacheEntry, ScheduleCalculationOutputs> outputsKind;
        readonly Kind<WbsOutputsCacheEntry, WbsOutputs> wbsOutputsKind;

        /// <summary>
        /// Engine inputs, outputs and WBS outputs at simulation pointers, each kind kept to about
        /// its target count of instances: when it is reached, a new entry takes the instance of
        /// the least recently used entry that no one reads.
        /// </summary>
        public ScheduleInputsOutputsCache(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule, int targetInputsInstances, int targetOutputsInstances, int targetWbsOutputsInstances)
        {
            this.unifiedSchedule = unifiedSchedule;
            (this.targetInputsInstances, this.targetOutputsInstances, this.targetWbsOutputsInstances) = (targetInputsInstances, targetOutputsInstances, targetWbsOutputsInstances);
            (inputsCache, inputsCacheRecency, inputsWriteAccessCheckOuts, inputsUnusedPool) = (new(), new(), new(), new());
            (outputsCache, outputsCacheRecency, outputsWriteAccessCheckOuts, outputsUnusedPool) = (new(), new(), new(), new());
            (wbsOutputsCache, wbsOutputsCacheRecency, wbsOutputsUnusedPool) = (new(), new(), new());
            inputsKind = new(inputsCache, inputsCacheRecency, inputsUnusedPool, totalInputsInstances, targetInputsInstances,
                e => e.key, e => e.inputs, e => e.numReaders, (k, v, n) => new InputsCacheEntry(k, v, n));
            outputsKind = new(outputsCache, outputsCacheRecency, outputsUnusedPool, totalOutputsInstances, targetOutputsInstances,
                e => e.key, e => e.outputs, e => e.numReaders, (k, v, n) => new OutputsCacheEntry(k, v, n));
            wbsOutputsKind = new(wbsOutputsCache, wbsOutputsCacheRecency, wbsOutputsUnusedPool, totalWbsOutputsInstances, targetWbsOutputsInstances,
                e => e.key, e => e.wbsOutputs, e => e.numReaders, (k, v, n) => new WbsOutputsCacheEntry(k, v, n));
        }

        internal void writeDebug() => Framework.Log.Information(
            "Schedule cache: inputs {InputsCached} cached, {InputsSpare} spare, {InputsWriting} written (target {InputsTarget}); outputs {OutputsCached} cached, {OutputsSpare} spare (target {OutputsTarget}); WBS outputs {WbsCached} cached, {WbsSpare} spare (target {WbsTarget})",
            inputsCache.Count, inputsUnusedPool.Count, inputsWriteAccessCheckOuts.Count, targetInputsInstances, outputsCache.Count, outputsUnusedPool.Count, targetOutputsInstances,
            wbsOutputsCache.Count, wbsOutputsUnusedPool.Count, targetWbsOutputsInstances);

        /// <summary>An instance for a new entry: a spare one, else at the target count that of the least recently used unread entry; none for a new one.</summary>
        static T spareFor<TEntry, T>(Kind<TEntry, T> kind) where T : class
        {
            if (kind.spare.Count > 0) return kind.spare.Pop();
            for (var node = kind.recency.Last; node != null && kind.total() >= kind.target; node = node.Previous)
            {
                if (kind.readers(node.Value) == 0 && kind.value(node.Value).IsValueCreated)
                {
                    kind.entries.Remove(kind.key(node.Value));
                    kind.recency.Remove(node);
                    return kind.value(node.Value).Value;
                }
            }
            return null;
        }

        /// <summary>The value at key with one more reader; a missing entry is made, its value built on first read from a spare instance.</summary>
        static Lazy<T> addReader<TEntry, T>(Kind<TEntry, T> kind, (int, int) key, Func<T, T> build) where T : class
        {
            if (kind.entries.TryGetValue(key, out var node))
            {
                kind.recency.Remove(node);
            }
            else
            {
                var spare = spareFor(kind);
                node = new LinkedListNode<TEntry>(kind.entry(key, new Lazy<T>(() => build(spare)), 0));
                kind.entries[key] = node;
            }
            node.Value = kind.entry(key, kind.value(node.Value), kind.readers(node.Value) + 1);
            kind.recency.AddFirst(node);
            return kind.value(node.Value);
        }

        /// <summary>One reader less at key; then, beyond the target count, spare instances and unread entries (least recently used first) are let go.</summary>
        static void removeReader<TEntry, T>(Kind<TEntry, T> kind, FSharpValueOption<(int, int)> key) where T : class
        {
            if (key.IsSome)
            {
                var node = kind.entries[key.Value];
                node.Value = kind.entry(key.Value, kind.value(node.Value), kind.readers(node.Value) - 1);
            }
            while (kind.total() > kind.target && kind.spare.Count > 0) kind.spare.Pop();
            for (var node = kind.recency.Last; node != null && kind.total() > kind.target;)
            {
                var previous = node.Previous;
                if (kind.readers(node.Value) == 0)
                {
                    kind.entries.Remove(kind.key(node.Value));
                    kind.recency.Remove(node);
                }
                node = previous;
            }
        }

        /// <summary>The inputs at the pointer, shared with other readers (not to be written); disposing hands them back.</summary>
        public CachedScheduleInputs getInputs(CustomizedDataset dataset, Simulation.SimulationPtr simPtr)
        {
            var key = simPtrToKey(simPtr);
            Lazy<Inputs> inputs;
            lock (this) inputs = addReader(inputsKind, key, spare => spare == null ? createInputsAtSimPtr(dataset, simPtr) : setInputsToSimPtr(dataset, simPtr, spare));
            return new CachedScheduleInputs(FuncConvert.FromAction<CachedScheduleInputs>(_ => { lock (this) removeReader(inputsKind, FSharpValueOption<(int, int)>.NewValueSome(key)); }), inputs.Value);
        }

        /// <summary>The engine outputs at the pointer, shared with other readers; disposing hands them back.</summary>
        public CachedScheduleOutputs getOutputs(CustomizedDataset dataset, Simulation.SimulationPtr simPtr)
        {
            var key = simPtrToKey(simPtr);
            Lazy<ScheduleCalculationOutputs> outputs;
            lock (this) outputs = addReader(outputsKind, key, spare =>
            {
                using var inputs = getInputs(dataset, simPtr);
                return spare == null ? createUpdatedOutputs(dataset, simPtr.currentSimulation, inputs.inputs) : updateOutputs(simPtr.currentSimulation, inputs.inputs, spare);
            });
            return new CachedScheduleOutputs(outputs.Value, FuncConvert.FromAction<CachedScheduleOutputs>(_ => { lock (this) removeReader(outputsKind, FSharpValueOption<(int, int)>.NewValueSome(key)); }));
        }

        /// <summary>
        /// The inputs, outputs and WBS outputs (near-critical within the simulation's threshold)
        /// at the pointer, shared with other readers; disposing hands the three back.
        /// </summary>
        public CachedScheduleInputsAndOutputs getInputsAndOutputs(CustomizedDataset dataset, Simulation.SimulationPtr simPtr)
        {
            var key = simPtrToKey(simPtr);
            var inputs = getInputs(dataset, simPtr);
            var outputs = getOutputs(dataset, simPtr);
            var wbs = unifiedSchedule.wbs;
            Lazy<WbsOutputs> wbsOutputs;
            lock (this) wbsOutputs = addReader(wbsOutputsKind, key, spare => spare == null
                ? createUpdatedWbsOutputs(wbs, simPtr.currentSimulation.giz.giu, inputs.inputs, outputs.outputs)
                : updateWbsOutputs(wbs, simPtr.currentSimulation.giz.giu, inputs.inputs, outputs.outputs, spare));
            return new CachedScheduleInputsAndOutputs(wbsOutputs.Value, outputs.outputs, FuncConvert.FromAction<CachedScheduleInputsAndOutputs>(_ =>
            {
                inputs.Dispose();
                outputs.Dispose();
                lock (this) removeReader(wbsOutputsKind, FSharpValueOption<(int, int)>.NewValueSome(key));
            }), inputs.inputs);
        }

        /// <summary>Inputs at the pointer for the caller alone, to write; disposing puts them among the spare ones.</summary>
        public CachedScheduleInputs checkOutInputs(CustomizedDataset dataset, Simulation.SimulationPtr simPtr)
        {
            var key = simPtrToKey(simPtr);
            Inputs spare;
            lock (this)
            {
                spare = spareFor(inputsKind);
                inputsWriteAccessCheckOuts[key] = inputsWriteAccessCheckOuts.GetValueOrDefault(key) + 1;
            }
            return new CachedScheduleInputs(FuncConvert.FromAction<CachedScheduleInputs>(cached =>
            {
                lock (this)
                {
                    if (--inputsWriteAccessCheckOuts[key] == 0) inputsWriteAccessCheckOuts.Remove(key);
                    inputsUnusedPool.Push(cached.inputs);
                    removeReader(inputsKind, FSharpValueOption<(int, int)>.ValueNone);
                }
            }), spare == null ? createInputsAtSimPtr(dataset, simPtr) : setInputsToSimPtr(dataset, simPtr, spare));
        }
    }

    public partial class CachedScheduleInputs
    {
        internal CachedScheduleInputs(FSharpFunc<CachedScheduleInputs, Unit> onDispose, Inputs inputs) => (this.onDispose, this.inputs) = (onDispose, inputs);

        /// <summary>Hands the inputs back, once.</summary>
        public void Dispose()
        {
            var handBack = onDispose;
            onDispose = null;
            handBack?.Invoke(this);
        }
    }

    public partial class CachedScheduleInputsAndOutputs
    {
        internal CachedScheduleInputsAndOutputs(WbsOutputs wbsOutputs, ScheduleCalculationOutputs outputs, FSharpFunc<CachedScheduleInputsAndOutputs, Unit> onDispose, Inputs inputs) =>
            (this.wbsOutputs, this.outputs, this.onDispose, this.inputs) = (wbsOutputs, outputs, onDispose, inputs);

        /// <summary>Hands the three back, once.</summary>
        public void Dispose()
        {
            var handBack = onDispose;
            onDispose = null;
            handBack?.Invoke(this);
        }
    }

    public partial class CachedScheduleOutputs
    {
        internal CachedScheduleOutputs(ScheduleCalculationOutputs outputs, FSharpFunc<CachedScheduleOutputs, Unit> onDispose) => (this.outputs, this.onDispose) = (outputs, onDispose);

        /// <summary>Hands the outputs back, once.</summary>
        public void Dispose()
        {
            var handBack = onDispose;
            onDispose = null;
            handBack?.Invoke(this);
        }
    }
}
