using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using static Da.Report.Core;
using Color = System.Drawing.Color;

namespace Da.Report.Export
{
    /// <summary>How a workbook's path is written: from the exported folder, or in full.</summary>
    public enum WorkbookPathType
    {
        Relative,
        Absolute
    }

    /// <summary>Where an export writes: one consolidated workbook, or a folder with the overview and a workbook a period.</summary>
    public sealed class WorkbookPaths
    {
        public WorkbookPaths(bool isConsolidated, string directory, string consolidatedFileName, FSharpValueOption<string> prefix, bool enableMacros)
        {
            this.isConsolidated = isConsolidated;
            this.directory = directory;
            this.consolidatedFileName = consolidatedFileName;
            this.prefix = prefix;
            this.enableMacros = enableMacros;
        }

        public bool isConsolidated { get; }
        public string directory { get; }
        public string consolidatedFileName { get; }
        public FSharpValueOption<string> prefix { get; }
        public bool enableMacros { get; }

        public string GetPeriodPath(WorkbookPathType pathType, PeriodData period) =>
            Place(pathType, isConsolidated ? consolidatedFileName : Main.getPeriodFileName(prefix, enableMacros, period));

        public string GetOverviewPath(WorkbookPathType pathType) =>
            Place(pathType, isConsolidated ? consolidatedFileName : Main.projectOverviewFileName(prefix, enableMacros));

        string Place(WorkbookPathType pathType, string fileName) =>
            pathType == WorkbookPathType.Relative ? fileName : Path.Combine(directory, fileName);
    }

    public static partial class Main
    {
        /// <summary>Where the report goes: one workbook at a path, or a workbook each in a folder.</summary>
        [Serializable]
        public abstract class ExportMode
        {
            public static class Tags
            {
                public const int Consolidated = 0;
                public const int Separated = 1;
            }

            public abstract int Tag { get; }

            public static ExportMode NewConsolidated(string path) => new Consolidated(path);

            public static ExportMode NewSeparated(string directory) => new Separated(directory);

            public sealed class Consolidated : ExportMode
            {
                internal Consolidated(string path) => this.path = path;
                public string path { get; }
                public override int Tag => Tags.Consolidated;
            }

            public sealed class Separated : ExportMode
            {
                internal Separated(string directory) => this.directory = directory;
                public string directory { get; }
                public override int Tag => Tags.Separated;
            }
        }
    }

    public static partial class Revisions
    {
        /// <summary>How a relationship row draws its link: bold on the critical path, dashed where it
        /// drives off it, gray otherwise, and none where it doesn't drive.</summary>
        public enum LinkStyle
        {
            Bold,
            NormalGray,
            BoldDashed,
            NotDriving
        }
    }

    public static partial class ReportUtils
    {
        /// <summary>The revision tables of a period, a sheet each.</summary>
        [Serializable]
        public sealed class RevisionTable
        {
            readonly int _tag;

            RevisionTable(int tag) => _tag = tag;

            public static RevisionTable ProgressImpacts { get; } = new RevisionTable(0);
            public static RevisionTable ProgressActivities { get; } = new RevisionTable(1);
            public static RevisionTable ActivityCalendars { get; } = new RevisionTable(2);
            public static RevisionTable ActivityTypes { get; } = new RevisionTable(3);
            public static RevisionTable IrregularActualStarts { get; } = new RevisionTable(4);
            public static RevisionTable IrregularActualFinishes { get; } = new RevisionTable(5);
            public static RevisionTable RemainingDurations { get; } = new RevisionTable(6);
            public static RevisionTable Relationships { get; } = new RevisionTable(7);
            public static RevisionTable CalendarDefinitions { get; } = new RevisionTable(8);

            public static RevisionTable[] All { get; } =
                { ProgressImpacts, ProgressActivities, ActivityCalendars, ActivityTypes, IrregularActualStarts, IrregularActualFinishes, RemainingDurations, Relationships, CalendarDefinitions };

            public int Tag => _tag;

            /// <summary>The sheet's label, after "P&lt;n&gt; - ".</summary>
            public string Label => _tag switch
            {
                0 => "Progress Impacts",
                1 => "Progress Activities",
                2 => "Activity Calendars",
                3 => "Activity Types",
                4 => "Irreg. Actual Starts",
                5 => "Irreg. Actual Finishes",
                6 => "Remaining Durations",
                7 => "Relationships",
                _ => "Calendar Definitions"
            };

            public bool Equals(object obj, IEqualityComparer comp) => obj is RevisionTable t && t._tag == _tag;
            public override bool Equals(object obj) => obj is RevisionTable t && t._tag == _tag;
            public override int GetHashCode() => _tag;
        }

        /// <summary>A period's revisions: the rows (activity or relationship ids) of each table that has any.</summary>
        public sealed class PeriodRevisionInfo
        {
            public PeriodRevisionInfo(Dictionary<RevisionTable, List<int>> tables) => this.tables = tables;

            public Dictionary<RevisionTable, List<int>> tables { get; }
        }

