/*
 * Gives several report records field-by-field equality, hashing and ordering, and supplies helpers
 * that pick one path out of a successor graph, turn it into code and name fragments, reshape
 * arrays of driving-path intervals around a revision index, and format a date range as text
 * fragments. The equality methods check fields one at a time and return false at the first
 * mismatch. The ordering methods return the first nonzero field comparison. The hash methods all
 * fold their fields with the same shift-and-add step in unchecked int arithmetic.
 * PathCodesAndNames drives FollowPath on caller-supplied lists that it clears first, so the same
 * buffers can be passed on every call. The interval helpers leave the array they are given
 * unchanged and return a new one.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;

namespace Da.Report
{

    public static partial class Core
    {
        /// <summary>
        /// Structural equality over all eight fields in declaration order, returning false at the
        /// first mismatch. The optional DateTime fields and the firstMismatchingActivities array go through comp, so two
        /// such arrays are equal when their elements match one by one, not only when they are the
        /// same array.
        /// </summary>
        internal static bool XerDateValidationErrorEquals( Core.XerDateValidationError @this, Core.XerDateValidationError obj, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) { 
          // Each optional date is a value option, so two ValueNone are equal, ValueNone never
          // equals ValueSome, and two ValueSome values compare their dates through comp.
          FSharpValueOption<global::System.DateTime> left = @this.projectFinishXerDate;
          FSharpValueOption<global::System.DateTime> right = obj.projectFinishXerDate;
          if (left.Equals((object) right, comp)) {
            // The actual dates are compared with == directly rather than through comp.
            if (@this.projectFinishActualDate == obj.projectFinishActualDate) {
              // Arrays of different length are unequal; same-length arrays are compared pair by
              // pair, with each pair of elements going through comp.
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Core.MismatchingActivity[]>(comp, @this.firstMismatchingActivities, obj.firstMismatchingActivities)) {
                if (@this.totalMismatchingActivities == obj.totalMismatchingActivities) {
                  // The left and right locals are reused for the target dates, which are only read
                  // once every project-level field has matched.
                  left = @this.targetFinishXerDate;
                  right = obj.targetFinishXerDate;
                  if (left.Equals((object) right, comp)) {
                    if (@this.targetFinishActualDate == obj.targetFinishActualDate) {
                      // The two boolean flags come last, so they are checked only when every date
                      // and activity field already matched.
                      if (@this.wasRdaConversionPresent == obj.wasRdaConversionPresent) {
                        return @this.wasActivityAlignmentPresent == obj.wasActivityAlignmentPresent;
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }

        }
        /// <summary>
        /// Lexicographic order over periodStartXerDates, then periodFinishXerDates, then dateAlignment, then numErrors. Each step returns at the
        /// first nonzero result, so an earlier field always outranks a later one.
        /// </summary>
        internal static int PeriodValidationErrorsCompare( Core.PeriodValidationErrors @this, Core.PeriodValidationErrors obj, global::Microsoft.FSharp.Core.Unit unitVar) { 
          // GenericComparer is the F# structural comparer, so ValueNone orders before any
          // ValueSome, and two ValueSome values order by the XerDateValidationError records they
          // hold.
          global::System.Collections.IComparer comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
          FSharpValueOption<Core.XerDateValidationError> left = @this.periodStartXerDates;
          FSharpValueOption<Core.XerDateValidationError> right = obj.periodStartXerDates;
          // Example: if this has ValueNone for periodStartXerDates and obj has ValueSome, result
          // is negative and none of the later fields are read.
          int result = left.CompareTo((object) right, comp);
          if (result < 0) {
            return result;
          }
          else {
            if (result > 0) {
              return result;
            }
            else {
              comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
              left = @this.periodFinishXerDates;
              right = obj.periodFinishXerDates;
              int secondResult = left.CompareTo((object) right, comp);
              if (secondResult < 0) {
                return secondResult;
              }
              else {
                if (secondResult > 0) {
                  return secondResult;
                }
                else {
                  comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                  // dateAlignment is only reached when both the start and the finish date options
                  // compared equal.
                  FSharpValueOption<Core.DateAligmentValidationError> leftAlignment = @this.dateAlignment;
                  FSharpValueOption<Core.DateAligmentValidationError> rightAlignment = obj.dateAlignment;
                  int thirdResult = leftAlignment.CompareTo((object) rightAlignment, comp);
                  if (thirdResult < 0) {
                    return thirdResult;
                  }
                  else {
                    if (thirdResult > 0) {
                      return thirdResult;
                    }
                    else {
                      comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                      // The three impact error fields take no part in this ordering, so two values
                      // that differ only there compare as 0 here.
                      int leftValue = @this.numErrors;
                      int rightValue = obj.numErrors;
                      // Yields -1, 0 or 1 from two boolean tests instead of subtracting, so
                      // extreme values cannot overflow; numErrors 3 against 7 gives 0 - 1 = -1,
                      // and 7 against 3 gives 1 - 0 = 1.
                      return (
                        leftValue > rightValue ? 1 :
                        0) - (
                        leftValue < rightValue ? 1 :
                        0);
                    }
                  }
                }
              }
            }
          }
        }
        /// <summary>
        /// Returns n unchanged when it is positive, without reading any field. When n is zero or
        /// negative it runs the same field order as PeriodValidationErrorsCompare, but with the
        /// caller's comparer for the three optional fields. Example: n = 2 gives 2, while n = -1
        /// gives the plain field comparison result.
        /// </summary>
        internal static int PeriodValidationErrorsCompareWith( global::System.Collections.IComparer comp, Core.PeriodValidationErrors @this, Core.PeriodValidationErrors objTemp, int n, global::Microsoft.FSharp.Core.Unit unitVar) { 
          if (n > 0) {
            return n;
          }
          else {
            FSharpValueOption<Core.XerDateValidationError> left = @this.periodStartXerDates;
            FSharpValueOption<Core.XerDateValidationError> right = objTemp.periodStartXerDates;
            // comp decides how the records inside two ValueSome options are ordered; the option
            // tags are compared first, so ValueNone still sorts before ValueSome.
            int result = left.CompareTo((object) right, comp);
            if (result < 0) {
              return result;
            }
            else {
              if (result > 0) {
                return result;
              }
              else {
                left = @this.periodFinishXerDates;
                right = objTemp.periodFinishXerDates;
                int secondResult = left.CompareTo((object) right, comp);
                if (secondResult < 0) {
                  return secondResult;
                }
                else {
                  if (secondResult > 0) {
                    return secondResult;
                  }
                  else {
                    FSharpValueOption<Core.DateAligmentValidationError> leftAlignment = @this.dateAlignment;
                    FSharpValueOption<Core.DateAligmentValidationError> rightAlignment = objTemp.dateAlignment;
                    int thirdResult = leftAlignment.CompareTo((object) rightAlignment, comp);
                    if (thirdResult < 0) {
                      return thirdResult;
                    }
                    else {
                      if (thirdResult > 0) {
                        return thirdResult;
                      }
                      else {
                        // This is the same overflow-free sign step as in
                        // PeriodValidationErrorsCompare.
                        int leftValue = @this.numErrors;
                        int rightValue = objTemp.numErrors;
                        return (
                          leftValue > rightValue ? 1 :
                          0) - (
                          leftValue < rightValue ? 1 :
                          0);
                      }
                    }
                  }
                }
              }
            }
          }
        }
        /// <summary>
        /// Fields fold in from numErrors back to progressImpactError, the reverse of declaration order. Each step is
        /// constant + field hash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2) in unchecked int
        /// arithmetic, so overflow wraps instead of throwing. Reordering the steps changes every
        /// hash value.
        /// </summary>
        internal static int PeriodValidationErrorsHash( global::System.Collections.IEqualityComparer comp, Core.PeriodValidationErrors @this, global::Microsoft.FSharp.Core.Unit unitVar) { 
          int hash = 0;
          // Starting from 0 with numErrors = 5, this step gives -1640531527 + 5 + 0 = -1640531522.
          hash = -1640531527 + (@this.numErrors + ((hash << 6) + (hash >> 2)));
          FSharpValueOption<Core.DateAligmentValidationError> alignment = @this.dateAlignment;
          // The option hashes go through comp, so a ValueSome contributes whatever hash the
          // comparer gives the record it wraps.
          hash = -1640531527 + (alignment.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          // The finish option is folded before the start option, so a value with its start and
          // finish swapped generally hashes differently.
          FSharpValueOption<Core.XerDateValidationError> dates = @this.periodFinishXerDates;
          hash = -1640531527 + (dates.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          dates = @this.periodStartXerDates;
          hash = -1640531527 + (dates.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          // The three impact options come last, ending with progressImpactError, so the first
          // declared field is folded in last.
          FSharpValueOption<Core.ImpactValidationError> impact = @this.netImpactError;
          hash = -1640531527 + (impact.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          impact = @this.revisionImpactError;
          hash = -1640531527 + (impact.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          impact = @this.progressImpactError;
          hash = -1640531527 + (impact.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        /// <summary>
        /// Compares progressImpactError through numErrors in declaration order and stops at the first mismatch. Every
        /// field folded into PeriodValidationErrorsHash is compared here, so equal values always
        /// hash equal.
        /// </summary>
        internal static bool PeriodValidationErrorsEquals( Core.PeriodValidationErrors @this, Core.PeriodValidationErrors obj, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) { 
          // Each option pair counts as equal when both are ValueNone or both are ValueSome with
          // contents equal under comp.
          FSharpValueOption<Core.ImpactValidationError> leftImpact = @this.progressImpactError;
          FSharpValueOption<Core.ImpactValidationError> rightImpact = obj.progressImpactError;
          if (leftImpact.Equals((object) rightImpact, comp)) {
            leftImpact = @this.revisionImpactError;
            rightImpact = obj.revisionImpactError;
            if (leftImpact.Equals((object) rightImpact, comp)) {
              leftImpact = @this.netImpactError;
              rightImpact = obj.netImpactError;
              if (leftImpact.Equals((object) rightImpact, comp)) {
                FSharpValueOption<Core.XerDateValidationError> leftDates = @this.periodStartXerDates;
                FSharpValueOption<Core.XerDateValidationError> rightDates = obj.periodStartXerDates;
                if (leftDates.Equals((object) rightDates, comp)) {
                  leftDates = @this.periodFinishXerDates;
                  rightDates = obj.periodFinishXerDates;
                  if (leftDates.Equals((object) rightDates, comp)) {
                    FSharpValueOption<Core.DateAligmentValidationError> leftAlignment = @this.dateAlignment;
                    FSharpValueOption<Core.DateAligmentValidationError> rightAlignment = obj.dateAlignment;
                    if (leftAlignment.Equals((object) rightAlignment, comp)) {
                      // numErrors is a plain int compare and is reached only after all six option
                      // fields matched.
                      return @this.numErrors == obj.numErrors;
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }

        }
        /// <summary>
        /// Folds vm back to isImpactful with the same mixing step as the other hashes. The strings use
        /// string.GetHashCode rather than comp, and a null string adds 0. .NET randomizes string
        /// hashes per process, so these values must not be stored or compared across runs.
        /// </summary>
        internal static int ProgressTableEntryHash( global::System.Collections.IEqualityComparer comp, Core.ProgressTableEntry @this, global::Microsoft.FSharp.Core.Unit unitVar) { 
          int hash = 0;
          // vm is hashed through comp, so it contributes whatever structural hash the comparer
          // gives a ReportDataVM.
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Core.ReportDataVM>(comp, @this.vm) + ((hash << 6) + (hash >> 2)));
          // note is an optional string: ValueNone and ValueSome hash differently, and the string
          // inside goes through comp rather than through string.GetHashCode.
          FSharpValueOption<string> label = @this.note;
          hash = -1640531527 + (label.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          Da.Shared.ActivityTimelineData timeline = @this.timeline;
          hash = -1640531527 + (timeline.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          TimelineAggregation.ActivityProgressStats stats = @this.stats;
          hash = -1640531527 + (stats.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          // workDays is a double and is hashed through comp.
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @this.workDays) + ((hash << 6) + (hash >> 2)));
          string text = @this.name;
          hash = -1640531527 + ((text == null ? 0 : text.GetHashCode()) + ((hash << 6) + (hash >> 2)));
          text = @this.code;
          hash = -1640531527 + ((text == null ? 0 : text.GetHashCode()) + ((hash << 6) + (hash >> 2)));
          // actId enters the sum as its raw int value, with no hashing of its own.
          hash = -1640531527 + (@this.actId + ((hash << 6) + (hash >> 2)));
          // isImpactful adds 1 or 0; as the last step it is the only field that no later step
          // shifts.
          hash = -1640531527 + ((
            @this.isImpactful ? 1 :
            0) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        /// <summary>
        /// Field order actId through vm, returning false at the first mismatch. The strings compare
        /// ordinally through string.Equals, where two nulls are equal.
        /// </summary>
        internal static bool ProgressTableEntryEqualsWith( Core.ProgressTableEntry @this, Core.ProgressTableEntry obj, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) { 
          // The cheap checks on the id and the two strings run first, so the nested stats,
          // timeline, note and vm are compared only once those already match.
          if (@this.actId == obj.actId) {
            if (string.Equals(@this.code, obj.code)) {
              if (string.Equals(@this.name, obj.name)) {
                // Plain == on a double, so a NaN in workDays makes two entries unequal here, even an
                // entry compared with itself.
                if (@this.workDays == obj.workDays) {
                  TimelineAggregation.ActivityProgressStats leftStats = @this.stats;
                  TimelineAggregation.ActivityProgressStats rightStats = obj.stats;
                  // stats and timeline are compared through comp, and the note option after them
                  // is compared the same way.
                  if (leftStats.Equals(rightStats, comp)) {
                    Da.Shared.ActivityTimelineData leftTimeline = @this.timeline;
                    Da.Shared.ActivityTimelineData rightTimeline = obj.timeline;
                    if (leftTimeline.Equals((object) rightTimeline, comp)) {
                      global::Microsoft.FSharp.Core.FSharpValueOption<string> leftLabel = @this.note;
                      global::Microsoft.FSharp.Core.FSharpValueOption<string> rightLabel = obj.note;
                      if (leftLabel.Equals((object) rightLabel, comp)) {
                        // vm is compared last through comp, and its result becomes the method's
                        // result.
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Core.ReportDataVM>(comp, @this.vm, obj.vm);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
        /// <summary>
        /// Same field order as ProgressTableEntryEqualsWith but with no comparer argument: stats
        /// and timeline use their own Equals, and note and vm use F# equivalence-relation equality,
        /// under which NaN values nested inside them also count as equal.
        /// </summary>
        internal static bool ProgressTableEntryEquals( Core.ProgressTableEntry @this, Core.ProgressTableEntry obj, global::Microsoft.FSharp.Core.Unit unitVar) { 
          if (@this.actId == obj.actId) {
            if (string.Equals(@this.code, obj.code)) {
              if (string.Equals(@this.name, obj.name)) {
                double leftValue = @this.workDays;
                double rightValue = obj.workDays;
                // Unlike ProgressTableEntryEqualsWith, two NaNs count as equal, so an entry
                // holding NaN in workDays still equals itself.
                bool sameValue = leftValue == rightValue || (double.IsNaN(leftValue) && double.IsNaN(rightValue));
                if (sameValue) {
                  if (@this.stats.Equals(obj.stats)) {
                    if (@this.timeline.Equals(obj.timeline)) {
                      // Two ValueNone notes are equal; two ValueSome notes compare the strings
                      // they hold.
                      if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpValueOption<string>>(@this.note, obj.note)) {
                        return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Core.ReportDataVM>(@this.vm, obj.vm);
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }
        }
        /// <summary>
        /// Orders by finish, then startIdx, then finishIdx, then startInstant. Ties on all four go to compareDrivingPathRest.
        /// DateTime.Compare looks only at ticks, so two values with different Kind but the same
        /// ticks tie here.
        /// </summary>
        internal static int DrivingPathInfoCompare( Core.DrivingPathInfo @this, Core.DrivingPathInfo obj, global::Microsoft.FSharp.Core.Unit unitVar) { 
          global::System.Collections.IComparer comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
          int result = global::System.DateTime.Compare(@this._finish, obj._finish);
          if (result < 0) {
            return result;
          }
          else {
            if (result > 0) {
              return result;
            }
            else {
              comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
              // The optional indexes order ValueNone before any ValueSome, and two ValueSome
              // values compare their ints; for example, ValueNone against ValueSome 0 gives a
              // negative result.
              FSharpValueOption<int> left = @this._startIdx;
              FSharpValueOption<int> right = obj._startIdx;
              int secondResult = left.CompareTo((object) right, comp);
              if (secondResult < 0) {
                return secondResult;
              }
              else {
                if (secondResult > 0) {
                  return secondResult;
                }
                else {
                  comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                  left = @this._finishIdx;
                  right = obj._finishIdx;
                  int thirdResult = left.CompareTo((object) right, comp);
                  if (thirdResult < 0) {
                    return thirdResult;
                  }
                  else {
                    if (thirdResult > 0) {
                      return thirdResult;
                    }
                    else {
                      comp = global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                      // _startInstant is compared with the same overflow-free sign step used for
                      // numErrors.
                      int leftValue = @this._startInstant;
                      int rightValue = obj._startInstant;
                      int fourthResult = (
                        leftValue > rightValue ? 1 :
                        0) - (
                        leftValue < rightValue ? 1 :
                        0);
                      if (fourthResult < 0) {
                        return fourthResult;
                      }
                      else {
                        if (fourthResult > 0) {
                          return fourthResult;
                        }
                        else {
                          // Ordering falls to compareDrivingPathRest only when the finish, both
                          // indexes and the start instant all tie; the null is the Unit argument.
                          return compareDrivingPathRest(@this, obj, null);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
        /// <summary>
        /// Same key order as DrivingPathInfoCompare, with the caller's comparer used for the
        /// optional fields. Ties go to compareDrivingPathRestWith instead of compareDrivingPathRest.
        /// </summary>
        internal static int DrivingPathInfoCompareWith( global::System.Collections.IComparer comp, Core.DrivingPathInfo @this, Core.DrivingPathInfo objTemp, global::Microsoft.FSharp.Core.Unit unitVar) { 
          // _finish is compared with DateTime.Compare even here, so the caller's comparer never
          // affects the first key.
          int result = global::System.DateTime.Compare(@this._finish, objTemp._finish);
          if (result < 0) {
            return result;
          }
          else {
            if (result > 0) {
              return result;
            }
            else {
              FSharpValueOption<int> left = @this._startIdx;
              FSharpValueOption<int> right = objTemp._startIdx;
              int secondResult = left.CompareTo((object) right, comp);
              if (secondResult < 0) {
                return secondResult;
              }
              else {
                if (secondResult > 0) {
                  return secondResult;
                }
                else {
                  left = @this._finishIdx;
                  right = objTemp._finishIdx;
                  int thirdResult = left.CompareTo((object) right, comp);
                  if (thirdResult < 0) {
                    return thirdResult;
                  }
                  else {
                    if (thirdResult > 0) {
                      return thirdResult;
                    }
                    else {
                      int leftValue = @this._startInstant;
                      int rightValue = objTemp._startInstant;
                      int fourthResult = (
                        leftValue > rightValue ? 1 :
                        0) - (
                        leftValue < rightValue ? 1 :
                        0);
                      if (fourthResult < 0) {
                        return fourthResult;
                      }
                      else {
                        if (fourthResult > 0) {
                          return fourthResult;
                        }
                        else {
                          return compareDrivingPathRestWith(comp, @this, objTemp, null);
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
        /// <summary>
        /// Folds _isPedantic back to _id with the same shift-and-add step as the other hashes.
        /// Booleans add 1 or 0 and the two instants add their raw ints. _acts, the two dates and
        /// the optional indexes go through comp, and a null _id adds 0. Example: starting from 0
        /// with _isPedantic true, the first step gives -1640531527 + 1 + 0 = -1640531526.
        /// </summary>
        internal static int DrivingPathInfoHash( global::System.Collections.IEqualityComparer comp, Core.DrivingPathInfo @this, global::Microsoft.FSharp.Core.Unit unitVar) { 
          int hash = 0;
          hash = -1640531527 + ((
            @this._isPedantic ? 1 :
            0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((
            @this._orderDiffersFromPrevious ? 1 :
            0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Core.DrivingPathActInfo[]>(comp, @this._acts) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((
            @this._useBeforeNames ? 1 :
            0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (@this._finishInstant + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (@this._startInstant + ((hash << 6) + (hash >> 2)));
          FSharpValueOption<int> optional = @this._finishIdx;
          hash = -1640531527 + (optional.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          optional = @this._startIdx;
          hash = -1640531527 + (optional.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, @this._finish) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, @this._start) + ((hash << 6) + (hash >> 2)));
          string text = @this._id;
          // _id is hashed with string.GetHashCode, which .NET randomizes per process, so this hash
          // must not be stored or compared across runs.
          hash = -1640531527 + ((text == null ? 0 : text.GetHashCode()) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        /// <summary>
        /// Compares _startIdx, _finishIdx, _startInstant, _finishInstant, _useBeforeNames, _acts,
        /// _orderDiffersFromPrevious and _isPedantic in that order, returning false at the first
        /// mismatch. The option fields and the _acts array go through comp; the rest use ==.
        /// </summary>
        internal static bool DrivingPathInfoEquals( Core.DrivingPathInfo @this, Core.DrivingPathInfo obj, global::System.Collections.IEqualityComparer comp, global::Microsoft.FSharp.Core.Unit unitVar) { 
          global::Microsoft.FSharp.Core.FSharpValueOption<int> left = @this._startIdx;
          global::Microsoft.FSharp.Core.FSharpValueOption<int> right = obj._startIdx;
          if (left.Equals((object) right, comp)) {
            left = @this._finishIdx;
            right = obj._finishIdx;
            if (left.Equals((object) right, comp)) {
              if (@this._startInstant == obj._startInstant) {
                if (@this._finishInstant == obj._finishInstant) {
                  if (@this._useBeforeNames == obj._useBeforeNames) {
                    // _acts arrays of different length are unequal; otherwise their elements are
                    // compared pair by pair through comp.
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Core.DrivingPathActInfo[]>(comp, @this._acts, obj._acts)) {
                      if (@this._orderDiffersFromPrevious == obj._orderDiffersFromPrevious) {
                        return @this._isPedantic == obj._isPedantic;
                      }
                      else {
                        return false;
                      }
                    }
                    else {
                      return false;
                    }
                  }
                  else {
                    return false;
                  }
                }
                else {
                  return false;
                }
              }
              else {
                return false;
              }
            }
            else {
              return false;
            }
          }
          else {
            return false;
          }

        }
        /// <summary>
        /// Folds __currentPeriodComboBoxSelectedIndex back to overview with the same mixing step as the other hashes. currentSection enters through
        /// an int cast.
        /// </summary>
        internal static int ReportDataHash( global::System.Collections.IEqualityComparer comp, Core.ReportData @this, global::Microsoft.FSharp.Core.Unit unitVar) { 
          int hash = 0;
          // The two period ints and currentTableOfContentsIndex add their raw values, as
          // currentSection does after its cast; exportVM, vm, the two maps, periods and overview
          // go through comp.
          hash = -1640531527 + (@this.__currentPeriodComboBoxSelectedIndex + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (@this.__currentPeriod + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Core.ExportVM>(comp, @this.exportVM) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Core.ReportDataVM>(comp, @this.vm) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<int, System.ValueTuple<Da.Shared.ActivityTimelineTransform, Da.Shared.TimescaleRange>>>(comp, @this.storedTimelineAdjustments) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<int, int>>(comp, @this.lastSelectedSubsections) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + ((int) @this.currentSection + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (@this.currentTableOfContentsIndex + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<Core.PeriodData>>(comp, @this.periods) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Core.ProjectOverviewData>(comp, @this.overview) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        /// <summary>
        /// Appends to path the activities of the path numbered pathIdx that starts at actId,
        /// stepping from each activity to one of its successors in pathsSuccs until it reaches one
        /// that has none. For each successor, numPaths holds either a count in item or the case
        /// with Tag 1, and pathIdx is spent against those counts in successor order. The loop
        /// replaces recursion, so long paths do not grow the stack. path is only appended to, so a
        /// caller reusing it must clear it first. An actId missing from either dictionary makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        internal static void FollowPath( global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.List<int>> pathsSuccs, global::System.Collections.Generic.Dictionary<int, Core.NumPaths> numPaths, int actId, int pathIdx, global::System.Collections.Generic.List<int> path) { 
          while (true) {
            path.Add(actId);
            // An empty successor list ends the path, and the method returns with that final
            // activity already appended.
            System.Collections.Generic.List<int> succ = pathsSuccs[actId];
            if (succ.Count == 0) {
              return;
            }
            int remaining = pathIdx;
            bool searching = true;
            int i = 0;
            // Scans successors in list order. A Tag 1 entry is chosen at once with remaining
            // unchanged. Otherwise a successor is chosen when remaining is below its count, and is
            // skipped with its count subtracted when it is not. Example: with counts 3 and 2 and
            // pathIdx 4, 4 is not below 3, so remaining becomes 1; 1 is below 2, so the second
            // successor is taken with pathIdx 1.
            while (i < succ.Count && searching) {
              Core.NumPaths succPaths = numPaths[succ[i]];
              if (succPaths.Tag == 1) {
                searching = false;
              }
              else {
                int branchCount = succPaths.item;
                if (remaining < branchCount) {
                  searching = false;
                }
                else {
                  remaining = remaining - branchCount;
                  i = i + 1;
                }
              }
            }
            // searching is still true only when every successor was skipped, so pathIdx was at
            // least the sum of their counts; with counts 3 and 2, any pathIdx of 5 or more ends
            // here.
            if (searching) {
              throw new System.Exception("that pathIdx does not exist");
            }
            // The chosen successor becomes the next activity, and the leftover index selects among
            // that successor's own paths on the next pass.
            actId = succ[i];
            pathIdx = remaining;
          }
        }
        /// <summary>
        /// Resolves the pathIdx-th path from actId into code and name pairs. path and pathStrings
        /// are scratch buffers owned by the caller, and both are cleared here before they are
        /// filled, so their earlier contents are lost. The returned array is a separate copy that
        /// later calls with the same buffers do not change. An exception from FollowPath, such as
        /// the one for an index with no path, propagates with path partly filled.
        /// </summary>
        internal static PathFragment<string, string>[] PathCodesAndNames( Types.UnifiedNetwork network, Da.ScheduleCaching.CachedScheduleInputsAndOutputs inputsAndOutputs, global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.List<int>> pathsSuccs, global::System.Collections.Generic.Dictionary<int, Core.NumPaths> numPaths, global::System.Collections.Generic.List<int> path, global::System.Collections.Generic.List<PathFragment<string, string>> pathStrings, int actId, int pathIdx) { 
          (path).Clear();
          FollowPath(pathsSuccs, numPaths, actId, pathIdx, path);
          (pathStrings).Clear();
          // path must not be modified while this loop runs, or MoveNext throws
          // InvalidOperationException.
          global::System.Collections.Generic.List<int>.Enumerator enumerator = path.GetEnumerator();
          try {
            while (enumerator.MoveNext()) {
              int act = enumerator.Current;
              // The activity code is read straight from activityCodes by activity id. The name takes two
              // steps: activityNames maps the id to an index into activityNames.
              string code = ((network.activityCodes).rawArrayUnsafe[(act)]);
              int nameIdx = inputsAndOutputs.inputs.activityNames.rawArrayUnsafe[act];
              pathStrings.Add(new PathFragment<string, string>(code, network.activityNames.rawArrayUnsafe[nameIdx]));

            }

          }
          finally {
            enumerator.Dispose();
          }
          // ToArray copies the list, so the result stays valid after the next call clears
          // pathStrings.
          return pathStrings.ToArray();
        }
        /// <summary>
        /// Replaces the final interval of raw with three: the same interval with ValueSome(gjn - 1)
        /// in its third field, a revisions interval at gjn, and an interval at afterRevisionsIdx.
        /// The earlier intervals keep their order. Example: four intervals and gjn = 10 give the
        /// first three unchanged, then the last with ValueSome 9, the one at 10 and the one at
        /// afterRevisionsIdx, six in all. An empty raw throws IndexOutOfRangeException.
        /// </summary>
        internal static Simulation.PostprocessedDrivingPathsInterval[] SplitLastIntervalAtRevisions( Simulation.DiffSimulation simulation, Simulation.PostprocessedDrivingPathsInterval[] raw, int afterRevisionsIdx, global::Microsoft.FSharp.Core.Unit unitVar) { 
          Simulation.PostprocessedDrivingPathsInterval last = raw[raw.Length - 1];
          // Every field except the third is copied from last, so only that field differs from the
          // original final interval.
          Simulation.PostprocessedDrivingPathsInterval beforeRevisions = new Simulation.PostprocessedDrivingPathsInterval(last.gib, last.gic, FSharpValueOption<int>.NewValueSome(simulation.gjn - 1), last.gie, last.gif, last.gig, last.gih);
          // A one-index interval at gjn. Its fourth and fifth arguments both come from
          // simulation.diff.post.dataDate, and its last two are true.
          Simulation.PostprocessedDrivingPathsInterval revisions = new Simulation.PostprocessedDrivingPathsInterval(last.gib, FSharpValueOption<int>.NewValueSome(simulation.gjn), FSharpValueOption<int>.NewValueSome(simulation.gjn), simulation.diff.post.dataDate, simulation.diff.post.dataDate, true, true);
          // This has the same shape as the revisions interval but sits at afterRevisionsIdx; it
          // also reuses last.gib and takes both date fields from simulation.diff.post.dataDate.
          Simulation.PostprocessedDrivingPathsInterval afterRevisions = new Simulation.PostprocessedDrivingPathsInterval(last.gib, FSharpValueOption<int>.NewValueSome(afterRevisionsIdx), FSharpValueOption<int>.NewValueSome(afterRevisionsIdx), simulation.diff.post.dataDate, simulation.diff.post.dataDate, true, true);
          // Take plus ToArray builds a new array of every element but the last, so raw stays as it
          // was.
          Simulation.PostprocessedDrivingPathsInterval[] earlier = raw.Take(raw.Length - 1).ToArray();
          return Microsoft.FSharp.Collections.ArrayModule.Append<Simulation.PostprocessedDrivingPathsInterval>(earlier, new Simulation.PostprocessedDrivingPathsInterval[]{beforeRevisions, revisions, afterRevisions});
        }
        /// <summary>
        /// Works like SplitLastIntervalAtRevisions but without a separate revisions interval. The
        /// final interval gets ValueSome(gjn) instead of ValueSome(gjn - 1) in its third field and
        /// is followed by one interval at afterRevisionsIdx, so the result is one element longer
        /// than raw. Example: three intervals with gjn = 10 give the first two unchanged, the last
        /// with ValueSome 10, then the afterRevisionsIdx interval. An empty raw throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static Simulation.PostprocessedDrivingPathsInterval[] CloseLastIntervalAfterRevisions( Simulation.DiffSimulation simulation, Simulation.PostprocessedDrivingPathsInterval[] raw, int afterRevisionsIdx, global::Microsoft.FSharp.Core.Unit unitVar) { 
          Simulation.PostprocessedDrivingPathsInterval last = raw[raw.Length - 1];
          Simulation.PostprocessedDrivingPathsInterval closed = new Simulation.PostprocessedDrivingPathsInterval(last.gib, last.gic, FSharpValueOption<int>.NewValueSome(simulation.gjn), last.gie, last.gif, last.gig, last.gih);
          Simulation.PostprocessedDrivingPathsInterval afterRevisions = new Simulation.PostprocessedDrivingPathsInterval(last.gib, FSharpValueOption<int>.NewValueSome(afterRevisionsIdx), FSharpValueOption<int>.NewValueSome(afterRevisionsIdx), simulation.diff.post.dataDate, simulation.diff.post.dataDate, true, true);
          Simulation.PostprocessedDrivingPathsInterval[] earlier = raw.Take(raw.Length - 1).ToArray();
          return Microsoft.FSharp.Collections.ArrayModule.Append<Simulation.PostprocessedDrivingPathsInterval>(earlier, new Simulation.PostprocessedDrivingPathsInterval[]{closed, afterRevisions});
        }
        /// <summary>
        /// Splits the second-to-last interval into a copy with ValueSome(gjn - 1) in its third
        /// field and a revisions interval at gjn, and keeps the final interval unchanged after
        /// them. raw needs at least two elements; with fewer, the read at raw.Length - 2 throws
        /// IndexOutOfRangeException. Example: three intervals become the first one, the split pair
        /// and the original third, four in all.
        /// </summary>
        internal static Simulation.PostprocessedDrivingPathsInterval[] SplitSecondLastInterval( Simulation.DiffSimulation simulation, Simulation.PostprocessedDrivingPathsInterval[] raw, global::Microsoft.FSharp.Core.Unit unitVar) { 
          Simulation.PostprocessedDrivingPathsInterval secondLast = raw[raw.Length - 2];
          Simulation.PostprocessedDrivingPathsInterval beforeRevisions = new Simulation.PostprocessedDrivingPathsInterval(secondLast.gib, secondLast.gic, FSharpValueOption<int>.NewValueSome(simulation.gjn - 1), secondLast.gie, secondLast.gif, secondLast.gig, secondLast.gih);
          // The revisions interval takes its first field from the second-to-last interval, and
          // both of its dates come from simulation.diff.post.dataDate.
          Simulation.PostprocessedDrivingPathsInterval revisions = new Simulation.PostprocessedDrivingPathsInterval(secondLast.gib, FSharpValueOption<int>.NewValueSome(simulation.gjn), FSharpValueOption<int>.NewValueSome(simulation.gjn), simulation.diff.post.dataDate, simulation.diff.post.dataDate, true, true);
          Simulation.PostprocessedDrivingPathsInterval[] earlier = raw.Take(raw.Length - 2).ToArray();
          return Microsoft.FSharp.Collections.ArrayModule.Append<Simulation.PostprocessedDrivingPathsInterval>(earlier, new Simulation.PostprocessedDrivingPathsInterval[]{beforeRevisions, revisions, raw[raw.Length - 1]});
        }
        /// <summary>
        /// Adds to uniqueTo1 every element of ids1 that does not occur in ids2, using the set's own
        /// equality comparer. The set is not cleared first, so earlier contents stay unless ids2
        /// also holds them, in which case they are removed too. Duplicates in ids1 collapse to one
        /// entry. Example: an empty set with ids1 [1, 2, 2, 3] and ids2 [2, 4] ends as {1, 3};
        /// removing the absent 4 changes nothing.
        /// </summary>
        internal static void FillUniqueToFirst<T>( T[] ids1, T[] ids2, global::System.Collections.Generic.HashSet<T> uniqueTo1) { 
          uniqueTo1.UnionWith(ids1);
          for (int i = 0; i < ids2.Length; i = i + 1) {
            uniqueTo1.Remove(ids2[i]);
          }
        }
        /// <summary>
        /// Returns a new array of the path ids sorted ascending by their value in beforeOrdering,
        /// leaving paths unchanged. Each id is used directly as an index into beforeOrdering's raw
        /// array. F# Array.sortBy is not stable, so ids with equal keys may come out in any order.
        /// Example: beforeOrdering [5, 1, 3] and paths [0, 1, 2] give keys 5, 1 and 3, and the
        /// result [1, 2, 0].
        /// </summary>
        internal static int[] SortByBeforeOrdering( UtilFs.Collections.TypedIndexArray<int> beforeOrdering, int[] paths) { 
          return Microsoft.FSharp.Collections.ArrayModule.SortBy<int, int>(FuncConvert.FromFunc<int, int>(p => beforeOrdering.rawArrayUnsafe[p]), paths);
        }
        /// <summary>
        /// Builds five text fragments for the span from diff.pre.dataDate to diff.post.dataDate:
        /// the start's day and month with no emphasis, its two-digit year faded, a plain " to ",
        /// then the same pair for the finish.
        /// </summary>
        internal static Da.Shared.TextFragment[] DiffDateRange( global::System.DateTime baseDate, int idx, Customization.CustomizedDiff diff) { 
          // The dataDate values are offsets in minutes from baseDate: 1440 lands exactly one day after
          // it, and 90 lands 1 h 30 min later.
          System.DateTime start = baseDate.AddMinutes((double) diff.pre.dataDate);
          System.DateTime finish = baseDate.AddMinutes((double) diff.post.dataDate);
          // "d MMM " prints the day without a leading zero, then the current culture's abbreviated
          // month name and a trailing space; in "\\'yy" the backslash escapes the quote, so a
          // literal apostrophe comes before the two-digit year. When pre and post are equal, both
          // halves show the same day.
          return new Da.Shared.TextFragment[]{new Da.Shared.TextFragment(start.ToString("d MMM "), Da.Shared.TextFragmentEmphasis.NoEmph), new Da.Shared.TextFragment(start.ToString("\\'yy"), Da.Shared.TextFragmentEmphasis.Faded), new Da.Shared.TextFragment(" to ", Da.Shared.TextFragmentEmphasis.NoEmph), new Da.Shared.TextFragment(finish.ToString("d MMM "), Da.Shared.TextFragmentEmphasis.NoEmph), new Da.Shared.TextFragment(finish.ToString("\\'yy"), Da.Shared.TextFragmentEmphasis.Faded)};
        }
   }

}
