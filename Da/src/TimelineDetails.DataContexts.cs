/*
 * Holds immutable F# record values that bundle activity views, icon and relationship values,
 * calendar diff counts, shift labels and calendar names, each set once through its constructor and
 * exposed through read-only properties. Each type implements value equality and hashing in two
 * forms: a plain one for Equals(object) and GetHashCode(), and one that takes an IEqualityComparer
 * for structural collections. The parameterless GetHashCode forwards to the comparer form with
 * F#'s generic equality comparer. CalendarDiffCategoryDataContext also defines an ordering, and
 * CalendarDiffLabeledShiftsDataContext hands its hashing and equality to labeledShiftsHash,
 * labeledShiftsEquals and labeledShiftsEqualsExceptLabel on TimelineDetails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.FSharp.Core;

namespace Da {
  public static partial class TimelineDetails
  {
    public sealed partial class ProgressIntervalLine1DataContext: IEquatable<ProgressIntervalLine1DataContext?>, IStructuralEquatable {
      /// <summary>
      /// Formats the record with F#'s structured "%+A" printf pattern, building the formatter on
      /// each call and applying it to this instance.
      /// </summary>
      public override string ToString() {
        FSharpFunc<ProgressIntervalLine1DataContext, string> arg10 = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ProgressIntervalLine1DataContext, string>>(new PrintfFormat<FSharpFunc<ProgressIntervalLine1DataContext, string>, Unit, string, string, ProgressIntervalLine1DataContext>("%+A"));
        return arg10.Invoke(this);
      }
      /// <summary>
      /// Mixes the fields in reverse order (eef, then eee, then eed), the reverse of the order
      /// Equals checks them; each step adds the field hash to the running value shifted left by 6
      /// and right by 2, plus a fixed constant, and int overflow wraps in unchecked C#.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this == null) return 0;
        int hash = 0;
        // The bool eef contributes 1 or 0, so true and false give different hashes.
        hash = -1640531527 + ((eef? 1: 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (eee.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Types.GlobalActivityView>(comp, eed) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      /// <summary>
      /// Routes through the comparer overload, so both hash paths mix the same fields in the same
      /// order.
      /// </summary>
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Compares eed first through the comparer, then eee with the same comparer, then eef, and
      /// stops at the first mismatch. A null obj gives false.
      /// </summary>
      public bool Equals(ProgressIntervalLine1DataContext obj, IEqualityComparer comp) {
        return (this == null)? obj == null: (obj != null)? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Types.GlobalActivityView>(comp, eed, obj.eed)? eee.Equals((object)obj.eee, comp)? eef == obj.eef: false: false: false;
      }
      /// <summary>
      /// A null argument or one of another type fails the pattern match and yields false rather
      /// than throwing.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp) {
        var o = this;
        return ((obj as ProgressIntervalLine1DataContext) is ProgressIntervalLine1DataContext other)? o.Equals(other, comp): false;
      }
      /// <summary>
      /// Same field order as the comparer overload, but eed uses F#'s ER equality intrinsic and eee
      /// its own Equals, so no comparer is passed down.
      /// </summary>
      public bool Equals(ProgressIntervalLine1DataContext? obj) {
        return (this == null)? obj == null: (obj != null)? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Types.GlobalActivityView>(eed, obj.eed)? eee.Equals(obj.eee)? eef == obj.eef: false: false: false;
      }
      public sealed override bool Equals(object? obj) {
        return (obj as ProgressIntervalLine1DataContext is ProgressIntervalLine1DataContext other)? Equals(other): false;
      }
    }
    /// <summary>
    /// Record whose three fields are fixed at construction, with equality and hashing over all
    /// three but no ordering.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class NetworkRevisionDetailActivityDataContext: IEquatable<NetworkRevisionDetailActivityDataContext?>, IStructuralEquatable {
      /// <summary>
      /// The backing fields are hidden from the debugger, so the debugger shows the properties
      /// below instead.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Types.GlobalActivityView _activityView;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Drarotro.RelationshipType _successorType;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Shared.IconMode _iconMode;
      /// <summary>
      /// The CompilationMapping index gives the field's position in the record (activityView 0,
      /// iconMode 1, successorType 2), which matches the constructor's argument order even though
      /// the backing fields are declared in another order.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Types.GlobalActivityView activityView {
        [DebuggerNonUserCode]
        get {
          return _activityView;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public Shared.IconMode iconMode {
        [DebuggerNonUserCode]
        get {
          return _iconMode;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Drarotro.RelationshipType successorType {
        [DebuggerNonUserCode]
        get {
          return _successorType;
        }
      }
      /// <summary>
      /// DynamicDependency tells the .NET trimmer to keep every field and property of this type, so
      /// reflection-based printing such as "%+A" still finds them after trimming.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(NetworkRevisionDetailActivityDataContext))]
      public NetworkRevisionDetailActivityDataContext(Types.GlobalActivityView activityView, Shared.IconMode iconMode, Drarotro.RelationshipType successorType) {
        _activityView = activityView;
        _iconMode = iconMode;
        _successorType = successorType;
      }
      public override string ToString() {
        FSharpFunc<NetworkRevisionDetailActivityDataContext, string> arg10 = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<NetworkRevisionDetailActivityDataContext, string>>(new PrintfFormat<FSharpFunc<NetworkRevisionDetailActivityDataContext, string>, Unit, string, string, NetworkRevisionDetailActivityDataContext>("%+A"));
        return arg10.Invoke(this);
      }
      /// <summary>
      /// Combines successorType, then iconMode, then activityView, reversing the record's field
      /// order; only activityView is hashed through the comparer.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this == null) return 0;
        int hash = 0;
        // The two enum-typed fields contribute their integer values directly, so two members with
        // equal underlying values hash alike.
        hash = -1640531527 + ((int)_successorType + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((int)_iconMode + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Types.GlobalActivityView>(comp, _activityView) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Checks activityView through the comparer first, then iconMode and successorType with ==,
      /// and returns false at the first mismatch or when obj is null.
      /// </summary>
      public bool Equals(NetworkRevisionDetailActivityDataContext obj, IEqualityComparer comp) {
        return (this == null)? obj == null: (obj != null)? LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Types.GlobalActivityView>(comp, _activityView, obj._activityView)? _iconMode == obj._iconMode? _successorType == obj._successorType: false: false: false;
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var o = this;
        return ((obj as NetworkRevisionDetailActivityDataContext) is NetworkRevisionDetailActivityDataContext other)? o.Equals(other, comp): false;
      }
      /// <summary>
      /// The same checks as the comparer overload, but activityView goes through F#'s ER equality
      /// intrinsic instead of a passed comparer.
      /// </summary>
      public bool Equals(NetworkRevisionDetailActivityDataContext? obj) {
        return (this == null)? obj == null: (obj != null)? LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Types.GlobalActivityView>(_activityView, obj._activityView)? _iconMode == obj._iconMode? _successorType == obj._successorType: false: false: false;
      }
      public sealed override bool Equals(object? obj) {
        return (obj as NetworkRevisionDetailActivityDataContext is NetworkRevisionDetailActivityDataContext other)? Equals(other): false;
      }
    }
    /// <summary>
    /// A two-field record that also defines an ordering, used both for equality and for sorting
    /// categories.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CalendarDiffCategoryDataContext: IEquatable<CalendarDiffCategoryDataContext?>, IStructuralEquatable, IComparable<CalendarDiffCategoryDataContext?>, IComparable, IStructuralComparable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _isStandard;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _numEditedDays;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public bool isStandard {
        [DebuggerNonUserCode]
        get {
          return _isStandard;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int numEditedDays {
        [DebuggerNonUserCode]
        get {
          return _numEditedDays;
        }
      }
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CalendarDiffCategoryDataContext))]
      public CalendarDiffCategoryDataContext(bool isStandard, int numEditedDays) {
        _isStandard = isStandard;
        _numEditedDays = numEditedDays;
      }
      public override string ToString() {
        FSharpFunc<CalendarDiffCategoryDataContext, string> arg10 = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CalendarDiffCategoryDataContext, string>>(new PrintfFormat<FSharpFunc<CalendarDiffCategoryDataContext, string>, Unit, string, string, CalendarDiffCategoryDataContext>("%+A"));
        return arg10.Invoke(this);
      }
      /// <summary>
      /// Orders first by isStandard and then by numEditedDays. Any instance is greater than null,
      /// and the result is always -1, 0 or 1.
      /// </summary>
      public int CompareTo(CalendarDiffCategoryDataContext? obj) {
        if (this == null) return (obj == null)? 0: -1;
        if (obj == null) return 1;
        // false counts as 0 and true as 1, so a non-standard category comes first: comparing false
        // with true gives 0 - 1 = -1.
        int n = (_isStandard? 1: 0) - (obj._isStandard? 1: 0);
        if (n != 0) return n;
        // Subtracting two comparison flags instead of the two ints avoids overflow; for example 2
        // against 5 gives 0 - 1 = -1, and 5 against 2 gives 1 - 0 = 1.
        return (_numEditedDays > obj._numEditedDays? 1: 0) - (_numEditedDays < obj._numEditedDays? 1: 0);
      }
      /// <summary>
      /// The cast throws InvalidCastException for an object of another type, and a null cast
      /// through stays null, which compares as less than this.
      /// </summary>
      public int CompareTo(object? obj) {
        return CompareTo((CalendarDiffCategoryDataContext)obj);
      }
      /// <summary>
      /// The comparer is ignored because both fields are compared directly; the cast rules are the
      /// same as in the single-argument overload.
      /// </summary>
      public int CompareTo(object? obj, IComparer comp) {
        var other = (CalendarDiffCategoryDataContext)obj;
        return CompareTo(other);
      }
      /// <summary>
      /// Trace with numEditedDays 3 and isStandard true: the first step gives -1640531527 + 3 =
      /// -1640531524. In the second step, shifting left by 6 wraps to -1914802432 and shifting
      /// right by 2 gives -410132881. Their sum wraps to 1970031983, adding 1 gives 1970031984, and
      /// adding the constant gives 329500457.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this == null) return 0;
        int hash = 0;
        // numEditedDays goes in as its raw int value, before the flag, so the two fields are not
        // combined symmetrically.
        hash = -1640531527 + (_numEditedDays + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((_isStandard? 1: 0) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// The comparer goes unused because both fields are plain values compared with ==; the result
      /// agrees with CompareTo returning 0.
      /// </summary>
      public bool Equals(CalendarDiffCategoryDataContext obj, IEqualityComparer comp) {
        return (this == null)? obj == null: (obj != null)? _isStandard == obj._isStandard? _numEditedDays == obj._numEditedDays: false: false;
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var o = this;
        return ((obj as CalendarDiffCategoryDataContext) is CalendarDiffCategoryDataContext other)? o.Equals(other, comp): false;
      }
      public bool Equals(CalendarDiffCategoryDataContext? obj) {
        return (this == null)? obj == null: (obj != null)? _isStandard == obj._isStandard? _numEditedDays == obj._numEditedDays: false: false;
      }
      public sealed override bool Equals(object? obj) {
        return (obj as CalendarDiffCategoryDataContext is CalendarDiffCategoryDataContext other)? Equals(other): false;
      }
    }
    /// <summary>
    /// A row of a calendar diff: a label with layout hints and a sequence of shift labels. Its
    /// equality and hashing are handed to helpers on TimelineDetails.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CalendarDiffLabeledShiftsDataContext: IEquatable<CalendarDiffLabeledShiftsDataContext?>, IStructuralEquatable {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _label;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _isLabelMonospace;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal double _labelMinWidth;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _isEmphasized;
      /// <summary>
      /// Kept as a plain IEnumerable, so the record holds whatever sequence the caller passed, and
      /// how it is compared is decided by the TimelineDetails helpers.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal IEnumerable<Shared.CalendarDiffShiftLabel> _shiftLabels;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _areShiftLabelsMonospace;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal double _leftIndentation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _hasChildren;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string label {
        [DebuggerNonUserCode]
        get {
          return _label;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public bool isLabelMonospace {
        [DebuggerNonUserCode]
        get {
          return _isLabelMonospace;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public double labelMinWidth {
        [DebuggerNonUserCode]
        get {
          return _labelMinWidth;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public bool isEmphasized {
        [DebuggerNonUserCode]
        get {
          return _isEmphasized;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public IEnumerable<Shared.CalendarDiffShiftLabel> shiftLabels {
        [DebuggerNonUserCode]
        get {
          return _shiftLabels;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public bool areShiftLabelsMonospace {
        [DebuggerNonUserCode]
        get {
          return _areShiftLabelsMonospace;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public double leftIndentation {
        [DebuggerNonUserCode]
        get {
          return _leftIndentation;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public bool hasChildren {
        [DebuggerNonUserCode]
        get {
          return _hasChildren;
        }
      }
      /// <summary>
      /// Stores all eight arguments unchanged, with no checks. The field positions 0 to 7 follow
      /// this parameter order.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CalendarDiffLabeledShiftsDataContext))]
      public CalendarDiffLabeledShiftsDataContext(string label, bool isLabelMonospace, double labelMinWidth, bool isEmphasized, IEnumerable<Shared.CalendarDiffShiftLabel> shiftLabels, bool areShiftLabelsMonospace, double leftIndentation, bool hasChildren) {
        _label = label;
        _isLabelMonospace = isLabelMonospace;
        _labelMinWidth = labelMinWidth;
        _isEmphasized = isEmphasized;
        _shiftLabels = shiftLabels;
        _areShiftLabelsMonospace = areShiftLabelsMonospace;
        _leftIndentation = leftIndentation;
        _hasChildren = hasChildren;
      }
      public override string ToString() {
        FSharpFunc<CalendarDiffLabeledShiftsDataContext, string> arg10 = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CalendarDiffLabeledShiftsDataContext, string>>(new PrintfFormat<FSharpFunc<CalendarDiffLabeledShiftsDataContext, string>, Unit, string, string, CalendarDiffLabeledShiftsDataContext>("%+A"));
        return arg10.Invoke(this);
      }
      /// <summary>
      /// All hashing goes to labeledShiftsHash, passing the comparer and this instance.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        return (this == null)? 0: TimelineDetails.labeledShiftsHash(comp, this, null);
      }
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
      /// <summary>
      /// Comparer-based equality is handed to labeledShiftsEquals with both instances and the
      /// comparer.
      /// </summary>
      public bool Equals(CalendarDiffLabeledShiftsDataContext obj, IEqualityComparer comp) {
        return (this == null)? obj == null: TimelineDetails.labeledShiftsEquals(this, obj, comp, null);
      }
      public bool Equals(object obj, IEqualityComparer comp) {
        var o = this;
        return ((obj as CalendarDiffLabeledShiftsDataContext) is CalendarDiffLabeledShiftsDataContext other)? o.Equals(other, comp): false;
      }
      public bool Equals(CalendarDiffLabeledShiftsDataContext? obj) {
        // Checks label first with ordinal string equality and only then calls
        // labeledShiftsEqualsExceptLabel for the other fields, so a differing label returns false
        // without calling the helper.
        return (this == null)? obj == null: (obj != null)? string.Equals(_label, obj.label)? TimelineDetails.labeledShiftsEqualsExceptLabel(this, obj, null): false: false;
      }
      public sealed override bool Equals(object? obj) {
        return (obj as CalendarDiffLabeledShiftsDataContext is CalendarDiffLabeledShiftsDataContext other)? Equals(other): false;
      }
    }
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class CalendarAssigmentRevisedRootNodeDataContext: IEquatable<CalendarAssigmentRevisedRootNodeDataContext?>, IStructuralEquatable {
      /// <summary>
      /// activityView is typed as object here, so hashing it relies on the runtime type's generic
      /// hash.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal object _activityView;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _beforeCalendarName;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _afterCalendarName;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public object activityView {
        [DebuggerNonUserCode]
        get {
          return _activityView;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string beforeCalendarName {
        [DebuggerNonUserCode]
        get {
          return _beforeCalendarName;
        }
      }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string afterCalendarName {
        [DebuggerNonUserCode]
        get {
          return _afterCalendarName;
        }
      }
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(CalendarAssigmentRevisedRootNodeDataContext))]
      public CalendarAssigmentRevisedRootNodeDataContext(object activityView, string beforeCalendarName, string afterCalendarName) {
        _activityView = activityView;
        _beforeCalendarName = beforeCalendarName;
        _afterCalendarName = afterCalendarName;
      }
      public override string ToString() {
        FSharpFunc<CalendarAssigmentRevisedRootNodeDataContext, string> arg10 = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CalendarAssigmentRevisedRootNodeDataContext, string>>(new PrintfFormat<FSharpFunc<CalendarAssigmentRevisedRootNodeDataContext, string>, Unit, string, string, CalendarAssigmentRevisedRootNodeDataContext>("%+A"));
        return arg10.Invoke(this);
      }
      /// <summary>
      /// Mixes afterCalendarName, then beforeCalendarName, then activityView, using the same
      /// shift-and-constant step as the other records.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp) {
        if (this == null) return 0;
        int hash = 0;
        // A null name contributes 0. A non-null name uses string.GetHashCode rather than the
        // passed comparer, so this part of the hash does not depend on comp.
        hash = -1640531527 + ((_afterCalendarName == null? 0: ((object)_afterCalendarName).GetHashCode()) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((_beforeCalendarName == null? 0: ((object)_beforeCalendarName).GetHashCode()) + ((hash << 6) + (hash >> 2)));
        // Only activityView goes through the comparer; F#'s generic hash handles whatever object
        // it holds.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<object>(comp, _activityView) + ((hash << 6) + (hash >> 2)));
        return hash;
      }
      /// <summary>
      /// Uses F#'s generic equality comparer, so both hash entry points agree.
      /// </summary>
      public sealed override int GetHashCode() {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
    }
  }
}