        /// <summary>A plain cell text where a count has no sheet to link to.</summary>
        internal static void addRevisionsLabel(ExcelWorksheet ws, string label, int row, int col)
        {
            ws.SetValue(row, col, label);
            ws.Cells[row, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        }

        /// <summary>A sidebar link to a table's sheet, highlighted where it is the sheet's own table.</summary>
        internal static void addSidebarLink(ExcelWorksheet ws, string label, int col, int rowAfterTable, int lastCol, bool isCurrent, List<(bool, ExcelShape)> sidebarTextBoxes, int periodNumber)
        {
            var link = ws.Drawings.AddShape($"sidebar-{sidebarTextBoxes.Count}", eShapeStyle.Rect);
            link.EditAs = eEditAs.Absolute;
            link.Border.Fill.Style = eFillStyle.NoFill;
            link.Fill.Style = eFillStyle.NoFill;
            link.Font.Color = isCurrent ? Color.FromArgb(0, 0, 0) : Color.FromArgb(68, 68, 68);
            link.Font.UnderLine = eUnderLineType.Single;
            link.Text = label;
            setShapeHyperlink(ws, link, $"'P{periodNumber} - {label}'!A1");
            link.SetSize(180, 18);
            sidebarTextBoxes.Add((isCurrent, link));
        }

        /// <summary>A sidebar entry for a table the workbook doesn't hold.</summary>
        internal static void addSidebarLabel(ExcelWorksheet ws, string label, List<(bool, ExcelShape)> sidebarTextBoxes)
        {
            var text = ws.Drawings.AddShape($"sidebar-{sidebarTextBoxes.Count}", eShapeStyle.Rect);
            text.EditAs = eEditAs.Absolute;
            text.Border.Fill.Style = eFillStyle.NoFill;
            text.Fill.Style = eFillStyle.NoFill;
            text.Font.Color = Color.FromArgb(170, 170, 170);
            text.Text = label;
            text.SetSize(180, 18);
            sidebarTextBoxes.Add((false, text));
        }

        const string DrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        const string SpreadsheetDrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";
        const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string HyperlinkRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        static XmlElement shapeNode(ExcelWorksheet ws, ExcelShape shape)
        {
            var ns = new XmlNamespaceManager(ws.Drawings.DrawingXml.NameTable);
            ns.AddNamespace("xdr", SpreadsheetDrawingNs);
            return (XmlElement)ws.Drawings.DrawingXml.SelectSingleNode($"//xdr:sp[xdr:nvSpPr/xdr:cNvPr/@name='{shape.Name}']", ns);
        }

        /// <summary>
        /// A link on a shape to a place in the workbook ('Sheet'!A1): EPPlus 4.5.3.3 has no shape
        /// hyperlink, so the drawing part gets the hyperlink relationship and the shape's
        /// non-visual properties its hlinkClick.
        /// </summary>
        internal static void setShapeHyperlink(ExcelWorksheet ws, ExcelShape shape, string location)
        {
            var part = typeof(ExcelDrawings).GetProperty("Part", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ws.Drawings);
            var targetMode = typeof(ExcelPackage).Assembly.GetType("OfficeOpenXml.Packaging.TargetMode");
            var create = part.GetType().GetMethod("CreateRelationship", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Uri), targetMode, typeof(string) }, null);
            var rel = create.Invoke(part, new[] { new Uri("#" + location, UriKind.Relative), Enum.Parse(targetMode, "External"), HyperlinkRelType });
            var relId = (string)rel.GetType().GetProperty("Id", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(rel);
            var cNvPr = shapeNode(ws, shape).FirstChild.FirstChild;
            var click = ws.Drawings.DrawingXml.CreateElement("a", "hlinkClick", DrawingNs);
            click.SetAttribute("id", RelationshipsNs, relId);
            cNvPr.AppendChild(click);
        }

        /// <summary>Puts a shape above the others: its anchor moves to the end of the drawing.</summary>
        internal static void bringToFront(ExcelWorksheet ws, ExcelShape shape)
        {
            var anchor = shapeNode(ws, shape).ParentNode;
            var root = anchor.ParentNode;
            root.RemoveChild(anchor);
            root.AppendChild(anchor);
        }

        /// <summary>A shape's text wrapping and left and right insets (in points), on its text body's bodyPr.</summary>
        internal static void setBodyPr(ExcelWorksheet ws, ExcelShape shape, string wrap, int leftInset, int rightInset)
        {
            var ns = new XmlNamespaceManager(ws.Drawings.DrawingXml.NameTable);
            ns.AddNamespace("xdr", SpreadsheetDrawingNs);
            ns.AddNamespace("a", DrawingNs);
            var bodyPr = (XmlElement)shapeNode(ws, shape).SelectSingleNode("xdr:txBody/a:bodyPr", ns);
            bodyPr.SetAttribute("wrap", wrap);
            bodyPr.SetAttribute("lIns", (leftInset * 12700).ToString());
            bodyPr.SetAttribute("rIns", (rightInset * 12700).ToString());
        }
    }
}
