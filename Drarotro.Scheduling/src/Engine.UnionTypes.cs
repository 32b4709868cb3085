/*
 * Defines equality for ImpulseData and two closed sum types used by the Engine. BackwardPassTarget
 * is either the single ProjectFinish value or an Activity carrying an int.
 * CriticalSetCalculationMode is either Normal or AnalyzeSetAdditionTime carrying a
 * TypedIndexArray<bool>. Each sum type is an abstract class with internal constructors; values
 * come from the static ProjectFinish/Normal properties, which return one shared instance, or from
 * the New… factories. The case is found by a runtime type test, exposed as Is… properties and as
 * Tag (0 for the payload-free case, 1 for the other). Equality, hashing and BackwardPassTarget's
 * ordering compare the case first and the payload second, so none of them rely on reference
 * identity.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Drarotro.Scheduling
{
    public static partial class Engine
    {
        public sealed partial class ImpulseData : IEquatable<ImpulseData>, IStructuralEquatable
        {
            /// <summary>
            /// The type test runs before delegating, so null or any object that is not an
            /// ImpulseData gives false without reaching the typed comparer overload.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is ImpulseData other && Equals(other, comp);
            }

            public bool Equals(ImpulseData obj)
            {
                // A null receiver equals only null. Otherwise equality goes through
                // Engine.impulseDataEquals with no comparer, so this overload and the comparer overload
                // can differ only by what that helper does with a null comparer.
                return this is null ? obj is null : Engine.impulseDataEquals(this, obj, LanguagePrimitives.GenericEqualityERComparer, null);
            }

            /// <summary>
            /// Same shape as the comparer overload: null or a non-ImpulseData argument is false,
            /// otherwise the typed Equals above decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return obj is ImpulseData other && Equals(other);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [RequireQualifiedAccess]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class BackwardPassTarget : IEquatable<BackwardPassTarget>, IStructuralEquatable, IComparable<BackwardPassTarget>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Payload-free case; the shared instance in _unique_ProjectFinish is the one normally
            /// handed out.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ProjectFinishDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class _ProjectFinish : BackwardPassTarget
            {
                /// <summary>
                /// DynamicDependency tells the trimmer to keep BackwardPassTarget's fields and
                /// properties whenever this constructor is kept, so reflection-based %A printing
                /// can still find them.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BackwardPassTarget))]
                [DebuggerNonUserCode]
                internal _ProjectFinish() { }
            }

            /// <summary>
            /// Case carrying one int, held in the readonly item field and exposed through Item. It
            /// is public, so callers can type-test for it and read the value.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(ActivityDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Activity : BackwardPassTarget
            {
                /// <summary>
                /// Hidden in the debugger so the value appears only once, through Item.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int item;

                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BackwardPassTarget))]
                [DebuggerNonUserCode]
                internal Activity(int item)
                {
                    this.item = item;
                }

                /// <summary>
                /// Marks Item as field 0 of union case 1, which is how F# reflection links this
                /// property to the Activity case.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public int Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }

            /// <summary>
            /// Debugger proxy for ProjectFinish; it exposes no members because the case carries no
            /// data.
            /// </summary>
            [SpecialName]
            internal class ProjectFinishDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal _ProjectFinish _obj;

                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BackwardPassTarget))]
                [DebuggerNonUserCode]
                public ProjectFinishDebugView(_ProjectFinish obj)
                {
                    _obj = obj;
                }
            }

            /// <summary>
            /// Debugger proxy for Activity that shows only Item, reading the wrapped object's field
            /// directly.
            /// </summary>
            [SpecialName]
            internal class ActivityDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Activity _obj;

                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BackwardPassTarget))]
                [DebuggerNonUserCode]
                public ActivityDebugView(Activity obj)
                {
                    _obj = obj;
                }

                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [DebuggerNonUserCode]
                public int Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            /// <summary>
            /// Single instance returned by ProjectFinish. Equality is decided by case, not by
            /// reference, so any other _ProjectFinish built inside the assembly still equals it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly BackwardPassTarget _unique_ProjectFinish = new _ProjectFinish();

            /// <summary>
            /// Internal constructor: code outside this assembly cannot derive from
            /// BackwardPassTarget, which keeps the set of cases limited to the two nested classes.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(BackwardPassTarget))]
            [DebuggerNonUserCode]
            internal BackwardPassTarget()
            {
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static BackwardPassTarget ProjectFinish
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                [DebuggerNonUserCode]
                get
                {
                    return _unique_ProjectFinish;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsProjectFinish
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is _ProjectFinish;
                }
            }

            /// <summary>
            /// Allocates a new Activity on every call. NewActivity(4) called twice gives two
            /// distinct objects that are still Equals and CompareTo 0.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            public static BackwardPassTarget NewActivity(int item)
            {
                return new Activity(item);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsActivity
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Activity;
                }
            }

            /// <summary>
            /// Tag follows the case order in the CompilationMapping attributes: ProjectFinish is 0
            /// and Activity is 1.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    if (!(this is Activity))
                    {
                        return 0;
                    }

                    return 1;
                }
            }

            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BackwardPassTarget, string>>(new PrintfFormat<FSharpFunc<BackwardPassTarget, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BackwardPassTarget, string>>(new PrintfFormat<FSharpFunc<BackwardPassTarget, string>, Unit, string, string, BackwardPassTarget>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders null before any value, then ProjectFinish before every Activity, then
            /// Activities by their int. Example: ProjectFinish vs NewActivity(3) gives -1, and
            /// NewActivity(7) vs NewActivity(3) gives 1.
            /// </summary>
            public int CompareTo(BackwardPassTarget obj)
            {
                if (this == null)
                {
                    if (obj != null)
                    {
                        return -1;
                    }

                    return 0;
                }

                if (obj == null)
                {
                    return 1;
                }

                // Each side is reduced to its tag. When the tags differ, their difference (0 - 1 =
                // -1 or 1 - 0 = 1) is the result.
                int num = (this is Activity) ? 1 : 0;
                int num2 = (obj is Activity) ? 1 : 0;
                int num3 = (num == num2) ? 1 : 0;
                if (num3 == 0)
                {
                    return num - num2;
                }

                // The tags are equal here, so a non-Activity receiver means both are ProjectFinish
                // and they compare equal.
                if (!(this is Activity activity))
                {
                    return 0;
                }

                int item = activity.item;
                // The cast cannot fail because the tag check already proved obj is an Activity.
                int item2 = ((Activity)obj).item;
                // Produces -1, 0 or 1 by two comparisons rather than a subtraction. Example: item
                // = int.MaxValue and item2 = -1 gives 1 - 0 = 1, where item - item2 would
                // overflow.
                return ((item > item2) ? 1 : 0) - ((item < item2) ? 1 : 0);
            }

            /// <summary>
            /// The explicit cast throws InvalidCastException for an object that is not a
            /// BackwardPassTarget. A null argument stays null and falls into the obj == null
            /// branch, which returns 1.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((BackwardPassTarget)obj);
            }

            /// <summary>
            /// Follows the same steps as CompareTo(BackwardPassTarget) and gives the same result
            /// for the same pair, because an int payload is compared directly.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                BackwardPassTarget backwardPassTarget = (BackwardPassTarget)obj;
                if (this == null)
                {
                    if (backwardPassTarget != null)
                    {
                        return -1;
                    }

                    return 0;
                }

                // A null argument skips the case comparison and falls through to return 1, so a
                // value sorts after null.
                if (backwardPassTarget != null)
                {
                    int num = (this is Activity) ? 1 : 0;
                    int num2 = (backwardPassTarget is Activity) ? 1 : 0;
                    int num3 = (num == num2) ? 1 : 0;
                    if (num3 == 0)
                    {
                        return num - num2;
                    }

                    if (!(this is Activity activity))
                    {
                        return 0;
                    }

                    int item = activity.item;
                    int item2 = ((Activity)backwardPassTarget).item;
                    return ((item > item2) ? 1 : 0) - ((item < item2) ? 1 : 0);
                }

                return 1;
            }

            /// <summary>
            /// ProjectFinish hashes to 0. An Activity mixes its int into a constant seeded from 1,
            /// so equal items always give equal hashes, matching Equals.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (this is Activity activity)
                    {
                        int num = 1;
                        // Worked number: (1 << 6) + (1 >> 2) = 64, so NewActivity(5) hashes to
                        // -1640531527 + 69 = -1640531458. The addition wraps silently in the
                        // default unchecked context.
                        num = -1640531527 + (activity.item + ((num << 6) + (num >> 2)));
                        return num;
                    }

                    return 0;
                }

                return 0;
            }

            /// <summary>
            /// Delegates to the comparer overload, so both GetHashCode forms agree for every value.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Values of different cases are never equal. Two ProjectFinish values are always
            /// equal, and two Activities are equal exactly when their ints match.
            /// </summary>
            public bool Equals(BackwardPassTarget obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }

                if (obj != null)
                {
                    int num = (this is Activity) ? 1 : 0;
                    int num2 = (obj is Activity) ? 1 : 0;
                    int num3 = (num == num2) ? 1 : 0;
                    if (num3 == 0)
                    {
                        return false;
                    }

                    if (!(this is Activity activity))
                    {
                        return true;
                    }

                    return activity.item == ((Activity)obj).item;
                }

                return false;
            }

            /// <summary>
            /// The as-cast turns null and foreign types into null, and both return false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                BackwardPassTarget backwardPassTarget = obj as BackwardPassTarget;
                if (backwardPassTarget != null)
                {
                    return Equals(backwardPassTarget, comp);
                }

                return false;
            }

            /// <summary>
            /// Uses the same logic as the comparer overload, so Equals and GetHashCode stay
            /// consistent: equal values share a case and an int, and therefore a hash.
            /// </summary>
            public bool Equals(BackwardPassTarget obj)
            {
                if (this == null)
                {
                    return obj == null;
                }

                if (obj != null)
                {
                    int num = (this is Activity) ? 1 : 0;
                    int num2 = (obj is Activity) ? 1 : 0;
                    int num3 = (num == num2) ? 1 : 0;
                    if (num3 == 0)
                    {
                        return false;
                    }

                    if (!(this is Activity activity))
                    {
                        return true;
                    }

                    return activity.item == ((Activity)obj).item;
                }

                return false;
            }

            /// <summary>
            /// A type test guards the typed Equals, so null or a non-BackwardPassTarget gives
            /// false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (obj is BackwardPassTarget backwardPassTarget)
                {
                    return Equals(backwardPassTarget);
                }

                return false;
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [RequireQualifiedAccess]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract partial class CriticalSetCalculationMode : IEquatable<CriticalSetCalculationMode>, IStructuralEquatable
        {
            /// <summary>
            /// Payload-free case; callers normally receive the shared instance in _unique_Normal
            /// rather than constructing it.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(NormalDebugProxy))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            internal class _Normal : CriticalSetCalculationMode
            {
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CriticalSetCalculationMode))]
                [DebuggerNonUserCode]
                internal _Normal()
                {
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerTypeProxy(typeof(AnalyzeSetAdditionTimeDebugView))]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            public partial class AnalyzeSetAdditionTime : CriticalSetCalculationMode
            {
                /// <summary>
                /// Payload of AnalyzeSetAdditionTime. Equality and hashing of this case go through
                /// F# generic equality on this value, so their result depends on how
                /// TypedIndexArray&lt;bool&gt; defines equality.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly TypedIndexArray<bool> _activityWillBeShifting;

                /// <summary>
                /// DynamicDependency keeps CriticalSetCalculationMode's fields and properties when
                /// this constructor survives trimming.
                /// </summary>
                [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CriticalSetCalculationMode))]
                [DebuggerNonUserCode]
                internal AnalyzeSetAdditionTime(TypedIndexArray<bool> _activityWillBeShifting)
                {
                    this._activityWillBeShifting = _activityWillBeShifting;
                }
            }

            /// <summary>
            /// Single instance handed out by Normal. Equality is decided by case, so another
            /// _Normal built inside the assembly still equals it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly CriticalSetCalculationMode _unique_Normal = new _Normal();

            /// <summary>
            /// Internal constructor: code outside this assembly cannot add cases beyond the two
            /// nested classes.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CriticalSetCalculationMode))]
            [DebuggerNonUserCode]
            internal CriticalSetCalculationMode()
            {
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static CriticalSetCalculationMode Normal
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                [DebuggerNonUserCode]
                get
                {
                    return _unique_Normal;
                }
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsNormal
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is _Normal;
                }
            }

            /// <summary>
            /// Creates a new AnalyzeSetAdditionTime around the given value on every call. Two
            /// results are equal when their payloads are equal under F# generic equality.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            public static CriticalSetCalculationMode NewAnalyzeSetAdditionTime(TypedIndexArray<bool> _activityWillBeShifting)
            {
                return new AnalyzeSetAdditionTime(_activityWillBeShifting);
            }

            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsAnalyzeSetAdditionTime
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is AnalyzeSetAdditionTime;
                }
            }

            /// <summary>
            /// Normal is 0 and AnalyzeSetAdditionTime is 1, matching the UnionCase indices.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    if (!(this is AnalyzeSetAdditionTime))
                    {
                        return 0;
                    }

                    return 1;
                }
            }

            /// <summary>
            /// The debugger display and ToString both format through F# structured %A printing;
            /// this variant passes extra flags and a precision of 8.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CriticalSetCalculationMode, string>>(new PrintfFormat<FSharpFunc<CriticalSetCalculationMode, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CriticalSetCalculationMode, string>>(new PrintfFormat<FSharpFunc<CriticalSetCalculationMode, string>, Unit, string, string, CriticalSetCalculationMode>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Normal hashes to 0. AnalyzeSetAdditionTime hashes its payload with the supplied
            /// comparer, so callers passing a custom comparer also control this part of the hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (this is AnalyzeSetAdditionTime analyzeSetAdditionTime)
                    {
                        int num = 1;
                        // Worked number: if the payload hashes to h, the result is -1640531527 + h
                        // + 64, because (1 << 6) + (1 >> 2) = 64.
                        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TypedIndexArray<bool>>(comp, analyzeSetAdditionTime._activityWillBeShifting) + ((num << 6) + (num >> 2)));
                        return num;
                    }

                    return 0;
                }

                return 0;
            }

            /// <summary>
            /// Uses F#'s default generic equality comparer, so it gives the same hash as the
            /// comparer overload called with that comparer.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Different cases are unequal and two Normal values are equal; for
            /// AnalyzeSetAdditionTime the payloads decide.
            /// </summary>
            public bool Equals(CriticalSetCalculationMode obj, IEqualityComparer comp)
            {
                if (this == null)
                {
                    return obj == null;
                }

                if (obj != null)
                {
                    int num = (this is AnalyzeSetAdditionTime) ? 1 : 0;
                    int num2 = (obj is AnalyzeSetAdditionTime) ? 1 : 0;
                    int num3 = (num == num2) ? 1 : 0;
                    if (num3 == 0)
                    {
                        return false;
                    }

                    if (!(this is AnalyzeSetAdditionTime analyzeSetAdditionTime))
                    {
                        return true;
                    }

                    // Passes the caller's comparer down, so payload equality follows that comparer
                    // instead of the payload's default equality.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TypedIndexArray<bool>>(comp, analyzeSetAdditionTime._activityWillBeShifting, ((AnalyzeSetAdditionTime)obj)._activityWillBeShifting);
                }

                return false;
            }

            /// <summary>
            /// Null or a non-CriticalSetCalculationMode argument returns false before any comparer
            /// is used.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (obj is CriticalSetCalculationMode criticalSetCalculationMode)
                {
                    return Equals(criticalSetCalculationMode, comp);
                }

                return false;
            }

            /// <summary>
            /// Has the same case logic as the comparer overload, but compares payloads with F#'s
            /// equivalence-relation equality instead of a supplied comparer.
            /// </summary>
            public bool Equals(CriticalSetCalculationMode obj)
            {
                if (this == null)
                {
                    return obj == null;
                }

                if (obj != null)
                {
                    int num = (this is AnalyzeSetAdditionTime) ? 1 : 0;
                    int num2 = (obj is AnalyzeSetAdditionTime) ? 1 : 0;
                    int num3 = (num == num2) ? 1 : 0;
                    if (num3 == 0)
                    {
                        return false;
                    }

                    if (!(this is AnalyzeSetAdditionTime analyzeSetAdditionTime))
                    {
                        return true;
                    }

                    // The ER form is the equivalence-relation variant of F# generic equality,
                    // under which a nested float NaN equals itself. Other element types compare as
                    // their own equality defines.
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<TypedIndexArray<bool>>(analyzeSetAdditionTime._activityWillBeShifting, ((AnalyzeSetAdditionTime)obj)._activityWillBeShifting);
                }

                return false;
            }

            /// <summary>
            /// A type test guards the typed Equals, so null or a foreign object returns false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (obj is CriticalSetCalculationMode criticalSetCalculationMode)
                {
                    return Equals(criticalSetCalculationMode);
                }

                return false;
            }
        }
    }
}
