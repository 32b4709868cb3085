/*
 * Gives ScheduleSnapshot value semantics over 39 values captured at construction: plain ints,
 * bools and enums, value options, arrays, indexed arrays and dictionaries. The constructor only
 * stores its arguments, and nothing here changes them afterwards. Equals walks the fields in
 * declaration order and returns at the first mismatch. GetHashCode folds every field's hash into
 * one running int in the reverse order. The overloads that take an IEqualityComparer pass it into
 * each nested comparison or hash, the others use F#'s generic equality comparer, and ToString
 * formats the whole object through F#'s printf machinery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
namespace Da
{
    public static partial class Types
    {
        public sealed partial class ScheduleSnapshot : IEquatable<ScheduleSnapshot>, IStructuralEquatable
        {
            /// <summary>
            /// Takes every value as given, without validation or defaults, and each parameter sets
            /// the property of the same name. A field added here must also be hashed in
            /// GetHashCode(IEqualityComparer) and compared in both typed Equals methods. Left out
            /// of Equals, two snapshots that differ only in that field would compare equal. Hashed
            /// but not compared, equal snapshots could get different hashes.
            /// </summary>
            public ScheduleSnapshot(
                int projectId,
                ProjectInfoSDA xerProject,
                Guid snapshotId,
                int dataDate,
                FSharpValueOption<int> xerProjectFinish,
                TypedIndexArray<bool> wbsNodeExists,
                TypedIndexArray<int> wbsNodeName,
                TypedIndexArray<UnifiedCalendarVersion> calendarVersion,
                TypedIndexArray<bool> activityExists,
                TypedIndexArray<int> activityCalendarId,
                TypedIndexArray<Drarotro.ActivityType> activityType,
                TypedIndexArray<Drarotro.ActivityConstraint> activityConstraint,
                TypedIndexArray<int> activityCalculationConstraint,
                TypedIndexArray<int> activityOriginalDuration,
                TypedIndexArray<int> activityRemainingDuration,
                TypedIndexArray<double> activityPhysicalPercentComplete,
                TypedIndexArray<int> activityActualStart,
                TypedIndexArray<int> activityActualFinish,
                TypedIndexArray<int> activityWbsNode,
                TypedIndexArray<int> activityName,
                Dictionary<int, (int suspendDate, int resumeDate)> activitySuspendResume,
                Dictionary<int, Drarotro.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts,
                Dictionary<int, int> activityExplicitExternalEarlyStarts,
                int[] alapActivities,
                TypedIndexArray<bool> relationshipExists,
                TypedIndexArray<int> relationshipLag,
                Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]> externalActivityPredecessors,
                Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]> externalActivitySuccessors,
                int[] externalProjects,
                bool ignoreExternalRelationships,
                bool useExpectedFinishes,
                Drarotro.StartToStartLagMode startToStartLagMode,
                Drarotro.ProgressedSchedulingMode progressedSchedulingMode,
                Drarotro.LagCalendarMode lagCalendarMode,
                FSharpValueOption<int> defaultCalendarId,
                int[] migratedResourceDependentActivities,
                AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>[] alignedActivities,
                TypedIndexArray<int> activityXerIds,
                TypedIndexArray<int> activityXerFinishes)
            {
                // Arrays and dictionaries are stored by reference, not copied. A caller that later
                // writes into one of them changes what this snapshot holds, and with it the
                // snapshot's equality and hash.
                this._projectId = projectId;
                // xerProject takes part in equality and hashing only through its own Equals and
                // GetHashCode(comp). Whatever its type treats as equal is what this field
                // contributes, and the snapshot adds no rule of its own for it.
                this._xerProject = xerProject;
                // The id takes part in equality and hashing like any other field. Two captures of
                // the same schedule data under different ids are therefore unequal.
                this._snapshotId = snapshotId;
                // dataDate is a plain int, compared with == and mixed into the hash as its value.
                // Two captures that match in every other field but carry dataDate 100 and 101
                // therefore compare unequal.
                this._dataDate = dataDate;
                // As an F# value option, ValueNone never equals ValueSome, and two ValueSome
                // values compare by the int inside. So ValueSome 5 equals ValueSome 5, but not
                // ValueSome 6 or ValueNone.
                this._xerProjectFinish = xerProjectFinish;
                this.wbsNodeExists = wbsNodeExists;
                this.wbsNodeName = wbsNodeName;
                // The TypedIndexArray fields are handed to F#'s generic equality and hashing like
                // any other object. Whether two of them match depends on how that type and its
                // element type, here UnifiedCalendarVersion, answer those calls.
                this.calendarVersion = calendarVersion;
                this.activityExists = activityExists;
                this.activityCalendarId = activityCalendarId;
                this.activityType = activityType;
                this.activityConstraint = activityConstraint;
                this.activityCalculationConstraint = activityCalculationConstraint;
                this.activityOriginalDuration = activityOriginalDuration;
                this.activityRemainingDuration = activityRemainingDuration;
                this.activityPhysicalPercentComplete = activityPhysicalPercentComplete;
                this.activityActualStart = activityActualStart;
                this.activityActualFinish = activityActualFinish;
                this.activityWbsNode = activityWbsNode;
                this.activityName = activityName;
                // Dictionary<TKey,TValue> does not implement IStructuralEquatable, so F# generic
                // equality falls back to its Equals, which is reference identity. This field, like
                // the other dictionary fields, matches only when both snapshots hold the very same
                // dictionary object. Its hash is likewise the object's identity hash, not one
                // built from its entries.
                this.activitySuspendResume = activitySuspendResume;
                this.activityExternalEarlyStarts = activityExternalEarlyStarts;
                this.activityExplicitExternalEarlyStarts = activityExplicitExternalEarlyStarts;
                // int[] fields compare element by element and in order under F# generic equality.
                // So {3, 7} and {7, 3} are unequal, as are arrays of different length, and a null
                // array equals only another null.
                this.alapActivities = alapActivities;
                this.relationshipExists = relationshipExists;
                this.relationshipLag = relationshipLag;
                // Because these two dictionaries are compared by reference, the
                // ExternalRelationshipWithDrivingDate arrays inside them are never reached by
                // equality or hashing.
                this.externalActivityPredecessors = externalActivityPredecessors;
                this.externalActivitySuccessors = externalActivitySuccessors;
                // Like alapActivities, this is compared as an ordered int array. Two snapshots
                // built from the same set of projects listed in different orders do not match.
                this.externalProjects = externalProjects;
                this.ignoreExternalRelationships = ignoreExternalRelationships;
                this.useExpectedFinishes = useExpectedFinishes;
                // Enum fields compare by their underlying number with ==. A value outside the
                // named members is still stored and compared as that number, since nothing here
                // checks it.
                this.startToStartLagMode = startToStartLagMode;
                this.progressedSchedulingMode = progressedSchedulingMode;
                this.lagCalendarMode = lagCalendarMode;
                // Equals(ScheduleSnapshot) compares defaultCalendarId through F# generic equality,
                // while the hash calls its own GetHashCode(comp). Both paths follow the value
                // option rules, so ValueNone against any ValueSome gives unequal snapshots.
                this.defaultCalendarId = defaultCalendarId;
                // Under F# generic equality an empty array and null are not equal. A snapshot
                // built with null here does not match one built with an empty array, even though
                // both hold no elements.
                this.migratedResourceDependentActivities = migratedResourceDependentActivities;
                // Each AlignedActivity element is compared through F# generic equality in turn.
                // The first unequal element, or a difference in length, ends the comparison with
                // false.
                this.alignedActivities = alignedActivities;
                this.activityXerIds = activityXerIds;
                // These last two fields are checked last by Equals but folded first into the hash.
                // A difference here is found only after every earlier field has been compared,
                // arrays included.
                this.activityXerFinishes = activityXerFinishes;
            }

            /// <summary>
            /// These properties are get-only, but the arrays and dictionaries they return can still
            /// be written to. Changing an element after the snapshot has been used as a hash key
            /// leaves it stored under a hash that no longer matches its contents.
            /// </summary>
            public TypedIndexArray<bool> wbsNodeExists { get; }
            public TypedIndexArray<int> wbsNodeName { get; }

            public TypedIndexArray<UnifiedCalendarVersion> calendarVersion { get; }

            public TypedIndexArray<bool> activityExists { get; }
            public TypedIndexArray<int> activityCalendarId { get; }
            public TypedIndexArray<Drarotro.ActivityType> activityType { get; }
            public TypedIndexArray<Drarotro.ActivityConstraint> activityConstraint { get; }
            public TypedIndexArray<int> activityCalculationConstraint { get; }
            public TypedIndexArray<int> activityOriginalDuration { get; }
            public TypedIndexArray<int> activityRemainingDuration { get; }
            public TypedIndexArray<double> activityPhysicalPercentComplete { get; }
            public TypedIndexArray<int> activityActualStart { get; }
            public TypedIndexArray<int> activityActualFinish { get; }
            public TypedIndexArray<int> activityWbsNode { get; }
            public TypedIndexArray<int> activityName { get; }
            /// <summary>
            /// C# tuple element names do not affect equality, so (suspendDate: 1, resumeDate: 2)
            /// equals an unnamed (1, 2). Only the positions count when values are compared.
            /// </summary>
            public Dictionary<int, (int suspendDate, int resumeDate)> activitySuspendResume { get; }
            public Dictionary<int, Drarotro.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts { get; }
            public Dictionary<int, int> activityExplicitExternalEarlyStarts { get; }
            public int[] alapActivities { get; }
            public TypedIndexArray<bool> relationshipExists { get; }
            public TypedIndexArray<int> relationshipLag { get; }
            public Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]> externalActivityPredecessors { get; }
            public Dictionary<int, Types.ExternalRelationshipWithDrivingDate[]> externalActivitySuccessors { get; }
            public int[] externalProjects { get; }
            public bool ignoreExternalRelationships { get; }
            public bool useExpectedFinishes { get; }
            public Drarotro.StartToStartLagMode startToStartLagMode { get; }
            public Drarotro.ProgressedSchedulingMode progressedSchedulingMode { get; }
            public Drarotro.LagCalendarMode lagCalendarMode { get; }
            /// <summary>
            /// Unlike activityCalendarId, this is one optional int rather than an indexed array.
            /// ValueNone is a value of its own, distinct from every ValueSome.
            /// </summary>
            public FSharpValueOption<int> defaultCalendarId { get; }
            public int[] migratedResourceDependentActivities { get; }
            public AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>[] alignedActivities { get; }
            public TypedIndexArray<int> activityXerIds { get; }
            public TypedIndexArray<int> activityXerFinishes { get; }

            /// <summary>
            /// A fresh format object for the %+A pattern is built on each call and applied to this
            /// snapshot, giving the formatted text. Equality and hashing never call ToString, so a
            /// change to the format affects display only.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString(
                    new PrintfFormat<FSharpFunc<ScheduleSnapshot, string>, Unit, string, string, ScheduleSnapshot>("%+A")).Invoke(this); // F# style prettyprint

            /// <summary>
            /// This uses the same comparer as Equals(ScheduleSnapshot), so snapshots that method
            /// calls equal also get the same hash. If either comparer changes, keep the two in
            /// step.
            /// </summary>
            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            /// <summary>
            /// Pass the same comparer here as to Equals(object, IEqualityComparer). Only then do
            /// snapshots that compare equal also hash alike.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this is null) return 0;
                // Folds one field hash into the running value. In the default unchecked context
                // the sums wrap instead of throwing, and >> on an int keeps the sign. Example with
                // num = 0 and a field hash of 5: 0 << 6 and 0 >> 2 are both 0, giving -1640531527
                // + 5 = -1640531522.
                static int Mix(int acc, int hash) => -1640531527 + (hash + ((acc << 6) + (acc >> 2)));
                // Here is an example with a negative running value. For acc = -8, -8 << 6 is -512
                // and -8 >> 2 is -2, so Mix(-8, 0) = -1640531527 - 514 = -1640532041. The result
                // can be any int, negative ones included.
                int num = 0;
                // Fields are folded in the reverse of their declaration order, ending with
                // projectId. Mix is not commutative, so reordering these lines changes every hash
                // value, though not equality.
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityXerFinishes));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityXerIds));
                // F# generic hashing of an array combines its element hashes. Two separate arrays
                // with equal contents therefore hash alike, matching the element-by-element
                // equality.
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, alignedActivities));
                // A null array hashes as 0 under F# generic hashing. Mix(acc, 0) still moves the
                // running value, so a null field does not leave the hash unchanged.
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, migratedResourceDependentActivities));
                // The value option's own GetHashCode(comp) gives the same result for equal
                // options, so ValueSome 5 in two snapshots contributes the same amount at this
                // step.
                num = Mix(num, defaultCalendarId.GetHashCode(comp));
                // Enums contribute their numeric value and the two bools contribute 1 or 0. Int
                // fields such as dataDate and projectId go in as their own value.
                num = Mix(num, (int)lagCalendarMode);
                num = Mix(num, (int)progressedSchedulingMode);
                num = Mix(num, (int)startToStartLagMode);
                // Flipping one bool moves the sum by one at its step. With acc = 4, 4 << 6 = 256
                // and 4 >> 2 = 1, so Mix(4, 1) = -1640531269 and Mix(4, 0) = -1640531270. The
                // shifts in later steps then spread that difference.
                num = Mix(num, useExpectedFinishes ? 1 : 0);
                num = Mix(num, ignoreExternalRelationships ? 1 : 0);
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, externalProjects));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, externalActivitySuccessors));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, externalActivityPredecessors));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, relationshipLag));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, relationshipExists));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, alapActivities));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityExplicitExternalEarlyStarts));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityExternalEarlyStarts));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activitySuspendResume));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityName));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityWbsNode));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityActualFinish));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityActualStart));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityPhysicalPercentComplete));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityRemainingDuration));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityOriginalDuration));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityCalculationConstraint));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityConstraint));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityType));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityCalendarId));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activityExists));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, calendarVersion));
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, wbsNodeName));
                // wbsNodeExists is the last indexed array folded in. The four values after it are
                // the ones Equals checks first.
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, wbsNodeExists));
                // The value option's own GetHashCode(comp) is called here, just as Equals calls
                // xerProjectFinish.Equals directly. Both sides rely on the option's structural
                // rules for this field.
                num = Mix(num, xerProjectFinish.GetHashCode(comp));
                num = Mix(num, dataDate);
                // snapshotId is hashed here just as it is compared in Equals. Captures that differ
                // only by id therefore usually land on different hashes as well.
                num = Mix(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, snapshotId));
                // This hash must agree with xerProject.Equals for the snapshot's hash to agree
                // with its equality. If its type hashed something its Equals ignores, equal
                // snapshots could land on different hashes.
                num = Mix(num, xerProject.GetHashCode(comp));
                // projectId is the hash argument of the final step. With running value r, the
                // result is -1640531527 + projectId + (r << 6) + (r >> 2), returned with no
                // further scrambling.
                return Mix(num, projectId);
            }
            /// <summary>
            /// Null and objects of any other type give false. The class is sealed, so this type
            /// test matches ScheduleSnapshot exactly.
            /// </summary>
            public sealed override bool Equals(object obj) => obj is ScheduleSnapshot other && Equals(other);
            /// <summary>
            /// Compares fields in declaration order and stops at the first difference. The comparer
            /// is fixed to GenericEqualityComparer instead of being taken from the caller; the
            /// overload below is the one that passes a caller's comparer through. Int, bool and
            /// enum fields compare with ==. Array fields compare element by element under F#
            /// generic equality, so two separate int[] with the same contents count as equal.
            /// </summary>
            public bool Equals(ScheduleSnapshot obj)
            {
                // A null obj gives false. The first checks are projectId, xerProject and the id,
                // so snapshots of different projects or under different ids are rejected before
                // any array is walked. For projectId 1 against 2, Equals returns false after a
                // single int comparison. Matching arrays further down cost time in proportion to
                // their length.
                if (this is null)
                    return obj is null;
                else if (obj is null)
                    return false;
                else if (projectId != obj.projectId)
                    return false;
                else if (!xerProject.Equals(obj.xerProject))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, snapshotId, obj.snapshotId))
                    return false;
                else if (dataDate != obj.dataDate)
                    return false;
                else if (!xerProjectFinish.Equals(obj.xerProjectFinish))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, wbsNodeExists, obj.wbsNodeExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, wbsNodeName, obj.wbsNodeName))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, calendarVersion, obj.calendarVersion))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityExists, obj.activityExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityCalendarId, obj.activityCalendarId))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityType, obj.activityType))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityConstraint, obj.activityConstraint))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityCalculationConstraint, obj.activityCalculationConstraint))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityOriginalDuration, obj.activityOriginalDuration))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityRemainingDuration, obj.activityRemainingDuration))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityPhysicalPercentComplete, obj.activityPhysicalPercentComplete))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityActualStart, obj.activityActualStart))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityActualFinish, obj.activityActualFinish))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityWbsNode, obj.activityWbsNode))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityName, obj.activityName))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activitySuspendResume, obj.activitySuspendResume))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityExternalEarlyStarts, obj.activityExternalEarlyStarts))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityExplicitExternalEarlyStarts, obj.activityExplicitExternalEarlyStarts))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, alapActivities, obj.alapActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, relationshipExists, obj.relationshipExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, relationshipLag, obj.relationshipLag))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, externalActivityPredecessors, obj.externalActivityPredecessors))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, externalActivitySuccessors, obj.externalActivitySuccessors))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, externalProjects, obj.externalProjects))
                    return false;
                else if (ignoreExternalRelationships != obj.ignoreExternalRelationships)
                    return false;
                else if (useExpectedFinishes != obj.useExpectedFinishes)
                    return false;
                else if (startToStartLagMode != obj.startToStartLagMode)
                    return false;
                else if (progressedSchedulingMode != obj.progressedSchedulingMode)
                    return false;
                else if (lagCalendarMode != obj.lagCalendarMode)
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, defaultCalendarId, obj.defaultCalendarId))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, migratedResourceDependentActivities, obj.migratedResourceDependentActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, alignedActivities, obj.alignedActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityXerIds, obj.activityXerIds))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, activityXerFinishes, obj.activityXerFinishes))
                    return false;
                else return true;
            }
            /// <summary>
            /// Checks the same fields in the same order as Equals(ScheduleSnapshot), but passes
            /// comp into every nested comparison, including xerProject and the value option fields.
            /// The int, bool and enum fields still compare with == and ignore comp.
            /// </summary>
            public bool Equals(ScheduleSnapshot obj, IEqualityComparer comp)
            {
                // A null obj gives false here as well. The cast to object on the xerProjectFinish
                // line binds the call to Equals(object, IEqualityComparer), so comp reaches the
                // option's comparison. Because the option is a struct, that cast boxes it on every
                // call.
                if (this is null)
                    return obj is null;
                else if (obj is null)
                    return false;
                else if (projectId != obj.projectId)
                    return false;
                else if (!xerProject.Equals(obj.xerProject, comp))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, snapshotId, obj.snapshotId))
                    return false;
                else if (dataDate != obj.dataDate)
                    return false;
                else if (!xerProjectFinish.Equals((object)obj.xerProjectFinish, comp))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, wbsNodeExists, obj.wbsNodeExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, wbsNodeName, obj.wbsNodeName))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, calendarVersion, obj.calendarVersion))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityExists, obj.activityExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityCalendarId, obj.activityCalendarId))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityType, obj.activityType))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityConstraint, obj.activityConstraint))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityCalculationConstraint, obj.activityCalculationConstraint))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityOriginalDuration, obj.activityOriginalDuration))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityRemainingDuration, obj.activityRemainingDuration))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityPhysicalPercentComplete, obj.activityPhysicalPercentComplete))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityActualStart, obj.activityActualStart))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityActualFinish, obj.activityActualFinish))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityWbsNode, obj.activityWbsNode))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityName, obj.activityName))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activitySuspendResume, obj.activitySuspendResume))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityExternalEarlyStarts, obj.activityExternalEarlyStarts))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityExplicitExternalEarlyStarts, obj.activityExplicitExternalEarlyStarts))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, alapActivities, obj.alapActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, relationshipExists, obj.relationshipExists))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, relationshipLag, obj.relationshipLag))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, externalActivityPredecessors, obj.externalActivityPredecessors))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, externalActivitySuccessors, obj.externalActivitySuccessors))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, externalProjects, obj.externalProjects))
                    return false;
                else if (ignoreExternalRelationships != obj.ignoreExternalRelationships)
                    return false;
                else if (useExpectedFinishes != obj.useExpectedFinishes)
                    return false;
                else if (startToStartLagMode != obj.startToStartLagMode)
                    return false;
                else if (progressedSchedulingMode != obj.progressedSchedulingMode)
                    return false;
                else if (lagCalendarMode != obj.lagCalendarMode)
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, defaultCalendarId, obj.defaultCalendarId))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, migratedResourceDependentActivities, obj.migratedResourceDependentActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, alignedActivities, obj.alignedActivities))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityXerIds, obj.activityXerIds))
                    return false;
                else if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activityXerFinishes, obj.activityXerFinishes))
                    return false;
                else return true;
            }
            /// <summary>
            /// Returns false for null or for any other type without consulting comp.
            /// </summary>
            public bool Equals(object other, IEqualityComparer comp) => other is ScheduleSnapshot obj && Equals(obj, comp);
        }
    }
}
