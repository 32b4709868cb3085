/*
 * Holds the per-item output arrays of a scheduling analysis and defines small value types stored
 * in or used with them. The first is a forward-pass status that packs two states into one byte.
 * The second is an activity row record with field-by-field ordering and hashing. The third is a
 * two-case commit mode served as shared instances. Each value type implements the structural
 * equality and comparison interfaces, so F# generic comparers can order and hash it, and its
 * Equals, CompareTo and GetHashCode read the same fields so equal values hash alike. The outputs
 * class exposes its arrays as get-only properties, so callers can change array contents but cannot
 * swap an array outside a constructor.
 */
using global::System;
using System.Collections;
using global::System.Collections;
using System.Collections.Generic;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UtilFs;
using UtilFs.Collections;
namespace Da.Arrows;

public static partial class Core{
    [Serializable]
    public partial class BasicAnalysisSchedulingOutputs{
        internal IBasicAnalysisPool pool;
        /// <summary>
        /// The only settable member here; every array property below is get-only.
        /// </summary>
        public int projectFinish { get; set;  }
        public TypedIndexArray<int> logicalStarts { get; } 
        public TypedIndexArray<int> remEarlyStarts { get;  }
        public TypedIndexArray<int> remEarlyFinishes { get;  }
        public TypedIndexArray<int> remDurations { get;  }
        public TypedIndexArray<int> actualStarts { get;  }
        public TypedIndexArray<int> actualFinishes { get;  }
        public TypedIndexArray<ScheduledActivitySegments> activitySegments { get;  }
        public TypedIndexArray<RelDrivingStatusForwardPass> relDrivingStatesForwardPass { get;  }
        public TypedIndexArray<int> relCandidateStartDates { get;  }
        /// <summary>
        /// A growable list rather than an indexed array, so its length is not tied to the arrays
        /// above; its tuple fields are unnamed and readers depend on their position.
        /// </summary>
        public List<(int, int, int, int, bool)> relStartDrivingDateBuffer { get;  }
        public  TypedIndexArray<ScheduleProgressArrow> actArrows { get; }
        public TypedIndexArray<ScheduleProgressArrow> relArrows { get; }
        
        public TypedIndexArray<RelDrivingStatusBackwardPass> relDrivingStatusesBackwardPass { get;  }            
        public TypedIndexArray<ActLongestPathStatus> actLongestPathStatuses { get; }
        
        public TypedIndexArray<bool> backwardPassDrivesTarget { get; }
        
        public TypedIndexArray<bool> backwardPassInDirectMode { get; } 
        
        public TypedIndexArray<bool> backwardPassOutput { get; } 
    }
    
