using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Drarotro;
using Drarotro.Cs;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using static Drarotro.XerCatalogParser;
using ParsedCatalog = Da.ExternalsProject.FileParseResult<int, Microsoft.FSharp.Core.FSharpResult<Drarotro.XerCatalogParser.FileCatalog2, Drarotro.XerCatalogParser.ParseFileCatalogError>, int>;

namespace Da.Cs
{
    public static partial class DataProcessing
    {
        /// <summary>array[i] = start + i.</summary>
        public static void FillIncreasing(int[] array, int start)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = start + i;
        }
    }
}

namespace Da
{
    // The external relationships tool: its types, the lineage search and the workbook it writes
    // (ExternalsProject.cs to .4.cs hold the sheets and the steps it runs through).
    public static partial class ExternalsProject
    {
        /// <summary>Files a worker takes at a time while the folder is read.</summary>
        internal const int targetBucketSize = 16;

        /// <summary>A worker's string sets: activity IDs, names and (ID, name) pairs, numbered in the set.</summary>
        public sealed class ActivityStrings
        {
            public readonly int activityStringsId;
            public readonly ByteStringSet2 activityIds;
            public readonly ByteStringSet2 activityNames;
            public readonly ByteStringSet2 activityIdNames;

            public ActivityStrings(int activityStringsId, ByteStringSet2 activityIds, ByteStringSet2 activityNames, ByteStringSet2 activityIdNames)
            {
                this.activityStringsId = activityStringsId;
                this.activityIds = activityIds;
                this.activityNames = activityNames;
                this.activityIdNames = activityIdNames;
            }

            public ByteStringSet2 names => activityNames;
        }

        /// <summary>How a merged set's indices map into the set that absorbed it, and the sets it absorbed itself.</summary>
        public sealed class MergeInfo<TIds, TIdNames, TNames, TChildren>
        {
            public readonly TIds actIdMapping;
            public readonly TIdNames actIdNameMapping;
            public readonly TNames actNameMapping;
            public readonly TChildren mergeChildren;

            public MergeInfo(TIds actIdMapping, TIdNames actIdNameMapping, TNames actNameMapping, TChildren mergeChildren)
            {
                this.actIdMapping = actIdMapping;
                this.actIdNameMapping = actIdNameMapping;
                this.actNameMapping = actNameMapping;
                this.mergeChildren = mergeChildren;
            }
        }

        /// <summary>A file's parse: its index, the result, and the string set that numbered its strings.</summary>
        public sealed class FileParseResult<TFile, TResult, TSet>
        {
            public readonly TFile fileIdx;
            public readonly TResult result;
            public readonly TSet stringSetId;

            public FileParseResult(TFile fileIdx, TResult result, TSet stringSetId)
            {
                this.fileIdx = fileIdx;
                this.result = result;
                this.stringSetId = stringSetId;
            }
        }

        /// <summary>A relationship with another project: its ends' activity-ID indices, its type, and whether the other project holds the predecessor.</summary>
        public readonly struct RelationshipIdentity : IEquatable<RelationshipIdentity>
        {
            public readonly int predIdx;
            public readonly int succIdx;
            public readonly RelationshipType relType;
            public readonly bool isPred;

            public RelationshipIdentity(int predIdx, int succIdx, RelationshipType relType, bool isPred)
            {
                this.predIdx = predIdx;
                this.succIdx = succIdx;
                this.relType = relType;
                this.isPred = isPred;
            }

            public int PredActId => predIdx;

            public int SuccActId => succIdx;

            public RelationshipType RelType => relType;

            public bool isPredecessor => isPred;

            /// <summary>The activity in the other project.</summary>
            public int RelatedActIdIndex => isPred ? predIdx : succIdx;

            /// <summary>The same relationship as the other project sees it.</summary>
            public RelationshipIdentity FlipDirection() => new RelationshipIdentity(predIdx, succIdx, relType, !isPred);

            public bool Equals(RelationshipIdentity other) => predIdx == other.predIdx && succIdx == other.succIdx && relType == other.relType && isPred == other.isPred;

            public override bool Equals(object obj) => obj is RelationshipIdentity other && Equals(other);

            public override int GetHashCode() => HashCode.Combine(predIdx, succIdx, relType, isPred);
        }

