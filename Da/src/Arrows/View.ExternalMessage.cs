/*
 * Defines the messages the arrows view accepts from outside as a tagged union. It also gives
 * equality to the analysis results record and builds grid columns for the arrow detail table. Each
 * message carries an integer tag fixed at construction. Cases with data are nested subclasses made
 * by the New* factory methods, and data-less cases are shared static instances read through
 * properties. The Is* properties and Tag read only that tag, and equality compares tags before
 * handing payloads to payloadEquals or payloadEqualsWith. CreateDetailColumn stands apart from the
 * messages and turns a detail column kind into a configured SuperGridBoxColumn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using static Da.Arrows.Core;
using Controls;
using UtilFs.Collections;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Da.Arrows
{
    public static partial class View
    {
        [Serializable()]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class ExternalMessage : IEquatable<ExternalMessage>, IStructuralEquatable
        {
            /// <summary>
            /// Case with tag 0 carrying one arrow id. Its constructor is internal, so code outside
            /// the assembly obtains it through NewToggleArrow.
            /// </summary>
            [Serializable()]
            public class ToggleArrow : ExternalMessage
            {
                /// <summary>
                /// Passing 0 to the base constructor is what makes IsToggleArrow true and Tag
                /// report 0 for this object.
                /// </summary>
                [DebuggerNonUserCode()]
                internal ToggleArrow(int _arrowId)
                    : base(0)
                {
                    this._arrowId = _arrowId;
                }

                /// <summary>
                /// Read-only access to the stored id. The mapping attribute marks it as field 0 of
                /// union case 0.
                /// </summary>
                [DebuggerNonUserCode(), CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public int arrowId
                {
                    [DebuggerNonUserCode()]
                    get
                    {
                        return _arrowId;
                    }
                }

                /// <summary>
                /// Set once in the constructor and never changed afterwards, so the payload stays
                /// fixed for the object's lifetime.
                /// </summary>
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int _arrowId;
            }

            [Serializable()]
            public partial class ToggleConnectedArrows : ExternalMessage
            {
                /// <summary>
                /// Same shape as ToggleArrow but with tag 1. Because Equals checks tags first, a
                /// ToggleArrow and a ToggleConnectedArrows holding the same id still compare
                /// unequal.
                /// </summary>
                [DebuggerNonUserCode()]
                internal ToggleConnectedArrows(int _arrowId)
                    : base(1)
                {
                    this._arrowId = _arrowId;
                }
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly int _arrowId;
            }

            /// <summary>
            /// Case discriminator in the range 0 to 13, assigned once by the constructor. Equality,
            /// hashing, Tag and every Is* property read it.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly int _tag;

            /// <summary>
            /// Cases with no data share one instance each, created once when the type is
            /// initialised. Tags 2 to 6 and 13 are handled this way.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_ToggleRightArrows = new ExternalMessage(2);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_ToggleAllArrows = new ExternalMessage(3);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_NewScenario = new ExternalMessage(4);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_DeleteScenario = new ExternalMessage(5);

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_UpdateAnalysis = new ExternalMessage(6);

            /// <summary>
            /// Tag 13 follows tags 7 to 12, which belong to cases carrying data. Those are built
            /// fresh by their factories rather than held here.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly ExternalMessage _unique_ResetViewportX = new ExternalMessage(13);

            /// <summary>
            /// The DynamicDependency attribute keeps the fields, nested types and properties of
            /// ExternalMessage from being trimmed. Reflection over the type, such as the structured
            /// printing in ToString, can then still find them.
            /// </summary>
            [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExternalMessage))]
            [DebuggerNonUserCode()]
            internal ExternalMessage(int _tag)
            {
                this._tag = _tag;
            }

            /// <summary>
            /// Allocates a new object on each call, so two calls with the same id give distinct
            /// references. Compare them with Equals rather than ==.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0), DebuggerNonUserCode()]
            public static ExternalMessage NewToggleArrow(int _arrowId)
            {
                return new ExternalMessage.ToggleArrow(_arrowId);
            }

            /// <summary>
            /// Tests only the stored tag, so it works on a base-typed reference without a type
            /// check or cast.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsToggleArrow
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 0;
                }
            }

            /// <summary>
            /// Factory for tag 1, allocating a fresh instance per call like NewToggleArrow.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1), DebuggerNonUserCode()]
            public static ExternalMessage NewToggleConnectedArrows(int _arrowId)
            {
                return new ExternalMessage.ToggleConnectedArrows(_arrowId);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsToggleConnectedArrows
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 1;
                }
            }

            /// <summary>
            /// Returns the same shared instance on every read, so for this case a reference
            /// comparison agrees with Equals.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage ToggleRightArrows
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2), DebuggerNonUserCode()]
                get
                {
                    return _unique_ToggleRightArrows;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsToggleRightArrows
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 2;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage ToggleAllArrows
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3), DebuggerNonUserCode()]
                get
                {
                    return _unique_ToggleAllArrows;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsToggleAllArrows
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 3;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage NewScenario
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 4), DebuggerNonUserCode()]
                get
                {
                    return _unique_NewScenario;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsNewScenario
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 4;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage DeleteScenario
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 5), DebuggerNonUserCode()]
                get
                {
                    return _unique_DeleteScenario;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsDeleteScenario
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 5;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage UpdateAnalysis
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 6), DebuggerNonUserCode()]
                get
                {
                    return _unique_UpdateAnalysis;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsUpdateAnalysis
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 6;
                }
            }

            /// <summary>
            /// Factory for tag 7 carrying a path index. A new object is made per call.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 7), DebuggerNonUserCode()]
            public static ExternalMessage NewDemonstratePathImpact(int _pathIdx)
            {
                return new ExternalMessage.DemonstratePathImpact(_pathIdx);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsDemonstratePathImpact
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 7;
                }
            }

            /// <summary>
            /// Tag 8 case. The given collection is handed directly to the case constructor.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 8), DebuggerNonUserCode()]
            public static ExternalMessage NewCollapseRows(IReadOnlyCollection<int> _rowIds)
            {
                return new ExternalMessage.CollapseRows(_rowIds);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsCollapseRows
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 8;
                }
            }

            /// <summary>
            /// Tag 9 case, taking the same kind of row id collection as CollapseRows. The differing
            /// tag keeps the two cases unequal even with equal ids.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 9), DebuggerNonUserCode()]
            public static ExternalMessage NewExpandRows(IReadOnlyCollection<int> _rowIds)
            {
                return new ExternalMessage.ExpandRows(_rowIds);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsExpandRows
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 9;
                }
            }

            /// <summary>
            /// Tag 10 case. The index is an F# value option, so ValueNone can be passed to mean no
            /// index.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 10), DebuggerNonUserCode()]
            public static ExternalMessage NewExpandPath(FSharpValueOption<int> _pathIdx)
            {
                return new ExternalMessage.ExpandPath(_pathIdx);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsExpandPath
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 10;
                }
            }

            /// <summary>
            /// Tag 11 case. It also takes a value option, so a message can be built without any
            /// row.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 11), DebuggerNonUserCode()]
            public static ExternalMessage NewSelectRow(FSharpValueOption<int> item)
            {
                return new ExternalMessage.SelectRow(item);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsSelectRow
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 11;
                }
            }

            /// <summary>
            /// Tag 12 case. It takes a nullable int, so null is an accepted row id here, unlike the
            /// value options used by ExpandPath and SelectRow.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 12), DebuggerNonUserCode()]
            public static ExternalMessage NewHoverDetailRow(int? _rowId)
            {
                return new ExternalMessage.HoverDetailRow(_rowId);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsHoverDetailRow
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 12;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public static ExternalMessage ResetViewportX
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 13), DebuggerNonUserCode()]
                get
                {
                    return _unique_ResetViewportX;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public bool IsResetViewportX
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag == 13;
                }
            }

            /// <summary>
            /// Exposes the raw discriminator for switching. Values 0 to 13 match the factory and
            /// property order above, for example 8 for CollapseRows.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode()]
            public int Tag
            {
                [DebuggerNonUserCode()]
                get
                {
                    return _tag;
                }
            }

            /// <summary>
            /// Formats the value with the "%+0.8A" F# print format for the debugger display named
            /// in the class attribute.
            /// </summary>
            [SpecialName()]
            [DebuggerNonUserCode()]
            internal object __DebugDisplay()
            {
                return PrintFormatToString<FSharpFunc<ExternalMessage, string>>(new PrintfFormat<FSharpFunc<ExternalMessage, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // Produces the "%+A" structured text of the value through F# printf formatting.
                return PrintFormatToString<FSharpFunc<ExternalMessage, string>>(new PrintfFormat<FSharpFunc<ExternalMessage, string>, Unit, string, string, ExternalMessage>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Hashing delegates the whole value, tag and payload, to payloadHash using the
            /// supplied comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    return payloadHash(comp, this, null);
                }
                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer. It is sealed, so every case class hashes
            /// through this single path.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Structural equality with a caller-supplied comparer. For example, NewToggleArrow(5)
            /// against NewToggleConnectedArrows(5) reads tags 0 and 1, which differ, so it returns
            /// false before any payload is examined.
            /// </summary>
            public bool Equals(ExternalMessage obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a = _tag;
                        int b = obj._tag;
                        if (a == b)
                        {
                            return payloadEqualsWith(this, obj, comp, null);
                        }
                        return false;
                    }
                    return false;
                }
                // Reached only when this is null; the result is true exactly when obj is null too.
                return !(obj != null);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                // The as cast yields null for null or any non-ExternalMessage argument, so those
                // inputs return false instead of throwing.
                ExternalMessage a = obj as ExternalMessage;
                if (a != null)
                {
                    return Equals(a, comp);
                }
                return false;
            }

            /// <summary>
            /// Same tag-first check as the comparer overload, but payloads go to payloadEquals
            /// without a comparer.
            /// </summary>
            public bool Equals(ExternalMessage obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a = _tag;
                        int b = obj._tag;
                        if (a == b)
                        {
                            return payloadEquals(this, obj, null);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }

            /// <summary>
            /// Sealed so all cases route object equality through the typed Equals above.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                ExternalMessage a = obj as ExternalMessage;
                if (a != null)
                {
                    return Equals(a);
                }
                return false;
            }
        }

        public sealed partial class ArrowsAnalysisResults : IEquatable<ArrowsAnalysisResults>
        {
            /// <summary>
            /// Compares analyzer, then pool, then periodResults, and stops at the first mismatch.
            /// The ER form of generic equality treats NaN as equal to itself, so results containing
            /// NaN can still compare equal.
            /// </summary>
            public bool Equals(ArrowsAnalysisResults obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(analyzer, obj.analyzer))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(pool, obj.pool))
                            {
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(periodResults, obj.periodResults);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                // Only reached when this is null, giving true just when obj is null as well.
                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                // Non-matching types and null fail the cast and return false.
                ArrowsAnalysisResults a = obj as ArrowsAnalysisResults;
                if (a != null)
                {
                    return Equals(a);
                }
                return false;
            }
        }

        /// <summary>
        /// Maps one detail column kind to a grid column placed at position idx. Each kind gets its
        /// own header text and constructor arguments.
        /// </summary>
        internal static Tuple<ArrowDetailColumns, SuperGridBoxColumn> CreateDetailColumn(int idx, ArrowDetailColumns col)
        {
            SuperGridBoxColumn column;
            // Chooses by the kind's tag. For example, tag 3 yields a column headed "Arrow Start"
            // and tag 6 one headed "Impact Type".
            switch (col.Tag)
            {
                case 1:
                    column = new SuperGridBoxColumn(idx, "Description", null, null, 2, 200d);
                    break;
                case 2:
                    column = new SuperGridBoxColumn(idx, "Arrow", null, null, 5, 120d);
                    break;
                case 3:
                    column = new SuperGridBoxColumn(idx, "Arrow Start", null, null, 1, 118d);
                    break;
                case 4:
                    column = new SuperGridBoxColumn(idx, "Arrow End", null, null, 1, 118d);
                    break;
                case 5:
                    column = new SuperGridBoxColumn(idx, "Arrow Size", null, null, 1, 90d);
                    break;
                case 6:
                    column = new SuperGridBoxColumn(idx, "Impact Type", null, null, 4, 150d);
                    break;
                case 7:
                    column = new SuperGridBoxColumn(idx, "Impactful Size", null, null, 6, 90d);
                    break;
                // Case 0 shares the default branch, so any tag outside 1 to 7 also produces the On
                // check-box column rather than failing.
                case 0:
                default:
                    // The On column's check boxes show the arrow's inclusion, white.
                    column = new CheckBoxSuperGridBoxColumn(idx, "On", null, null, 3, 35d) { valueId = new Guid("bf0ca4da-b410-4a19-9f5c-0f4530e25abd"), color = (255, 255, 255) };
                    break;
            }
            // Returns the kind together with its column so callers keep track of which kind
            // produced each column.
            return new Tuple<ArrowDetailColumns, SuperGridBoxColumn>(col, column);
        }
    }
}
