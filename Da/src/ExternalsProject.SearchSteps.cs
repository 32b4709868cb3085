/*
 * Helpers that turn parsed catalog files into pool projects for the search. Parsed files pass
 * through AllProjects or ScheduledProjects, which yield (fileIdx, stringSetId, project) entries.
 * RemapProjectIndices rewrites each project's activity indices into the merged string tables and
 * keys the result by (key, XerId). ToPoolProject reads those results to resolve each external
 * relationship, with TryAddExternalRelationship doing the per-relationship work.
 * RemapProjectIndices changes the project's own array in place, so running it a second time on the
 * same project would remap values that are already remapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Drarotro;
using static Drarotro.XerCatalogParser;
using MergeMetadata = Da.ExternalsProject.MergeInfo<int[], int[], int[], System.Collections.Generic.List<int>>;
using ParsedCatalog = Da.ExternalsProject.FileParseResult<int, Microsoft.FSharp.Core.FSharpResult<Drarotro.XerCatalogParser.FileCatalog2, Drarotro.XerCatalogParser.ParseFileCatalogError>, int>;

namespace Da;

public static partial class ExternalsProject
{
    /// <summary>
    /// Merges the upper half of the string sets with the remaining share of the CPUs.
    /// </summary>
    private static ActivityStrings MergeUpperHalf(MergeMetadata[] mergeMetadata, ActivityStrings[] sets, int numCpus)
    {
        // The upper half starts at Length / 2, so 5 sets give indices 2..4. It gets numCpus -
        // numCpus / 2 CPUs, so 5 CPUs give 3, the rounded-up share.
        ActivityStrings[] upperHalf = sets[(sets.Length / 2)..];
        return mergeSortActivityStrings(mergeMetadata, upperHalf, numCpus - numCpus / 2);
    }

    private static bool IsParseFailure(ParsedCatalog parsed) => parsed.result.IsError;

    private static bool LacksDataDate(CatalogProject2 proj) => !proj.DataDate.HasValidDateTime;

    /// <summary>
    /// This is not the complement of LacksDataDate. An external stub with a valid data date
    /// satisfies neither predicate.
    /// </summary>
    private static bool HasDataDate(CatalogProject2 proj) => !proj.IsExternalStub && proj.DataDate.HasValidDateTime;

    /// <summary>
    /// All projects of a successfully parsed file, tagged with the file and string set they came from.
    /// </summary>
    private static IEnumerable<(int, int, CatalogProject2)> AllProjects(ParsedCatalog parsed)
    {
        // A failed parse adds no projects instead of throwing.
        if (parsed.result.IsError)
        {
            return Enumerable.Empty<(int, int, CatalogProject2)>();
        }

        return parsed.result.ResultValue.projects
            .Select(proj => (parsed.fileIdx, parsed.stringSetId, proj));
    }

    /// <summary>
    /// Projects of a successfully parsed file that are not external stubs and carry a data date.
    /// </summary>
    private static IEnumerable<(int, int, CatalogProject2)> ScheduledProjects(ParsedCatalog parsed)
    {
        if (parsed.result.IsError)
        {
            return Enumerable.Empty<(int, int, CatalogProject2)>();
        }

        return parsed.result.ResultValue.projects
            .Where(HasDataDate)
            .Select(proj => (parsed.fileIdx, parsed.stringSetId, proj));
    }

    /// <summary>
    /// Translates a project's activity indices into the merged string tables.
    /// The project's activity id/name indices are remapped and sorted in place.
    /// </summary>
    private static Tuple<(TKey, int), (int[], Dictionary<int, CatalogActivity2>)> RemapProjectIndices<TKey>(
        MergeMetadata[] mergeMetadata,
        (TKey key, int stringSetId, CatalogProject2 proj) entry)
    {
        // TKey is whatever the caller pairs with the project. ToPoolProject later looks results up
        // by (fileIdx, XerId), so it expects fileIdx here.
        var (key, stringSetId, proj) = entry;

        // This is the project's own array, not a copy. The remapping and sort below change
        // proj.ActivityIdNameIndices itself, and the same array is returned.
        int[] nameIndices = proj.ActivityIdNameIndices;
        int[] idNameMapping = mergeMetadata[stringSetId].actIdNameMapping;
        for (int i = 0; i < nameIndices.Length; i++)
        {
            nameIndices[i] = idNameMapping[nameIndices[i]];
        }
        // The sort runs after remapping, so the order follows the merged table indices rather than
        // the file-local ones.
        Array.Sort(nameIndices);

        var activities = new Dictionary<int, CatalogActivity2>();
        int[] idMapping = mergeMetadata[stringSetId].actIdMapping;
        int[] nameMapping = mergeMetadata[stringSetId].actNameMapping;
        foreach (CatalogActivity2 act in proj.Activities)
        {
            int id = idMapping[act.idIdx];
            int name = nameMapping[act.nameIdx];
            // Add throws if two activities remap to the same id.
            activities.Add(id, new CatalogActivity2(id, name, act.remStart, act.remFinish, act.calId));
        }

        return Tuple.Create((key, proj.XerId), (nameIndices, activities));
    }

    /// <summary>
    /// Builds a pool project together with its resolved relationships to external projects.
    /// </summary>
    private static PoolProject ToPoolProject(
        MergeMetadata[] mergeMetadata,
        Dictionary<(int, int), (CatalogProject2, FSharpValueOption<int>)> projXerIdLookup,
        Dictionary<(int, int), (int[], Dictionary<int, CatalogActivity2>)> indexLookups,
        (int fileIdx, int stringSetId, CatalogProject2 proj) entry)
    {
        var (fileIdx, stringSetId, proj) = entry;
        // indexLookups must already hold this project and every external project it references
        // from the same file, or the indexer throws.
        var (nameIndices, activities) = indexLookups[(fileIdx, proj.XerId)];
        int[] idMapping = mergeMetadata[stringSetId].actIdMapping;

        CatalogExternalProjectRelationships[] externals = proj.ExternalRelationshipProjects;
        ArgumentNullException.ThrowIfNull(externals);

        var externalProjects = new ExternalProjectRelationships[externals.Length];
        for (int n = 0; n < externals.Length; n++)
        {
            CatalogExternalProjectRelationships ext = externals[n];
            var relationships = new Dictionary<RelationshipIdentity, ExternalRelationshipInfo>();
            var (_, externalActivities) = indexLookups[(fileIdx, ext.project)];
            int unresolved = 0;

            foreach (CatalogExternalRelationship rel in ext.predRelationships)
            {
                // For predecessor relationships, the related activity is the predecessor and lives
                // in the external project. Both ids are remapped with this project's string set
                // mapping, and the flag is true.
                var identity = new RelationshipIdentity(idMapping[rel.relatedActIdIndex], idMapping[rel.actIdIndex], rel.relType, true);
                if (!TryAddExternalRelationship(relationships, identity, externalActivities, activities, rel))
                {
                    unresolved++;
                }
            }

            foreach (CatalogExternalRelationship rel in ext.succRelationships)
            {
                // Successor relationships swap the roles: this project's activity is the
                // predecessor, and the flag is false.
                var identity = new RelationshipIdentity(idMapping[rel.actIdIndex], idMapping[rel.relatedActIdIndex], rel.relType, false);
                if (!TryAddExternalRelationship(relationships, identity, activities, externalActivities, rel))
                {
                    unresolved++;
                }
            }

            // The external project's pool index is kept as an option and may be ValueNone.
            var (externalProj, externalPoolIdx) = projXerIdLookup[(fileIdx, ext.project)];
            externalProjects[n] = new ExternalProjectRelationships(relationships, unresolved, externalProj, externalPoolIdx, new List<(int, double)>());
        }

        // Value requires this project's own pool index to be ValueSome.
        int poolIdx = projXerIdLookup[(fileIdx, proj.XerId)].Item2.Value;
        DateTime dataDate = proj.DataDate.DateTime;
        FSharpValueOption<DateTime> plannedStart = proj.PlannedStart.HasValidDateTime
            ? FSharpValueOption<DateTime>.NewValueSome(proj.PlannedStart.DateTime)
            : FSharpValueOption<DateTime>.ValueNone;

        // The trailing arguments are fixed starting values: false, no similarity match,
        // int.MinValue and false.
        return new PoolProject(
            poolIdx,
            proj,
            dataDate,
            plannedStart,
            nameIndices,
            activities,
            externalProjects,
            false,
            FSharpValueOption<SimilarityMatch>.ValueNone,
            int.MinValue,
            false);
    }

    /// <summary>
    /// Records a relationship when both its predecessor and successor activity are known.
    /// </summary>
    private static bool TryAddExternalRelationship(
        Dictionary<RelationshipIdentity, ExternalRelationshipInfo> relationships,
        RelationshipIdentity identity,
        Dictionary<int, CatalogActivity2> predecessors,
        Dictionary<int, CatalogActivity2> successors,
        CatalogExternalRelationship rel)
    {
        // A missing end on either side reports failure without storing anything. The caller counts
        // that as an unresolved relationship.
        if (!predecessors.TryGetValue(identity.PredActId, out CatalogActivity2 pred)
            || !successors.TryGetValue(identity.SuccActId, out CatalogActivity2 succ))
        {
            return false;
        }

        RelationshipType relType = identity.RelType;
        // The relationship type picks which end of each activity is stored. For FS, predDate is
        // pred.remFinish and succDate is succ.remStart. For SF, the dates are pred.remStart and
        // succ.remFinish.
        int predDate = relType == RelationshipType.SS || relType == RelationshipType.SF
            ? pred.remStart
            : pred.remFinish;
        int succDate = relType == RelationshipType.FF || relType == RelationshipType.SF
            ? succ.remFinish
            : succ.remStart;

        // The indexer overwrites any entry with the same identity. A duplicate is still counted as
        // resolved but is stored only once.
        relationships[identity] = new ExternalRelationshipInfo(pred.nameIdx, succ.nameIdx, predDate, succDate, rel.relEarlyFinish, rel.relLateStart);
        return true;
    }

    private static DateTime DataDateOf(PoolProject proj) => proj.DataDate;

    /// <summary>
    /// As an ascending sort key, the negation puts the highest score first. Scores 0.9 and 0.4
    /// become -0.9 and -0.4.
    /// </summary>
    private static double NegatedScore((int, double) candidate) => -candidate.Item2;

    /// <summary>
    /// Tuples compare element by element: data date first, then successor similarity. The negated
    /// unresolved count makes a project with fewer unresolved external projects compare larger.
    /// </summary>
    private static (DateTime, double, int) RankKey(PoolProject p) =>
        (p.DataDate, p.SuccessorSimilarity, -p.CountUnresolvedExternalProjs());

    /// <summary>
    /// The returned action captures i and bucket, so each call only supplies the index handed to
    /// SearchBucket.
    /// </summary>
    private static Action<int> SearchBucketFrom(
        DataDateBucket[] poolBuckets,
        FSharpRef<int> totalSkippedBuckets,
        FSharpRef<int> prunes,
        int i,
        DataDateBucket bucket) =>
        index => SearchBucket(poolBuckets, i, bucket, totalSkippedBuckets, prunes, index);
}
