/*
 * Holds parts of the F# style records of Types, written out by hand: field lists for project info
 * and the virtual network, and structural equality and hashing for calendars and the WBS. Each
 * equatable type funnels its comparisons into one Equals that takes an IEqualityComparer. The
 * plain IEquatable and object overloads call it with GenericEqualityERComparer, under which NaN
 * equals NaN. GetHashCode() passes GenericEqualityComparer to the comparer-taking hash.
 * BasicFunctions hands structural hashing of two records to helpers on Types, passing null as the
 * F# unit argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.FSharp.Core;
using Drarotro;
using UtilFs.Collections;
using static Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace Da
{
    public static partial class Types
    {
        /// <summary>
        /// Equality of the UnifiedNetwork fields after the counts and the two rel arrays, under the
        /// given comparer.
        /// </summary>
        internal static bool equalsUnifiedNetworkTailWithComparer(UnifiedNetwork @this, UnifiedNetwork obj, IEqualityComparer comp, Unit unitVar) =>
            GenericEqualityWithComparerIntrinsic(comp, @this.unifiedSuccRels, obj.unifiedSuccRels)
            && GenericEqualityWithComparerIntrinsic(comp, @this.unifiedRelIdToSuccRelIdx, obj.unifiedRelIdToSuccRelIdx)
            && GenericEqualityWithComparerIntrinsic(comp, @this.unifiedPredHandles, obj.unifiedPredHandles)
            && GenericEqualityWithComparerIntrinsic(comp, @this.unifiedSuccHandles, obj.unifiedSuccHandles)
            && GenericEqualityWithComparerIntrinsic(comp, @this.activityCodes, obj.activityCodes)
            && GenericEqualityWithComparerIntrinsic(comp, @this.activityCodeToId, obj.activityCodeToId)
            && GenericEqualityWithComparerIntrinsic(comp, @this.activityNames, obj.activityNames)
            && GenericEqualityWithComparerIntrinsic(comp, @this.activityFirstNames, obj.activityFirstNames);

        /// <summary>Equality of every UnifiedNetwork field after the two counts.</summary>
        internal static bool equalsUnifiedNetworkTail(UnifiedNetwork @this, UnifiedNetwork obj, Unit unitVar) =>
            GenericEqualityERIntrinsic(@this.unifiedRels, obj.unifiedRels)
            && GenericEqualityERIntrinsic(@this.unifiedPredRels, obj.unifiedPredRels)
            && equalsUnifiedNetworkTailWithComparer(@this, obj, LanguagePrimitives.GenericEqualityERComparer, null);

        public sealed partial class ConnectionStrings
        {


        }

        public sealed partial class ProjectInfoSDA
        {
            internal readonly int _XerId;
            internal readonly string _ContainingFile;
            /// <summary>
            /// The encoding the containing file was read with, kept beside its path.
            /// </summary>
            internal readonly Encoding _FileEncoding;
            internal readonly string _ProjectId;
            internal readonly string _ProjectName;
            internal readonly FSharpValueOption<int> _RootWbsXerId;
            /// <summary>
            /// Unlike the optional dates below, the data date always has a value.
            /// </summary>
            internal readonly DateTime _DataDate;
            internal readonly FSharpValueOption<DateTime> _RawDataDate;
            internal readonly FSharpValueOption<DateTime> _PlannedStart;
            internal readonly FSharpValueOption<DateTime> _CurrentFinish;
            internal readonly FSharpValueOption<DateTime> _MustFinishBy;
            internal readonly FSharpValueOption<int> _DefaultCalendarXerId;
            internal readonly CriticalPathType _CriticalPathType;
            internal readonly bool _IsExternalStub;
            internal readonly bool _IsInMergeMode;
            /// <summary>
            /// Keyed by int, with one ProjectInfo for each entry.
            /// </summary>
            internal readonly Dictionary<int, ProjectInfo> _AllFileProjects;
        }

        public sealed partial class UnifiedCalendarVersion
        {






        }

        public sealed partial class UnifiedCalendar
        {





            /// <summary>
            /// Compares id, type, name, the shared-name flag and the version array. calType and
            /// versions are compared under comp and the name ordinally, so two calendars that
            /// differ only in a version detail are unequal.
            /// </summary>
            public bool Equals(UnifiedCalendar obj, IEqualityComparer comp) =>
                obj is not null && id == obj.id && calType.Equals(obj.calType, comp) && string.Equals(name, obj.name)
                && sharesNameWithOtherCalType == obj.sharesNameWithOtherCalType
                && GenericEqualityWithComparerIntrinsic(comp, versions, obj.versions);

            /// <summary>
            /// Anything that is not a UnifiedCalendar, null included, is unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => obj is UnifiedCalendar other && Equals(other, comp);

            /// <summary>
            /// Uses ER semantics, so calendars whose versions hold NaN in the same places still
            /// compare equal.
            /// </summary>
            public bool Equals(UnifiedCalendar obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            /// <summary>
            /// Goes through the IEquatable overload, so object equality and typed equality always
            /// agree.
            /// </summary>
            public override bool Equals(object obj) => obj is UnifiedCalendar other && Equals(other);
        }

        /// <summary>
        /// Every calendar of the unified schedule: the calendars by name and type, their versions,
        /// and the processed calendar of each version (indexed by the version's processedId).
        /// dummyCalendarId is the calendar that virtual activities (constraints, lags) are scheduled
        /// on: an internal calendar that works every minute.
        /// </summary>
        [Serializable]
        public sealed class UnifiedCalendars<TProcessedCalendar> : IEquatable<UnifiedCalendars<TProcessedCalendar>>, IStructuralEquatable
        {
            internal readonly int _dummyCalendarId;
            internal readonly TypedIndexArray<UnifiedCalendar> _items;
            internal readonly TypedIndexArray<UnifiedCalendarVersion> _versions;
            internal readonly TypedIndexArray<TProcessedCalendar> _processedCalendars;

            /// <summary>
            /// Stores the four arrays by reference. A processed calendar is reached through a
            /// version's processedId, so versions and processedCalendars must be built to match.
            /// </summary>
            public UnifiedCalendars(int dummyCalendarId, TypedIndexArray<UnifiedCalendar> items, TypedIndexArray<UnifiedCalendarVersion> versions, TypedIndexArray<TProcessedCalendar> processedCalendars)
            {
                _dummyCalendarId = dummyCalendarId;
                _items = items;
                _versions = versions;
                _processedCalendars = processedCalendars;
            }

            public int dummyCalendarId => _dummyCalendarId;
            public TypedIndexArray<UnifiedCalendar> items => _items;
            public TypedIndexArray<UnifiedCalendarVersion> versions => _versions;
            public TypedIndexArray<TProcessedCalendar> processedCalendars => _processedCalendars;

            /// <summary>
            /// Leaves _processedCalendars out of the hash although Equals compares it. Equal
            /// objects still hash alike, because the hash covers only fields that Equals also
            /// compares.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                HashCode.Combine(_dummyCalendarId, GenericHashWithComparerIntrinsic(comp, _items), GenericHashWithComparerIntrinsic(comp, _versions));

            /// <summary>
            /// Hashes with GenericEqualityComparer, while the IEquatable path compares with the ER
            /// comparer.
            /// </summary>
            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// A null obj is unequal. Otherwise the dummy id and all three arrays must match under
            /// comp.
            /// </summary>
            public bool Equals(UnifiedCalendars<TProcessedCalendar> obj, IEqualityComparer comp) =>
                obj is not null && _dummyCalendarId == obj.dummyCalendarId && GenericEqualityWithComparerIntrinsic(comp, _items, obj.items)
                && GenericEqualityWithComparerIntrinsic(comp, _versions, obj.versions) && GenericEqualityWithComparerIntrinsic(comp, _processedCalendars, obj.processedCalendars);

            /// <summary>
            /// Type test first, so a UnifiedCalendars of another TProcessedCalendar is unequal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => obj is UnifiedCalendars<TProcessedCalendar> other && Equals(other, comp);

            public bool Equals(UnifiedCalendars<TProcessedCalendar> obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            public override bool Equals(object obj) => obj is UnifiedCalendars<TProcessedCalendar> other && Equals(other);
        }

        /// <summary>
        /// A WBS node of the unified schedule. Nodes of different schedules with the same full code
        /// are one node; name is an index into UnifiedWbs.names.
        /// </summary>
        [Serializable]
        public sealed class UnifiedWbsNode : IEquatable<UnifiedWbsNode>, IStructuralEquatable
        {
            internal readonly int _id;
            internal readonly string _shortCode;
            internal readonly string _fullCode;
            internal readonly int _name;
            internal readonly int _depth;
            /// <summary>
            /// Holds the node itself, not an id. Together with _children this makes the node graph
            /// cyclic, which is why equality leaves both out.
            /// </summary>
            internal readonly FSharpValueOption<UnifiedWbsNode> _parent;
            /// <summary>
            /// A readonly reference to a mutable list. Children can be added after construction
            /// without changing the node's equality.
            /// </summary>
            internal readonly List<UnifiedWbsNode> _children;

            /// <summary>
            /// Stores parent and children as given and does not link them to each other. The caller
            /// must add this node to the parent's children list itself.
            /// </summary>
            public UnifiedWbsNode(int id, string shortCode, string fullCode, int name, int depth, FSharpValueOption<UnifiedWbsNode> parent, List<UnifiedWbsNode> children)
            {
                _id = id;
                _shortCode = shortCode;
                _fullCode = fullCode;
                _name = name;
                _depth = depth;
                _parent = parent;
                _children = children;
            }

            public int id => _id;
            public string shortCode => _shortCode;
            public string fullCode => _fullCode;
            public int name => _name;
            public int depth => _depth;
            public FSharpValueOption<UnifiedWbsNode> parent => _parent;
            public List<UnifiedWbsNode> children => _children;

            /// <summary>
            /// Hashing goes through a helper on Types rather than over the fields here.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) => hashUnifiedWbsNode(comp, this, null);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Nodes are compared by id and codes only: the parent and children links make the tree
            /// cyclic, so they take no part.
            /// </summary>
            public bool Equals(UnifiedWbsNode obj, IEqualityComparer comp) => Equals(obj);

            /// <summary>
            /// Like the typed overload above, this ignores comp and always compares with plain
            /// field equality.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp) => obj is UnifiedWbsNode other && Equals(other);

            /// <summary>
            /// Compares id, both codes, the name index and depth. Two nodes with the same fields
            /// but different parents or children are equal.
            /// </summary>
            public bool Equals(UnifiedWbsNode obj) =>
                obj is not null && _id == obj.id && string.Equals(_shortCode, obj.shortCode) && string.Equals(_fullCode, obj.fullCode) && _name == obj.name && _depth == obj.depth;

            public override bool Equals(object obj) => obj is UnifiedWbsNode other && Equals(other);
        }

        /// <summary>The WBS of the unified schedule: its nodes by id and the distinct node names.</summary>
        [Serializable]
        public sealed class UnifiedWbs : IEquatable<UnifiedWbs>, IStructuralEquatable
        {
            internal readonly TypedIndexArray<UnifiedWbsNode> _nodes;
            internal readonly TypedIndexArray<string> _names;

            /// <summary>
            /// Stores both arrays by reference. Each node's name field indexes into names.
            /// </summary>
            public UnifiedWbs(TypedIndexArray<UnifiedWbsNode> nodes, TypedIndexArray<string> names)
            {
                _nodes = nodes;
                _names = names;
            }

            public TypedIndexArray<UnifiedWbsNode> nodes => _nodes;
            public TypedIndexArray<string> names => _names;

            /// <summary>
            /// Both arrays feed the hash, matching the two arrays that Equals compares.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp) =>
                HashCode.Combine(GenericHashWithComparerIntrinsic(comp, _nodes), GenericHashWithComparerIntrinsic(comp, _names));

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Nodes are compared element by element under comp. Each element comparison reaches
            /// UnifiedWbsNode.Equals, which does not walk the tree links.
            /// </summary>
            public bool Equals(UnifiedWbs obj, IEqualityComparer comp) =>
                obj is not null && GenericEqualityWithComparerIntrinsic(comp, _nodes, obj.nodes) && GenericEqualityWithComparerIntrinsic(comp, _names, obj.names);

            public bool Equals(object obj, IEqualityComparer comp) => obj is UnifiedWbs other && Equals(other, comp);

            public bool Equals(UnifiedWbs obj) => Equals(obj, LanguagePrimitives.GenericEqualityERComparer);

            public override bool Equals(object obj) => obj is UnifiedWbs other && Equals(other);
        }

        public readonly partial struct RelsHandle
        {
            /// <summary>
            /// With _count, marks one contiguous slice of a relationship array.
            /// Trees.onlyRelationship reads indices offset up to offset + count - 1. A count of 0
            /// gives an empty slice.
            /// </summary>
            internal readonly int _offset;
            internal readonly int _count;

            /// <summary>
            /// Only the offset is exposed here.
            /// </summary>
            public int offset => _offset;
        }

        public readonly partial struct UnifiedRel
        {



        }

        public sealed partial class VirtualNetwork
        {
            internal readonly int _numActivities;
            internal readonly int _numRelationships;
            /// <summary>
            /// One description for each virtual activity, in the same index space as
            /// _activityVirtualIds.
            /// </summary>
            internal readonly TypedIndexArray<VirtualActivityDesc> _activityDescriptions;
            internal readonly TypedIndexArray<int> _activityVirtualIds;
            /// <summary>
            /// RelsHandle values, each naming an offset and count in _predRels.
            /// </summary>
            internal readonly TypedIndexArray<RelsHandle> _predHandles;
            internal readonly TypedIndexArray<VirtualRel> _predRels;
        }

        public sealed partial class UnifiedNetwork
        {












        }

        public sealed partial class UnifiedSchedule<TProcessedCalendar>
        {





        }

        /// <summary>
        /// An activity of a snapshot whose actual dates or remaining duration were aligned with its
        /// logic: the activity and its aligned actual start, actual finish and remaining duration,
        /// each ValueNone where it was left as the schedule gives it.
        /// </summary>
        [Serializable]
        public sealed class AlignedActivity<TActivity, TStart, TFinish, TDuration>
        {
            /// <summary>
            /// Stores the four values unchecked. Whether a field may be ValueNone depends on the
            /// type arguments the caller picks.
            /// </summary>
            public AlignedActivity(TActivity activity, TStart actualStart, TFinish actualFinish, TDuration remainingDuration)
            {
                this.activity = activity;
                this.actualStart = actualStart;
                this.actualFinish = actualFinish;
                this.remainingDuration = remainingDuration;
            }

            public TActivity activity { get; }
            public TStart actualStart { get; }
            public TFinish actualFinish { get; }
            public TDuration remainingDuration { get; }
        }

        public partial class GlobalActivityView
        {
            /// <summary>
            /// id is optional, so a view can stand for an activity that has no id; exists is passed
            /// in separately.
            /// </summary>
            public GlobalActivityView(FSharpValueOption<int> id, string code, bool exists, string name, bool isMilestone, Da.Shared.Color color)
            {
                this.id = id;
                this.code = code;
                // The F# event is created before any field is set. Subscriptions to
                // PropertyChanged need it to exist, and each view gets its own.
                ev = new Microsoft.FSharp.Control.FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>();
                this.exists = exists;
                this.name = name;
                this.isMilestone = isMilestone;
                this.color = color;
            }

            /// <summary>
            /// Exposes the stored code unchanged.
            /// </summary>
            public string Code => code;

            public event PropertyChangedEventHandler PropertyChanged
            {
                // Subscribing goes through the event's Publish side. Raising it needs ev itself,
                // which the class alone holds.
                add => ev.Publish.AddHandler(value);
                remove => ev.Publish.RemoveHandler(value);
            }
        }

        internal sealed partial class CodePageFilter
        {
            /// <summary>
            /// Acts as a predicate over FileEncoding values. It is true exactly when the code page
            /// on enc.gwt equals codePage, so filtering with it keeps encodings of a single code
            /// page.
            /// </summary>
            public override bool Invoke(FileEncoding enc) => enc.gwt.CodePage == codePage;
        }
    }

    /// <summary>F# structural hashing of the records that fold their fields in a helper of Types.</summary>
    public static class BasicFunctions
    {
        /// <summary>
        /// The null stands for F# unit. The helper decides which fields of the record are hashed
        /// under comp.
        /// </summary>
        public static int StructuralHash(IEqualityComparer comp, Types.ProjectInfoSDA x) => Types.hashProjectInfoSda(comp, x, null);

        /// <summary>
        /// Hashes a calendar version the same way, through its helper on Types.
        /// </summary>
        public static int StructuralHash(IEqualityComparer comp, Types.UnifiedCalendarVersion x) => Types.hashUnifiedCalendarVersion(comp, x, null);
    }
}
