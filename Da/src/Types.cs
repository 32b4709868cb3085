/*
 * Provides shared lookup data and the field-by-field hashing, equality and ordering routines for
 * several Da record types. The two encoding lookups scan one static array and return the position
 * of the first entry that matches. Every hash routine starts at zero and folds field hashes
 * through combineHash in a fixed order, with null strings counted as zero. Most equality and
 * comparison routines are split into chained helpers: each checks its own keys, returns at the
 * first difference, and hands off to the next helper only on a tie. The file ends with a read-only
 * record that holds two connection strings.
 */
using System;

namespace Da {
  public static partial class Types {
    /// <summary>
    /// Each read forwards to the static value held in StartupCode.Types, so this member stores
    /// nothing itself.
    /// </summary>
    public static Tuple<int, int, int> version => StartupCode.Types.version;

    /// <summary>
    /// Both lookup methods below search this same array, so any index they return is a position in
    /// it.
    /// </summary>
    public static Types.FileEncoding[] encodings => StartupCode.Types.encodings;

    /// <summary>
    /// Array.tryFindIndex stops at the first element the filter accepts, so if several encodings
    /// share a code page, the earliest one wins. When nothing matches it yields None, and
    /// UtilFs.Option.toValueOption converts that result to the value-option form.
    /// </summary>
    public static Microsoft.FSharp.Core.FSharpValueOption<int> tryGetEncodingIdxByCodePage(int codePage) {
      return UtilFs.Option.toValueOption<int>(Microsoft.FSharp.Collections.ArrayModule.TryFindIndex<Types.FileEncoding>((Microsoft.FSharp.Core.FSharpFunc<Types.FileEncoding, bool>)new Types.CodePageFilter(codePage), encodings));
    }

    /// <summary>
    /// Works like the code-page lookup but applies NameFilter instead. The first matching position
    /// is returned, and a name with no match yields the converted form of None.
    /// </summary>
    public static Microsoft.FSharp.Core.FSharpValueOption<int> tryGetEncodingIdxByName(string name) {
      return UtilFs.Option.toValueOption<int>(Microsoft.FSharp.Collections.ArrayModule.TryFindIndex<Types.FileEncoding>((Microsoft.FSharp.Core.FSharpFunc<Types.FileEncoding, bool>)new Types.NameFilter(name), encodings));
    }

    /// <summary>
    /// Mixes one field hash into the running hash. The running value is shifted left by 6 and right
    /// by 2, the field hash is added, and the fixed constant is added last. For example, hash 4 and
    /// valueHash 0 give 256 + 1 + 0 = 257, plus the constant. In C#'s default unchecked context
    /// these additions wrap instead of throwing. The fold depends on order, so two records whose
    /// values are swapped between fields usually hash differently.
    /// </summary>
    private static int combineHash(int hash, int valueHash) {
      return -1640531527 + (valueHash + ((hash << 6) + (hash >> 2)));
    }

    /// <summary>
    /// Null maps to 0 so that records with missing strings can still be hashed. string.GetHashCode
    /// is randomized per process on modern .NET, so these hashes must not be stored or compared
    /// across runs.
    /// </summary>
    private static int hashOfString(string value) {
      return value == null ? 0 : value.GetHashCode();
    }

