/*
 * Runs the delay analysis from the command line without opening a window. run parses the arguments
 * into a ParsedArgs case and checks the licence. In a new temporary working folder it then creates
 * the SQLite databases, reads the .xer files into numbered snapshots, and fixes and checks the
 * output workbook path. Last it loads and analyses the dataset, exports the report and prints a
 * short summary. The checks throw HeadlessFailure with an ExitCode and a message, which run turns
 * into the process exit code; the working folder is deleted and the app manager closed on the way
 * out. The load, analysis and export calls are each held by a small class whose Invoke makes the
 * call.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Serilog;

namespace Da
{
    /// <summary>
    /// Headless mode: `--analyze` reads the given .xer schedules, runs the analysis and writes the report workbook from the command line
    /// </summary>
    public static class Headless
    {
        // ------ command-line arguments

        /// <summary>
        /// True when arg matches any of names, ignoring case
        /// </summary>
        internal static bool isFlag (string arg, FSharpList<string> names)
        {
            // Example: arg "--ANALYZE" against the list ["--analyze"] is true, since the
            // comparison is ordinal but ignores case; an empty names list always gives false.
            return ListModule.Exists (FSharpFunc<string, bool>.FromConverter (name => string.Equals (arg, name, StringComparison.OrdinalIgnoreCase)), names);
        }

        /// <summary>
        /// One list of help spellings is tested in parseArgs, parseRunArgs and isHeadless, so a
        /// help flag is recognised both as the command and anywhere after --analyze.
        /// </summary>
        internal static FSharpList<string> helpFlags => StartupCode.Headless.HelpFlags;

        /// <summary>
        /// Turns the raw arguments into one of three outcomes: Help, Invalid with a message for
        /// stderr, or Run with the parsed Options. Only the first argument is the command;
        /// everything after --analyze goes to parseRunArgs, starting with no paths and no output
        /// path.
        /// </summary>
        internal static ParsedArgs parseArgs (string[] args)
        {
            FSharpList<string> argList = ListModule.OfArray (args);

            if (argList.IsEmpty)
            {
                // isHeadless returns false for an empty array, so this case is reached only when
                // run is given one anyway.
                return ParsedArgs.NewInvalid ("no command was specified");
            }

            string command = argList.Head;

            if (isFlag (command, helpFlags))
            {
                return ParsedArgs.Help;
            }

            if (isFlag (command, FSharpList<string>.Cons ("--analyze", FSharpList<string>.Empty)))
            {
                return parseRunArgs (argList.Tail, FSharpList<string>.Empty, FSharpValueOption<string>.ValueNone);
            }

            // Example: "--analyse" gives Invalid with the text "unknown command '--analyse'".
            return ParsedArgs.NewInvalid (string.Concat ("unknown command '", command, "'"));
        }

        /// <summary>
        /// Consumes the arguments after the command one at a time, carrying the paths found so far
        /// and the --out value through the loop. Paths are pushed on the front of the list, so the
        /// list is reversed before returning. Example: a.xer -o r.xlsx b.xer ends the loop with
        /// paths [b.xer; a.xer] and outputPath r.xlsx, and returns Run with [a.xer; b.xer].
        /// </summary>
        internal static ParsedArgs parseRunArgs (FSharpList<string> remaining, FSharpList<string> xerPaths, FSharpValueOption<string> outputPath)
        {
            while (!remaining.IsEmpty)
            {
                string arg = remaining.Head;

                // A help flag anywhere wins over everything seen before it, including an --out
                // already taken.
                if (isFlag (arg, helpFlags))
                {
                    return ParsedArgs.Help;
                }

                if (isFlag (arg, FSharpList<string>.Cons ("--out", FSharpList<string>.Cons ("-o", FSharpList<string>.Empty))))
                {
                    FSharpList<string> rest = remaining.Tail;

                    // The value must exist, be non-blank and not start with a dash, so "--out
                    // --help" or a trailing "--out" is reported rather than taken as a file name;
                    // a path that really begins with a dash can't be given here.
                    if (rest.IsEmpty || string.IsNullOrWhiteSpace (rest.Head) || rest.Head.StartsWith ("-"))
                    {
                        return ParsedArgs.NewInvalid ("--out requires a file path");
                    }

                    // Checked after the value test, so "--out a.xlsx --out" with nothing after the
                    // second flag reports the missing path, not the repeat.
                    if (outputPath.IsSome)
                    {
                        return ParsedArgs.NewInvalid ("--out was specified more than once");
                    }

                    outputPath = FSharpValueOption<string>.NewValueSome (rest.Head);
                    // Skips both the flag and its value before the next pass.
                    remaining  = rest.Tail;
                    continue;
                }

                // Any other dash argument, including a lone "-", is rejected; paths are not
                // checked for existence here but later in readSnapshots.
                if (arg.StartsWith ("-"))
                {
                    return ParsedArgs.NewInvalid (string.Concat ("unknown option '", arg, "'"));
                }

                xerPaths  = FSharpList<string>.Cons (arg, xerPaths);
                remaining = remaining.Tail;
            }

            // Reached for example by "--analyze --out r.xlsx" with no schedule.
            if (xerPaths.IsEmpty)
            {
                return ParsedArgs.NewInvalid ("no .xer files were specified");
            }

            return ParsedArgs.NewRun (new Options (ListModule.Reverse (xerPaths), outputPath));
        }

        /// <summary>
        /// Decides from the first argument alone: true for --analyze or a help flag, false for an
        /// empty array or anything else. A first argument such as "--analyse" therefore makes this
        /// return false instead of leading to parseArgs' unknown-command error.
        /// </summary>
        public static bool isHeadless (string[] args)
        {
            if (args.Length > 0)
            {
                if (isFlag (args[0], FSharpList<string>.Cons ("--analyze", FSharpList<string>.Empty)))
                {
                    return true;
                }
                return isFlag (args[0], helpFlags);
            }
            return false;
        }

        // ------ schedules

        internal static FSharpList<Tuple<string, Types.ProjectInfoSDA>> projectsOf (string path, FSharpResult<XerFileProjects, XerParser.ParseProjectInfosError> matchValue)
        {
            // Reads ResultValue without looking at the tag, so the caller passes only Ok results;
            // readSnapshots checks the tag first.
            XerFileProjects xerProjects = matchValue.ResultValue;

            // A file without projects stops the whole run as an input error; it isn't skipped.
            if (xerProjects.normalProjects.Length == 0)
            {
                throw new HeadlessFailure (ExitCode.InputError, string.Concat ("No projects were found in ", path));
            }

            // Every project is checked before any is converted, so a missing data date stops the
            // run naming the first such project by id, name and file. The data date is what
            // snapshots are later grouped and sorted by.
            foreach (ProjectInfo project in xerProjects.normalProjects)
            {
                if (!project.DataDate.IsSome)
                {
                    throw new HeadlessFailure (ExitCode.InputError, $"[{project.ProjectId}] {project.ProjectName} in {path} is missing a data date");
                }
            }

            // Each project is paired with the path it came from; readSnapshots uses that path to
            // number the files and to name them in duplicate messages.
            Tuple<string, Types.ProjectInfoSDA>[] projects = Array.ConvertAll (xerProjects.normalProjects,
                                                                               project => new Tuple<string, Types.ProjectInfoSDA> (path, Helpers.convertToProjectInfoSDA (xerProjects, project)));

            return ListModule.OfArray (projects);
        }

        /// <summary>
        /// Expands the paths to full paths, drops repeats, reads every project of every file and
        /// turns them into numbered snapshots. Files are read in the order given and their projects
        /// keep that order, so snapshot positions follow the command line.
        /// </summary>
        internal static ScheduleCaching.SnapshotToLoad[] readSnapshots (FSharpList<string> xerPaths)
        {
            // Every file is parsed with the application's default entry from the encodings table;
            // nothing on the command line chooses another.
            FSharpValueOption<Encoding> encoding = FSharpValueOption<Encoding>.NewValueSome (Types.encodings[DatasetManagement.appDefaultEncodingIdx].encoding);

            // Repeats are compared after GetFullPath and upper-casing, so ".\a.xer" and "A.XER" in
            // the current folder count once; the first spelling given is the one kept.
            FSharpList<string> uniquePaths = ListModule.DistinctBy (FSharpFunc<string, string>.FromConverter (path => path.ToUpperInvariant ()),
                                                                    ListModule.Map (FSharpFunc<string, string>.FromConverter (path => Path.GetFullPath (path)), xerPaths));

            FSharpList<Tuple<string, Types.ProjectInfoSDA>> projects = ListModule.Collect (
                FSharpFunc<string, FSharpList<Tuple<string, Types.ProjectInfoSDA>>>.FromConverter (path =>
                {
                    // Existence is checked before parsing so a missing file gets its own message
                    // and exit code 3.
                    if (!File.Exists (path))
                    {
                        throw new HeadlessFailure (ExitCode.InputError, string.Concat ("File not found: ", path));
                    }

                    FSharpResult<XerFileProjects, XerParser.ParseProjectInfosError> result = XerParser.ParseProjectInfos (encoding, path);

                    // Tag 0 is Ok. An Unknown error carries an exception whose message is shown;
                    // any other parse error is reported as a missing file.
                    if (result.Tag != 0)
                    {
                        if (result.ErrorValue is XerParser.ParseProjectInfosError.Unknown unknown)
                        {
                            throw new HeadlessFailure (ExitCode.InputError, string.Concat ("Couldn't read ", path, ": ", unknown.Item.Message));
                        }
                        throw new HeadlessFailure (ExitCode.InputError, string.Concat ("File not found: ", path));
                    }

                    return projectsOf (path, result);
                }),
                uniquePaths);

            // projectsOf throws for a file with no projects, so the list holds at least one
            // project here and fewer than two means exactly one, as the message says. Two projects
            // from a single file are enough.
            if (projects.Length < 2)
            {
                throw new HeadlessFailure (ExitCode.InputError, "At least two schedules with different data dates are required, but only one project was found");
            }

            // Groups the projects by data date and keeps groups of more than one. Dates are
            // compared as whole DateTime values, so two projects on the same day at different
            // times are not duplicates.
            FSharpList<Tuple<DateTime, FSharpList<Tuple<string, Types.ProjectInfoSDA>>>> duplicates = ListModule.Filter (
                FSharpFunc<Tuple<DateTime, FSharpList<Tuple<string, Types.ProjectInfoSDA>>>, bool>.FromConverter (group => group.Item2.Length > 1),
                ListModule.GroupBy (FSharpFunc<Tuple<string, Types.ProjectInfoSDA>, DateTime>.FromConverter (project => project.Item2.DataDate), projects));

            if (!duplicates.IsEmpty)
            {
                // Each clash becomes its date in dd-MMM-yy form followed by its projects as "[id]
                // name (file)", and the groups are joined with "; ", so one message lists every
                // clash at once.
                FSharpList<string> descriptions = ListModule.Map (
                    FSharpFunc<Tuple<DateTime, FSharpList<Tuple<string, Types.ProjectInfoSDA>>>, string>.FromConverter (group =>
                    {
                        FSharpList<string> names = ListModule.Map (
                            FSharpFunc<Tuple<string, Types.ProjectInfoSDA>, string>.FromConverter (project =>
                                $"[{project.Item2.ProjectId}] {project.Item2.ProjectName} ({Path.GetFileName (project.Item1)})"),
                            group.Item2);

                        return string.Concat (group.Item1.ToString ("dd-MMM-yy"), ": ", string.Join (", ", names));
                    }),
                    duplicates);

                throw new HeadlessFailure (ExitCode.InputError, string.Concat ("Each schedule must have a different data date. Duplicates: ", string.Join ("; ", descriptions)));
            }

            // Distinct keeps first-appearance order, so the first file read is numbered 0, the
            // next new file 1, and so on.
            FSharpList<string> xerIds = ListModule.Distinct (ListModule.Map (FSharpFunc<Tuple<string, Types.ProjectInfoSDA>, string>.FromConverter (project => project.Item1), projects));

            // Each snapshot gets the index of its file in xerIds and its own position among all
            // projects. Example: a.xer holding two projects and b.xer holding one give file
            // indexes 0, 0, 1 and positions 0, 1, 2.
            return ArrayModule.OfList (ListModule.MapIndexed (
                FuncConvert.FromFunc<int, Tuple<string, Types.ProjectInfoSDA>, ScheduleCaching.SnapshotToLoad> ((idx, project) =>
                    new ScheduleCaching.SnapshotToLoad (ListModule.FindIndex (FSharpFunc<string, bool>.FromConverter (y => string.Equals (project.Item1, y)), xerIds),
                                                       idx, project.Item2, true)),
                projects));
        }

        // ------ output

        internal static string getDefaultOutputPath (ScheduleCaching.SnapshotToLoad[] snapshots)
        {
            // Names the default workbook after the earliest and latest schedules by data date, not
            // by command-line order, and places it in the earliest schedule's folder. Needs at
            // least one snapshot; readSnapshots returns at least two.
            ScheduleCaching.SnapshotToLoad[] sorted = ArrayModule.SortBy (
                FSharpFunc<ScheduleCaching.SnapshotToLoad, DateTime>.FromConverter (s => s.projectInfo.DataDate), snapshots);

            string firstPath = sorted[0].projectInfo.ContainingFile;
            string firstName = Path.GetFileNameWithoutExtension (firstPath);
            string lastName  = Path.GetFileNameWithoutExtension (sorted[sorted.Length - 1].projectInfo.ContainingFile);

            // Example: the earliest from Update01.xer and the latest from Update05.xer give
            // "Update01 to Update05"; when both come from the same file its name is used once.
            string baseName = string.Equals (firstName, lastName) ? firstName : firstName + " to " + lastName;

            // Each character that can't appear in a file name is replaced by '_' in turn, so a
            // name holding such characters still gives a usable path.
            string fileName = ArrayModule.Fold (FuncConvert.FromFunc<string, char, string> ((name, c) => name.Replace (c, '_')), baseName, Path.GetInvalidFileNameChars ());

            // The default always ends in .xlsm, so resolveOutputPath writes it with macros.
            return Path.Combine (Path.GetDirectoryName (firstPath), fileName + ".xlsm");
        }

        /// <summary>
        /// Lets the run fail before the analysis rather than after it: an existing file is opened
        /// read-write with no sharing and closed at once, which fails if another program holds it.
        /// A file that doesn't exist yet isn't tested, and the file is not changed on success.
        /// </summary>
        internal static void checkWritable (string path)
        {
            if (File.Exists (path))
            {
                try
                {
                    new FileStream (path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose ();
                }
                catch (IOException)
                {
                    // Any IOException, not only a sharing violation, is reported with the
                    // open-in-another-program message.
                    throw new HeadlessFailure (ExitCode.ExportFailed,
                                               string.Concat ("Couldn't write ", path, ": the file is open in another program (close it in Excel and try again)"));
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new HeadlessFailure (ExitCode.ExportFailed, string.Concat ("Couldn't write ", path, ": ", ex.Message));
                }
            }
        }

        /// <summary>
        /// Returns the full output path and whether macros are enabled. An explicit --out is made
        /// absolute against the current folder; otherwise the default name is built from the
        /// snapshots, so this runs after readSnapshots.
        /// </summary>
        internal static Tuple<string, bool> resolveOutputPath (ScheduleCaching.SnapshotToLoad[] snapshots, FSharpValueOption<string> outputPath)
        {
            string path = outputPath.IsSome ? Path.GetFullPath (outputPath.Value) : getDefaultOutputPath (snapshots);

            // Lower-cased so "Report.XLSX" is accepted. Any other extension, or none, is an
            // argument error with exit code 1, even though it is only found after the schedules
            // are read.
            string extension = Path.GetExtension (path).ToLowerInvariant ();
            bool enableMacros;

            if (string.Equals (extension, ".xlsm"))
            {
                enableMacros = true;
            }
            else if (string.Equals (extension, ".xlsx"))
            {
                enableMacros = false;
            }
            else
            {
                throw new HeadlessFailure (ExitCode.InvalidArguments, string.Concat ("The output file must end in .xlsm or .xlsx: ", path));
            }

            try
            {
                // Creates any missing folders on the way to the file; a folder that already exists
                // is left as it is.
                Directory.CreateDirectory (Path.GetDirectoryName (path));
            }
            catch (Exception ex)
            {
                throw new HeadlessFailure (ExitCode.ExportFailed, string.Concat ("Couldn't create the output folder for ", path, ": ", ex.Message));
            }

            checkWritable (path);
            return new Tuple<string, bool> (path, enableMacros);
        }

        /// <summary>
        /// Best-effort removal of the working folder, called from run's finally block; it never
        /// throws, so it can't replace the run's own result or exit code.
        /// </summary>
        internal static void tryDeleteDirectory (string path)
        {
            // Pooled SQLite connections can keep the database files in the folder open; clearing
            // the pools first lets the recursive delete remove them.
            SqliteConnection.ClearAllPools ();

            try
            {
                if (Directory.Exists (path))
                {
                    Directory.Delete (path, true);
                }
            }
            catch (Exception ex)
            {
                // Only the exception's type name is logged, and the folder is left in the temp
                // directory.
                Log.Warning ("could not delete the headless working directory: {exceptionType}", ex.GetType ().Name);
            }
        }

        // ------ run

        internal const string appName = "Belrovel Delay Analyzer";

        internal const string appVersion = "0.86.0 [BETA]";

        /// <summary>
        /// Printed to stdout for help and to stderr after an argument error; the exit codes it
        /// lists match the ExitCode values.
        /// </summary>
        internal static string usage =>
            string.Join (Environment.NewLine,
                         "Usage: Da.App --analyze <schedule.xer> <schedule.xer>... [--out <report.xlsm|report.xlsx>]",
                         "       Da.App --help",
                         "",
                         "Reads the .xer files (at least two projects with different data dates), analyses the delay",
                         "between the updates and writes the report workbook.",
                         "",
                         "  --out, -o       the workbook to write: .xlsm (with macros) or .xlsx. By default",
                         "                  \"<earliest> to <latest>.xlsm\" beside the earliest schedule.",
                         "  --help, -h, /?  prints this help.",
                         "",
                         "Exit codes: 0 success, 1 invalid arguments, 2 no valid licence, 3 input error,",
                         "4 analysis failed, 5 export failed, 6 unexpected error, 7 settings error.");

        /// <summary>
        /// A WinExe starts without a console; the parent's is attached so the output shows there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport ("kernel32.dll")]
        static extern bool AttachConsole (int processId);

        /// <summary>
        /// The licence check without a window: the stored licence is read (an expired subscription
        /// renewed) and a flex licence verified online. Without a valid licence the run ends here.
        /// </summary>
        internal static void checkLicense (global::Framework.Core.BelrovelFolders folders)
        {
            // The async licence calls are blocked on with GetAwaiter().GetResult(), which rethrows
            // their exceptions directly rather than inside an AggregateException.
            global::Framework.Core.LicenseLoader loader = new global::Framework.Core.LicenseLoader (KeyLibrary.Products.SDA, appName, folders,
                                                                                                new global::Framework.Core.BelrovelLicenseService (),
                                                                                                new global::Framework.Core.FlexVerifier ());
            // Renewal starts from what Load read; ActiveKey is null when no usable licence
            // results.
            global::Framework.Core.LicenseState state = loader.RenewIfExpiredAsync (loader.Load (Log.Logger), Log.Logger, CancellationToken.None).GetAwaiter ().GetResult ();

            if (state.ActiveKey == null)
            {
                throw new HeadlessFailure (ExitCode.LicenseInvalid,
                                           $"No valid licence ({state.Status}): start {appName} without arguments to install or renew one");
            }

            global::Framework.Core.FlexCheck check = loader.VerifyFlexAsync (state, global::Framework.Core.MachineIdentity.LoadOrCreate (folders), CancellationToken.None)
                                                           .GetAwaiter ().GetResult ().Check;

            // NotFlex means there is nothing to verify and Verified means the check passed; any
            // other result stops the run with exit code 2.
            if (check != global::Framework.Core.FlexCheck.NotFlex && check != global::Framework.Core.FlexCheck.Verified)
            {
                throw new HeadlessFailure (ExitCode.LicenseInvalid, $"The licence couldn't be verified online ({check})");
            }
        }

        /// <summary>
        /// Load, analysis (timed) and report of the snapshots, as the window runs them for a new
        /// dataset, with the default analysis settings: towards the project finish, remaining
        /// durations decreasing only (capped to working time), no near-critical threshold.
        /// </summary>
        internal static Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Report.Core.ReportData, RunStats> analyze (
            Types.ApplicationContext appCtx, Da.Arrows.Core.IBasicAnalyzer basicAnalyzer, Guid datasetId, ScheduleCaching.SnapshotToLoad[] snapshots)
        {
            // Loading runs on this thread with no cancellation; an error lists one line per failed
            // project.
            FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo> loaded = new DatasetLoad (snapshots, appCtx, CancellationToken.None).Invoke ();

            if (loaded.IsError)
            {
                // Each line reads "[id] name (file): reason", with ": detail" appended only when
                // the description's second part is not empty.
                string[] problems = Array.ConvertAll (loaded.ErrorValue.problemsByProject, problem =>
                {
                    Tuple<string, string> description = DatasetManagement.describeLoadFailure (problem.Item2);
                    string detail = string.IsNullOrEmpty (description.Item2) ? "" : ": " + description.Item2;
                    return $"[{problem.Item1.projectInfo.ProjectId}] {problem.Item1.projectInfo.ProjectName} ({Path.GetFileName (problem.Item1.projectInfo.ContainingFile)}): {description.Item1}{detail}";
                });
                throw new HeadlessFailure (ExitCode.InputError, string.Concat ("Couldn't load the schedules:", Environment.NewLine, string.Join (Environment.NewLine, problems)));
            }

            Simulation.SimulationParameters simParams = new Simulation.SimulationParameters (Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish, 0,
                                                                                             ActivityProgressMode.DecreasesOnlyCappedToWorkingTime, false, false);
            // Only the analysis call is timed; loading and report compilation fall outside
            // AnalysisMs.
            System.Diagnostics.Stopwatch analysisTime = System.Diagnostics.Stopwatch.StartNew ();
            // A new SuperListBoxController is created for this run only, and progress reports go
            // to SilentProgress.
            var analysis = new AnalysisRun (basicAnalyzer, appCtx, CancellationToken.None, loaded.ResultValue, simParams, new Controls.SuperListBoxController (), new SilentProgress ()).Invoke ();
            analysisTime.Stop ();

            if (analysis.IsError)
            {
                throw new HeadlessFailure (ExitCode.AnalysisFailed, string.Concat ("The analysis failed: ", analysis.ErrorValue.Message));
            }
            // Even with CancellationToken.None, a result other than Complete is still handled and
            // reported as a cancelled analysis, exit code 4.
            if (!(analysis.ResultValue is Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>.Complete complete))
            {
                throw new HeadlessFailure (ExitCode.AnalysisFailed, "The analysis was cancelled");
            }

            Da.Arrows.Core.PartitionedDataset partitioned = complete.Item.Item1;
            // The report is compiled from the analysis' inputs/outputs cache and partitioned
            // dataset, with an empty int array and no existing view model.
            Da.Report.Core.ReportData reportData = Da.Report.Core.compileReport (appCtx.database, complete.Item.Item2, datasetId, Array.Empty<int> (), snapshots.Length,
                                                                                 FSharpValueOption<Da.Report.Core.ReportDataVM>.ValueNone, partitioned);
            // ExportMs stays null here; run fills it in after the export.
            RunStats stats = new RunStats
            {
                XerFiles      = ArrayModule.Distinct (Array.ConvertAll (snapshots, s => s.xerNodeId)).Length,
                Projects      = snapshots.Length,
                Activities    = partitioned.unified.schedule.network.numActivities,
                Relationships = partitioned.unified.schedule.network.numRelationships,
                Periods       = reportData.periods.rawArrayUnsafe.Length,
                AnalysisMs    = analysisTime.ElapsedMilliseconds
            };
            // The first three items feed exportReport; the fourth holds the statistics run prints.
            return new Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Report.Core.ReportData, RunStats> (partitioned, complete.Item.Item2, reportData, stats);
        }

        /// <summary>
        /// The context of the steps, without a window. Its constructor names the WPF Window type,
        /// so it stands in a function of its own.
        /// </summary>
        internal static Types.ApplicationContext createContext (global::Framework.AppManager appManager, string dataDir, Types.DatabaseMetadata database)
        {
            // No window is passed; the second constructor argument is null.
            return new Types.ApplicationContext (appManager, null, dataDir, database);
        }

        /// <summary>
        /// The export (timed) names the WPF Dispatcher and DpiScale, so it stands in a function of its
        /// own and no step before it loads a WPF type. Without a window the text is measured at 96
        /// dpi and the dispatcher is this thread's. Returns the export's milliseconds.
        /// </summary>
        internal static long exportReport (string outputPath, bool enableMacros, Types.ApplicationContext appCtx, Guid datasetId,
                                           Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Report.Core.ReportData, RunStats> analysis)
        {
            // Only the export call is timed.
            System.Diagnostics.Stopwatch exportTime = System.Diagnostics.Stopwatch.StartNew ();
            // Writes one consolidated workbook at outputPath, with near-critical display off, in
            // line with the analysis settings used.
            var result = new ReportExport (outputPath, enableMacros, appCtx, CancellationToken.None, datasetId, analysis.Item1, analysis.Item2, analysis.Item3,
                                           Dispatcher.CurrentDispatcher, new DpiScale (1.0, 1.0), false).Invoke ();
            exportTime.Stop ();

            if (result.IsError)
            {
                throw new HeadlessFailure (ExitCode.ExportFailed, string.Concat ("Couldn't export the report: ", result.ErrorValue.Message));
            }
            if (!(result.ResultValue is Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>>.Complete complete))
            {
                throw new HeadlessFailure (ExitCode.ExportFailed, "The export was cancelled");
            }
            // Some means the export ran but couldn't write; the error's case tag indexes reasons,
            // so tag 0 gives the first message and tag 2 "the file is open in another program".
            if (complete.Item.IsSome)
            {
                string[] reasons = { "the folder couldn't be created", "the folder couldn't be scanned", "the file is open in another program", "the save failed",
                                     "a workbook with macros must end in .xlsm", "a workbook without macros must end in .xlsx", "unknown error" };
                throw new HeadlessFailure (ExitCode.ExportFailed, string.Concat ("Couldn't write ", outputPath, ": ", reasons[complete.Item.Value.Tag]));
            }
            return exportTime.ElapsedMilliseconds;
        }

        /// <summary>
        /// The command line (isHeadless chose it): the arguments, the licence check, then in a working
        /// folder of its own (removed at the end) the schedules, the output path, the load, the
        /// analysis, the report and its export. A HeadlessFailure gives its exit code, anything else
        /// UnexpectedError; the log session is closed on the way out.
        /// </summary>
        public static int run (string[] args)
        {
            // The console is attached only on Windows, where the kernel32 call exists; -1 asks for
            // the parent process's console.
            if (OperatingSystem.IsWindows ())
            {
                AttachConsole (-1);
            }

            ParsedArgs parsed = parseArgs (args);

            // Help is printed before the licence check, so it works without a licence.
            if (parsed.IsHelp)
            {
                Console.Out.WriteLine (usage);
                return (int)ExitCode.Success;
            }
            // The reason, a blank line and the usage go to stderr with exit code 1.
            if (parsed is ParsedArgs.Invalid invalid)
            {
                Console.Error.WriteLine (invalid.Item);
                Console.Error.WriteLine ();
                Console.Error.WriteLine (usage);
                return (int)ExitCode.InvalidArguments;
            }

            // Neither Help nor Invalid, so Run is the only case left and the cast holds.
            Options options = ((ParsedArgs.Run)parsed).Item;
            // Stays null until the licence check passes, so the outer finally closes it only if it
            // was created.
            global::Framework.AppManager appManager = null;

            try
            {
                // The licence is checked before anything is created on disk; a failure here skips
                // the working folder entirely.
                checkLicense (global::Framework.Core.BelrovelFolders.ForCurrentUser (appName));
                appManager = new global::Framework.AppManager (KeyLibrary.Products.SDA, appVersion, appName, "https://belrovel.com/support/get_license.php");

                // A new GUID in "N" form gives each run its own folder under the temp path, so
                // runs side by side don't share databases.
                string workDir = Path.Combine (Path.GetTempPath (), "da-headless-" + Guid.NewGuid ().ToString ("N"));
                try
                {
                    Directory.CreateDirectory (workDir);
                    // Both SQLite databases and the parsed and simulations folders sit inside the
                    // working folder, so deleting it removes everything the run stored.
                    Types.DatabaseMetadata database = new Types.DatabaseMetadata (
                        new Types.ConnectionStrings ("Data Source=" + Path.Combine (workDir, "main.db"), "Data Source=" + Path.Combine (workDir, "cache.db")),
                        Path.Combine (workDir, "parsed"), Path.Combine (workDir, "simulations"));
                    // Creates the schemas in the new, empty databases; a failure ends the run with
                    // exit code 7.
                    FSharpResult<Unit, Exception> migration = Database.createOrUpdateDatabases (database);

                    if (migration.IsError)
                    {
                        throw new HeadlessFailure (ExitCode.SettingsError, string.Concat ("Couldn't create the working databases: ", migration.ErrorValue.Message));
                    }

                    // Schedules are read before the output path is resolved because the default
                    // name comes from them; the path is resolved and checked before loading and
                    // analysis, so an unusable output is reported before the long steps.
                    ScheduleCaching.SnapshotToLoad[] snapshots = readSnapshots (options.xerPaths);
                    Tuple<string, bool> output = resolveOutputPath (snapshots, options.outputPath);
                    Types.ApplicationContext appCtx = createContext (appManager, workDir, database);
                    // One id names this dataset for both the report compilation and the export.
                    Guid datasetId = Guid.NewGuid ();
                    var analysis = analyze (appCtx, basicAnalyzer (), datasetId, snapshots);
                    RunStats stats = analysis.Item4;
                    stats.ExportMs = exportReport (output.Item1, output.Item2, appCtx, datasetId, analysis);

                    // Example: "4 projects from 3 .xer files: ..." followed by the two timings and
                    // the output path.
                    Console.Out.WriteLine ($"{stats.Projects} projects from {stats.XerFiles} .xer files: {stats.Activities} activities, {stats.Relationships} relationships, {stats.Periods} periods");
                    Console.Out.WriteLine ($"Analysis {stats.AnalysisMs} ms, export {stats.ExportMs} ms");
                    Console.Out.WriteLine (string.Concat ("Report written to ", output.Item1));
                    return (int)ExitCode.Success;
                }
                finally
                {
                    // Runs before the outer catch blocks, so the folder is deleted whether the run
                    // succeeded or failed.
                    tryDeleteDirectory (workDir);
                }
            }
            catch (HeadlessFailure failure)
            {
                // Data1 is the plain text; Message would give the formatted record including the
                // exit code.
                Console.Error.WriteLine (failure.Data1);
                return (int)failure.Data0;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged with their details and shown as a single line; a
                // type lookup failure in basicAnalyzer, for example, ends here with exit code 6.
                Log.Error (ex, "the headless run failed");
                Console.Error.WriteLine (string.Concat ("Unexpected error: ", ex.Message));
                return (int)ExitCode.UnexpectedError;
            }
            finally
            {
                // Closing is waited on synchronously; an exception from Close would leave run in
                // place of the exit code.
                appManager?.Close ().GetAwaiter ().GetResult ();
            }
        }

        /// <summary>
        /// The analysis service is Da.Core's, which references this assembly: it is found by name.
        /// </summary>
        internal static Da.Arrows.Core.IBasicAnalyzer basicAnalyzer ()
        {
            // Type.GetType with throwOnError true throws when the type or assembly can't be found;
            // getService is invoked as a static method with no arguments and its result cast to
            // IBasicAnalyzer.
            return (Da.Arrows.Core.IBasicAnalyzer)Type.GetType ("Da.Core.BasicAnalysis, Da.Core", true).GetMethod ("getService").Invoke (null, null);
        }

        // ------ types

        public enum ExitCode
        {
            /// <summary>
            /// These numbers are the process exit codes; run returns them cast to int, and usage
            /// lists the same meanings.
            /// </summary>
            Success = 0,
            InvalidArguments = 1,
            LicenseInvalid = 2,
            InputError = 3,
            AnalysisFailed = 4,
            ExportFailed = 5,
            UnexpectedError = 6,
            SettingsError = 7
        }

        [Serializable]
        public sealed class Options : IEquatable<Options>, IStructuralEquatable, IComparable<Options>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// In command-line order, since parseRunArgs reverses its accumulator; repeats may
            /// remain and are removed in readSnapshots.
            /// </summary>
            public FSharpList<string> xerPaths { get; }

            /// <summary>
            /// ValueNone when --out wasn't given; resolveOutputPath then builds the default name.
            /// </summary>
            public FSharpValueOption<string> outputPath { get; }

            public Options(FSharpList<string> xerPaths, FSharpValueOption<string> outputPath)
            {
                this.xerPaths   = xerPaths;
                this.outputPath = outputPath;
            }

            /// <summary>
            /// Formats with the F# "%+A" pattern, showing the fields and their values.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString (new PrintfFormat<FSharpFunc<Options, string>, Unit, string, string> ("%+A")).Invoke (this);
            }

            public int CompareTo(Options obj)
            {
                return CompareTo (obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo(object obj)
                => CompareTo((Options)obj);

            /// <summary>
            /// Orders by xerPaths first and then outputPath, using the given comparer; a null other
            /// sorts before this one, giving 1.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                Options options = (Options)obj;

                if (options == null)
                {
                    return 1;
                }

                int num = ((IStructuralComparable)xerPaths).CompareTo (options.xerPaths, comp);

                if (num != 0)
                {
                    return num;
                }

                return ((IStructuralComparable)outputPath).CompareTo (options.outputPath, comp);
            }

            /// <summary>
            /// Mixes the two field hashes, outputPath first and then xerPaths; each step adds the
            /// field hash to the previous value shifted left by 6 and right by 2, plus a fixed
            /// constant.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;

                num = -1640531527 + (((IStructuralEquatable)outputPath).GetHashCode (comp) + ((num << 6) + (num >> 2)));
                return -1640531527 + (((IStructuralEquatable)xerPaths).GetHashCode (comp) + ((num << 6) + (num >> 2)));
            }

            public sealed override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

            /// <summary>
            /// Structural equality with the given comparer: the path lists element by element, then
            /// the output option.
            /// </summary>
            public bool Equals(Options obj, IEqualityComparer comp)
            {
                if (obj != null)
                {
                    if (((IStructuralEquatable)xerPaths).Equals (obj.xerPaths, comp))
                    {
                        return ((IStructuralEquatable)outputPath).Equals (obj.outputPath, comp);
                    }
                    return false;
                }
                return false;
            }

            public bool Equals(object obj, IEqualityComparer comp) =>
                obj is Options options && Equals(options, comp);

            /// <summary>
            /// The same comparison with F#'s generic equality; null is never equal.
            /// </summary>
            public bool Equals (Options obj)
            {
                if (obj != null)
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic (xerPaths, obj.xerPaths) &&
                           LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic (outputPath, obj.outputPath);

                return false;
            }

            public sealed override bool Equals(object obj) => obj is Options other && Equals (other);
        }

        /// <summary>
        /// The result of parseArgs as three cases: Run with its Options, Help, and Invalid with the
        /// message for stderr.
        /// </summary>
        [Serializable]
        internal abstract class ParsedArgs : IEquatable<ParsedArgs>, IStructuralEquatable, IComparable<ParsedArgs>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Help holds no data, so one shared instance serves every Help result.
            /// </summary>
            internal static readonly ParsedArgs helpInstance = new HelpCase ();

            internal ParsedArgs()
            {
            }

            internal static ParsedArgs NewRun (Options item)
            {
                return new Run (item);
            }

            internal bool IsRun => this is Run;
            internal static ParsedArgs Help => helpInstance;
            internal bool IsHelp => this is HelpCase;

            internal static ParsedArgs NewInvalid (string item)
            {
                return new Invalid (item);
            }

            internal bool IsInvalid => this is Invalid;

            /// <summary>
            /// Run is 0, Help 1, Invalid 2; comparisons between different cases use this order.
            /// </summary>
            internal int Tag => this is Invalid ? 2 : this is HelpCase ? 1 : 0;

            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString (new PrintfFormat<FSharpFunc<ParsedArgs, string>, Unit, string, string> ("%+A")).Invoke (this);
            }

            public int CompareTo (ParsedArgs obj)
            {
                return CompareTo (obj, LanguagePrimitives.GenericComparer);
            }

            public int CompareTo (object obj)
            {
                return CompareTo ((ParsedArgs)obj);
            }

            /// <summary>
            /// Different cases compare by tag difference, e.g. Help against Invalid gives 1 - 2 =
            /// -1; equal cases compare their Options, or for Invalid their messages ordinally.
            /// </summary>
            public int CompareTo (object obj, IComparer comp)
            {
                ParsedArgs other = (ParsedArgs)obj;

                if (other == null)
                {
                    return 1;
                }

                int tag      = Tag;
                int otherTag = other.Tag;

                if (tag != otherTag)
                {
                    return tag - otherTag;
                }

                if (this is Run run)
                {
                    return run.item.CompareTo (((Run)other).item, comp);
                }

                if (this is Invalid invalid)
                {
                    return string.CompareOrdinal (invalid.item, ((Invalid)other).item);
                }
                return 0;
            }

            /// <summary>
            /// Run hashes its Options, Invalid mixes its message hash with 2, and Help returns its
            /// tag, 1.
            /// </summary>
            public int GetHashCode (IEqualityComparer comp)
            {
                int num = 0;

                if (this is Run run)
                {
                    return -1640531527 + (run.item.GetHashCode (comp) + ((num << 6) + (num >> 2)));
                }

                if (this is Invalid invalid)
                {
                    num = 2;

                    string item = invalid.item;
                    int itemHash = item == null ? 0 : item.GetHashCode ();

                    return -1640531527 + (itemHash + ((num << 6) + (num >> 2)));
                }
                return Tag;
            }

            public sealed override int GetHashCode()
            {
                return GetHashCode (LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Equal only when the tags match and, for Run and Invalid, their contents are equal;
            /// two Help values are always equal.
            /// </summary>
            internal bool Equals (ParsedArgs obj, IEqualityComparer comp)
            {
                if (obj == null || Tag != obj.Tag)
                {
                    return false;
                }

                if (this is Run run)
                {
                    return run.item.Equals (((Run)obj).item, comp);
                }

                if (this is Invalid invalid)
                {
                    return string.Equals (invalid.item, ((Invalid)obj).item);
                }
                return true;
            }

            public bool Equals (object obj, IEqualityComparer comp)
            {
                return obj is ParsedArgs other && Equals (other, comp);
            }

            public bool Equals (ParsedArgs obj)
            {
                if (obj == null || Tag != obj.Tag)
                {
                    return false;
                }

                if (this is Run run)
                {
                    return run.item.Equals (((Run)obj).item);
                }

                if (this is Invalid invalid)
                {
                    return string.Equals (invalid.item, ((Invalid)obj).item);
                }
                return true;
            }

            public sealed override bool Equals(object obj)
            {
                return obj is ParsedArgs other && Equals (other);
            }

            [Serializable]
            internal class Run : ParsedArgs
            {
                internal readonly Options item;

                internal Run(Options item)
                {
                    this.item = item;
                }

                internal Options Item => item;
            }

            [Serializable]
            internal class HelpCase : ParsedArgs
            {
                internal HelpCase()
                {
                }
            }

            [Serializable]
            internal class Invalid : ParsedArgs
            {
                internal readonly string item;

                internal Invalid(string item)
                {
                    this.item = item;
                }

                internal string Item => item;
            }
        }

        /// <summary>
        /// Carries the exit code (data0) and the message for stderr (data1); thrown by the checks
        /// in Headless and caught in run.
        /// </summary>
        [Serializable]
        [CompilationMapping (SourceConstructFlags.Exception)]
        internal class HeadlessFailure : Exception, IStructuralEquatable
        {
            internal ExitCode data0;

            internal string data1;

            internal HeadlessFailure(ExitCode data0, string data1)
            {
                this.data0 = data0;
                this.data1 = data1;
            }

            internal HeadlessFailure()
            {
            }

            /// <summary>
            /// Rebuilds both fields from the keys GetObjectData writes.
            /// </summary>
            protected HeadlessFailure(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                data0 = (ExitCode)info.GetValue ("Data0@", typeof(ExitCode));
                data1 = (string)info.GetValue ("Data1@", typeof(string));
            }

            [SecurityCritical]
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData (info, context);
                info.AddValue ("Data0@", data0);
                info.AddValue ("Data1@", data1);
            }

            [CompilationMapping (SourceConstructFlags.Field, 0)]
            internal ExitCode Data0 => data0;

            [CompilationMapping (SourceConstructFlags.Field, 1)]
            internal string Data1 => data1;

            /// <summary>
            /// Formats the whole exception with "%+A", so Message shows the exit code as well as
            /// the text.
            /// </summary>
            public override string Message =>
                ExtraTopLevelOperators.PrintFormatToString (new PrintfFormat<FSharpFunc<HeadlessFailure, string>, Unit, string, string> ("%+A")).Invoke (this);

            /// <summary>
            /// Mixes the message hash first and then the exit code's number, in the same shifted
            /// form as Options.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                int num = 0;

                string data = Data1;
                int dataHash = data == null ? 0 : data.GetHashCode ();

                num = -1640531527 + (dataHash + ((num << 6) + (num >> 2)));
                return -1640531527 + ((int)Data0 + ((num << 6) + (num >> 2)));
            }

            public override int GetHashCode()
            {
                return GetHashCode (LanguagePrimitives.GenericEqualityComparer);
            }

            internal bool Equals(Exception obj, IEqualityComparer comp)
            {
                return Equals (obj);
            }

            public bool Equals(object obj, IEqualityComparer comp)
            {
                return obj is Exception exception && Equals (exception, comp);
            }

            /// <summary>
            /// Equal only to another HeadlessFailure with the same exit code and message; stack
            /// trace and other exception data are ignored.
            /// </summary>
            internal bool Equals(Exception obj)
            {
                if (obj is HeadlessFailure other)
                {
                    return Data0 == other.Data0 && string.Equals (Data1, other.Data1);
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                return obj is Exception exception && Equals (exception);
            }
        }

        /// <summary>
        /// Counts and timings printed at the end of run; all but ExportMs are set in analyze.
        /// </summary>
        [Serializable]
        internal class RunStats
        {
            internal int XerFiles { get; set; }

            internal int Projects { get; set; }

            internal int Activities { get; set; }

            internal int Relationships { get; set; }

            internal int Periods { get; set; }

            internal long AnalysisMs { get; set; }

            /// <summary>
            /// Nullable because it is set only after the export finishes.
            /// </summary>
            internal long? ExportMs { get; set; }
        }

        // ------ background work

        [Serializable]
        internal sealed class DatasetLoad
        {
            /// <summary>
            /// The snapshots, context and token are held so Invoke can make the load call without
            /// arguments.
            /// </summary>
            public ScheduleCaching.SnapshotToLoad[] snapshots;

            public Types.ApplicationContext appCtx;

            public CancellationToken token;

            public DatasetLoad(ScheduleCaching.SnapshotToLoad[] snapshots, Types.ApplicationContext appCtx, CancellationToken token)
            {
                this.snapshots = snapshots;
                this.appCtx = appCtx;
                this.token = token;
            }

            internal FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo> Invoke()
            {
                // Unlike AnalysisRun and ReportExport, exceptions are not caught here; a thrown
                // load error reaches run's general catch and gives exit code 6.
                return DelayCalculation.loadDataset(appCtx, token, snapshots);
            }
        }

        [Serializable]
        internal sealed class SilentProgress : IProgress<DelayCalculation.CalculationProgress>
        {
            /// <summary>
            /// Progress reports are discarded, so nothing is printed while the analysis runs.
            /// </summary>
            void IProgress<DelayCalculation.CalculationProgress>.Report(DelayCalculation.CalculationProgress _) { }
        }

        [Serializable]
        internal sealed class AnalysisRun
        {
            public Da.Arrows.Core.IBasicAnalyzer basicAnalyzer;

            public Types.ApplicationContext appCtx;

            public CancellationToken token;

            public ScheduleCaching.LoadedDataset loadedDataset;

            public Simulation.SimulationParameters simParams;

            /// <summary>
            /// A new controller for each run, created in analyze.
            /// </summary>
            public Controls.SuperListBoxController timelineController;

            public IProgress<DelayCalculation.CalculationProgress> progress;

            public AnalysisRun(Da.Arrows.Core.IBasicAnalyzer basicAnalyzer, Types.ApplicationContext appCtx, CancellationToken token, ScheduleCaching.LoadedDataset loadedDataset,
                               Simulation.SimulationParameters simParams, Controls.SuperListBoxController timelineController, IProgress<DelayCalculation.CalculationProgress> progress)
            {
                this.basicAnalyzer = basicAnalyzer;
                this.appCtx = appCtx;
                this.token = token;
                this.loadedDataset = loadedDataset;
                this.simParams = simParams;
                this.timelineController = timelineController;
                this.progress = progress;
            }

            /// <summary>
            /// An exception from the pipeline becomes an Error result, which analyze turns into
            /// exit code 4 with the exception's message.
            /// </summary>
            internal FSharpResult<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>,
                Exception> Invoke()
            {
                FSharpResult<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>,
                    Exception> fSharpResult;

                try
                {
                    // The timeline is partitioned weekly and no earlier view state is passed.
                    fSharpResult = FSharpResult<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache,
                                                            Da.Arrows.View.ArrowsAnalysisResults>>, Exception>.NewOk(DelayCalculation.initialPipeline(
                                                                                                               token,
                                                                                                               progress,
                                                                                                               appCtx,
                                                                                                               basicAnalyzer,
                                                                                                               simParams,
                                                                                                               FSharpValueOption<string>.ValueNone,
                                                                                                               timelineController,
                                                                                                               Da.Shared.TimelinePartitionScheme.Weekly,
                                                                                                               FSharpValueOption<Da.Arrows.View.ArrowsAnalysisViewState>.ValueNone,
                                                                                                               loadedDataset));
                }
                catch (Exception match)
                {
                    // A thrown object that isn't an Exception arrives wrapped in
                    // RuntimeWrappedException; the wrapped object is returned instead of the
                    // wrapper.
                    Exception ex = (match is RuntimeWrappedException runtimeWrappedException)
                                       ? (Exception)runtimeWrappedException.WrappedException
                                       : match;

                    fSharpResult = FSharpResult<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache,
                                                            Da.Arrows.View.ArrowsAnalysisResults>>, Exception>.NewError(ex);
                }
                return fSharpResult;
            }
        }

        [Serializable]
        internal sealed class ReportExport
        {
            public string outputPath;

            public bool enableMacros;

            public Types.ApplicationContext appCtx;

            public CancellationToken token;

            public Guid datasetId;

            public Da.Arrows.Core.PartitionedDataset partitioned;

            public ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache;

            public Da.Report.Core.ReportData reportData;

            /// <summary>
            /// The calling thread's dispatcher, supplied by exportReport.
            /// </summary>
            public Dispatcher dispatcher;

            public DpiScale dpiScale;

            public bool showNearCritical;

            public ReportExport(string outputPath, bool enableMacros, Types.ApplicationContext appCtx, CancellationToken token, Guid datasetId,
                                Da.Arrows.Core.PartitionedDataset partitioned,
                                ScheduleCaching.ScheduleInputsOutputsCache inputsOutputsCache, Da.Report.Core.ReportData reportData, Dispatcher dispatcher, DpiScale dpiScale,
                                bool showNearCritical)
            {
                this.outputPath = outputPath;
                this.enableMacros = enableMacros;
                this.appCtx = appCtx;
                this.token = token;
                this.datasetId = datasetId;
                this.partitioned = partitioned;
                this.inputsOutputsCache = inputsOutputsCache;
                this.reportData = reportData;
                this.dispatcher = dispatcher;
                this.dpiScale = dpiScale;
                this.showNearCritical = showNearCritical;
            }

            /// <summary>
            /// Same pattern as AnalysisRun.Invoke: an exception becomes Error, and exportReport
            /// maps it to exit code 5.
            /// </summary>
            internal FSharpResult<Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>>, Exception> Invoke()
            {
                FSharpResult<Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>>, Exception> fSharpResult;

                try
                {
                    // The progress callback ignores the numbers it receives; the Consolidated mode
                    // writes a single workbook at outputPath.
                    fSharpResult = FSharpResult<Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>>, Exception>.NewOk(Da.Report.Export.Main.export(dispatcher, token,
                                                                                                                  FSharpFunc<int, Unit>.FromConverter (_ => null), appCtx.database,
                                                                                                                  datasetId, partitioned,
                                                                                                                  showNearCritical, inputsOutputsCache,
                                                                                                                  dpiScale, reportData, 3, enableMacros,
                                                                                                                  false, false, false,
                                                                                                                  FSharpValueOption<string>.ValueNone,
                                                                                                                  Da.Report.Export.Main.ExportMode
                                                                                                                     .NewConsolidated(outputPath)));
                }
                catch (Exception match)
                {
                    // As in AnalysisRun, a wrapped non-Exception throw is unwrapped before it is
                    // returned.
                    Exception ex = (match is RuntimeWrappedException runtimeWrappedException)
                                       ? (Exception)runtimeWrappedException.WrappedException
                                       : match;

                    fSharpResult = FSharpResult<Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>>, Exception>.NewError(ex);
                }
                return fSharpResult;
            }
        }
    }
}
