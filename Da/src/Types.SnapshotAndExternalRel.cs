/*
 * Defines F# record types for schedule data, along with the equality, hashing and ordering that F#
 * structural comparison and .NET collections call on them. ScheduleSnapshot exposes five values
 * through getters. ExternalRelationshipWithDrivingDate takes its thirteen fields from its
 * constructor. Its Equals, CompareTo and GetHashCode test a few leading fields inline and pass the
 * rest to helper functions on Types, so those helpers and these methods must agree on which fields
 * count and in what order. UnifiedSchedule's equality covers baseDate, network, virtualNetwork,
 * calendars and wbs, and its hash folds in those same five fields.
 */
using System;
using System.Collections;
using Drarotro;

using UtilFs.Collections;

namespace Da
{
    public static partial class Types
    {
        [System.Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed partial class ScheduleSnapshot : System.IEquatable<ScheduleSnapshot>, IStructuralEquatable
        {
            /// <summary>
            /// Backing field for projectId. It is hidden from debugger views, which show the getter
            /// instead. Because it is internal, any code in this assembly can write it, not only a
            /// constructor.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int _projectId;

            /// <summary>
            /// Holds a reference to a ProjectInfoSDA. The getter returns the reference as-is, so
            /// every caller shares the same object.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Types.ProjectInfoSDA _xerProject;

            /// <summary>
            /// Guid is a value type, so the getter hands back a copy of the identifier.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Guid _snapshotId;

            /// <summary>
            /// Stored as a plain int rather than a date type. The getter returns it unchanged, and
            /// this code applies no range check to it.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int _dataDate;

            /// <summary>
            /// FSharpValueOption is a struct, so an absent finish is ValueNone and needs no heap
            /// allocation.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _xerProjectFinish;

            /// <summary>
            /// Only _projectId through _xerProjectFinish are exposed, as record fields 0 to 4. The index gives F#
            /// reflection the field order, so it must stay unique and in sequence.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public int projectId { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _projectId; } }

            /// <summary>
            /// Returned without copying, so changes made through this reference are seen by every
            /// holder of the snapshot.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public Types.ProjectInfoSDA xerProject { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _xerProject; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public Guid snapshotId { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _snapshotId; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public int dataDate { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _dataDate; } }

            /// <summary>
            /// ValueNone means no finish value. Callers should check for ValueSome before reading
            /// the inner int.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> xerProjectFinish { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _xerProjectFinish; } }
        }

        /// <summary>
        /// Thirteen-field record with structural equality, hashing and ordering. The ordering takes
        /// externalProjectId first, compared ordinally, and leaves ties to Types helpers.
        /// </summary>
        [System.Serializable]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
        public sealed class ExternalRelationshipWithDrivingDate : System.IEquatable<ExternalRelationshipWithDrivingDate>, IStructuralEquatable, System.IComparable<ExternalRelationshipWithDrivingDate>, System.IComparable, IStructuralComparable
        {
            /// <summary>
            /// First key of the ordering in both CompareTo overloads. Equals and CompareTo compare
            /// it with ordinal, case-sensitive string routines, which accept null.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string _externalProjectId;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string _externalProjectName;

            /// <summary>
            /// Optional int, unlike the string identifiers around it. Equality treats two ValueNone
            /// values as equal, and ValueNone as different from any ValueSome.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _externalProjectDataDate;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string _externalActId;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal string _externalActName;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _externalActRemStart;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _externalActRemFinish;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _externalActActualStart;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _externalActActualFinish;

            /// <summary>
            /// RelationshipType from the Drarotro namespace. None of the inline Equals or CompareTo
            /// steps test it, so it is left to the helper functions.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Drarotro.RelationshipType _relType;

            /// <summary>
            /// A plain int, so a lag is always present; its calendar, held in the next field, is
            /// optional.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal int _lag;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _lagCalendar;

            /// <summary>
            /// Optional result field. The inline comparisons never read it, so it affects equality
            /// and order only through the helpers.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Microsoft.FSharp.Core.FSharpValueOption<int> _drivingDate;

            /// <summary>
            /// Field index 0 matches the first constructor parameter. The %+A printer in ToString
            /// lists the fields in this index order.
            /// </summary>
            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
            public string externalProjectId { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalProjectId; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
            public string externalProjectName { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalProjectName; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> externalProjectDataDate { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalProjectDataDate; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
            public string externalActId { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActId; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
            public string externalActName { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActName; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> externalActRemStart { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActRemStart; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> externalActRemFinish { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActRemFinish; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> externalActActualStart { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActActualStart; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> externalActActualFinish { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _externalActActualFinish; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
            public Drarotro.RelationshipType relType { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _relType; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
            public int lag { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _lag; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> lagCalendar { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _lagCalendar; } }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
            public Microsoft.FSharp.Core.FSharpValueOption<int> drivingDate { [System.Diagnostics.DebuggerNonUserCodeAttribute]get { return _drivingDate; } }

            /// <summary>
            /// Keeps every field and property of this type from being trimmed away.
            /// Reflection-based code, such as the %+A printer in ToString, reads them at run time.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Types.ExternalRelationshipWithDrivingDate))]
            public ExternalRelationshipWithDrivingDate(string externalProjectId, string externalProjectName, Microsoft.FSharp.Core.FSharpValueOption<int> externalProjectDataDate, string externalActId, string externalActName, Microsoft.FSharp.Core.FSharpValueOption<int> externalActRemStart, Microsoft.FSharp.Core.FSharpValueOption<int> externalActRemFinish, Microsoft.FSharp.Core.FSharpValueOption<int> externalActActualStart, Microsoft.FSharp.Core.FSharpValueOption<int> externalActActualFinish, Drarotro.RelationshipType relType, int lag, Microsoft.FSharp.Core.FSharpValueOption<int> lagCalendar, Microsoft.FSharp.Core.FSharpValueOption<int> drivingDate)
            {
                // Each argument is stored without validation. Null strings and ValueNone options
                // are kept as given, and the string comparisons used later accept null.
                this._externalProjectId = externalProjectId;
                this._externalProjectName = externalProjectName;
                this._externalProjectDataDate = externalProjectDataDate;
                this._externalActId = externalActId;
                this._externalActName = externalActName;
                this._externalActRemStart = externalActRemStart;
                this._externalActRemFinish = externalActRemFinish;
                this._externalActActualStart = externalActActualStart;
                this._externalActActualFinish = externalActActualFinish;
                this._relType = relType;
                this._lag = lag;
                this._lagCalendar = lagCalendar;
                this._drivingDate = drivingDate;
            }

            public override String ToString()
            {
                // Formats the record with F#'s %A structured printer, which reads the fields by
                // reflection. The + flag is part of the format string, and the resulting function
                // is invoked on this instance.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<ExternalRelationshipWithDrivingDate, String>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<ExternalRelationshipWithDrivingDate, String>, Microsoft.FSharp.Core.Unit, String, String, ExternalRelationshipWithDrivingDate>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Typed ordering. A null argument sorts before any instance, which then returns 1.
            /// Otherwise externalProjectId decides first, and ties go to a helper.
            /// </summary>
            public int CompareTo(ExternalRelationshipWithDrivingDate obj)
            {
                if (this == null)
                {
                    return obj == null ? 0 : -1;
                }
                else
                {
                    if (obj == null)
                    {
                        return 1;
                    }
                    else
                    {
                        int result;
                        // CompareOrdinal compares UTF-16 code units, not culture rules. For "B"
                        // against "a", 'B' is 66 and 'a' is 97, so the result is negative, and "B"
                        // sorts first. The value is a difference rather than just -1 or 1, so
                        // callers should test only its sign.
                        result = string.CompareOrdinal(this.externalProjectId, obj.externalProjectId);

                        if (0 != result)
                        {
                            return result;
                        }
                        else
                        {
                            // The two project ids are equal ordinally, so the remaining fields
                            // decide the order inside compareExternalRelationship. That helper
                            // receives both records and null as its third argument.
                            return Da.Types.compareExternalRelationship(this, obj, null);
                        }
                    }
                }
            }

            /// <summary>
            /// A null argument casts to null and yields 1 through the typed overload. A non-null
            /// object of another type makes the cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((Da.Types.ExternalRelationshipWithDrivingDate)obj);
            }

            /// <summary>
            /// Comparer-based ordering used by IStructuralComparable callers. The comparer is
            /// passed on to the helper for the fields after externalProjectId.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // A direct cast, so the same rule holds: null is accepted, and any other type
                // throws.
                var other = (Da.Types.ExternalRelationshipWithDrivingDate)obj;

                if (this == null)
                {
                    return other == null ? 0 : -1;
                }
                else
                {
                    if (other == null)
                    {
                        return 1;
                    }
                    else
                    {
                        int result;
                        result = string.CompareOrdinal(this.externalProjectId, other.externalProjectId);

                        // Only a negative ordinal result returns at this point. A zero or positive
                        // result goes to the helper along with that result value, so the helper
                        // decides the outcome in both cases.
                        if (result < 0)
                        {
                            return result;
                        }
                        else
                        {
                            return Da.Types.compareExternalRelationshipWithComparer(comp, this, other, result, null);
                        }
                    }
                }
            }

            /// <summary>
            /// The whole hash comes from hashExternalRelationship, using the given comparer. Any
            /// field that the equality paths compare must feed into that helper, or equal records
            /// could hash differently.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                else
                {
                    return Da.Types.hashExternalRelationship(comp, this, null);
                }
            }

            /// <summary>
            /// Uses F#'s generic equality comparer, so the plain object hash goes through the same
            /// helper as the structural hash.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The as-cast turns null or an object of another type into null, so both return false
            /// without calling the typed overload.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                var exstVar = obj as ExternalRelationshipWithDrivingDate;

                if (exstVar == null)
                {
                    return false;
                }
                else
                {
                    return this.Equals(exstVar, comp);
                }
            }

            /// <summary>
            /// Comparer-aware equality. The first six fields are tested inline in declaration
            /// order, and a mismatch at any step returns false.
            /// </summary>
            public bool Equals(Da.Types.ExternalRelationshipWithDrivingDate obj, System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null ? true : false;
                }
                else
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else
                    {
                        // The static string.Equals is ordinal and case-sensitive, and it returns
                        // true when both values are null.
                        if (string.Equals(this.externalProjectId, obj.externalProjectId))
                        {
                            if (string.Equals(this.externalProjectName, obj.externalProjectName))
                            {
                                // Value options are compared through Equals(other, comp), so the
                                // comparer also governs the inner int.
                                var thisValue = this.externalProjectDataDate;
                                var otherValue = obj.externalProjectDataDate;

                                if (thisValue.Equals(otherValue, comp))
                                {
                                    if (string.Equals(this.externalActId, obj.externalActId))
                                    {
                                        if (string.Equals(this.externalActName, obj.externalActName))
                                        {
                                            // The two locals are reused for the next optional
                                            // field, externalActRemStart.
                                            thisValue = this.externalActRemStart;
                                            otherValue = obj.externalActRemStart;
                                            if (thisValue.Equals(otherValue, comp))
                                            {
                                                // Fields from externalActRemFinish onward are not
                                                // tested here and are left to this helper. The null
                                                // argument matches the call pattern of the other
                                                // helpers.
                                                return Da.Types.equalsExternalRelationshipTailWithComparer(this, obj, comp, null);
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            /// <summary>
            /// Unlike the comparer overload, this one tests inline only up to
            /// externalProjectDataDate and leaves every later field to
            /// equalsExternalRelationshipTail. If the field order changes, both overloads and both
            /// tail helpers have to change together.
            /// </summary>
            public bool Equals(ExternalRelationshipWithDrivingDate obj)
            {
                if (this == null)
                {
                    return obj == null ? true : false;
                }
                else
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else
                    {
                        if (string.Equals(this.externalProjectId, obj.externalProjectId))
                        {
                            if (string.Equals(this.externalProjectName, obj.externalProjectName))
                            {
                                // F# generic equality with equivalence-relation semantics. For
                                // these int options, ValueNone equals ValueNone, ValueSome 3
                                // equals ValueSome 3, and ValueSome 3 differs from ValueNone.
                                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this.externalProjectDataDate, obj.externalProjectDataDate))
                                {
                                    return Da.Types.equalsExternalRelationshipTail(this, obj, null);
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            /// <summary>
            /// Objects of another type, and null, give false. Anything else uses the typed Equals,
            /// which keeps this override consistent with IEquatable.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var exstVar = obj as ExternalRelationshipWithDrivingDate;

                if (exstVar == null)
                {
                    return false;
                }
                else
                {
                    return this.Equals(exstVar);
                }
            }
        }

        public sealed partial class UnifiedSchedule<TProcessedCalendar> : System.IEquatable<UnifiedSchedule<TProcessedCalendar>>, IStructuralEquatable
        {
            /// <summary>
            /// Structural hash over the same five fields that Equals compares. The comparer is
            /// handed to each nested hash, so nested values hash by the same rules used to test
            /// them for equality.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                else
                {
                    int num = 0;
                    // Field hashes are combined in the reverse of the order Equals tests them, wbs
                    // first and baseDate last. Every field Equals compares is hashed, so equal
                    // schedules get equal hashes; keep the two lists in step when adding a field.
                    // Each step adds the constant, the field hash and shifted copies of the
                    // running value. Starting from 0 with a wbs hash of 5, both shifts give 0 and
                    // num becomes -1640531527 + 5 = -1640531522; the next step mixes in (num << 6)
                    // + (num >> 2), where >> keeps the sign of a negative num. This relies on
                    // unchecked int arithmetic: with overflow checking turned on, these sums would
                    // throw.
                    num = -1640531527 + (this.wbs.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.calendars.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.virtualNetwork.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    num = -1640531527 + (this.network.GetHashCode(comp) + ((num << 6) + (num >> 2)));
                    // baseDate is a DateTime, which has no GetHashCode(comparer) overload, so it goes
                    // through F#'s generic hash with the comparer instead.
                    num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this.baseDate) + ((num << 6) + (num >> 2)));
                    return num;
                }
            }

            /// <summary>
            /// The plain override uses F#'s generic equality comparer, so Dictionary and HashSet
            /// keys get the same value as the structural hash.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Comparer-aware equality. The comparer reaches network, virtualNetwork, calendars and
            /// wbs but not baseDate, which is always compared with DateTime.Equals.
            /// </summary>
            public bool Equals(Da.Types.UnifiedSchedule<TProcessedCalendar> obj, System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null ? true : false;
                }
                else
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else
                    {
                        // DateTime.Equals compares ticks only, so two baseDate values with the same
                        // ticks but a different Kind count as equal here. DateTime's hash also
                        // ignores Kind, which keeps it consistent with GetHashCode.
                        if (System.DateTime.Equals(this.baseDate, obj.baseDate))
                        {
                            var thisNetwork = this.network;
                            var otherNetwork = obj.network;

                            // network, virtualNetwork, calendars and wbs are dereferenced directly here and in
                            // GetHashCode, so each must be non-null on this instance. The comparer
                            // is passed down so nested values follow the same equality rules. The
                            // first mismatch returns false without testing later fields.
                            if (thisNetwork.Equals(otherNetwork, comp))
                            {
                                var thisVirtualNetwork = this.virtualNetwork;
                                var otherVirtualNetwork = obj.virtualNetwork;
                                if (thisVirtualNetwork.Equals(otherVirtualNetwork, comp))
                                {
                                    var thisCalendars = this.calendars;
                                    var otherCalendars = obj.calendars;

                                    if (thisCalendars.Equals(otherCalendars, comp))
                                    {
                                        var thisWbs = this.wbs;
                                        var otherWbs = obj.wbs;
                                        // wbs is the last field tested, so its result is the
                                        // result of the whole comparison.
                                        return thisWbs.Equals(otherWbs, comp);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            /// <summary>
            /// Null, or an object that is not a UnifiedSchedule with the same TProcessedCalendar
            /// argument, fails the as-cast and gives false.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                var exstVar = obj as UnifiedSchedule<TProcessedCalendar>;

                if (exstVar == null)
                {
                    return false;
                }
                else
                {
                    return this.Equals(exstVar, comp);
                }
            }

            /// <summary>
            /// Same field order as the comparer overload, but each nested field uses its own
            /// single-argument Equals instead of receiving a comparer.
            /// </summary>
            public bool Equals(UnifiedSchedule<TProcessedCalendar> obj)
            {
                if (this == null)
                {
                    return obj == null ? true : false;
                }
                else
                {
                    if (obj == null)
                    {
                        return false;
                    }
                    else
                    {
                        // baseDate is compared by ticks, as in the comparer overload, before any
                        // nested field is touched.
                        if (System.DateTime.Equals(this.baseDate, obj.baseDate))
                        {
                            // network must be non-null on this instance, because it is called
                            // directly; a null here would throw rather than return false.
                            if (this.network.Equals(obj.network))
                            {
                                if (this.virtualNetwork.Equals(obj.virtualNetwork))
                                {
                                    if (this.calendars.Equals(obj.calendars))
                                    {
                                        // Reached only after baseDate, network, virtualNetwork and
                                        // calendars all match.
                                        return this.wbs.Equals(obj.wbs);
                                    }
                                    else
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            /// <summary>
            /// The object override defers to the typed Equals after an as-cast. Null and objects of
            /// other types give false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var exstVar = obj as UnifiedSchedule<TProcessedCalendar>;

                if (exstVar == null)
                {
                    return false;
                }
                else
                {
                    return this.Equals(exstVar);
                }
            }
        }
    }
}
