/*
 * Maps each progress arrow type to its category, grouping actual, remaining and planned variants
 * into Start or Dur.
 */
using System;

namespace Da.Arrows;

public static partial class Core
{
    /// <summary>
    /// Any other value, such as an undefined cast integer, throws rather than falling back to a
    /// default category.
    /// </summary>
    public static ProgressArrowCategory getArrowCategory (ProgressArrowType arrowType) =>
        arrowType switch
        {
            ProgressArrowType.ActualStart or ProgressArrowType.RemStart or ProgressArrowType.Start => ProgressArrowCategory.Start,
            ProgressArrowType.ActualDur or ProgressArrowType.RemDur or ProgressArrowType.Dur => ProgressArrowCategory.Dur,
            _ => throw new Exception("impossible"),
        };
}
