/*
 * Represents a restoration step as a tagged union of five cases told apart by _tag: 0
 * NoRestoration, 1 RestorePrevTitle with a string, 2 RestoreBackwardPassTarget with a target and
 * element handle, 3 RestoreNearCriticalMax and 4 RestoreAnalysisSettings. Cases without data are
 * shared instances exposed through static properties, while cases with data are nested subclasses
 * built by the NewX factories. Ordering, equality and hashing first split on the tag and then look
 * at the payload, so steps can serve as keys in sorted or hashed collections.
 */
#nullable enable
namespace Da
{
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using static Drarotro.Scheduling.Engine;

	public static partial class Program
	{
		public partial class RestorationStep : IEquatable<RestorationStep>, IStructuralEquatable, IComparable<RestorationStep>, IComparable, IStructuralComparable
		{
			internal readonly int _tag;

			/// <summary>
			/// Tags 1 and 2 have no shared instance here because those cases carry data and are
			/// built per call.
			/// </summary>
			internal static readonly RestorationStep _unique_NoRestoration = new RestorationStep(0);
			internal static readonly RestorationStep _unique_RestoreNearCriticalMax = new RestorationStep(3);
			internal static readonly RestorationStep _unique_RestoreAnalysisSettings = new RestorationStep(4);

			internal RestorationStep(int _tag)
			{
				this._tag = _tag;
			}

			public static RestorationStep NoRestoration => _unique_NoRestoration;

			public bool IsNoRestoration => Tag == 0;

			public static RestorationStep NewRestorePrevTitle(string item)
			{
				return new RestorePrevTitle(item);
			}

			public bool IsRestorePrevTitle => Tag == 1;

			public static RestorationStep NewRestoreBackwardPassTarget(BackwardPassTarget item1, Da.Shared.ElementHandle item2)
			{
				return new RestoreBackwardPassTarget(item1, item2);
			}

			public bool IsRestoreBackwardPassTarget => Tag == 2;

			public static RestorationStep RestoreNearCriticalMax => _unique_RestoreNearCriticalMax;

			public bool IsRestoreNearCriticalMax => Tag == 3;

			public static RestorationStep RestoreAnalysisSettings => _unique_RestoreAnalysisSettings;

			public bool IsRestoreAnalysisSettings => Tag == 4;

			public int Tag => _tag;

			public int CompareTo(RestorationStep? obj)
			{
				if (obj is null)
				{
					return 1;
				}
				if (_tag != obj._tag)
				{
					// Differing cases order by tag: NoRestoration (0) against
					// RestoreAnalysisSettings (4) gives -4. The tags used here lie between 0 and
					// 4, so the subtraction cannot overflow.
					return _tag - obj._tag;
				}
				// Equal tags mean both sides are the same subclass, so the casts below succeed.
				switch (this)
				{
					case RestorePrevTitle title:
						// Ordinal comparison keeps title order independent of culture.
						return string.CompareOrdinal(title.item, ((RestorePrevTitle)obj).item);
					case RestoreBackwardPassTarget target:
						{
							var other = (RestoreBackwardPassTarget)obj;
							// Compares the target first and falls back to the handle only on a
							// tie.
							int result = target.item1.CompareTo(other.item1, LanguagePrimitives.GenericComparer);
							if (result != 0)
							{
								return result;
							}
							return target.item2.CompareTo(other.item2, LanguagePrimitives.GenericComparer);
						}
					default:
						// Cases without data and with equal tags hold no payload, so they compare
						// equal.
						return 0;
				}
			}

			public int CompareTo(object? obj)
			{
				return CompareTo((RestorationStep?)obj);
			}

