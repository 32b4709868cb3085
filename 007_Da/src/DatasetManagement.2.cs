using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using Types;
using Da;
using Da.Cs;
using Da.Queries;
using Da.Shared;
using static Types.Queries;
using static Da.DataSource;
using DataSources = Da.DataSource.DataSourceFile;
using Drarotro.XerParser;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Drarotro;
using static Drarotro.XerObfuscator;
using ParallelSeq = FSharp.Collections.ParallelSeq.PSeqModule;
using static UtilFs.Util;
using Da.Views;

namespace Da;

public static partial class DatasetManagement {
  public static ScheduleCaching.SnapshotToLoad[] getSnapshotsToLoad(OpenProjectModel projectModel) {
    var output = new List<ScheduleCaching.SnapshotToLoad>();
    foreach (var node in projectModel.nodes) walkTreeForSnapshotsToLoad(projectModel, output, node);
    return output.ToArray();
  }

  public static string[] getActiveFilePaths(OpenProjectModel projectModel) {
    var output = new List<string>();
    foreach (var node in projectModel.nodes) walkTreeForActiveFilePaths(projectModel, output, node);
    return output.ToArray();
  }

  /// <summary>
  /// Returns a title and a detail text; the detail is empty where the title says it all.
  /// </summary>
  public static Tuple<string, string> describeLoadFailure(ScheduleCaching.LoadFailure failure) {
    static string describeUnsupportedFeatures(SchedulingOptions options) {
      var sb = new StringBuilder();
      sb.AppendLine("The following unsupported features were in use:");
      if (options.ProgressedSchedulingMode == ProgressedSchedulingMode.ActualDates)
	sb.Append("• ").AppendLine("The Actual Dates progress scheduling mode");
      return sb.ToString().TrimEnd();
    }

    // Each case must match a failure kind; a kind not listed here throws.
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
	"An example cycle:\n" + string.Join('\n', hasCycle.item.Select(SchedulePrettyPrint.format_activity))),
      _ => throw new ArgumentException("impossible")
    };
  }

  /// <summary>
  /// Builds a new model with only the given snapshot nodes updated; the input model is not changed.
  /// </summary>
  public static OpenProjectModel setRdaConversionTimes(HashSet<int> snapshotNodeIds,
    FSharpValueOption<DateTime> rdaConversionTime, OpenProjectModel projectModel) =>
    projectModel with {
      nodes = projectModel.nodes.Select(node => setRdaConversionTimes(snapshotNodeIds, rdaConversionTime, node)).ToArray()
    };

  /// <summary>
  /// Same as setRdaConversionTimes, but for the last successful load time.
  /// </summary>
  public static OpenProjectModel setLastSuccessfulLoadTimes(HashSet<int> snapshotNodeIds,
    FSharpValueOption<DateTime> lastSuccessfulLoadTime, OpenProjectModel projectModel)
    => projectModel with {
      nodes = projectModel.nodes.Select(node =>
	setLastSuccessfulLoadTimes(snapshotNodeIds, lastSuccessfulLoadTime, node)).ToArray()
    };

  /// <summary>
  /// Walks every root node and collects snapshots that have never loaded successfully.
  /// </summary>
  public static List<OpenedSnapshot> getSnapshotsWithNoSuccessfulLoad(OpenProjectModel projectModel) {
    var output = new List<OpenedSnapshot>();
    foreach (var node in projectModel.nodes) walkTreeForSnapshotsWithNoSuccessfulLoad(output, node);

    return output;
  }

  public static void getUnalignedActivities(ScheduleCaching.LoadedDataset dataset,
    Dictionary<int, int[]> output) {
    // Only keys already present in output are filled in, so the caller must add every activity id
    // of interest beforehand. Ordered keeps results in key order, and the dictionary is written
    // only on this thread once each result arrives.
    var unalignedActivities = ParallelSeq.ordered(output.Keys).Select(activityId => {
      var actualDates = dataset.toActualDates().LoadedActualDatesDataset.Item;
      var unalignedActivityIds = actualDates.getConstrainingUnalignedLogicPredecessors(
	actualDates.starts[actualDates.activityIdToIndex(activityId)],
	SetTrace.buildCreate());
      return (activityId, unalignedActivityIds.S.tracking.Select(actualDates.indexToActivityId).ToArray());
    });
    foreach (var (activityId, unalignedActivityIds) in unalignedActivities)
      output[activityId] = unalignedActivityIds;
  }

  /// <summary>
  /// Folds all sets into one by mutating and returning the first set of each range; the inputs are
  /// not left intact.
  /// </summary>
  public static ObfuscationByteStringsSet merge(ObfuscationByteStringsSet[] sets, int numCpus) {
    // With one CPU or fewer than four sets, splitting costs more than it saves, so sets are merged
    // one by one into sets[0].
    if (numCpus == 1 || sets.Length < 4) {
      for (var i = 1; i < sets.Length; i++) sets[0].Add(sets[i]);
      return sets[0];
    } else {
      // Splits the range in two and the CPU budget with it, the first half getting any odd CPU: 7
      // CPUs give 4 and 3, and 6 sets give 3 and 3.
      var half = sets.Length / 2;
      var task0 = Task.Run(() => merge(sets[..half], (numCpus + 1) / 2));
      var task1 = Task.Run(() => merge(sets[half..], numCpus / 2));
      var set0 = task0.Result;
      var set1 = task1.Result;
      set0.Add(set1);
      return set0;
    }
  }

  public static int obfuscateFiles(string outputFolder, string[] files) {
    var sw0 = Stopwatch.StartNew();
    var sw = Stopwatch.StartNew();
    try {
      var obfuscateOutputs = files.AsParallel().Select(file => {
	var res = ObfuscationByteStringsSet.buildCreate();
	// The scan needs an output path, but its file is not kept; a random name avoids clashes
	// between files scanned in parallel.
	var tempPath = outputFolder + Path.DirectorySeparatorChar + Path.GetRandomFileName();
	bool TrueFn(string _) => true;
	var r = XerObfuscator.scanCirFields(file, tempPath, TrueFn,
	  fields => {
	    switch (fields) {
	      case ParseResult<string>.Failure e: return FSharpResult<Unit, ObfuscateScheduleError>.NewError(e.item);
	      case ParseResult<string>.Success s:
		res.SetFields(s.item);
		return FSharpResult<Unit, ObfuscateScheduleError>.NewOk(null);
	    }

	    return null;
	  });
	// The scan output is deleted whatever the result, so only the gathered set survives this pass.
	File.Delete(tempPath);
	return (res, file, r);
      });
      var obfuscateResults = obfuscateOutputs.ToArray();
      sw0.Restart();
      int errorCount = 0;
      var log = new List<string>();
      for (var i = 0; i < obfuscateResults.Length; i++) {
	var (_, path, r) = obfuscateResults[i];
	var arr = log;
	string line;
	if (r.IsError) {
	  errorCount++;
	  line = r.ErrorValue switch {
	    { IsFileNotFound: true } => $"fields could not be gathered because the file could not be found: \"{path}\" ",
	    { IsOpenFileFailure: true } => $"fields could not be gathered because the file could not be opened: \"{path}\" ",
	    { IsCreateOutputFileFailure: true } =>
	      $"fields could not be gathered because the output file could not be created: \"{path}\" ",
	    { IsNotAnXerFile: true } =>
	      $"fields could not be gathered because the file had an invalid header (is this actually an .xer file?): \"{path}\" ",
	    ObfuscateScheduleError.TableIsMissing p1 =>
	      string.Format("fields could not be gathered because the {0} table is missing: \"{1}\" ", p1.Item, path),
	    ObfuscateScheduleError.TableMissingFieldsLine p1 =>
	      string.Format("fields could not be gathered because the {0} table is missing a fields line: \"{1}\" ", p1.Item, path),
	    ObfuscateScheduleError.TableIsMissingFields p1 =>
	      string.Format("fields could not be gathered because the {0} table is missing fields: \"{1}\" ", p1.Item, path),
	    { IsObfuscateScheduleIoError: true } =>
	      $"fields could not be gathered because of byte set corruption: \"{path}\" ",
	    _ => $"fields could not be gathered for unknown reason: \"{path}\" "
	  };
	} else {
	  line = $"fields gathered successfully: \"{path}\" ";
	}

	arr.Add(line);
      }
      sw0.Restart();
      if (errorCount <= 0) {
	log.Add("");
	var sets = new ObfuscationByteStringsSet[obfuscateResults.Length];
	for (var i = 0; i < sets.Length; i++) sets[i] = obfuscateResults[i].Item1;
	// One CPU is left out of the merge budget.
	var mergedSet = merge(sets, Environment.ProcessorCount - 1);
	sw0.Restart();
	mergedSet.EnterReadOnlyMode();
	// Ordered keeps outputIndex tied to the file's position in files, so names are unique even for
	// files with the same base name: the fourth file "a.xer" becomes "a-0003.xer".
	var obfuscations = ParallelSeq.ordered(files).Select((file, outputIndex) => {
	  var outputPath = outputFolder + Path.DirectorySeparatorChar +
	    string.Format(
	      "{0}-{1:D4}.xer", Path.GetFileNameWithoutExtension(file),
	      outputIndex);
	  var r = XerObfuscator.obfuscateSchedule(mergedSet, file, outputPath);
	  return (file, outputPath, r);
	}).ToArray();
	for (var i = 0; i < obfuscations.Length; i++) {
	  var (path, outputPath, r) = obfuscations[i];
	  var arr = log;
	  string line;
	  if (r.IsError) {
	    errorCount++;
	    line = r.ErrorValue switch {
	      { IsFileNotFound: true } => $"obfuscation failed because the file could not be found: \"{path}\" ",
	      { IsOpenFileFailure: true } => $"obfuscation failed because the file could not be opened: \"{path}\" ",
	      { IsCreateOutputFileFailure: true } =>
		$"obfuscation failed because the output file could not be created: \"{path}\" ",
	      { IsNotAnXerFile: true } =>
		$"obfuscation failed because the file had an invalid header (is this actually an .xer file?): \"{path}\" ",
	      ObfuscateScheduleError.TableIsMissing p1 =>
		string.Format("obfuscation failed because the {0} table is missing: \"{1}\" ", p1.Item, path),
	      ObfuscateScheduleError.TableMissingFieldsLine p1 =>
		string.Format("obfuscation failed because the {0} table is missing a fields line: \"{1}\" ", p1.Item, path),
	      ObfuscateScheduleError.TableIsMissingFields p1 =>
		string.Format("obfuscation failed because the {0} table is missing fields: \"{1}\" ", p1.Item, path),
	      { IsObfuscateScheduleIoError: true } =>
		$"obfuscation failed because of byte set corruption: \"{path}\" ",
	      _ => $"obfuscation failed for unknown reason: \"{path}\" "
	    };
	  } else {
	    line = $"obfuscation completed successfully: \"{path}\" -> \"{outputPath}\" ";
	  }

	  arr.Add(line);
	}
      }
      // The log is written whether or not the second pass ran.
      File.WriteAllLines(Path.Combine(outputFolder, "obfuscation-log.txt"), log);
      return errorCount;
    }
    catch (Exception) {
      return files.Length;
    }
  }

  public static TaskDebouncer<OpenProjectModel> loadDatasetsDebouncer => loadDatasetsDebouncerValue;
  public static TaskDebouncer<OpenProjectModel> openStoredDatasetDebouncer => openStoredDatasetDebouncerValue;
  public static TaskDebouncerByKey<Unit, Guid> saveStoredDatasetDebouncer => saveStoredDatasetDebouncerValue;
  public static TaskDebouncerByKey<Unit, Guid> saveDatasetDebouncer => saveDatasetDebouncerValue;
}
