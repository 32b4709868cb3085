using Drarotro;
using Drarotro.Cs;
using ScheduleCaching;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;
using static Drarotro.XerObfuscator;

namespace Da;

public static partial class DatasetManagement
{
    public sealed partial class ObfuscationByteStringsSet : IEquatable<ObfuscationByteStringsSet>, IStructuralEquatable
    {
        public bool Equals(ObfuscationByteStringsSet obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // The five sets are compared in field order and the first mismatch ends the
                    // check. Every set must match for the whole to be equal.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dvz, obj.dvz))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwa, obj.dwa))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwb, obj.dwb))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwc, obj.dwc))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwd, obj.dwd);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            // A null receiver equals only a null argument.
            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ObfuscationByteStringsSet obfuscationByteStringsSet)
            {
                return Equals(obfuscationByteStringsSet, comp);
            }

            return false;
        }

        public static ObfuscationByteStringsSet Create()
        {
            // All five sets start empty. This is the identity for Add, so merging into a Create()
            // result yields just the added contents.
            return new ObfuscationByteStringsSet(
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet());
        }

        public void Add(ObfuscationByteStringsSet other)
        {
            // Each of the five sets is merged only into its counterpart in other. The pairing by
            // field must stay one to one, or text collected for one set ends up in another.
            dvz.TryAdd(other.dvz);

            dwa.TryAdd(other.dwa);

            dwb.TryAdd(other.dwb);

            dwc.TryAdd(other.dwc);

            dwd.TryAdd(other.dwd);
        }

        public void EnterReadOnlyMode()
        {
            // All five sets are switched together, so the composite never has some sets read-only
            // and others still writable.
            dvz.EnterReadOnlyMode();
            dwa.EnterReadOnlyMode();
            dwb.EnterReadOnlyMode();
            dwc.EnterReadOnlyMode();
            dwd.EnterReadOnlyMode();
        }