        /// <summary>
        /// A relationship's ends as the project sees them: the activities' name indices, the
        /// dates it links in minutes from the project's BaseDate (int.MinValue: none), and
        /// TASKPRED's aref and arls.
        /// </summary>
        public sealed class ExternalRelationshipInfo
        {
            public readonly int predNameIdx;
            public readonly int succNameIdx;
            public readonly int predMinutes;
            public readonly int succMinutes;
            public readonly FSharpValueOption<DateTime> aref;
            public readonly FSharpValueOption<DateTime> arls;

            public ExternalRelationshipInfo(int predNameIdx, int succNameIdx, int predMinutes, int succMinutes, FSharpValueOption<DateTime> aref, FSharpValueOption<DateTime> arls)
            {
                this.predNameIdx = predNameIdx;
                this.succNameIdx = succNameIdx;
                this.predMinutes = predMinutes;
                this.succMinutes = succMinutes;
                this.aref = aref;
                this.arls = arls;
            }

            public int predActivityId => predNameIdx;

            public int succActivityId => succNameIdx;

            public FSharpValueOption<DateTime> lateStart => aref;

            public FSharpValueOption<DateTime> lateFinish => arls;

            public override bool Equals(object obj) =>
                obj is ExternalRelationshipInfo other && predNameIdx == other.predNameIdx && succNameIdx == other.succNameIdx
                && predMinutes == other.predMinutes && succMinutes == other.succMinutes && aref.Equals(other.aref) && arls.Equals(other.arls);

            public override int GetHashCode() => HashCode.Combine(predNameIdx, succNameIdx, predMinutes, succMinutes, aref, arls);
        }

        /// <summary>
        /// A project's relationships with one other project of its file: the relationships whose
        /// ends were both found, how many were not, the other project, the pool project it is
        /// when the file holds it in full, and the pool projects it may be otherwise (by score).
        /// </summary>
        public sealed class ExternalProjectRelationships
        {
            public readonly Dictionary<RelationshipIdentity, ExternalRelationshipInfo> relationships;
            public readonly int numUnresolved;
            public readonly CatalogProject2 project;
            public readonly FSharpValueOption<int> matchIdx;
            public readonly List<(int, double)> candidates;

            public ExternalProjectRelationships(Dictionary<RelationshipIdentity, ExternalRelationshipInfo> relationships, int numUnresolved, CatalogProject2 project,
                FSharpValueOption<int> matchIdx, List<(int, double)> candidates)
            {
                this.relationships = relationships;
                this.numUnresolved = numUnresolved;
                this.project = project;
                this.matchIdx = matchIdx;
                this.candidates = candidates;
            }

            public CatalogProject2 externalProject => project;

            public bool IsResolved => matchIdx.IsSome || candidates.Count > 0;
        }

        public sealed class SimilarityMatch
        {
            public readonly int poolIdx;
            public readonly double score;

            public SimilarityMatch(int poolIdx, double score)
            {
                this.poolIdx = poolIdx;
                this.score = score;
            }
        }

        /// <summary>
        /// A project of the folder that has a data date (a snapshot): its place in the pool, its
        /// catalog entry, its activities by activity-ID index, and its relationships with other
        /// projects. Filled in along the way: inactive (its file repeats an earlier one), its
        /// successor snapshot, its link id on the sheets, whether a lineage holds it.
        /// </summary>
        public sealed class PoolProject
        {
            public readonly int poolIdx;
            public readonly CatalogProject2 project;
            public readonly DateTime snapshotDate;
            public readonly FSharpValueOption<DateTime> plannedStart;
            public readonly int[] nameIndices;
            public readonly Dictionary<int, CatalogActivity2> activities;
            public readonly ExternalProjectRelationships[] externalRels;
            public bool isInactive;
            public FSharpValueOption<SimilarityMatch> successor;
            public int linkId;
            public bool isInLineage;

