using static Drarotro.Scheduling.Calendars;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;

namespace Drarotro.Scheduling;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static Microsoft.FSharp.Core.LanguagePrimitives;



/// <summary>
/// Represents the inputs for a CPM calculation.
/// </summary>
[global::System.Serializable]
[global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public sealed partial class ScheduleInputs<TCalendarVersion> : IEquatable<ScheduleInputs<TCalendarVersion>>, global::System.Collections.IStructuralEquatable
{
    /// <summary>
    /// Data date used by CPM.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int DataDateRaw;

    /// <summary>
    /// Activities for processing.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.ActivityInputs> ActivityList;

    /// <summary>
    /// Physical percent completes of activities (in fraction form, e.g. 78% is .78), regardless of whether they are actually used.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<double> PercentCompleteList;

    /// <summary>
    /// Activity names (indices refer to indices in .Strings). Only used for tie breaking in the CPM algorithm.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<int> ActivityNameIds;

    /// <summary>
    /// Mapping from each activity to its WBS node id. Useful for constructing WBS node summary schedules. (Optional.)
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<int> ActivityWbsNodeIds;

    /// <summary>
    /// Activity constraints
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint> ActivityConstraintList;

    /// <summary>
    /// Set of actual suspend and resume dates for activites that are suspended/resumed. Indexed by activity id.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>> SuspendResumeMap;

    /// <summary>
    /// External early start dates for activities with the External Early Start constraint. Used by Retained Logic mode. Indexed by activity id.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate> EarlyStartMap;

    /// <summary>
    /// Calendars for processing. Stored as an array with indices referring to calendar ids.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.Calendars.ProcessedCalendar> CalendarList;

    /// <summary>
    /// Versions of the calendars.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<TCalendarVersion> CalendarVersionList;

    /// <summary>
    /// A 24-hour calendar.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Drarotro.Scheduling.Calendars.ProcessedCalendar Calendar24Hr;

    /// <summary>
    /// Predecessor relationships.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs> PredecessorList;

    /// <summary>
    /// Successor relationships.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Drarotro.Scheduling.RelationshipInputs[] SuccessorArray;

    /// <summary>
    /// Lags for each relationship id.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<int> LagList;

    /// <summary>
    /// Remaining lags for each relationship id.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<int> RemainingLagList;

    /// <summary>
    /// Whether the given wbs node id exists.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<bool> WbsExistsList;

    /// <summary>
    /// WBS node names, indexed by wbs node id. (Used for picking the finish activity of a WBS node. Optional.)
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::UtilFs.Collections.TypedIndexArray<int> WbsNameList;

    /// <summary>
    /// Period start data date used by CPM.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int PeriodStartRaw;

    /// <summary>
    /// Whether external remaining relationships (between activities in different projects) are active (e.g. for when projects are merged).
    ///   If external remaining relationships are inactive, the remaining relationships for a relationship value of "zero" instead of "remaining".
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool ExternalRelationsFlag;

    /// <summary>
    /// Whether CPM calculation shall be run using expected finish dates instead of remaining early start dates.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool ExpectedFinishFlag;

    /// <summary>
    /// Whether to ignore retained logic for start to start
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool RetainedLogicFlag;

    /// <summary>
    /// Whether the project overrides activity progress if they are complete or level of effort.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public bool ProgressOverrideFlag;

    /// <summary>
    /// Which calendar should be used to process calendar lag.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public LagCalendarMode LagCalendarModeValue;

    /// <summary>
    /// CPM controlling default calendar. Used only if lag calendar mode is projectDefaultCalendar. Defaults to CPM controlling calendar.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public FSharpValueOption<int> ProjectCalIdOption;

    /// <summary>
    /// Structure instance id.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int StructureLevel;

    /// <summary>
    /// Ids of all known activities in topological order from FirstNode to LastNode
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int[] TopoSortedIds;

    /// <summary>
    /// Ids of all known activities in an alternative topological order from FirstNode to LastNode
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal List<int> TopoSortedAlapIds;

    /// <summary>
    /// Offset in the sorted activity ids up to which activities should be considered inactive and ignored by the CPM calculation
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int ActiveOffset;

    /// <summary>
    /// Whether the current CPM calculation is in a connecting or subsequent pass
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public ForwardPassMode ForwardMode;

    /// <summary>
    /// Data date used by CPM.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int dataDate
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.DataDateRaw;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.DataDateRaw = value;
        }
    }

    /// <summary>
    /// Activities for processing.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public global::UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.ActivityInputs> activities
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ActivityList;
        }
    }

    /// <summary>
    /// Physical percent completes of activities (in fraction form, e.g. 78% is .78), regardless of whether they are actually used.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public global::UtilFs.Collections.TypedIndexArray<double> activityPhysicalPercentCompletes
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.PercentCompleteList;
        }
    }

    /// <summary>
    /// Activity names (indices refer to indices in .Strings). Only used for tie breaking in the CPM algorithm.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public global::UtilFs.Collections.TypedIndexArray<int> activityNames
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ActivityNameIds;
        }
    }

    /// <summary>
    /// Mapping from each activity to its WBS node id. Useful for constructing WBS node summary schedules. (Optional.)
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public global::UtilFs.Collections.TypedIndexArray<int> activityWbsNodes
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ActivityWbsNodeIds;
        }
    }

    /// <summary>
    /// Activity constraints
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public global::UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint> activityConstraints
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ActivityConstraintList;
        }
    }

    /// <summary>
    /// Set of actual suspend and resume dates for activites that are suspended/resumed. Indexed by activity id.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>> activitySuspendResumeDates
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.SuspendResumeMap;
        }
    }

    /// <summary>
    /// External early start dates for activities with the External Early Start constraint. Used by Retained Logic mode. Indexed by activity id.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.EarlyStartMap;
        }
    }

    /// <summary>
    /// Calendars for processing. Stored as an array with indices referring to calendar ids.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 8)]
    public global::UtilFs.Collections.TypedIndexArray<Calendars.ProcessedCalendar> calendars
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.CalendarList;
        }
    }

    /// <summary>
    /// Versions of the calendars.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 9)]
    public global::UtilFs.Collections.TypedIndexArray<TCalendarVersion> calendarVersions
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.CalendarVersionList;
        }
    }

    /// <summary>
    /// A 24-hour calendar.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 10)]
    public global::Drarotro.Scheduling.Calendars.ProcessedCalendar calendar24hr
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.Calendar24Hr;
        }
    }

    /// <summary>
    /// Predecessor relationships.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 11)]
    public global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs> predecessorRelationships
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.PredecessorList;
        }
    }

    /// <summary>
    /// Successor relationships.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 12)]
    public global::Drarotro.Scheduling.RelationshipInputs[] successorRelationships
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.SuccessorArray;
        }
    }

    /// <summary>
    /// Lags for each relationship id.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 13)]
    public global::UtilFs.Collections.TypedIndexArray<int> lags
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.LagList;
        }
    }

    /// <summary>
    /// Remaining lags for each relationship id.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 14)]
    public global::UtilFs.Collections.TypedIndexArray<int> remLags
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.RemainingLagList;
        }
    }

    /// <summary>
    /// Whether the given wbs node id exists.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 15)]
    public global::UtilFs.Collections.TypedIndexArray<bool> wbsNodeExists
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.WbsExistsList;
        }
    }

    /// <summary>
    /// WBS node names, indexed by wbs node id. (Used for picking the finish activity of a WBS node. Optional.)
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 16)]
    public global::UtilFs.Collections.TypedIndexArray<int> wbsNodeNames
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.WbsNameList;
        }
    }

    /// <summary>
    /// Period start data date used by CPM.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 17)]
    public int periodStartDataDate
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.PeriodStartRaw;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.PeriodStartRaw = value;
        }
    }

    /// <summary>
    /// Whether external remaining relationships (between activities in different projects) are active (e.g. for when projects are merged).
    ///   If external remaining relationships are inactive, the remaining relationships for a relationship value of "zero" instead of "remaining".
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 18)]
    public bool areExternalRelationshipsActive
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ExternalRelationsFlag;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ExternalRelationsFlag = value;
        }
    }

    /// <summary>
    /// Whether CPM calculation shall be run using expected finish dates instead of remaining early start dates.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 19)]
    public bool useExpectedFinishes
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ExpectedFinishFlag;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ExpectedFinishFlag = value;
        }
    }

    /// <summary>
    /// Whether to ignore retained logic for start to start
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 20)]
    public bool ignoreRetainedLogicForStartToStart
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.RetainedLogicFlag;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.RetainedLogicFlag = value;
        }
    }

    /// <summary>
    /// Whether the project overrides activity progress if they are complete or level of effort.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 21)]
    public bool useProgressOverride
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ProgressOverrideFlag;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ProgressOverrideFlag = value;
        }
    }

    /// <summary>
    /// Which calendar should be used to process calendar lag.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 22)]
    public LagCalendarMode lagCalendarMode
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.LagCalendarModeValue;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.LagCalendarModeValue = value;
        }
    }

    /// <summary>
    /// CPM controlling default calendar. Used only if lag calendar mode is projectDefaultCalendar. Defaults to CPM controlling calendar.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 23)]
    public FSharpValueOption<int> projectDefaultCalId
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ProjectCalIdOption;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ProjectCalIdOption = value;
        }
    }

    /// <summary>
    /// Structure instance id.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 24)]
    public int structure
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.StructureLevel;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.StructureLevel = value;
        }
    }

    /// <summary>
    /// Ids of all known activities in topological order from FirstNode to LastNode
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 25)]
    public int[] topoSortedActivityIds
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.TopoSortedIds;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.TopoSortedIds = value;
        }
    }

    /// <summary>
    /// Ids of all known activities in an alternative topological order from FirstNode to LastNode
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 26)]
    public List<int> topoSortedAlapActivityIds
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.TopoSortedAlapIds;
        }
    }

    /// <summary>
    /// Offset in the sorted activity ids up to which activities should be considered inactive and ignored by the CPM calculation
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 27)]
    public int activeActivityOffset
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ActiveOffset;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ActiveOffset = value;
        }
    }

    /// <summary>
    /// Whether the current CPM calculation is in a connecting or subsequent pass
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 28)]
    public ForwardPassMode currentForwardPassMode
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        get
        {
            return this.ForwardMode;
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        set
        {
            this.ForwardMode = value;
        }
    }

    [global::System.Diagnostics.CodeAnalysis.DynamicDependency(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ScheduleInputs<>))]
    public ScheduleInputs(int dataDate, global::UtilFs.Collections.TypedIndexArray<Drarotro.Scheduling.ActivityInputs> activities, global::UtilFs.Collections.TypedIndexArray<double> activityPhysicalPercentCompletes, global::UtilFs.Collections.TypedIndexArray<int> activityNames, global::UtilFs.Collections.TypedIndexArray<int> activityWbsNodes, global::UtilFs.Collections.TypedIndexArray<Drarotro.ActivityConstraint> activityConstraints, global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>> activitySuspendResumeDates, global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts, global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.Calendars.ProcessedCalendar> calendars, global::UtilFs.Collections.TypedIndexArray<TCalendarVersion> calendarVersions, global::Drarotro.Scheduling.Calendars.ProcessedCalendar calendar24hr, global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs> predecessorRelationships, global::Drarotro.Scheduling.RelationshipInputs[] successorRelationships, global::UtilFs.Collections.TypedIndexArray<int> lags, global::UtilFs.Collections.TypedIndexArray<int> remLags, global::UtilFs.Collections.TypedIndexArray<bool> wbsNodeExists, global::UtilFs.Collections.TypedIndexArray<int> wbsNodeNames, int periodStartDataDate, bool areExternalRelationshipsActive, bool useExpectedFinishes, bool ignoreRetainedLogicForStartToStart, bool useProgressOverride, LagCalendarMode lagCalendarMode, FSharpValueOption<int> projectDefaultCalId, int structure, int[] topoSortedActivityIds, List<int> topoSortedAlapActivityIds, int activeActivityOffset, ForwardPassMode currentForwardPassMode)
    {
        this.DataDateRaw = dataDate;
        this.ActivityList = activities;
        this.PercentCompleteList = activityPhysicalPercentCompletes;
        this.ActivityNameIds = activityNames;
        this.ActivityWbsNodeIds = activityWbsNodes;
        this.ActivityConstraintList = activityConstraints;
        this.SuspendResumeMap = activitySuspendResumeDates;
        this.EarlyStartMap = activityExternalEarlyStarts;
        this.CalendarList = calendars;
        this.CalendarVersionList = calendarVersions;
        this.Calendar24Hr = calendar24hr;
        this.PredecessorList = predecessorRelationships;
        this.SuccessorArray = successorRelationships;
        this.LagList = lags;
        this.RemainingLagList = remLags;
        this.WbsExistsList = wbsNodeExists;
        this.WbsNameList = wbsNodeNames;
        this.PeriodStartRaw = periodStartDataDate;
        this.ExternalRelationsFlag = areExternalRelationshipsActive;
        this.ExpectedFinishFlag = useExpectedFinishes;
        this.RetainedLogicFlag = ignoreRetainedLogicForStartToStart;
        this.ProgressOverrideFlag = useProgressOverride;
        this.LagCalendarModeValue = lagCalendarMode;
        this.ProjectCalIdOption = projectDefaultCalId;
        this.StructureLevel = structure;
        this.TopoSortedIds = topoSortedActivityIds;
        this.TopoSortedAlapIds = topoSortedAlapActivityIds;
        this.ActiveOffset = activeActivityOffset;
        this.ForwardMode = currentForwardPassMode;
    }

    /// <summary>
    /// Formats the record with F#'s "%+A" pattern, which prints every field by name. Large activity
    /// or relationship arrays can make this string very long.
    /// </summary>
    public override string ToString()
    {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ScheduleInputs<TCalendarVersion>, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ScheduleInputs<TCalendarVersion>, string>, global::Microsoft.FSharp.Core.Unit, string, string, ScheduleInputs<TCalendarVersion>>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Mixes one field's hash into the running value. The first argument is the accumulator and the
    /// second is the new field hash. Example: CombineHash(0, 7) is -1640531527 + 7 + 0 + 0 =
    /// -1640531520. In the default unchecked context, overflow wraps instead of throwing.
    /// </summary>
    private static int CombineHash(int n, int hash)
    {
        return -1640531527 + (hash + ((n << 6) + (n >> 2)));
    }

    /// <summary>
    /// Hashes fields in the reverse of the order in which Equals compares them, starting from
    /// ForwardMode and ending at DataDateRaw. Reordering these calls changes every hash value. The
    /// set of fields must stay the same as in both Equals overloads, so that equal instances always
    /// hash equally.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
        // The seed is zero, so the first CombineHash result depends only on ForwardMode's hash.
        int n = 0;
        n = CombineHash(n, this.ForwardMode.GetHashCode(comp));
        n = CombineHash(n, this.ActiveOffset);
        // Collections are hashed through the supplied comparer, so the result follows their
        // contents. Two instances whose arrays are different objects holding the same elements
        // hash alike.
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<List<int>>(comp, this.TopoSortedAlapIds));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this.TopoSortedIds));
        n = CombineHash(n, this.StructureLevel);
        n = CombineHash(n, this.ProjectCalIdOption.GetHashCode(comp));
        n = CombineHash(n, (int)this.LagCalendarModeValue);
        // Booleans are folded in as 1 or 0.
        n = CombineHash(n, this.ProgressOverrideFlag ? 1 : 0);
        n = CombineHash(n, this.RetainedLogicFlag ? 1 : 0);
        n = CombineHash(n, this.ExpectedFinishFlag ? 1 : 0);
        n = CombineHash(n, this.ExternalRelationsFlag ? 1 : 0);
        n = CombineHash(n, this.PeriodStartRaw);
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.WbsNameList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<bool>>(comp, this.WbsExistsList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.RemainingLagList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.LagList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::Drarotro.Scheduling.RelationshipInputs[]>(comp, this.SuccessorArray));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs>>(comp, this.PredecessorList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>(comp, this.Calendar24Hr));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<TCalendarVersion>>(comp, this.CalendarVersionList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>>(comp, this.CalendarList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate>>(comp, this.EarlyStartMap));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>>>(comp, this.SuspendResumeMap));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.ActivityConstraint>>(comp, this.ActivityConstraintList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.ActivityWbsNodeIds));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.ActivityNameIds));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<double>>(comp, this.PercentCompleteList));
        n = CombineHash(n, HashCompare.GenericHashWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.ActivityInputs>>(comp, this.ActivityList));
        n = CombineHash(n, this.DataDateRaw);
        return n;
    }

    public sealed override int GetHashCode()
    {
        // Uses F#'s generic equality comparer so that the parameterless hash agrees with
        // structural Equals.
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Structural comparison through the given comparer. It returns false for null and
    /// short-circuits at the first differing field. Cheap scalar fields are mixed in with
    /// collection comparisons rather than checked first, so the order only affects speed, not the
    /// result.
    /// </summary>
    public bool Equals(ScheduleInputs<TCalendarVersion> obj, global::System.Collections.IEqualityComparer comp)
    {
        if (obj == null)
        {
            return false;
        }
        return this.DataDateRaw == obj.DataDateRaw
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.ActivityInputs>>(comp, this.ActivityList, obj.ActivityList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<double>>(comp, this.PercentCompleteList, obj.PercentCompleteList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.ActivityNameIds, obj.ActivityNameIds)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.ActivityWbsNodeIds, obj.ActivityWbsNodeIds)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.ActivityConstraint>>(comp, this.ActivityConstraintList, obj.ActivityConstraintList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>>>(comp, this.SuspendResumeMap, obj.SuspendResumeMap)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate>>(comp, this.EarlyStartMap, obj.EarlyStartMap)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>>(comp, this.CalendarList, obj.CalendarList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<TCalendarVersion>>(comp, this.CalendarVersionList, obj.CalendarVersionList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>(comp, this.Calendar24Hr, obj.Calendar24Hr)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs>>(comp, this.PredecessorList, obj.PredecessorList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::Drarotro.Scheduling.RelationshipInputs[]>(comp, this.SuccessorArray, obj.SuccessorArray)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.LagList, obj.LagList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.RemainingLagList, obj.RemainingLagList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<bool>>(comp, this.WbsExistsList, obj.WbsExistsList)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(comp, this.WbsNameList, obj.WbsNameList)
            && this.PeriodStartRaw == obj.PeriodStartRaw
            && this.ExternalRelationsFlag == obj.ExternalRelationsFlag
            && this.ExpectedFinishFlag == obj.ExpectedFinishFlag
            && this.RetainedLogicFlag == obj.RetainedLogicFlag
            && this.ProgressOverrideFlag == obj.ProgressOverrideFlag
            && this.LagCalendarModeValue == obj.LagCalendarModeValue
            && this.ProjectCalIdOption.Equals(obj.ProjectCalIdOption, comp)
            && this.StructureLevel == obj.StructureLevel
            && HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this.TopoSortedIds, obj.TopoSortedIds)
            && HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Collections.Generic.List<int>>(comp, this.TopoSortedAlapIds, obj.TopoSortedAlapIds)
            && this.ActiveOffset == obj.ActiveOffset
            && this.ForwardMode.Equals(obj.ForwardMode, comp);
    }

    /// <summary>
    /// Any object that is not a ScheduleInputs of the same TCalendarVersion, including null,
    /// compares unequal.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
        var other = obj as ScheduleInputs<TCalendarVersion>;
        if ((other != null))
        {
            return this.Equals(other, comp);
        }
        return false;
    }

    /// <summary>
    /// Copies the processed inputs from one save state to another.
    /// </summary>
    public void CopyTo(ScheduleInputs<TCalendarVersion> destination)
    {
        // The size checks run before any write, so a mismatch throws with the destination still
        // untouched. Only activities, predecessor relationships and WBS nodes are checked. The
        // other arrays are assumed to be sized alike in both instances.
        if (this.ActivityList.rawArrayUnsafe.Length != destination.ActivityList.rawArrayUnsafe.Length)
        {
            throw new Exception("different number of activities");
        }
        if (this.PredecessorList.rawArrayUnsafe.Length != destination.PredecessorList.rawArrayUnsafe.Length)
        {
            throw new Exception("different number of relationships");
        }
        if (this.WbsExistsList.rawArrayUnsafe.Length != destination.WbsExistsList.rawArrayUnsafe.Length)
        {
            throw new Exception("different number of wbs nodes");
        }
        // Scalars are written through the property setters, which store straight into the same
        // fields.
        destination.dataDate = this.DataDateRaw;
        Temporary.jv(this.ActivityList, destination.ActivityList);
        Temporary.jv(this.PercentCompleteList, destination.PercentCompleteList);
        Temporary.jv(this.ActivityNameIds, destination.ActivityNameIds);
        Temporary.jv(this.ActivityWbsNodeIds, destination.ActivityWbsNodeIds);
        Temporary.jv(this.ActivityConstraintList, destination.ActivityConstraintList);
        // Clears the destination first so that keys present only in the destination do not
        // survive. Add would throw on a duplicate key if the clear were skipped.
        destination.SuspendResumeMap.Clear();
        foreach (KeyValuePair<int, System.ValueTuple<int, int>> entry in this.SuspendResumeMap)
        {
            destination.SuspendResumeMap.Add(entry.Key, entry.Value);
        }
        // Same clear-then-refill pattern as the suspend/resume map, keeping the destination's
        // dictionary instance rather than replacing it.
        destination.EarlyStartMap.Clear();
        foreach (KeyValuePair<int, ExternalEarlyStartDate> entry in this.EarlyStartMap)
        {
            destination.EarlyStartMap.Add(entry.Key, entry.Value);
        }
        Temporary.jv(this.CalendarList, destination.CalendarList);
        Temporary.jv(this.CalendarVersionList, destination.CalendarVersionList);
        Temporary.jv(this.PredecessorList, destination.PredecessorList);
        // Span.CopyTo throws if the destination array is shorter than the source. SuccessorArray
        // length is not among the checks above.
        new Span<global::Drarotro.Scheduling.RelationshipInputs>(this.SuccessorArray).CopyTo(new Span<global::Drarotro.Scheduling.RelationshipInputs>(destination.SuccessorArray));
        Temporary.jv(this.LagList, destination.LagList);
        Temporary.jv(this.RemainingLagList, destination.RemainingLagList);
        Temporary.jv(this.WbsExistsList, destination.WbsExistsList);
        Temporary.jv(this.WbsNameList, destination.WbsNameList);
        destination.periodStartDataDate = this.PeriodStartRaw;
        destination.areExternalRelationshipsActive = this.ExternalRelationsFlag;
        destination.useExpectedFinishes = this.ExpectedFinishFlag;
        destination.ignoreRetainedLogicForStartToStart = this.RetainedLogicFlag;
        destination.useProgressOverride = this.ProgressOverrideFlag;
        destination.lagCalendarMode = this.LagCalendarModeValue;
        destination.projectDefaultCalId = this.ProjectCalIdOption;
        destination.structure = this.StructureLevel;
        // Assigns the source array reference, so after the copy both instances share one int[]. A
        // write through either instance is seen by the other.
        destination.topoSortedActivityIds = this.TopoSortedIds;
        // The alternative order is copied element by element into the destination's own list, so
        // the two lists stay independent.
        destination.TopoSortedAlapIds.Clear();
        destination.TopoSortedAlapIds.AddRange(this.TopoSortedAlapIds);
        destination.activeActivityOffset = this.ActiveOffset;
        destination.currentForwardPassMode = this.ForwardMode;
    }

    /// <summary>
    /// Estimates the size in bytes of a `ScheduleInputs` object from the sizes of its activities and relationships. Used by memory pools to decide what size of inputs
    /// objects to provide.
    /// </summary>
    public static int EstimateSize(int numActivities, int numRelationships)
    {
        // The result is a fixed base plus a per-activity cost and a per-relationship cost.
        // Example: 100 activities and 500 relationships give 440 + 8800 + 12000 = 21240 bytes. The
        // arithmetic is int and unchecked.
        return 440 + numActivities * 88 + numRelationships * 24;
    }

    /// <summary>
    /// Checks structural equivalence to another `ScheduleInputs` object.
    /// </summary>
    public bool Equals(ScheduleInputs<TCalendarVersion> obj)
    {
        if (obj == null)
        {
            return false;
        }
        // Compares the same fields in the same order as the comparer-based overload. Both must
        // change together with GetHashCode.
        return this.DataDateRaw == obj.DataDateRaw
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.ActivityInputs>>(this.ActivityList, obj.ActivityList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<double>>(this.PercentCompleteList, obj.PercentCompleteList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(this.ActivityNameIds, obj.ActivityNameIds)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(this.ActivityWbsNodeIds, obj.ActivityWbsNodeIds)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.ActivityConstraint>>(this.ActivityConstraintList, obj.ActivityConstraintList)
            && HashCompare.GenericEqualityERIntrinsic<global::System.Collections.Generic.Dictionary<int, System.ValueTuple<int, int>>>(this.SuspendResumeMap, obj.SuspendResumeMap)
            && HashCompare.GenericEqualityERIntrinsic<global::System.Collections.Generic.Dictionary<int, global::Drarotro.Scheduling.ExternalEarlyStartDate>>(this.EarlyStartMap, obj.EarlyStartMap)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>>(this.CalendarList, obj.CalendarList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<TCalendarVersion>>(this.CalendarVersionList, obj.CalendarVersionList)
            && HashCompare.GenericEqualityERIntrinsic<global::Drarotro.Scheduling.Calendars.ProcessedCalendar>(this.Calendar24Hr, obj.Calendar24Hr)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<global::Drarotro.Scheduling.RelationshipInputs>>(this.PredecessorList, obj.PredecessorList)
            && HashCompare.GenericEqualityERIntrinsic<global::Drarotro.Scheduling.RelationshipInputs[]>(this.SuccessorArray, obj.SuccessorArray)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(this.LagList, obj.LagList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(this.RemainingLagList, obj.RemainingLagList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<bool>>(this.WbsExistsList, obj.WbsExistsList)
            && HashCompare.GenericEqualityERIntrinsic<global::UtilFs.Collections.TypedIndexArray<int>>(this.WbsNameList, obj.WbsNameList)
            && this.PeriodStartRaw == obj.PeriodStartRaw
            && this.ExternalRelationsFlag == obj.ExternalRelationsFlag
            && this.ExpectedFinishFlag == obj.ExpectedFinishFlag
            && this.RetainedLogicFlag == obj.RetainedLogicFlag
            && this.ProgressOverrideFlag == obj.ProgressOverrideFlag
            && this.LagCalendarModeValue == obj.LagCalendarModeValue
            && HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Core.FSharpValueOption<int>>(this.ProjectCalIdOption, obj.ProjectCalIdOption)
            && this.StructureLevel == obj.StructureLevel
            && HashCompare.GenericEqualityERIntrinsic<int[]>(this.TopoSortedIds, obj.TopoSortedIds)
            && HashCompare.GenericEqualityERIntrinsic<global::System.Collections.Generic.List<int>>(this.TopoSortedAlapIds, obj.TopoSortedAlapIds)
            && this.ActiveOffset == obj.ActiveOffset
            && this.ForwardMode.Equals(obj.ForwardMode);
    }

    /// <summary>
    /// Any object that is not a ScheduleInputs of the same TCalendarVersion, including null,
    /// compares unequal.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        var other = obj as ScheduleInputs<TCalendarVersion>;
        if ((other != null))
        {
            return this.Equals(other);
        }
        return false;
    }
}
