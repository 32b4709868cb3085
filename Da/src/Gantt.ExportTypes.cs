/*
 * Defines three option and result types for Gantt export and part of the export view model.
 * FilterGroupSortOptions decides equality over its sort, grouping and filter fields. ExportError
 * and ExportMode keep an integer tag per case and base their equality, hashing and ordering on it;
 * only ScheduleExportFailed also carries and compares a payload. ExportVM holds export settings in
 * fields; each shown property accessor first checks the init field. The shown setters raise
 * PropertyChanged through the ev field only when the value really changes.
 */
using System;
using Da.Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System.ComponentModel;

namespace Da
{
    public static partial class Gantt
    {
        public sealed partial class FilterGroupSortOptions : System.IEquatable<global::Da.Gantt.FilterGroupSortOptions>, System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Comparer-aware equality, reached through IStructuralEquatable. If this is null, the
            /// result is true only when obj is also null. A null obj against a non-null instance
            /// gives false before any field is read.
            /// </summary>
            public bool Equals(global::Da.Gantt.FilterGroupSortOptions obj, System.Collections.IEqualityComparer comp)
            {
                if ((object)this == null) return (object)obj == null;
                else if ((object)obj == null) return false;
                else
                {
                    // Comparer-driven equality compares sortField and activeFilters through the supplied comparer
                    // and the four bool fields directly. Every field must match, so a field added
                    // to the type must also be added here and in the IEquatable overload below.
                    return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Da.Shared.ActivitySortField>(comp, this.sortField, obj.sortField) && (this.sortAscending == obj.sortAscending) && (this.groupByWbs == obj.groupByWbs) && (this.enableFiltering == obj.enableFiltering) && (this.mustMatchAllFilters == obj.mustMatchAllFilters) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Da.Gantt.ReadOnlyHashSet<global::Da.Gantt.BuiltInActivityFilter>>(comp, this.activeFilters, obj.activeFilters);
                }
            }

            /// <summary>
            /// The as-cast turns an argument of any other type into null, so for a non-null
            /// instance such an argument compares unequal instead of throwing.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) { return this.Equals((obj as global::Da.Gantt.FilterGroupSortOptions), comp); }

            /// <summary>
            /// Reads only groupByWbs, sortField and sortAscending. enableFiltering,
            /// mustMatchAllFilters and activeFilters never change this result.
            /// </summary>
            public bool HasCustomGroupOrSort
            {
                get
                {
                    // True unless all three hold: groupByWbs is true, sortField equals
                    // ActivitySortField.ActivityId, and sortAscending is true. With groupByWbs = true, sortField =
                    // ActivityId and sortAscending = true the inner conjunction is true, so the result is
                    // false. Changing any one of the three makes the result true.
                    return (this.groupByWbs && (this.sortField.Equals(global::Da.Shared.ActivitySortField.ActivityId, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer) && this.sortAscending)) == false;
                }
            }

            /// <summary>
            /// The IEquatable overload, which EqualityComparer&lt;T&gt;.Default uses. So dictionary
            /// and set lookups keyed on these options follow this overload, not the comparer one.
            /// </summary>
            public bool Equals(global::Da.Gantt.FilterGroupSortOptions obj)
            {
                if ((object)this == null) return (object)obj == null;
                else if ((object)obj == null) return false;
                else
                {
                    // This overload compares sortField with its own Equals and activeFilters with F#
                    // equivalence-relation equality, not a supplied comparer. It can therefore
                    // disagree with the comparer overload when the comparer has different rules.
                    return this.sortField.Equals(obj.sortField) && (this.sortAscending == obj.sortAscending) && (this.groupByWbs == obj.groupByWbs) && (this.enableFiltering == obj.enableFiltering) && (this.mustMatchAllFilters == obj.mustMatchAllFilters) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Gantt.ReadOnlyHashSet<global::Da.Gantt.BuiltInActivityFilter>>(this.activeFilters, obj.activeFilters);
                }
            }

