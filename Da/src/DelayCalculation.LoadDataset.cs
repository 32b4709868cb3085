/*
 * Loads a set of schedule snapshots and computes the change events between consecutive ones.
 * loadDataset sorts the snapshots and reads each distinct file once. It gives every snapshot a
 * content-based cache id and loads them in parallel through LoadCachedSnapshot. If any load fails,
 * every failure is returned together; otherwise it builds a LoadedDataset whose arrays all share
 * the sorted index order. diffDataset then pairs neighbouring snapshots and hands each pair to
 * diff. The small Invoke classes are function objects that the F# array functions call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using UtilFs.Collections;
using Output = Drarotro.XerParser.Output;

namespace Da
{
    /// <summary>A parsed schedule of the dataset, and whether its resource-dependent activities were converted.</summary>
    [Serializable]
    public sealed class LoadedSnapshot<THasConvertedRdas, TOutput>
    {
        public LoadedSnapshot(THasConvertedRdas hasConvertedRdas, TOutput output)
        {
            this.hasConvertedRdas = hasConvertedRdas;
            this.output = output;
        }

        public THasConvertedRdas hasConvertedRdas { get; }
        public TOutput output { get; }
    }

    /// <summary>A snapshot to load with the id its file's content is cached under.</summary>
    [Serializable]
    public sealed class CachedSnapshot<TCacheId, TSnapshot>
    {
        public CachedSnapshot(TCacheId cacheId, TSnapshot snapshot)
        {
            this.cacheId = cacheId;
            this.snapshot = snapshot;
        }

        public TCacheId cacheId { get; }
        public TSnapshot snapshot { get; }
    }

    /// <summary>A file's content, last write time and length.</summary>
    [Serializable]
    public sealed class FileData<TContent, TLastWriteTime, TLength>
    {
        public FileData(TContent content, TLastWriteTime lastWriteTimeUtc, TLength length)
        {
            this.content = content;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            this.length = length;
        }

        public TContent content { get; }
        public TLastWriteTime lastWriteTimeUtc { get; }
        public TLength length { get; }
    }

    public static partial class DelayCalculation
    {
        internal sealed partial class ReadSnapshotFile
        {
            /// <summary>
            /// Length is taken from the bytes already read rather than from a separate file query,
            /// so content and length always agree; the write time comes from a second call on the
            /// same path.
            /// </summary>
            public override Tuple<string, FileData<byte[], DateTime, long>> Invoke(string path)
            {
                var content = File.ReadAllBytes(path);
                return new Tuple<string, FileData<byte[], DateTime, long>>(
                    path, new FileData<byte[], DateTime, long>(content, File.GetLastWriteTimeUtc(path), content.LongLength));
            }
        }

        internal sealed partial class LoadedSnapshotDataDate
        {
            /// <summary>
            /// The entry's index is ignored; the date comes from the parsed schedule itself.
            /// </summary>
            public override DateTime Invoke((int, LoadedSnapshot<bool, Output>) entry) =>
                entry.Item2.output.Schedule.ProjectInfo.DataDate.Value;
        }

        internal sealed partial class SortedSnapshotDataDate
        {
            internal SortedSnapshotDataDate(CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>[] sortedSnapshots)
            {
                this.sortedSnapshots = sortedSnapshots;
            }

            /// <summary>
            /// Uses the entry's index to look up the snapshot it was loaded from, so indexes must
            /// be positions in the same sorted array the instance was built with.
            /// </summary>
            public override DateTime Invoke((int, LoadedSnapshot<bool, Output>) entry) =>
                sortedSnapshots[entry.Item1].snapshot.projectInfo.DataDate;
        }

        internal sealed partial class EarliestExternalDrivingDate
        {
            public CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>[] sortedSnapshots;
        }

        internal sealed partial class DiffSnapshots
        {
            /// <summary>
            /// idx becomes the diff's id, with Item1 as the before snapshot and Item2 as the after
            /// one.
            /// </summary>
            public override DiffedSnapshots Invoke(int idx, Tuple<Types.ScheduleSnapshot, Types.ScheduleSnapshot> pair) =>
                diff(treatIrregularActualsAsProgress, dataset, idx, pair.Item1, pair.Item2);
        }

        internal sealed partial class DateToMinutes5
        {
            public override int Invoke(DateTime dt) => Drarotro.Scheduling.Calendars.dateTimeToMin(baseDate, dt);
        }

        /// <summary>
        /// The id a file's parse is cached under: a digest of its content and of the encoding it is
        /// read with, so an edited file or another encoding is parsed again.
        /// </summary>
        internal static Guid cacheIdOf(FileData<byte[], DateTime, long> file, System.Text.Encoding encoding) =>
            new Guid(MD5.HashData(BitConverter.GetBytes(encoding.CodePage).Concat(file.content).ToArray()));

        /// <summary>
        /// Reads the snapshots' schedules, in data-date order, each from the parse cache or else by
        /// parsing its file. A schedule is refused when it can't be read, has a calendar named "NO
        /// WORK HOURS", is in the Actual Dates progress mode or has a relationship cycle; every
        /// refusal is reported. The base date, which all the dataset's instants count from, is the
        /// midnight before its earliest date: a data date, a planned or actual start, or an
        /// external driving date.
        /// </summary>
        public static FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo> loadDataset(
            Types.ApplicationContext appCtx, CancellationToken token, ScheduleCaching.SnapshotToLoad[] snapshots)
        {
            // The elapsed time of the whole load, including failed attempts at reading, is stored
            // on the returned dataset.
            var stopwatch = Stopwatch.StartNew();
            // Every array below (cachedSnapshots, results, loaded, problems) is aligned by
            // position with this sorted array.
            var sorted = ArrayModule.SortBy(SnapshotDataDate.Instance, snapshots);

            // Distinct reads a file shared by several snapshots only once, and avoids the
            // duplicate-key exception ToDictionary would throw.
            var files = sorted.Select(SnapshotFilePath.Instance.Invoke).Distinct().ToDictionary(path => path, path =>
            {
                try
                {
                    return FSharpValueOption<FileData<byte[], DateTime, long>>.NewValueSome(ReadSnapshotFile.Instance.Invoke(path).Item2);
                }
                catch (IOException)
                {
                    // The parse then reports the file as missing or unreadable.
                    return FSharpValueOption<FileData<byte[], DateTime, long>>.ValueNone;
                }
            });
            var cachedSnapshots = ArrayModule.Map(FuncConvert.FromFunc<ScheduleCaching.SnapshotToLoad, CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>>(s =>
            {
                // The key is always present because the dictionary was built from the same paths.
                var file = files[SnapshotFilePath.Instance.Invoke(s)];
                return new CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>(
                    file.IsSome ? cacheIdOf(file.Value, s.projectInfo.FileEncoding) : Guid.Empty, s);
            }), sorted);

            // The counters are shared by all parallel loader calls and are read only after ToArray
            // has finished the query.
            var totalParsedRead = new FSharpRef<long>(0);
            var totalCycleDetect = new FSharpRef<long>(0);
            var loader = new LoadCachedSnapshot(appCtx, token, XerParser.Options.Default, totalParsedRead, totalCycleDetect);
            // AsOrdered keeps results[i] matched to sorted[i] despite parallel execution; when
            // token is cancelled the query throws OperationCanceledException.
            var results = cachedSnapshots.AsParallel().AsOrdered().WithCancellation(token).Select(loader.Invoke).ToArray();
            Framework.Log.Verbose("cached parses read in {parsedRead} ms, cycles detected in {cycleDetect} ms",
                totalParsedRead.contents, totalCycleDetect.contents);

            // All failures are gathered with their snapshots rather than stopping at the first,
            // and a single failure means no dataset is built.
            var problems = results.Select((result, i) => (result, i)).Where(r => r.result.IsError)
                .Select(r => new Tuple<ScheduleCaching.SnapshotToLoad, ScheduleCaching.LoadFailure>(sorted[r.i], r.result.ErrorValue)).ToArray();
            if (problems.Length > 0)
            {
                return FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>.NewError(new ScheduleCaching.LoadFailureInfo(problems));
            }

            // Every result is Ok here; the index is kept so the filtered lists below still name
            // snapshot positions.
            var loaded = results.Select((result, i) => (i, result.ResultValue)).ToArray();
            var rdaCounts = FuncConvert.FromFunc<(int, LoadedSnapshot<bool, Output>), (int, int)>(entry =>
                (entry.Item1, entry.Item2.output.AdvancedFeatureStats.NumResourceDependentActivities));
            // Each list holds (snapshot index, resource-dependent activity count) pairs for the
            // entries its filter keeps.
            var withConvertedRdas = ArrayModule.Map(rdaCounts, ArrayModule.Filter(HasConvertedRdas.Instance, loaded));
            var withUnconvertedRdas = ArrayModule.Map(rdaCounts, ArrayModule.Filter(HasUnconvertedRdas.Instance, loaded));

            // The earliest of external driving dates, snapshot data dates, activity actual starts
            // and project planned starts; with no snapshots the sequence is empty and Min throws
            // InvalidOperationException.
            var earliest = ArrayModule.Map(new EarliestExternalDrivingDate(cachedSnapshots), loaded)
                .Concat(ArrayModule.Map(new SortedSnapshotDataDate(cachedSnapshots), loaded))
                .Concat(loaded.SelectMany(entry =>
                {
                    var schedule = entry.Item2.output.Schedule;
                    return schedule.Activities.rawArrayUnsafe.Where(a => a.ActualStart.IsSome).Select(a => a.ActualStart.Value)
                        .Concat(schedule.ProjectInfo.PlannedStart.IsSome ? new[] { schedule.ProjectInfo.PlannedStart.Value } : System.Array.Empty<DateTime>());
                }))
                .Min();

            var cacheIds = ArrayModule.Map(FuncConvert.FromFunc<CachedSnapshot<Guid, ScheduleCaching.SnapshotToLoad>, Guid>(s => s.cacheId), cachedSnapshots);
            // The MD5 of the 16-byte cache ids concatenated in sorted order, so three snapshots
            // hash 48 bytes, and the same files in the same order give the same id.
            var datasetId = new Guid(MD5.HashData(cacheIds.SelectMany(id => id.ToByteArray()).ToArray())).ToString();

            // earliest.Date drops the time of day, so an earliest instant at 14:30 yields midnight
            // of that day.
            return FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>.NewOk(new ScheduleCaching.LoadedDataset(
                new TypedIndexArray<ScheduleCaching.SnapshotToLoad>(sorted),
                new TypedIndexArray<Types.ProjectInfoSDA>(sorted.Select(s => s.projectInfo).ToArray()),
                new TypedIndexArray<Guid>(cacheIds),
                new TypedIndexArray<Schedule>(loaded.Select(entry => entry.Item2.output.Schedule).ToArray()),
                withConvertedRdas,
                withUnconvertedRdas,
                false,
                earliest.Date,
                datasetId,
                stopwatch.Elapsed));
        }

        /// <summary>
        /// The changes between each snapshot and the next: diffs[i] goes from snapshot i to
        /// snapshot i + 1.
        /// </summary>
        public static ScheduleCaching.DiffedDataset diffDataset(bool treatIrregularActualsAsProgress, ScheduleCaching.UnifiedDataset dataset)
        {
            var stopwatch = Stopwatch.StartNew();
            var snapshots = dataset.snapshots.rawArrayUnsafe;
            // n snapshots give n − 1 pairs; for example, four snapshots give three diffs, and a
            // single snapshot gives an empty diff array.
            var pairs = ArrayModule.Pairwise(snapshots);
            // MapIndexed passes each pair's position as the id, so diffs[i] carries id i.
            var diffs = ArrayModule.MapIndexed(new DiffSnapshots(treatIrregularActualsAsProgress, dataset), pairs);
            return new ScheduleCaching.DiffedDataset(dataset, new TypedIndexArray<DiffedSnapshots>(diffs), stopwatch.Elapsed);
        }
    }
}
