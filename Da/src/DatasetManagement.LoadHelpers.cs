/*
 * Answers questions about an open project model and turns load results into user-facing text. The
 * collection methods walk the model's root nodes in order and pass one output list to a collector
 * that fills it. Two setters stamp a time onto the chosen snapshot nodes and rebuild the model
 * from the changed root nodes. The failure describer maps each load failure to a headline and a
 * detail text. The partial-hour activity search runs in parallel, but only this thread writes the
 * results into the caller's dictionary.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using static Da.Types;
using Da;
using Da.Shared;
using static Drarotro.XerParser;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Drarotro;
using ParallelSeq = FSharp.Collections.ParallelSeq.PSeqModule;

namespace Da;

public static partial class DatasetManagement {
  /// <summary>
  /// Results come back in root-node order, because each root is handed to collectSnapshotsToLoad in
  /// turn with the same list.
  /// </summary>
  public static ScheduleCaching.SnapshotToLoad[] getSnapshotsToLoad(OpenProjectModel projectModel) {
    var output = new List<ScheduleCaching.SnapshotToLoad>();
    foreach (var node in projectModel.rootNodes) collectSnapshotsToLoad(projectModel, output, node);
    return output.ToArray();
  }

  /// <summary>
  /// Gathers paths in the same root-node order as getSnapshotsToLoad, but through
  /// collectXerPathsToLoad.
  /// </summary>
  public static string[] getActiveFilePaths(OpenProjectModel projectModel) {
    var output = new List<string>();
    foreach (var node in projectModel.rootNodes) collectXerPathsToLoad(projectModel, output, node);
    return output.ToArray();
  }

  /// <summary>
  /// Returns a headline and a detail text for display. Any failure kind or parse error kind not
  /// matched below throws ArgumentException.
  /// </summary>
  public static Tuple<string, string> describeLoadFailure(ScheduleCaching.LoadFailure failure) {
    // The header line is always written, and the ActualDates mode is the only feature that adds a
    // bullet. TrimEnd removes the last line break, so with no bullets only the header is left.
    static string describeUnsupportedFeatures(SchedulingOptions options) {
      var sb = new StringBuilder();
      sb.AppendLine("The following unsupported features were in use:");
      if (options.ProgressedSchedulingMode == ProgressedSchedulingMode.ActualDates)
	sb.Append("• ").AppendLine("The Actual Dates progress scheduling mode");
      return sb.ToString().TrimEnd();
    }

    // Parse errors need a second switch on their inner error. The default-calendar cases are
    // matched by their Is flags rather than by type.
    return failure switch {
      ScheduleCaching.LoadFailure.ParseError parseError => parseError.item switch {
	ParseScheduleError.FileNotFound p1 => Tuple.Create("File not found", p1.Item.Message)
	,
	ParseScheduleError.BadCalendarData p2 =>
	  Tuple.Create("Couldn't read file",
	    string.Format("The data for calendar '{0}' could not be read: {1}", p2.calendarName, p2.Item2.Message)),
	ParseScheduleError.DuplicateCalendar p3 => Tuple.Create(
	  string.Format("This schedule has more than one {0} calendar with the name \"{1}\"" +
		  "; please remove the duplication and try again",
	    p3.Item2 switch {
	      CalendarType.GLOBAL => "global"
	      , CalendarType.PROJECT => "project"
	      , CalendarType.RESOURCE => "resource"
	      , _ => throw new Exception("impossible")
	    }, p3.Item1), "")
	,
	{ IsDefaultCalendarNotSpecified: true } =>
	  Tuple.Create(
	    "This schedule specifies \"Calendar for scheduling Relationship Lag\" = \"Project Default Calendar\"" +
	    ", but no default calendar is specified; try re-exporting from P6",
	    "")
	,
	{ IsDefaultCalendarNotFound: true } => Tuple.Create("This schedule specifies a default calendar" +
	  ", but no calendar with that id was found; try re-exporting from P6",
	  "")
	,
	ParseScheduleError.Unknown p4 => Tuple.Create("Couldn't read file", p4.Item.Message),
	_ => throw new ArgumentException("impossible")
      }
      , ScheduleCaching.LoadFailure.UsesUnsupportedFeatures p =>
	Tuple.Create(
	  "Schedule uses P6 features that are not yet supported by Delay Analyzer." +
	  " Please contact us to discuss accelerating support for these features.",
	  describeUnsupportedFeatures(p.item1)),
      ScheduleCaching.LoadFailure.HasCalendarWithNoWorkHours hasCalendarWithNoWorkHours => Tuple.Create(
	"The calendar '" + hasCalendarWithNoWorkHours.item.Name + "' has no standard work hours.",
	"Beware that importing the .xer into P6 will cause P6 to assign the default work hours (Mon-Fri, 8a-4p) to" +
	" the calendar, which could completely change the calculated dates."),
      ScheduleCaching.LoadFailure.HasCycle hasCycle => Tuple.Create(
	"The schedule contains at least one activity cycle (circular relationships); please review and correct in P6",
	"An example cycle:\n" + string.Join('\n', hasCycle.item.Select(FormatActivityBullet.Instance.Invoke))),
      _ => throw new ArgumentException("impossible")
    };
  }

  /// <summary>
  /// Each root node is rewritten by withRdaConversionTime using the id set, and withRootNodes
  /// builds the returned model from the new array.
  /// </summary>
  public static OpenProjectModel setRdaConversionTimes(HashSet<int> snapshotNodeIds,
    FSharpValueOption<DateTime> rdaConversionTime, OpenProjectModel projectModel) =>
    withRootNodes(projectModel,
      projectModel.rootNodes.Select(node => withRdaConversionTime(snapshotNodeIds, rdaConversionTime, node)).ToArray());

  /// <summary>
  /// Follows setRdaConversionTimes, but sets the last successful load time instead.
  /// </summary>
  public static OpenProjectModel setLastSuccessfulLoadTimes(HashSet<int> snapshotNodeIds,
    FSharpValueOption<DateTime> lastSuccessfulLoadTime, OpenProjectModel projectModel)
    => withRootNodes(projectModel, projectModel.rootNodes.Select(node =>
	withLastSuccessfulLoadTime(snapshotNodeIds, lastSuccessfulLoadTime, node)).ToArray());

  /// <summary>
  /// Returns a mutable List, unlike the array-returning collectors above, and
  /// collectNeverLoadedSnapshots does not receive the project model.
  /// </summary>
  public static List<OpenedSnapshot> getSnapshotsWithNoSuccessfulLoad(OpenProjectModel projectModel) {
    var output = new List<OpenedSnapshot>();
    foreach (var node in projectModel.rootNodes) collectNeverLoadedSnapshots(output, node);

    return output;
  }

  public static void getUnalignedActivities(ScheduleCaching.LoadedDataset dataset,
    Dictionary<int, int[]> output) {
    // Only keys already present in output are filled in, so the caller must add every schedule
    // index of interest beforehand. Ordered keeps results in key order, and the dictionary is
    // written only on this thread once each result arrives.
    var unalignedActivities = ParallelSeq.ordered(output.Keys.ToArray()).Select(new FindPartialHourActivities(dataset).Invoke);
    // StoreProjectResult wraps the caller's dictionary, so each stored result overwrites the entry
    // that the caller set up in advance.
    var store = new StoreProjectResult(output);
    // The parallel search is lazy and only starts when this loop pulls its results.
    foreach (var entry in unalignedActivities)
      store.Invoke(entry);
  }

  /// <summary>
  /// Read-only accessors over the static debouncer values. The two ByKey debouncers are keyed by
  /// Guid.
  /// </summary>
  public static TaskDebouncer<OpenProjectModel> loadDatasetsDebouncer => loadDatasetsDebouncerValue;
  public static TaskDebouncer<OpenProjectModel> openStoredDatasetDebouncer => openStoredDatasetDebouncerValue;
  public static TaskDebouncerByKey<Unit, Guid> saveStoredDatasetDebouncer => saveStoredDatasetDebouncerValue;
  public static TaskDebouncerByKey<Unit, Guid> saveDatasetDebouncer => saveDatasetDebouncerValue;
}
