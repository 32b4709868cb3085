// The obfuscation tool of the open-schedules dialog, taken out of DatasetManagement.LoadHelpers, .UpdateHandlers,
// .LoadResultClosures, .ExternalMsgCases and .LoadCmdClosures, over Drarotro.XerObfuscator and ByteStringSet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Drarotro;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Drarotro.XerObfuscator;
using static Elmish.Cmd;
using ParallelSeq = FSharp.Collections.ParallelSeq.PSeqModule;

namespace Da
{
    public static partial class DatasetManagement
    {
    public sealed partial class ObfuscationByteStringsSet : IEquatable<ObfuscationByteStringsSet>, IStructuralEquatable
    {
        /// <summary>
        /// Structural equality under a given comparer. The five sets are compared in field order
        /// (calendar name, task code, task name, WBS short name, WBS name), and the first unequal
        /// pair ends the check with false.
        /// </summary>
        public bool Equals(ObfuscationByteStringsSet obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dvz, obj.dvz))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwa, obj.dwa))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwb, obj.dwb))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwc, obj.dwc))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, dwd, obj.dwd);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is ObfuscationByteStringsSet obfuscationByteStringsSet)
            {
                return Equals(obfuscationByteStringsSet, comp);
            }

            return false;
        }

        public static ObfuscationByteStringsSet Create()
        {
            return new ObfuscationByteStringsSet(
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet(),
                new ByteStringSet());
        }

        /// <summary>
        /// Merges other into this instance field by field, each set through TryAdd. merge relies on
        /// the receiver collecting the result, since it returns sets[0] after adding the others
        /// into it.
        /// </summary>
        public void Add(ObfuscationByteStringsSet other)
        {
            dvz.TryAdd(other.dvz);

            dwa.TryAdd(other.dwa);

            dwb.TryAdd(other.dwb);

            dwc.TryAdd(other.dwc);

            dwd.TryAdd(other.dwd);
        }

        public void EnterReadOnlyMode()
        {
            dvz.EnterReadOnlyMode();
            dwa.EnterReadOnlyMode();
            dwb.EnterReadOnlyMode();
            dwc.EnterReadOnlyMode();
            dwd.EnterReadOnlyMode();
        }

        /// <summary>
        /// Same field-by-field check as the comparer overload, using F#'s default equality on each
        /// set.
        /// </summary>
        public bool Equals(ObfuscationByteStringsSet obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dvz, obj.dvz))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwa, obj.dwa))
                        {
                            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwb, obj.dwb))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwc, obj.dwc))
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(dwd, obj.dwd);
                                }

                                return false;
                            }

                            return false;
                        }

                        return false;
                    }

                    return false;
                }

                return false;
            }

            return obj == null;
        }

        /// <summary>
        /// Objects of other types and null give false; the typed overload does the comparison.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is ObfuscationByteStringsSet obfuscationByteStringsSet)
            {
                return Equals(obfuscationByteStringsSet);
            }

            return false;
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class MergeLowerHalfClosure
    {
        /// <summary>
        /// The array to split, and the CPU count that the halves share.
        /// </summary>
        public ObfuscationByteStringsSet[] sets;

        public int numCpus;

        public MergeLowerHalfClosure(ObfuscationByteStringsSet[] sets, int numCpus)
        {
            this.sets = sets;
            this.numCpus = numCpus;
        }

        /// <summary>
        /// Copies indices 0 to Length / 2 - 1, with the end capped at Length - 1. Example: with 5
        /// sets the end index is 5 / 2 - 1 = 1, so sets[0] and sets[1] are copied. With 1 set the
        /// end is -1, the count is clamped to 0 and the copy is empty.
        /// </summary>
        internal ObfuscationByteStringsSet Invoke()
        {
            int num = sets.Length / 2 - 1;
            int num2 = sets.Length;
            int num3;
            if (num < 0 + num2)
            {
                num3 = num;
            }
            else
            {
                num3 = 0 + num2 - 1;
            }

            int num4 = num3;
            int num5 = num4 - 0 + 1;
            int num6;
            if (num5 < 0)
            {
                num6 = 0;
            }
            else
            {
                num6 = num5;
            }

            int num7 = num6;
            ObfuscationByteStringsSet[] array = new ObfuscationByteStringsSet[num7];
            int num9 = default;
            int num8 = 0;
            num9 = num7 - 1;
            if (num9 >= num8)
            {
                do
                {
                    array[num8] = sets[0 + num8];
                    num8++;
                }
                while (num8 != num9 + 1);
            }

            // The lower half gets numCpus / 2; for example, 7 CPUs give 3.
            return merge(array, numCpus / 2);
        }
    }

    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class MergeUpperHalfClosure
    {
        public ObfuscationByteStringsSet[] sets;

        public int numCpus;

        public MergeUpperHalfClosure(ObfuscationByteStringsSet[] sets, int numCpus)
        {
            this.sets = sets;
            this.numCpus = numCpus;
        }

        /// <summary>
        /// Copies from index Length / 2 to the end. With 5 sets that is sets[2] to sets[4], three
        /// items, so this half is the larger one when the count is odd.
        /// </summary>
        internal ObfuscationByteStringsSet Invoke()
        {
            int num = sets.Length / 2;
            int num2 = sets.Length;
            int num3;
            if (num >= 0)
            {
                num3 = num;
            }
            else
            {
                num3 = 0;
            }

            int num4 = num3;
            int num5 = 0 + num2 - 1;
            int num6 = num5 - num4 + 1;
            int num7;
            if (num6 < 0)
            {
                num7 = 0;
            }
            else
            {
                num7 = num6;
            }

            int num8 = num7;
            ObfuscationByteStringsSet[] array = new ObfuscationByteStringsSet[num8];
            int num10 = default;
            int num9 = 0;
            num10 = num8 - 1;
            if (num10 >= num9)
            {
                do
                {
                    array[num9] = sets[num4 + num9];
                    num9++;
                }
                while (num9 != num10 + 1);
            }

            // The upper half gets the remaining CPUs, numCpus - numCpus / 2; for example, 7 give
            // 4, so the two shares add back up to numCpus.
            return merge(array, numCpus - numCpus / 2);
        }
    }

    [Serializable]
    internal sealed class GatherSensitiveStringsClosure : FSharpFunc<string, ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>>>
    {
        [DebuggerNonUserCode]
        internal GatherSensitiveStringsClosure()
        {
        }

        /// <summary>
        /// Scan step for one file. A fresh record of five empty ByteStringSets goes to
        /// gatherSensitiveByteStrings, then comes back with the file path and the call's result, so
        /// a caller can merge the sets and report each file. CancellationToken.None means the scan
        /// cannot be cancelled.
        /// </summary>
        public override ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>> Invoke(string file)
        {
            ObfuscationByteStringsSet item = new ObfuscationByteStringsSet(new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet(), new ByteStringSet());

            return new ValueTuple<ObfuscationByteStringsSet, string, FSharpResult<Unit, ObfuscateScheduleError>>(item, file, gatherSensitiveByteStrings(CancellationToken.None, item.dvz, item.dwa, item.dwb, item.dwc, item.dwd, file));
        }

        internal static readonly GatherSensitiveStringsClosure Instance = new GatherSensitiveStringsClosure();
    }

    [Serializable]
    internal sealed class ObfuscateFileClosure : OptimizedClosures.FSharpFunc<int, string, ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>>>
    {
        /// <summary>
        /// The set and output folder used to write one masked copy of a file.
        /// </summary>
        public ObfuscationByteStringsSet set;

        public string outputFolder;

        [DebuggerNonUserCode]
        internal ObfuscateFileClosure(string outputFolder, ObfuscationByteStringsSet set)
        {
            this.outputFolder = outputFolder;
            this.set = set;
        }

        public override ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>> Invoke(int idx, string file)
        {
            // The name is formatted from "File", idx and ".xer". Path.GetFileName keeps only its
            // last path part before it is joined to outputFolder.
            string item = Path.Combine(outputFolder, Path.GetFileName(PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, int>("File%P().xer", new object[] { idx }, null))));

            return new ValueTuple<string, string, FSharpResult<Unit, ObfuscateScheduleError>>(file, item, obfuscateSchedule(CancellationToken.None, set.dvz, set.dwa, set.dwb, set.dwc, set.dwd, file, item));
        }
    }


        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType)]
        public sealed partial class ObfuscationByteStringsSet : IEquatable<ObfuscationByteStringsSet>,
            IStructuralEquatable
        {
            /// <summary>
            /// Backing fields of the five record fields. Each is a set of byte strings gathered
            /// from one kind of name in the schedules.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _calendarName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _taskCode;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _taskName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _wbsShortName;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ByteStringSet _wbsName;

            // The fields under their short generated names, as the other piece of the record reads them.
            internal ByteStringSet dvz => _calendarName;
            internal ByteStringSet dwa => _taskCode;
            internal ByteStringSet dwb => _taskName;
            internal ByteStringSet dwc => _wbsShortName;
            internal ByteStringSet dwd => _wbsName;

            /// <summary>Adds a scan's name fields to the five sets.</summary>
            internal void SetFields(CirFields<string> fields)
            {
                addAll(_calendarName, fields.calendarNames);
                addAll(_taskCode, fields.taskCodes);
                addAll(_taskName, fields.taskNames);
                addAll(_wbsShortName, fields.wbsShortNames);
                addAll(_wbsName, fields.wbsNames);
            }

            /// <summary>
            /// The Field indices 0 to 4 follow the constructor's parameter order, which is also the
            /// order that Equals checks.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public ByteStringSet calendarName
            {
                [DebuggerNonUserCode]
                get { return this._calendarName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public ByteStringSet taskCode
            {
                [DebuggerNonUserCode]
                get { return this._taskCode; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public ByteStringSet taskName
            {
                [DebuggerNonUserCode]
                get { return this._taskName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public ByteStringSet wbsShortName
            {
                [DebuggerNonUserCode]
                get { return this._wbsShortName; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public ByteStringSet wbsName
            {
                [DebuggerNonUserCode]
                get { return this._wbsName; }
            }

            /// <summary>
            /// Stores the given sets by reference, so Add, SetFields and EnterReadOnlyMode act on
            /// the same objects the caller passed in.
            /// </summary>
            [DynamicDependency(
                DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields |
                DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties,
                typeof(ObfuscationByteStringsSet))]
            public ObfuscationByteStringsSet(ByteStringSet calendarName, ByteStringSet taskCode,
                ByteStringSet taskName, ByteStringSet wbsShortName, ByteStringSet wbsName)
            {
                this._calendarName = calendarName;
                this._taskCode = taskCode;
                this._taskName = taskName;
                this._wbsShortName = wbsShortName;
                this._wbsName = wbsName;
            }

            /// <summary>
            /// Formats with F#'s %+A, which prints the record with its field names.
            /// </summary>
            public override string ToString()
            {
                return
                    ExtraTopLevelOperators.PrintFormatToString(
                        new PrintfFormat<FSharpFunc<ObfuscationByteStringsSet, string>,
                            Microsoft.FSharp.Core.Unit,
                            string, string, ObfuscationByteStringsSet>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Folds the five field hashes in reverse field order, wbsName first and calendarName
            /// last. Starting from num = 0, each step adds the field's hash to num shifted left 6
            /// plus num shifted right 2, then adds a fixed constant. Changing the order changes the
            /// value; equal sets still hash equally under the same comparer.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this == null) return 0;
                var num = 0;
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._wbsName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._wbsShortName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._taskName) +
                                   ((num << 6) + (num >> 2)));
                num =
                    -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._taskCode) +
                                   ((num << 6) + (num >> 2)));
                return -1640531527 +
                       (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, this._calendarName) + ((num << 6) + (num >> 2)));
            }

            public sealed override int GetHashCode()
            {
                // Uses F#'s generic equality comparer, matching the default Equals.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }

  /// <summary>
  /// Merges all sets into sets[0] and returns it, changing sets[0] in place. Below 4 sets or with
  /// one CPU, it adds each later set in turn. Otherwise it splits at Length / 2, merges the halves
  /// on two tasks with CPU shares (numCpus + 1) / 2 and numCpus / 2, then adds the upper result
  /// into the lower. Example: 10 sets and 7 CPUs split into 5 and 5, with shares 4 and 3.
  /// </summary>
  public static ObfuscationByteStringsSet merge(ObfuscationByteStringsSet[] sets, int numCpus) {
    // A numCpus of 0 or less is not 1, so splitting then goes on by size alone until a part holds
    // fewer than 4 sets. An empty array throws on sets[0].
    if (numCpus == 1 || sets.Length < 4) {
      for (var i = 1; i < sets.Length; i++) sets[0].Add(sets[i]);
      return sets[0];
    } else {
      var half = sets.Length / 2;
      // sets[..half] and sets[half..] are range copies, so the two tasks work on separate arrays
      // holding separate set objects.
      var task0 = Task.Run(() => merge(sets[..half], (numCpus + 1) / 2));
      var task1 = Task.Run(() => merge(sets[half..], numCpus / 2));
      // Both tasks are started before either Result blocks, so the two halves run side by side.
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
      // This is PLINQ without AsOrdered, so results, and with them the first block of log lines,
      // can come in any order. Each tuple carries its own path for the log.
      var obfuscateOutputs = files.AsParallel().Select(file => {
	var res = ObfuscationByteStringsSet.Create();
	// Each file gets its own randomly named scratch path inside the output folder, so parallel
	// scans do not write to one file.
	var tempPath = outputFolder + Path.DirectorySeparatorChar + Path.GetRandomFileName();
	// A predicate that accepts every string, passed as the third argument of scanCirFields.
	bool TrueFn(string _) => true;
	var r = XerObfuscator.scanCirFields(file, tempPath, TrueFn,
	  fields => {
	    switch (fields) {
	      case ParseResult<string>.Failure e: return FSharpResult<Unit, ObfuscateScheduleError>.NewError(e.item);
	      case ParseResult<string>.Success s:
		res.SetFields(s.item);
		return FSharpResult<Unit, ObfuscateScheduleError>.NewOk(null);
	    }

	    // Reached only for a ParseResult case other than Failure and Success.
	    throw new ArgumentOutOfRangeException(nameof(fields));
	  });
	// Removes the scratch file once the scan returns. File.Delete does not throw when the file is
	// absent.
	File.Delete(tempPath);
	return (res, file, r);
      });
      // ToArray forces the parallel query, so all scanning happens here. An exception from a scan
      // surfaces here and ends in the catch below.
      var obfuscateResults = obfuscateOutputs.ToArray();
      sw0.Restart();
      // Counts failed files over both passes. The first pass alone decides whether the second one
      // runs.
      int errorCount = 0;
      var log = new List<string>();
      for (var i = 0; i < obfuscateResults.Length; i++) {
	var (_, path, r) = obfuscateResults[i];
	var arr = log;
	string line;
	if (r.IsError) {
	  errorCount++;
	  // Arms are tried top to bottom, each naming the error case and the file. An error case that
	  // none of them names falls to the last, generic line.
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
      // Any failed scan skips merging and writing entirely. For example, 3 files with 1 failed
      // scan return 1 and produce no output files, only the scan log.
      if (errorCount <= 0) {
	// A blank line separates the scan block from the writing block in the log.
	log.Add("");
	var sets = new ObfuscationByteStringsSet[obfuscateResults.Length];
	for (var i = 0; i < sets.Length; i++) sets[i] = obfuscateResults[i].Item1;
	// Merges on one fewer than the processor count, so 8 processors give 7. A single processor
	// gives 0, which merge handles by size alone.
	var mergedSet = merge(sets, Environment.ProcessorCount - 1);
	sw0.Restart();
	// Switched before the parallel pass below reads the merged set from many threads.
	mergedSet.EnterReadOnlyMode();
	// ordered keeps the order of files, so outputIndex is each file's position. Example: Plan.xer
	// at position 3 is written as Plan-0003.xer in outputFolder. D4 pads to at least four digits,
	// so position 12345 gives Plan-12345.xer, and same-named inputs from different folders still
	// differ by index.
	var obfuscations = ParallelSeq.ordered(files).Select((file, outputIndex) => {
	  var outputPath = outputFolder + Path.DirectorySeparatorChar +
	    string.Format(
	      "{0}-{1:D4}.xer", Path.GetFileNameWithoutExtension(file),
	      outputIndex);
	  // Each file is written with the merged sets gathered from every file, not only its own.
	  var r = XerObfuscator.obfuscateSchedule(CancellationToken.None, mergedSet.calendarName, mergedSet.taskCode, mergedSet.taskName, mergedSet.wbsShortName, mergedSet.wbsName, file, outputPath);
	  return (file, outputPath, r);
	}).ToArray();
	// The ordered results make this block of log lines follow the order of files.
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
      // Written whether or not the second pass ran; File.WriteAllLines replaces an existing log.
      File.WriteAllLines(Path.Combine(outputFolder, "obfuscation-log.txt"), log);
      // 0 means every file was scanned and written without error.
      return errorCount;
    }
    catch (Exception) {
      // Any exception counts every file as failed, and the log write is skipped when the throw
      // came before it. With no files, merge throws on the empty array, so this returns 0.
      return files.Length;
    }
  }


        /// <summary>
        /// Runs the anonymizing pass on a thread-pool thread so the UI thread stays free. The
        /// tuple's first item comes back as the output folder and the second as the count of failed
        /// files; onObfuscateDatasetCompleted reads them that way.
        /// </summary>
        internal static Task<Tuple<string, int>> dsq(
              string[] files
            , string outputDir
            , Unit unitVar0) => Task.Run<Tuple<string, int>>(new ObfuscateFilesWork(files, outputDir).Invoke);

        /// <summary>
        /// Starts the anonymizing run from the dialog. It makes the output folder next to the first
        /// file, then returns the model with a status message set and a command that runs dsq off
        /// the UI thread. It expects at least one file, since files[0] is read both here and in the
        /// catch.
        /// </summary>
        internal static Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> dss(
              OpenProjectModel model
            , string[] files
            , Unit unitVar)
        {
            Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> result;
            try
            {
                // All outputs go to one folder beside the first file, even when the files come
                // from different folders.
                string outputDir = Path.Combine(Path.GetDirectoryName(files[0]), "SDA Obfuscated Files");
                // CreateDirectory succeeds when the folder already exists. A failure to create or
                // reach it falls to the catch.
                DirectoryInfo directoryInfo = Directory.CreateDirectory(outputDir);
                FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>> command = OfAsync.either<Unit, Tuple<string, int>, Msg>(
                      FuncConvert.FromFunc<Unit, FSharpAsync<Tuple<string, int>>>((_) => FSharpAsync.AwaitTask(dsq(files, outputDir, null)))
                    , null
                    , FuncConvert.FromFunc<Tuple<string, int>, Msg>((completed) => Msg.NewObfuscateDatasetCompleted(completed.Item1, completed.Item2))
                    , FuncConvert.FromFunc<Exception, Msg>((error) => Msg.NewExternal(ExternalMsg.NewErrorOccurred(error))));
                string message = $"Obfuscating {files.Length} file(s) to folder \"{outputDir}\"...";
                // Copies every model field in constructor order, replacing only the status
                // message, the twelfth argument. A field added to OpenProjectModel must be added
                // here too.
                result = new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(
                      new OpenProjectModel(model.database, model.rootNodes, model.inactiveNodes, model.nextNodeId, model.alignActivities, model.storageErrors, model.dataErrors, model.hasNameBeenEdited, model.analysisSetName, model.isBusy, model.isQuickLoadRequested, FSharpOption<string>.Some(message), model.nodeStats, model.storedDatasets, model.selectedStoredDatasetIdx, model.storedDatasetsListBoxController, model.storedDatasetsSearchProvider, model.loadedDataset, model.unalignedActivitiesItems, model.rdaConversionItems, model.exportXerCatalogVM, model.xerCatalogEncodingIdx, model.scheduleMergeVM, model.scheduleMergeEncodingIdx, model.encodingIdx, model.defaultEncodingIdx)
                    , command);
            }
            catch (Exception)
            {
                showMessage("Could not access or create the obfuscation output folder in the parent folder of .xer file \"" + files[0] + "\".");
                // The model comes back unchanged with an empty command list, so no work starts.
                result = new Tuple<OpenProjectModel, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return result;
        }


  /// <summary>
  /// Wraps dsq as an F# async for an Elmish command, built from the captured file list and output
  /// folder. The unit argument is passed through to dsq.
  /// </summary>
  [Serializable]
  internal sealed class StartObfuscation : FSharpFunc<Unit, FSharpAsync<Tuple<string, int>>>
  {
    public string[] files;
    public string outputDir;
    [DebuggerNonUserCode]
    internal StartObfuscation(string[] files, string outputDir)
    {
      this.files = files;
      this.outputDir = outputDir;
    }
    public override FSharpAsync<Tuple<string, int>> Invoke(Unit x)
    {
      return FSharpAsync.AwaitTask(dsq(files, outputDir, x));
    }
  }

  [Serializable]
  internal sealed class ObfuscationErrorMsg : FSharpFunc<Exception, Msg>
  {
    [DebuggerNonUserCode]
    internal ObfuscationErrorMsg()
    {
    }
    /// <summary>
    /// Maps a failed run to the same external ErrorOccurred message that the error handler in dss
    /// builds.
    /// </summary>
    public override Msg Invoke(Exception exn)
    {
      return Msg.NewExternal(ExternalMsg.NewErrorOccurred(exn));
    }
    internal static readonly ObfuscationErrorMsg Instance = new ObfuscationErrorMsg();
  }

  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [CompilerGenerated]
  [CompilationMapping(SourceConstructFlags.Closure)]
  internal sealed class ObfuscateFilesWork
  {
    public string[] files;
    public string outputDir;
    public ObfuscateFilesWork(string[] files, string outputDir)
    {
      this.files = files;
      this.outputDir = outputDir;
    }
    internal Tuple<string, int> Invoke()
    {
      return new Tuple<string, int>(outputDir, obfuscateFiles(outputDir, files));
    }
  }

  [Serializable]
  internal sealed class ObfuscationCompletedMsg : FSharpFunc<Tuple<string, int>, Msg>
  {
    [DebuggerNonUserCode]
    internal ObfuscationCompletedMsg()
    {
    }
    public override Msg Invoke(Tuple<string, int> tupledArg)
    {
      // Unpacks the (folder, count) pair into the completion message, the same mapping that the
      // success handler in dss makes.
      return Msg.NewObfuscateDatasetCompleted(tupledArg.Item1, tupledArg.Item2);
    }
    internal static readonly ObfuscationCompletedMsg Instance = new ObfuscationCompletedMsg();
  }


    }
}
