/*
 * Supports matching projects across XER files: it compares streams byte by byte, runs a directory
 * scan that reports errors to the console, and supplies structural ordering, hashing and equality
 * for relationship and pool-project records. Parsing fills pooled activity string sets, each
 * tagged with an id. The merge folds those sets into one and records, per set id, index-mapping
 * arrays and the ids of the sets merged into it. Those mappings are composed from the root
 * downward, so the merge must run before the reordering. Candidate predecessor/successor project
 * pairs are gated on project id and planned start, then scored from 0 to 1 by how well their
 * relationships and names agree.
 */
using Da.Cs;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Drarotro.Cs;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Text;
using static Drarotro.XerCatalogParser;

#nullable enable
namespace Da;

/// <summary>
/// used to compute projects which are connected to the specified projects (somewhere up in the chain of relationships)
/// but aren't part of the specified projects
/// </summary>
public static partial class ExternalsProject
{
    public static int TargetBucketSize =>
        targetBucketSize;

    /// <summary>
    /// Fills the buffer from the stream until the buffer is full or a read returns 0 at end of
    /// stream, and returns only the filled prefix. A short result therefore means the stream is
    /// exhausted, because Read may return fewer bytes than asked without being at the end.
    /// </summary>
    public static Span<byte> readIntoBuffer(Stream stream, Span<byte> buffer)
    {
        int count = 0;
        bool keepReading = true;

        while (keepReading)
        {
            // Reads into the unfilled tail only, so bytes from earlier partial reads are kept.
            var read = stream.Read(buffer.Slice(count));

            if (read == 0)
            {
                keepReading = false;
            }
            else
            {
                count += read;
                keepReading = count < buffer.Length;
            }
        }

        return buffer.Slice(0, count);
    }

