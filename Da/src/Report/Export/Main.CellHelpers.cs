using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using static Da.Report.Core;

namespace Da.Report.Export;

/// <summary>The header style of a settings or table header range: centred (where asked), filled, white borders.</summary>
[Serializable]
internal sealed class HeaderStyleClosure : FSharpFunc<ExcelRange, Unit>
{
    public bool setHorizontalAlignment;
    public Color background;

    internal HeaderStyleClosure(bool setHorizontalAlignment, Color background)
    {
        this.setHorizontalAlignment = setHorizontalAlignment;
        this.background = background;
    }

    public override Unit Invoke(ExcelRange range)
    {
        if (setHorizontalAlignment) range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        range.Style.Fill.PatternType = ExcelFillStyle.Solid;
        range.Style.Fill.BackgroundColor.SetColor(background);
        foreach (var border in new[] { range.Style.Border.Left, range.Style.Border.Top, range.Style.Border.Right, range.Style.Border.Bottom })
        {
            border.Style = ExcelBorderStyle.Medium;
            border.Color.SetColor(Color.White);
        }
        return null;
    }
}

public static partial class Main
{
    /// <summary>
    /// A count of revisions that links to its table: a HYPERLINK formula to the sheet
    /// "P&lt;n&gt; - &lt;label&gt;" in the period's workbook (relPath), shown as the count.
    /// </summary>
    internal static void addRevisionsLink(ExcelWorksheet ws, string relPath, string label, int count, int row, int col, int periodNumber)
    {
        var cell = ws.Cells[row, col];
        cell.Formula = $"HYPERLINK(\"[{relPath}]'P{periodNumber} - {label}'!A1\",{count})";
        cell.Style.Font.UnderLine = true;
        cell.Style.Font.Color.SetColor(Color.FromArgb(5, 99, 193));
        cell.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
    }

    /// <summary>
    /// A longest paths row: each path fragment on a line of its own, its number (gray) then its
    /// activities' codes (darker) and names, with the count of the paths left out where there are more.
    /// </summary>
    internal static FSharpFunc<ExcelRange, Unit> writeAllRevisionsTableBuilderRow_(Color medGrayColor, Color medDarkGrayColor,
        List<ExcelRichText> fragmentStringPathNumRichTexts, List<ExcelRichText> fragmentStringActIdRichTexts, NumPaths totalNumFragments, PathFragment<string, string>[][] fragments) =>
        FuncConvert.FromAction<ExcelRange>(cell =>
        {
            fragmentStringPathNumRichTexts.Clear();
            fragmentStringActIdRichTexts.Clear();
            for (var i = 0; i < fragments.Length; i++)
            {
                fragmentStringPathNumRichTexts.Add(cell.RichText.Add((i == 0 ? "" : "\n") + $"{i + 1}: "));
                var path = fragments[i];
                for (var j = 0; j < path.Length; j++)
                {
                    fragmentStringActIdRichTexts.Add(cell.RichText.Add(path[j].code));
                    cell.RichText.Add($" {path[j].name}" + (j < path.Length - 1 ? " \u2192 " : ""));
                }
            }
            var total = totalNumFragments.GetOrMaxValue;
            if (totalNumFragments.IsOverflow || total > fragments.Length)
            {
                fragmentStringPathNumRichTexts.Add(cell.RichText.Add(totalNumFragments.IsOverflow ? "\n(more paths not shown)" : $"\n({total - fragments.Length:#,##0} more not shown)"));
            }
            foreach (var text in fragmentStringPathNumRichTexts) text.Color = medGrayColor;
            foreach (var text in fragmentStringActIdRichTexts) { text.Color = medDarkGrayColor; text.Bold = true; }
            cell.Style.WrapText = true;
            cell.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
        });
}
