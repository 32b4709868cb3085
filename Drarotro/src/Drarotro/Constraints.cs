/*
 * Holds the P6 constraint kinds and the critical-path rule as closed sets of cases. Each case is a
 * sealed subclass that reports a fixed Tag. Outside the assembly, values can be built only through
 * the static factories and shared instances, because the constructors are internal. Equality and
 * hashing go by case and data, not by reference. Cases without data are single shared objects, so
 * they also compare equal by reference.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Drarotro
{
    /// <summary>
    /// The early half of a P6 constraint pair (TASK.cstr_type CS_MSOA, CS_MEOA): a date the
    /// activity may not start or finish before.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class EarlyDateConstraint : IEquatable<EarlyDateConstraint>
    {
        /// <summary>
        /// Both cases store their date here. Only Tag tells a start constraint from a finish
        /// constraint.
        /// </summary>
        internal readonly DateTime item;

        internal EarlyDateConstraint(DateTime item)
        {
            this.item = item;
        }

        public DateTime Item => item;

        /// <summary>
        /// 0 means StartOnOrAfter and 1 means FinishOnOrAfter. Each value is fixed by its subclass.
        /// </summary>
        public abstract int Tag { get; }

        public static EarlyDateConstraint NewStartOnOrAfter(DateTime item) => new StartOnOrAfter(item);

        public static EarlyDateConstraint NewFinishOnOrAfter(DateTime item) => new FinishOnOrAfter(item);

        [Serializable]
        public sealed class StartOnOrAfter : EarlyDateConstraint
        {
            internal StartOnOrAfter(DateTime item) : base(item) { }

            public override int Tag => 0;
        }

        [Serializable]
        public sealed class FinishOnOrAfter : EarlyDateConstraint
        {
            internal FinishOnOrAfter(DateTime item) : base(item) { }

            public override int Tag => 1;
        }

        /// <summary>
        /// Two constraints are equal only when both the case and the date match. StartOnOrAfter and
        /// FinishOnOrAfter on the same date are not equal. DateTime == compares ticks and ignores
        /// Kind.
        /// </summary>
        public bool Equals(EarlyDateConstraint obj) => obj != null && Tag == obj.Tag && item == obj.item;

        /// <summary>
        /// Any object that is not an EarlyDateConstraint becomes null and so compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as EarlyDateConstraint);

        /// <summary>
        /// The tag is mixed into the hash so the two cases on the same date hash apart. Values that
        /// are equal always hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Tag, item);
    }

    /// <summary>
    /// The late half of a P6 constraint pair (TASK.cstr_type CS_MSOB, CS_MEOB): a date the
    /// activity may not start or finish after.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class LateDateConstraint : IEquatable<LateDateConstraint>
    {
        /// <summary>
        /// Both cases store their date here. Only Tag tells them apart.
        /// </summary>
        internal readonly DateTime item;

        internal LateDateConstraint(DateTime item)
        {
            this.item = item;
        }

        public DateTime Item => item;

        /// <summary>
        /// 0 means StartOnOrBefore and 1 means FinishOnOrBefore.
        /// </summary>
        public abstract int Tag { get; }

        public static LateDateConstraint NewStartOnOrBefore(DateTime item) => new StartOnOrBefore(item);

        public static LateDateConstraint NewFinishOnOrBefore(DateTime item) => new FinishOnOrBefore(item);

        [Serializable]
        public sealed class StartOnOrBefore : LateDateConstraint
        {
            internal StartOnOrBefore(DateTime item) : base(item) { }

            public override int Tag => 0;
        }

        [Serializable]
        public sealed class FinishOnOrBefore : LateDateConstraint
        {
            internal FinishOnOrBefore(DateTime item) : base(item) { }

            public override int Tag => 1;
        }

        /// <summary>
        /// Equality follows the same rule as EarlyDateConstraint: same case and same date.
        /// </summary>
        public bool Equals(LateDateConstraint obj) => obj != null && Tag == obj.Tag && item == obj.item;

        public override bool Equals(object obj) => Equals(obj as LateDateConstraint);

        public override int GetHashCode() => HashCode.Combine(Tag, item);
    }

    /// <summary>
    /// An activity's constraint (TASK.cstr_type/cstr_date and cstr_type2/cstr_date2). Tags: 0 As
    /// Soon As Possible, 1 Start On, 2 Finish On, 3 Mandatory Start, 4 Mandatory Finish, 5 an early
    /// date with an optional late one, 6 a late date with an optional early one, 7 As Late As
    /// Possible.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ActivityConstraint : IEquatable<ActivityConstraint>, IStructuralEquatable
    {
        /// <summary>
        /// Each constructor passes a fixed tag: 1 to 6 for the cases with data, 0 and 7 for the two
        /// _Nullary instances.
        /// </summary>
        internal readonly int _tag;

        internal ActivityConstraint(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        /// <summary>The case's data, compared by Equals; null for the two cases without data.</summary>
        internal abstract object Payload { get; }

        [Serializable]
        internal sealed class _Nullary : ActivityConstraint
        {
            internal _Nullary(int tag) : base(tag) { }

            internal override object Payload => null;
        }

        [Serializable]
        public sealed class StartOn : ActivityConstraint
        {
            internal readonly DateTime item;

            internal StartOn(DateTime item) : base(1) { this.item = item; }

            public DateTime Item => item;

            internal override object Payload => item;
        }

        [Serializable]
        public sealed class FinishOn : ActivityConstraint
        {
            internal readonly DateTime item;

            internal FinishOn(DateTime item) : base(2) { this.item = item; }

            public DateTime Item => item;

            internal override object Payload => item;
        }

        [Serializable]
        public sealed class MandatoryStart : ActivityConstraint
        {
            internal readonly DateTime item;

            internal MandatoryStart(DateTime item) : base(3) { this.item = item; }

            public DateTime Item => item;

            internal override object Payload => item;
        }

        [Serializable]
        public sealed class MandatoryFinish : ActivityConstraint
        {
            internal readonly DateTime item;

            internal MandatoryFinish(DateTime item) : base(4) { this.item = item; }

            public DateTime Item => item;

            internal override object Payload => item;
        }

        [Serializable]
        public sealed class EarlyDate : ActivityConstraint
        {
            /// <summary>
            /// The early constraint is required and the late one is optional. This matches P6's
            /// primary and secondary constraint slots.
            /// </summary>
            internal readonly ValueTuple<EarlyDateConstraint, FSharpValueOption<LateDateConstraint>> item;

            internal EarlyDate(ValueTuple<EarlyDateConstraint, FSharpValueOption<LateDateConstraint>> item) : base(5) { this.item = item; }

            public ValueTuple<EarlyDateConstraint, FSharpValueOption<LateDateConstraint>> Item => item;

            /// <summary>
            /// The tuple is boxed as one payload. Equals then compares it component by component,
            /// so the nested constraints are compared by value.
            /// </summary>
            internal override object Payload => item;
        }

        [Serializable]
        public sealed class LateDate : ActivityConstraint
        {
            internal readonly ValueTuple<LateDateConstraint, FSharpValueOption<EarlyDateConstraint>> item;

            internal LateDate(ValueTuple<LateDateConstraint, FSharpValueOption<EarlyDateConstraint>> item) : base(6) { this.item = item; }

            public ValueTuple<LateDateConstraint, FSharpValueOption<EarlyDateConstraint>> Item => item;

            internal override object Payload => item;
        }

        /// <summary>
        /// This is the one shared instance for tag 0, so every AsSoonAsPossible value is the same
        /// object.
        /// </summary>
        internal static readonly ActivityConstraint _unique_AsSoonAsPossible = new _Nullary(0);

        /// <summary>
        /// This is the one shared instance for tag 7.
        /// </summary>
        internal static readonly ActivityConstraint _unique_AsLateAsPossible = new _Nullary(7);

        public static ActivityConstraint AsSoonAsPossible => _unique_AsSoonAsPossible;

        public static ActivityConstraint AsLateAsPossible => _unique_AsLateAsPossible;

        public static ActivityConstraint NewStartOn(DateTime item) => new StartOn(item);

        public static ActivityConstraint NewFinishOn(DateTime item) => new FinishOn(item);

        public static ActivityConstraint NewMandatoryStart(DateTime item) => new MandatoryStart(item);

        public static ActivityConstraint NewMandatoryFinish(DateTime item) => new MandatoryFinish(item);

        public static ActivityConstraint NewEarlyDate(ValueTuple<EarlyDateConstraint, FSharpValueOption<LateDateConstraint>> item) => new EarlyDate(item);

        public static ActivityConstraint NewLateDate(ValueTuple<LateDateConstraint, FSharpValueOption<EarlyDateConstraint>> item) => new LateDate(item);

        /// <summary>
        /// The tag is checked first, then object.Equals on the payloads. Two null payloads count as
        /// equal. Example: NewStartOn(d) and NewMandatoryStart(d) carry the same date, but their
        /// tags 1 and 3 make them unequal.
        /// </summary>
        public bool Equals(ActivityConstraint obj) => obj != null && _tag == obj._tag && Equals(Payload, obj.Payload);

        public override bool Equals(object obj) => Equals(obj as ActivityConstraint);

        /// <summary>
        /// The supplied comparer is ignored, so structural equality is the same as ordinary
        /// equality.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as ActivityConstraint);

        /// <summary>
        /// HashCode.Combine accepts the null payload of the dataless cases, so those hash on their
        /// tag alone.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(_tag, Payload);

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }

    /// <summary>
    /// How the project defines critical activities (PROJECT.critical_path_type): total float at
    /// most a number of minutes (critical_drtn_hr_cnt), or the longest path.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class CriticalPathType : IEquatable<CriticalPathType>, IStructuralEquatable
    {
        /// <summary>
        /// 0 means a total-float threshold and 1 means the longest path.
        /// </summary>
        public abstract int Tag { get; }

        [Serializable]
        public sealed class TotalFloatMinutesAtMost : CriticalPathType
        {
            /// <summary>
            /// This is the total-float threshold in minutes. Activities with total float at or
            /// below it count as critical.
            /// </summary>
            internal readonly int item;

            internal TotalFloatMinutesAtMost(int item) { this.item = item; }

            public int Item => item;

            public override int Tag => 0;
        }

        [Serializable]
        internal sealed class _LongestPath : CriticalPathType
        {
            public override int Tag => 1;
        }

        /// <summary>
        /// This is the single shared LongestPath value. The case carries no data.
        /// </summary>
        internal static readonly CriticalPathType _unique_LongestPath = new _LongestPath();

        public static CriticalPathType LongestPath => _unique_LongestPath;

        public static CriticalPathType NewTotalFloatMinutesAtMost(int item) => new TotalFloatMinutesAtMost(item);

        public bool Equals(CriticalPathType obj)
        {
            // Equal tags mean the same subclass, because only TotalFloatMinutesAtMost has tag 0.
            // The cast of obj therefore cannot fail. Example: two thresholds of 480 are equal; 480
            // and 960 are not.
            return obj != null && Tag == obj.Tag && (!(this is TotalFloatMinutesAtMost a) || a.item == ((TotalFloatMinutesAtMost)obj).item);
        }

        public override bool Equals(object obj) => Equals(obj as CriticalPathType);

        public bool Equals(object obj, IEqualityComparer comp) => Equals(obj as CriticalPathType);

        /// <summary>
        /// A threshold hashes on 0 together with its minutes. LongestPath hashes to its tag, 1.
        /// </summary>
        public override int GetHashCode() => this is TotalFloatMinutesAtMost a ? HashCode.Combine(0, a.item) : Tag;

        public int GetHashCode(IEqualityComparer comp) => GetHashCode();
    }
}
