/*
 * Sets the report's starting id and initial capacity and creates the shared arrow comparer, all
 * once when this class is first used.
 */
using System.Collections.Generic;
using Da.Shared;

namespace Da.StartupCode.Arrows
{
    internal static class Core
    {
        internal static readonly IComparer<Arrow> arrowComparer;
        internal static int baposNextGenerationId;

        static Core()
        {
            Da.Arrows.Core.BasicAnalysisPeriodReport.nextId = 0;
            Da.Arrows.Core.BasicAnalysisPeriodReport.initialCapacity = 13;
            arrowComparer = new Da.Arrows.Core.ArrowComparer();
        }
    }
}