            public PoolProject(int poolIdx, CatalogProject2 project, DateTime snapshotDate, FSharpValueOption<DateTime> plannedStart, int[] nameIndices,
                Dictionary<int, CatalogActivity2> activities, ExternalProjectRelationships[] externalRels, bool isInactive, FSharpValueOption<SimilarityMatch> successor,
                int linkId, bool isInLineage)
            {
                this.poolIdx = poolIdx;
                this.project = project;
                this.snapshotDate = snapshotDate;
                this.plannedStart = plannedStart;
                this.nameIndices = nameIndices;
                this.activities = activities;
                this.externalRels = externalRels;
                this.isInactive = isInactive;
                this.successor = successor;
                this.linkId = linkId;
                this.isInLineage = isInLineage;
            }

            public CatalogProject2 projectInfo => project;

            public DateTime DataDate => snapshotDate;

            public double SuccessorSimilarity => successor.IsSome ? successor.Value.score : 0.0;

            public int CountUnresolvedExternalProjs() => externalRels.Count(e => !e.IsResolved);

            /// <summary>The project's relationships with the other projects of its file.</summary>
            public ExternalProjectRelationships[] externalsToLocal => externalRels;

            /// <summary>Those that no project of the folder answers.</summary>
            public ExternalProjectRelationships[] externalsToResolve => externalRels.Where(e => !e.IsResolved).ToArray();
        }

        /// <summary>The snapshots of one data date.</summary>
        public sealed class DataDateBucket
        {
            public readonly DateTime dataDate;
            public readonly PoolProject[] projects;

            public DataDateBucket(DateTime dataDate, PoolProject[] projects)
            {
                this.dataDate = dataDate;
                this.projects = projects;
            }
        }

        /// <summary>The last remaining start and finish a lineage's sheet showed for an activity.</summary>
        public sealed class ActXerDates
        {
            public FSharpValueOption<DateTime> remStart;
            public FSharpValueOption<DateTime> remFinish;

            public ActXerDates(FSharpValueOption<DateTime> remStart, FSharpValueOption<DateTime> remFinish)
            {
                this.remStart = remStart;
                this.remFinish = remFinish;
            }
        }

        /// <summary>The last aref and arls a lineage's sheet showed for a relationship.</summary>
        public sealed class RelXerDates
        {
            public FSharpValueOption<DateTime> aref;
            public FSharpValueOption<DateTime> arls;

            public RelXerDates(FSharpValueOption<DateTime> aref, FSharpValueOption<DateTime> arls)
            {
                this.aref = aref;
                this.arls = arls;
            }
        }

        /// <summary>A cell of a lineage's sheet.</summary>
        public sealed class LineageWorksheetRef
        {
            public readonly int lineageIdx;
            public readonly int row;
            public readonly int col;

            public LineageWorksheetRef(int lineageIdx, int row, int col)
            {
                this.lineageIdx = lineageIdx;
                this.row = row;
                this.col = col;
            }
        }

        /// <summary>Where a snapshot's link id stands on the sheets, and the cells that refer to it.</summary>
        public sealed class LinkedPoolProjectTrackingInfo
        {
            public FSharpValueOption<LineageWorksheetRef> destination;
            public readonly List<LineageWorksheetRef> sources;

            public LinkedPoolProjectTrackingInfo(FSharpValueOption<LineageWorksheetRef> destination, List<LineageWorksheetRef> sources)
            {
                this.destination = destination;
                this.sources = sources;
            }
        }

        /// <summary>The merged strings, with the slot of each merged activity-ID and name index in them.</summary>
        public sealed class ActivityStringLookup
        {
            public readonly ActivityStrings strings;
            public readonly int[] idSlots;
            public readonly int[] nameSlots;

