/*
 * Defines a three-case F# union of messages, closing a dialog, a loaded dataset or an error, with
 * tags 0, 1 and 2. CloseDialog is one shared instance, while DatasetLoaded and ErrorOccurred carry
 * data and are built through NewDatasetLoaded and NewErrorOccurred. Callers can branch through the
 * Is* properties or Tag. Equality and hashing compare tags first and then the case's fields, and
 * come in two forms: with and without a caller-supplied comparer.
 */
using Drarotro;
using static Da.ScheduleCaching;
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    [CompilationMapping(SourceConstructFlags.SumType)]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public abstract partial class ExternalMsg : IEquatable<ExternalMsg>, IStructuralEquatable
    {
        /// <summary>
        /// Case with tag 0, which carries no data, so one instance is shared instead of allocating
        /// a new one each time.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _CloseDialog : ExternalMsg
        {
            /// <summary>
            /// Kept internal so that code outside the assembly reaches this case only through the
            /// CloseDialog property.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
            [DebuggerNonUserCode]
            internal _CloseDialog()
            {
            }
        }

        /// <summary>
        /// The single CloseDialog instance, created when the type is first initialized and returned
        /// by every read of CloseDialog.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ExternalMsg _unique_CloseDialog = new _CloseDialog();

        /// <summary>
        /// The base constructor is internal, so the three nested case classes inside this assembly
        /// are the only subclasses that can exist.
        /// </summary>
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
                // Every read returns the same object, so two CloseDialog messages are also
                // reference-equal.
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
                // A type test is enough to tell this case apart, because it is the only case class
                // with no fields.
                return this is _CloseDialog;
            }
        }

        /// <summary>
        /// Case with tag 1, holding a stored dataset, a name and a loaded dataset, in that field
        /// order.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class DatasetLoaded : ExternalMsg
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly StoredDataset _storedDataset;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string _datasetName;

            /// <summary>
            /// Third field of the case; it has no name of its own, so its property is exposed as
            /// Item3.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly LoadedDataset item3;

            /// <summary>
            /// Stores the three values as given without checking them, so any of them may be null
            /// if the caller passes null.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMsg))]
            [DebuggerNonUserCode]
            internal DatasetLoaded(StoredDataset _storedDataset, string _datasetName, LoadedDataset item3)
            {
                this._storedDataset = _storedDataset;
                this._datasetName = _datasetName;
                this.item3 = item3;
            }

            /// <summary>
            /// The mapping attribute records case 1, field 0; datasetName and Item3 follow as
            /// fields 1 and 2 in the same way.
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

        /// <summary>
        /// Case with tag 2, wrapping the exception that was raised.
        /// </summary>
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
                // The exception is kept as passed in, and a null value is accepted.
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
            // A new object is made on each call, so two equal DatasetLoaded messages are usually
            // different references, and comparing them needs Equals.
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
            // A new object is made on each call, like NewDatasetLoaded.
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

        /// <summary>
        /// Maps each case to its number, which is the same number given in the UnionCase
        /// attributes: CloseDialog 0, DatasetLoaded 1, ErrorOccurred 2.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                int result;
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
                    // Any object that is neither of the data-carrying cases must be the
                    // CloseDialog case, so it falls to 0.
                    result = 0;
                }

                return result;
            }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Used only by the DebuggerDisplay attributes, so a debugger shows the message in F#'s
            // structured %A text form.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExternalMsg, string>, Unit, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            // Formats the whole union value, including its case name and fields, in F#'s
            // structured %A text form.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExternalMsg, string>, Unit, string, string, ExternalMsg>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Hashes the case tag first and then each field in reverse declaration order. For
        /// DatasetLoaded that order is item3, then datasetName, then storedDataset. Each step has
        /// the form num = -1640531527 + (fieldHash + (num &lt;&lt; 6) + (num &gt;&gt; 2)).
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;

                ExternalMsg externalMsg = this;

                if (externalMsg is DatasetLoaded datasetLoaded)
                {
                    num = 1;

                    // Worked example, starting from num = 1: (1 << 6) + (1 >> 2) = 64 + 0 = 64, so
                    // num becomes -1640531527 + item3's hash + 64. The sums may overflow and wrap,
                    // which is allowed in an unchecked context.
                    num = -1640531527 + (datasetLoaded.item3.GetHashCode(comp) + ((num << 6) + (num >> 2)));

                    int num2 = -1640531527;

                    string datasetName = datasetLoaded._datasetName;

                    int num3;
                    // A null name adds 0 instead of throwing. The string's own hash is used here,
                    // not the comparer.
                    if ((object)datasetName == null)
                    {
                        num3 = 0;
                    }
                    else
                    {
                        num3 = ((object)datasetName).GetHashCode();
                    }

                    num = num2 + (num3 + ((num << 6) + (num >> 2)));

                    // storedDataset is mixed in last, so changing the order of these steps would
                    // change every hash value for this case.
                    num = -1640531527 + (datasetLoaded._storedDataset.GetHashCode(comp) + ((num << 6) + (num >> 2)));

                    return num;
                }

                if (externalMsg is ErrorOccurred errorOccurred)
                {
                    num = 2;

                    // The exception goes through F#'s generic hash with the comparer, which
                    // accepts a null exception.
                    num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, errorOccurred.item) + ((num << 6) + (num >> 2)));

                    return num;
                }

                // Only CloseDialog reaches this point, so the result is just its tag 0. This gives
                // every CloseDialog the same hash, which matches Equals treating them as equal.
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
            // Without an argument, hashing uses F#'s generic equality comparer, so it agrees with
            // the comparer-based Equals when that comparer is passed.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Values are equal only when their case tags match and then every field of that case
        /// matches under comp. Fields are checked in declaration order and the check stops at the
        /// first one that differs.
        /// </summary>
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
                    // Different tags end the check at once with false, for example ErrorOccurred
                    // (2) against CloseDialog (0).
                    if (num == num3)
                    {
                        ExternalMsg externalMsg3 = this;

                        if (externalMsg3 is DatasetLoaded datasetLoaded && obj is DatasetLoaded datasetLoaded2)
                        {
                            StoredDataset storedDataset = datasetLoaded._storedDataset;

                            StoredDataset storedDataset2 = datasetLoaded2._storedDataset;

                            // storedDataset and item3 are compared with the supplied comparer,
                            // while the name below is compared without it.
                            if (storedDataset.Equals(storedDataset2, comp))
                            {
                                // string.Equals compares by ordinal and treats two null names as
                                // equal.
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
                            // The exceptions are compared through F#'s generic equality with comp.
                            // That equality falls back to the exceptions' own Equals, which is
                            // usually reference equality.
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, errorOccurred.item, errorOccurred2.item);
                        }

                        // Equal tags with neither data-carrying case both present can only mean
                        // both values are CloseDialog, which has no fields and so is always equal.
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
            // Any object that is not an ExternalMsg, null included, gives false.
            if (obj is ExternalMsg externalMsg)
            {
                return Equals(externalMsg, comp);
            }

            return false;
        }

        /// <summary>
        /// Same tag-then-fields logic as the comparer overload, but each field uses its own
        /// comparer-free Equals.
        /// </summary>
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
                            // The exceptions are compared with F#'s generic equality in its
                            // default mode, with no comparer supplied.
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

        /// <summary>
        /// Routes into the typed Equals, so object-based comparison follows the same rules as the
        /// comparer-free overload.
        /// </summary>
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
