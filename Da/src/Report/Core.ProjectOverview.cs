/*
 * Holds the data behind a project overview report and the state of its timeline view. An immutable
 * record carries one dataset's chart data, chart display modes and import and validation counts,
 * and derives flags from those counts that classify which import notices apply. A view model turns
 * a timeline transform's start and finish fractions into absolute dates inside a period, stores
 * them as the current range, and raises property change notifications through an F# event. A
 * tagged type lists the export failure cases, each a single shared instance told apart by an
 * integer tag.
 */
namespace Da.Report;

using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Da.Shared;

public static partial class Core
{
  /// <summary>
  /// Every value is set once by the constructor and has no setter. The constructor assigns its
  /// arguments as given, without validating them.
  /// </summary>
  [Serializable]
  public sealed class ProjectOverviewData
  {
    public string datasetName { get; }
    public TypedIndexArray<PeriodValidationErrors> periodValidationErrors { get; }
    public ProjectFinishChartData projectFinishChartData { get; }
    public CurCumChartSeriesMode projectFinishChartSeriesMode { get; }
    public CurCumChartXAxisMode projectFinishChartXAxisMode { get; }
    public CumAccelerationChartData cumAccelChartData { get; }
    public CurCumChartSeriesMode cumAccelChartSeriesMode { get; }
    public CurCumChartXAxisMode cumAccelChartXAxisMode { get; }
    public ProjectRemDurChartData projectRemDurChartData { get; }
    public CurCumChartSeriesMode projectRemDurChartSeriesMode { get; }
    public CurCumChartXAxisMode projectRemDurChartXAxisMode { get; }
    public int totalNumSnapshots { get; }
    public int totalNumResourceDependentActivities { get; }
    public int totalNumSnapshotsWithResourceDependentActivities { get; }
    public int totalNumUnalignedActivities { get; }
    public int totalNumSnapshotsWithUnalignedActivities { get; }
    public int totalNumSnapshotsWithXerDiscrepancies { get; }
    public int totalNumPeriodsWithAnalysisErrors { get; }

    public ProjectOverviewData(string datasetName, TypedIndexArray<PeriodValidationErrors> periodValidationErrors, ProjectFinishChartData projectFinishChartData, CurCumChartSeriesMode projectFinishChartSeriesMode, CurCumChartXAxisMode projectFinishChartXAxisMode, CumAccelerationChartData cumAccelChartData, CurCumChartSeriesMode cumAccelChartSeriesMode, CurCumChartXAxisMode cumAccelChartXAxisMode, ProjectRemDurChartData projectRemDurChartData, CurCumChartSeriesMode projectRemDurChartSeriesMode, CurCumChartXAxisMode projectRemDurChartXAxisMode, int totalNumSnapshots, int totalNumResourceDependentActivities, int totalNumSnapshotsWithResourceDependentActivities, int totalNumUnalignedActivities, int totalNumSnapshotsWithUnalignedActivities, int totalNumSnapshotsWithXerDiscrepancies, int totalNumPeriodsWithAnalysisErrors)
    {
      this.datasetName = datasetName;
      this.periodValidationErrors = periodValidationErrors;
      this.projectFinishChartData = projectFinishChartData;
      this.projectFinishChartSeriesMode = projectFinishChartSeriesMode;
      this.projectFinishChartXAxisMode = projectFinishChartXAxisMode;
      this.cumAccelChartData = cumAccelChartData;
      this.cumAccelChartSeriesMode = cumAccelChartSeriesMode;
      this.cumAccelChartXAxisMode = cumAccelChartXAxisMode;
      this.projectRemDurChartData = projectRemDurChartData;
      this.projectRemDurChartSeriesMode = projectRemDurChartSeriesMode;
      this.projectRemDurChartXAxisMode = projectRemDurChartXAxisMode;
      this.totalNumSnapshots = totalNumSnapshots;
      this.totalNumResourceDependentActivities = totalNumResourceDependentActivities;
      this.totalNumSnapshotsWithResourceDependentActivities = totalNumSnapshotsWithResourceDependentActivities;
      this.totalNumUnalignedActivities = totalNumUnalignedActivities;
      this.totalNumSnapshotsWithUnalignedActivities = totalNumSnapshotsWithUnalignedActivities;
      this.totalNumSnapshotsWithXerDiscrepancies = totalNumSnapshotsWithXerDiscrepancies;
      this.totalNumPeriodsWithAnalysisErrors = totalNumPeriodsWithAnalysisErrors;
    }

    /// <summary>
    /// True when any of the three counts is positive. The count of periods with analysis errors
    /// plays no part here.
    /// </summary>
    public bool HasImportNotifications =>
      totalNumResourceDependentActivities > 0 || totalNumUnalignedActivities > 0 || totalNumSnapshotsWithXerDiscrepancies > 0;

    /// <summary>
    /// Together with the next three flags, this one splits the resource-dependent and unaligned
    /// counts into four cases. For non-negative counts, exactly one of the four is true.
    /// </summary>
    public bool HasResourceDependentButNoUnalignedActivities =>
      totalNumResourceDependentActivities > 0 && totalNumUnalignedActivities == 0;

    public bool HasUnalignedButNoResourceDependentActivities =>
      totalNumUnalignedActivities > 0 && totalNumResourceDependentActivities == 0;

    public bool HasResourceDependentAndUnalignedActivities =>
      totalNumResourceDependentActivities > 0 && totalNumUnalignedActivities > 0;

