/*
 * Declares the data types for project and calendar information: ProjectInfoSDA holds per-project
 * details kept beside a Drarotro ProjectInfo, UnifiedCalendarType is a four-case tag, and
 * UnifiedCalendarVersion and UnifiedCalendar describe calendars merged from Drarotro files. A
 * UnifiedCalendar's versions hold the processedId values of its UnifiedCalendarVersion entries.
 * Each type pairs a comparer-taking Equals and GetHashCode for IStructuralEquatable with a plain
 * IEquatable Equals, and its object overrides type-test and forward to those. The parameterless
 * GetHashCode forwards to the comparer overload with the F# generic equality comparer, and
 * ToString renders through the F# %+A printf format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Drarotro;
using UtilFs.Collections;
using static Da.BasicFunctions;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using String = System.String;

namespace Da
{
    /// <summary>This module defines the types needed for facilities that are general purpose and must necessarily be
    /// defined in a root producer project in the dependency graph.</summary>
    public static partial class Types
    {
        /// <summary>The extra info needed for SDP that is not found in a Drarotro "ProjectInfo" object.</summary>
        public sealed partial class ProjectInfoSDA : IEquatable<ProjectInfoSDA>, IStructuralEquatable
        {
            /// <summary>
            /// Keeps every field and property of this type from being trimmed whenever this
            /// constructor is kept, so reflection-based readers such as the %A printer used by
            /// ToString can still find them. Arguments are stored as given with no checks, so null
            /// strings, encoding or dictionary are accepted and later compared as null;
            /// allFileProjects is kept as the same dictionary reference, not a copy.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
                               | DynamicallyAccessedMemberTypes.PublicProperties
                               | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ProjectInfoSDA))]
            public ProjectInfoSDA(int xerId, string containingFile, System.Text.Encoding fileEncoding, string projectId
                                  , string projectName, FSharpValueOption<int> rootWbsXerId, DateTime dataDate
                                  , FSharpValueOption<DateTime> rawDataDate, FSharpValueOption<DateTime> plannedStart
                                  , FSharpValueOption<DateTime> currentFinish, FSharpValueOption<DateTime> mustFinishBy
                                  , FSharpValueOption<int> defaultCalendarXerId, CriticalPathType criticalPathType
                                  , bool isExternalStub, bool isInMergeMode
                                  , Dictionary<int, ProjectInfo> allFileProjects)
            {
                this._XerId = xerId;
                this._ContainingFile = containingFile;
                this._FileEncoding = fileEncoding;
                this._ProjectId = projectId;
                this._ProjectName = projectName;
                this._RootWbsXerId = rootWbsXerId;
                this._DataDate = dataDate;
                this._RawDataDate = rawDataDate;
                this._PlannedStart = plannedStart;
                this._CurrentFinish = currentFinish;
                this._MustFinishBy = mustFinishBy;
                this._DefaultCalendarXerId = defaultCalendarXerId;
                this._CriticalPathType = criticalPathType;
                this._IsExternalStub = isExternalStub;
                this._IsInMergeMode = isInMergeMode;
                this._AllFileProjects = allFileProjects;
            }

            public override string ToString()
            {
                // PrintFormatToString turns the %+A format into a function, which is then invoked
                // on this instance; the format object is rebuilt on every call, and the
                // interpolated string only wraps the printed result.
                return
                    $"{PrintFormatToString(new PrintfFormat<FSharpFunc<ProjectInfoSDA,string>,Unit,string,string,ProjectInfoSDA>("%+A")).Invoke(this)}";
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // Hashing is delegated to StructuralHash with the caller's comparer; instances
                // equal under Equals(obj, comp) must hash alike, so a field added to the equality
                // chain below has to reach this hash as well.
                return !(this is null) ? StructuralHash(comp, this) : 0;
            }

            /// <summary>
            /// Hash-based collections that use the default comparer get the same structural path as
            /// F# code, because GenericEqualityComparer is passed to the comparer overload.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(ProjectInfoSDA obj, IEqualityComparer comp)
            {
                // When this is null, the result is true only if obj is also null.
                if (this is null)
                    return !(obj is { });

                // Compares all sixteen fields in constructor order and stops at the first
                // mismatch. Strings use ordinal string.Equals, and DateTime == compares ticks
                // only, so two DataDate values with equal ticks but different Kind match. The
                // option, encoding and dictionary fields go through the supplied comparer, so a
                // custom IEqualityComparer changes only how those compare.
                if (!(obj is null))
                    return _XerId == obj.XerId
                           && string.Equals(_ContainingFile, obj.ContainingFile)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _FileEncoding, obj.FileEncoding)
                           && string.Equals(_ProjectId, obj.ProjectId)
                           && string.Equals(_ProjectName, obj.ProjectName)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _RootWbsXerId, obj.RootWbsXerId)
                           && _DataDate == obj.DataDate
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _RawDataDate, obj.RawDataDate)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _PlannedStart, obj.PlannedStart)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _CurrentFinish, obj.CurrentFinish)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _MustFinishBy, obj.MustFinishBy)
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _DefaultCalendarXerId,
                                                                                obj.DefaultCalendarXerId)
                           && _CriticalPathType.Equals(obj.CriticalPathType)
                           && _IsExternalStub == obj.IsExternalStub
                           && _IsInMergeMode == obj.IsInMergeMode
                           && HashCompare.GenericEqualityWithComparerIntrinsic(comp, _AllFileProjects, obj.AllFileProjects);

                // Reached only when this is non-null and obj is null.
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // A null or non-ProjectInfoSDA argument fails the pattern and gives false without
                // reaching the typed overload.
                return obj is ProjectInfoSDA objProjInfoSda && Equals(objProjInfoSda, comp);
            }

            public bool Equals(ProjectInfoSDA obj)
            {
                if (this is null)
                    return !(obj is { });

                // Same field order as the comparer overload, but the non-primitive fields use the
                // F# ER equality form, which F# uses for IEquatable so that the relation stays
                // reflexive; no comparer is consulted here.
                return !(obj is null) && _XerId == obj.XerId
                                      && string.Equals(_ContainingFile, obj.ContainingFile)
                                      && HashCompare.GenericEqualityERIntrinsic(_FileEncoding, obj.FileEncoding)
                                      && string.Equals(_ProjectId, obj.ProjectId)
                                      && string.Equals(_ProjectName, obj.ProjectName)
                                      && HashCompare.GenericEqualityERIntrinsic(_RootWbsXerId, obj.RootWbsXerId)
                                      && _DataDate == obj.DataDate
                                      && HashCompare.GenericEqualityERIntrinsic(_RawDataDate, obj.RawDataDate)
                                      && HashCompare.GenericEqualityERIntrinsic(_PlannedStart, obj.PlannedStart)
                                      && HashCompare.GenericEqualityERIntrinsic(_CurrentFinish, obj.CurrentFinish)
                                      && HashCompare.GenericEqualityERIntrinsic(_MustFinishBy, obj.MustFinishBy)
                                      && HashCompare.GenericEqualityERIntrinsic(_DefaultCalendarXerId,
                                                                                obj.DefaultCalendarXerId)
                                      && _CriticalPathType.Equals(obj.CriticalPathType)
                                      && _IsExternalStub == obj.IsExternalStub
                                      && _IsInMergeMode == obj.IsInMergeMode
                                      && HashCompare.GenericEqualityERIntrinsic(_AllFileProjects,
                                                                                obj.AllFileProjects);
            }

            public sealed override bool Equals(object obj)
            {
                // Object equality goes by value through the typed overload, which pairs with the
                // sealed GetHashCode so dictionaries and sets keyed on ProjectInfoSDA agree.
                return obj is ProjectInfoSDA objProjInfoSda && Equals(objProjInfoSda);
            }
        }

        /// <summary>Indicates the type of calendar that a calendar is merged into in SDA.</summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto, Pack = 0)]
        public sealed class UnifiedCalendarType : IEquatable<UnifiedCalendarType>,
                                                  IStructuralEquatable,
                                                  IComparable<UnifiedCalendarType>,
                                                  IComparable,
                                                  IStructuralComparable
        {
            /// <summary>
            /// Tag number 0 Internal, 1 Base, 2 Project, 3 Resource, set once by the constructor;
            /// ordering, hashing and equality all read only this number.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// Returns the shared static instance, so ordinary uses of Internal refer to one
            /// object; equality still compares tags, so another instance built with tag 0 is equal
            /// too.
            /// </summary>
            public static UnifiedCalendarType Internal => _unique_Internal;

            public bool IsInternal
            {
                // Tests the tag rather than the reference, so it holds for any instance carrying
                // tag 0.
                [DebuggerNonUserCode]
                get => Tag == 0;
            }

            public static UnifiedCalendarType Base => _unique_Base;

            public bool IsBase
            {
                [DebuggerNonUserCode]
                get => Tag == 1;
            }

            public static UnifiedCalendarType Project => _unique_Project;

            public bool IsProject
            {
                [DebuggerNonUserCode]
                get => Tag == 2;
            }

            public static UnifiedCalendarType Resource => _unique_Resource;

            public bool IsResource
            {
                [DebuggerNonUserCode]
                get => Tag == 3;
            }

            /// <summary>
            /// Exposes the raw tag, which is the value the Is properties test and CompareTo
            /// subtracts.
            /// </summary>
            public int Tag
            {
                [DebuggerNonUserCode]
                get => _tag;
            }

            // For unique members.
            internal static readonly UnifiedCalendarType _unique_Internal = new UnifiedCalendarType(0);

            // For unique members.
            internal static readonly UnifiedCalendarType _unique_Base = new UnifiedCalendarType(1);

            // For unique members.
            internal static readonly UnifiedCalendarType _unique_Project = new UnifiedCalendarType(2);

            // For unique members.
            internal static readonly UnifiedCalendarType _unique_Resource = new UnifiedCalendarType(3);

            /// <summary>
            /// Internal, so outside this assembly only the four static instances exist; an instance
            /// built here with a tag outside 0 to 3 would match none of the Is properties.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
                               | DynamicallyAccessedMemberTypes.PublicNestedTypes
                               | DynamicallyAccessedMemberTypes.NonPublicNestedTypes
                               | DynamicallyAccessedMemberTypes.PublicProperties
                               | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedCalendarType))]
            [DebuggerNonUserCode]
            internal UnifiedCalendarType(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>Debugging text for this type's printf %A specifier.</summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay() => $"{PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedCalendarType,string>,Unit,string,string,string>("%+0.8A")).Invoke(this)}";

            /// <summary>
            /// Renders through the F# %+A printer; the debugger uses __DebugDisplay instead, and
            /// the nq in the DebuggerDisplay attribute shows its text without quotes.
            /// </summary>
            public override string ToString() => $"{PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedCalendarType,string>,Unit,string,string,UnifiedCalendarType>("%+A")).Invoke(this)}";
            
            /// <summary>
            /// Orders by tag difference, so Internal &lt; Base &lt; Project &lt; Resource; for
            /// example Base against Resource gives 1 - 3 = -2. A non-null instance compared with
            /// null gives 1, and two nulls give 0.
            /// </summary>
            public int CompareTo(UnifiedCalendarType obj) => !(this is null) ? !(obj is null) ? _tag - obj._tag : 1 : !(obj is null) ? -1 : 0;

            public int CompareTo(object obj)
            {
                // The cast throws InvalidCastException for an argument of any other type, while a
                // null argument casts to null and takes the null branch of the typed overload.
                return CompareTo((UnifiedCalendarType)(obj));
            }
            
            public int CompareTo(object obj, IComparer comp)
            {
                // The comparer is not used, since the tags are plain integers and the result is
                // again the tag difference.
                var objTypUnifCal = (UnifiedCalendarType)obj;
                
                return this is null ? obj is null ? 0 : -1
                       : (UnifiedCalendarType)obj is null ? 1 : _tag - objTypUnifCal._tag;
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // The hash is the tag itself, so Project hashes to 2; this stays consistent with
                // the tag-based Equals below.
                return !(this is null) ? _tag : 0;
            }
            
            /// <summary>
            /// The comparer argument is ignored by the overload, so every comparer yields the tag.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(UnifiedCalendarType obj, IEqualityComparer comp)
            {
                // Two instances are equal when their tags match, whichever objects they are; null
                // equals only null.
                return !(this is null) ? !(obj is null) && _tag == obj._tag : obj is null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // A boxed argument of another type gives false, not an exception, unlike
                // CompareTo(object).
                return obj is UnifiedCalendarType objUnifCalTyp && Equals(objUnifCalTyp, comp);
            }

            public bool Equals(UnifiedCalendarType obj)
            {
                // Same tag test as the comparer overload.
                return !(this is null) ? !(obj is null) && _tag == obj._tag : obj is null;
            }

            public sealed override bool Equals(object obj)
            {
                // Forwards to the typed Equals after a type test, keeping object equality
                // tag-based.
                return obj is UnifiedCalendarType objUnifCalTyp && Equals(objUnifCalTyp);
            }
        }

        /// <summary>Information about a specific version of a Drarotro calendar merge into SDA.</summary>
        [Serializable]
        public sealed partial class UnifiedCalendarVersion : IEquatable<UnifiedCalendarVersion>, IStructuralEquatable
        {
            /// <summary>The ID of this version entry.</summary>
            [DebuggerNonUserCode]
            public int id { get; }

            /// <summary>The Drarotro ID of this calendar version.</summary>
            [DebuggerNonUserCode]
            public int calId { get; }

            /// <summary>The processed ID of this calendar version. This ID cannot be equal to zero.</summary>
            [DebuggerNonUserCode]
            public int processedId { get; }

            /// <summary>The name of this calendar version, as Drarotro's "system calendar version name" field
            /// would see it.</summary>
            [DebuggerNonUserCode]
            public string verName { get; }

            /// <summary>The name of this calendar version, as Drarotro gave it.</summary>
            [DebuggerNonUserCode]
            public string calName { get; }

            /// <summary>The method for converting times in days to times in different units in the Drarotro file that
            /// this calendar comes from.</summary>
            /// 
            /// <remarks>There are no conversion factors defined for any special calendar, due to the fact that those
            /// calendars are missing definition data.</remarks>
            [DebuggerNonUserCode]
            public TimeConversionFactors conversionFactors { get; }

            /// <summary>The id of the first <see cref="project"/> created from the version that this calendar is to
            /// be based.</summary>
            [DebuggerNonUserCode]
            public int firstProject { get; }

            /// <summary>
            /// Keeps the members available to reflection, as in ProjectInfoSDA. processedId is
            /// documented as never zero, but it is stored without a check, so callers must keep
            /// that rule.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
                               | DynamicallyAccessedMemberTypes.PublicProperties
                               | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedCalendarVersion))]
            public UnifiedCalendarVersion(int id, int calId, int processedId, string verName, string calName
                                          , TimeConversionFactors conversionFactors, int firstProject)
            {
                // Each value goes into a get-only property, so an instance cannot change after
                // construction.
                this.id = id;
                this.calId = calId;
                this.processedId = processedId;
                this.verName = verName;
                this.calName = calName;
                this.conversionFactors = conversionFactors;
                this.firstProject = firstProject;
            }

            /// <summary>Gets the text rendering of this type instance.</summary>
            public override string ToString() => $"{PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedCalendarVersion,string>,Unit,string,string,UnifiedCalendarVersion>("%+A")).Invoke(this)}";
            
            /// <summary>Gets the hash code for this type instance for the given equality comparer.</summary>
            public int GetHashCode(IEqualityComparer comp) => !(this is null) ? StructuralHash(comp, this) : 0;
            
            /// <summary>
            /// The comparer overload hashes through StructuralHash; this form feeds it the F#
            /// generic equality comparer.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            
            /// <summary>Whether or not this is equal to the given object instance for the given equality comparer.
            /// </summary>
            public bool Equals(UnifiedCalendarVersion obj, IEqualityComparer comp)
            {
                // Compares all seven properties. conversionFactors receives comp, so its nested
                // comparison follows the same comparer, while both names use ordinal String.Equals
                // whatever comp is; null equals only null.
                return !(this is null) ? !(obj is null) && id == obj.id && calId == obj.calId
                                         && processedId == obj.processedId && String.Equals(verName, obj.verName)
                                         && String.Equals(calName, obj.calName)
                                         && conversionFactors.Equals(obj.conversionFactors, comp)
                                         && firstProject == obj.firstProject
                       : obj is null;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // Type-tests the boxed argument, so other types and null give false.
                return obj is UnifiedCalendarVersion objUnifCalVers && Equals(objUnifCalVers, comp);
            }

            /// <summary>Whether or not this is equal to the given object instance.</summary>
            public bool Equals(UnifiedCalendarVersion obj)
            {
                // Same seven properties as the comparer overload, but conversionFactors uses its
                // own plain Equals.
                return !(this is null) ? !(obj is null) && id == obj.id && calId == obj.calId && processedId == obj.processedId
                                         && string.Equals(verName, obj.verName) && String.Equals(calName, obj.calName)
                                         && conversionFactors.Equals(obj.conversionFactors) && firstProject == obj.firstProject
                       : obj is null;
            }

            public sealed override bool Equals(object obj)
            {
                // Object equality forwards to the typed overload, matching the sealed GetHashCode.
                return obj is UnifiedCalendarVersion objUnifCalVers && Equals(objUnifCalVers);
            }
        }

        /// <summary>Information about a drarotro calendar name that is the same for every calendar with this name.
        /// </summary>
        /// 
        /// <remarks>Note that external calendars are considered to be "base" calendars.</remarks>
        [Serializable]
        public sealed partial class UnifiedCalendar : IEquatable<UnifiedCalendar>, IStructuralEquatable
        {
            /// <summary>The id of this calendar.</summary>
            [DebuggerNonUserCode]
            public int id { get; }

            /// <summary>The purpose of this calendar, as stated by Drarotro.</summary>
            [DebuggerNonUserCode]
            public UnifiedCalendarType calType { get; }

            /// <summary>The name of this calendar, as Drarotro called it.</summary>
            [DebuggerNonUserCode]
            public String name { get; }

            /// <summary>Whether or not this calendar was found to have a name that was numerically equal to another
            /// calendar of another type in the same project(s).</summary>
            /// 
            /// <remarks>This causes extra attention to be placed on packager configuration for this calendar.
            /// </remarks>
            [DebuggerNonUserCode]
            public bool sharesNameWithOtherCalType { get; }

            /// <summary>All processed ID's that correspond to versions of this calendar. ID's are in the
            /// <see cref="project"/>.</summary>
            [DebuggerNonUserCode]
            public TypedIndexArray<int> versions { get; }

            /// <summary>
            /// Keeps the members available to reflection, as in the other types. versions is stored
            /// as passed, not copied.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
                               | DynamicallyAccessedMemberTypes.PublicProperties
                               | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(UnifiedCalendar))]
            public UnifiedCalendar(int id, UnifiedCalendarType calType, String name, bool sharesNameWithOtherCalType
                                   , TypedIndexArray<int> versions)
            {
                // All five values go into get-only properties, so the calendar cannot change after
                // construction.
                this.id = id;
                this.calType = calType;
                this.name = name;
                this.sharesNameWithOtherCalType = sharesNameWithOtherCalType;
                this.versions = versions;
            }

            /// <summary>Gets the text rendering of this type instance.</summary>
            public override string ToString() => $"{PrintFormatToString(new PrintfFormat<FSharpFunc<UnifiedCalendar,string>,Unit,string,string,UnifiedCalendar>("%+A")).Invoke(this)}";

            /// <summary>Gets the hash code for this type instance for the given equality comparer.</summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                // A null this hashes to 0, like the other types here.
                if (!(this is null))
                {
                    // unchecked lets the shifts and additions wrap on overflow instead of throwing
                    // when the assembly is built with overflow checking.
                    unchecked
                    {
                        // The running value starts at 0 and folds in the fields from last declared
                        // to first.
                        var hashed = 0;
                        // Each step adds the field hash and the running value shifted left 6 plus
                        // shifted right 2, then adds the constant; with hashed at 0 this first
                        // step yields -1640531527 plus the hash of versions, and versions is
                        // hashed through comp.
                        hashed = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic(comp, this.versions)
                                                + ((hashed << 6) + (hashed >> 2)));
                        // The bool contributes 1 or 0.
                        hashed = -1640531527 + ((this.sharesNameWithOtherCalType ? 1 : 0)
                                                + ((hashed << 6) + (hashed >> 2)));
                        // The name uses string.GetHashCode, which ignores comp and is randomized
                        // per process on .NET Core, so this hash must not be stored or compared
                        // across runs.
                        hashed = -1640531527 + ((!(this.name is null) ? this.name.GetHashCode() : 0)
                                                + ((hashed << 6) + (hashed >> 2)));
                        // calType contributes its tag, such as 3 for Resource.
                        hashed = -1640531527 + (this.calType.GetHashCode(comp) + ((hashed << 6) + (hashed >> 2)));
                        // id goes in last and passes through only one mixing step; reordering
                        // these lines changes every hash value, though equal calendars still hash
                        // alike.
                        hashed = -1640531527 + (this.id + ((hashed << 6) + (hashed >> 2)));
                        return hashed;
                    }
                }

                return 0;
            }
            
            /// <summary>
            /// Passes the F# generic equality comparer, which reaches only the versions hash, since
            /// every other field here ignores comp.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
    }
}