    /// <summary>
    /// Compares the two streams chunk by chunk from their current positions. Because readIntoBuffer
    /// always fills a whole buffer unless the stream ends, chunks line up only when both buffers
    /// have the same length. With zero-length buffers the first slices are empty and the method
    /// returns true without reading, so buffers need a nonzero length.
    /// </summary>
    public static bool areStreamsEqual
        (Stream stream1, Stream stream2, Span<byte> buffer1, Span<byte> buffer2)
    {
        bool result = true;
        bool keepComparing = true;

        while (keepComparing)
        {
            var bytes1 = readIntoBuffer(stream1, buffer1);
            var bytes2 = readIntoBuffer(stream2, buffer2);
            var equal = bytes1.SequenceEqual(bytes2);

            // Stops on the first differing chunk, or when both chunks are empty, which means both
            // streams ended together. If only one stream has ended, its empty chunk differs from
            // the other's data and the result is false.
            if (!equal || bytes1.Length == 0)
            {
                result = equal;
                keepComparing = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Method which searches the current directory (specified by the 'xerDirectory' argument) for all '.xer' files and logs
    /// the ones which have projects with relationships to projects outside of the current directory's projects
    /// </summary>
    public static void run(bool includeSubDirectories, string xerDirectory)
    {
        try
        {
            // The code-pages provider must be registered before GetEncoding(1252) is called,
            // because .NET Core ships only a few encodings by default and the call would otherwise
            // throw.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            runInternal(true, CancellationToken.None, Encoding.GetEncoding(1252), includeSubDirectories, xerDirectory);
        }
        catch (Exception e)
        {
            // Every failure is reported on the console instead of being rethrown. Error-message
            // exceptions print their own text, cancellation is silent, and anything else prints a
            // generic message. The "scanned" line below is printed in every case.
            switch (e)
            {
            case XerCatalog.ErrorMessageException errorMessageException:
                Console.WriteLine(errorMessageException.Data0);

                break;
            case OperationCanceledException: break;
            default:
                Console.WriteLine("Could not scan the .xer files; please contact Belrovel.");

                break;
            }
        }
        
        Console.WriteLine($"\nscanned {xerDirectory}\n");
    }

    /// <summary>
    /// Orders relationship records by predActivityId, then succActivityId, then lateStart, then
    /// lateFinish. A later field is consulted only when all earlier ones are equal. The optional
    /// dates are compared with F#'s generic comparer, and unitVar is not used.
    /// </summary>
    internal static int compareExternalRelationshipInfo(ExternalRelationshipInfo info, ExternalRelationshipInfo obj,
            Unit unitVar)
    {
        var comp = LanguagePrimitives.GenericComparer;

        // Uses explicit comparisons instead of subtraction, so the result is always -1, 0 or 1 and
        // cannot overflow for extreme ids.
        var n = info.predActivityId > obj.predActivityId ? 1 : info.predActivityId < obj.predActivityId ? -1 : 0;
        if (n < 0)
        {
            return n;
        }
        if (n > 0)
        {
            return n;
        }
        var num = info.succActivityId > obj.succActivityId ? 1 : info.succActivityId < obj.succActivityId ? -1 : 0;
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }

        var valueOption = info.lateStart;
        var option = obj.lateStart;
        num = valueOption.CompareTo(option, comp);
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }

        valueOption = info.lateFinish;
        option = obj.lateFinish;
        return valueOption.CompareTo(option, comp);
    }

    /// <summary>
    /// A nonzero incoming n is returned as is; otherwise the fields are compared
    /// in the same order as in compareExternalRelationshipInfo.
    /// </summary>
    internal static int compareExternalRelationshipInfoWith(IComparer comp, ExternalRelationshipInfo info,
            ExternalRelationshipInfo objTemp, int n, Unit unitVar)
    {
        // Lets a caller chain this after an earlier comparison, because any decided result passes
        // through unchanged.
        if (n != 0)
        {
            return n;
        }
        var num = info.predActivityId > objTemp.predActivityId ? 1 : info.predActivityId < objTemp.predActivityId ? -1 : 0;
        
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }
        num = info.succActivityId > objTemp.succActivityId ? 1 : info.succActivityId < objTemp.succActivityId ? -1 : 0;
        
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }
        var valueOption = info.lateStart;
        var option = objTemp.lateStart;
        // Only the optional date fields use the supplied comparer; the integer ids are compared
        // directly.
        num = valueOption.CompareTo(option, comp);
        if (num < 0)
        {
            return num;
        }
        if (num > 0)
        {
            return num;
        }
        valueOption = info.lateFinish;
        option = objTemp.lateFinish;
        return valueOption.CompareTo(option, comp);
    }

    /// <summary>
    /// Combines the hash of each field in a fixed order with the same mixing step: hash = constant
    /// + (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). Reordering these lines changes every
    /// result. Example: starting from 0 with isInLineage true, the first step gives -1640531527 +
    /// (1 + 0 + 0) = -1640531526.
    /// </summary>
    internal static int hashPoolProject(IEqualityComparer comp, PoolProject project, Unit unitVar)
    {
        var hash = 0;
        hash = -1640531527 + ((project.isInLineage ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (project.linkId + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (project.successor.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + ((project.isInactive ? 1 : 0) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic(comp, project.externalRels) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic(comp, project.activities) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare
                                  .GenericHashWithComparerIntrinsic(
                                      comp, project.nameIndices) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (project.plannedStart.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare
            .GenericHashWithComparerIntrinsic(comp, project.snapshotDate) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (comp.GetHashCode(project.project) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (project.poolIdx + ((hash << 6) + (hash >> 2)));
        return hash;
    }

    /// <summary>
    /// Compares a subset of the fields that are hashed above; project, snapshotDate and the pool
    /// project id are not compared here.
    /// </summary>
    internal static bool equalsPoolProject(PoolProject project, PoolProject obj, IEqualityComparer comp, Unit unitVar)
    {
        // Checks fields one at a time in a fixed order (plannedStart, nameIndices, activities,
        // externalRels, isInactive, successor, linkId, isInLineage) and returns false at the first
        // mismatch. Collection fields use F# structural equality with the supplied comparer.
        var valueOption = project.plannedStart;
        var option = obj.plannedStart;
        if (valueOption.Equals(option, comp))
        {
            if (LanguagePrimitives.HashCompare
                    .GenericEqualityWithComparerIntrinsic(comp, project.nameIndices, obj.nameIndices))
            {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, project.activities, obj.activities))
                {
                    if (LanguagePrimitives.HashCompare
                            .GenericEqualityWithComparerIntrinsic(comp, project.externalRels, obj.externalRels))
                    {
                        if (project.isInactive == obj.isInactive)
                        {
                            var option2 = project.successor;
                            var option3 = obj.successor;
                            if (option2.Equals(option3, comp))
                            {
                                if (project.linkId == obj.linkId)
                                {
                                    return project.isInLineage == obj.isInLineage;
                                }
                                return false;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    
    /// <summary>
    /// Helper functions for writing data to a Excel worksheet
    /// </summary>
    internal static FSharpFunc<ExcelRange, Unit> writeLabel(DateTime date)
    {
        // Returns a closure that captures the date and writes it once F# code applies it to a cell
        // range.
        return new WriteLabelFunc(date);
    }
    
    internal static FSharpFunc<ExcelRange, Unit> writeDate(DateTime date)
    {
        return new WriteDateFunc(date);
    }

    /// <summary>
    /// Two dictionaries count as the same when they have equal sizes and every key of rows1 is in
    /// rows2 with a structurally equal value. Because keys are unique and the counts match, this
    /// also proves that rows2 has no extra keys. Example: {a:1,b:2} and {b:2,a:1} are the same;
    /// {a:1} and {a:2} are not.
    /// </summary>
    private static bool areRowsSame<TKey, TValue>(Dictionary<TKey, TValue> rows1, Dictionary<TKey, TValue> rows2)
    {
        if (rows1.Count != rows2.Count)
        {
            return false;
        }
        var result = true;
        
        foreach (var keyValuePair in rows1)
        {
            var found = UtilFs.General.tryGetValue(rows2, keyValuePair.Key);

            if (found.IsSome
                && LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(found.Value, keyValuePair.Value))
            {
                continue;
            }

            result = false;
        }
        
        return result;
    }
    
    /// <summary>
    /// Writes one styled header cell at the current row and column and then advances the shared
    /// column counter. Repeated calls therefore fill a row from left to right, and the caller must
    /// move the row counter itself.
    /// </summary>
    private static void cellHeader<T>(ExcelWorksheet ws, FSharpRef<int> row, FSharpRef<int> col, T label,
            Color labelColor, Color fillColor)
    {
        ExcelRangeBase excelRangeBase = ws.Cells[row.contents, col.contents];
        // The column is advanced before styling, but the range was already captured above, so the
        // styling still applies to the cell just written.
        col.contents++;
        excelRangeBase.Value = label;
        excelRangeBase.Style.Fill.PatternType = ExcelFillStyle.Solid;
        excelRangeBase.Style.Fill.BackgroundColor.SetColor(fillColor);
        excelRangeBase.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        excelRangeBase.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        excelRangeBase.Style.Font.Size = 10f;
        excelRangeBase.Style.Font.Color.SetColor(labelColor);
        excelRangeBase.Style.Border.Top.Style = ExcelBorderStyle.Thin;
        excelRangeBase.Style.Border.Top.Color.SetColor(Color.White);
        excelRangeBase.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
        excelRangeBase.Style.Border.Bottom.Color.SetColor(Color.White);
    }

    /// <summary>
    /// Returns a closure bound to a row key that is later applied to a count dictionary.
    /// </summary>
    private static FSharpFunc<Dictionary<T, int>, Unit> writeCounts<T>(T row)
    {
        return new WriteCountsFunc<T>(row);
    }

    /// <summary>
    /// Takes a free string set from the pool if one is available. Otherwise it creates an empty one
    /// with the next id. The id counter is locked so concurrent callers never get the same id.
    /// Example: with the counter at 0, two fresh sets get ids 1 and 2.
    /// </summary>
    private static ActivityStrings convertActivityStringSetsToActivityStrings
    (ConcurrentStack<ActivityStrings> activityStringSets, FSharpRef<int> nextActivityStringSetId, Unit unitVar0)
    {
        switch (activityStringSets.TryPop(out var item))
        {
        case false:
            int nextId;
            lock (nextActivityStringSetId)
            {
                nextActivityStringSetId.contents++;
                nextId = nextActivityStringSetId.contents;
            }
            return new ActivityStrings(nextId, new ByteStringSet2(),
                new ByteStringSet2(), new ByteStringSet2());
        default:
            return item;
        }
    }
    
    /// <summary>
    /// Parses files[startInc] up to, but not including, files[finishExc], interning activity ids,
    /// names and id-name pairs into the given set. T1 and T2 are accepted but unused. Each result
    /// is stored at its file's index, so parallel callers that handle disjoint ranges never write
    /// the same slot.
    /// </summary>
    private static ActivityStrings upsertActivityStrings<T1, T2>(CancellationToken token, Encoding encoding,
            FileParseResult<int, FSharpResult<FileCatalog2, ParseFileCatalogError>, int>[] results, string[] files,
            int startInc, int finishExc, T1 ignored1, T2 ignored2, ActivityStrings activityStrings)
    {
        for (var j = startInc; j < finishExc; j++)
        {
            var path = files[j];

            var result = ParseFileCatalog2
                (token, activityStrings.activityIds, activityStrings.activityNames, activityStrings.activityIdNames,
                    encoding, path);

            // Records which set's ids produced this result; the merge mappings for that set are
            // later found by this id.
            results[j] = new FileParseResult<int, FSharpResult<FileCatalog2, ParseFileCatalogError>, int>(j, result,
                activityStrings.activityStringsId);
        }
        return activityStrings;
    }

    /// <summary>
    /// Merges sequentially into sets[0]. For every other set, GetOrAdd fills arrays sized to that
    /// set's string counts, which are then stored under that set's id, and the set becomes a child
    /// of sets[0]. sets[0] then gets identity mappings over its grown counts.
    /// </summary>
    private static ActivityStrings mergeActivityStrings
        (MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata, ActivityStrings[] sets, Unit unitVar)
    {
        var activityStrings = sets[0];
        var list = new List<int>();
        for (var i = 1; i < sets.Length; i++)
        {
            var activityStrings2 = sets[i];
            var array = new int[activityStrings2.activityIds.Count];
            var array2 = new int[activityStrings2.activityNames.Count];
            var array3 = new int[activityStrings2.activityIdNames.Count];
            activityStrings.activityIds.GetOrAdd(activityStrings2.activityIds, array);
            activityStrings.activityNames.GetOrAdd(activityStrings2.activityNames, array2);
            activityStrings.activityIdNames.GetOrAdd(activityStrings2.activityIdNames, array3);
            // The constructor takes the id mapping, then the id-name mapping, then the name
            // mapping, so array3 comes before array2 here and in mergeSortActivityStrings.
            mergeMetadata[activityStrings2.activityStringsId] = new MergeInfo<int[], int[], int[], List<int>>(array,
                array3, array2, new List<int>());
            list.Add(activityStrings2.activityStringsId);
        }
        var array4 = new int[activityStrings.activityIds.Count];
        var array5 = new int[activityStrings.activityNames.Count];
        var array6 = new int[activityStrings.activityIdNames.Count];
        // An identity mapping, for example [0,1,2] for three ids, so the root translates its own
        // indices to themselves during composition.
        DataProcessing.FillIncreasing(array4, 0);
        DataProcessing.FillIncreasing(array5, 0);
        DataProcessing.FillIncreasing(array6, 0);
        mergeMetadata[activityStrings.activityStringsId] = new MergeInfo<int[], int[], int[], List<int>>(array4,
            array6, array5, list);
        return activityStrings;
    }
    
    /// <summary>
    /// With one CPU or fewer than four sets it merges sequentially. Otherwise two tasks each
    /// produce a merged half, and the second half's root is folded into the first's. The result is
    /// a tree of mappings rooted at the returned set's id, ready for reorderActivityStringMappings.
    /// </summary>
    private static ActivityStrings mergeSortActivityStrings
        (MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata, ActivityStrings[] sets, int numCpus)
    {
        switch (numCpus == 1 || sets.Length < 4)
        {
        default:
        {
            var t = Task.Run(new Func<ActivityStrings>(new MergeFirstHalf(mergeMetadata, sets, numCpus).Invoke));
            var activityStrings = Task.Run(
                new Func<ActivityStrings>(new MergeSecondHalf(mergeMetadata, sets, numCpus).Invoke));
            // Result blocks until each task finishes; a failure inside a task surfaces here
            // wrapped in an AggregateException.
            var result = t.Result;
            var result2 = activityStrings.Result;
            // Reuses the second root's existing mapping arrays as output. They were sized from its
            // counts, which do not change until it is merged here.
            result.activityIds.GetOrAdd(result2.activityIds, mergeMetadata[result2.activityStringsId].actIdMapping);
            result.activityNames.GetOrAdd(result2.activityNames,
                mergeMetadata[result2.activityStringsId].actNameMapping);
            result.activityIdNames.GetOrAdd(result2.activityIdNames,
                mergeMetadata[result2.activityStringsId].actIdNameMapping);
            // The first root's strings grew, so its identity mappings are rebuilt over the new
            // counts, while its existing child list is kept and the second root is appended to it.
            var array = new int[result.activityIds.Count];
            var array2 = new int[result.activityNames.Count];
            var array3 = new int[result.activityIdNames.Count];
            DataProcessing.FillIncreasing(array, 0);
            DataProcessing.FillIncreasing(array2, 0);
            DataProcessing.FillIncreasing(array3, 0);
            var mergeChildren = mergeMetadata[result.activityStringsId].mergeChildren;
            mergeChildren.Add(result2.activityStringsId);
            mergeMetadata[result.activityStringsId] = new MergeInfo<int[], int[], int[], List<int>>(array, array3,
                array2, mergeChildren);
            return result;
        }
        case true:
            return mergeActivityStrings(mergeMetadata, sets, null);
        }
    }

    /// <summary>
    /// This function's purpose is to combine the mappings between all child activity string sets and the given
    /// activity string set (which itself is treated like a child)
    /// 
    /// e.g., assume that we have a tree where each node has 1-4 children and use integers for the names.
    /// 
    /// if we the root node is 5 with children 1, 2, 3, then to get the activity string mappings for 5 we need to merge
    /// the mapping of 1 with 5, of 2 with 5, and of 3 with 5 (we don't need to do anything for 5, since its the root).
    /// gotta do the same for every other node obviously.
    /// </summary>
    private static void reorderActivityStringMappings
        (MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata, int setId)
    {
        // Call this with the root id after the merge. Each child's mapping is composed with its
        // parent's before recursing, so grandchildren are composed with a mapping that already
        // reaches the root. Reversing those two steps would leave grandchildren one level short.
        ReadOnlySpan<int> actIdMappings = mergeMetadata[setId].actIdMapping.AsSpan();
        ReadOnlySpan<int> actNameMappings = mergeMetadata[setId].actNameMapping.AsSpan();
        ReadOnlySpan<int> actIdNameMappings = mergeMetadata[setId].actIdNameMapping.AsSpan();
        var mergeChildren = mergeMetadata[setId].mergeChildren;

        foreach (var item in mergeChildren)
        {
            composeMappings(actIdMappings, mergeMetadata[item].actIdMapping.AsSpan());
            composeMappings(actNameMappings, mergeMetadata[item].actNameMapping.AsSpan());
            composeMappings(actIdNameMappings, mergeMetadata[item].actIdNameMapping.AsSpan());
            reorderActivityStringMappings(mergeMetadata, item);
        }
    }

    private static int countFailedProjects
        (FileParseResult<int, FSharpResult<FileCatalog2, ParseFileCatalogError>, int> result)
    {
        // Unparsed files add nothing here. Parsed files add the catalog's own failure count plus
        // the projects that pass ProjectCountFilter.
        var parsed = result.result;
        if (parsed.IsError)
        {
            return 0;
        }
        var catalog = parsed.ResultValue;
        return catalog.numFailedProjects + SeqModule.Length(
            SeqModule.Filter(ProjectCountFilter.Instance, (IEnumerable<CatalogProject2>)catalog.projects));
    }

    /// <summary>
    /// Returns a closure over the merge mappings that builds per-project lookups, so parse results
    /// from different sets can be translated through their set's mapping.
    /// </summary>
    private static FSharpFunc<
        ValueTuple<T, int, CatalogProject2>, Tuple<
            ValueTuple<T, int>,
            ValueTuple<int[], Dictionary<int, CatalogActivity2>>>> buildActivityLookups<T>
        (MergeInfo<int[], int[], int[], List<int>>[] mergeMetadata)
    {
        return new BuildActivityLookupsFunc<T>(mergeMetadata);
    }

    /// <summary>
    /// Every relationship on one side must have its direction-flipped counterpart on the other
    /// side, and the reverse must also hold, or the result is none. If all pairs are present, the
    /// score is 1.0 when every pair of values is equal and 0.8 otherwise. Example: two keys each,
    /// all found, one value differing gives 0.8. Two empty lookups give 1.0.
    /// </summary>
    private static FSharpValueOption<double> compareRelationshipLookups<T>
        (Dictionary<RelationshipIdentity, T> relLookup1, Dictionary<RelationshipIdentity, T> relLookup2)
    {
        var allFound = true;
        var allEqual = true;

        foreach (var keyValuePair in relLookup1)
        {
            var other = UtilFs.General.tryGetValue(relLookup2, keyValuePair.Key.FlipDirection());
            if (other.IsSome)
            {
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(keyValuePair.Value, other.Value))
                {
                    allEqual = false;
                }
            }
            else
            {
                allFound = false;
            }
        }

        // Exits early because a missing counterpart already rules out a match, so the second pass
        // is skipped.
        if (!allFound)
        {
            return FSharpValueOption<double>.ValueNone;
        }

        foreach (var keyValuePair2 in relLookup2)
        {
            if (!relLookup1.ContainsKey(keyValuePair2.Key.FlipDirection()))
            {
                allFound = false;
            }
        }

        if (allFound)
        {
            return FSharpValueOption<double>.NewValueSome(allEqual ? 1d : 0.8);
        }
        return FSharpValueOption<double>.ValueNone;
    }
    
    /// <summary>
    /// Looks up each relationship's far-side activity by index. If any activity is missing, the
    /// result is none. The name index stored for the far side (the predecessor's when the key is a
    /// predecessor, otherwise the successor's) must equal the activity's nameIdx for a score of
    /// 1.0, and any mismatch gives 0.8. An empty relationship lookup scores 1.0.
    /// </summary>
    private static FSharpValueOption<double> calculateRelscore
        (Dictionary<RelationshipIdentity, ExternalRelationshipInfo> relLookup,
            Dictionary<int, CatalogActivity2> actLookup)
    {
        var flag = true;
        var flag2 = true;
        
        foreach (var keyValuePair in relLookup)
        {
            var key = keyValuePair.Key;
            var found = UtilFs.General.tryGetValue(actLookup, key.RelatedActIdIndex);

            if (found.IsSome)
            {
                var schedActivity = found.Value;
                int x;
                if (key.isPredecessor)
                {
                    x = keyValuePair.Value.predNameIdx;
                }
                else
                {
                    x = keyValuePair.Value.succNameIdx;
                }
                if (x != schedActivity.nameIdx)
                {
                    flag2 = false;
                }
            }
            else
            {
                flag = false;
            }
        }
        
        FSharpValueOption<double> result2;
        switch (flag)
        {
        default:
            result2 = FSharpValueOption<double>.ValueNone;
            break;
        case true:
            if (flag2)
            {
                result2 = FSharpValueOption<double>.NewValueSome(1.0);
            }
            else
            {
                result2 = FSharpValueOption<double>.NewValueSome(0.8);
            }
            break;
        }

        return result2;
    }
    
    private static FSharpValueOption<double> getRelationshipScore
        (PoolProject predProj, ExternalProjectRelationships extPredProj, PoolProject succProj,
            ExternalProjectRelationships extSuccProj, Unit unitVar)
    {
        // The relationship comparison decides whether there is a score at all; the project names
        // only scale it.
        var option = compareRelationshipLookups(extPredProj.relationships, extSuccProj.relationships);
        if (option.IsSome)
        {
            var namesMatch =
                predProj.projectInfo.ProjectName.Equals(extPredProj.externalProject.ProjectName,
                    LanguagePrimitives.GenericEqualityComparer)
                && succProj.projectInfo.ProjectName.Equals(extSuccProj.externalProject.ProjectName,
                    LanguagePrimitives.GenericEqualityComparer);

            // Both names matching keeps the relationship score, and any name mismatch multiplies
            // it by 0.9. Example: 1.0 becomes 0.9, and 0.8 becomes 0.72.
            switch (option.Value)
            {
            case 1d when namesMatch:
                return FSharpValueOption<double>.NewValueSome(1d);
            default:
            {
                var num = option.Value;
                return FSharpValueOption<double>.NewValueSome(namesMatch
                    ? num
                    : (num * 0.9));
            }
            }
        }
        else
        {
            return FSharpValueOption<double>.ValueNone;
        }
    }
    
    /// <summary>
    /// Scores a pair only when both the predecessor and successor projects match their external
    /// records on project id (ordinal string comparison) and on planned start. Otherwise it returns
    /// none and getRelationshipScore is never called.
    /// </summary>
    private static FSharpValueOption<double> hasMatchingProjectIdAndPlannedStart
        (PoolProject predProj, ExternalProjectRelationships extPredProj, PoolProject succProj,
            ExternalProjectRelationships extSuccProj)
    {
        bool isMatch;
        if (string.Equals(predProj.projectInfo.ProjectId, extPredProj.externalProject.ProjectId)
            && predProj.projectInfo.PlannedStart.Equals(
                extPredProj.externalProject.PlannedStart, LanguagePrimitives.GenericEqualityComparer))
        {
            switch (!string.Equals(succProj.projectInfo.ProjectId, extSuccProj.externalProject.ProjectId))
            {
            case false:
                isMatch = succProj.projectInfo.PlannedStart.Equals(
                    extSuccProj.externalProject.PlannedStart, LanguagePrimitives.GenericEqualityComparer);
                break;
            default: isMatch = false;
                break;
            }
        }
        else
        {
            isMatch = false;
        }
        switch (isMatch)
        {
        case false:
            return FSharpValueOption<double>.ValueNone;
        default:
            return getRelationshipScore(predProj, extPredProj, succProj, extSuccProj, null);
        }
    }
}
