using System.Collections.Generic;
using System.Linq;
using Drarotro;
using Microsoft.FSharp.Core;

namespace Da
{
    /// <summary>The program's conversions between the .xer reader's project records and its own.</summary>
    public static partial class Helpers
    {
        /// <summary>
        /// The program's record of a project of an .xer file. The caller has checked that the
        /// project has a data date. The file is read with the default encoding (the first of
        /// Types.encodings), and every project of the file, stubs included, is kept by xer id.
        /// </summary>
        public static Types.ProjectInfoSDA convertToProjectInfoSDA(XerFileProjects fileProjects, ProjectInfo p) =>
            new Types.ProjectInfoSDA(p.XerId, p.ContainingFile, Types.encodings[0].encoding, p.ProjectId, p.ProjectName, p.RootWbsXerId,
                p.DataDate.Value, p.DataDate, p.PlannedStart, p.CurrentFinish, p.MustFinishBy, p.DefaultCalendarXerId, p.CriticalPathType,
                p.IsExternalStub, false,
                fileProjects.normalProjects.Concat(fileProjects.externalStubProjects).ToDictionary(q => q.XerId));

        /// <summary>A relationship type as P6 abbreviates it: FS, SS, FF or SF.</summary>
        public static string printRelTypeAbbrev(RelationshipType relType) => relType switch
        {
            RelationshipType.FS => "FS",
            RelationshipType.SS => "SS",
            RelationshipType.FF => "FF",
            RelationshipType.SF => "SF",
            _ => throw new System.Exception("impossible"),
        };

        /// <summary>The .xer reader's record of the project, to parse its schedule with.</summary>
        public static ProjectInfo convertToProjectInfo(Types.ProjectInfoSDA info) =>
            new ProjectInfo(info.XerId, info.ContainingFile, info.ProjectId, info.ProjectName, info.RootWbsXerId, info.RawDataDate,
                info.PlannedStart, info.CurrentFinish, info.MustFinishBy, info.DefaultCalendarXerId, info.CriticalPathType, info.IsExternalStub);
    }
}
