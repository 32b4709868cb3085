/*
 * Builds the F# function values that read and change two sort-key slots for each of three
 * synthetic activity event kinds: external predecessor modified, WBS node changed and name
 * changed. Each kind and slot has four functions. One finds the position of the stored key within
 * the shared activityBeforeAfterFloatKeys array, and another turns a position back into a
 * ChangeRevisionSortKey message. A third reports whether the slot's direction is Ascending, and a
 * fourth turns a boolean back into a ChangeRevisionSortKeyDirection message. Every function reads
 * only the RevisionSortKeys in the second item of its argument; the generic inner pair is ignored.
 */
namespace Da;

using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Shared;
using static TimelineModule;

public static partial class Program {
  internal sealed partial class ss<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    /// <summary>
    /// Finds the position of slot 1's external-predecessor key in activityBeforeAfterFloatKeys by
    /// handing a st predicate to Array.findIndex. Array.findIndex raises when nothing matches, so
    /// the stored key must be one of that array's entries.
    /// </summary>
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new st(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Predicate built by ss for one lookup, matching array entries against the key in
  /// ExternalPredecessorModifiedSortKey1.
  /// </summary>
  [Serializable]
  internal sealed class st : FSharpFunc<RevisionKey, bool> {
    /// <summary>
    /// Sort keys captured when the predicate was built; later changes to the model do not reach an
    /// existing instance.
    /// </summary>
    public RevisionSortKeys r;
    internal st(RevisionSortKeys r) {
      this.r = r;
    }
    /// <summary>
    /// Item1 of the slot tuple is the RevisionKey and Item2 is its direction. F# generic equality
    /// compares keys structurally, so an equal key matches even if it is a different object.
    /// </summary>
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.ExternalPredecessorModifiedSortKey1;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Reverse of ss: maps a chosen position back to the key at that position and wraps it for slot 1
  /// of the external-predecessor kind. idx must lie within activityBeforeAfterFloatKeys, or the
  /// indexer throws.
  /// </summary>
  [Serializable]
  internal sealed class su<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityExternalPredecessorModifiedKind, 1, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// True only when slot 1's external-predecessor direction is Ascending, so any other direction
  /// value reads as false.
  /// </summary>
  [Serializable]
  internal sealed class sv<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.ExternalPredecessorModifiedSortKey1;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  /// <summary>
  /// Reverse of sv: turns the boolean back into a direction message for slot 1. Only the direction
  /// depends on isAsc; the kind and slot are the same in both branches.
  /// </summary>
  [Serializable]
  internal sealed class sw<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      SyntheticEventKind kind;
      int slot;
      RevisionKeyDirection direction;
      // Example: isAsc true yields (ActivityExternalPredecessorModifiedKind, 1, Ascending), and
      // false yields the same kind and slot with Descending.
      if (isAsc) {
        slot = 1;
        kind = SyntheticEventKind.ActivityExternalPredecessorModifiedKind;
        direction = RevisionKeyDirection.Ascending;
      }
      else {
        slot = 1;
        kind = SyntheticEventKind.ActivityExternalPredecessorModifiedKind;
        direction = RevisionKeyDirection.Descending;
      }
      return Msg.NewChangeRevisionSortKeyDirection(kind, slot, direction);
    }
  }
  /// <summary>
  /// Same lookup as ss but for slot 2, using the sy predicate. It searches the same key array, so
  /// both slots offer the same choices.
  /// </summary>
  [Serializable]
  internal sealed class sx<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new sy(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Matches array entries against the key stored in ExternalPredecessorModifiedSortKey2.
  /// </summary>
  [Serializable]
  internal sealed class sy : FSharpFunc<RevisionKey, bool> {
    public RevisionSortKeys r;
    internal sy(RevisionSortKeys r) {
      this.r = r;
    }
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.ExternalPredecessorModifiedSortKey2;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Slot 2 counterpart of su. The key comes from the same array that sx searched, so a position
  /// from sx maps back to the stored key.
  /// </summary>
  [Serializable]
  internal sealed class sz<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityExternalPredecessorModifiedKind, 2, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// Reports whether slot 2's external-predecessor direction is Ascending.
  /// </summary>
  [Serializable]
  internal sealed class ta<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.ExternalPredecessorModifiedSortKey2;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  /// <summary>
  /// Builds the direction message for slot 2 of the external-predecessor kind, with Descending
  /// whenever isAsc is false.
  /// </summary>
  [Serializable]
  internal sealed class tb<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      SyntheticEventKind kind;
      int slot;
      RevisionKeyDirection direction;
      if (isAsc) {
        slot = 2;
        kind = SyntheticEventKind.ActivityExternalPredecessorModifiedKind;
        direction = RevisionKeyDirection.Ascending;
      }
      else {
        slot = 2;
        kind = SyntheticEventKind.ActivityExternalPredecessorModifiedKind;
        direction = RevisionKeyDirection.Descending;
      }
      return Msg.NewChangeRevisionSortKeyDirection(kind, slot, direction);
    }
  }
  /// <summary>
  /// Ignores its argument and returns the activityBeforeAfterFloatLabels array itself, not a copy.
  /// </summary>
  [Serializable]
  internal sealed class tc<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, string[]> {
    public override string[] Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return activityBeforeAfterFloatLabels;
    }
  }
  /// <summary>
  /// Finds the position of slot 1's WBS-node-changed key in the same activityBeforeAfterFloatKeys
  /// array used by the external-predecessor slots. It raises if the key is absent.
  /// </summary>
  [Serializable]
  internal sealed class td<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new te(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Matches array entries against the key stored in WbsNodeChangedSortKey1.
  /// </summary>
  [Serializable]
  internal sealed class te : FSharpFunc<RevisionKey, bool> {
    public RevisionSortKeys r;
    internal te(RevisionSortKeys r) {
      this.r = r;
    }
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.WbsNodeChangedSortKey1;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Maps a position to a ChangeRevisionSortKey message for slot 1 of ActivityWbsNodeChangedKind.
  /// idx must be a valid index into activityBeforeAfterFloatKeys.
  /// </summary>
  [Serializable]
  internal sealed class tf<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityWbsNodeChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// True only when slot 1's WBS-node-changed direction equals Ascending.
  /// </summary>
  [Serializable]
  internal sealed class tg<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.WbsNodeChangedSortKey1;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  /// <summary>
  /// Direction message for slot 1 of the WBS kind. For example, false gives
  /// (ActivityWbsNodeChangedKind, 1, Descending).
  /// </summary>
  [Serializable]
  internal sealed class th<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      SyntheticEventKind kind;
      int slot;
      RevisionKeyDirection direction;
      if (isAsc) {
        slot = 1;
        kind = SyntheticEventKind.ActivityWbsNodeChangedKind;
        direction = RevisionKeyDirection.Ascending;
      }
      else {
        slot = 1;
        kind = SyntheticEventKind.ActivityWbsNodeChangedKind;
        direction = RevisionKeyDirection.Descending;
      }
      return Msg.NewChangeRevisionSortKeyDirection(kind, slot, direction);
    }
  }
  /// <summary>
  /// Slot 2 lookup for the WBS kind, using the tj predicate over activityBeforeAfterFloatKeys.
  /// </summary>
  [Serializable]
  internal sealed class ti<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new tj(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Matches array entries against the key stored in WbsNodeChangedSortKey2.
  /// </summary>
  [Serializable]
  internal sealed class tj : FSharpFunc<RevisionKey, bool> {
    public RevisionSortKeys r;
    internal tj(RevisionSortKeys r) {
      this.r = r;
    }
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.WbsNodeChangedSortKey2;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Maps a position to a ChangeRevisionSortKey message for slot 2 of ActivityWbsNodeChangedKind.
  /// </summary>
  [Serializable]
  internal sealed class tk<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityWbsNodeChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// Reports whether slot 2's WBS-node-changed direction is Ascending.
  /// </summary>
  [Serializable]
  internal sealed class tl<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.WbsNodeChangedSortKey2;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  /// <summary>
  /// Direction message for slot 2 of the WBS kind, with Ascending when isAsc is true and Descending
  /// otherwise.
  /// </summary>
  [Serializable]
  internal sealed class tm<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      SyntheticEventKind kind;
      int slot;
      RevisionKeyDirection direction;
      if (isAsc) {
        slot = 2;
        kind = SyntheticEventKind.ActivityWbsNodeChangedKind;
        direction = RevisionKeyDirection.Ascending;
      }
      else {
        slot = 2;
        kind = SyntheticEventKind.ActivityWbsNodeChangedKind;
        direction = RevisionKeyDirection.Descending;
      }
      return Msg.NewChangeRevisionSortKeyDirection(kind, slot, direction);
    }
  }
  /// <summary>
  /// Returns the same labels array as tc, whatever argument it is given.
  /// </summary>
  [Serializable]
  internal sealed class tn<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, string[]> {
    public override string[] Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return activityBeforeAfterFloatLabels;
    }
  }
  /// <summary>
  /// Finds the position of slot 1's name-changed key in activityBeforeAfterFloatKeys. As with the
  /// other finders, an absent key makes Array.findIndex raise.
  /// </summary>
  [Serializable]
  internal sealed class to<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new tp(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Matches array entries against the key stored in NameChangedSortKey1.
  /// </summary>
  [Serializable]
  internal sealed class tp : FSharpFunc<RevisionKey, bool> {
    public RevisionSortKeys r;
    internal tp(RevisionSortKeys r) {
      this.r = r;
    }
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.NameChangedSortKey1;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Maps a position to a ChangeRevisionSortKey message for slot 1 of ActivityNameChangedKind.
  /// </summary>
  [Serializable]
  internal sealed class tq<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityNameChangedKind, 1, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// True only when slot 1's name-changed direction is Ascending.
  /// </summary>
  [Serializable]
  internal sealed class tr<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.NameChangedSortKey1;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  /// <summary>
  /// Direction message for slot 1 of the name-changed kind. The kind and slot are fixed, and the
  /// boolean picks only Ascending or Descending.
  /// </summary>
  [Serializable]
  internal sealed class tt<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(bool isAsc, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      SyntheticEventKind kind;
      int slot;
      RevisionKeyDirection direction;
      if (isAsc) {
        slot = 1;
        kind = SyntheticEventKind.ActivityNameChangedKind;
        direction = RevisionKeyDirection.Ascending;
      }
      else {
        slot = 1;
        kind = SyntheticEventKind.ActivityNameChangedKind;
        direction = RevisionKeyDirection.Descending;
      }
      return Msg.NewChangeRevisionSortKeyDirection(kind, slot, direction);
    }
  }
  /// <summary>
  /// Slot 2 lookup for the name-changed kind, using the tv predicate.
  /// </summary>
  [Serializable]
  internal sealed class tu<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, int> {
    public override int Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      return ArrayModule.FindIndex<RevisionKey>(new tv(sortKeys), activityBeforeAfterFloatKeys);
    }
  }
  /// <summary>
  /// Matches array entries against the key stored in NameChangedSortKey2.
  /// </summary>
  [Serializable]
  internal sealed class tv : FSharpFunc<RevisionKey, bool> {
    public RevisionSortKeys r;
    internal tv(RevisionSortKeys r) {
      this.r = r;
    }
    public override bool Invoke(RevisionKey key) {
      RevisionKey selected;
      var sortKey = r.NameChangedSortKey2;
      selected = sortKey.Item1;
      return key.Equals(selected, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  
  /// <summary>
  /// Maps a position to a ChangeRevisionSortKey message for slot 2 of ActivityNameChangedKind,
  /// indexing the same array that tu searched.
  /// </summary>
  [Serializable]
  internal sealed class tw<a, b> : OptimizedClosures.FSharpFunc<int, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
    public override Msg Invoke(int idx, Tuple<Tuple<a, b>, RevisionSortKeys> _) {
      return Msg.NewChangeRevisionSortKey(SyntheticEventKind.ActivityNameChangedKind, 2, activityBeforeAfterFloatKeys[idx]);
    }
  }
  /// <summary>
  /// Reports whether slot 2's name-changed direction is Ascending.
  /// </summary>
  [Serializable]
  internal sealed class tx<a, b> : FSharpFunc<Tuple<Tuple<a, b>, RevisionSortKeys>, bool> {
    public override bool Invoke(Tuple<Tuple<a, b>, RevisionSortKeys> tupledArg) {
      RevisionSortKeys sortKeys = tupledArg.Item2;
      RevisionKeyDirection direction;
      var sortKey = sortKeys.NameChangedSortKey2;
      direction = sortKey.Item2;
      RevisionKeyDirection ascending = RevisionKeyDirection.Ascending;
      return direction.Equals(ascending, LanguagePrimitives.GenericEqualityComparer);
    }
  }
  [Serializable]
  internal sealed partial class ty<a, b> : OptimizedClosures.FSharpFunc<bool, Tuple<Tuple<a, b>, RevisionSortKeys>, Msg> {
  }
}