            /// <summary>
            /// Routes object equality to the IEquatable overload, so the F# equivalence-relation
            /// rules apply here and no supplied comparer is used.
            /// </summary>
            public sealed override bool Equals(object obj) { return this.Equals((obj as global::Da.Gantt.FilterGroupSortOptions)); }
        }

        [global::System.Serializable()]
        [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public partial class ExportError : System.IEquatable<global::Da.Gantt.ExportError>, System.Collections.IStructuralEquatable
        {
            /// <summary>
            /// Case number fixed at construction: 0 CouldNotCreateDirectory, 1
            /// DirectoryOverwriteScanFailed, 2 ScheduleExportFailed, 3 Unknown. Equality, hashing
            /// and every Is property read it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// The only case with data. It is a subclass so it can hold an ExportScheduleError, and
            /// its constructor passes tag 2 to the base.
            /// </summary>
            [global::System.Serializable()]
            [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
            [global::System.Diagnostics.DebuggerTypeProxyAttribute(typeof(global::Da.Gantt.ExportError.ScheduleExportFailedDebugView))]
            [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
            public class ScheduleExportFailed : global::Da.Gantt.ExportError
            {
                /// <summary>
                /// Payload compared by both ExportError.Equals overloads and mixed into the hash
                /// for tag 2.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly global::Drarotro.XerOutput.ExportScheduleError item;

                /// <summary>
                /// Internal, so outside code builds this case through
                /// ExportError.NewScheduleExportFailed.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Da.Gantt.ExportError))]
                internal ScheduleExportFailed(global::Drarotro.XerOutput.ExportScheduleError item) : base(2) { this.item = item; }

                /// <summary>
                /// Read-only access to the payload; the value is fixed once the case is built.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                public global::Drarotro.XerOutput.ExportScheduleError Item { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.item; } }
            }

            /// <summary>
            /// Named by the DebuggerTypeProxy on ScheduleExportFailed, so a debugger shows the
            /// single Item property in place of the raw fields.
            /// </summary>
            [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
            internal class ScheduleExportFailedDebugView
            {
                /// <summary>
                /// The instance being displayed, handed in by the debugger through the constructor.
                /// </summary>
                [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
                internal global::Da.Gantt.ExportError.ScheduleExportFailed _obj;

                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Da.Gantt.ExportError))]
                public ScheduleExportFailedDebugView(global::Da.Gantt.ExportError.ScheduleExportFailed obj) { _obj = obj; }

                /// <summary>
                /// Reads the wrapped instance's item field directly, so the debugger view always
                /// matches the live payload.
                /// </summary>
                [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
                [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
                public global::Drarotro.XerOutput.ExportScheduleError Item { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this._obj.item; } }
            }

            /// <summary>
            /// One shared instance for the data-less case 0. Every read of CouldNotCreateDirectory
            /// returns this same reference.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Gantt.ExportError _unique_CouldNotCreateDirectory = new ExportError(0);

            /// <summary>
            /// Internal base constructor that records the tag. The data-less cases call it once
            /// each, through their static singletons.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Da.Gantt.ExportError))]
            internal ExportError(int _tag) { this._tag = _tag; }

            /// <summary>
            /// Returns the shared instance and allocates nothing, so reference comparison and
            /// Equals agree for this case.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static global::Da.Gantt.ExportError CouldNotCreateDirectory { [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)] [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return global::Da.Gantt.ExportError._unique_CouldNotCreateDirectory; } }

            /// <summary>
            /// Tests the tag, not the reference. It also holds for any other ExportError built with
            /// tag 0.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsCouldNotCreateDirectory { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 0; } }


            /// <summary>
            /// Shared instance for case 1, created once in the static initializer.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Gantt.ExportError _unique_DirectoryOverwriteScanFailed = new ExportError(1);

            /// <summary>
            /// Returns the tag-1 singleton, so repeated reads give the same reference.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static global::Da.Gantt.ExportError DirectoryOverwriteScanFailed { [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)] [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return global::Da.Gantt.ExportError._unique_DirectoryOverwriteScanFailed; } }

            /// <summary>
            /// True exactly when Tag is 1.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsDirectoryOverwriteScanFailed { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 1; } }

            /// <summary>
            /// Each call builds a new ScheduleExportFailed. Two errors with equal payloads are
            /// distinct references but compare equal through Equals.
            /// </summary>
            [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public static global::Da.Gantt.ExportError NewScheduleExportFailed(global::Drarotro.XerOutput.ExportScheduleError item) { return new global::Da.Gantt.ExportError.ScheduleExportFailed(item); }

            /// <summary>
            /// True for tag 2, the only tag whose instances are the ScheduleExportFailed subclass.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsScheduleExportFailed { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 2; } }


            /// <summary>
            /// Shared instance for case 3, the last tag number in this type.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Gantt.ExportError _unique_Unknown = new ExportError(3);

            /// <summary>
            /// Returns the tag-3 singleton.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static global::Da.Gantt.ExportError Unknown { [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)] [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return global::Da.Gantt.ExportError._unique_Unknown; } }

            /// <summary>
            /// True exactly when Tag is 3.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsUnknown { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 3; } }


            /// <summary>
            /// Public view of _tag, so callers can switch on the case number 0 to 3 in place of
            /// testing each Is property.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this._tag; } }

            /// <summary>
            /// Debugger text for the DebuggerDisplay attribute. It uses the F# %+0.8A structured
            /// format on this value.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
            internal object __DebugDisplay() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportError, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportError, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this); }

            /// <summary>
            /// Formats with F# %+A, so the text names the case and, for ScheduleExportFailed, shows
            /// its payload.
            /// </summary>
            public override string ToString() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportError, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportError, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Da.Gantt.ExportError>("%+A")).Invoke(this); }

            /// <summary>
            /// Hash with a supplied comparer. A null receiver hashes to 0, the same as
            /// CouldNotCreateDirectory.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if ((object)this == null) { return 0; }
                else
                {
                    // Data-less cases hash to their tag: CouldNotCreateDirectory gives 0,
                    // DirectoryOverwriteScanFailed 1 and Unknown 3.
                    int tag1 = this._tag;
                    // For tag 2, num is 2, so (2 << 6) + (2 >> 2) = 128 + 0 = 128. A payload hash
                    // h gives -1640531527 + h + 128, which wraps on overflow unless checked
                    // arithmetic is enabled.
                    if (tag1 == 2) { global::Da.Gantt.ExportError.ScheduleExportFailed _ = ((global::Da.Gantt.ExportError.ScheduleExportFailed)this); int num = 2; return -1640531527 + (_.item.GetHashCode(comp) + ((num << 6) + (num >> 2))); }
                    else return this._tag;
                }
            }

