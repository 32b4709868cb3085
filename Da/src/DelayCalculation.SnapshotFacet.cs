/*
 * Declares a nested enum of snapshot facets inside the partial DelayCalculation class.
 */
namespace Da;

public static partial class DelayCalculation
{
    /// <summary>
    /// Members get implicit values 0 to 14 in declaration order, so inserting or reordering members
    /// changes their numbers.
    /// </summary>
    internal enum SnapshotFacet
    {
        CalRevision,
        ActExistence,
        ActCalendarId,
        ActType,
        ActConstraint,
        ActRemDuration,
        ActSuspendResume,
        ActActualStart,
        ActActualFinish,
        ActWbsNode,
        ActName,
        WbsNodeExistence,
        WbsNodeName,
        RelExistence,
        RelLag
    }
}