            public ActivityStringLookup(ActivityStrings strings, int[] idSlots, int[] nameSlots)
            {
                this.strings = strings;
                this.idSlots = idSlots;
                this.nameSlots = nameSlots;
            }
        }

        [Serializable]
        internal sealed class WriteDateFunc : FSharpFunc<ExcelRange, Unit>
        {
            public readonly DateTime date;

            internal WriteDateFunc(DateTime date)
            {
                this.date = date;
            }

            public override Unit Invoke(ExcelRange cell)
            {
                cell.Value = date;
                cell.Style.Numberformat.Format = "d-mmm-yy";
                return null;
            }
        }

        [Serializable]
        internal sealed class WriteLabelFunc : FSharpFunc<ExcelRange, Unit>
        {
            public readonly DateTime date;

            internal WriteLabelFunc(DateTime date)
            {
                this.date = date;
            }

            public override Unit Invoke(ExcelRange cell)
            {
                cell.Value = date.ToString("d-MMM-yy", System.Globalization.CultureInfo.InvariantCulture);
                return null;
            }
        }

        /// <summary>Counts the key once more.</summary>
        [Serializable]
        internal sealed class WriteCountsFunc<T> : FSharpFunc<Dictionary<T, int>, Unit>
        {
            public readonly T row;

            internal WriteCountsFunc(T row)
            {
                this.row = row;
            }

            public override Unit Invoke(Dictionary<T, int> counts)
            {
                counts.TryGetValue(row, out int count);
                counts[row] = count + 1;
                return null;
            }
        }

        /// <summary>A project that has no data date and is no stub: it can't be placed among the snapshots.</summary>
        [Serializable]
        internal sealed class ProjectCountFilter : FSharpFunc<CatalogProject2, bool>
        {
            internal static readonly ProjectCountFilter Instance = new ProjectCountFilter();

            public override bool Invoke(CatalogProject2 project) => !project.IsExternalStub && LacksDataDate(project);
        }

        [Serializable]
        internal sealed class BuildActivityLookupsFunc<T> : FSharpFunc<ValueTuple<T, int, CatalogProject2>, Tuple<ValueTuple<T, int>, ValueTuple<int[], Dictionary<int, CatalogActivity2>>>>
        {
            public readonly MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata;

            internal BuildActivityLookupsFunc(MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata)
            {
                this.mergeMetadata = mergeMetadata;
            }

            public override Tuple<ValueTuple<T, int>, ValueTuple<int[], Dictionary<int, CatalogActivity2>>> Invoke(ValueTuple<T, int, CatalogProject2> entry) =>
                RemapProjectIndices(mergeMetadata, entry);
        }

        /// <summary>Merges the lower half of the sets with half of the CPUs.</summary>
        internal sealed class MergeFirstHalf
        {
            public readonly MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata;
            public readonly ActivityStrings[] sets;
            public readonly int numCpus;

            internal MergeFirstHalf(MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata, ActivityStrings[] sets, int numCpus)
            {
                this.mergeMetadata = mergeMetadata;
                this.sets = sets;
                this.numCpus = numCpus;
            }

            internal ActivityStrings Invoke() => mergeSortActivityStrings(mergeMetadata, sets[..(sets.Length / 2)], numCpus / 2);
        }

        internal sealed class MergeSecondHalf
        {
            public readonly MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata;
            public readonly ActivityStrings[] sets;
            public readonly int numCpus;

            internal MergeSecondHalf(MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata, ActivityStrings[] sets, int numCpus)
            {
                this.mergeMetadata = mergeMetadata;
                this.sets = sets;
                this.numCpus = numCpus;
            }

            internal ActivityStrings Invoke() => MergeUpperHalf(mergeMetadata, sets, numCpus);
        }

        /// <summary>child[i] = parent[child[i]]: a child's mapping taken on through its parent's.</summary>
        internal static void composeMappings(ReadOnlySpan<int> parent, Span<int> child)
        {
            for (int i = 0; i < child.Length; i++)
                child[i] = parent[child[i]];
        }