        public bool Equals(ObfuscationByteStringsSet obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // This is the same field-by-field check as above, but it uses F# generic
                    // equality without a supplied comparer.
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dvz, obj.dvz))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwa, obj.dwa))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwb, obj.dwb))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwc, obj.dwc))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwd, obj.dwd);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            if (obj is ObfuscationByteStringsSet obfuscationByteStringsSet)
            {
                return Equals(obfuscationByteStringsSet);
            }

            return false;
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class MergeLowerHalfClosure
    {
        public ObfuscationByteStringsSet[] sets;

        public int numCpus;

        public MergeLowerHalfClosure(ObfuscationByteStringsSet[] sets, int numCpus)
        {
            this.sets = sets;
            this.numCpus = numCpus;
        }

        internal ObfuscationByteStringsSet Invoke()
        {
            // The lower half takes indices 0 to Length/2 - 1, clamped to the last index. For 5
            // sets that is indices 0 and 1. For 0 or 1 sets the count works out to 0 and the array
            // is empty.
            int num = sets.Length / 2 - 1;
            int num2 = sets.Length;
            int num3;
            if (num < 0 + num2)
            {
                num3 = num;
            }
            else
            {
                num3 = 0 + num2 - 1;
            }

            int num4 = num3;
            int num5 = num4 - 0 + 1;
            int num6;
            if (num5 < 0)
            {
                num6 = 0;
            }
            else
            {
                num6 = num5;
            }

            int num7 = num6;
            // The slice is copied into a new array, so the merge below never touches the caller's
            // array.
            ObfuscationByteStringsSet[] array = new ObfuscationByteStringsSet[num7];
            int num9 = default;
            int num8 = 0;
            num9 = num7 - 1;
            if (num9 >= num8)
            {
                do
                {
                    array[num8] = sets[0 + num8];
                    num8++;
                }
                while (num8 != num9 + 1);
            }

            // The lower half gets numCpus/2 CPUs and the upper half gets the rest, so 5 CPUs split
            // as 2 and 3, and 1 CPU splits as 0 and 1.
            return merge(array, numCpus / 2);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class MergeUpperHalfClosure
    {
        public ObfuscationByteStringsSet[] sets;

        public int numCpus;

        public MergeUpperHalfClosure(ObfuscationByteStringsSet[] sets, int numCpus)
        {
            this.sets = sets;
            this.numCpus = numCpus;
        }

        internal ObfuscationByteStringsSet Invoke()
        {
            // The upper half starts at Length/2 and runs to the end. For 5 sets that is indices 2
            // to 4. For 1 set it takes that one set, and for 0 sets the count clamps to 0.
            // Together with the lower half, every set is covered exactly once with no overlap.
            int num = sets.Length / 2;
            int num2 = sets.Length;
            int num3;
            if (num >= 0)
            {
                num3 = num;
            }
            else
            {
                num3 = 0;
            }

            int num4 = num3;
            int num5 = 0 + num2 - 1;
            int num6 = num5 - num4 + 1;
            int num7;
            if (num6 < 0)
            {
                num7 = 0;
            }
            else
            {
                num7 = num6;
            }

            int num8 = num7;
            // The slice is copied into a new array for the same reason, starting at num4 in the
            // source.
            ObfuscationByteStringsSet[] array = new ObfuscationByteStringsSet[num8];
            int num10 = default;
            int num9 = 0;
            num10 = num8 - 1;
            if (num10 >= num9)
            {
                do
                {
                    array[num9] = sets[num4 + num9];
                    num9++;
                }
                while (num9 != num10 + 1);
            }

            // The remainder numCpus - numCpus/2 keeps the two CPU shares summing to numCpus for
            // odd counts.
            return merge(array, numCpus - numCpus / 2);
        }
    }

    [Serializable]
    internal sealed class GatherSensitiveStringsClosure : FSharpFunc<string, ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>>>
    {
        [DebuggerNonUserCode]
        internal GatherSensitiveStringsClosure()
        {
        }

        public override ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>> Invoke(string file)
        {
            // Each file gets its own fresh set. Parallel gathering jobs therefore never write to a
            // shared set, and the caller merges the per-file sets afterwards.
            ObfuscationByteStringsSet item = new ObfuscationByteStringsSet(new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet());

            // The set and the file are returned alongside the result, so a failure can be reported
            // against its file and a successful set can still be merged. CancellationToken.None
            // means the job cannot be cancelled through a token.
            return new ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>>(item, file, gatherSensitiveByteStrings(CancellationToken.None, item.dvz, item.dwa, item.dwb, item.dwc, item.dwd, file));
        }

        /// <summary>
        /// The closure captures nothing, so one shared instance serves every file.
        /// </summary>
        internal static readonly GatherSensitiveStringsClosure Instance = new GatherSensitiveStringsClosure();
    }

    [Serializable]
    internal sealed class ObfuscateFileClosure : OptimizedClosures.FSharpFunc<int, string, ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>>>
    {
        public ObfuscationByteStringsSet set;

        public string outputFolder;

        [DebuggerNonUserCode]
        internal ObfuscateFileClosure(string outputFolder, ObfuscationByteStringsSet set)
        {
            this.outputFolder = outputFolder;
            this.set = set;
        }

        public override ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>> Invoke(int idx, string file)
        {
            // The idx is formatted into the name, so index 3 becomes outputFolder/File3.xer.
            // Distinct indices give distinct output files; two jobs given the same index would
            // write to the same path.
            string item = Path.Combine(outputFolder, Path.GetFileName(PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("File%P().xer", new object[] { idx }, null))));

            // Every file is processed against the same merged set passed in at construction. The
            // tuple returns input path, output path and result, so each outcome can be traced back
            // to both files.
            return new ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>>(file, item, obfuscateSchedule(CancellationToken.None, set.dvz, set.dwa, set.dwb, set.dwc, set.dwd, file, item));
        }
    }

    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract partial class ExternalMsg : IEquatable<ExternalMsg>, IStructuralEquatable
    {
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _CloseDialog : ExternalMsg
        {
            /// <summary>
            /// DynamicDependency keeps the members of ExternalMsg when the assembly is trimmed,
            /// because they may otherwise be reached only by reflection through the printer and the
            /// debugger.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
            [DebuggerNonUserCode]
            internal _CloseDialog()
            {
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ExternalMsg _unique_CloseDialog = new _CloseDialog();

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
        [DebuggerNonUserCode]
        internal ExternalMsg()
        {
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ExternalMsg CloseDialog
        {
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get
            {
                // CloseDialog is a single shared instance, and every CloseDialog compares equal to
                // it by tag.
                return _unique_CloseDialog;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsCloseDialog
        {
            [DebuggerNonUserCode]
            get
            {
                return this is _CloseDialog;
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class DatasetLoaded : ExternalMsg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly StoredDataset _storedDataset;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _datasetName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly LoadedDataset item3;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
            [DebuggerNonUserCode]
            internal DatasetLoaded(StoredDataset _storedDataset, string _datasetName, LoadedDataset item3)
            {
                this._storedDataset = _storedDataset;
                this._datasetName = _datasetName;
                this.item3 = item3;
            }

            /// <summary>
            /// The Field mapping gives case 1 with field positions 0, 1 and 2. These positions set
            /// the order in which F# pattern matching sees storedDataset, datasetName and Item3.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public StoredDataset storedDataset
            {
                [DebuggerNonUserCode]
                get
                {
                    return _storedDataset;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            [DebuggerNonUserCode]
            public string datasetName
            {
                [DebuggerNonUserCode]
                get
                {
                    return _datasetName;
                }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 2)]
            [DebuggerNonUserCode]
            public LoadedDataset Item3
            {
                [DebuggerNonUserCode]
                get
                {
                    return item3;
                }
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ErrorOccurred : ExternalMsg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Exception item;

            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
            [DebuggerNonUserCode]
            internal ErrorOccurred(Exception item)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public Exception Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return item;
                }
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        [DebuggerNonUserCode]
        public static ExternalMsg NewDatasetLoaded(StoredDataset _storedDataset, string _datasetName, LoadedDataset item3)
        {
            return new DatasetLoaded(_storedDataset, _datasetName, item3);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsDatasetLoaded
        {
            [DebuggerNonUserCode]
            get
            {
                return this is DatasetLoaded;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        public static ExternalMsg NewErrorOccurred(Exception item)
        {
            return new ErrorOccurred(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsErrorOccurred
        {
            [DebuggerNonUserCode]
            get
            {
                return this is ErrorOccurred;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                int result;
                // These tag numbers must match the UnionCase indices on the factory members: 0 for
                // CloseDialog, 1 for DatasetLoaded, 2 for ErrorOccurred. The hash and equality
                // code relies on the same numbers.
                if (this is ErrorOccurred)
                {
                    result = 2;
                }
                else if (this is DatasetLoaded)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // The debugger display uses the F# structured printer with its output capped in depth.
            // ToString below prints the full value.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExternalMsg, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExternalMsg, string>, Unit, string, string, ExternalMsg>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;

                ExternalMsg externalMsg = this;

                if (externalMsg is DatasetLoaded datasetLoaded)
                {
                    num = 1;

                    // Fields are mixed in the order item3, datasetName, storedDataset. Each step
                    // is num = C + (fieldHash + (num << 6) + (num >> 2)), seeded with the case tag
                    // 1. Changing this order changes every hash value.
                    num = -1640531527 + (datasetLoaded.item3.GetHashCode(comp) + ((num << 6) + (num >> 2)));

                    int num2 = -1640531527;

                    string datasetName = datasetLoaded._datasetName;

                    int num3;
                    // A null datasetName contributes 0 rather than throwing.
                    if ((object)datasetName == null)
                    {
                        num3 = 0;
                    }
                    else
                    {
                        num3 = ((object)datasetName).GetHashCode();
                    }

                    num = num2 + (num3 + ((num << 6) + (num >> 2)));

                    num = -1640531527 + (datasetLoaded._storedDataset.GetHashCode(comp) + ((num << 6) + (num >> 2)));

                    return num;
                }

                if (externalMsg is ErrorOccurred errorOccurred)
                {
                    num = 2;

                    // This is seeded with tag 2 so that an ErrorOccurred and a DatasetLoaded with
                    // similar contents still start from different values.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, errorOccurred.item) + ((num << 6) + (num >> 2)));

                    return num;
                }

                // Only CloseDialog reaches here. It has no fields, so its hash is just its tag, 0.
                ExternalMsg externalMsg2 = this;

                int num4;
                if (externalMsg2 is ErrorOccurred)
                {
                    num4 = 2;
                }
                else if (externalMsg2 is DatasetLoaded)
                {
                    num4 = 1;
                }
                else
                {
                    num4 = 0;
                }

                return num4;
            }

            return 0;
        }

        public sealed override int GetHashCode()
        {
            // Plain GetHashCode delegates to the comparer form with F# generic equality, so both
            // hash paths agree.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(ExternalMsg obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    ExternalMsg externalMsg = this;

                    int num2;
                    if (externalMsg is ErrorOccurred)
                    {
                        num2 = 2;
                    }
                    else if (externalMsg is DatasetLoaded)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }

                    int num = num2;

                    ExternalMsg externalMsg2 = obj;

                    int num4;
                    if (externalMsg2 is ErrorOccurred)
                    {
                        num4 = 2;
                    }
                    else if (externalMsg2 is DatasetLoaded)
                    {
                        num4 = 1;
                    }
                    else
                    {
                        num4 = 0;
                    }

                    int num3 = num4;
                    // Differing tags decide inequality before any field is read, so two different
                    // cases are never compared field by field.
                    if (num == num3)
                    {
                        ExternalMsg externalMsg3 = this;

                        if (externalMsg3 is DatasetLoaded datasetLoaded && obj is DatasetLoaded datasetLoaded2)
                        {
                            StoredDataset storedDataset = datasetLoaded._storedDataset;

                            StoredDataset storedDataset2 = datasetLoaded2._storedDataset;

                            if (storedDataset.Equals(storedDataset2, comp))
                            {
                                // The name is compared with ordinal string equality, not with
                                // comp. This matches GetHashCode, which also ignores comp for the
                                // name.
                                if (string.Equals(datasetLoaded._datasetName, datasetLoaded2._datasetName))
                                {
                                    LoadedDataset loadedDataset = datasetLoaded.item3;

                                    LoadedDataset loadedDataset2 = datasetLoaded2.item3;

                                    return loadedDataset.Equals(loadedDataset2, comp);
                                }

                                return false;
                            }

                            return false;
                        }

                        if (externalMsg3 is ErrorOccurred errorOccurred && obj is ErrorOccurred errorOccurred2)
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, errorOccurred.item, errorOccurred2.item);
                        }

                        // Equal tags with no fields, which can only be CloseDialog, mean the
                        // messages are equal.
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ExternalMsg externalMsg)
            {
                return Equals(externalMsg, comp);
            }

            return false;
        }

        public bool Equals(ExternalMsg obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    ExternalMsg externalMsg = this;

                    int num2;
                    if (externalMsg is ErrorOccurred)
                    {
                        num2 = 2;
                    }
                    else if (externalMsg is DatasetLoaded)
                    {
                        num2 = 1;
                    }
                    else
                    {
                        num2 = 0;
                    }

                    int num = num2;

                    ExternalMsg externalMsg2 = obj;

                    int num4;
                    if (externalMsg2 is ErrorOccurred)
                    {
                        num4 = 2;
                    }
                    else if (externalMsg2 is DatasetLoaded)
                    {
                        num4 = 1;
                    }
                    else
                    {
                        num4 = 0;
                    }

                    int num3 = num4;
                    if (num == num3)
                    {
                        ExternalMsg externalMsg3 = this;

                        if (externalMsg3 is DatasetLoaded datasetLoaded && obj is DatasetLoaded datasetLoaded2)
                        {
                            // This mirrors the comparer form above but calls each field's own
                            // Equals, in the same field order.
                            if (datasetLoaded._storedDataset.Equals(datasetLoaded2._storedDataset))
                            {
                                if (string.Equals(datasetLoaded._datasetName, datasetLoaded2._datasetName))
                                {
                                    return datasetLoaded.item3.Equals(datasetLoaded2.item3);
                                }

                                return false;
                            }

                            return false;
                        }

                        if (externalMsg3 is ErrorOccurred errorOccurred && obj is ErrorOccurred errorOccurred2)
                        {
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(errorOccurred.item, errorOccurred2.item);
                        }

                        return true;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            if (obj is ExternalMsg externalMsg)
            {
                return Equals(externalMsg);
            }

            return false;
        }
    }
}