            /// <summary>
            /// Uses the F# generic equality comparer, so the payload hashes by structure; this
            /// matches what the IEquatable Equals compares.
            /// </summary>
            public sealed override int GetHashCode() { return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Equality with a supplied comparer: tags first, then the payload only for
            /// ScheduleExportFailed.
            /// </summary>
            public bool Equals(global::Da.Gantt.ExportError obj, System.Collections.IEqualityComparer comp)
            {
                // Both null is equal; a non-null receiver with a null or mistyped argument is
                // unequal.
                if ((object)this == null) return (object)obj == null;
                else if ((object)obj == null) return false;
                else
                {
                    // Reads both tags before any cast, so mismatched cases are rejected without
                    // touching payloads.
                    int tag11 = this._tag;
                    int tag2 = obj._tag;

                    // Equal tags other than 2 mean equal values, because those cases carry no
                    // data. For example, two Unknown values give true.
                    if (tag11 == tag2)
                    {
                        // Tag reads _tag, so this is the same test as tag11 == 2.
                        if (this.Tag == 2)
                        {
                            // Both casts depend on tag 2 belonging to ScheduleExportFailed
                            // instances, which the subclass constructor ensures.
                            global::Da.Gantt.ExportError.ScheduleExportFailed _ = ((global::Da.Gantt.ExportError.ScheduleExportFailed)this);
                            global::Da.Gantt.ExportError.ScheduleExportFailed _2 = ((global::Da.Gantt.ExportError.ScheduleExportFailed)obj);
                            global::Drarotro.XerOutput.ExportScheduleError item = _.item;
                            global::Drarotro.XerOutput.ExportScheduleError item2 = _2.item;
                            // Passes the comparer on to the payload, so nested fields follow the
                            // same equality rules.
                            return item.Equals(item2, comp);
                        }
                        else return true;
                    }
                    else return false;
                }
            }

            /// <summary>
            /// Object entry point for IStructuralEquatable. A non-ExportError argument becomes null
            /// and gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) { return this.Equals(obj as global::Da.Gantt.ExportError, comp); }

            /// <summary>
            /// IEquatable equality, used by EqualityComparer&lt;T&gt;.Default. The steps are the
            /// same as the comparer overload except for how the payload is compared.
            /// </summary>
            public bool Equals(global::Da.Gantt.ExportError obj)
            {
                if ((object)this == null) return (object)obj == null;
                else if ((object)obj == null) return false;
                else
                {
                    int tag1 = this._tag;
                    int tag2 = obj._tag;

                    // Different cases are never equal, for example CouldNotCreateDirectory against
                    // Unknown.
                    if (tag1 == tag2)
                    {
                        // Only tag 2 needs a payload check; every other equal tag returns true at
                        // once.
                        if (this.Tag == 2)
                        {
                            global::Da.Gantt.ExportError.ScheduleExportFailed _ = ((global::Da.Gantt.ExportError.ScheduleExportFailed)this);
                            global::Da.Gantt.ExportError.ScheduleExportFailed _2 = ((global::Da.Gantt.ExportError.ScheduleExportFailed)obj);
                            // Compares payloads with their own Equals, not through a supplied
                            // comparer.
                            return _.item.Equals(_2.item);
                        }
                        else return true;
                    }
                    else return false;
                }
            }

            /// <summary>
            /// Object equality routes to the IEquatable overload.
            /// </summary>
            public sealed override bool Equals(object obj) { return this.Equals(obj as global::Da.Gantt.ExportError); }
        }

