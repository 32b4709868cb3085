/*
 * Debugger display proxies for the ExternalMsg cases. Each proxy wraps one case instance and
 * re-exposes that instance's stored fields as read-only properties under the case's field names. A
 * debugger then shows those properties instead of the raw backing fields. Every property reads
 * straight from the wrapped object, so a proxy holds no state of its own and always reflects the
 * instance's current values.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
public abstract partial class ExternalMsg : System.IEquatable<ExternalMsg>, System.Collections.IStructuralEquatable
{
    /// <summary>
    /// Wraps a _CloseDialog instance but declares no properties, so the debugger view has nothing
    /// to show besides the hidden reference.
    /// </summary>
    internal sealed class CloseDialogDebugProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal _CloseDialog _obj;

        /// <summary>
        /// DynamicDependency keeps ExternalMsg's fields and properties from being trimmed whenever
        /// this constructor is kept.
        /// </summary>
        [DebuggerNonUserCode]
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
        public CloseDialogDebugProxy(_CloseDialog obj)
        {
            _obj = obj;
        }
    }

    internal sealed class DatasetLoadedDebugProxy
    {
        /// <summary>
        /// Hidden so the debugger lists only the named properties below, not the wrapped instance a
        /// second time.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DatasetLoaded _obj;

        [DebuggerNonUserCode]
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
        public DatasetLoadedDebugProxy(DatasetLoaded obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// The mapping marks this as field 0 of union case 1, and the field indices 0, 1 and 2
        /// below must follow the case's field order.
        /// </summary>
        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public StoredDataset storedDataset{
          [DebuggerNonUserCode]
          get
          {
                return _obj._storedDataset;
            }
        }

        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        [DebuggerNonUserCode]
        public string datasetName{
          [DebuggerNonUserCode]
          get
          {
                return _obj._datasetName;
            }
        }

        /// <summary>
        /// Named Item3 although its backing field is item3, while the two fields before it keep
        /// their declared names.
        /// </summary>
        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 2)]
        [DebuggerNonUserCode]
        public ScheduleCaching.LoadedDataset Item3{
          [DebuggerNonUserCode]
          get
          {
                return _obj.item3;
            }
        }
    }

    internal sealed class ErrorOccurredDebugProxy
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ErrorOccurred _obj;

        [DebuggerNonUserCode]
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
        public ErrorOccurredDebugProxy(ErrorOccurred obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// Case index 2, field 0: the exception carried by ErrorOccurred.
        /// </summary>
        [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public Exception Item{
          [DebuggerNonUserCode]
          get
          {
                return _obj.item;
            }
        }
    }
}
}
