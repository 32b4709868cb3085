/*
 * Provides value equality for the PeriodData record, a two-case LoadedReportSection union with
 * equality, ordering and hashing, and the ReportData record's storage, printing and hashing.
 * PeriodData.Equals walks its fields in a fixed nested chain. It uses F# structural equality for
 * arrays and value options, DateTime.Equals for dates, and a NaN-tolerant match for doubles.
 * LoadedReportSection works out a tag by type test, 1 for Period and 0 for anything else. Every
 * Equals, CompareTo and GetHashCode overload decides first on that tag and then on the Period
 * item, so equal values compare as 0 and share a hash. ReportData keeps its ten constructor
 * arguments as given, exposes each through a read-only property, and hands hashing to
 * Core.ReportDataHash with the chosen comparer.
 */
using Da.Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UtilFs.Collections;
using System;
using System.Collections.Generic;

namespace Da.Report {
	public static partial class Core {
		public sealed partial class PeriodData : global::System.IEquatable<PeriodData>, global::System.Collections.IStructuralEquatable {
			/// <summary>
			/// Fields are checked in declaration order, and the first mismatch returns false. Any
			/// field added to the record has to be added to this chain, or records that differ only
			/// in that field will compare equal.
			/// </summary>
			public bool Equals(PeriodData obj) {
				// An ordinary instance call never has a null this, so control nearly always moves
				// on to the obj test, and the tail at the end of the method is not reached.
				if(this != null) {
					// A null obj against a real instance drops to the matching return false near
					// the end of the method.
					if(obj != null) {
						// _diffId is matched with its type's == operator, and it is the first
						// field tested, so records from different diffs are rejected before any
						// other work.
						if(this._diffId == obj._diffId) {
							if(this._periodNumber == obj._periodNumber) {
								// DateTime.Equals compares ticks only and ignores Kind. For
								// example, 10:00 marked Utc and 10:00 marked Local count as equal
								// here.
								if(global::System.DateTime.Equals(this._periodStart, obj._periodStart)) {
									if(global::System.DateTime.Equals(this._periodFinish, obj._periodFinish)) {
										// F# structural equality compares the arrays element by
										// element, not by reference. Two distinct arrays with
										// equal contents match, and two null arrays match.
										if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Shared.TextFragment[]>(this._rangeFragments, obj._rangeFragments)) {
											// ValueNone equals ValueNone, and two ValueSome values
											// match only when their strings are equal.
											if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpValueOption<string>>(this._targetActivityId, obj._targetActivityId)) {
												// The near-critical threshold is held as an optional
												// string, so it is compared as text, not as a
												// number. For example, "5" and "5.0" do not match.
												if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpValueOption<string>>(this._nearCriticalThreshold, obj._nearCriticalThreshold)) {
													// All three push-pull summaries use the summary
													// type's own Equals, taken in the order progress,
													// revision, net. The single local is reused for each
													// of them in turn.
													global::Da.Shared.PushPullSummary summary = this._progressPushPullSummary;
													if(summary.Equals(obj._progressPushPullSummary)) {
														summary = this._revisionPushPullSummary;
														if(summary.Equals(obj._revisionPushPullSummary)) {
															summary = this._netPushPullSummary;
															if(summary.Equals(obj._netPushPullSummary)) {
																// The left and right locals are reused for all four
																// doubles below, each tested with the same
																// three-branch rule.
																double left = this._pushPullSummaryScalar;
																double right = obj._pushPullSummaryScalar;
																bool firstEqual;
																// Doubles are matched so that two NaN values count
																// as equal while NaN against a number does not. A
																// bare == would make a record holding NaN unequal to
																// itself and break lookups by value. Example: NaN vs
																// NaN is true, NaN vs 0.0 is false, 2.5 vs 2.5 is
																// true.
																if(left == right) {
																	firstEqual = true;
																}
																else if(left != left) {
																	firstEqual = !(right == right);
																}
																else {
																	// Left is a number that differs from right, or right
																	// is NaN. For example, 1.0 against NaN fails both
																	// earlier tests and lands here as false.
																	firstEqual = false;
																}
																if(firstEqual) {
																	// The progress impact days follow the same NaN rule.
																	// The scalar before them had to match for the check
																	// to get this far.
																	left = this._progressImpactDays;
																	right = obj._progressImpactDays;
																	bool secondEqual;
																	if(left == right) {
																		secondEqual = true;
																	}
																	else if(left != left) {
																		secondEqual = !(right == right);
																	}
																	else {
																		secondEqual = false;
																	}
																	if(secondEqual) {
																		// The revision impact days are third in the chain of
																		// doubles.
																		left = this._revisionImpactDays;
																		right = obj._revisionImpactDays;
																		bool thirdEqual;
																		if(left == right) {
																			thirdEqual = true;
																		}
																		else if(left != left) {
																			thirdEqual = !(right == right);
																		}
																		else {
																			thirdEqual = false;
																		}
																		if(thirdEqual) {
																			// The net impact days are the last double. After
																			// them the comparison moves back to dates and
																			// counts.
																			left = this._netImpactDays;
																			right = obj._netImpactDays;
																			bool fourthEqual;
																			if(left == right) {
																				fourthEqual = true;
																			}
																			else if(left != left) {
																				fourthEqual = !(right == right);
																			}
																			else {
																				fourthEqual = false;
																			}
																			if(fourthEqual) {
																				// The three target finish dates are compared by
																				// ticks in the order start, half step, finish, and
																				// Kind is ignored for each.
																				if(global::System.DateTime.Equals(this._targetFinishAtStart, obj._targetFinishAtStart)) {
																					if(global::System.DateTime.Equals(this._targetFinishAtHalfStep, obj._targetFinishAtHalfStep)) {
																						if(global::System.DateTime.Equals(this._targetFinishAtFinish, obj._targetFinishAtFinish)) {
																							// The revision count is an exact integer match.
																							if(this._numScheduleRevisions == obj._numScheduleRevisions) {
																								// The arrays of progress table entries match only if
																								// both have the same length and each pair of entries
																								// is equal by that entry type's structural equality.
																								// Order matters, so the same entries in a different
																								// order fail.
																								if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Report.Core.ProgressTableEntry[]>(this._progressTableEntries, obj._progressTableEntries)) {
																									// int arrays are also compared by length and
																									// contents.
																									if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this._progressTableActivities, obj._progressTableActivities)) {
																										// The full progress table entries follow the same
																										// rule: same length and equal in position order.
																										if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Report.Core.FullProgressTableEntry[]>(this._fullProgressTableEntries, obj._fullProgressTableEntries)) {
																											// The three inclusion flags must all agree. A record
																											// that includes actual adjustments is never equal to
																											// one that does not, even if every number matches.
																											if(this._includesActualAdjustments == obj._includesActualAdjustments) {
																												if(this._includesRemDurationIncreases == obj._includesRemDurationIncreases) {
																													if(this._includesImpactsFromModeChanges == obj._includesImpactsFromModeChanges) {
																														// The summary driving paths use their type's own
																														// Equals method, not F# structural equality.
																														if(this._summaryDrivingPaths.Equals(obj._summaryDrivingPaths)) {
																															// Driving path arrays match only when they agree
																															// element by element in the same order.
																															if(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Report.Core.DrivingPathInfo[]>(this._drivingPaths, obj._drivingPaths)) {
																																// The impact chart data is compared through its own
																																// Equals.
																																if(this._impactChartData.Equals(obj._impactChartData)) {
																																	// The last field decides the result once every
																																	// earlier field matched.
																																	return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Da.Report.Core.ReportDataVM>(this._vm, obj._vm);
																																}
																																// Each return false below belongs to the test that
																																// opens at the matching nesting depth, so the first
																																// mismatched field in declaration order ends the
																																// method.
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
					return false;
				}
				// Reached only when this is null. Two nulls count as equal, and null against an
				// instance does not.
				return !(obj != null);
			}
			public sealed override bool Equals(object obj) {
				// A null obj or an object of another type gives false, never an exception.
				PeriodData that = obj as PeriodData;
				if(that != null) {
					return this.Equals(that);
				}
				return false;
			}
		}
		/// <summary>
		/// Union of the report sections that can be selected: ProjectOverview (tag 0) or Period
		/// carrying an int (tag 1). Equality, ordering and hashing depend only on the case and, for
		/// Period, the int.
		/// </summary>
		[global::System.Serializable]
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
		[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
		public abstract class LoadedReportSection : global::System.IEquatable<LoadedReportSection>, global::System.Collections.IStructuralEquatable, global::System.IComparable<LoadedReportSection>, global::System.IComparable, global::System.Collections.IStructuralComparable {
			/// <summary>
			/// This is the one shared ProjectOverview instance. The ProjectOverview property hands
			/// it out, but equality and ordering never rely on two values being this same object.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal static readonly LoadedReportSection _unique_ProjectOverview = new _ProjectOverview();

			/// <summary>
			/// The internal constructor lets only this assembly subclass the union. The two nested
			/// case classes below are the subclasses shown.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.DynamicDependency
				(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
				typeof(LoadedReportSection))]
			[global::System.Diagnostics.DebuggerNonUserCode]
			internal LoadedReportSection() {
			}
			/// <summary>
			/// This returns the same cached object on every call. Two values taken from this
			/// property are therefore also equal by reference.
			/// </summary>
			[global::System.Diagnostics.DebuggerNonUserCode]
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			public static global::Da.Report.Core.LoadedReportSection ProjectOverview {
				[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return global::Da.Report.Core.LoadedReportSection._unique_ProjectOverview;
				}
			}
			[global::System.Diagnostics.DebuggerNonUserCode]
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			public bool IsProjectOverview {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					// A type test rather than a reference check against the shared instance. Any
					// _ProjectOverview object qualifies.
					return this is global::Da.Report.Core.LoadedReportSection._ProjectOverview;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
			[global::System.Diagnostics.DebuggerNonUserCode]
			public static global::Da.Report.Core.LoadedReportSection NewPeriod(int item) {
				// Each call makes a new object. Two Periods built from the same int are still
				// equal and hash alike, so callers must not rely on reference identity.
				return new global::Da.Report.Core.LoadedReportSection.Period(item);
			}
			[global::System.Diagnostics.DebuggerNonUserCode]
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			public bool IsPeriod {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					// True for every Period, whatever its item.
					return this is global::Da.Report.Core.LoadedReportSection.Period;
				}
			}
			/// <summary>
			/// The comparison and hashing methods below recompute this same tag inline rather than
			/// reading this property.
			/// </summary>
			[global::System.Diagnostics.DebuggerNonUserCode]
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			public int Tag {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					int tag;
					// Any instance that is not a Period reports tag 0. A further subclass would be
					// taken for ProjectOverview here and in every comparison below.
					if(this is global::Da.Report.Core.LoadedReportSection.Period) {
						tag = 1;
					}
					else {
						tag = 0;
					}
					return tag;
				}
			}
			/// <summary>
			/// The DebuggerDisplay attributes on the union and on both case classes call this to
			/// show a value in the debugger.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			[global::System.Diagnostics.DebuggerNonUserCode]
			internal object __DebugDisplay() {
				// Debugger view built with the same F# structured formatting as ToString.
				return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.LoadedReportSection, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.LoadedReportSection, string>, global::Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
			}
			/// <summary>
			/// Prints the F# structured form of the case, including the item for a Period.
			/// </summary>
			public override string ToString() {
				return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.LoadedReportSection, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.LoadedReportSection, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Da.Report.Core.LoadedReportSection>("%+A")).Invoke(this);
			}
			/// <summary>
			/// The result is worked out by case tag first and then by item. For example,
			/// ProjectOverview against Period(3) gives 0 - 1 = -1. Period(7) against Period(2)
			/// gives 1 - 0 = 1, and Period(4) against Period(4) gives 0.
			/// </summary>
			public int CompareTo(LoadedReportSection obj) {
				if(this != null) {
					if(obj != null) {
						int thisTag;
						LoadedReportSection thisCase = this;
						int thisCaseTag;
						// The tag for this side is taken by type test, the same way as in the Tag
						// property.
						if(thisCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thisCaseTag = 1;
						}
						else {
							thisCaseTag = 0;
						}
						thisTag = thisCaseTag;
						int thatTag;
						LoadedReportSection thatCase = obj;
						int thatCaseTag;
						// The tag for the other side is taken the same way, so a ProjectOverview
						// and any unknown subclass both count as tag 0.
						if(thatCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thatCaseTag = 1;
						}
						else {
							thatCaseTag = 0;
						}
						thatTag = thatCaseTag;
						if(thisTag == thatTag) {
							// Equal tags of 1 mean both sides are Period, so casting obj as well
							// cannot fail.
							if(this is global::Da.Report.Core.LoadedReportSection.Period) {
								global::Da.Report.Core.LoadedReportSection.Period thisPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)this;
								global::Da.Report.Core.LoadedReportSection.Period thatPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)obj;
								int thisItem = thisPeriod.item;
								int thatItem = thatPeriod.item;
								// Yields exactly -1, 0 or 1 without subtracting the items. That
								// avoids the overflow a plain thisItem - thatItem would hit, for
								// example int.MinValue - 1.
								return (thisItem > thatItem ? 1 : 0) - (thisItem < thatItem ? 1 : 0);
							}
							// Both values are ProjectOverview. They compare as 0 even when they
							// are not the same instance.
							return 0;
						}
						// Cases order by tag, so ProjectOverview (0) always sorts before any
						// Period (1), whatever the period number.
						return thisTag - thatTag;
					}
					// Any instance sorts after null.
					return 1;
				}
				// This is reached only when this is null. Null sorts before any instance, which
				// mirrors the return 1 above.
				if(obj != null) {
					return -1;
				}
				return 0;
			}
			public int CompareTo(object obj) {
				// The cast throws InvalidCastException when obj is a different type. A null obj
				// passes the cast and sorts before this instance.
				return this.CompareTo((global::Da.Report.Core.LoadedReportSection)obj);
			}
			public int CompareTo(object obj, global::System.Collections.IComparer comp) {
				// Same cast rule as the plain CompareTo. The ordering of cases and items matches
				// it exactly, so sorted collections agree whichever overload they call.
				global::Da.Report.Core.LoadedReportSection that = (global::Da.Report.Core.LoadedReportSection)obj;
				if(this != null) {
					// The cast is repeated here only to test for null. It cannot throw, because
					// the first cast already succeeded.
					if((global::Da.Report.Core.LoadedReportSection)obj != null) {
						int thisTag;
						LoadedReportSection thisCase = this;
						int thisCaseTag;
						if(thisCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thisCaseTag = 1;
						}
						else {
							thisCaseTag = 0;
						}
						thisTag = thisCaseTag;
						int thatTag;
						LoadedReportSection thatCase = that;
						int thatCaseTag;
						if(thatCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thatCaseTag = 1;
						}
						else {
							thatCaseTag = 0;
						}
						thatTag = thatCaseTag;
						if(thisTag == thatTag) {
							if(this is global::Da.Report.Core.LoadedReportSection.Period) {
								global::Da.Report.Core.LoadedReportSection.Period thisPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)this;
								global::Da.Report.Core.LoadedReportSection.Period thatPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)that;
								int thisItem = thisPeriod.item;
								int thatItem = thatPeriod.item;
								// This uses the same -1, 0 or 1 form as the typed CompareTo, so
								// ordering through either overload matches.
								return (thisItem > thatItem ? 1 : 0) - (thisItem < thatItem ? 1 : 0);
							}
							return 0;
						}
						// With only two tags, this difference is always -1 or 1.
						return thisTag - thatTag;
					}
					return 1;
				}
				// For a null this, a non-null obj sorts after it and two nulls compare as 0.
				if((global::Da.Report.Core.LoadedReportSection)obj != null) {
					return -1;
				}
				return 0;
			}
			/// <summary>
			/// Equal values always hash alike. Every ProjectOverview gets 0, and each Period gets a
			/// value fixed by its item alone.
			/// </summary>
			public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
				if(this != null) {
					int hash = 0;
					global::Da.Report.Core.LoadedReportSection.Period period;
					if(this is global::Da.Report.Core.LoadedReportSection.Period) {
						period = (global::Da.Report.Core.LoadedReportSection.Period)(object)this;
						hash = 1;
						// Hash mix for a Period. The seed is 1, and 1 is added to (1 << 6) + (1 >>
						// 2) = 64 + 0 = 64. For item 5 this gives -1640531527 + 69 = -1640531458.
						// Large items wrap around silently, since the arithmetic is unchecked.
						hash = -1640531527 + (period.item + ((hash << 6) + (hash >> 2)));
						return hash;
					}
					// Only a value that is not a Period gets this far, so the tag computed here is
					// always 0.
					LoadedReportSection thisCase = this;
					int tag;
					if(thisCase is global::Da.Report.Core.LoadedReportSection.Period) {
						tag = 1;
					}
					else {
						tag = 0;
					}
					// A ProjectOverview hashes to its tag, 0. That is the same value a null
					// reference gets below, which is allowed because the two are never equal.
					return tag;
				}
				// A null this hashes to 0, the same as ProjectOverview.
				return 0;
			}
			public sealed override int GetHashCode() {
				// Uses the F# generic equality comparer, so values that Equals calls equal always
				// share a hash.
				return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
			}
			/// <summary>
			/// This overload reaches the same result as the plain Equals, working from the tags and
			/// the Period item.
			/// </summary>
			public bool Equals(LoadedReportSection obj, global::System.Collections.IEqualityComparer comp) {
				if(this != null) {
					if(obj != null) {
						int thisTag;
						LoadedReportSection thisCase = this;
						int thisCaseTag;
						if(thisCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thisCaseTag = 1;
						}
						else {
							thisCaseTag = 0;
						}
						thisTag = thisCaseTag;
						int thatTag;
						LoadedReportSection thatCase = obj;
						int thatCaseTag;
						if(thatCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thatCaseTag = 1;
						}
						else {
							thatCaseTag = 0;
						}
						thatTag = thatCaseTag;
						// Once the tags match, only a Period has data left to compare.
						if(thisTag == thatTag) {
							if(this is global::Da.Report.Core.LoadedReportSection.Period) {
								global::Da.Report.Core.LoadedReportSection.Period thisPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)this;
								global::Da.Report.Core.LoadedReportSection.Period thatPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)obj;
								// Two Periods are equal exactly when their items are equal,
								// matching CompareTo returning 0 and the shared hash.
								return thisPeriod.item == thatPeriod.item;
							}
							// Both are ProjectOverview, and that case carries no data.
							return true;
						}
						// Different tags mean different cases, and values of different cases are
						// never equal, whatever the item.
						return false;
					}
					return false;
				}
				// Both null counts as equal, and null against an instance does not.
				return !(obj != null);
			}
			public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
				LoadedReportSection self = this;
				LoadedReportSection that = obj as LoadedReportSection;
				if(that != null) {
					// A null obj or a non-LoadedReportSection gives false before the typed
					// comparison runs.
					return self.Equals(that, comp);
				}
				return false;
			}
			/// <summary>
			/// This makes the same decision as the comparer overload, so IEquatable callers and
			/// IStructuralEquatable callers agree.
			/// </summary>
			public bool Equals(LoadedReportSection obj) {
				if(this != null) {
					if(obj != null) {
						int thisTag;
						LoadedReportSection thisCase = this;
						int thisCaseTag;
						if(thisCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thisCaseTag = 1;
						}
						else {
							thisCaseTag = 0;
						}
						thisTag = thisCaseTag;
						int thatTag;
						LoadedReportSection thatCase = obj;
						int thatCaseTag;
						if(thatCase is global::Da.Report.Core.LoadedReportSection.Period) {
							thatCaseTag = 1;
						}
						else {
							thatCaseTag = 0;
						}
						thatTag = thatCaseTag;
						if(thisTag == thatTag) {
							if(this is global::Da.Report.Core.LoadedReportSection.Period) {
								global::Da.Report.Core.LoadedReportSection.Period thisPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)this;
								global::Da.Report.Core.LoadedReportSection.Period thatPeriod = (global::Da.Report.Core.LoadedReportSection.Period)(object)obj;
								// Period(2) against Period(2) is true even for two separate
								// objects made by two NewPeriod calls.
								return thisPeriod.item == thatPeriod.item;
							}
							return true;
						}
						return false;
					}
					return false;
				}
				// Both null counts as equal, and null against an instance does not.
				return !(obj != null);
			}
			public sealed override bool Equals(object obj) {
				// A null obj or an object of another type gives false.
				LoadedReportSection that = obj as LoadedReportSection;
				if(that != null) {
					return this.Equals(that);
				}
				return false;
			}
			/// <summary>
			/// This is the field-less case class. The union normally uses the single instance held
			/// in _unique_ProjectOverview.
			/// </summary>
			[global::System.Serializable]
			[global::System.Runtime.CompilerServices.SpecialName]
			[global::System.Diagnostics.DebuggerTypeProxy(typeof(LoadedReportSection.ProjectOverviewDebugProxy))]
			[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
			internal class _ProjectOverview : global::Da.Report.Core.LoadedReportSection {
				[global::System.Diagnostics.CodeAnalysis.DynamicDependency
					(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
					typeof(global::Da.Report.Core.LoadedReportSection))]
				[global::System.Diagnostics.DebuggerNonUserCode]
				internal _ProjectOverview() : base() {
				}
			}
			/// <summary>
			/// This is the case class holding one int. Every Period is built by NewPeriod, which
			/// always makes a fresh object.
			/// </summary>
			[global::System.Serializable]
			[global::System.Runtime.CompilerServices.SpecialName]
			[global::System.Diagnostics.DebuggerTypeProxy(typeof(LoadedReportSection.PeriodDebugProxy))]
			[global::System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
			public class Period : global::Da.Report.Core.LoadedReportSection {
				/// <summary>
				/// The comparison and hashing methods read this field directly rather than through
				/// Item.
				/// </summary>
				[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
				internal readonly int item;

				[global::System.Diagnostics.CodeAnalysis.DynamicDependency
					(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
					typeof(global::Da.Report.Core.LoadedReportSection))]
				[global::System.Diagnostics.DebuggerNonUserCode]
				internal Period(int item) {
					// Stored as given, so negative or out-of-range numbers are accepted.
					this.item = item;
				}
				/// <summary>
				/// Item is the public read-only view of the stored int. Nothing can change a Period
				/// after it is built.
				/// </summary>
				[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
				[global::System.Diagnostics.DebuggerNonUserCode]
				public int Item {
					[global::System.Diagnostics.DebuggerNonUserCode]
					get {
						return this.item;
					}
				}
			}
			/// <summary>
			/// This is the debugger proxy for ProjectOverview. Its one field is hidden from the
			/// debugger, so the expanded view shows no members.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			internal class ProjectOverviewDebugProxy {
				[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
				internal LoadedReportSection._ProjectOverview _obj;

				[global::System.Diagnostics.CodeAnalysis.DynamicDependency
					(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
					typeof(global::Da.Report.Core.LoadedReportSection))]
				[global::System.Diagnostics.DebuggerNonUserCode]
				public ProjectOverviewDebugProxy(LoadedReportSection._ProjectOverview obj) {
					this._obj = obj;
				}
			}
			/// <summary>
			/// This is the debugger proxy for Period. It shows only the Item below when the value
			/// is expanded.
			/// </summary>
			[global::System.Runtime.CompilerServices.SpecialName]
			internal class PeriodDebugProxy {
				[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
				internal LoadedReportSection.Period _obj;

				[global::System.Diagnostics.CodeAnalysis.DynamicDependency
					(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
						| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
					typeof(global::Da.Report.Core.LoadedReportSection))]
				[global::System.Diagnostics.DebuggerNonUserCode]
				public PeriodDebugProxy(LoadedReportSection.Period obj) {
					this._obj = obj;
				}
				/// <summary>
				/// This reads the item straight from the wrapped case, so the debugger shows
				/// exactly what the comparisons use.
				/// </summary>
				[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
				[global::System.Diagnostics.DebuggerNonUserCode]
				public int Item {
					[global::System.Diagnostics.DebuggerNonUserCode]
					get {
						return this._obj.item;
					}
				}
			}
		}
		[global::System.Serializable]
		[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
		public sealed partial class ReportData : global::System.IEquatable<ReportData>, global::System.Collections.IStructuralEquatable {
			/// <summary>
			/// Each field backs the read-only property with the same field index below and is set
			/// by the constructor.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Da.Report.Core.ProjectOverviewData _overview;

			/// <summary>
			/// The periods are held in the TypedIndexArray collection type, and the reference is
			/// kept as passed to the constructor.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::UtilFs.Collections.TypedIndexArray<global::Da.Report.Core.PeriodData> _periods;

			/// <summary>
			/// This is a plain int with no range check against the periods or any table of
			/// contents.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal int _currentTableOfContentsIndex;

			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Da.Shared.ReportSection _currentSection;

			/// <summary>
			/// This is an immutable F# map from int to int. To change it, a new map must be built
			/// and a new ReportData made with it.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Microsoft.FSharp.Collections.FSharpMap<int, int> _lastSelectedSubsections;

			/// <summary>
			/// Each int key maps to a struct tuple holding a timeline transform and its timescale
			/// range, kept together in one map entry.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Microsoft.FSharp.Collections.FSharpMap<int, global::System.ValueTuple<global::Da.Shared.ActivityTimelineTransform, global::Da.Shared.TimescaleRange>> _storedTimelineAdjustments;

			/// <summary>
			/// The report view model is stored by reference, and any changes made through it are
			/// not guarded by this record.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Da.Report.Core.ReportDataVM _vm;

			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal global::Da.Report.Core.ExportVM _exportVM;

			/// <summary>
			/// This field has three leading underscores because its property name already starts
			/// with two.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal int ___currentPeriod;

			/// <summary>
			/// This field is set from the constructor's last argument and is read only through
			/// __currentPeriodComboBoxSelectedIndex.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
			internal int ___currentPeriodComboBoxSelectedIndex;
			/// <summary>
			/// The CompilationMapping index gives each property's position in the record. These
			/// positions match the constructor's parameter order from 0 to 9.
			/// </summary>
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
			public Da.Report.Core.ProjectOverviewData overview {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._overview;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
			public UtilFs.Collections.TypedIndexArray<Da.Report.Core.PeriodData> periods {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._periods;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
			public int currentTableOfContentsIndex {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._currentTableOfContentsIndex;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
			public Da.Shared.ReportSection currentSection {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._currentSection;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
			public Microsoft.FSharp.Collections.FSharpMap<int, int> lastSelectedSubsections {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._lastSelectedSubsections;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
			public Microsoft.FSharp.Collections.FSharpMap<int, global::System.ValueTuple<Da.Shared.ActivityTimelineTransform, Da.Shared.TimescaleRange>> storedTimelineAdjustments {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._storedTimelineAdjustments;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
			public Da.Report.Core.ReportDataVM vm {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._vm;
				}
			}
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
			public Da.Report.Core.ExportVM exportVM {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this._exportVM;
				}
			}
			/// <summary>
			/// Field index 8 matches the ninth constructor argument, __currentPeriod.
			/// </summary>
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
			public int __currentPeriod {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this.___currentPeriod;
				}
			}
			/// <summary>
			/// Field index 9 is the last one, and it matches the final constructor argument.
			/// </summary>
			[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
			public int __currentPeriodComboBoxSelectedIndex {
				[global::System.Diagnostics.DebuggerNonUserCode]
				get {
					return this.___currentPeriodComboBoxSelectedIndex;
				}
			}

			/// <summary>
			/// DynamicDependency tells the trimmer to keep this type's fields and properties. The
			/// reflection-based %A printing in ToString relies on them being present.
			/// </summary>
			[global::System.Diagnostics.CodeAnalysis.DynamicDependency
				(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties
					| global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, 
				typeof(global::Da.Report.Core.ReportData))]
			public ReportData(Da.Report.Core.ProjectOverviewData overview, UtilFs.Collections.TypedIndexArray<Da.Report.Core.PeriodData> periods, int currentTableOfContentsIndex, Da.Shared.ReportSection currentSection, Microsoft.FSharp.Collections.FSharpMap<int, int> lastSelectedSubsections, Microsoft.FSharp.Collections.FSharpMap<int, System.ValueTuple<Da.Shared.ActivityTimelineTransform, Da.Shared.TimescaleRange>> storedTimelineAdjustments, Da.Report.Core.ReportDataVM vm, Da.Report.Core.ExportVM exportVM, int __currentPeriod, int __currentPeriodComboBoxSelectedIndex) {
				// Arguments are stored as given. Nothing is checked for null or range, and the
				// maps and arrays are held by reference.
				this._overview = overview;
				// Each assignment is independent, so the order of these stores has no effect.
				this._periods = periods;
				this._currentTableOfContentsIndex = currentTableOfContentsIndex;
				this._currentSection = currentSection;
				this._lastSelectedSubsections = lastSelectedSubsections;
				this._storedTimelineAdjustments = storedTimelineAdjustments;
				this._vm = vm;
				this._exportVM = exportVM;
				this.___currentPeriod = __currentPeriod;
				this.___currentPeriodComboBoxSelectedIndex = __currentPeriodComboBoxSelectedIndex;
			}
			/// <summary>
			/// Prints the record through F# structured formatting, walking each property. The
			/// output and its cost grow with the number of periods and map entries.
			/// </summary>
			public override string ToString() {
				return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.ReportData, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Report.Core.ReportData, string>, global::Microsoft.FSharp.Core.Unit, string, string, global::Da.Report.Core.ReportData>("%+A")).Invoke(this);
			}
			/// <summary>
			/// An ordinary call always takes the first branch. The same comparer is passed on to
			/// ReportDataHash along with this record and a null third argument.
			/// </summary>
			public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
				if(this != null) {
					// The hash is computed by eyz using the supplied comparer.
					return global::Da.Report.Core.ReportDataHash(comp, this, null);
				}
				// This is reached only when this is null, and it gives the same 0 that the union
				// uses for null.
				return 0;
			}
			public sealed override int GetHashCode() {
				// The default hash goes through the F# generic equality comparer so that it
				// matches structural comparison of the record.
				return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
			}
		}
	}
}