        /// <summary>A date that moved: ◄ (green) where it came earlier, ► (red) where it went later.</summary>
        internal static void markDateShift(bool earlier, ExcelRange cell)
        {
            cell.Value = earlier ? "◄" : "►";
            cell.Style.Font.Color.SetColor(earlier ? Color.FromArgb(0, 128, 0) : Color.FromArgb(192, 0, 0));
            cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        }

        /// <summary>The share of (ID, name) pairs two snapshots have in common (both arrays sorted): common / all.</summary>
        internal static double similarity(int[] a, int[] b)
        {
            int i = 0, j = 0, common = 0;
            while (i < a.Length && j < b.Length)
            {
                if (a[i] == b[j])
                {
                    common++;
                    i++;
                    j++;
                }
                else if (a[i] < b[j])
                    i++;
                else
                    j++;
            }
            int all = a.Length + b.Length - common;
            return all == 0 ? 0.0 : (double)common / all;
        }

        /// <summary>
        /// Finds the successor of a snapshot of bucket i: the most similar snapshot of the nearest
        /// later data date that has one above the threshold (a lower threshold when both share a
        /// planned start). Pairs whose sizes alone rule out the threshold are pruned; the later
        /// buckets left unsearched are counted.
        /// </summary>
        internal static void SearchBucket(DataDateBucket[] poolBuckets, int i, DataDateBucket bucket, FSharpRef<int> totalSkippedBuckets, FSharpRef<int> prunes, int index)
        {
            PoolProject p = bucket.projects[index];
            SimilarityMatch best = null;
            for (int j = i + 1; j < poolBuckets.Length && best == null; j++)
            {
                foreach (PoolProject q in poolBuckets[j].projects)
                {
                    bool samePlannedStart = p.plannedStart.IsSome && p.plannedStart.Equals(q.plannedStart);
                    double threshold = samePlannedStart ? BasicSimilarityThresholdSamePlannedStart : BasicSimilarityThreshold;
                    int small = Math.Min(p.nameIndices.Length, q.nameIndices.Length), large = Math.Max(p.nameIndices.Length, q.nameIndices.Length);
                    if (large == 0 || (double)small / large < threshold)
                    {
                        lock (prunes)
                            prunes.contents++;
                        continue;
                    }
                    double score = similarity(p.nameIndices, q.nameIndices);
                    if (score >= threshold && (best == null || score > best.score))
                        best = new SimilarityMatch(q.poolIdx, score);
                }
                if (best != null)
                {
                    lock (totalSkippedBuckets)
                        totalSkippedBuckets.contents += poolBuckets.Length - j - 1;
                }
            }
            p.successor = best == null ? FSharpValueOption<SimilarityMatch>.ValueNone : FSharpValueOption<SimilarityMatch>.NewValueSome(best);
        }

        /// <summary>Snapshots of files that repeat an earlier file byte for byte, with the snapshot each repeats.</summary>
        internal static Dictionary<int, int> findRepeatedSnapshots(string[] files, PoolProject[] pool, Dictionary<(int, int), (CatalogProject2, FSharpValueOption<int>)> projXerIdLookup)
        {
            var repeats = new Dictionary<int, int>();
            var buffer1 = new byte[1 << 16];
            var buffer2 = new byte[1 << 16];
            foreach (IGrouping<long, int> sameLength in Enumerable.Range(0, files.Length).GroupBy(i => new FileInfo(files[i]).Length))
            {
                int[] group = sameLength.ToArray();
                var originals = new List<int>();
                foreach (int file in group)
                {
                    int original = -1;
                    foreach (int earlier in originals)
                    {
                        using (var s1 = File.OpenRead(files[earlier]))
                        using (var s2 = File.OpenRead(files[file]))
                        {
                            if (areStreamsEqual(s1, s2, buffer1, buffer2))
                            {
                                original = earlier;
                                break;
                            }
                        }
                    }
                    if (original < 0)
                    {
                        originals.Add(file);
                        continue;
                    }
                    foreach (KeyValuePair<(int, int), (CatalogProject2, FSharpValueOption<int>)> entry in projXerIdLookup)
                    {
                        (CatalogProject2 twinProject, FSharpValueOption<int> twin) = projXerIdLookup.GetValueOrDefault((original, entry.Key.Item2));
                        if (entry.Key.Item1 == file && entry.Value.Item2.IsSome && twinProject != null && twin.IsSome)
                            repeats[entry.Value.Item2.Value] = twin.Value;
                    }
                }
            }
            return repeats;
        }

