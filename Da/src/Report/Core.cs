/*
 * Holds the fixed text keys for report export settings and chart modes, the worksheet row and
 * column positions for exported tables, and the navigation logic for a report's table of contents.
 * initTableOfContents builds the section tree, highlights its first entry and opens period 0
 * through setCurrentPeriod. goToSection and goToSectionWithIdx then move the highlight between
 * entries, remembering the last child opened under each parent in the report's
 * lastSelectedSubsections. The report is treated as an immutable value: navigation returns a new
 * ReportData, which callers must keep in place of the old one. Small helpers cover activity
 * traversal, spreadsheet column letters and a post-increment counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da.Report;

[AutoOpen]
[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Core
{
	/// <summary>
	/// Each string constant is a fixed text key, and its text rather than its name is what any
	/// lookup compares, so editing the text makes it a different key.
	/// </summary>
	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportWasConsolidated = "report last export was consolidated";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportHadMacrosEnabled = "report last export had macros enabled";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportPath = "report last export path";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportDirectory = "report last export directory";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportUsedExportPrefix = "report last export used prefix";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportPrefix = "report last export prefix";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportIncludedIntermediateLongestPaths = "report last export included intermediate LPs";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportIncludedProjectOverviewRevisions = "report last export included project overview revisions";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportDatasetLastSuccessfulExportIncludedProjectOverviewLongestPaths = "report last export included project overview LPs";

	/// <summary>
	/// Each chart has a pair of keys, one for its series mode and one for its x axis mode.
	/// </summary>
	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportProjectFinishChartSeriesMode = "report overall chart series mode";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportProjectFinishChartXAxisMode = "report overall chart x axis mode";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportCumAccelChartSeriesMode = "report cum accel chart series mode";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportCumAccelChartXAxisMode = "report cum accel chart x axis mode";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportProjectRemDurChartSeriesMode = "report proj rem dur chart series mode";

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const string ReportProjectRemDurChartXAxisMode = "report proj rem dur chart x axis mode";

	/// <summary>
	/// The overview sheet has major and minor header rows at 21 and 22, and content starts at 24,
	/// leaving row 23 between them. Columns count from 1, so colNumberToLabel turns column 2 into
	/// "B" and column 6 into "F".
	/// </summary>
	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int OverviewMajorHeaderRow = 21;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int OverviewMinorHeaderRow = 22;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int OverviewFirstContentRow = 24;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int OverviewTableStartCol = 2;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int OverviewTablePeriodLinkCol = 6;

	/// <summary>
	/// On period sheets, content follows the headers directly at row 4, and the table starts at
	/// column 3 ("C").
	/// </summary>
	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int PeriodMajorHeaderRow = 2;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int PeriodMinorHeaderRow = 3;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int PeriodFirstContentRow = 4;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int PeriodTableStartCol = 3;

	/// <summary>
	/// Revision tables put a title row above the two header rows, so content begins at row 5.
	/// </summary>
	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int RevisionsTableTitleRow = 2;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int RevisionsTableMajorHeaderRow = 3;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int RevisionsTableMinorHeaderRow = 4;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int RevisionsTableFirstContentRow = 5;

	[Literal]
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public const int PathsTableMajorHeaderRow = 2;

	/// <summary>
	/// Each read builds a new range with both ends at DateTime.MinValue and no daily range.
	/// </summary>
	[CompilationMapping(SourceConstructFlags.Value)]
	public static TimescaleRange emptyRange
	{
		get
		{
			return new TimescaleRange(DateTime.MinValue, DateTime.MinValue, null);
		}
	}

	/// <summary>
	/// Calls g with activity indices; snapshot is used only when a target is given.
	/// </summary>
	public static void traverseActsForTarget<T>(Types.UnifiedSchedule<T> unifiedSchedule, FSharpValueOption<int> targetActivityId, Types.ScheduleSnapshot snapshot, [InlineIfLambda] FSharpFunc<int, Unit> g)
	{
		// With no target, g runs once for every index from 0 to numActivities - 1, in ascending
		// order.
		if (targetActivityId.IsNone)
		{
			int _acts = unifiedSchedule.network.numActivities;
			for (int _i = 0; _i < _acts; _i++)
			{
				g.Invoke(_i);
			}
			return;
		}
		// With a target, TraverseTargetClosure decides which indices reach g and in what order; it
		// runs once, with F#'s unit passed as null.
		FSharpFunc<Unit, Unit> traverseTarget = new TraverseTargetClosure<T>(unifiedSchedule, targetActivityId, snapshot, g);
		traverseTarget.Invoke(null);
	}

	public static Tuple<ReportData, ActivityHistograms.ActivityHistogramsView> setCurrentPeriod(Da.Arrows.Core.SimulatedDataset dataset, LaneShadingProfile[] laneShadingProfiles, ReportData report, Da.Arrows.View.ArrowsAnalysisViewState arrowsAnalysisView, ActivityHistograms.ActivityHistogramsView histogramsView, int periodId)
	{
		// periodId indexes the raw period array directly, so an id outside it throws;
		// initTableOfContents depends on period 0 existing.
		PeriodData item = report.periods.rawArrayUnsafe[periodId];
		report.vm.PeriodStart = item.periodStart;
		report.vm.PeriodFinish = item.periodFinish;
		// Switching periods resets the timeline transform, so zoom or pan from the previous period
		// does not carry over.
		report.vm.CurrentTransform = new ActivityTimelineTransform(0.0, 1.0, 0.0, 1.0);
		Nullable<ValueTuple<DateTime, DateTime>> dailyNullable = null;
		report.vm.CurrentRange = new TimescaleRange(item.periodStart, item.periodFinish, dailyNullable);
		// The arrows view is told whether the Arrows section is the one showing.
		bool flag = report.currentSection == ReportSection.Arrows;
		arrowsAnalysisView.viewModel.SwitchToPeriod(periodId, flag);
		// Both returned values replace the caller's report and histogram view; keeping only one
		// would leave them on different periods.
		return new Tuple<ReportData, ActivityHistograms.ActivityHistogramsView>(report.SetCurrentPeriod(periodId), ActivityHistograms.setPeriod(histogramsView, periodId));
	}

	public static Tuple<ReportData, ActivityHistograms.ActivityHistogramsView> initTableOfContents(Da.Arrows.Core.SimulatedDataset dataset, SuperListBoxController controller, LaneShadingProfile[] laneShadingProfiles, Da.Arrows.View.ArrowsAnalysisViewState arrowsAnalysisView, ActivityHistograms.ActivityHistogramsView histogramsView, ReportData report)
	{
		List<SuperListBoxItem> list = new List<SuperListBoxItem>();
		// Each item's id matches its TocItem key and the index goToSectionWithIdx accepts. The
		// third argument is the parent id, so 2, 7 and 3 sit under 1 (Analysis Period), and 4 and
		// 5 sit under 3 (Progress).
		list.Add(new SuperListBoxItem(0, new TocItem<int, string>(0, "Project Overview"), null, 0, false, false, false, false, false));
		list.Add(new SuperListBoxItem(6, new TocItem<int, string>(6, "Activity Time Series"), null, 0, false, false, false, false, false));
		list.Add(new SuperListBoxItem(1, new TocItem<int, string>(1, "Analysis Period"), null, 1, false, false, false, false, false));
		list.Add(new SuperListBoxItem(2, new TocItem<int, string>(2, "Overview"), new Nullable<int>(1), 0, false, false, false, false, false));
		list.Add(new SuperListBoxItem(7, new TocItem<int, string>(7, "Acceleration"), new Nullable<int>(1), 0, false, false, false, false, false));
		list.Add(new SuperListBoxItem(3, new TocItem<int, string>(3, "Progress"), new Nullable<int>(1), 1, false, false, false, false, false));
		list.Add(new SuperListBoxItem(4, new TocItem<int, string>(4, "Arrows"), new Nullable<int>(3), 0, false, false, false, false, false));
		list.Add(new SuperListBoxItem(5, new TocItem<int, string>(5, "Simulation"), new Nullable<int>(3), 0, false, false, false, false, false));
		// The list is cleared first, so this replaces any earlier list instead of adding to it.
		controller.Clear();
		controller.AddRange(list);
		// Project Overview starts selected. This matches a report whose currentTableOfContentsIndex is 0,
		// since later switches reset only the previous index.
		controller.UpdateTemplateId(0, 2);
		return setCurrentPeriod(dataset, laneShadingProfiles, report, arrowsAnalysisView, histogramsView, 0);
	}

	/// <summary>
	/// Index values match the ids given to the table-of-contents items. Key 1 (Analysis Period) and
	/// key 3 (Progress) in lastSelectedSubsections remember the last child opened under them, so
	/// reopening a parent returns to that child. Any index outside 0..7 throws.
	/// </summary>
	public static ReportData goToSectionWithIdx(Da.Arrows.Core.SimulatedDataset dataset, SuperListBoxController controller, LaneShadingProfile[] laneShadingProfiles, ReportData report, Da.Arrows.View.ArrowsAnalysisViewState arrowsAnalysisView, ActivityHistograms.ActivityHistogramsView histogramsView, int index)
	{
		int sectionIdx;
		ReportSection section;
		FSharpMap<int, int> selectedChildren;
		switch (index)
		{
		case 0:
			sectionIdx = 0;
			section = ReportSection.Overview;
			selectedChildren = report.lastSelectedSubsections;
			break;
		case 1:
		{
			// A parent resolves to its remembered child, defaulting to 2. For example, with {1 →
			// 5} stored, index 1 resolves to 5 and Simulation. Any other remembered value, such as
			// 2, falls through to Progress.
			FSharpValueOption<int> lastChild = UtilFs.General.tryFindValue<int, int>(report.lastSelectedSubsections, 1);
			sectionIdx = lastChild.IsSome ? lastChild.Value : 2;
			switch (sectionIdx)
			{
			case 4:
				section = ReportSection.Arrows;
				break;
			case 5:
				section = ReportSection.Simulation;
				break;
			case 7:
				section = ReportSection.AccelExpl;
				break;
			default:
				section = ReportSection.Progress;
				break;
			}
			selectedChildren = report.lastSelectedSubsections.Add(1, sectionIdx);
			break;
		}
		case 2:
			sectionIdx = 2;
			section = ReportSection.Progress;
			selectedChildren = report.lastSelectedSubsections.Add(1, 2);
			break;
		case 3:
		{
			FSharpValueOption<int> lastChild = UtilFs.General.tryFindValue<int, int>(report.lastSelectedSubsections, 3);
			sectionIdx = lastChild.IsSome ? lastChild.Value : 4;
			section = sectionIdx == 5 ? ReportSection.Simulation : ReportSection.Arrows;
			// Both parents record the child, so opening Analysis Period later returns to the same
			// Arrows or Simulation page.
			selectedChildren = report.lastSelectedSubsections.Add(1, sectionIdx).Add(3, sectionIdx);
			break;
		}
		case 4:
			sectionIdx = 4;
			section = ReportSection.Arrows;
			selectedChildren = report.lastSelectedSubsections.Add(1, 4).Add(3, 4);
			break;
		case 5:
			sectionIdx = 5;
			section = ReportSection.Simulation;
			selectedChildren = report.lastSelectedSubsections.Add(1, 5).Add(3, 5);
			break;
		case 6:
			sectionIdx = 6;
			section = ReportSection.Quickview;
			selectedChildren = report.lastSelectedSubsections;
			break;
		case 7:
			sectionIdx = 7;
			section = ReportSection.AccelExpl;
			selectedChildren = report.lastSelectedSubsections.Add(1, 7);
			break;
		default:
			throw new Exception("impossible");
		}
		// OpenView runs whenever index 4 is the target, before the unchanged-index check, so
		// reselecting Arrows still calls it.
		if (sectionIdx == 4)
		{
			arrowsAnalysisView.viewModel.OpenView();
		}
		int previousIdx = report.currentTableOfContentsIndex;
		// If the resolved index equals the current one, nothing is redrawn and the original report
		// is returned, so the map updates computed above are dropped.
		if (sectionIdx != previousIdx)
		{
			// The previous item returns to 0, and its parents, 1 for items 2 and 7 and both 1 and
			// 3 for items 4 and 5, return to template 1.
			controller.UpdateTemplateId(previousIdx, 0);
			switch (previousIdx)
			{
			case 2:
			case 7:
				controller.UpdateTemplateId(1, 1);
				break;
			case 4:
			case 5:
				controller.UpdateTemplateId(1, 1);
				controller.UpdateTemplateId(3, 1);
				break;
			}
			// The new item gets 2, and its parents get 3 by the same ancestry.
			controller.UpdateTemplateId(sectionIdx, 2);
			switch (sectionIdx)
			{
			case 2:
			case 7:
				controller.UpdateTemplateId(1, 3);
				break;
			case 4:
			case 5:
				controller.UpdateTemplateId(1, 3);
				controller.UpdateTemplateId(3, 3);
				break;
			}
			// Only the index, section and remembered children change; the current period and every
			// other field carry over.
			return new ReportData(report.overview, report.periods, sectionIdx, section, selectedChildren, report.storedTimelineAdjustments, report.vm, report.exportVM, report.__currentPeriod, report.__currentPeriodComboBoxSelectedIndex);
		}
		return report;
	}

	public static ReportData goToSection(Da.Arrows.Core.SimulatedDataset dataset, SuperListBoxController controller, LaneShadingProfile[] laneShadingProfiles, ReportData report, Da.Arrows.View.ArrowsAnalysisViewState arrowsAnalysisView, ActivityHistograms.ActivityHistogramsView histogramsView, ReportSection section)
	{
		int num;
		// Progress maps to 2, the Overview entry under Analysis Period, not to 3, the Progress
		// parent. Unknown sections fall back to 0.
		switch (section)
		{
		case ReportSection.Overview:
			num = 0;
			break;
		case ReportSection.Progress:
			num = 2;
			break;
		case ReportSection.Arrows:
			num = 4;
			break;
		case ReportSection.Simulation:
			num = 5;
			break;
		case ReportSection.Quickview:
			num = 6;
			break;
		case ReportSection.AccelExpl:
			num = 7;
			break;
		default:
			num = 0;
			break;
		}
		return goToSectionWithIdx(dataset, controller, laneShadingProfiles, report, arrowsAnalysisView, histogramsView, num);
	}

	/// <summary>
	/// Converts a 1-based column number to spreadsheet letters in bijective base 26, with no zero
	/// digit. For example, 28 gives (27 % 26) = 1 → "B", then (28 - 1) / 26 = 1 → "A", so the
	/// result is "AB". 26 gives "Z", and 0 or less gives "".
	/// </summary>
	public static string colNumberToLabel(int col)
	{
		int num = col;
		string text = "";
		while (num > 0)
		{
			int num2 = (num - 1) % 26;
			char Value = (char)(65 + num2);
			char c = Value;
			text = c + text;
			// Subtracting the digit before dividing keeps 26 from carrying: (26 - 25) / 26 = 0, so
			// the result stays "Z" rather than "AZ".
			num = (num - num2) / 26;
		}
		return text;
	}

	/// <summary>
	/// Returns the value before incrementing, like count++. A count of 5 returns 5 and leaves 6
	/// behind, so callers can hand out sequential indices starting from the initial value.
	/// </summary>
	public static int getThenInc(ref int count)
	{
		int result = count;
		count += 1;
		return result;
	}
}
