/*
 * Defines four immutable value types with structural equality and hashing, plus an enum, one class
 * that raises change notifications, and two predicate classes over FileEncoding. Cancellable<T> is
 * a two-case union: Complete carries one item and Canceled is a single shared instance; its
 * comparison and equality methods first compare case tags and then, for two Complete values,
 * compare the items. CalendarView and FileEncoding are records whose hashes fold their fields one
 * after another into a running value, and whose equality checks each field in turn, stopping at
 * the first mismatch. GlobalActivityView raises PropertyChanged through its ev field only when a
 * setter receives a value that differs from the stored one. NameFilter and CodePageFilter are F#
 * function objects meant to select FileEncoding values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Concurrent;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System.Diagnostics;
using Font = System.Drawing.Font;

namespace Da
{
    public static partial class Types
    {
        /// <summary>
        /// A union of two cases, Complete (tag 0, holding an item) and Canceled (tag 1, no data);
        /// instances come only from NewComplete and the Canceled property, because the base
        /// constructor is internal. Ordering puts every Complete value before Canceled, and two
        /// Complete values are ordered by their items.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Cancellable<T> : IEquatable<Cancellable<T>>, IStructuralEquatable, IComparable<Cancellable<T>>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// A single Canceled instance for each closed type T, created once when the type
            /// initializes; the Canceled property returns it, so all Canceled values of one T are
            /// the same reference.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static readonly Cancellable<T> _unique_Canceled = new Cancellable<T>._Canceled();

            /// <summary>
            /// The case that carries a value; the item is set once in the constructor and only read
            /// afterwards.
            /// </summary>
            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Cancellable<>.CompleteDebugView))]
            public class Complete : Cancellable<T>
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly T item;

                [DebuggerNonUserCode]
                internal Complete(T item)
                : base()
                {
                    this.item = item;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public T Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return item;
                    }
                }
            }

            [Serializable]
            [SpecialName]
            [DebuggerDisplay("{__DebugDisplay(),nq}")]
            [DebuggerTypeProxy(typeof(Cancellable<>.CanceledDebugView))]
            internal class _Canceled : Cancellable<T>
            {
                [DebuggerNonUserCode]
                internal _Canceled()
                : base()
                {
                }
            }

            [DebuggerNonUserCode]
            internal Cancellable()
            {
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsComplete
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is Complete;
                }
            }

            /// <summary>
            /// Returns the shared singleton instead of allocating, so callers may test it by
            /// reference as well as through IsCanceled or Tag.
            /// </summary>
            [DebuggerNonUserCode]
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Cancellable<T> Canceled
            {
                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return Cancellable<T>._unique_Canceled;
                }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsCanceled
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is _Canceled;
                }
            }

            /// <summary>
            /// Wraps the item in a new Complete each time, so two calls with equal items yield
            /// distinct references that are still Equal and compare as 0.
            /// </summary>
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Cancellable<T> NewComplete(T item)
            {
                return new Cancellable<T>.Complete(item);
            }

            /// <summary>
            /// 0 for Complete and 1 for Canceled; CompareTo subtracts these numbers, so the tag
            /// order is also the sort order of the cases.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    if (this is _Canceled)
                    {
                        return 1;
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Text the debugger shows for this value, built with F# structured %A formatting so
            /// that the case name and the item are printed.
            /// </summary>
            [SpecialName]
            [DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Cancellable<T>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Uses F# generic equality as the comparer, so this hash agrees with Equals(object),
            /// which is based on the same generic equality of the item.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Renders the case and its item through F# %A formatting, which is also how the other
            /// types in this file print themselves.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Cancellable<T>, string>, Unit, string, string, Cancellable<T>>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Tags are compared first and items only when both sides are Complete, using the F#
            /// generic comparer. Example: Complete(5) against Canceled gives tags 0 and 1 and
            /// returns 0 - 1 = -1, while Complete(3) against Complete(7) returns the generic
            /// comparison of 3 and 7, a negative number.
            /// </summary>
            public int CompareTo(Cancellable<T> obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a;
                        Cancellable<T> b = this;
        
                        int m;
        
                        // Works out this value's tag inline with the same rule as the Tag
                        // property.
                        if (b is _Canceled)
                        {
                            m = 1;
                        }
                        else
                        {
                            m = 0;
                        }
                        a = m;
                        int c;
                        Cancellable<T> d = obj;
        
                        int n;
        
                        if (d is _Canceled)
                        {
                            n = 1;
                        }
                        else
                        {
                            n = 0;
                        }
                        c = n;
                        // Same case on both sides: only Complete has data to compare, and the
                        // items decide the result.
                        if (a == c)
                        {
                            if (this is Complete)
                            {
                                Complete e = (Complete)this;
                                Complete f = (Complete)obj;
                                IComparer g = LanguagePrimitives.GenericComparer;
                                 T i = e.item;
                                 T l = f.item;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T>(g, i, l);
                            }

                            // Both values are Canceled, which carries nothing, so they are equal
                            // in order.
                            return 0;
                        }

                        // Cases differ, so the tag difference is either -1 (Complete before
                        // Canceled) or 1.
                        return a - c;
                    }

                    // A null argument sorts before any instance, so every non-null value compares
                    // as greater.
                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Casts to Cancellable&lt;T&gt; and uses the typed overload; an argument of any other
            /// type makes the cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((Cancellable<T>)obj);
            }

            /// <summary>
            /// Same algorithm as CompareTo(Cancellable&lt;T&gt;), except that the items are
            /// compared with the comparer passed in rather than the generic comparer, which lets
            /// structural comparison of outer values pass its comparer down to the item.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Cancellable<T> a = (Cancellable<T>)obj;

                if (this != null)
                {
                    if ((Cancellable<T>)obj != null)
                    {
                        int b;
                        Cancellable<T> c = this;
        
                        int m;
        
                        if (c is _Canceled)
                        {
                            m = 1;
                        }
                        else
                        {
                            m = 0;
                        }
                        b = m;
                        int d;
                        Cancellable<T> e = a;
        
                        int n;
        
                        if (e is _Canceled)
                        {
                            n = 1;
                        }
                        else
                        {
                            n = 0;
                        }
                        d = n;
                        if (b == d)
                        {
                            if (this is Complete)
                            {
                                Complete f = (Complete)this;
                                Complete g = (Complete)a;
                                 T i = f.item;
                                 T l = g.item;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<T>(comp, i, l);
                            }

                            return 0;
                        }

                        return b - d;
                    }

                    return 1;
                }

                if ((Cancellable<T>)obj != null)
                {
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Complete hashes its item with the given comparer and mixes in a constant; Canceled
            /// returns its tag, 1. Every Canceled value therefore hashes alike, which matches every
            /// Canceled being equal.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int a = 0;

                    if (this is Complete)
                    {
                        Complete b = (Complete)this;
                        // The running value starts at 0, so the shift terms add nothing here.
                        // Example: an item that hashes to 10 gives -1640531527 + (10 + 0) =
                        // -1640531517.
                        a = 0;
                        int e = -1640531527;
                        T c = b.item;
                        a = e + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<T>(comp, c) + ((a << 6) + (a >> 2)));
                        return a;
                    }

                    Cancellable<T> d = this;

                    int f;

                    // Only Canceled reaches this point, so the result is its tag, 1.
                    if (d is _Canceled)
                    {
                        f = 1;
                    }
                    else
                    {
                        f = 0;
                    }

                    return f;
                }

                return 0;
            }

            /// <summary>
            /// Cases must match first; two Complete values are then equal when the supplied
            /// comparer finds their items equal, and two Canceled values are always equal.
            /// </summary>
            public bool Equals(Cancellable<T> obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a;
                        Cancellable<T> b = this;
        
                        int l;
        
                        if (b is _Canceled)
                        {
                            l = 1;
                        }
                        else
                        {
                            l = 0;
                        }
                        a = l;
                        int c;
                        Cancellable<T> d = obj;
        
                        int m;
        
                        if (d is _Canceled)
                        {
                            m = 1;
                        }
                        else
                        {
                            m = 0;
                        }
                        c = m;
                        // Equal tags mean the same case; otherwise false is returned without the
                        // items being looked at.
                        if (a == c)
                        {
                            if (this is Complete)
                            {
                                Complete e = (Complete)this;
                                Complete f = (Complete)obj;
                                 T g = e.item;
                                 T i = f.item;
                                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<T>(comp, g, i);
                            }

                            return true;
                        }
                    
                        return false;
                    }

                    return false;
                }

                return !(obj != null);
            }

            /// <summary>
            /// A null argument, or an object that is not a Cancellable&lt;T&gt;, gives false;
            /// anything else goes to the typed Equals, which uses F# generic equality for the
            /// items.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                Cancellable<T> a = obj as Cancellable<T>;
                if (a != null)
                {
                    return Equals((Cancellable<T>)a);
                }
                return false;
            }

            /// <summary>
            /// As Equals(object), except that the comparer is passed on to the item comparison.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                Cancellable<T> a = obj as Cancellable<T>;
                if (a != null)
                {
                    return Equals((Cancellable<T>)a, comp);
                }
                return false;
            }

            /// <summary>
            /// The IEquatable form: like Equals(Cancellable&lt;T&gt;, IEqualityComparer), but the
            /// items are compared with F# equivalence-relation generic equality instead of a
            /// supplied comparer.
            /// </summary>
            public bool Equals(Cancellable<T> obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int a;
                        Cancellable<T> b = this;
        
                        int l;
        
                        if (b is _Canceled)
                        {
                            l = 1;
                        }
                        else
                        {
                            l = 0;
                        }
                        a = l;
                        int c;
                        Cancellable<T> d = obj;
        
                        int m;
        
                        if (d is _Canceled)
                        {
                            m = 1;
                        }
                        else
                        {
                            m = 0;
                        }
                        c = m;
                        if (a == c)
                        {
                            if (this is Complete)
                            {
                                Complete e = (Complete)this;
                                Complete f = (Complete)obj;
                                 T g = e.item;
                                 T i = f.item;
                                // Equivalence-relation equality treats a floating-point NaN as
                                // equal to itself, so Complete(nan) equals another Complete(nan)
                                // here even where the comparer overload might not.
                                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<T>(g, i);
                            }

                            return true;
                        }
                    
                        return false;
                    }

                    return false;
                }

                return !(obj != null);
            }

            /// <summary>
            /// What the debugger shows when a Complete value is expanded: only the Item, with the
            /// wrapped object hidden.
            /// </summary>
            [SpecialName]
            internal class CompleteDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Cancellable<T>.Complete _obj;

                [DebuggerNonUserCode]
                public CompleteDebugView(Cancellable<T>.Complete obj)
                {
                    _obj = obj;
                }

                [DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                public T Item
                {
                    [DebuggerNonUserCode]
                    get
                    {
                        return _obj.item;
                    }
                }
            }

            /// <summary>
            /// Debugger view for Canceled; it keeps the object but shows no members, because the
            /// case has no data.
            /// </summary>
            [SpecialName]
            internal class CanceledDebugView
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Cancellable<T>._Canceled _obj;

                [DebuggerNonUserCode]
                public CanceledDebugView(Cancellable<T>._Canceled obj)
                {
                    _obj = obj;
                }
            }
        }

        /// <summary>
        /// An immutable pairing of a calendar with a color; the fields gwr and gws are set only in
        /// the constructor and read through the calendar and color properties.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class CalendarView : IEquatable<CalendarView>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal UnifiedCalendarVersion gwr;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Da.Shared.Color gws;

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public UnifiedCalendarVersion calendar
            {
                [DebuggerNonUserCode]
                get
                {
                    return gwr;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public Da.Shared.Color color
            {
                [DebuggerNonUserCode]
                get
                {
                    return gws;
                }
            }

            [DebuggerNonUserCode]
            public CalendarView(UnifiedCalendarVersion calendar, Da.Shared.Color color)
            {
                gwr = calendar;
                gws = color;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CalendarView, string>, Unit, string, string, CalendarView>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds color first and calendar second into a running value: each step adds the
            /// constant, the field's hash, and the running value shifted left by 6 plus shifted
            /// right by 2. Changing the order of the two steps changes every hash.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int a = 0;
                    int c = -1640531527;
                    Da.Shared.Color b = gws;
                    // The running value is still 0, so after this step it equals the constant plus
                    // the color hash.
                    a = c + (b.GetHashCode(comp) + ((a << 6) + (a >> 2)));
                    // The result from the color step is mixed into this step through the shift
                    // terms, so the final hash depends on both fields.
                    a = -1640531527 + (gwr.GetHashCode(comp) + ((a << 6) + (a >> 2)));
                    return a;
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Compares calendar before color with the given comparer; a mismatched calendar
            /// returns false without the colors being compared.
            /// </summary>
            public bool Equals(CalendarView obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        UnifiedCalendarVersion a = gwr;
                        UnifiedCalendarVersion b = obj.gwr;
                        if (a.Equals(b, comp))
                        {
                            Da.Shared.Color c = gws;
                            Da.Shared.Color d = obj.gws;
                            return c.Equals(d, comp);
                        }

                        return false;
                    }

                    return false;
                }

                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                CalendarView a = obj as CalendarView;
                if (a != null)
                {
                    return Equals((CalendarView)a);
                }
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                CalendarView b = this;
                CalendarView a = obj as CalendarView;
                if (a != null)
                {
                    return b.Equals((CalendarView)a, comp);
                }
                return false;
            }

            /// <summary>
            /// Same field order as the comparer overload, but each field uses its own Equals
            /// without a comparer.
            /// </summary>
            public bool Equals(CalendarView obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (gwr.Equals(obj.gwr))
                        {
                            Da.Shared.Color a = gws;
                            return a.Equals(obj.gws);
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
        }

        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public partial class GlobalActivityView : INotifyPropertyChanged
        {
            internal FSharpValueOption<int> id;
            internal string code;
            /// <summary>
            /// Raised by each setter only after the backing field has changed, with the property
            /// name as the event argument; handlers therefore read the new value.
            /// </summary>
            internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
            internal bool exists;
            internal string name;
            internal bool isMilestone;
            internal bool isCalloutActive;
            internal Da.Shared.Color color;

            /// <summary>
            /// Uses ordinal, case-sensitive string equality, so setting the same text again raises
            /// nothing, while changing only the letter case raises "Name".
            /// </summary>
            public string Name
            {
                get => name;
                set
                {
                    if (!string.Equals(value, name))
                    {
                        name = value;
                        ev.Trigger(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }

            /// <summary>
            /// Compares with F# generic structural equality, so a color equal in value to the
            /// stored one is not written and raises no "Color" notification.
            /// </summary>
            public Da.Shared.Color Color
            {
                set
                {
                    Da.Shared.Color a = color;
                    if (!value.Equals(a, LanguagePrimitives.GenericEqualityComparer))
                    {
                        color = value;
                        ev.Trigger(this, new PropertyChangedEventArgs("Color"));
                    }
                }
            }
        }

        /// <summary>
        /// An immutable description of a text encoding: the Encoding object (gwt), a name (gwu) and
        /// a region (gwv), all set only in the constructor.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed class FileEncoding : IEquatable<FileEncoding>, IStructuralEquatable
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal System.Text.Encoding gwt;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string gwu;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal string gwv;

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public System.Text.Encoding encoding
            {
                [DebuggerNonUserCode]
                get
                {
                    return gwt;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public string name
            {
                [DebuggerNonUserCode]
                get
                {
                    return gwu;
                }
            }

            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public string region
            {
                [DebuggerNonUserCode]
                get
                {
                    return gwv;
                }
            }

            [DebuggerNonUserCode]
            public FileEncoding(System.Text.Encoding encoding, string name, string region)
            {
                gwt = encoding;
                gwu = name;
                gwv = region;
            }

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FileEncoding, string>, Unit, string, string, FileEncoding>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds region, then name, then encoding into a running value, with the same
            /// add-constant-and-shift step as CalendarView; the two strings use string.GetHashCode,
            /// and only the encoding is hashed with the supplied comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int a = 0;
                    int c = -1640531527;
                    string b = gwv;
                    int i;
                    // A null region adds 0 instead of calling GetHashCode on null; the name step
                    // below treats null the same way.
                    if (b == null)
                    {
                        i = 0;
                    }
                    else
                    {
                        i = b.GetHashCode();
                    }
                    a = c + (i + ((a << 6) + (a >> 2)));
                    int e = -1640531527;
                    b = gwu;
                    int k;
                    if (b == null)
                    {
                        k = 0;
                    }
                    else
                    {
                        k = b.GetHashCode();
                    }
                    a = e + (k + ((a << 6) + (a >> 2)));
                    // The encoding is hashed last, through F# generic hashing with the supplied
                    // comparer, so it takes part in structural hashing like the other fields.
                    a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Text.Encoding>(comp, gwt) + ((a << 6) + (a >> 2)));
                    return a;
                }

                return 0;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Checks encoding, then name, then region, and stops at the first mismatch; only the
            /// encoding uses the comparer, while both strings use ordinal string.Equals, under
            /// which two nulls are equal.
            /// </summary>
            public bool Equals(FileEncoding obj, IEqualityComparer comp)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Text.Encoding>(comp, gwt, obj.gwt))
                        {
                            if (string.Equals(gwu, obj.gwu))
                            {
                                return string.Equals(gwv, obj.gwv);
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return !(obj != null);
            }

            public sealed override bool Equals(object obj)
            {
                FileEncoding a = obj as FileEncoding;
                if (a != null)
                {
                    return Equals((FileEncoding)a);
                }
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                FileEncoding b = this;
                FileEncoding a = obj as FileEncoding;
                if (a != null)
                {
                    return b.Equals((FileEncoding)a, comp);
                }
                return false;
            }

            /// <summary>
            /// Same order of checks as the comparer overload, but the encoding is compared with F#
            /// equivalence-relation generic equality.
            /// </summary>
            public bool Equals(FileEncoding obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Text.Encoding>(gwt, obj.gwt))
                        {
                            if (string.Equals(gwu, obj.gwu))
                            {
                                return string.Equals(gwv, obj.gwv);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return !(obj != null);
            }
        }

        /// <summary>
        /// Five numbered kinds, from 0 to 4; the explicit values fix each member's number
        /// regardless of the order in which members are declared.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.ObjectType)]
        public enum VirtualActivityType
        {
            Activity = 0,
            Lag = 1,
            Constraint = 2,
            ExternalStart = 3,
            Resume = 4,
        }

        [Serializable]
        internal sealed partial class CodePageFilter : FSharpFunc<FileEncoding, bool>
        {
            /// <summary>
            /// The code page passed to the constructor and held for the life of this function
            /// object.
            /// </summary>
            public int codePage;

            [DebuggerNonUserCode]
            internal CodePageFilter(int codePage)
                : base()
            {
                this.codePage = codePage;
            }
        }

        /// <summary>
        /// An F# function object that tests FileEncoding values against the name given at
        /// construction.
        /// </summary>
        [Serializable]
        internal sealed class NameFilter : FSharpFunc<FileEncoding, bool>
        {
            public string name;

            [DebuggerNonUserCode]
            internal NameFilter(string name)
                : base()
            {
                this.name = name;
            }

            /// <summary>
            /// True when the encoding's name field exactly equals the stored name under ordinal,
            /// case-sensitive comparison; a null stored name matches only an encoding whose name is
            /// also null.
            /// </summary>
            public override bool Invoke(FileEncoding enc)
            {
                return String.Equals(enc.gwu, name);
            }
        }
    }
}
