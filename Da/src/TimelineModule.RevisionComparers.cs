/*
 * Provides ordering and hashing helpers for revision data: one hash over thirty sort-key fields,
 * two comparisons of revisions by the integer beforeFloat or afterFloat inside their annotated
 * event, and two comparisons plus a hash for headers made of five columns and a title. The methods
 * are static and share no state, and none of them reads its trailing Unit argument. Both float
 * comparisons switch on the event Tag and compare only when both revisions carry the same
 * supported case, returning 0 otherwise. The two header comparisons use the same field order and
 * return identical results, and the header hash combines exactly those six fields, so headers that
 * compare equal also hash equal. Both hashes fold their fields with one shared shift-and-add step,
 * so the order of the fold lines fixes every value they produce.
 */
using System;
using Microsoft.FSharp.Core;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Da.Shared;

namespace Da;

public static partial class TimelineModule
{

    /// <summary>
    /// Combines thirty fields of the sort keys into one int, running from gbg down to gad, and
    /// hashes each field through F#'s structural hashing with the supplied comparer rather than the
    /// field's own GetHashCode. Each step adds the field hash, the running value shifted left by 6,
    /// the running value arithmetically shifted right by 2, and the signed form of 0x9E3779B9. The
    /// running value feeds every later step, so moving, adding or removing a line changes the hash
    /// of every key, and any stored or compared hashes would stop matching.
    /// </summary>
    internal static int GetSortKeysHash(IEqualityComparer comp, RevisionSortKeys sortKeys, Unit unitVar)
    {
        // Starting from 0 makes the shift terms of the first step vanish, so after the first line
        // num is just the gbg hash plus the constant.
        int num = 0;
        // Worked step: if gbg hashes to 100, num becomes -1640531527 + 100 = -1640531427. As an
        // illustration of the mixing term, a running value of 4 would give (4 << 6) + (4 >> 2) =
        // 256 + 1 = 257. In C#'s default unchecked context these sums wrap instead of throwing.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbg) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbf) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbe) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbd) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbc) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gbb) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gba) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gaz) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gay) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gax) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gaw) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gav) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gau) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gat) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gas) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gar) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gaq) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gap) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gao) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gan) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gam) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gal) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gak) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gaj) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gai) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gah) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gag) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gaf) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gae) + ((num << 6) + (num >> 2)));
        // gad is folded last, so it receives the least shifting before the result is returned.
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sortKeys.gad) + ((num << 6) + (num >> 2)));
        return num;
    }

    /// <summary>
    /// Orders two revisions by the beforeFloat of the event each one carries. Only tags 0, 3 to 11
    /// and 14 are handled, and only when both revisions have the same tag. Otherwise the method
    /// returns 0, so pairs with different event kinds, or with tags 1, 2, 12 or 13, count as equal
    /// under this comparison alone. The result comes from int.CompareTo, so it is negative, zero or
    /// positive with the first revision on the left.
    /// </summary>
    internal static int CompareBeforeFloat(ScheduleRevisionProps revisionProps1, ScheduleRevisionProps revisionProps2, Unit unitVar)
    {
        // cgc on the first revision is read unconditionally, so a null there throws when its Tag
        // is read. The second revision's Tag is read only after the first tag matches a case.
        AnnotatedSyntheticEvent cgc = revisionProps1.cgc;
        AnnotatedSyntheticEvent cgc2 = revisionProps2.cgc;
        // Each case casts to the union subclass that matches its tag. The cast cannot fail because
        // the Tag was just tested.
        switch (cgc.Tag)
        {
            case 0:
                {
                    AnnotatedSyntheticEvent.AnnotatedStructureChanged annotatedStructureChanged = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)cgc;
                    // When the tags differ, no comparison happens and control breaks out to the
                    // final return 0.
                    if (cgc2.Tag == 0)
                    {
                        AnnotatedSyntheticEvent.AnnotatedStructureChanged annotatedStructureChanged2 = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)cgc2;
                        // The second revision's item is fetched before the first's, but the
                        // comparison below still puts the first revision on the left.
                        bxc<int, int, StructureChangedEvent> item = annotatedStructureChanged2.item;
                        bxc<int, int, StructureChangedEvent> item2 = annotatedStructureChanged.item;
                        int beforeFloat = item2.beforeFloat;
                        // Example: the first revision has beforeFloat 3 and the second has 7, so
                        // 3.CompareTo(7) is negative and the first sorts earlier in an ascending
                        // sort.
                        return beforeFloat.CompareTo(item.beforeFloat);
                    }

                    break;
                }
            case 3:
                {
                    AnnotatedSyntheticEvent.AnnotatedCalendarReassigned annotatedCalendarReassigned = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)cgc;
                    if (cgc2.Tag == 3)
                    {
                        AnnotatedSyntheticEvent.AnnotatedCalendarReassigned annotatedCalendarReassigned2 = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)cgc2;
                        bxc<int, int, ActivityCalendarReassignedEvent> item3 = annotatedCalendarReassigned2.item;
                        bxc<int, int, ActivityCalendarReassignedEvent> item4 = annotatedCalendarReassigned.item;
                        int beforeFloat2 = item4.beforeFloat;
                        return beforeFloat2.CompareTo(item3.beforeFloat);
                    }

                    break;
                }
            case 4:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged annotatedActivityTypeChanged = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)cgc;
                    if (cgc2.Tag == 4)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged annotatedActivityTypeChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)cgc2;
                        bxc<int, int, ActivityTypeChangedEvent> item5 = annotatedActivityTypeChanged2.item;
                        bxc<int, int, ActivityTypeChangedEvent> item6 = annotatedActivityTypeChanged.item;
                        int beforeFloat3 = item6.beforeFloat;
                        return beforeFloat3.CompareTo(item5.beforeFloat);
                    }

                    break;
                }
            case 5:
                {
                    AnnotatedSyntheticEvent.AnnotatedConstraintChanged annotatedConstraintChanged = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)cgc;
                    if (cgc2.Tag == 5)
                    {
                        AnnotatedSyntheticEvent.AnnotatedConstraintChanged annotatedConstraintChanged2 = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)cgc2;
                        bxc<int, int, ConstraintChangedEvent> item7 = annotatedConstraintChanged2.item;
                        bxc<int, int, ConstraintChangedEvent> item8 = annotatedConstraintChanged.item;
                        int beforeFloat4 = item8.beforeFloat;
                        return beforeFloat4.CompareTo(item7.beforeFloat);
                    }

                    break;
                }
            case 6:
                {
                    AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged annotatedActualStartImproperlyChanged = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)cgc;
                    if (cgc2.Tag == 6)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged annotatedActualStartImproperlyChanged2 = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)cgc2;
                        bxc<int, int, ActualStartImproperlyChangedEvent> item9 = annotatedActualStartImproperlyChanged2.item;
                        bxc<int, int, ActualStartImproperlyChangedEvent> item10 = annotatedActualStartImproperlyChanged.item;
                        int beforeFloat5 = item10.beforeFloat;
                        return beforeFloat5.CompareTo(item9.beforeFloat);
                    }

                    break;
                }
            case 7:
                {
                    AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged annotatedActualFinishImproperlyChanged = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)cgc;
                    if (cgc2.Tag == 7)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged annotatedActualFinishImproperlyChanged2 = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)cgc2;
                        bxc<int, int, ActualFinishImproperlyChangedEvent> item11 = annotatedActualFinishImproperlyChanged2.item;
                        bxc<int, int, ActualFinishImproperlyChangedEvent> item12 = annotatedActualFinishImproperlyChanged.item;
                        int beforeFloat6 = item12.beforeFloat;
                        return beforeFloat6.CompareTo(item11.beforeFloat);
                    }

                    break;
                }
            case 8:
                {
                    AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged annotatedForecastDurationChanged = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)cgc;
                    if (cgc2.Tag == 8)
                    {
                        AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged annotatedForecastDurationChanged2 = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)cgc2;
                        // Forecast-duration events wrap their payload in bvd instead of bxc, but
                        // the beforeFloat field is read the same way.
                        bvd<int, int, ForecastDurationChangedEvent> item13 = annotatedForecastDurationChanged2.item;
                        bvd<int, int, ForecastDurationChangedEvent> item14 = annotatedForecastDurationChanged.item;
                        int beforeFloat7 = item14.beforeFloat;
                        return beforeFloat7.CompareTo(item13.beforeFloat);
                    }

                    break;
                }
            case 9:
                {
                    AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged annotatedSuspendResumeChanged = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)cgc;
                    if (cgc2.Tag == 9)
                    {
                        AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged annotatedSuspendResumeChanged2 = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)cgc2;
                        bxc<int, int, SuspendResumeChangedEvent> item15 = annotatedSuspendResumeChanged2.item;
                        bxc<int, int, SuspendResumeChangedEvent> item16 = annotatedSuspendResumeChanged.item;
                        int beforeFloat8 = item16.beforeFloat;
                        return beforeFloat8.CompareTo(item15.beforeFloat);
                    }

                    break;
                }
            case 10:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged annotatedActivityWbsNodeChanged = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)cgc;
                    if (cgc2.Tag == 10)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged annotatedActivityWbsNodeChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)cgc2;
                        bxc<int, int, ActivityWbsNodeChangedEvent> item17 = annotatedActivityWbsNodeChanged2.item;
                        bxc<int, int, ActivityWbsNodeChangedEvent> item18 = annotatedActivityWbsNodeChanged.item;
                        int beforeFloat9 = item18.beforeFloat;
                        return beforeFloat9.CompareTo(item17.beforeFloat);
                    }

                    break;
                }
            case 11:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityNameChanged annotatedActivityNameChanged = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)cgc;
                    if (cgc2.Tag == 11)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityNameChanged annotatedActivityNameChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)cgc2;
                        // Name-change events also use the bvd wrapper. Only its int beforeFloat
                        // takes part in the comparison.
                        bvd<int, int, ActivityNameChangedEvent> item19 = annotatedActivityNameChanged2.item;
                        bvd<int, int, ActivityNameChangedEvent> item20 = annotatedActivityNameChanged.item;
                        int beforeFloat10 = item20.beforeFloat;
                        return beforeFloat10.CompareTo(item19.beforeFloat);
                    }

                    break;
                }
            // Tag 14 is the last handled case. Tags 12 and 13 have no branch and fall through to
            // return 0.
            case 14:
                {
                    AnnotatedSyntheticEvent.AnnotatedLagChanged annotatedLagChanged = (AnnotatedSyntheticEvent.AnnotatedLagChanged)cgc;
                    if (cgc2.Tag == 14)
                    {
                        AnnotatedSyntheticEvent.AnnotatedLagChanged annotatedLagChanged2 = (AnnotatedSyntheticEvent.AnnotatedLagChanged)cgc2;
                        bxc<int, int, LagChangedEvent> item21 = annotatedLagChanged2.item;
                        bxc<int, int, LagChangedEvent> item22 = annotatedLagChanged.item;
                        int beforeFloat11 = item22.beforeFloat;
                        return beforeFloat11.CompareTo(item21.beforeFloat);
                    }

                    break;
                }
        }

        // Reached for mismatched tags and for unhandled tags alike, so the two situations cannot
        // be told apart from the result.
        return 0;
    }

    /// <summary>
    /// Mirrors CompareBeforeFloat with the same tag set, casts and fallback of 0, but compares the
    /// afterFloat of each event. Example: afterFloat values 10 and 10 give 0, and so does any pair
    /// whose event tags differ. A caller that needs a total order has to break these ties by other
    /// means.
    /// </summary>
    internal static int CompareAfterFloat(ScheduleRevisionProps revisionProps1, ScheduleRevisionProps revisionProps2, Unit unitVar)
    {
        AnnotatedSyntheticEvent cgc = revisionProps1.cgc;
        AnnotatedSyntheticEvent cgc2 = revisionProps2.cgc;
        // A null cgc on the first revision throws here. On the second it throws only after the
        // first tag has matched a case.
        switch (cgc.Tag)
        {
            case 0:
                {
                    AnnotatedSyntheticEvent.AnnotatedStructureChanged annotatedStructureChanged = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)cgc;
                    if (cgc2.Tag == 0)
                    {
                        AnnotatedSyntheticEvent.AnnotatedStructureChanged annotatedStructureChanged2 = (AnnotatedSyntheticEvent.AnnotatedStructureChanged)cgc2;
                        bxc<int, int, StructureChangedEvent> item = annotatedStructureChanged2.item;
                        bxc<int, int, StructureChangedEvent> item2 = annotatedStructureChanged.item;
                        int afterFloat = item2.afterFloat;
                        // Example: afterFloat 12 against 5 gives a positive result, so the first
                        // revision sorts after the second in an ascending sort.
                        return afterFloat.CompareTo(item.afterFloat);
                    }

                    break;
                }
            case 3:
                {
                    AnnotatedSyntheticEvent.AnnotatedCalendarReassigned annotatedCalendarReassigned = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)cgc;
                    if (cgc2.Tag == 3)
                    {
                        AnnotatedSyntheticEvent.AnnotatedCalendarReassigned annotatedCalendarReassigned2 = (AnnotatedSyntheticEvent.AnnotatedCalendarReassigned)cgc2;
                        bxc<int, int, ActivityCalendarReassignedEvent> item3 = annotatedCalendarReassigned2.item;
                        bxc<int, int, ActivityCalendarReassignedEvent> item4 = annotatedCalendarReassigned.item;
                        int afterFloat2 = item4.afterFloat;
                        return afterFloat2.CompareTo(item3.afterFloat);
                    }

                    break;
                }
            case 4:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged annotatedActivityTypeChanged = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)cgc;
                    if (cgc2.Tag == 4)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged annotatedActivityTypeChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)cgc2;
                        bxc<int, int, ActivityTypeChangedEvent> item5 = annotatedActivityTypeChanged2.item;
                        bxc<int, int, ActivityTypeChangedEvent> item6 = annotatedActivityTypeChanged.item;
                        int afterFloat3 = item6.afterFloat;
                        return afterFloat3.CompareTo(item5.afterFloat);
                    }

                    break;
                }
            case 5:
                {
                    AnnotatedSyntheticEvent.AnnotatedConstraintChanged annotatedConstraintChanged = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)cgc;
                    if (cgc2.Tag == 5)
                    {
                        AnnotatedSyntheticEvent.AnnotatedConstraintChanged annotatedConstraintChanged2 = (AnnotatedSyntheticEvent.AnnotatedConstraintChanged)cgc2;
                        bxc<int, int, ConstraintChangedEvent> item7 = annotatedConstraintChanged2.item;
                        bxc<int, int, ConstraintChangedEvent> item8 = annotatedConstraintChanged.item;
                        int afterFloat4 = item8.afterFloat;
                        return afterFloat4.CompareTo(item7.afterFloat);
                    }

                    break;
                }
            case 6:
                {
                    AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged annotatedActualStartImproperlyChanged = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)cgc;
                    if (cgc2.Tag == 6)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged annotatedActualStartImproperlyChanged2 = (AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)cgc2;
                        bxc<int, int, ActualStartImproperlyChangedEvent> item9 = annotatedActualStartImproperlyChanged2.item;
                        bxc<int, int, ActualStartImproperlyChangedEvent> item10 = annotatedActualStartImproperlyChanged.item;
                        int afterFloat5 = item10.afterFloat;
                        return afterFloat5.CompareTo(item9.afterFloat);
                    }

                    break;
                }
            case 7:
                {
                    AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged annotatedActualFinishImproperlyChanged = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)cgc;
                    if (cgc2.Tag == 7)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged annotatedActualFinishImproperlyChanged2 = (AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged)cgc2;
                        bxc<int, int, ActualFinishImproperlyChangedEvent> item11 = annotatedActualFinishImproperlyChanged2.item;
                        bxc<int, int, ActualFinishImproperlyChangedEvent> item12 = annotatedActualFinishImproperlyChanged.item;
                        int afterFloat6 = item12.afterFloat;
                        return afterFloat6.CompareTo(item11.afterFloat);
                    }

                    break;
                }
            case 8:
                {
                    AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged annotatedForecastDurationChanged = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)cgc;
                    if (cgc2.Tag == 8)
                    {
                        AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged annotatedForecastDurationChanged2 = (AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged)cgc2;
                        // The bvd wrapper for forecast-duration events exposes afterFloat the same
                        // way bxc does for the other cases.
                        bvd<int, int, ForecastDurationChangedEvent> item13 = annotatedForecastDurationChanged2.item;
                        bvd<int, int, ForecastDurationChangedEvent> item14 = annotatedForecastDurationChanged.item;
                        int afterFloat7 = item14.afterFloat;
                        return afterFloat7.CompareTo(item13.afterFloat);
                    }

                    break;
                }
            case 9:
                {
                    AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged annotatedSuspendResumeChanged = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)cgc;
                    if (cgc2.Tag == 9)
                    {
                        AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged annotatedSuspendResumeChanged2 = (AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged)cgc2;
                        bxc<int, int, SuspendResumeChangedEvent> item15 = annotatedSuspendResumeChanged2.item;
                        bxc<int, int, SuspendResumeChangedEvent> item16 = annotatedSuspendResumeChanged.item;
                        int afterFloat8 = item16.afterFloat;
                        return afterFloat8.CompareTo(item15.afterFloat);
                    }

                    break;
                }
            case 10:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged annotatedActivityWbsNodeChanged = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)cgc;
                    if (cgc2.Tag == 10)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged annotatedActivityWbsNodeChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged)cgc2;
                        bxc<int, int, ActivityWbsNodeChangedEvent> item17 = annotatedActivityWbsNodeChanged2.item;
                        bxc<int, int, ActivityWbsNodeChangedEvent> item18 = annotatedActivityWbsNodeChanged.item;
                        int afterFloat9 = item18.afterFloat;
                        return afterFloat9.CompareTo(item17.afterFloat);
                    }

                    break;
                }
            case 11:
                {
                    AnnotatedSyntheticEvent.AnnotatedActivityNameChanged annotatedActivityNameChanged = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)cgc;
                    if (cgc2.Tag == 11)
                    {
                        AnnotatedSyntheticEvent.AnnotatedActivityNameChanged annotatedActivityNameChanged2 = (AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)cgc2;
                        // As in the before-float comparison, name-change events are compared only
                        // by the afterFloat in their bvd wrapper.
                        bvd<int, int, ActivityNameChangedEvent> item19 = annotatedActivityNameChanged2.item;
                        bvd<int, int, ActivityNameChangedEvent> item20 = annotatedActivityNameChanged.item;
                        int afterFloat10 = item20.afterFloat;
                        return afterFloat10.CompareTo(item19.afterFloat);
                    }

                    break;
                }
            case 14:
                {
                    AnnotatedSyntheticEvent.AnnotatedLagChanged annotatedLagChanged = (AnnotatedSyntheticEvent.AnnotatedLagChanged)cgc;
                    if (cgc2.Tag == 14)
                    {
                        AnnotatedSyntheticEvent.AnnotatedLagChanged annotatedLagChanged2 = (AnnotatedSyntheticEvent.AnnotatedLagChanged)cgc2;
                        bxc<int, int, LagChangedEvent> item21 = annotatedLagChanged2.item;
                        bxc<int, int, LagChangedEvent> item22 = annotatedLagChanged.item;
                        int afterFloat11 = item22.afterFloat;
                        return afterFloat11.CompareTo(item21.afterFloat);
                    }

                    break;
                }
        }

        // Covers both mismatched and unhandled tags, including 1, 2, 12 and 13.
        return 0;
    }

    /// <summary>
    /// Compares headers field by field with ordinal, culture-independent and case-sensitive
    /// comparison, checking column1, then column2, column3, column4, column5 and finally title. Under string.CompareOrdinal a
    /// null sorts before any string, and two nulls are equal. Only the sign of the result is
    /// meaningful, because the magnitude is a character difference. For example, "B" against "a" is
    /// negative, since 'B' is 66 and 'a' is 97.
    /// </summary>
    internal static int CompareColumnHeaders(RevisionGroup3ColumnHeaders headers, RevisionGroup3ColumnHeaders obj, Unit unitVar)
    {
        // column1 decides first. Each later field is consulted only while all earlier ones are
        // equal, which gives a lexicographic order over the six strings.
        int result = string.CompareOrdinal(headers.column1, obj.column1);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(headers.column2, obj.column2);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(headers.column3, obj.column3);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(headers.column4, obj.column4);
        if (result != 0)
        {
            return result;
        }

        result = string.CompareOrdinal(headers.column5, obj.column5);
        if (result != 0)
        {
            return result;
        }

        // title breaks the last tie. Its result, including 0 when all six fields match, is
        // returned unchanged.
        return string.CompareOrdinal(headers.title, obj.title);
    }

    /// <summary>
    /// Uses the same field order as CompareColumnHeaders and returns the same value for every pair
    /// of headers. The separate less-than and greater-than tests return exactly what a single
    /// not-zero test would. Example: column1 values "A" and "A" fall through, then column2 values
    /// "x" and "y" return a negative difference without reading column3 to title.
    /// </summary>
    internal static int CompareColumnHeadersTo(RevisionGroup3ColumnHeaders headers, RevisionGroup3ColumnHeaders objTemp, Unit unitVar)
    {
        // Nulls are handled by string.CompareOrdinal, so a null column1 sorts before any non-null
        // value and needs no separate check.
        int num = string.CompareOrdinal(headers.column1, objTemp.column1);
        if (num < 0)
        {
            return num;
        }

        if (num > 0)
        {
            return num;
        }

        int num2 = string.CompareOrdinal(headers.column2, objTemp.column2);
        if (num2 < 0)
        {
            return num2;
        }

        if (num2 > 0)
        {
            return num2;
        }

        int num3 = string.CompareOrdinal(headers.column3, objTemp.column3);
        if (num3 < 0)
        {
            return num3;
        }

        if (num3 > 0)
        {
            return num3;
        }

        int num4 = string.CompareOrdinal(headers.column4, objTemp.column4);
        if (num4 < 0)
        {
            return num4;
        }

        if (num4 > 0)
        {
            return num4;
        }

        int num5 = string.CompareOrdinal(headers.column5, objTemp.column5);
        // From column5 on, the two sign tests collapse into one not-zero test, with the same
        // effect as the earlier pairs.
        if (num5 != 0)
        {
            return num5;
        }

        // Reached only when all five columns are ordinally equal. The title then decides, and a
        // result of 0 means all six fields match.
        return string.CompareOrdinal(headers.title, objTemp.title);
    }

    /// <summary>
    /// Folds the header strings into one hash with the same 0x9E3779B9 mixing step used for sort
    /// keys, starting from column5 and ending at title. The unit argument is unused.
    /// </summary>
    internal static int GetColumnHeadersHash(RevisionGroup3ColumnHeaders headers, Unit unitVar)
    {
        int num = 0;
        // A null column adds 0 instead of throwing, which matches CompareOrdinal treating two
        // nulls as equal. Headers that compare equal hold the same strings and therefore produce
        // the same hash.
        num = -1640531527 + ((headers.column5?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((headers.column4?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((headers.column3?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((headers.column2?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        num = -1640531527 + ((headers.column1?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        // title is folded last. As with the sort-key hash, the first step starts from 0, so num is
        // then just the column5 hash plus the constant.
        num = -1640531527 + ((headers.title?.GetHashCode() ?? 0) + ((num << 6) + (num >> 2)));
        // On .NET Core and later, string.GetHashCode is randomized per process, so this value is
        // only comparable within a single run.
        return num;
    }

}