        [global::System.Serializable()]
        [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Diagnostics.DebuggerDisplayAttribute("{__DebugDisplay(),nq}")]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
        public sealed class ExportMode : System.IEquatable<global::Da.Gantt.ExportMode>, System.Collections.IStructuralEquatable, System.IComparable<global::Da.Gantt.ExportMode>, System.IComparable, System.Collections.IStructuralComparable
        {
            /// <summary>
            /// 0 for SelectedTimelineNode and 1 for PerPeriodSnapshots. Ordering, hashing and
            /// equality all use only this value.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Internal constructor, used here only by the two static singletons.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(global::Da.Gantt.ExportMode))]
            internal ExportMode(int _tag) { this._tag = _tag; }

            /// <summary>
            /// Returns the tag-0 singleton, so every read yields the same reference.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static global::Da.Gantt.ExportMode SelectedTimelineNode { [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)] [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return global::Da.Gantt.ExportMode._unique_SelectedTimelineNode; } }

            /// <summary>
            /// True when Tag is 0.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsSelectedTimelineNode { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 0; } }

            /// <summary>
            /// Shared tag-0 instance created by the static initializer.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Gantt.ExportMode _unique_SelectedTimelineNode = new ExportMode(0);

            /// <summary>
            /// Returns the tag-1 singleton.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static global::Da.Gantt.ExportMode PerPeriodSnapshots { [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)] [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return global::Da.Gantt.ExportMode._unique_PerPeriodSnapshots; } }

            /// <summary>
            /// Shared tag-1 instance.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Gantt.ExportMode _unique_PerPeriodSnapshots = new ExportMode(1);

