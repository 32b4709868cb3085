/*
 * Builds the detail view models shown when a schedule-revision node is selected on the timeline.
 * getScheduleRevisionDetails switches on the tag of the revision's synthetic event and either
 * builds the details itself or hands the event to a dedicated builder. Lag changes go through
 * getLagRevisedDetails, which converts the stored lag minutes to hours and work days and calls
 * getLagCalloutData only when a visual structure is present. Activity-level cases likewise build a
 * geometry callout only when an activity geometry lookup is supplied, and use the empty callout
 * otherwise. printCalendarName formats calendar names for project default calendar changes, and
 * ProgressIntervalLine1DataContext holds three read-only values set once at construction.
 */
namespace Da;

public static partial class TimelineDetails
{
    /// <summary>
    /// Anchors a single lag annotation on the changed relationship's geometry and wraps it in a
    /// callout for this timeline node. The subannotation holds the activity codes with the relation
    /// abbreviation, the activity names, and one item with the before and after lag text.
    /// </summary>
    internal static Da.Shared.GeometryCalloutData getLagCalloutData(System.Guid annotationSetId, Da.Shared.NetworkRenderInputs rendering, TimelineNode node, double calloutBarScalar, Microsoft.FSharp.Core.FSharpValueOption<ScheduleStructure.VisualStructure> visualStructure, bxc<int, int, LagChangedEvent> props, Drarotro.RelationshipType relType, TimelineDetails.NetworkRevisionDetailActivityDataContext predView, TimelineDetails.NetworkRevisionDetailActivityDataContext succView, double beforeLagHours, double beforeLagWorkDays, double afterLagHours, double afterLagWorkDays, Microsoft.FSharp.Core.Unit unitVar)
    {
        // Reads Item without checking, so the caller must pass a ValueSome; getLagRevisedDetails
        // only calls this when IsSome holds.
        var structure = visualStructure.Item;
        // The relationship id from the lag event selects how the relationship is drawn: as a tree
        // edge, a non-tree edge, or folded into a collapsed node.
        var relationshipGeometry = structure.relationshipGeometry[props.@event.relId];
        int geometryId;
        Da.Shared.GeometryType geometryType;
        System.Windows.Point position;
        switch (relationshipGeometry)
        {
            // Both edge kinds anchor at the annotation position computed from the edge's static
            // render data and report GeometryType.Edge, differing only in which id field supplies
            // the index.
            case Trees.RelationshipGeometry.TreeEdge treeEdge:
                geometryId = treeEdge._treeEdgeId;
                geometryType = Da.Shared.GeometryType.Edge;
                position = getEdgeAnnotationPosition(rendering.EdgeStaticData[geometryId]);
                break;
            case Trees.RelationshipGeometry.NonTreeEdge nonTreeEdge:
                geometryId = nonTreeEdge._nonTreeEdgeId;
                geometryType = Da.Shared.GeometryType.Edge;
                position = getEdgeAnnotationPosition(rendering.EdgeStaticData[geometryId]);
                break;
            // Every other case is cast to Collapsed and anchored at the collapsed node's vertex
            // center with GeometryType.Node; a case that is not Collapsed would make the cast
            // throw InvalidCastException.
            default:
                var collapsed = (Trees.RelationshipGeometry.Collapsed)relationshipGeometry;
                geometryId = collapsed._nodeId;
                geometryType = Da.Shared.GeometryType.Node;
                position = rendering.VertexData[geometryId].center;
                break;
        }

        // The "0.#" format keeps at most one decimal and drops a trailing ".0", so a change from
        // 960 to 1440 minutes on an 8-hour calendar reads "Lag: 2 wd (16 h) → 3 wd (24 h)".
        var lagText = string.Concat(
            "Lag: ", beforeLagWorkDays.ToString("0.#"), " wd (", beforeLagHours.ToString("0.#"), " h) → ",
            afterLagWorkDays.ToString("0.#"), " wd (", afterLagHours.ToString("0.#"), " h)");
        var codes = string.Concat(predView.activityView.code, " ⮞ ", Helpers.printRelTypeAbbrev(relType), " ⮞ ", succView.activityView.code);
        var names = string.Concat(predView.activityView.name, " ⮞ ", succView.activityView.name);
        var subannotation = new Da.Shared.GeometrySubannotation(codes,
            names,
            default(Da.Shared.GeometrySubannotationIcon),
            new Da.Shared.GeometrySubannotationItem[] { new Da.Shared.GeometrySubannotationItem(lagText, Da.Shared.GeometrySubannotationMeasurement.NewContribution(0)) });
        var annotation = new Da.Shared.GeometryAnnotation(geometryId, geometryType, position, new Da.Shared.GeometrySubannotation[] { subannotation });
        // The callout carries the rendering id, the annotation set, this node's id and the bar
        // scalar, with the one annotation built above.
        return new Da.Shared.GeometryCalloutData(rendering.Id, annotationSetId, node.Id, calloutBarScalar, new Da.Shared.GeometryAnnotation[] { annotation });
    }