        /// <summary>
        /// The other projects a stub may be: snapshots with the stub's project ID whose
        /// activities answer its relationships (scored both ways when the snapshot links back),
        /// best first, then nearest to the stub's data date.
        /// </summary>
        internal static void findCandidates(PoolProject[] pool, Dictionary<string, List<PoolProject>> byProjectId, PoolProject p, ExternalProjectRelationships ext)
        {
            List<PoolProject> sameId;
            if (ext.matchIdx.IsSome || !byProjectId.TryGetValue(ext.project.ProjectId, out sameId))
                return;
            var scored = new List<(int, double, double)>();
            foreach (PoolProject q in sameId)
            {
                if (q.poolIdx == p.poolIdx || q.isInactive)
                    continue;
                ExternalProjectRelationships back = q.externalRels.FirstOrDefault(e => e.project.ProjectId == p.project.ProjectId);
                FSharpValueOption<double> score = back != null ? hasMatchingProjectIdAndPlannedStart(q, ext, p, back) : FSharpValueOption<double>.ValueNone;
                if (score.IsNone)
                    score = calculateRelscore(ext.relationships, q.activities);
                if (score.IsSome)
                {
                    double distance = ext.project.DataDate.HasValidDateTime ? Math.Abs((q.DataDate - ext.project.DataDate.DateTime).TotalDays) : 0.0;
                    scored.Add((q.poolIdx, score.Value, distance));
                }
            }
            foreach ((int, double, double) candidate in scored.OrderBy(c => NegatedScore((c.Item1, c.Item2))).ThenBy(c => c.Item3))
                ext.candidates.Add((candidate.Item1, candidate.Item2));
        }

