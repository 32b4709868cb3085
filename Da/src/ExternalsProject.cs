/*
 * Writes lineage summaries and missing-external reports into EPPlus worksheets. lineageTitleCard
 * draws a grey-filled card at a caller-supplied position and moves the caller's row cursor past it
 * through ref parameters, so several cards can be stacked one after another.
 * exportMissingExternals fills a sheet with a header row and one row per MissingExternal record,
 * then sizes the columns and freezes the header. getThenInc is a post-increment helper for ref
 * counters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;

namespace Da
{
    /// <summary>
    /// Immutable record of four values, all set only in the constructor; exportMissingExternals
    /// uses it closed over DateTime, int, string and string.
    /// </summary>
    public sealed class MissingExternal<TDataDate, TNumRefs, TProjId, TProjName>
    {
        public MissingExternal(TDataDate dataDate, TNumRefs numRefs, TProjId projId, TProjName projName)
        {
            this.dataDate = dataDate;
            this.numRefs = numRefs;
            this.projId = projId;
            this.projName = projName;
        }

        public TDataDate dataDate { get; }
        public TNumRefs numRefs { get; }
        public TProjId projId { get; }
        public TProjName projName { get; }
    }

    public static partial class ExternalsProject
    {
        public const double StrongSimilarityThreshold = 0.95;
        public const double BasicSimilarityThreshold = 0.4;
        public const double BasicSimilarityThresholdSamePlannedStart = 0.05;

        /// <summary>
        /// Returns the value before incrementing, like count++ on a ref: count 3 returns 3 and
        /// leaves 4.
        /// </summary>
        public static int getThenInc(ref int count)
        {
            int ret = count;
            count++;
            return ret;
        }

        /// <summary>
        /// Uses four rows: a title, then three count rows, each with a number and a label. On
        /// return, row is five past its start (one blank gap) and col is back at its start.
        /// </summary>
        public static void lineageTitleCard(int lineageIdx, List<PoolProject> lineage, ref int row, ref int col, int width, int numbersWidth, ExcelWorksheet ws)
        {
            // originalX keeps the starting row and originalY the starting column; both are used to
            // reset col and to anchor the background fill.
            int originalX = row;
            int originalY = col;

            ExcelRange cell = ws.Cells[row, col++];
            cell.Value = $"Lineage {lineageIdx + 1}";
            cell.Style.Indent = 1;
            cell.Style.Font.Size = 16;
            ws.Row(row).Height = 23;

            row++;
            col = originalY;

            cell = ws.Cells[row, col];
            cell.Value = lineage.Count;
            cell.Style.Font.Bold = true;
            cell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            // Merges the number across numbersWidth columns, so the label lands right after it.
            // With col 2 and numbersWidth 3, the number spans columns 2 to 4 and the label goes in
            // 5; a width of 0 or 1 leaves a single cell.
            if (numbersWidth > 1)
                col += numbersWidth - 1;
            ws.Cells[row, cell.Start.Column, row, col].Merge = true;
                                                                
            // After this step and the post-increment below, col points one past the label column,
            // which the fill range below relies on.
            col++;                                                      
            cell = ws.Cells[row, col++];
            cell.Value = "Schedules";
            cell.Style.Indent = 1;

            row++;
            col = originalY;


            var schedulesWithExternals = lineage.Count(_ => _.externalsToLocal.Length > 0);
            cell = ws.Cells[row, col];
            cell.Value = schedulesWithExternals;
            cell.Style.Font.Bold = true;
            cell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            if (numbersWidth > 1)
                col += numbersWidth - 1;
            ws.Cells[row, cell.Start.Column, row, col].Merge = true;

            col++;
            cell = ws.Cells[row, col++];
            cell.Value = "Schedules with externals";
            cell.Style.Indent = 1;

            row++;
            col = originalY;

            var schedulesWithUnresolvedExternals = lineage.Count(_ => _.externalsToResolve.Length > 0);
            cell = ws.Cells[row, col];
            cell.Value = schedulesWithUnresolvedExternals;
            // Red marks only a non-zero count of schedules with unresolved externals.
            if (schedulesWithUnresolvedExternals > 0)
                cell.Style.Font.Color.SetColor(Color.Red);
            cell.Style.Font.Bold = true;
            cell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
            if (numbersWidth > 1)
                col += numbersWidth - 1;
            ws.Cells[row, cell.Start.Column, row, col].Merge = true;

            col++;
            cell = ws.Cells[row, col++];
            cell.Value = "Schedules with unresolved externals";
            cell.Style.Indent = 1;

            // Only the last count row gets this height and top alignment.
            ws.Row(row).Height = 18.75;
            ws.Row(row).Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Top;

            // The fill covers every card row, from the start column to three past the cursor,
            // widened by width minus 7 when width exceeds 7. With start column 2 and numbersWidth
            // 1, the cursor is 4, so the fill ends at column 7; with width 9 it ends at 9.
            cell = width > 7
                ? ws.Cells[originalX, originalY, row, col + 3 + width - 7]
                : ws.Cells[originalX, originalY, row, col + 3];
            cell.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(242, 242, 242));

            row += 2;
            col = originalY;
        }

        /// <summary>
        /// Starts the table at row 1, column 2, and writes records in array order. An empty array
        /// leaves only the header.
        /// </summary>
        public static void exportMissingExternals(bool useAutoFit, MissingExternal<DateTime, int, string, string>[] missingExternals, OfficeOpenXml.ExcelWorksheet ws)
        {
            int row = 1;
            int col = 2;
            int originalY = col;

            ws.Cells[row, col++].Value = "Proj ID";
            ws.Cells[row, col++].Value = "Data Date";
            ws.Cells[row, col++].Value = "Proj Name";
            ws.Cells[row, col++].Value = "#References";
            // Styles only the four header cells, from originalY to the last written column.
            var cell = ws.Cells[row, originalY, row, col - 1];
            cell.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            cell.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(217, 217, 217));
            cell.Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            cell.Style.VerticalAlignment = OfficeOpenXml.Style.ExcelVerticalAlignment.Center;
            cell.Style.Border.Top.Style                 = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            cell.Style.Border.Top.Color.SetColor(Color.White);
            cell.Style.Border.Bottom.Style              = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            cell.Style.Border.Bottom.Color.SetColor(Color.White);
            cell.Style.Border.Right.Style               = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            cell.Style.Border.Right.Color.SetColor(Color.White);
            cell.Style.Border.Left.Style                = OfficeOpenXml.Style.ExcelBorderStyle.Thin;
            cell.Style.Border.Left.Color.SetColor(Color.White);
            ws.Row(row).Height = 20;
            row++;
            col = originalY;

            int firstRowContent = row;

            for (int i = 0; i < missingExternals.Length; i++)
            {
                var tup = missingExternals[i];

                ws.SetValue(row, col++, tup.projId);
                ExcelRange dateCell = ws.Cells[row, col++];
                // writeDate returns a delegate, which is applied to the cell here.
                writeDate(tup.dataDate).Invoke(dateCell);

                ws.SetValue(row, col++, tup.projName);
                ws.SetValue(row, col++, tup.numRefs);

                row++;
                col = originalY;
            }

            // After the loop, col is back at 2, so column 1 becomes a narrow margin of width 4 and
            // column 2 holds Proj ID.
            ws.Column(col - 1).Width = 4;
            var projColumn = ws.Column(col++);
            // AutoFit width is padded by 10 percent but capped at 30 so long IDs cannot stretch
            // the sheet; without AutoFit (it measures text with GDI+) the column takes the cap.
            if (useAutoFit)
                projColumn.AutoFit();
            projColumn.Width = useAutoFit ? Math.Min(30, projColumn.Width * 1.1) : 30;
            // Data Date column: centred from the first data row through row, which by now is one
            // past the last record.
            ws.Column(col).Width = 13;
            ws.Cells[firstRowContent, col, row, col].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Center;
            col++;
            // Proj Name column, auto-fitted like Proj ID but capped at 90.
            var col3 = ws.Column(col++);
            if (useAutoFit)
                col3.AutoFit();
            col3.Width = useAutoFit ? Math.Min(90, col3.Width * 1.1) : 90;
            ws.Column(col++).Width = 14;

            // Freezes the rows above row 2 and no columns, so the header stays visible while
            // scrolling.
            ws.View.FreezePanes(2, 1);
        }
    }
}
