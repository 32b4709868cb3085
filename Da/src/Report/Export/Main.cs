/*
 * Builds the output file names for an Excel report export, runs the export, and draws
 * table-of-contents shapes and revision-count cells on worksheets. `export` first derives a shared
 * chart scale from the project-finish deltas and precomputes revision table metadata. It then
 * wraps `generateWorksheetOverviewForPeriod` as a curried F# function and passes all of this to
 * the consolidated or the separated exporter, chosen by the mode. Finally it logs the outcome and
 * reports cancellation. The shape helpers share two pieces of state: an `FSharpRef<int>` vertical
 * pixel cursor that each call advances, and a list that collects every shape they create.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Da.Arrows;
using static Da.Arrows.Core;
using Da.Shared;
using Framework.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Vml;
using OfficeOpenXml.Style;
using static Da.ScheduleCaching;
using static Da.Types;
using UtilFs;
using UtilFs.Collections;
using static Da.Report.Core;
using static Da.Report.Export.ReportUtils;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.Operators;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;

using w = System.Windows;
using d = System.Drawing.Color;
using sd = System.Drawing.Color;
using sc = System.Collections;
using conc = System.Collections.Concurrent;
using System.Windows.Threading;
using OfficeOpenXml.Utils;
#nullable enable

namespace Da.Report.Export;

[AutoOpen]
public static partial class Main
{
    public static string
    projectOverviewFileName(FSharpValueOption<string> prefix, bool enableMacros) {
        string temp;
        string temp2;
        string[] tupledArg;
        if (prefix.IsSome){
            temp = prefix.Value;
            if (!(temp != null && temp.Length == 0)) {
                var prefix_ = prefix.Value;
                var str = " - Project Overview.";
                temp2 = prefix_;
                var prefix_1 = temp2;
                var str_1 = str;
                // The extension follows `enableMacros`, and the prefix is placed before the fixed
                // text, so prefix "Site A" with macros on gives "Site A - Project Overview.xlsm".
                // Only an empty string skips this branch; a `ValueSome` holding null passes the
                // check and interpolates as empty text.
                switch (enableMacros){
                        case true:
                            tupledArg = [str_1, prefix_1, "xlsm"];
                            return $"{tupledArg[1]}{tupledArg[0]}{tupledArg[2]}";
                        default:
                            tupledArg = [str_1, prefix_1, "xlsx"];
                            return $"{tupledArg[1]}{tupledArg[0]}{tupledArg[2]}";
                }
            }
        }
        // Reached when there is no prefix or the prefix is empty, giving "Project Overview.xlsx"
        // or "Project Overview.xlsm".
        var str_2 = "Project Overview.";
        switch (enableMacros){
            case true:
                var acc = str_2;
            return $"{acc}xlsm";
            default:
                var acc_1 = str_2;
            return $"{acc_1}xlsx";
        }
    }

    public static string
    getPeriodFileName(FSharpValueOption<string> prefix, bool enableMacros, PeriodData period) {
        string temp;
        string temp2;
        object[] tupledArg;
        if (prefix.IsSome){
            temp = prefix.Value;
            if (!(temp != null && temp.Length == 0)) {
                var prefix_ = prefix.Value;
                var str = $"{prefix_}"; 
                var period_ = period.periodNumber;
                // The start date is formatted as a two-digit day, the current culture's
                // abbreviated month name and a two-digit year, all joined by hyphens. The month
                // text therefore depends on the thread culture.
                var startDate = period.periodStart.ToString("dd-MMM-yy");
                switch (enableMacros){
                        case true:
                            tupledArg = [str, period_, startDate, ".xlsm"];
                            break;
                        default:
                            tupledArg = [str, period_, startDate, ".xlsx"];
                            break;
                }
                // For prefix "X" and period 3 without macros, this gives "X - Period 3 (Start DD =
                // <date>).xlsx". Here the extension strings carry their own leading dot.
                return $"{tupledArg[0]} - Period {tupledArg[1]} (Start DD = {tupledArg[2]}){tupledArg[3]}";
            }
        }
         // Used when the prefix is absent or empty: the same name without the "<prefix> - " part.
         var period_1 = period.periodNumber;
                var startDate_1 = period.periodStart.ToString("dd-MMM-yy");
                switch (enableMacros){
                        case true:
                            tupledArg = [period_1, startDate_1, ".xlsm"];
                            break;
                        default:
                            tupledArg = [period_1, startDate_1, ".xlsx"];
                            break;
                }
                return $"Period {tupledArg[0]} (Start DD = {tupledArg[1]}){tupledArg[2]}";
                
        

    }

    public static Cancellable<FSharpValueOption<ExportError>>
        export(Dispatcher dispatcher , CancellationToken token
           , FSharpFunc<int, Unit> reportProgressPercent, DatabaseMetadata database, Guid datasetId
           , PartitionedDataset partitioned, bool showNearCritical , ScheduleInputsOutputsCache inputsOutputsCache
           , w.DpiScale dpiScale, ReportData reportData , int maxLongestPathFragments, bool enableMacros, bool includeProjectOverviewRevisions
           , bool includeProjectOverviewLPs, bool includeIntermediateLPs
           , FSharpValueOption<string> exportPrefix, ExportMode mode) {
        // This folds every interval's primary and secondary positive and negative deltas through
        // `General.max5`, with an accumulator seeded with 1. With no intervals, the fold returns
        // the seed, so the scale is 1.0.
        var maxNumScale =
            reportData.overview.projectFinishChartData.finishData.intervalValues.Aggregate( 1, ( acc, i ) => General.max5( acc
             , i.curPositiveDelta.primary, i.curNegativeDelta.primary
             , i.curPositiveDelta.secondary, i.curNegativeDelta.secondary ) );
        
        // The `1.0` literal forces floating-point division. For example, a result of 250 gives a
        // scale of 0.004.
        double scale = 1.0 / maxNumScale;

        // Curries `generateWorksheetOverviewForPeriod` into an F# function. The exporter can
        // supply the paths, label, first row and period first, then the section index, width and
        // links, and finally the worksheet to draw on.
        var writePeriodOverview =
            FuncConvert.FromFunc<WorkbookPaths, FSharpValueOption<string>, int, PeriodData
                                , FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<( bool, ExcelShape )>, FSharpFunc<ExcelWorksheet, Unit>>>>>(
                ( workbookPaths, firstRevisionTableLabel, firstTableRow, period ) =>
                    FuncConvert.FromFunc<int, int, List<( bool, ExcelShape )>, FSharpFunc<ExcelWorksheet, Unit>>(
                        ( periodSectionIdx, width, worksheetLinks ) =>
                            generateWorksheetOverviewForPeriod( workbookPaths, firstRevisionTableLabel, firstTableRow
                                                              , period, periodSectionIdx, width, worksheetLinks ) ) );

        // Times the whole export for the log lines below. `precomputeSW` times only the metadata
        // step.
        var s = Stopwatch.StartNew();

        reportProgressPercent.Invoke(0 );

        var precomputeSW =  new Stopwatch();
        precomputeSW.Start();
        var metadata =
            Revisions.precomputeTableMetadata( partitioned
                                                 ,reportData
                                                 ,inputsOutputsCache);
        Framework.Log.Information(
            $"metadata in {precomputeSW.ElapsedMilliseconds} ms");

        // Progress reaches 10 percent once metadata is ready. The same callback is then handed to
        // the exporter.
        reportProgressPercent.Invoke( 10);

        // Both branches receive identical arguments except the target: a single path when
        // consolidated, a directory when separated. Any other `ExportMode` case makes the switch
        // expression throw `SwitchExpressionException`.
        var result = mode switch {
                ExportMode.Consolidated consolidated =>
                    exporterLogic( dispatcher, token, reportProgressPercent, database, datasetId, partitioned, showNearCritical, inputsOutputsCache
                               , dpiScale, reportData, maxLongestPathFragments, enableMacros, includeProjectOverviewRevisions
                               , includeProjectOverviewLPs, includeIntermediateLPs
                               , exportPrefix, mode, scale, writePeriodOverview, metadata, consolidated.path)
                ,ExportMode.Separated separated =>
                    exporterLogicIndividual(dispatcher, token, reportProgressPercent, database, datasetId, partitioned, showNearCritical, inputsOutputsCache
                               , dpiScale, reportData, maxLongestPathFragments, enableMacros, includeProjectOverviewRevisions
                               , includeProjectOverviewLPs, includeIntermediateLPs
                               , exportPrefix, mode, scale, writePeriodOverview, metadata, separated.directory)
        };

        // A `ValueSome` result is a failure. Its tag is mapped to short text for the structured
        // log, and tags not listed fall to the final arm.
        if( result.IsSome ) {
            var reason = result.Value;
            Framework.Log.Error(
                "report export failed after {reportExportTimeMs} ms for reason: {reportExportFailureReason}"
                ,s.ElapsedMilliseconds
                ,reason.Tag switch 
                { 
                    ExportError.Tags.CouldNotCreateDirectory              => "couldn't create output dir"
                    ,ExportError.Tags.DirectoryOverwriteScanFailed           => "dir scan failed"
                    ,ExportError.Tags.SaveAsFailedLockedByOtherProcess             => "process lock"
                    ,ExportError.Tags.SaveAsFailedUnknown           => "unknown save as"
                    ,ExportError.Tags.SaveAsFailedDueToExtensionNotXLSM => "save as failed due to file extension not xlsm"
                    ,ExportError.Tags.SaveAsFailedDueToExtensionNotXLSX => "save as failed due to file extension not xlsx"
                    ,_ => "unkown"
                });
        }
        else {
            // The success log records the number of period roots and activities in the dataset,
            // plus the elapsed milliseconds.
            Framework.Log.Information(
                "report exported with {numDatasetPeriods} periods with {numDatasetActivities} in {reportExportTimeMs} ms"
                ,partitioned.timeline.periodRoots.rawArrayUnsafe.Length
                ,partitioned.unified.schedule.network.numActivities, s.ElapsedMilliseconds);
        }

        // Cancellation is checked only after logging. A cancelled token yields `Canceled` and
        // discards `result`, even if the export finished or failed.
        if( token.IsCancellationRequested )
            return Cancellable<FSharpValueOption<ExportError>>.Canceled ;
        else
            return Cancellable<FSharpValueOption<ExportError>>.NewComplete(result);
    }




    internal static void experimental(
        FSharpValueOption<string> firstRevisionTableLabel
        ,PeriodData period, int width
        ,ExcelWorksheet ws
        ,List<ExcelShape> tableOfContentsGroupingBuf
        ,FSharpRef<int> currentTop
        ,int sectionIdx ) {

        // Section indices 0 to 2 map to a display name and a target sheet label; any other index
        // throws. Revisions uses the caller's label, which may be absent.
        var ( name, label ) = sectionIdx switch {
            0 => ( "Progress", FSharpValueOption<string>.NewValueSome("Progress Impacts") ),
            1 => ( "Revisions", firstRevisionTableLabel ),
            2 => ( "Longest Paths", FSharpValueOption<string>.NewValueSome( "Longest Paths" ) ),
            _ => throw new Exception("out of range")
        };

        // The name depends only on the section, so each section gets its own drawing name.
        var shapeName          = name + "-link";

        var shape = ws.Drawings.AddShape(shapeName,eShapeStyle.Rect);
        shape.EditAs = eEditAs.Absolute;
        shape.Border.Fill.Style = eFillStyle.NoFill;
        shape.Fill.Style = eFillStyle.SolidFill;
        shape.Fill.Color = d.White;
        // A white solid fill at 100 percent transparency leaves the shape invisible except for its
        // text.
        shape.Fill.Transparancy = 100;
        shape.Font.Color =  d.FromArgb(0,0,0);
        shape.Text = name;
        // Without a label the shape is plain text: no underline and no hyperlink.
        if( label.IsSome ) {
            var l = label.Value;
            shape.Font.UnderLine = eUnderLineType.Single;
            // The target is an internal reference of the form 'P3 - Progress Impacts'!A1. It only
            // resolves if a sheet with exactly that name exists.
            setShapeHyperlink(ws, shape,
                $"'P{period.periodNumber} - {l}'!A1");
        }
        // Places the shape 4 pixels below the cursor and 16 pixels from the left. Its width is
        // `width` minus 36, so a width of 300 gives 264 by 18.
        shape.SetPosition(currentTop.contents + 4, 16);
        shape.SetSize(width-16-20,18);

        tableOfContentsGroupingBuf.Add(shape);

        // Moves the cursor down by 22 pixels: 4 of padding, 18 of shape height.
        currentTop.contents += 8+14;

    }

    internal static void progressPreviewSummaryImpactShape(
        int width
        ,List<( bool, ExcelShape )> worksheetLinks
        ,ExcelWorksheet ws
        ,List<ExcelShape> tableOfContentsGroupingBuf
        ,FSharpRef<int> currentTop
        ,int sectionIdx ) {
            // For each section, `id` is the pixel width of the white tab, `top` is the padding
            // above each link, and `height` is extra space below the header and after the last
            // link. Indices outside 0 to 2 throw.
            var ( name, id
                   ,top,height) = sectionIdx switch {
                       0 => ( "Progress", 67, 4, 0 ),
                       1 => ( "Revisions", 72, 3, 1 ),
                       2 => ( "Longest Paths", 96, 4, 0 ),
                       _ => throw new Exception("out of range")
                   };
            // Adds a 6-pixel gap before the section. The tab and triangle sit at this new cursor
            // value.
            currentTop.contents += 6;

            var background = ws.Drawings.AddShape(name+"-border"
                ,eShapeStyle.Rect);
            background.EditAs = eEditAs.Absolute;

            background.Border.Fill.Style = eFillStyle.NoFill;
            background.Fill.Style = eFillStyle.SolidFill;
            background.Fill.Color  =  d.FromArgb(255,255,255);
            background.SetPosition(currentTop.contents, 16 );
            background.SetSize( id ,20);
            
            tableOfContentsGroupingBuf.Add( background );

            var background2 = ws.Drawings.AddShape(name+"-border-tri"
            ,eShapeStyle.RtTriangle);

            background2.EditAs  = eEditAs.Absolute;
            
            background2.Border.Fill.Style = eFillStyle.NoFill;
            background2.Fill.Style        = eFillStyle.SolidFill;
            background2.Fill.Color        =  d.FromArgb(255,255,255);
            // The right triangle sits immediately after the tab, at left 16 + `id`. For Revisions,
            // the tab spans 72 pixels and the triangle starts at 88.
            background2.SetPosition(currentTop.contents,16+id);
            background2.SetSize(20,20);
            tableOfContentsGroupingBuf.Add( background2 );

            



            // The section's outer panel starts 20 pixels below the tab. Its size is set only at
            // the end, once the links have been laid out and the full height is known.
            var border = ws.Drawings.AddShape("currentSection-border"
            ,eShapeStyle.Rect);

            border.EditAs  = eEditAs.Absolute;
           
            border.Border.Fill.Style = eFillStyle.NoFill;
            border.Fill.Style        = eFillStyle.SolidFill;
            border.Fill.Color        =  d.FromArgb(255,255,255);

            var top_ = currentTop.contents + 20;

            border.SetPosition( top_, 16 );

            tableOfContentsGroupingBuf.Add( border );

            var header = ws.Drawings.AddShape(name + "-link"
            ,eShapeStyle.Rect);

            header.EditAs  = eEditAs.Absolute;

            header.Border.Fill.Style = eFillStyle.NoFill;
            header.Fill.Style        = eFillStyle.NoFill;
            header.Font.Color         =  d.FromArgb(68,68,68);
            header.Text = name;

            

            tableOfContentsGroupingBuf.Add( header );

            // The header text sits 3 pixels into the tab row and is `width` minus 36 wide.
            header.SetPosition(currentTop.contents + 3, 16);
            header.SetSize(width-16-20,18);

            // Link layout begins at the panel's top plus the section's extra `height`.
            currentTop.contents =  ( top_ + height );

           
            // Each link is brought to the front and moved to column 32, below the current cursor
            // by `top`. A link flagged as current also gets a grey 7-by-7 square, 5 pixels lower,
            // at left 30.
            foreach( var (hasCurrentChevron, link) in worksheetLinks ) {
                bringToFront(ws, link);
                link.SetPosition(currentTop.contents + top, 32 );
                tableOfContentsGroupingBuf.Add( link );
                if( hasCurrentChevron ) {
                    var square = ws.Drawings.AddShape("currentSheet-square" ,eShapeStyle.Rect);
                    square.EditAs  = eEditAs.Absolute;
                    square.Border.Fill.Style = eFillStyle.NoFill;
                    square.Fill.Style        = eFillStyle.SolidFill;
                    square.Fill.Color        =  d.FromArgb(187,187,187);

                    square.SetPosition(currentTop.contents + top + 5 ,30);
                    square.SetSize(7,7);

                    tableOfContentsGroupingBuf.Add( square );
                    
                }

               // Each link consumes 2*`top` + 14 pixels. Trace for Progress (`top` 4, `height` 0)
               // with two links, starting from a cursor of 100: cursor 106, `top_` 126, link one
               // at 130, cursor 148, link two at 152, cursor 170.
               currentTop.contents += 2*top + 14;
            }
            
           

            // Continuing the trace, the cursor ends at 174, so the panel measures (`width` − 5) by
            // 48.
            currentTop.contents += top + height;
            border.SetSize( width - 6+1, currentTop.contents - top_ );

    }
    
    /// <summary>
    /// Forwards all arguments to `generateWorksheetOverviewForPeriod_`. It returns a function that
    /// draws the overview once it is given a worksheet.
    /// </summary>
    internal static FSharpFunc<ExcelWorksheet, Unit>
    generateWorksheetOverviewForPeriod(
        WorkbookPaths workbookPaths
        ,FSharpValueOption<string> firstRevisionTableLabel
        ,int firstTableRow
        ,PeriodData period
        ,int periodSectionIdx
        ,int width
        ,List<( bool, ExcelShape )> worksheetLinks) =>
            generateWorksheetOverviewForPeriod_(
                                      workbookPaths
                                    , firstRevisionTableLabel
                                    , firstTableRow
                                    , period
                                    ,periodSectionIdx
                                    ,width
                                    ,worksheetLinks);

    /// <summary>
    /// Forwards all arguments to `writeAllRevisionsTableBuilderRow_`. It returns a function that
    /// writes a row into whichever `ExcelRange` it is later given.
    /// </summary>
    internal static FSharpFunc<ExcelRange, Unit>
        writeAllRevisionsTableBuilderRow(
            d medGrayColor, d medDarkGrayColor
          , List<ExcelRichText> fragmentStringPathNumRichTexts
          , List<ExcelRichText> fragmentStringActIdRichTexts
          , NumPaths totalNumFragments
          , PathFragment<string, string>[][] fragments) =>
        
            writeAllRevisionsTableBuilderRow_(medGrayColor,medDarkGrayColor
                                            ,fragmentStringPathNumRichTexts
                                            ,fragmentStringActIdRichTexts
                                            ,totalNumFragments
                                            ,fragments) ;


    internal static void addRevisionsError( d errorBackgroundRed
                                         ,d errorBorderRed
                                         , ExcelRange cell
                                         , string[] msg) {
        // The lines of msg are joined with newlines into a single comment. EPPlus 4.5.3.3 needs
        // an author (a null or empty one throws).
        var comment = cell.AddComment( string.Join("\n", msg ), "SDA" ) ;
        // `AutoFit` sizes the comment box to the joined text. The red fill and border mark the
        // cell as an error.
        comment.AutoFit = true;
        comment.BackgroundColor = errorBackgroundRed;
        comment.LineColor = errorBorderRed;
        
    }           
    
    internal static void
    addRevisionsCount(WorkbookPaths workbookPaths
                        ,ExcelWorksheet ws
                        ,PeriodData periodData
                        ,FSharpRef<int> row
                        ,PeriodRevisionInfo inputs
                        ,RevisionTable kind
                        ,string label
                        ,int col) {
        // Looks up the table for `kind` in the period's revision info.
        var rows = General.tryGetValue( inputs.tables, kind );
        if( rows.IsSome ) {
            var list = rows.Value;
            // The link targets this period's workbook, with the path requested in relative form.
            var path            =
                workbookPaths.GetPeriodPath(WorkbookPathType.Relative
                       , periodData);

            // A non-empty table writes a link showing its count, so three rows give a link with
            // count 3. `row.contents` is only read here; advancing the row is left to the caller.
            switch (list.Count){
            case > 0:
                addRevisionsLink(ws, path
                                , label
                                , list.Count
                                , row.contents
                                , col, periodData.periodNumber);
                return;

            default:
                ReportUtils.addRevisionsLabel(ws, "-", row.contents, col);
                return;
            }
        }
        // A kind with no table is written as "-", the same as an empty table.
        ReportUtils.addRevisionsLabel(ws, "-", row.contents, col);
    }
}