        /// <summary>
        /// Reads the folder's .xer files (in parallel, each worker numbering strings in a set of
        /// its own, merged afterwards), makes a snapshot of each project with a data date, chains
        /// the snapshots into lineages (each snapshot's successor is the most similar snapshot of
        /// the nearest later data date; where several want one, the nearest and most similar
        /// wins), finds the projects that stubs stand for, and writes "External
        /// Relationships.xlsx" into the folder: a sheet a lineage, with links between the
        /// snapshots, and the external projects no file answers. Returns the workbook's path.
        /// Throws XerCatalog.ErrorMessageException, with text for the user, when it can't.
        /// </summary>
        internal static string runInternal(bool useAutoFit, CancellationToken token, Encoding encoding, bool includeSubDirectories, string xerDirectory)
        {
            string[] files = XerCatalog.findXerFiles(xerDirectory, includeSubDirectories);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            if (files.Length == 0)
                throw new XerCatalog.ErrorMessageException("The folder does not contain any .xer files.");
            var results = new ParsedCatalog[files.Length];
            var activityStringSets = new ConcurrentStack<ActivityStrings>();
            var nextActivityStringSetId = new FSharpRef<int>(0);
            var options = new ParallelOptions { CancellationToken = token, MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
            Parallel.ForEach(System.Collections.Concurrent.Partitioner.Create(0, files.Length, targetBucketSize), options,
                () => convertActivityStringSetsToActivityStrings(activityStringSets, nextActivityStringSetId, null),
                (range, loopState, index, strings) => upsertActivityStrings(token, encoding, results, files, range.Item1, range.Item2, loopState, index, strings),
                strings => activityStringSets.Push(strings));
            token.ThrowIfCancellationRequested();

            // One set: every worker's strings; each set's mapping taken through to it.
            var mergeMetadata = new MergeInfo<int[], int[], int[], List<int>>[nextActivityStringSetId.contents + 1];
            ActivityStrings[] sets = activityStringSets.OrderBy(s => s.activityStringsId).ToArray();
            ActivityStrings merged = mergeSortActivityStrings(mergeMetadata, sets, Math.Max(1, Environment.ProcessorCount - 1));
            reorderActivityStringMappings(mergeMetadata, merged.activityStringsId);
            var actStrings = new ActivityStringLookup(merged, mergeMetadata[merged.activityStringsId].actIdMapping, mergeMetadata[merged.activityStringsId].actNameMapping);

            // Snapshots: the projects with a data date, numbered in file order.
            ParsedCatalog[] parsed = results.Where(r => !IsParseFailure(r)).ToArray();
            var indexLookups = new Dictionary<(int, int), (int[], Dictionary<int, CatalogActivity2>)>();
            FSharpFunc<ValueTuple<int, int, CatalogProject2>, Tuple<ValueTuple<int, int>, ValueTuple<int[], Dictionary<int, CatalogActivity2>>>> lookups = buildActivityLookups<int>(mergeMetadata);
            var projXerIdLookup = new Dictionary<(int, int), (CatalogProject2, FSharpValueOption<int>)>();
            int poolCount = 0;
            foreach ((int, int, CatalogProject2) entry in parsed.SelectMany(AllProjects))
            {
                Tuple<ValueTuple<int, int>, ValueTuple<int[], Dictionary<int, CatalogActivity2>>> lookup = lookups.Invoke(entry);
                indexLookups[lookup.Item1] = lookup.Item2;
                projXerIdLookup[(entry.Item1, entry.Item3.XerId)] = (entry.Item3,
                    HasDataDate(entry.Item3) ? FSharpValueOption<int>.NewValueSome(poolCount++) : FSharpValueOption<int>.ValueNone);
            }
            PoolProject[] pool = parsed.SelectMany(ScheduledProjects).Select(entry => ToPoolProject(mergeMetadata, projXerIdLookup, indexLookups, entry)).ToArray();
            Dictionary<int, int> repeats = findRepeatedSnapshots(files, pool, projXerIdLookup);
            foreach (int repeat in repeats.Keys)
                pool[repeat].isInactive = true;

            // Each active snapshot's successor, bucket by bucket.
            DataDateBucket[] buckets = pool.Where(p => !p.isInactive).GroupBy(DataDateOf).OrderBy(g => g.Key)
                .Select(g => new DataDateBucket(g.Key, g.ToArray())).ToArray();
            var totalSkippedBuckets = new FSharpRef<int>(0);
            var prunes = new FSharpRef<int>(0);
            for (int i = 0; i < buckets.Length; i++)
                Parallel.For(0, buckets[i].projects.Length, options, SearchBucketFrom(buckets, totalSkippedBuckets, prunes, i, buckets[i]));
            foreach (IGrouping<int, PoolProject> rivals in pool.Where(p => p.successor.IsSome).GroupBy(p => p.successor.Value.poolIdx))
            {
                foreach (PoolProject loser in rivals.OrderByDescending(RankKey).Skip(1))
                    loser.successor = FSharpValueOption<SimilarityMatch>.ValueNone;
            }

            // Lineages: from each snapshot no other leads to, along the successors; a repeated
            // snapshot follows the one it repeats.
            var hasPredecessor = new HashSet<int>(pool.Where(p => p.successor.IsSome).Select(p => p.successor.Value.poolIdx));
            var lineages = new List<List<PoolProject>>();
            foreach (PoolProject first in pool.Where(p => !p.isInactive && !hasPredecessor.Contains(p.poolIdx)).OrderBy(p => p.DataDate).ThenBy(p => p.project.ProjectId, StringComparer.Ordinal))
            {
                var lineage = new List<PoolProject>();
                for (PoolProject p = first; p != null && !p.isInLineage; p = p.successor.IsSome ? pool[p.successor.Value.poolIdx] : null)
                {
                    p.isInLineage = true;
                    lineage.Add(p);
                    foreach (KeyValuePair<int, int> repeat in repeats.Where(r => r.Value == p.poolIdx))
                    {
                        pool[repeat.Key].isInLineage = true;
                        lineage.Add(pool[repeat.Key]);
                    }
                }
                lineages.Add(lineage);
            }
            int nextLinkId = 1;
            foreach (PoolProject p in lineages.SelectMany(l => l))
                p.linkId = nextLinkId++;

            // The projects the stubs stand for.
            var byProjectId = pool.GroupBy(p => p.project.ProjectId).ToDictionary(g => g.Key, g => g.ToList());
            foreach (PoolProject p in pool)
            {
                foreach (ExternalProjectRelationships ext in p.externalRels)
                    findCandidates(pool, byProjectId, p, ext);
            }
            MissingExternal<DateTime, int, string, string>[] missing = pool.Where(p => !p.isInactive)
                .SelectMany(p => p.externalsToResolve.Select(e => (p, e)))
                .GroupBy(pe => (pe.e.project.ProjectId, pe.e.project.DataDate.HasValidDateTime ? pe.e.project.DataDate.DateTime : pe.p.DataDate))
                .Select(g => new MissingExternal<DateTime, int, string, string>(g.Key.Item2, g.Sum(pe => pe.e.relationships.Count + pe.e.numUnresolved), g.Key.Item1,
                    ValueOption.DefaultValue("", g.First().e.project.ProjectName)))
                .OrderBy(m => m.projId, StringComparer.Ordinal).ThenBy(m => m.dataDate).ToArray();
            token.ThrowIfCancellationRequested();

            string path = Path.Combine(xerDirectory, "External Relationships.xlsx");
            using (var package = new ExcelPackage())
            {
                var linkTrackingInfo = new Dictionary<int, LinkedPoolProjectTrackingInfo>();
                var poolLookup = new UtilFs.Collections.TypedIndexArray<PoolProject>(pool);
                var sheets = new List<ExcelWorksheet>();
                for (int i = 0; i < lineages.Count; i++)
                {
                    token.ThrowIfCancellationRequested();
                    ExcelWorksheet ws = package.Workbook.Worksheets.Add(string.Format("Lineage {0}", i + 1));
                    exportLineageDetail(useAutoFit, true, encoding, linkTrackingInfo, actStrings, poolLookup, i, lineages[i], ws);
                    sheets.Add(ws);
                }
                // Each mention of a snapshot links to where its lineage shows it.
                foreach (LinkedPoolProjectTrackingInfo info in linkTrackingInfo.Values.Where(t => t.destination.IsSome))
                {
                    LineageWorksheetRef to = info.destination.Value;
                    foreach (LineageWorksheetRef from in info.sources)
                    {
                        ExcelRange cell = sheets[from.lineageIdx].Cells[from.row, from.col];
                        cell.Hyperlink = new ExcelHyperLink(string.Format("'{0}'!{1}", sheets[to.lineageIdx].Name, ExcelCellBase.GetAddress(to.row, to.col)), Convert.ToString(cell.Value));
                        cell.Style.Font.Color.SetColor(Color.FromArgb(5, 99, 193));
                    }
                }
                exportMissingExternals(useAutoFit, missing, package.Workbook.Worksheets.Add("Missing Externals"));
                try
                {
                    package.SaveAs(new FileInfo(path));
                }
                catch (Exception)
                {
                    throw new XerCatalog.ErrorMessageException("The workbook \"" + path + "\" could not be saved (is it open in another program?).");
                }
            }
            Console.WriteLine("{0} file(s), {1} snapshot(s) in {2} lineage(s), {3} project(s) that could not be placed, {4} missing external project(s): {5}",
                files.Length, pool.Length, lineages.Count, results.Sum(countFailedProjects), missing.Length, path);
            return path;
        }
    }
}