			public int CompareTo(object? obj, IComparer comp)
			{
				// A non-null argument that is not a RestorationStep makes this cast throw an
				// InvalidCastException.
				var step = (RestorationStep?)obj;
				if (step is null)
				{
					return 1;
				}
				if (_tag != step._tag)
				{
					return _tag - step._tag;
				}
				switch (this)
				{
					case RestorePrevTitle title:
						// Titles stay ordinal even when a custom comparer is supplied; only the
						// tag 2 payload uses comp.
						return string.CompareOrdinal(title.item, ((RestorePrevTitle)step).item);
					case RestoreBackwardPassTarget target:
						{
							var other = (RestoreBackwardPassTarget)step;
							int result = target.item1.CompareTo(other.item1, comp);
							if (result != 0)
							{
								return result;
							}
							return target.item2.CompareTo(other.item2, comp);
						}
					default:
						return 0;
				}
			}

			public int GetHashCode(IEqualityComparer comp)
			{
				int hash;
				switch (this)
				{
					case RestorePrevTitle title:
						hash = 1;
						// Seeds with the tag and mixes in the field hash. A null title gives 1,
						// then 64 + 0 from the shifts, so the result is -1640531527 + 64 =
						// -1640531463.
						hash = -1640531527 + ((title.item == null ? 0 : title.item.GetHashCode()) + ((hash << 6) + (hash >> 2)));
						return hash;
					case RestoreBackwardPassTarget target:
						hash = 2;
						// The handle is mixed in before the target, so swapping these two lines
						// changes every hash for this case.
						hash = -1640531527 + (target.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
						hash = -1640531527 + (target.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
						return hash;
					default:
						// Returning the tag keeps the hash consistent with Equals, which treats
						// any two steps of one data-free case as equal.
						return _tag;
				}
			}

			public sealed override int GetHashCode()
			{
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			public bool Equals(RestorationStep? obj, IEqualityComparer comp)
			{
				if (obj is null || _tag != obj._tag)
				{
					return false;
				}
				switch (this)
				{
					case RestorePrevTitle title:
						// string.Equals accepts null titles on either side without throwing.
						return string.Equals(title.item, ((RestorePrevTitle)obj).item);
					case RestoreBackwardPassTarget target:
						{
							var other = (RestoreBackwardPassTarget)obj;
							return target.item1.Equals(other.item1, comp) && target.item2.Equals(other.item2, comp);
						}
					default:
						return true;
				}
			}

			public bool Equals(object? obj, IEqualityComparer comp)
			{
				return obj is RestorationStep step && Equals(step, comp);
			}

			public bool Equals(RestorationStep? obj)
			{
				if (obj is null || _tag != obj._tag)
				{
					return false;
				}
				switch (this)
				{
					case RestorePrevTitle title:
						return string.Equals(title.item, ((RestorePrevTitle)obj).item);
					case RestoreBackwardPassTarget target:
						{
							var other = (RestoreBackwardPassTarget)obj;
							// Uses the payloads' own Equals rather than a comparer, unlike the
							// overload taking comp.
							return target.item1.Equals(other.item1) && target.item2.Equals(other.item2);
						}
					default:
						return true;
				}
			}

			public sealed override bool Equals(object? obj)
			{
				return obj is RestorationStep step && Equals(step);
			}

			[Serializable]
			public class RestorePrevTitle : RestorationStep
			{
				internal readonly string item;

				/// <summary>
				/// The base call fixes the tag at 1 so that the checks in the base class recognise
				/// this case.
				/// </summary>
				internal RestorePrevTitle(string item) : base(1)
				{
					this.item = item;
				}

				public string Item => item;
			}

			[Serializable]
			public class RestoreBackwardPassTarget : RestorationStep
			{
				internal readonly BackwardPassTarget item1;
				internal readonly Da.Shared.ElementHandle item2;

				/// <summary>
				/// Tag 2 marks this case for the ordering, equality and hashing in the base class.
				/// </summary>
				internal RestoreBackwardPassTarget(BackwardPassTarget item1, Da.Shared.ElementHandle item2) : base(2)
				{
					this.item1 = item1;
					this.item2 = item2;
				}

				public BackwardPassTarget Item1 => item1;

				public Da.Shared.ElementHandle Item2 => item2;
			}
		}
	}
}