    [Serializable]
    public readonly struct RelDrivingStatusForwardPass : IEquatable<RelDrivingStatusForwardPass>,
        IStructuralEquatable, IComparable<RelDrivingStatusForwardPass>, IComparable, IStructuralComparable
    {
        public readonly byte _byte { get;  }

        public RelDrivingStatusForwardPass(RelDrivingStateForwardPass logicalStartState, 
            RelDrivingStateForwardPass candidateStartState)
        {
            // Packs the logical state into the upper four bits and the candidate state into the
            // lower four. For example, logical 2 and candidate 3 give (2 << 4) | 3 = 35. Both
            // states must lie in 0–15: a larger candidate value spills into the logical bits, and
            // a larger logical value is cut off by the byte cast.
            _byte = (byte)((int)logicalStartState << 4 | (int)candidateStartState);
        }

        /// <summary>
        /// Shifting right by four recovers the upper nibble, so 35 &gt;&gt; 4 = 2.
        /// </summary>
        public RelDrivingStateForwardPass LogicalStartState =>
            (RelDrivingStateForwardPass)(_byte >> 4);
        
        /// <summary>
        /// Masking with 15 keeps only the lower nibble, so 35 &amp; 15 = 3.
        /// </summary>
        public RelDrivingStateForwardPass CandidateStartState =>
            (RelDrivingStateForwardPass)(_byte & 0b00001111);

        /// <summary>
        /// Orders by the whole byte, so values sort first by logical state and then by candidate
        /// state. The bytes widen to int before subtracting, and Math.Sign reduces the difference
        /// to -1, 0 or 1.
        /// </summary>
        public int CompareTo(RelDrivingStatusForwardPass obj) => Math.Sign(_byte - obj._byte);

        /// <summary>
        /// The cast throws on null or on a boxed value of another type instead of returning an
        /// order.
        /// </summary>
        public int CompareTo(object? obj) => CompareTo((RelDrivingStatusForwardPass)obj!);

        /// <summary>
        /// The comparer is ignored because the single byte field has only one sensible ordering.
        /// </summary>
        public int CompareTo(object? obj, IComparer comp) => CompareTo((RelDrivingStatusForwardPass)obj!);

        /// <summary>
        /// Adds the byte to a fixed offset, so each of the 256 possible bytes gets a distinct hash.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) => -1640531527 + _byte;

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// As in the hash, the comparer is not consulted; two statuses are equal exactly when their
        /// packed bytes match.
        /// </summary>
        public bool Equals(RelDrivingStatusForwardPass obj, IEqualityComparer comp) => _byte == obj._byte;

        public bool Equals(object? obj, IEqualityComparer comp) =>
            obj is RelDrivingStatusForwardPass other && _byte == other._byte;

        public bool Equals(RelDrivingStatusForwardPass obj) => _byte == obj._byte;

        public override bool Equals(object? obj) =>
            obj is RelDrivingStatusForwardPass other && _byte == other._byte;
    }
    
    
    public readonly partial struct ActivityRowDetailInfo : IEquatable<ActivityRowDetailInfo>,
        IStructuralEquatable, IComparable<ActivityRowDetailInfo>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Keeps every field and property of this struct from being trimmed, since the %+A
        /// formatting in ToString reads them by reflection.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
            | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(ActivityRowDetailInfo))]
        public ActivityRowDetailInfo(
            int actId, 
            int prevInstanceRow,
            int predRow,
            int predRel,
            int succRow,
            int succRel,
            int arrowOffset,
            int numArrows,
            UniquenessToPath uniqueness)
        {
            _actId = actId;
            _prevInstanceRow = prevInstanceRow;
            _predRow = predRow;
            _predRel = predRel;
            _succRow = succRow;
            _succRel = succRel;
            _arrowOffset = arrowOffset;
            _numArrows = numArrows;
            _uniqueness = uniqueness;
        }

        /// <summary>
        /// Formats with F# structured printing, which writes each field with its name.
        /// </summary>
        public override string ToString() { return 
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ActivityRowDetailInfo, string>>(
                new PrintfFormat<FSharpFunc<ActivityRowDetailInfo, string>, Unit, string, string, ActivityRowDetailInfo>("%+A")).Invoke(this);}

        /// <summary>
        /// Compares lexicographically in declaration order and stops at the first field that
        /// differs. For example, if both actId values are 5 and prevInstanceRow is 2 against 7, the
        /// result is negative and the later fields are never read.
        /// </summary>
        private int CompareWith(ActivityRowDetailInfo other, IComparer comp)
        {
            int result = _actId.CompareTo(other.actId);
            if (result == 0) result = _prevInstanceRow.CompareTo(other.prevInstanceRow);
            if (result == 0) result = _predRow.CompareTo(other.predRow);
            if (result == 0) result = _predRel.CompareTo(other.predRel);
            if (result == 0) result = _succRow.CompareTo(other.succRow);
            if (result == 0) result = _succRel.CompareTo(other.succRel);
            if (result == 0) result = _arrowOffset.CompareTo(other.arrowOffset);
            if (result == 0) result = _numArrows.CompareTo(other.numArrows);
            // Only the uniqueness field uses the supplied comparer; the int fields use their own
            // CompareTo.
            if (result == 0) result = _uniqueness.CompareTo((object)other.uniqueness, comp);
            return result;
        }

        public int CompareTo(ActivityRowDetailInfo obj) => CompareWith(obj, LanguagePrimitives.GenericComparer);

        public int CompareTo(object? obj) => CompareTo((ActivityRowDetailInfo)obj!);

        public int CompareTo(object? obj, IComparer comp) => CompareWith((ActivityRowDetailInfo)obj!, comp);

        /// <summary>
        /// Mixes the running hash by shifting it both ways before adding the next value and a fixed
        /// offset. For example, CombineHash(0, 5) is the offset plus 5.
        /// </summary>
        private static int CombineHash(int hash, int value) =>
            -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = CombineHash(0, _uniqueness.GetHashCode(comp));
            // Folds uniqueness first and then the int fields in the reverse of the comparison
            // order. Reordering this list changes the hash values, and dropping a field breaks the
            // rule that equal values hash alike. A new array is allocated on every call.
            foreach (int field in new[] { _numArrows, _arrowOffset, _succRel, _succRow, _predRel, _predRow, _prevInstanceRow, _actId })
            {
                hash = CombineHash(hash, field);
            }
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Shared by both Equals overloads so the two differ only in how uniqueness is compared.
        /// </summary>
        private bool IntFieldsEqual(ActivityRowDetailInfo other) =>
            _actId == other.actId && _prevInstanceRow == other.prevInstanceRow && _predRow == other.predRow && _predRel == other.predRel
            && _succRow == other.succRow && _succRel == other.succRel && _arrowOffset == other.arrowOffset && _numArrows == other.numArrows;

        /// <summary>
        /// Passes the comparer through to uniqueness only, matching how the hash treats that field.
        /// </summary>
        public bool Equals(ActivityRowDetailInfo obj, IEqualityComparer comp) =>
            IntFieldsEqual(obj) && _uniqueness.Equals(obj.uniqueness, comp);

        public bool Equals(object? obj, IEqualityComparer comp) =>
            obj is ActivityRowDetailInfo other && Equals(other, comp);

        /// <summary>
        /// Uses the default equality of uniqueness, while the overload above uses the supplied
        /// comparer.
        /// </summary>
        public bool Equals(ActivityRowDetailInfo obj) =>
            IntFieldsEqual(obj) && _uniqueness.Equals(obj.uniqueness);

        public override bool Equals(object? obj) =>
            obj is ActivityRowDetailInfo other && Equals(other);
    }
    
    /// <summary>
    /// Two cases told apart by _tag. The constructor is internal, so code outside this assembly can
    /// only reach the two static instances.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class BasicAnalysisPoolGenerationCommitMode : IEquatable<BasicAnalysisPoolGenerationCommitMode>,
        IStructuralEquatable, IComparable<BasicAnalysisPoolGenerationCommitMode>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// 0 means ClearOldGen and 1 means MergeNewGenWithOld; every comparison, equality check and
        /// hash below reads only this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal readonly int _tag;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BasicAnalysisPoolGenerationCommitMode _unique_ClearOldGen =
            new BasicAnalysisPoolGenerationCommitMode(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly BasicAnalysisPoolGenerationCommitMode _unique_MergeNewGenWithOld =
            new BasicAnalysisPoolGenerationCommitMode(1);

        /// <summary>
        /// Used by the DebuggerDisplay attribute above; the 0.8 precision limits how deeply the
        /// printer expands the value.
        /// </summary>
        [SpecialName, DebuggerNonUserCode]
        internal object __DebugDisplay() { return
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BasicAnalysisPoolGenerationCommitMode, string>>(
                new PrintfFormat<FSharpFunc<BasicAnalysisPoolGenerationCommitMode, string>, Unit, string, string, string>("%+0.8A")).Invoke(this); }

        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields
            | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes
            | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
            typeof(BasicAnalysisPoolGenerationCommitMode))]
        [DebuggerNonUserCode]
        internal BasicAnalysisPoolGenerationCommitMode(int _tag) {
            this._tag = _tag;
        }

        /// <summary>
        /// Returns the same shared instance on every call. The CompilationMapping attribute tags
        /// this getter as union case 0 for F# reflection and printing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public static BasicAnalysisPoolGenerationCommitMode ClearOldGen {[DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 0)] get
        {
            return _unique_ClearOldGen;
        }}

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsClearOldGen {[DebuggerNonUserCode] get
        {
            return _tag == 0;
        }}

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public static BasicAnalysisPoolGenerationCommitMode MergeNewGenWithOld {[DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.UnionCase, 1)] get
        {
            return _unique_MergeNewGenWithOld;
        }}

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsMergeNewGenWithOld {[DebuggerNonUserCode] get
        {
            return _tag == 1;
        }}

        /// <summary>
        /// Exposes the raw tag so callers can switch on the case without type tests.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public int Tag {[DebuggerNonUserCode] get
        {
            return _tag;
        }}

        public sealed override string ToString() { return
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BasicAnalysisPoolGenerationCommitMode, string>>(
                new PrintfFormat<FSharpFunc<BasicAnalysisPoolGenerationCommitMode, string>, Unit, string, string, BasicAnalysisPoolGenerationCommitMode>("%+A")).Invoke(this); }

        /// <summary>
        /// Ranks null below any instance and otherwise returns the tag difference, so ClearOldGen
        /// against MergeNewGenWithOld gives 0 - 1 = -1. The null checks compare references, because
        /// this class defines no == operator.
        /// </summary>
        public int CompareTo(BasicAnalysisPoolGenerationCommitMode? obj)
        {
            if (this != (null))
            {
                if (obj != null)
                {
                    int num = this._tag;
                    int tag = obj._tag;
                    if (num == tag)
                    {
                        return 0;
                    }
                    else
                    {
                        return num - tag;
                    }
                }
                else
                {
                    return 1;
                }
            }
            if (obj != null)
            {
                return -1;
            }

            return 0;
        }

        public int CompareTo(object? obj)
        {
            // A null argument reaches the typed overload and yields 1; an object of another type
            // makes the cast throw.
            return this.CompareTo((BasicAnalysisPoolGenerationCommitMode?)obj);
        }

        /// <summary>
        /// The comparer is unused because the integer tag is compared directly, the same way as in
        /// the typed overload.
        /// </summary>
        public int CompareTo(object? obj, IComparer comp)
        {
            BasicAnalysisPoolGenerationCommitMode? other =
                (BasicAnalysisPoolGenerationCommitMode?)obj;
            if (this != (null))
            {
                if (other != null)
                {
                    int num = this._tag;
                    int tag = other._tag;
                    if (num == tag)
                    {
                        return 0;
                    }

                    return num - tag;
                }

                return 1;
            }

            if (other == null)
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// The hash is the tag itself, so the two cases hash to 0 and 1.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }

            return this._tag;
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(BasicAnalysisPoolGenerationCommitMode? obj, IEqualityComparer comp)
        {
            if (this != (null))
            {
                if (obj != null)
                {
                    int num = this._tag;
                    int tag = obj._tag;
                    return num == tag;
                }
                else
                {
                    return false;
                }
            }
            return obj == null;
        }

        /// <summary>
        /// Uses as, so null and objects of other types return false instead of throwing.
        /// </summary>
        public bool Equals(object? obj, IEqualityComparer comp)
        {
            BasicAnalysisPoolGenerationCommitMode self = this;
            BasicAnalysisPoolGenerationCommitMode? other = obj as BasicAnalysisPoolGenerationCommitMode;
            if (other != null)
            {
                return self.Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Returns true only for two instances with the same tag, or when both sides are null.
        /// </summary>
        public bool Equals(BasicAnalysisPoolGenerationCommitMode? obj)
        {
            if (this != (null))
            {
                if (obj != null)
                {
                    int num = this._tag;
                    int tag = obj._tag;
                    return num == tag;
                }
                else
                {
                    return false;
                }
            }
            return obj == null;
        }

        /// <summary>
        /// The type pattern rejects null before the typed Equals runs.
        /// </summary>
        public sealed override bool Equals(object? obj)
        {
            return obj is BasicAnalysisPoolGenerationCommitMode other && this.Equals(other);
        }
    }

}