    public bool HasNoResourceDependentOrUnalignedActivities =>
      totalNumResourceDependentActivities == 0 && totalNumUnalignedActivities == 0;

    public override string ToString()
    {
      return "";
    }
  }

  /// <summary>
  /// Change notifications go through ev. Every setter except PeriodStart, PeriodFinish and
  /// CurrentToolTipRequest triggers it, so ev must be assigned before those setters are used.
  /// </summary>
  [Serializable]
  public class ReportDataVM : INotifyPropertyChanged
  {
    internal FSharpEvent<PropertyChangedEventHandler, PropertyChangedEventArgs> ev;
    internal ActivityTimelineTransform currentTransform;
    internal TimescaleRange currentRange;
    internal ActivityTimelineToolTipData currentToolTipData;

    /// <summary>
    /// PeriodStart and PeriodFinish raise no notification. The CurrentTransform setter reads them,
    /// so set them before the transform.
    /// </summary>
    public DateTime PeriodStart { get; set; }

    public DateTime PeriodFinish { get; set; }

    public ActivityTimelineTransform CurrentTransform
    {
      get { return currentTransform; }
      set
      {
        // The new value is compared with the old one before it is stored, using F# structural
        // equality. The range is recomputed and the notification raised only when the transform
        // really changes.
        bool changed = !value.Equals(currentTransform, LanguagePrimitives.GenericEqualityComparer);
        currentTransform = value;
        if (changed)
        {
          // The fractions scale the period length in minutes and are rounded to whole minutes,
          // with no clamping. For example, a 10-day period is 14400 minutes, so fractions 0.25 and
          // 0.5 give 3600 and 7200 minutes, which is PeriodStart plus 2.5 days and plus 5 days.
          double totalMinutes = (PeriodFinish - PeriodStart).TotalMinutes;
          DateTime visibleStart = PeriodStart.AddMinutes(Math.Round(totalMinutes * currentTransform.visibleStartFraction));
          DateTime visibleFinish = PeriodStart.AddMinutes(Math.Round(totalMinutes * currentTransform.visibleFinishFraction));
          // This assigns through the property, not the field, so CurrentRange raises its own
          // notification, when the range differs, before the CurrentTransform notification below.
          CurrentRange = new TimescaleRange(visibleStart, visibleFinish, null);
          ev.Trigger(this, new PropertyChangedEventArgs("CurrentTransform"));
        }
      }
    }

    public TimescaleRange CurrentRange
    {
      get { return currentRange; }
      set
      {
        // As with the transform, the notification fires only when the new range differs from the
        // stored one.
        bool changed = !value.Equals(currentRange, LanguagePrimitives.GenericEqualityComparer);
        currentRange = value;
        if (changed)
          ev.Trigger(this, new PropertyChangedEventArgs("CurrentRange"));
      }
    }

    public ActivityTimelineToolTipData CurrentToolTipData
    {
      get { return currentToolTipData; }
      set
      {
        // Unlike the other setters, this one does not compare values, so every assignment raises a
        // notification, even when the data is unchanged.
        currentToolTipData = value;
        ev.Trigger(this, new PropertyChangedEventArgs("CurrentToolTipData"));
      }
    }

    public ActivityTimelineToolTipRequest? CurrentToolTipRequest
    {
      set { }
    }

    /// <summary>
    /// The event is implemented explicitly, so handlers can be attached only through an
    /// INotifyPropertyChanged reference. Adding and removing handlers is passed through to the
    /// published F# event.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
      add { ((IDelegateEvent<PropertyChangedEventHandler>) ev.Publish).AddHandler(value); }
      remove { ((IDelegateEvent<PropertyChangedEventHandler>) ev.Publish).RemoveHandler(value); }
    }
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  public sealed partial class ExportError : IEquatable<ExportError>, IStructuralEquatable, IComparable<ExportError>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Holds 0 to 6, one value per case declared below. Tag and the Is properties read it.
    /// </summary>
    internal readonly int _tag;

    internal ExportError(int _tag)
    {
      this._tag = _tag;
    }

    /// <summary>
    /// Each case is one static instance created when the type is initialized. The Is properties
    /// test the tag, not the reference.
    /// </summary>
    public static ExportError CouldNotCreateDirectory { get; } = new ExportError(0);
    public bool IsCouldNotCreateDirectory => Tag == 0;

    public static ExportError DirectoryOverwriteScanFailed { get; } = new ExportError(1);
    public bool IsDirectoryOverwriteScanFailed => Tag == 1;

    public static ExportError SaveAsFailedLockedByOtherProcess { get; } = new ExportError(2);
    public bool IsSaveAsFailedLockedByOtherProcess => Tag == 2;

    public static ExportError SaveAsFailedUnknown { get; } = new ExportError(3);
    public bool IsSaveAsFailedUnknown => Tag == 3;

    public static ExportError SaveAsFailedDueToExtensionNotXLSM { get; } = new ExportError(4);
    public bool IsSaveAsFailedDueToExtensionNotXLSM => Tag == 4;

    public static ExportError SaveAsFailedDueToExtensionNotXLSX { get; } = new ExportError(5);
    public bool IsSaveAsFailedDueToExtensionNotXLSX => Tag == 5;

    public static ExportError Unknown { get; } = new ExportError(6);
    public bool IsUnknown => Tag == 6;

    public int Tag => _tag;
  }
}
