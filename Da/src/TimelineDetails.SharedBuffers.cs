/*
 * Holds static collections and a string builder shared by every part of TimelineDetails; readonly
 * fixes only each reference, so contents persist between uses until cleared.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Collections.Extensions;
using Drarotro;
namespace Da;

public static partial class TimelineDetails
{
    internal readonly static Dictionary<int, TimelineAggregation.Impacts> cache = [];

    internal readonly static List<(int, TimelineAggregation.Impacts)> cache2 = [];
    internal readonly static StringBuilder sb = new();

    /// <summary>
    /// Each int key can hold several (int, RelationshipType) pairs.
    /// </summary>
    internal readonly static MultiValueDictionary<int, (int, RelationshipType)> mv = new();

    internal readonly static List<(DiffType, int, int)> diffList = [];

    internal readonly static List<int> fragnetTaskWfIds = [];

    internal readonly static List<int> toDeleteDiffs = [];

    internal readonly static List<(int, int)> newComps = [];

    internal readonly static List<int> tempListInts = [];

    /// <summary>
    /// Starts at zero and, unlike the fields above, can be reassigned.
    /// </summary>
    internal static int gridFontSize = 0;
}