    /// <summary>
    /// Turns a lag-changed event into LagRevisedDetails with converted lag values, predecessor and
    /// successor contexts, and a callout when a visual structure exists. The dispatcher calls this
    /// for tag 14, which is why the cast to AnnotatedLagChanged below holds.
    /// </summary>
    internal static Da.Shared.ITimelineNodeDetails getLagRevisedDetails(Annotations.ScheduleElementViews views, Da.Arrows.Core.PartitionedDataset partitioned, System.Guid annotationSetId, Da.Shared.NetworkRenderInputs rendering, Drarotro.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> inputs, TimelineNode node, double calloutBarScalar, Microsoft.FSharp.Core.FSharpValueOption<ScheduleStructure.VisualStructure> visualStructure, AnnotatedSyntheticEvent matchValue, Microsoft.FSharp.Core.Unit unitVar)
    {
        var lagChange = ((AnnotatedSyntheticEvent.AnnotatedLagChanged)matchValue).item;
        // Work-day conversion uses the predecessor activity's calendar, so the same lag minutes
        // can show different work days depending on that calendar's HoursPerDay.
        var calendarId = inputs.activities.rawArrayUnsafe[lagChange.@event.predActId].calendarId;
        var factors = inputs.calendars.rawArrayUnsafe[calendarId].SourceCalendar.ConversionFactors;
        var relType = partitioned.unified.schedule.network.unifiedRels.rawArrayUnsafe[lagChange.@event.relId].relType;

        // Only the successor context gets IconMode.Successor and the relationship type; the
        // predecessor uses the defaults of both.
        var predView = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(lagChange.@event.predActId)),
            default(Da.Shared.IconMode), default(Drarotro.RelationshipType));
        var succView = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(lagChange.@event.succActId)),
            Da.Shared.IconMode.Successor, relType);

        // Lag values are in minutes: a beforeLag of 600 gives 10 h, and with HoursPerDay 8 gives
        // 600 / 480 = 1.25 wd. This is double division, so an HoursPerDay of 0 yields infinity (or
        // NaN for a zero lag) rather than an exception.
        double beforeLagHours = lagChange.@event.beforeLag / 60d;
        double beforeLagWorkDays = lagChange.@event.beforeLag / (factors.HoursPerDay * 60d);
        double afterLagHours = lagChange.@event.afterLag / 60d;
        double afterLagWorkDays = lagChange.@event.afterLag / (factors.HoursPerDay * 60d);

        // Without a visual structure there is no relationship geometry to anchor on, so the empty
        // callout is used instead.
        Da.Shared.GeometryCalloutData callout = visualStructure.IsSome
            ? getLagCalloutData(annotationSetId, rendering, node, calloutBarScalar, visualStructure, lagChange, relType, predView, succView, beforeLagHours, beforeLagWorkDays, afterLagHours, afterLagWorkDays, (Microsoft.FSharp.Core.Unit)null)
            : Da.Shared.GeometryCalloutDataModule.empty;
        return new Da.Shared.LagRevisedDetails(beforeLagHours, beforeLagWorkDays, afterLagHours, afterLagWorkDays, predView, succView, callout);
    }

    /// <summary>
    /// Returns "[none]" when no calendar is given. Calendars flagged with sharesNameWithOtherCalType get a scope suffix in
    /// brackets, and all others show their bare name.
    /// </summary>
    internal static string printCalendarName(Da.Arrows.Core.PartitionedDataset partitioned, Microsoft.FSharp.Core.FSharpValueOption<int> cal)
    {
        if (cal.IsSome)
        {
            // cal.Value indexes the unified schedule's calendar array directly.
            var calendar = partitioned.unified.schedule.calendars.items.rawArrayUnsafe[cal.Value];
            // The scope suffix is added only when the calendar's name is also used by another
            // calendar type, so that same-named calendars can be told apart.
            if (calendar.sharesNameWithOtherCalType)
            {
                string scope;
                // Tag 0 maps to an empty scope, so such a calendar prints as "Name []". Tags 2 and
                // 3 give "project" and "resource", and every other tag, including 1, gives
                // "global". For example, a flagged calendar named Standard with tag 3 prints
                // "Standard [resource]".
                switch (calendar.calType.Tag)
                {
                    case 0:
                        scope = "";
                        break;
                    case 2:
                        scope = "project";
                        break;
                    case 3:
                        scope = "resource";
                        break;
                    default:
                        scope = "global";
                        break;
                }
                return string.Concat(calendar.name, " [", scope, "]");
            }

            return calendar.name;
        }

        return "[none]";
    }

    /// <summary>
    /// Routes a schedule-revision timeline node to the details builder for its synthetic event tag.
    /// Simple activity-level changes (type, constraint, name) and the WBS and option changes are
    /// built inline. Any tag not listed, including 0, goes to structureChangedDetails.
    /// </summary>
    internal static Da.Shared.ITimelineNodeDetails getScheduleRevisionDetails(ScheduleCaching.ScheduleInputsOutputsCache scheduleCache, Annotations.ScheduleElementViews views, Da.Arrows.Core.PartitionedDataset partitioned, System.Guid annotationSetId, Da.Shared.NetworkRenderInputs rendering, System.DateTime baseDate, Drarotro.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> inputs, TimelineNode node, int periodNum, Customization.CustomizedDiff diff, Simulation.DiffSimulation simulation, System.DateTime beforeDate, System.DateTime afterDate, double calloutBarScalar, Microsoft.FSharp.Core.FSharpValueOption<ScheduleStructure.VisualStructure> visualStructure, Microsoft.FSharp.Core.FSharpValueOption<System.Collections.Generic.Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, TimelineNodeType matchValue, Microsoft.FSharp.Core.Unit unitVar)
    {
        // The caller passes a ScheduleRevision node type; the cast assumes it, and cgc is the
        // annotated synthetic event whose tag selects the branch.
        var revision = ((TimelineNodeType.ScheduleRevision)matchValue).item;
        var syntheticEvent = revision.cgc;
        switch (syntheticEvent.Tag)
        {
            case 1:
                return structureChangedWithInversionDetails(views, partitioned, revision, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 2:
                return calendarDefinitionRevisedDetails(views, partitioned, inputs, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 3:
                return calendarAssignmentRevisedDetails(views, partitioned, annotationSetId, rendering, diff, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 4:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged)syntheticEvent).item;
                var activity = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(change.@event.activity)),
                    default(Da.Shared.IconMode), default(Drarotro.RelationshipType));
                var beforeType = Annotations.getActivityTypeLabel(change.@event.beforeType);
                var afterType = Annotations.getActivityTypeLabel(change.@event.afterType);
                var label = string.Concat("Activity Type: ", beforeType, " → ", afterType);
                // The callout for an activity-level change is anchored on that activity's
                // geometry. When the lookup exists but has no entry for the activity, the
                // Dictionary indexer throws KeyNotFoundException.
                Da.Shared.GeometryCalloutData callout = activityGeometryLookup.IsSome
                    ? getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[change.@event.activity].geometry, calloutBarScalar, activity.activityView, label)
                    : Da.Shared.GeometryCalloutDataModule.empty;
                return new Da.Shared.ActivityTypeRevisedDetails(activity, beforeType, afterType, callout);
            }
            case 5:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedConstraintChanged)syntheticEvent).item;
                var activity = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(change.@event.activity)),
                    default(Da.Shared.IconMode), default(Drarotro.RelationshipType));
                var label = string.Concat("Constraint: ", Helpers.printConstraintAbbrev(change.@event.previousActivityConstraint), " → ",
                    Helpers.printConstraintAbbrev(change.@event.newActivityConstraint));
                // hasBeforeConstraint and hasAfterConstraint are false exactly when that side
                // equals AsSoonAsPossible under F# structural equality. The printed constraint
                // text is still produced for both sides either way.
                var hasBeforeConstraint = !change.@event.previousActivityConstraint.Equals(Drarotro.ActivityConstraint.AsSoonAsPossible, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                var beforeConstraint = Helpers.printConstraint(change.@event.previousActivityConstraint);
                var hasAfterConstraint = !change.@event.newActivityConstraint.Equals(Drarotro.ActivityConstraint.AsSoonAsPossible, Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
                var afterConstraint = Helpers.printConstraint(change.@event.newActivityConstraint);
                Da.Shared.GeometryCalloutData callout = activityGeometryLookup.IsSome
                    ? getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[change.@event.activity].geometry, calloutBarScalar, activity.activityView, label)
                    : Da.Shared.GeometryCalloutDataModule.empty;
                return new Da.Shared.ConstraintRevisedDetails(activity, hasBeforeConstraint, beforeConstraint, hasAfterConstraint, afterConstraint, callout);
            }
            case 6:
                return actualStartRevisedDetails(scheduleCache, views, partitioned, annotationSetId, rendering, baseDate, diff, simulation, beforeDate, afterDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 7:
                return actualFinishRevisedDetails(views, annotationSetId, rendering, baseDate, beforeDate, afterDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 8:
                return remainingDurationDetails(views, annotationSetId, rendering, inputs, periodNum, diff, beforeDate, afterDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 9:
                return suspendResumeDetails(views, annotationSetId, rendering, baseDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 10:
                return wbsAssignmentDetails(views, partitioned, annotationSetId, rendering, diff, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 11:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedActivityNameChanged)syntheticEvent).item;
                var activity = new TimelineDetails.NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(change.@event.activity)),
                    default(Da.Shared.IconMode), default(Drarotro.RelationshipType));
                // beforeName and afterName in the event are indices into the network's activity
                // name table, not the names themselves.
                var activityNames = partitioned.unified.schedule.network.activityNames;
                var beforeName = activityNames.rawArrayUnsafe[change.@event.beforeName];
                var afterName = activityNames.rawArrayUnsafe[change.@event.afterName];
                var label = string.Concat("Name: ", beforeName, " → ", afterName);
                Da.Shared.GeometryCalloutData callout = activityGeometryLookup.IsSome
                    ? getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[change.@event.activity].geometry, calloutBarScalar, activity.activityView, label)
                    : Da.Shared.GeometryCalloutDataModule.empty;
                return new Da.Shared.ActivityNameRevisedDetails(activity, beforeName, afterName, callout);
            }
            case 12:
                return externalEarlyStartRevisedDetails(views, annotationSetId, rendering, baseDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 13:
                return externalPredecessorDetails(views, partitioned, annotationSetId, rendering, baseDate, calloutBarScalar, activityGeometryLookup, calloutId, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 14:
                return getLagRevisedDetails(views, partitioned, annotationSetId, rendering, inputs, node, calloutBarScalar, visualStructure, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
            case 15:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedWbsNodeAddedOrRemoved)syntheticEvent).item;
                var wbs = partitioned.unified.schedule.wbs;
                // The node label is the node's fullCode from the unified WBS node table, whether
                // the node was added or removed.
                var nodeName = wbs.nodes.rawArrayUnsafe[change.wbsNode].fullCode;
                // The parent is read from the after snapshot (post) when cat is set and from the
                // before snapshot (pre) otherwise, so a removed node still resolves the parent it
                // had before removal.
                var snapshot = change.isAdded ? diff.post : diff.pre;
                var parentNameIndex = snapshot.wbsNodeName.rawArrayUnsafe[change.wbsNode];
                return new Da.Shared.WbsNodeAddedOrRemovedDetails(nodeName, wbs.names.rawArrayUnsafe[parentNameIndex], change.isAdded);
            }
            case 16:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedWbsNodeNameChanged)syntheticEvent).item;
                var wbs = partitioned.unified.schedule.wbs;
                var nodeName = wbs.nodes.rawArrayUnsafe[change.wbsNode].fullCode;
                // beforeName and afterName index the WBS name table (names). wbsNode indexes the node table (nodes),
                // whose fullCode gives the node's current name.
                var beforeName = wbs.names.rawArrayUnsafe[change.beforeName];
                // The details carry the node's current fullCode with the before and after names
                // looked up in the shared WBS name table.
                return new Da.Shared.WbsNodeNameRevisedDetails(nodeName, beforeName, wbs.names.rawArrayUnsafe[change.afterName]);
            }
            case 17:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedStartToStartLagModeChanged)syntheticEvent).item;
                return new Da.Shared.StartToStartLagModeRevisedRevisedDetails(change.beforeMode, change.afterMode);
            }
            case 18:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedAreExternalRelationshipsActiveChanged)syntheticEvent).item;
                var items = new System.Collections.Generic.List<Controls.SuperListBoxItem>();
                // Lists every external early start in the post snapshot, whatever the change. Each
                // row is flagged as ignored when external relationships are inactive after the
                // change.
                foreach (var external in diff.post.activityExternalEarlyStarts)
                {
                    var activityView = views.globalActivityViews.GetActivityView(Microsoft.FSharp.Core.FSharpValueOption<int>.NewValueSome(external.Key));
                    // Each stored date is a minute offset from baseDate, so a value of 1440 shows
                    // as baseDate plus one day.
                    var row = new ExternalEarlyStartRow<System.Nullable<System.DateTime>, bool, Types.GlobalActivityView>(
                        new System.Nullable<System.DateTime>(baseDate.AddMinutes((double)external.Value.Date)), !change.afterActive, activityView);
                    // items.Count is read before Add, so rows get sequential indices 0, 1, 2 in
                    // the dictionary's enumeration order.
                    items.Add(new Controls.SuperListBoxItem(items.Count, row, default(int?), 0, false, false, false, false,
                        false));
                }

                return new Da.Shared.IgnoreExternalsOptionRevisedDetails(!change.afterActive, items.ToArray());
            }
            case 19:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedProgressedSchedulingModeChanged)syntheticEvent).item;
                return new Da.Shared.ProgressedSchedulingModeRevisedRevisedDetails(change.beforeMode, change.afterMode);
            }
            case 20:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedLagCalendarModeChanged)syntheticEvent).item;
                return new Da.Shared.LagCalendarModeRevisedDetails(change.beforeMode, change.afterMode);
            }
            case 21:
            {
                var change = ((AnnotatedSyntheticEvent.AnnotatedProjectDefaultCalendarChanged)syntheticEvent).item;
                // Checks whether any snapshot computes lags on the project calendar. With no
                // snapshots Array.Exists returns false, so the flag passed below is true.
                var usesProjectCalendarLags = System.Array.Exists(partitioned.unified.snapshots.rawArrayUnsafe,
                    snapshot => snapshot.lagCalendarMode == Drarotro.LagCalendarMode.UseProjectCalendar);
                // The last argument is true only when no snapshot uses UseProjectCalendar lag
                // mode, so it tells the details whether the default-calendar change leaves lag
                // calculation untouched.
                return new Da.Shared.ProjectDefaultCalendarRevisedDetails(printCalendarName(partitioned, change.beforeCalendarId), printCalendarName(partitioned, change.afterCalendarId), !usesProjectCalendarLags);
            }
            default:
                return structureChangedDetails(views, partitioned, revision, syntheticEvent, (Microsoft.FSharp.Core.Unit)null);
        }
    }

    [System.Serializable]
    public sealed partial class ProgressIntervalLine1DataContext : System.IEquatable<TimelineDetails.ProgressIntervalLine1DataContext>, System.Collections.IStructuralEquatable
    {
        /// <summary>
        /// eed, eee and eef back activityView, pushPullSummary and showSummary. They are assigned
        /// only in the constructor and exposed through getter-only properties, so a context's
        /// values never change after it is built.
        /// </summary>
        internal Types.GlobalActivityView eed;
        internal Da.Shared.PushPullSummary eee;
        internal bool eef;

        public Types.GlobalActivityView activityView
        {
            get => this.eed;
        }

        public Da.Shared.PushPullSummary pushPullSummary
        {
            get => this.eee;
        }

        public bool showSummary
        {
            get => this.eef;
        }

        /// <summary>
        /// Stores the three arguments as given, with no null checks or copying.
        /// </summary>
        public ProgressIntervalLine1DataContext(Types.GlobalActivityView activityView, Da.Shared.PushPullSummary pushPullSummary, bool showSummary)
        {
            this.eed = activityView;
            this.eee = pushPullSummary;
            this.eef = showSummary;
        }
    }
}