            /// <summary>
            /// True when Tag is 1.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsPerPeriodSnapshots { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this.Tag == 1; } }

            /// <summary>
            /// Public case number, 0 or 1 for the shown cases.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag { [global::System.Diagnostics.DebuggerNonUserCodeAttribute()] get { return this._tag; } }

            /// <summary>
            /// Debugger text using the F# %+0.8A format.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Runtime.CompilerServices.SpecialNameAttribute()]
            internal object __DebugDisplay() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportMode, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportMode, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this); }

            /// <summary>
            /// Text built with F# %+A, which gives the case name.
            /// </summary>
            public override string ToString() { return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportMode, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Gantt.ExportMode, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Da.Gantt.ExportMode>("%+A")).Invoke(this); }

            /// <summary>
            /// Orders by tag, so SelectedTimelineNode sorts before PerPeriodSnapshots; 0 against 1
            /// gives -1. A null argument gives 1, so null sorts before any value.
            /// </summary>
            public int CompareTo(global::Da.Gantt.ExportMode obj) { if ((object)this == null) return ((object)obj == null)?0:-1; else return ((object)obj == null)?1:((this._tag == obj._tag)?0:(this._tag - obj._tag)); }

            /// <summary>
            /// Casts the argument directly. A non-ExportMode value throws InvalidCastException, and
            /// null becomes a null ExportMode, giving 1.
            /// </summary>
            public int CompareTo(object obj) { return this.CompareTo((global::Da.Gantt.ExportMode)obj); }

            /// <summary>
            /// Structural comparison. The comparer is ignored because the cases carry no data, so
            /// the result matches CompareTo.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // A hard cast like the overload above, so a wrong type throws here and is not
                // treated as unequal.
                global::Da.Gantt.ExportMode obj2 = (global::Da.Gantt.ExportMode)obj;
                if ((object)this == null) return ((object)obj2 == null)?0:-1;
                else if ((object)obj2 == null) return 1;
                else
                {
                    // Subtracting the tags gives the sign of the order; with tags 0 and 1 it never
                    // overflows.
                    int tag1 = this._tag;
                    int tag2 = obj2._tag;
                    if (tag1 == tag2) { return 0; }
                    else return tag1 - tag2;
                }
            }

            /// <summary>
            /// Hash equals the tag, 0 or 1. A null receiver also hashes to 0.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if ((object)this == null) { return 0; }
                else { return this._tag; }
            }

            /// <summary>
            /// Same value as the comparer overload, since the comparer plays no part.
            /// </summary>
            public sealed override int GetHashCode() { return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); }

            /// <summary>
            /// Equal exactly when the tags match. The comparer is unused because the cases have no
            /// payload.
            /// </summary>
            public bool Equals(global::Da.Gantt.ExportMode obj, System.Collections.IEqualityComparer comp)
            {
                if ((object)this == null) return (object)obj == null;
                else if ((object)obj == null) return false;
                else { return this._tag == obj._tag; }
            }

            /// <summary>
            /// An argument of another type becomes null through the as-cast and so compares unequal
            /// to a non-null receiver.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp) { return (this == null)?obj == null: this.Equals((obj as global::Da.Gantt.ExportMode), comp); }

            /// <summary>
            /// The same tag test without a comparer, used by EqualityComparer&lt;T&gt;.Default.
            /// </summary>
            public bool Equals(global::Da.Gantt.ExportMode obj) { if ((object)this == null) { return (object)obj == null; } else if ((object)obj == null) return false; else { return this._tag == obj._tag; } }

            /// <summary>
            /// Routes object equality to the IEquatable overload.
            /// </summary>
            public sealed override bool Equals(object obj) { return this.Equals((obj as global::Da.Gantt.ExportMode)); }
        }

        [global::System.Serializable()]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
        public partial class ExportVM : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Event source for PropertyChanged. The shown setters call Trigger on it with this as
            /// the sender.
            /// </summary>
            internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
            /// <summary>
            /// Command backing BrowseCommand, which exposes only a getter.
            /// </summary>
            internal global::Da.Gantt.BrowseExportPathCommand browseCommand;
            /// <summary>
            /// Backing value for ExportDirectory; changing it also notifies CanExport.
            /// </summary>
            internal string exportDirectory;
            /// <summary>
            /// Fields from here to exportHalfStep hold view state that no shown accessor reads.
            /// </summary>
            internal int percentComplete;
            internal bool isExporting;
            internal bool autoOpen;
            internal string resultMessage;
            internal bool resultMessageIsError;
            internal string selectedNodeDataDate;
            internal bool isSelectedNodeFromProgress;
            internal int selectedNodePeriodNumber;
            /// <summary>
            /// Chosen export mode, one of the ExportMode cases.
            /// </summary>
            internal global::Da.Gantt.ExportMode exportMode;
            internal bool exportStartOfPeriod;
            internal bool exportHalfStep;
            /// <summary>
            /// Init guard. Every shown accessor calls FailInit while it is below 1, so no property
            /// may be read or set until it reaches 1.
            /// </summary>
            internal int init;

            /// <summary>
            /// Read-only; it checks the init guard like the other accessors, then returns the
            /// stored command.
            /// </summary>
            public global::Da.Gantt.BrowseExportPathCommand BrowseCommand { get { if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit(); return this.browseCommand; } }
            /// <summary>
            /// Getter guarded by init, like every other accessor here.
            /// </summary>
            public string SelectedNodeDataDate { get {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              return this.selectedNodeDataDate;
            }
            // The setter checks init first, so an early write fails before any comparison or
            // notification.
            set {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              // string.Equals compares by ordinal value and accepts null, so setting null over
              // null, or an equal string, raises nothing.
              if (!string.Equals(value, this.selectedNodeDataDate))
              { this.selectedNodeDataDate = value;
                // The event fires after the field is stored, so handlers that read the property
                // see the new value.
                this.ev.Trigger(this, new PropertyChangedEventArgs("SelectedNodeDataDate"));
              }
            } }
            /// <summary>
            /// Getter for the progress flag, guarded by init.
            /// </summary>
            public bool IsSelectedNodeFromProgress { get {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              return this.isSelectedNodeFromProgress;
            }
            // A bool setter that notifies only when the value flips.
            set {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              // Assigning the current value leaves the field as it is and raises no event.
              if (value != this.isSelectedNodeFromProgress)
              { this.isSelectedNodeFromProgress = value;
                this.ev.Trigger(this, new PropertyChangedEventArgs("IsSelectedNodeFromProgress"));
              }
            } }
            /// <summary>
            /// Getter for the period number, guarded by init.
            /// </summary>
            public int SelectedNodePeriodNumber { get {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              return this.selectedNodePeriodNumber;
            }
            // An int setter that notifies only on a real change; writing the same number twice
            // raises one event at most.
            set {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              // Plain int comparison, so zero and negative numbers are stored and notified like
              // any other value.
              if (value != this.selectedNodePeriodNumber)
              { this.selectedNodePeriodNumber = value;
                this.ev.Trigger(this, new PropertyChangedEventArgs("SelectedNodePeriodNumber"));
              }
            } }
            /// <summary>
            /// Getter for the target directory, guarded by init.
            /// </summary>
            public string ExportDirectory { get {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              return this.exportDirectory;
            }
            // The setter compares strings by ordinal value and accepts null, like
            // SelectedNodeDataDate.
            set {
              if(this.init < 1) LanguagePrimitives.IntrinsicFunctions.FailInit();
              if (!string.Equals(value, this.exportDirectory))
              { this.exportDirectory = value;
                this.ev.Trigger(this, new PropertyChangedEventArgs("ExportDirectory"));
                // Raises a second notification named CanExport after ExportDirectory, so bindings
                // on that name re-read whenever the directory changes.
                this.ev.Trigger(this, new PropertyChangedEventArgs("CanExport"));
              }
            } }
        }
    }
}
