/*
 * Writes the .xer validation section and the settings sheet of an Excel report through EPPlus
 * worksheets. WriteXerValidationErrors writes a merged heading with the project, data date, .xer
 * source and a discrepancy count, then a three-column table that compares dates read from the .xer
 * file with calculated ones. WriteSettingsSheet lists simulation parameters as setting/selection
 * pairs through AddSettingRow, then sizes the columns and writes the header row. Row and column
 * positions are passed as shared FSharpRef<int> cells that callees advance in place, so the caller
 * continues at the next free row. The validation writer also raises a shared maximum label width
 * as it measures each label.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using static Drarotro.Scheduling.Engine;
using Color = System.Drawing.Color;

namespace Da.Report.Export;

public static partial class Main
{
    /// <summary>
    /// Starts at the row in row.contents, column B, and ends with row.contents just past a blank
    /// row that follows the last table row. maxLabelLength is only ever raised, to the widest label
    /// measured with textMeasurer.font, so a caller can size the label column after several calls.
    /// Table rows come in a fixed order: project finish, then the target activity finish, then each
    /// entry of firstMismatchingActivities.
    /// </summary>
    internal static void WriteXerValidationErrors<TXerFile>(PartitionedDataset partitioned, Core.ReportData reportData, ExcelWorksheet ws, Core.TextMeasurer textMeasurer, FSharpRef<int> row, FSharpRef<int> maxLabelLength, int dataDate, string projectId, string projectName, TXerFile xerFile, Core.XerDateValidationError xerValidationErrors)
    {
        var cell = ws.Cells[row.contents, 2];
        var r1fl = cell.RichText.Add("In project [");
        var r1xref = cell.RichText.Add(projectId);
        var r1fl2 = cell.RichText.Add("] ");
        var r1xref2 = cell.RichText.Add(projectName);
        // dataDate is a minute offset from the schedule's base date; for example, 1440 gives the
        // base date plus one day.
        var r1fl3 = cell.RichText.Add(", data date = " + Helpers.getP6DateOrDateTimeString(partitioned.unified.schedule.baseDate.AddMinutes((double)dataDate)));
        // The %P() placeholder is filled with xerFile's formatted value, and the trailing newline
        // puts the summary on a second line of the wrapped cell.
        var r1xref3 = cell.RichText.Add(PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, TXerFile>(" (from .xer file '%P()'),\n", new object[] { xerFile }, null)));
        bool targetListed = false;
        // A null activities array throws ArgumentNullException here, before any table row is
        // written, although the heading runs above are already in the cell.
        var array = xerValidationErrors.firstMismatchingActivities;
        if (array == null)
        {
            throw new ArgumentNullException("array");
        }
        int index = 0;
        // The scan stops at the first entry whose id matches the target activity, so targetListed
        // is true as soon as the target appears in firstMismatchingActivities.
        while (!targetListed && index < array.Length)
        {
            var mapping = array[index];
            targetListed = string.Equals(mapping.id, reportData.overview.projectFinishChartData.targetActivityId);
            index++;
        }
        // Example: three listed activities plus a mismatched target that is unlisted and not the
        // project finish gives 4; if the target is one of the three, the count stays 3.
        int discrepancyCount;
        if (targetListed)
        {
            discrepancyCount = xerValidationErrors.firstMismatchingActivities.Length;
        }
        else
        {
            // The target finish adds one to the count only when it is mismatched, is not the
            // project finish and is not already in firstMismatchingActivities. This matches the condition that writes the
            // extra target row further down, so the heading count agrees with the rows below.
            discrepancyCount = (xerValidationErrors.IsTargetFinishMismatch ? (reportData.overview.projectFinishChartData.isProjectFinish ? 0 : 1) : 0) + xerValidationErrors.firstMismatchingActivities.Length;
        }
        string tf;
        // Exactly one discrepancy skips the comparison with the project total.
        if (discrepancyCount == 1)
        {
            tf = "one activity finish discrepancy";
        }
        else
        {
            // When the project total exceeds the rows shown, the total is spelled out first and
            // the shown count follows; for example, a total of 12 with 5 rows gives "12 activity
            // finish discrepancies (first 5 shown)". Totals of one to three become words and
            // larger totals stay as digits.
            if (discrepancyCount < xerValidationErrors.totalMismatchingActivities)
            {
                string format = "%P() activity finish discrepancies (first %P() shown)";
                object[] args = new object[2];
                int totalCount = xerValidationErrors.totalMismatchingActivities;
                string totalWord;
                if (totalCount != 1)
                {
                    if (totalCount != 2)
                    {
                        if (totalCount != 3)
                        {
                            totalWord = totalCount.ToString();
                        }
                        else
                        {
                            totalWord = "three";
                        }
                    }
                    else
                    {
                        totalWord = "two";
                    }
                }
                else
                {
                    totalWord = "one";
                }
                args[0] = totalWord;
                args[1] = discrepancyCount;
                tf = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, Tuple<string, int>>(format, args, null));
            }
            else
            {
                // Here every discrepancy is listed, so the row count itself is spelled out; a
                // count of 0 also reaches this branch and gives "0 activity finish discrepancies",
                // which the summary below does not use.
                int totalCount = discrepancyCount;
                string totalWord;
                if (totalCount != 1)
                {
                    if (totalCount != 2)
                    {
                        if (totalCount != 3)
                        {
                            totalWord = totalCount.ToString();
                        }
                        else
                        {
                            totalWord = "three";
                        }
                    }
                    else
                    {
                        totalWord = "two";
                    }
                }
                else
                {
                    totalWord = "one";
                }
                string noun;
                // The noun follows the count of rows written below, which is the total printed.
                if (discrepancyCount == 1)
                {
                    noun = "discrepancy";
                }
                else
                {
                    noun = "discrepancies";
                }
                tf = totalWord + " activity finish " + noun;
            }
        }
        string summary;
        // Three summaries are possible: both kinds of discrepancy; activity discrepancies only,
        // with "was" or "were" chosen by the count; and, when the count is zero, the project
        // finish wording alone.
        if (discrepancyCount > 0 && xerValidationErrors.IsProjectFinishMismatch)
        {
            summary = "there was a project finish discrepancy and " + tf + ":";
        }
        else if (discrepancyCount > 0)
        {
            summary = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string>("there %P() %P():", new object[]
            {
                    discrepancyCount == 1 ? "was" : "were",
                    tf
            }, null));
        }
        else
        {
            summary = "there was a project finish discrepancy:";
        }
        var r1xref4 = cell.RichText.Add(summary);
        // Only the project id and name runs are bold; the other runs keep the cell's default font.
        r1xref.Bold = true;
        r1xref2.Bold = true;
        cell.Style.WrapText = true;
        // The heading spans columns B to V (2 to 22), and a height of 30 fits the two wrapped
        // lines. Adding 2 leaves one empty row before the table header.
        ws.Cells[row.contents, 2, row.contents, 22].Merge = true;
        ws.Row(row.contents).Height = 30.0;
        row.contents += 2;
        ws.SetValue(row.contents, 2, "Date");
        ws.SetValue(row.contents, 3, "From .XER");
        ws.SetValue(row.contents, 4, "Calculated by SDA");
        ws.Row(row.contents).Height = 17.25;
        // The header cells B to D get a light grey fill with white medium borders, the same look
        // WriteSettingsSheet gives its own header.
        var excelRange = ws.Cells[row.contents, 2, row.contents, 4];
        excelRange.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        excelRange.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        excelRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
        excelRange.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(238, 238, 238));
        excelRange.Style.Border.Left.Style = ExcelBorderStyle.Medium;
        excelRange.Style.Border.Left.Color.SetColor(Color.White);
        excelRange.Style.Border.Top.Style = ExcelBorderStyle.Medium;
        excelRange.Style.Border.Top.Color.SetColor(Color.White);
        excelRange.Style.Border.Right.Style = ExcelBorderStyle.Medium;
        excelRange.Style.Border.Right.Color.SetColor(Color.White);
        excelRange.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
        excelRange.Style.Border.Bottom.Color.SetColor(Color.White);
        row.contents++;
        if (xerValidationErrors.IsProjectFinishMismatch)
        {
            ws.SetValue(row.contents, 2, "Project Finish");
            // A missing .xer date writes an empty string. The calculated date is always present
            // and uses a fixed dd-MMM-yy HH:mm pattern rather than the P6 helper.
            ws.SetValue(row.contents, 3, UtilFs.ValueOption.getOrElse<string>(string.Empty, Microsoft.FSharp.Core.ValueOption.Map<DateTime, string>(FuncConvert.FromFunc(new Func<DateTime, string>(Helpers.getP6DateOrDateTimeString)), xerValidationErrors.projectFinishXerDate)));
            ws.SetValue(row.contents, 4, xerValidationErrors.projectFinishActualDate.ToString("dd-MMM-yy HH:mm"));
            row.contents++;
        }
        // This is the same condition that added one to discrepancyCount, so the heading count
        // matches the rows, and a target already in the list below is not written twice.
        if (!reportData.overview.projectFinishChartData.isProjectFinish && xerValidationErrors.IsTargetFinishMismatch && !targetListed)
        {
            string label = reportData.overview.projectFinishChartData.targetActivityId + " Finish";
            int currentMax = maxLabelLength.contents;
            // The width is measured in pixels with the report font, not in characters, and the
            // larger of it and the stored maximum is kept.
            Size size = TextRenderer.MeasureText(label, textMeasurer.font);
            int labelWidth = size.Width;
            maxLabelLength.contents = ((currentMax >= labelWidth) ? currentMax : labelWidth);
            ws.SetValue(row.contents, 2, label);
            ws.SetValue(row.contents, 3, UtilFs.ValueOption.getOrElse<string>(string.Empty, Microsoft.FSharp.Core.ValueOption.Map<DateTime, string>(FuncConvert.FromFunc(new Func<DateTime, string>(Helpers.getP6DateOrDateTimeString)), xerValidationErrors.targetFinishXerDate)));
            ws.SetValue(row.contents, 4, xerValidationErrors.targetFinishActualDate.ToString("dd-MMM-yy HH:mm"));
            row.contents++;
        }
        var array2 = xerValidationErrors.firstMismatchingActivities;
        for (int i = 0; i < array2.Length; i++)
        {
            var mapping2 = array2[i];
            string label2 = mapping2.id + " Finish";
            int currentMax2 = maxLabelLength.contents;
            Size size2 = TextRenderer.MeasureText(label2, textMeasurer.font);
            int labelWidth2 = size2.Width;
            maxLabelLength.contents = ((currentMax2 >= labelWidth2) ? currentMax2 : labelWidth2);
            ws.SetValue(row.contents, 2, label2);
            // Listed activities carry both dates directly, so no missing-value handling applies
            // here.
            ws.SetValue(row.contents, 3, mapping2.xerDate.ToString("dd-MMM-yy HH:mm"));
            ws.SetValue(row.contents, 4, mapping2.actualDate.ToString("dd-MMM-yy HH:mm"));
            row.contents++;
        }
        // Leaves a blank row after the table, so the next section starts one row lower.
        row.contents++;
    }

    /// <summary>
    /// Writes the setting in the current column and the choice in the next, post-incrementing col
    /// twice, then underlines from column B through the last written column with a thin divider
    /// border. The underline always starts at column 2, so callers start col at 2. Afterwards row
    /// moves down one and col returns to 2 for the next pair.
    /// </summary>
    internal static void AddSettingRow<TSetting, TChoice>(ExcelWorksheet ws, Color tableDividerColor, FSharpRef<int> row, FSharpRef<int> col, TSetting setting, TChoice choice)
    {
        ws.SetValue(row.contents, col.contents++, setting);
        ws.SetValue(row.contents, col.contents++, choice);
        ExcelRange range = ws.Cells[row.contents, 2, row.contents, col.contents - 1];
        range.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
        range.Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
        range.Style.Border.Bottom.Color.SetColor(tableDividerColor);
        row.contents++;
        col.contents = 2;
    }

    /// <summary>
    /// Data rows go from row 3 downward first, then the two columns are sized, and only then is the
    /// header placed in row 2 above them.
    /// </summary>
    internal static void WriteSettingsSheet(PartitionedDataset partitioned, CancellationToken token, ExcelWorksheet ws)
    {
        FSharpRef<int> row = new FSharpRef<int>(3);
        FSharpRef<int> col = new FSharpRef<int>(2);
        Color color = Color.FromArgb(224, 224, 224);

        BackwardPassTarget analysisTarget = partitioned.simulated.simulationParameters.backwardPassTarget;
        string targetText;
        // Any target other than the Activity case shows as "Project Finish"; the Activity case
        // carries an index into the network's activity codes.
        if (analysisTarget is not BackwardPassTarget.Activity activity)
        {
            targetText = "Project Finish";
        }
        else
        {
            int activityIndex = activity.Item;
            targetText = "Activity \"" + partitioned.unified.schedule.network.activityCodes.rawArrayUnsafe[activityIndex] + "\"";
        }
        AddSettingRow(ws, color, row, col, "Analysis Target", targetText);
        // The near-critical row appears only for a positive value, which is divided by 60 and
        // printed to one decimal; for example, 90 gives "1.5 hrs".
        if (partitioned.simulated.simulationParameters.giu > 0)
        {
            AddSettingRow(ws, color, row, col, "Near-Critical Threshold", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, double>("%0.1f%P() hrs", new object[]
            {
                partitioned.simulated.simulationParameters.giu / 60.0
            }, null)));
        }
        // Tags 0 and 1 pick the first two texts, and any other tag gets the capped wording.
        int remainingDurationMode = partitioned.simulated.simulationParameters.ActivityProgressMode.Tag;
        string remainingDurationText;
        if (remainingDurationMode != 0)
        {
            if (remainingDurationMode != 1)
            {
                remainingDurationText = "RD decreases only, but capped to working time";
            }
            else
            {
                remainingDurationText = "RD decreases only";
            }
        }
        else
        {
            remainingDurationText = "All RD changes";
        }
        AddSettingRow(ws, color, row, col, "Half Step: Remaining Durations", remainingDurationText);
        AddSettingRow(ws, color, row, col, "Half Step: Actual Dates", (partitioned.simulated.simulationParameters.TreatIrregularActualsAsProgress ? "All actual date changes" : "\"Regular\" actual date changes only"));
        AddSettingRow(ws, color, row, col, "Half Step: Deleted Activities", partitioned.simulated.simulationParameters.UseSyntheticActuals ? "Create synthetic actuals" : "Do not create synthetic actuals");
        // After the last AddSettingRow, col is back at 2, so these two blocks size columns B and
        // C. Each width is the autofit width plus 5, clamped between 14.29 (100/7 rounded to two
        // places) and 100 (700/7); for example, an autofit of 30 gives 35 and an autofit of 5
        // gives 14.29. The header is written after AutoFit, so its text does not affect the fitted
        // width.
        ExcelColumn excelColumn = ws.Column(col.contents++);
        excelColumn.Style.Indent = 1;
        excelColumn.AutoFit();
        excelColumn.Width = Math.Min(Math.Max(excelColumn.Width + 5.0, Math.Truncate(100.0 / 7.0 * 100.0 + 0.5) / 100.0), Math.Truncate(700.0 / 7.0 * 100.0 + 0.5) / 100.0);
        excelColumn = ws.Column(col.contents++);
        excelColumn.Style.Indent = 1;
        excelColumn.AutoFit();
        excelColumn.Width = Math.Min(Math.Max(excelColumn.Width + 5.0, Math.Truncate(100.0 / 7.0 * 100.0 + 0.5) / 100.0), Math.Truncate(700.0 / 7.0 * 100.0 + 0.5) / 100.0);

        // Resetting col to 2 lines the header up with the data columns, and the range ends at the
        // last header column, C.
        col.contents = 2;
        ws.SetValue(2, col.contents++, "Setting");
        ws.SetValue(2, col.contents++, "Selection");
        ExcelRange range = ws.Cells[2, 2, 2, col.contents - 1];
        range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
        range.Style.Fill.BackgroundColor.SetColor(Color.FromArgb(224, 224, 224));
        range.Style.Border.Left.Style = ExcelBorderStyle.Medium;
        range.Style.Border.Left.Color.SetColor(Color.White);
        range.Style.Border.Top.Style = ExcelBorderStyle.Medium;
        range.Style.Border.Top.Color.SetColor(Color.White);
        range.Style.Border.Right.Style = ExcelBorderStyle.Medium;
        range.Style.Border.Right.Color.SetColor(Color.White);
        range.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
        range.Style.Border.Bottom.Color.SetColor(Color.White);
        ws.Row(2).Height = 22.0;
        // With gridlines off, only the drawn borders and fills separate the cells.
        ws.View.ShowGridLines = false;
    }

    /// <summary>
    /// Packs the alignment flag and the background colour into an F# function value that takes an
    /// ExcelRange and returns unit, for callers to invoke on a range.
    /// </summary>
    internal static FSharpFunc<ExcelRange, Unit> CreateHeaderStyle(bool setHorizontalAlignment, Color background)
    {
        return new HeaderStyleClosure(setHorizontalAlignment, background);
    }
}
