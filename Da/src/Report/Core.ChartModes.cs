/*
 * Each update function stores one chart's series or x-axis mode under its own global setting key.
 * It then returns the report data with a new overview that differs only in that mode. withModes
 * does the write and the rebuild for all six functions, which pass the chosen mode in its own slot
 * and copy the other five from the current overview. withOverview replaces the overview and copies
 * every other field of the report data.
 */
using Da.Shared;

namespace Da.Report;

/// <summary>The report screen's chart modes: each choice is kept as a global setting and shown at once.</summary>
public static partial class Core
{
    static ReportData withOverview(ReportData r, ProjectOverviewData o) =>
        new(o, r.periods, r.currentTableOfContentsIndex, r.currentSection, r.lastSelectedSubsections, r.storedTimelineAdjustments, r.vm, r.exportVM, r.__currentPeriod, r.__currentPeriodComboBoxSelectedIndex);

    static ReportData withModes(Types.DatabaseMetadata settings, string key, string mode, ReportData r, CurCumChartSeriesMode pfs, CurCumChartXAxisMode pfx,
        CurCumChartSeriesMode cas, CurCumChartXAxisMode cax, CurCumChartSeriesMode rds, CurCumChartXAxisMode rdx)
    {
        // The mode is stored as its enum name, the form that readSetting in compileReport parses
        // back; the write comes before the rebuilt data is returned.
        Database.tryWriteGlobalSetting(settings, key, mode);
        var o = r.overview;
        // Arguments go by position: each chart's data is followed by its series mode and then its
        // x-axis mode. So pfs and pfx follow projectFinishChartData, cas and cax follow
        // cumAccelChartData, and rds and rdx follow projectRemDurChartData.
        return withOverview(r, new ProjectOverviewData(o.datasetName, o.periodValidationErrors, o.projectFinishChartData, pfs, pfx, o.cumAccelChartData, cas, cax,
            o.projectRemDurChartData, rds, rdx, o.totalNumSnapshots, o.totalNumResourceDependentActivities, o.totalNumSnapshotsWithResourceDependentActivities,
            o.totalNumUnalignedActivities, o.totalNumSnapshotsWithUnalignedActivities, o.totalNumSnapshotsWithXerDiscrepancies, o.totalNumPeriodsWithAnalysisErrors));
    }

    public static ReportData updateProjectFinishChartSeriesMode(Types.DatabaseMetadata settings, CurCumChartSeriesMode mode, ReportData r)
    {
        var o = r.overview;
        // The new mode fills the first slot, the project finish series mode;
        // updateCumAccelChartXAxisMode, for example, places it fourth instead.
        return withModes(settings, ReportProjectFinishChartSeriesMode, mode.ToString(), r, mode, o.projectFinishChartXAxisMode, o.cumAccelChartSeriesMode, o.cumAccelChartXAxisMode, o.projectRemDurChartSeriesMode, o.projectRemDurChartXAxisMode);
    }

    public static ReportData updateProjectFinishChartXAxisMode(Types.DatabaseMetadata settings, CurCumChartXAxisMode mode, ReportData r)
    {
        var o = r.overview;
        return withModes(settings, ReportProjectFinishChartXAxisMode, mode.ToString(), r, o.projectFinishChartSeriesMode, mode, o.cumAccelChartSeriesMode, o.cumAccelChartXAxisMode, o.projectRemDurChartSeriesMode, o.projectRemDurChartXAxisMode);
    }

    public static ReportData updateCumAccelChartSeriesMode(Types.DatabaseMetadata settings, CurCumChartSeriesMode mode, ReportData r)
    {
        var o = r.overview;
        return withModes(settings, ReportCumAccelChartSeriesMode, mode.ToString(), r, o.projectFinishChartSeriesMode, o.projectFinishChartXAxisMode, mode, o.cumAccelChartXAxisMode, o.projectRemDurChartSeriesMode, o.projectRemDurChartXAxisMode);
    }

    public static ReportData updateCumAccelChartXAxisMode(Types.DatabaseMetadata settings, CurCumChartXAxisMode mode, ReportData r)
    {
        var o = r.overview;
        return withModes(settings, ReportCumAccelChartXAxisMode, mode.ToString(), r, o.projectFinishChartSeriesMode, o.projectFinishChartXAxisMode, o.cumAccelChartSeriesMode, mode, o.projectRemDurChartSeriesMode, o.projectRemDurChartXAxisMode);
    }

    public static ReportData updateProjectRemDurChartSeriesMode(Types.DatabaseMetadata settings, CurCumChartSeriesMode mode, ReportData r)
    {
        var o = r.overview;
        return withModes(settings, ReportProjectRemDurChartSeriesMode, mode.ToString(), r, o.projectFinishChartSeriesMode, o.projectFinishChartXAxisMode, o.cumAccelChartSeriesMode, o.cumAccelChartXAxisMode, mode, o.projectRemDurChartXAxisMode);
    }

    public static ReportData updateProjectRemDurChartXAxisMode(Types.DatabaseMetadata settings, CurCumChartXAxisMode mode, ReportData r)
    {
        var o = r.overview;
        // The new mode fills the last slot, the remaining duration chart's x-axis mode.
        return withModes(settings, ReportProjectRemDurChartXAxisMode, mode.ToString(), r, o.projectFinishChartSeriesMode, o.projectFinishChartXAxisMode, o.cumAccelChartSeriesMode, o.cumAccelChartXAxisMode, o.projectRemDurChartSeriesMode, mode);
    }
}