    /// <summary>
    /// Folds the fields in a fixed order, from AllFileProjects to XerId, with each boolean contributing 1 or 0.
    /// Any field that takes part in equality must also be hashed here, or equal records could land
    /// in different buckets.
    /// </summary>
    internal static int hashProjectInfoSda(System.Collections.IEqualityComparer comp, Types.ProjectInfoSDA @this, Microsoft.FSharp.Core.Unit unitVar) {
      int hash = 0;
      // GenericHashWithComparerIntrinsic falls back to the object's own GetHashCode here. For a
      // Dictionary that hash depends on the instance, not on its contents.
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.Dictionary<int, Drarotro.ProjectInfo>>(comp, @this.AllFileProjects));
      // Booleans add 1 or 0, so flipping a single flag changes the mixed value.
      hash = combineHash(hash, @this.IsInMergeMode ? 1 : 0);
      hash = combineHash(hash, @this.IsExternalStub ? 1 : 0);
      hash = combineHash(hash, @this.CriticalPathType.GetHashCode(comp));
      hash = combineHash(hash, @this.DefaultCalendarXerId.GetHashCode(comp));
      hash = combineHash(hash, @this.MustFinishBy.GetHashCode(comp));
      hash = combineHash(hash, @this.CurrentFinish.GetHashCode(comp));
      hash = combineHash(hash, @this.PlannedStart.GetHashCode(comp));
      hash = combineHash(hash, @this.RawDataDate.GetHashCode(comp));
      // DataDate is a plain DateTime rather than a value option, so it goes through the generic
      // hasher instead of a GetHashCode(comp) call.
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.DateTime>(comp, @this.DataDate));
      hash = combineHash(hash, @this.RootWbsXerId.GetHashCode(comp));
      hash = combineHash(hash, hashOfString(@this.ProjectName));
      hash = combineHash(hash, hashOfString(@this.ProjectId));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Text.Encoding>(comp, @this.FileEncoding));
      hash = combineHash(hash, hashOfString(@this.ContainingFile));
      hash = combineHash(hash, @this.XerId);
      return hash;
    }

    /// <summary>
    /// Second half of the field-by-field equality, reached only after equalsProjectInfoSdaMiddle
    /// has matched FileEncoding through PlannedStart. The scalar fields and both flags are checked first, so AllFileProjects is
    /// compared only when all of them already match.
    /// </summary>
    internal static bool equalsProjectInfoSdaTail(Types.ProjectInfoSDA @this, Types.ProjectInfoSDA obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
      Microsoft.FSharp.Core.FSharpValueOption<System.DateTime> thisDate = @this.CurrentFinish;
      Microsoft.FSharp.Core.FSharpValueOption<System.DateTime> objDate = obj.CurrentFinish;
      // Value-option equality treats two ValueNone values as equal and never matches ValueNone
      // with ValueSome. Two ValueSome values match only when their dates are equal.
      if (thisDate.Equals((object)objDate, comp)) {
        thisDate = @this.MustFinishBy;
        objDate = obj.MustFinishBy;
        if (thisDate.Equals((object)objDate, comp)) {
          Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.DefaultCalendarXerId;
          Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.DefaultCalendarXerId;
          if (thisValue.Equals((object)objValue, comp)) {
            Drarotro.CriticalPathType thisCriticalPath = @this.CriticalPathType;
            Drarotro.CriticalPathType objCriticalPath = obj.CriticalPathType;
            if (thisCriticalPath.Equals((object)objCriticalPath, comp)) {
              if (@this.IsExternalStub == obj.IsExternalStub) {
                if (@this.IsInMergeMode == obj.IsInMergeMode) {
                  return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Collections.Generic.Dictionary<int, Drarotro.ProjectInfo>>(comp, @this.AllFileProjects, obj.AllFileProjects);
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// First half of the field-by-field equality for ProjectInfoSDA. It checks FileEncoding,
    /// ProjectId, ProjectName, RootWbsXerId, DataDate, RawDataDate and PlannedStart in that order
    /// and returns false at the first mismatch. Only a full match continues into
    /// equalsProjectInfoSdaTail, so the result is true only when both halves pass.
    /// </summary>
    internal static bool equalsProjectInfoSdaMiddle(Types.ProjectInfoSDA @this, Types.ProjectInfoSDA obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
      // For System.Text.Encoding, generic equality defers to the encoding's own Equals.
      if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Text.Encoding>(comp, @this.FileEncoding, obj.FileEncoding)) {
        // Static string.Equals is ordinal and null-tolerant: two nulls are equal, and null never
        // equals a non-null string.
        if (string.Equals(@this.ProjectId, obj.ProjectId)) {
          if (string.Equals(@this.ProjectName, obj.ProjectName)) {
            Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.RootWbsXerId;
            Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.RootWbsXerId;
            if (thisValue.Equals((object)objValue, comp)) {
              // DateTime.Equals compares only ticks and ignores Kind, so a UTC value and a local
              // value with the same ticks count as equal.
              if (System.DateTime.Equals(@this.DataDate, obj.DataDate)) {
                Microsoft.FSharp.Core.FSharpValueOption<System.DateTime> thisDate = @this.RawDataDate;
                Microsoft.FSharp.Core.FSharpValueOption<System.DateTime> objDate = obj.RawDataDate;
                if (thisDate.Equals((object)objDate, comp)) {
                  thisDate = @this.PlannedStart;
                  objDate = obj.PlannedStart;
                  if (thisDate.Equals((object)objDate, comp)) {
                    // null is passed as the F# unit argument, which the callee does not use.
                    return equalsProjectInfoSdaTail(@this, obj, comp, null);
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// Folds seven calendar-version fields, from firstProject to id, starting at zero. The int
    /// fields go in directly and the two strings go through hashOfString, so a null calName or
    /// verName adds 0.
    /// </summary>
    internal static int hashUnifiedCalendarVersion(System.Collections.IEqualityComparer comp, Types.UnifiedCalendarVersion @this, Microsoft.FSharp.Core.Unit unitVar) {
      int hash = 0;
      hash = combineHash(hash, @this.firstProject);
      hash = combineHash(hash, @this.conversionFactors.GetHashCode(comp));
      hash = combineHash(hash, hashOfString(@this.calName));
      hash = combineHash(hash, hashOfString(@this.verName));
      hash = combineHash(hash, @this.processedId);
      hash = combineHash(hash, @this.calId);
      hash = combineHash(hash, @this.id);
      return hash;
    }

    /// <summary>
    /// Folds the node's fields from children to id. The children list and the parent are hashed
    /// through their own hash routines, so a node's hash also depends on how those routines treat
    /// its related nodes.
    /// </summary>
    internal static int hashUnifiedWbsNode(System.Collections.IEqualityComparer comp, Types.UnifiedWbsNode @this, Microsoft.FSharp.Core.Unit unitVar) {
      int hash = 0;
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.IReadOnlyList<Types.UnifiedWbsNode>>(comp, @this.children));
      hash = combineHash(hash, @this.parent.GetHashCode(comp));
      hash = combineHash(hash, @this.depth);
      // name is passed straight to combineHash as an int, so no null handling applies to it.
      hash = combineHash(hash, @this.name);
      hash = combineHash(hash, hashOfString(@this.fullCode));
      hash = combineHash(hash, hashOfString(@this.shortCode));
      hash = combineHash(hash, @this.id);
      return hash;
    }

    /// <summary>
    /// Hashes every lookup and relationship collection in the network, then the two counts. What
    /// each collection contributes depends on how the generic hasher treats its type.
    /// </summary>
    internal static int hashUnifiedNetwork(System.Collections.IEqualityComparer comp, Types.UnifiedNetwork @this, Microsoft.FSharp.Core.Unit unitVar) {
      int hash = 0;
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<int>>(comp, @this.activityFirstNames));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<string>>(comp, @this.activityNames));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Collections.Generic.Dictionary<string, int>>(comp, @this.activityCodeToId));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<string>>(comp, @this.activityCodes));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<Types.RelsHandle>>(comp, @this.unifiedSuccHandles));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<Types.RelsHandle>>(comp, @this.unifiedPredHandles));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<int>>(comp, @this.unifiedRelIdToSuccRelIdx));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Types.UnifiedRel[]>(comp, @this.unifiedSuccRels));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<Types.UnifiedRel>>(comp, @this.unifiedPredRels));
      hash = combineHash(hash, Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<Types.UnifiedRel>>(comp, @this.unifiedRels));
      // The counts are folded in last, so networks with identical collections but different
      // declared counts still hash differently.
      hash = combineHash(hash, @this.numRelationships);
      hash = combineHash(hash, @this.numActivities);
      return hash;
    }

    /// <summary>
    /// Last keys of the ordering: relType by its numeric enum value, then lag, then lagCalendar and drivingDate through
    /// the F# generic comparer.
    /// </summary>
    internal static int compareExternalRelationshipTail(Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate obj, Microsoft.FSharp.Core.Unit unitVar) {
      Drarotro.RelationshipType thisType = @this.relType;
      Drarotro.RelationshipType objType = obj.relType;
      // This idiom yields -1, 0 or 1 without subtracting, so it cannot overflow. For relType
      // values 3 and 5 it gives 0 - 1 = -1, and for equal values it gives 0 - 0 = 0.
      int typeResult = ((int)thisType > (int)objType ? 1 : 0) - ((int)thisType < (int)objType ? 1 : 0);
      if (typeResult < 0) {
        return typeResult;
      }
      else if (typeResult > 0) {
        return typeResult;
      }
      else {
        int thisNumber = @this.lag;
        int objNumber = obj.lag;
        // Same idiom for lag. For example, lag 10 against lag -2 gives 1 - 0 = 1, and the record
        // with the larger lag sorts after.
        int numberResult = (thisNumber > objNumber ? 1 : 0) - (thisNumber < objNumber ? 1 : 0);
        if (numberResult < 0) {
          return numberResult;
        }
        else if (numberResult > 0) {
          return numberResult;
        }
        else {
          // With the F# generic comparer, ValueNone sorts before any ValueSome and two ValueSome
          // values compare by their ints. For example, lagCalendar ValueSome 2 against ValueNone
          // returns a positive result, and drivingDate is never read.
          System.Collections.IComparer comparer = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
          Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.lagCalendar;
          Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.lagCalendar;
          int valueResult = thisValue.CompareTo((object)objValue, comparer);
          if (valueResult < 0) {
            return valueResult;
          }
          else if (valueResult > 0) {
            return valueResult;
          }
          else {
            thisValue = @this.drivingDate;
            objValue = obj.drivingDate;
            return thisValue.CompareTo((object)objValue, comparer);
          }
        }
      }
    }

    /// <summary>
    /// Middle keys are externalActRemStart, externalActRemFinish, externalActActualStart and externalActActualFinish, each with ValueNone first, followed by the tail.
    /// </summary>
    internal static int compareExternalRelationshipMiddle(Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate obj, Microsoft.FSharp.Core.Unit unitVar) {
      // Each of the four fields below is read from both records and compared only when every
      // earlier field tied.
      System.Collections.IComparer comparer = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
      Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.externalActRemStart;
      Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.externalActRemStart;
      // For example, externalActRemStart ValueSome 40 against ValueSome 12 returns positive here,
      // and the three later fields and the tail are skipped.
      int firstResult = thisValue.CompareTo((object)objValue, comparer);
      if (firstResult < 0) {
        return firstResult;
      }
      else if (firstResult > 0) {
        return firstResult;
      }
      else {
        thisValue = @this.externalActRemFinish;
        objValue = obj.externalActRemFinish;
        int secondResult = thisValue.CompareTo((object)objValue, comparer);
        if (secondResult < 0) {
          return secondResult;
        }
        else if (secondResult > 0) {
          return secondResult;
        }
        else {
          thisValue = @this.externalActActualStart;
          objValue = obj.externalActActualStart;
          int thirdResult = thisValue.CompareTo((object)objValue, comparer);
          if (thirdResult < 0) {
            return thirdResult;
          }
          else if (thirdResult > 0) {
            return thirdResult;
          }
          else {
            thisValue = @this.externalActActualFinish;
            objValue = obj.externalActActualFinish;
            int fourthResult = thisValue.CompareTo((object)objValue, comparer);
            if (fourthResult < 0) {
              return fourthResult;
            }
            else if (fourthResult > 0) {
              return fourthResult;
            }
            else {
              return compareExternalRelationshipTail(@this, obj, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Orders records by externalProjectName, externalProjectDataDate, externalActId and externalActName, with strings compared ordinally, then by the middle
    /// keys and the tail keys. The first key that differs decides the result.
    /// </summary>
    internal static int compareExternalRelationship(Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate obj, Microsoft.FSharp.Core.Unit unitVar) {
      // Ordinal comparison uses UTF-16 code units and ignores culture, so "B" (66) sorts before
      // "a" (97). A null string sorts before any non-null string.
      int firstResult = string.CompareOrdinal(@this.externalProjectName, obj.externalProjectName);
      if (firstResult < 0) {
        return firstResult;
      }
      else if (firstResult > 0) {
        return firstResult;
      }
      else {
        // The generic comparer is fetched only after the project names tie, because the first key
        // needs no comparer.
        System.Collections.IComparer comparer = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.externalProjectDataDate;
        Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.externalProjectDataDate;
        int valueResult = thisValue.CompareTo((object)objValue, comparer);
        if (valueResult < 0) {
          return valueResult;
        }
        else if (valueResult > 0) {
          return valueResult;
        }
        else {
          int thirdResult = string.CompareOrdinal(@this.externalActId, obj.externalActId);
          if (thirdResult < 0) {
            return thirdResult;
          }
          else if (thirdResult > 0) {
            return thirdResult;
          }
          else {
            int fourthResult = string.CompareOrdinal(@this.externalActName, obj.externalActName);
            if (fourthResult < 0) {
              return fourthResult;
            }
            else if (fourthResult > 0) {
              return fourthResult;
            }
            else {
              return compareExternalRelationshipMiddle(@this, obj, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Comparer-taking form of the tail ordering. A positive n is returned unchanged. Otherwise the
    /// code compares relType, lag, lagCalendar and drivingDate in that order, and the first key
    /// that differs decides the result.
    /// </summary>
    internal static int compareExternalRelationshipTailWithComparer(System.Collections.IComparer comp, Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate objTemp, int n, Microsoft.FSharp.Core.Unit unitVar) {
      if (n > 0) {
        return n;
      }
      else {
        Drarotro.RelationshipType thisType = @this.relType;
        Drarotro.RelationshipType objType = objTemp.relType;
        int typeResult = ((int)thisType > (int)objType ? 1 : 0) - ((int)thisType < (int)objType ? 1 : 0);
        if (typeResult < 0) {
          return typeResult;
        }
        else if (typeResult > 0) {
          return typeResult;
        }
        else {
          int thisNumber = @this.lag;
          int objNumber = objTemp.lag;
          int numberResult = (thisNumber > objNumber ? 1 : 0) - (thisNumber < objNumber ? 1 : 0);
          if (numberResult < 0) {
            return numberResult;
          }
          else if (numberResult > 0) {
            return numberResult;
          }
          else {
            Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.lagCalendar;
            Microsoft.FSharp.Core.FSharpValueOption<int> objValue = objTemp.lagCalendar;
            // The value options here use the supplied comp instead of the default generic
            // comparer, so a caller's comparer decides how the lagCalendar and drivingDate values
            // are ordered.
            int valueResult = thisValue.CompareTo((object)objValue, comp);
            if (valueResult < 0) {
              return valueResult;
            }
            else if (valueResult > 0) {
              return valueResult;
            }
            else {
              thisValue = @this.drivingDate;
              objValue = objTemp.drivingDate;
              return thisValue.CompareTo((object)objValue, comp);
            }
          }
        }
      }
    }

    /// <summary>
    /// Comparer-taking form of the middle ordering. It compares externalActRemStart,
    /// externalActRemFinish, externalActActualStart and externalActActualFinish with comp, returns
    /// the first negative result directly, and passes any other result on to the tail.
    /// </summary>
    internal static int compareExternalRelationshipMiddleWithComparer(System.Collections.IComparer comp, Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate objTemp, Microsoft.FSharp.Core.Unit unitVar) {
      Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.externalActRemStart;
      Microsoft.FSharp.Core.FSharpValueOption<int> objValue = objTemp.externalActRemStart;
      int firstResult = thisValue.CompareTo((object)objValue, comp);
      if (firstResult < 0) {
        return firstResult;
      }
      else if (firstResult > 0) {
        return firstResult;
      }
      else {
        thisValue = @this.externalActRemFinish;
        objValue = objTemp.externalActRemFinish;
        int secondResult = thisValue.CompareTo((object)objValue, comp);
        if (secondResult < 0) {
          return secondResult;
        }
        else if (secondResult > 0) {
          return secondResult;
        }
        else {
          thisValue = @this.externalActActualStart;
          objValue = objTemp.externalActActualStart;
          int thirdResult = thisValue.CompareTo((object)objValue, comp);
          if (thirdResult < 0) {
            return thirdResult;
          }
          else if (thirdResult > 0) {
            return thirdResult;
          }
          else {
            thisValue = @this.externalActActualFinish;
            objValue = objTemp.externalActActualFinish;
            int fourthResult = thisValue.CompareTo((object)objValue, comp);
            if (fourthResult < 0) {
              return fourthResult;
            }
            else {
              // fourthResult is zero or positive here. The callee returns a positive value
              // straight back through its n check, and zero goes on to relType.
              return compareExternalRelationshipTailWithComparer(comp, @this, objTemp, fourthResult, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Entry point of the comparer-based ordering. A positive n is returned at once. Otherwise the
    /// code compares externalProjectName, externalProjectDataDate, externalActId and
    /// externalActName, and only a full tie continues into the middle keys.
    /// </summary>
    internal static int compareExternalRelationshipWithComparer(System.Collections.IComparer comp, Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate objTemp, int n, Microsoft.FSharp.Core.Unit unitVar) {
      if (n > 0) {
        return n;
      }
      else {
        // The string keys stay ordinal even here, so comp affects only the value-option fields.
        int firstResult = string.CompareOrdinal(@this.externalProjectName, objTemp.externalProjectName);
        if (firstResult < 0) {
          return firstResult;
        }
        else if (firstResult > 0) {
          return firstResult;
        }
        else {
          Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.externalProjectDataDate;
          Microsoft.FSharp.Core.FSharpValueOption<int> objValue = objTemp.externalProjectDataDate;
          int valueResult = thisValue.CompareTo((object)objValue, comp);
          if (valueResult < 0) {
            return valueResult;
          }
          else if (valueResult > 0) {
            return valueResult;
          }
          else {
            int thirdResult = string.CompareOrdinal(@this.externalActId, objTemp.externalActId);
            if (thirdResult < 0) {
              return thirdResult;
            }
            else if (thirdResult > 0) {
              return thirdResult;
            }
            else {
              int fourthResult = string.CompareOrdinal(@this.externalActName, objTemp.externalActName);
              if (fourthResult < 0) {
                return fourthResult;
              }
              else if (fourthResult > 0) {
                return fourthResult;
              }
              else {
                return compareExternalRelationshipMiddleWithComparer(comp, @this, objTemp, null);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Folds the fields from drivingDate back to externalProjectId, the reverse of the comparison order. Ordering and
    /// hashing are independent; only equality has to agree with this hash.
    /// </summary>
    internal static int hashExternalRelationship(System.Collections.IEqualityComparer comp, Types.ExternalRelationshipWithDrivingDate @this, Microsoft.FSharp.Core.Unit unitVar) {
      // Unlike the comparison, this also folds in externalProjectId, which is the last value mixed
      // in.
      int hash = 0;
      hash = combineHash(hash, @this.drivingDate.GetHashCode(comp));
      hash = combineHash(hash, @this.lagCalendar.GetHashCode(comp));
      hash = combineHash(hash, @this.lag);
      // The enum goes in as its underlying int value, so two relationship types with the same
      // number hash the same.
      hash = combineHash(hash, (int)@this.relType);
      hash = combineHash(hash, @this.externalActActualFinish.GetHashCode(comp));
      hash = combineHash(hash, @this.externalActActualStart.GetHashCode(comp));
      hash = combineHash(hash, @this.externalActRemFinish.GetHashCode(comp));
      hash = combineHash(hash, @this.externalActRemStart.GetHashCode(comp));
      hash = combineHash(hash, hashOfString(@this.externalActName));
      hash = combineHash(hash, hashOfString(@this.externalActId));
      hash = combineHash(hash, @this.externalProjectDataDate.GetHashCode(comp));
      hash = combineHash(hash, hashOfString(@this.externalProjectName));
      hash = combineHash(hash, hashOfString(@this.externalProjectId));
      return hash;
    }

    /// <summary>
    /// Checks only externalActRemFinish through drivingDate; the earlier fields are left to the caller.
    /// </summary>
    internal static bool equalsExternalRelationshipTailWithComparer(Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
      // The && chain stops at the first mismatch, so drivingDate is compared only when every other
      // field already matches.
      return @this.externalActRemFinish.Equals((object)obj.externalActRemFinish, comp)
        && @this.externalActActualStart.Equals((object)obj.externalActActualStart, comp)
        && @this.externalActActualFinish.Equals((object)obj.externalActActualFinish, comp)
        && @this.relType == obj.relType
        && @this.lag == obj.lag
        && @this.lagCalendar.Equals((object)obj.lagCalendar, comp)
        && @this.drivingDate.Equals((object)obj.drivingDate, comp);
    }

    /// <summary>
    /// Starts at externalActId; fields before it are not checked here. ER equality behaves the same as the
    /// comparer-based form for these int value options.
    /// </summary>
    internal static bool equalsExternalRelationshipTail(Types.ExternalRelationshipWithDrivingDate @this, Types.ExternalRelationshipWithDrivingDate obj, Microsoft.FSharp.Core.Unit unitVar) {
      // string.Equals here is ordinal, unlike a culture-aware comparison, so strings that differ
      // only in case or accents do not match.
      if (string.Equals(@this.externalActId, obj.externalActId)) {
        if (string.Equals(@this.externalActName, obj.externalActName)) {
          // GenericEqualityERIntrinsic treats two ValueNone values as equal and otherwise compares
          // the contained ints.
          if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.externalActRemStart, obj.externalActRemStart)) {
            if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.externalActRemFinish, obj.externalActRemFinish)) {
              if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.externalActActualStart, obj.externalActActualStart)) {
                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.externalActActualFinish, obj.externalActActualFinish)) {
                  if (@this.relType == obj.relType) {
                    if (@this.lag == obj.lag) {
                      if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.lagCalendar, obj.lagCalendar)) {
                        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(@this.drivingDate, obj.drivingDate);
                      }
                      return false;
                    }
                    return false;
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// startToStartLagMode, progressedSchedulingMode, lagCalendarMode and defaultCalendarId are compared before the arrays, so the element-by-element checks run
    /// only when those scalars already match. F# generic equality compares arrays structurally,
    /// requiring the same length and equal elements in order.
    /// </summary>
    internal static bool equalsScheduleSnapshot(Types.ScheduleSnapshot @this, Types.ScheduleSnapshot obj, System.Collections.IEqualityComparer comp, Microsoft.FSharp.Core.Unit unitVar) {
      // The three mode fields are compared with ==, so they must hold the same underlying values
      // to match.
      if (@this.startToStartLagMode == obj.startToStartLagMode) {
        if (@this.progressedSchedulingMode == obj.progressedSchedulingMode) {
          if (@this.lagCalendarMode == obj.lagCalendarMode) {
            Microsoft.FSharp.Core.FSharpValueOption<int> thisValue = @this.defaultCalendarId;
            Microsoft.FSharp.Core.FSharpValueOption<int> objValue = obj.defaultCalendarId;
            if (thisValue.Equals((object)objValue, comp)) {
              // Array equality also needs the same length, so arrays of different lengths fail at
              // once.
              if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, @this.migratedResourceDependentActivities, obj.migratedResourceDependentActivities)) {
                if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<AlignedActivity<int, Microsoft.FSharp.Core.FSharpValueOption<int>, Microsoft.FSharp.Core.FSharpValueOption<int>, Microsoft.FSharp.Core.FSharpValueOption<int>>[]>(comp, @this.alignedActivities, obj.alignedActivities)) {
                  if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<int>>(comp, @this.activityXerIds, obj.activityXerIds)) {
                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<int>>(comp, @this.activityXerFinishes, obj.activityXerFinishes);
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return false;
    }

    [Serializable]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
    public sealed partial class ConnectionStrings : IEquatable<Types.ConnectionStrings>, System.Collections.IStructuralEquatable, IComparable<Types.ConnectionStrings>, IComparable, System.Collections.IStructuralComparable {
      /// <summary>
      /// Backing store for main. It is hidden from the debugger so that only the property shows,
      /// and it is set only by the constructor.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string mainField;

      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal string cacheField;

      /// <summary>
      /// Index 0 marks main as the record's first field for F# reflection and formatting, and cache
      /// at index 1 comes next.
      /// </summary>
      [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
      public string main {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        get {
          return mainField;
        }
      }

      [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
      public string cache {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        get {
          return cacheField;
        }
      }

      /// <summary>
      /// DynamicDependency keeps the type's public and non-public fields and properties from being
      /// trimmed while this constructor is kept. Reflection-based formatting in ToString relies on
      /// those members.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependencyAttribute(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Types.ConnectionStrings))]
      public ConnectionStrings(string main, string cache) {
        // Both arguments are stored as given with no checks, so either string may be null or
        // empty.
        mainField = main;
        cacheField = cache;
      }

      /// <summary>
      /// Formats the whole record with F#'s structured "%+A" specifier, so the output is built from
      /// the record's field layout and values.
      /// </summary>
      public override string ToString() {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<Types.ConnectionStrings, string>>((Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Types.ConnectionStrings, string>, Microsoft.FSharp.Core.Unit, string, string>)new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Types.ConnectionStrings, string>, Microsoft.FSharp.Core.Unit, string, string, Types.ConnectionStrings>("%+A")).Invoke(this);
      }
    }
  }
}
