/*
 * Lays out one lineage of project snapshots on an Excel worksheet, one block per snapshot in list
 * order. Each block has nested rows for every external project the snapshot links to and, when
 * requested, tables of the cross-project relationships. A shared row/column cursor (r, c) moves
 * cell by cell as values are written, so each write depends on where the previous step left it.
 * Two running dictionaries carry activity dates and relationship dates from earlier active
 * snapshots to later ones, so each date cell can be flagged when it moved earlier or later. The
 * caller's linkTrackingInfo map receives the worksheet cell of each snapshot's link id and of
 * every match cell that refers to one, and column widths are set last by walking the same cursor
 * from column 1.
 */
namespace Da;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using UtilFs;
using UtilFs.Collections;
using ValueOption = UtilFs.ValueOption;
using XerParsingHelpers = Drarotro.XerParsingHelpers;
using CatalogActivity2 = Drarotro.XerCatalogParser.CatalogActivity2;

public static partial class ExternalsProject
{
    /// <summary>
    /// The lineage order is the comparison order: every snapshot is diffed against the running
    /// dates left by the active snapshots before it, so reordering the list changes which cells get
    /// shift markers. poolLookup is indexed through its raw array with whatever index the match
    /// selection yields, so an index outside it throws. linkTrackingInfo is mutated in place and
    /// can already hold entries from other lineages, which is why every write first checks for an
    /// existing entry.
    /// </summary>
    public static void exportLineageDetail(bool useAutoFit, bool showRelTables, Encoding encoding, Dictionary<int, LinkedPoolProjectTrackingInfo> linkTrackingInfo, ActivityStringLookup actStrings, TypedIndexArray<PoolProject> poolLookup, int lineageIdx, List<PoolProject> lineage, ExcelWorksheet ws) {
        // The cursor lives in FSharpRef cells, not plain ints, because cellHeader receives r and c
        // themselves, so any move it makes is seen here. Writing starts at row 2, column 2.
        FSharpRef<int> r = new FSharpRef<int>(2);
        FSharpRef<int> c = new FSharpRef<int>(2);
        // Each colour comes in two shades. gray, dodgerBlue, pastelGreen, mutedRed and black serve
        // active snapshots; silver, azure, tan, rosyBrown and dimGray are their paler counterparts
        // for inactive ones. orange is shared by both and marks name mismatches.
        Color gray = Color.FromArgb(224, 224, 224);

        Color dodgerBlue = Color.FromArgb(189, 215, 238);

        Color pastelGreen = Color.FromArgb(198, 224, 180);

        Color mutedRed = Color.FromArgb(208, 156, 152);

        Color black = Color.FromArgb(0, 0, 0);

        Color orange = Color.FromArgb(191, 143, 0);

        Color silver = Color.FromArgb(242, 242, 242);

        Color azure = Color.FromArgb(221, 235, 247);

        Color tan = Color.FromArgb(226, 239, 218);

        Color rosyBrown = Color.FromArgb(213, 196, 194);

        Color dimGray = Color.FromArgb(117, 117, 117);
        // lineageTitleCard takes the cursor by ref, so the values are copied out of the FSharpRef
        // cells and written back afterwards. The snapshot blocks then start wherever the card left
        // the cursor, and that column becomes mark for every block.
        int titleRow = r.contents;
        int titleCol = c.contents;
        lineageTitleCard(lineageIdx, lineage, ref titleRow, ref titleCol, 7, 2, ws);
        r.contents = titleRow;
        c.contents = titleCol;
        // Running remaining start/finish per activity index. Only active snapshots with a real
        // date write to it, and within a snapshot it is read for comparison only through the
        // actPrevDates copy taken at the top of the loop.
        Dictionary<int, ActXerDates> actXerDates = new Dictionary<int, ActXerDates>();
        // Latest aref/arls per relationship identity. Its prior values are read just before each
        // update, so no per-snapshot copy is kept. Like actXerDates, it only changes for active
        // snapshots.
        Dictionary<RelationshipIdentity, RelXerDates> relXerDates = new Dictionary<RelationshipIdentity, RelXerDates>();
        // Each snapshot yields a header row. If it has external relationships, one stub/match
        // group per external project follows. A blank row then closes the block.
        foreach (PoolProject pp in lineage) {
            // The running activity dates as they stood before this snapshot, so that rows of the
            // same snapshot sharing an activity still compare against the earlier snapshots.
            Dictionary<int, ActXerDates> actPrevDates = new Dictionary<int, ActXerDates>();
            foreach (KeyValuePair<int, ActXerDates> kv in actXerDates) {
                // A new ActXerDates is built from the two field values. Assigning remStart or
                // remFinish on the running entry later in this snapshot leaves this copy's values
                // as they were.
                actPrevDates.Add(kv.Key, new ActXerDates(kv.Value.remStart, kv.Value.remFinish));
            }
            // Each colour is picked from the pale set for an inactive snapshot and from the strong
            // set otherwise. c0 to c4 (fill, stub, match, no-match, font) hold the palette for
            // this snapshot only.
            Color lightGray;
            if (pp.isInactive) {
                lightGray = silver;
            } else {
                lightGray = gray;
            }
            Color c0 = lightGray;

            Color lightBlue;
            if (pp.isInactive) {
                lightBlue = azure;
            } else {
                lightBlue = dodgerBlue;
            }
            Color c1 = lightBlue;

            Color lightGreen;
            if (pp.isInactive) {
                lightGreen = tan;
            } else {
                lightGreen = pastelGreen;
            }
            Color c2 = lightGreen;

            Color lightRed;
            if (pp.isInactive) {
                lightRed = rosyBrown;
            } else {
                lightRed = mutedRed;
            }
            Color c3 = lightRed;

            Color grayText;
            if (pp.isInactive) {
                grayText = dimGray;
            } else {
                grayText = black;
            }
            Color c4 = grayText;
            // mark is the left column of this snapshot's block, and linkTable, four columns in, is
            // where relationship rows begin. With the block at column 2, as the cursor starts,
            // relationship rows begin at column 6.
            int mark = c.contents;
            int linkTable = mark + 4;
            // The "snapshot" label is merged over three columns, mark to mark+2, so the cursor
            // then jumps three columns to the link id.
            ws.Cells[r.contents, c.contents].Value = "snapshot";
            ExcelRange rng = ws.Cells[r.contents, c.contents, r.contents, c.contents + 2];
            rng.Style.Fill.PatternType = ExcelFillStyle.Solid;
            rng.Style.Fill.BackgroundColor.SetColor(c0);
            rng.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            rng.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            rng.Style.Font.Size = 10f;
            rng.Style.Font.Color.SetColor(c4);
            rng.Merge = true;
            c.contents = c.contents + 3;
            // For an inactive snapshot, the 16 cells from here on are given the dim font colour
            // before any value goes into them. The same 16-cell step is repeated on each nested
            // row.
            if (pp.isInactive) {
                ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
            }
            int arg = c.contents;
            c.contents = arg + 1;
            // tg is the column just taken and c already points one past it. The same
            // post-increment step appears throughout the method.
            int tg = arg;

            ExcelRange rng2 = ws.Cells[r.contents, tg];
            rng2.Value = pp.linkId;
            // The link-id cell's position is what gets recorded below, so this cell is the one
            // that references to this snapshot point at.
            rng2.Style.Font.UnderLine = true;

            LinkedPoolProjectTrackingInfo linkTrackingInfo3;
            // The snapshot's own link-id cell becomes the destination for pp.linkId. If an entry
            // exists, for example one created by a match row in an earlier snapshot, only its
            // destination is set and its sources list is kept.
            FSharpValueOption<LinkedPoolProjectTrackingInfo> v = General.TryGetValueFast<int, LinkedPoolProjectTrackingInfo>(linkTrackingInfo, pp.linkId);
            if (v.Tag != 0) {
                linkTrackingInfo3 = v.Item;
                linkTrackingInfo3.destination = FSharpValueOption<LineageWorksheetRef>.NewValueSome(new LineageWorksheetRef(lineageIdx, r.contents, tg));
            } else {
                // New entry: destination set, sources empty, ready for match rows that name this
                // link id later.
                linkTrackingInfo[pp.linkId] = new LinkedPoolProjectTrackingInfo(FSharpValueOption<LineageWorksheetRef>.NewValueSome(new LineageWorksheetRef(lineageIdx, r.contents, tg)), new List<LineageWorksheetRef>());
            }
            DateTime v2 = pp.snapshotDate;
            // (c.contents = c.contents + 1) - 1 yields the current column and moves the cursor one
            // right. For example, with c at 6 the date goes into column 6 and c becomes 7.
            ExcelRange rng3 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
            rng3.Value = v2;
            rng3.Style.Numberformat.Format = "d-mmm-yy";
            ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = pp.project.ProjectId;
            // An absent project name gives an empty cell here, unlike the "[missing]" text used in
            // the nested rows.
            ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = ValueOption.getOrElse<string>("", pp.project.ProjectName);
            r.contents = r.contents + 1;
            // A snapshot without external relationships gets only its header row and no side band.
            if (pp.externalRels.Length > 0) {

                // nestedRow is the row after the header, the first row of the band filled in
                // column mark once all groups are written.
                int nestedRow = r.contents;
                foreach (ExternalProjectRelationships predExRels in pp.externalRels) {
                    // Each group starts one row down from where the cursor stands and writes the
                    // stub row describing the external project. Its header goes at mark+2.
                    r.contents = r.contents + 1;
                    c.contents = mark + 2;
                    cellHeader<string>(ws, r, c, "stub", c4, c1);
                    c.contents = c.contents + 1;
                    if (pp.isInactive) {
                        ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                    }
                    object v3;
                    int arg2 = c.contents;
                    c.contents = arg2 + 1;
                    int tg2 = arg2;
                    ExcelRange cell = ws.Cells[r.contents, tg2];
                    // The stub's data date has three outcomes: a valid date in date format, a
                    // parse error shown as red "error" text, or an empty cell when it has neither.
                    XerParsingHelpers.ParsedDateTime dataDate = predExRels.project.DataDate;
                    if (dataDate.HasValidDateTime) {
                        cell.Style.Numberformat.Format = "d-mmm-yy";
                        v3 = dataDate.DateTime;
                    } else if (dataDate.HasError) {
                        cell.Style.Font.Color.SetColor(Color.Red);
                        v3 = "error";
                    } else {
                        v3 = "";
                    }
                    cell.Value = v3;
                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = predExRels.project.ProjectId;
                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = ValueOption.getOrElse<string>("[missing]", predExRels.project.ProjectName);
                    r.contents = r.contents + 1;
                    // The match row goes on the next row, back at mark+2 under the stub header.
                    c.contents = mark + 2;
                    // An explicit matchIdx wins. Otherwise the index (Item1) of the first entry in
                    // candidates is taken, and an empty candidate list means no match. For
                    // example, with no matchIdx and candidates [(12, 0.8), (5, 0.6)], pool index
                    // 12 is used.
                    FSharpValueOption<int> v5 = predExRels.matchIdx;
                    FSharpValueOption<int> pp2;
                    if (v5.Tag != 0) {
                        pp2 = FSharpValueOption<int>.NewValueSome(v5.Item);
                    } else if (predExRels.candidates.Count == 0) {
                        pp2 = FSharpValueOption<int>.ValueNone;
                    } else {
                        (int, double) candidate = predExRels.candidates[0];
                        pp2 = FSharpValueOption<int>.NewValueSome(candidate.Item1);
                    }

                    FSharpValueOption<int> predIdxOpt = pp2;
                    // With no match, the header is followed by four red cross cells (i3 from 1 to
                    // 4) in the columns a match row would use for link id, date, id and name. The
                    // row counter is not advanced in this branch.
                    if (predIdxOpt.Tag == 0) {
                        cellHeader<string>(ws, r, c, "no match", c4, c3);
                        for (int i3 = 1; i3 < 5; i3++) {
                            ExcelRange rng32 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                            rng32.Value = "❌";
                            rng32.Style.Font.Color.SetColor(c3);
                            rng32.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                            rng32.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        }
                    } else {
                        // The chosen index reads the pool's raw array directly, so it must be a
                        // valid pool position.
                        PoolProject lp = poolLookup.rawArrayUnsafe[predIdxOpt.Item];
                        cellHeader<string>(ws, r, c, "match", c4, c2);
                        if (pp.isInactive) {
                            ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                        }
                        int arg3 = c.contents;
                        c.contents = arg3 + 1;
                        int contentsCopy = arg3;

                        ws.Cells[r.contents, contentsCopy].Value = lp.linkId;
                        // Every match cell is added as a source for the matched link id. If that
                        // project's own snapshot row has not been written yet, an entry with no
                        // destination is created, and its destination is filled when that row is
                        // written in this or another lineage.
                        LinkedPoolProjectTrackingInfo linkTrackingInfo32;
                        FSharpValueOption<LinkedPoolProjectTrackingInfo> v6 = General.TryGetValueFast<int, LinkedPoolProjectTrackingInfo>(linkTrackingInfo, lp.linkId);
                        if (v6.Tag != 0) {
                            linkTrackingInfo32 = v6.Item;
                            linkTrackingInfo32.sources.Add(new LineageWorksheetRef(lineageIdx, r.contents, contentsCopy));
                        } else {
                            List<LineageWorksheetRef> sources = new List<LineageWorksheetRef>();
                            sources.Add(new LineageWorksheetRef(lineageIdx, r.contents, contentsCopy));
                            linkTrackingInfo[lp.linkId] = new LinkedPoolProjectTrackingInfo(FSharpValueOption<LineageWorksheetRef>.ValueNone, sources);
                        }
                        DateTime v7 = lp.snapshotDate;
                        ExcelRange rng5 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                        rng5.Value = v7;
                        rng5.Style.Numberformat.Format = "d-mmm-yy";
                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = lp.project.ProjectId;
                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = ValueOption.getOrElse<string>("[missing]", lp.project.ProjectName);
                        // The names are compared as value options, so a present name against an
                        // absent one also counts as different. c - 1 is the name column just
                        // written, which turns orange.
                        FSharpValueOption<string> s = predExRels.project.ProjectName;
                        FSharpValueOption<string> s2 = lp.project.ProjectName;
                        if (!s.Equals(s2)) {
                            ws.Cells[r.contents, c.contents - 1].Style.Font.Color.SetColor(orange);
                        }
                        r.contents = r.contents + 1;
                        // Relationship tables take two passes over the same dictionary: the first
                        // writes only entries whose key has isPred set, the second all others.
                        // Pred rows therefore always come first, whatever the dictionary order.
                        // hasMatch records that an isPred entry was seen and hasMiss that some
                        // other entry was.
                        if (showRelTables) {
                            bool hasMatch = false;
                            bool hasMiss = false;
                            foreach (KeyValuePair<RelationshipIdentity, ExternalRelationshipInfo> info in predExRels.relationships) {
                                RelationshipIdentity pair = info.Key;
                                ExternalRelationshipInfo rel = info.Value;
                                if (!pair.isPred) {
                                    hasMiss = true;
                                } else {
                                    hasMatch = true;
                                    // Each relationship writes two rows from linkTable. The stub
                                    // row holds the predecessor id and name, four dated triples
                                    // with the type in between, and the successor id and name. The
                                    // match row below names the same activities as found in the
                                    // matched project.
                                    r.contents = r.contents + 1;
                                    c.contents = linkTable;
                                    cellHeader<string>(ws, r, c, "pred stub", c4, c1);
                                    if (pp.isInactive) {
                                        ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                                    }
                                    // Ids and names are byte strings behind slot tables: idSlots
                                    // maps an activity index and nameSlots a name index to the
                                    // stored bytes, which the given encoding decodes. The
                                    // predecessor name comes from the relationship's own name
                                    // index, not from the activity.
                                    string v8 = encoding.GetString(actStrings.strings.activityIds[actStrings.idSlots[pair.predIdx]]);
                                    string v9 = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[rel.predNameIdx]]);
                                    int arg4 = c.contents;
                                    c.contents = arg4 + 1;
                                    int tg3 = arg4;

                                    ws.Cells[r.contents, tg3].Value = v8;
                                    int arg5 = c.contents;
                                    c.contents = arg5 + 1;
                                    int tg4 = arg5;

                                    ws.Cells[r.contents, tg4].Value = v9;

                                    FSharpValueOption<DateTime> predPrev;
                                    // The predecessor side tracks the finish date when relType is
                                    // even and the start date when it is odd. For a known
                                    // activity, the comparison value comes from actPrevDates. An
                                    // active snapshot with a real date then overwrites the running
                                    // field. For example, if an earlier snapshot left a finish two
                                    // days before this one's, predPrev holds the older date, the
                                    // cell later gets a right-hand marker, and the running finish
                                    // moves forward.
                                    FSharpValueOption<ActXerDates> v10 = General.TryGetValueFast<int, ActXerDates>(actXerDates, pair.predIdx);
                                    if (v10.Tag != 0) {
                                        ActXerDates actDates = v10.Item;
                                        if (((int)pair.relType & 1) == 0) {
                                            predPrev = prevActDate(actPrevDates, pair.predIdx, true);
                                            // int.MinValue in predMinutes means there is no date.
                                            // Such values and inactive snapshots never write the
                                            // running entry, so later snapshots still compare
                                            // against the last real date from an active one.
                                            if (!pp.isInactive && rel.predMinutes != int.MinValue) {
                                                actDates.remFinish = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.predMinutes));
                                            }
                                        } else {
                                            predPrev = prevActDate(actPrevDates, pair.predIdx, false);
                                            if (!pp.isInactive && rel.predMinutes != int.MinValue) {
                                                actDates.remStart = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.predMinutes));
                                            }
                                        }
                                    } else {
                                        // First sighting: an entry is added only for an active
                                        // snapshot with a real date, and it fills just the tracked
                                        // side. There is nothing to compare against, so predPrev
                                        // is none. An activity first added earlier in this same
                                        // snapshot is also absent from actPrevDates, so
                                        // prevActDate gives none for it.
                                        if (!pp.isInactive && rel.predMinutes != int.MinValue) {
                                            FSharpValueOption<DateTime> newDate = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.predMinutes));
                                            if (((int)pair.relType & 1) == 0) {
                                                actXerDates.Add(pair.predIdx, new ActXerDates(FSharpValueOption<DateTime>.ValueNone, newDate));
                                            } else {
                                                actXerDates.Add(pair.predIdx, new ActXerDates(newDate, FSharpValueOption<DateTime>.ValueNone));
                                            }
                                        }
                                        predPrev = FSharpValueOption<DateTime>.ValueNone;
                                    }

                                    FSharpValueOption<DateTime> succPrev;
                                    // The successor side tracks the finish when relType is 2 or
                                    // more and the start otherwise. The rest mirrors the
                                    // predecessor side, using succIdx and succMinutes.
                                    FSharpValueOption<ActXerDates> v12 = General.TryGetValueFast<int, ActXerDates>(actXerDates, pair.succIdx);
                                    if (v12.Tag != 0) {
                                        ActXerDates actDates = v12.Item;
                                        if ((int)pair.relType >= 2) {
                                            succPrev = prevActDate(actPrevDates, pair.succIdx, true);
                                            if (!pp.isInactive && rel.succMinutes != int.MinValue) {
                                                actDates.remFinish = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.succMinutes));
                                            }
                                        } else {
                                            succPrev = prevActDate(actPrevDates, pair.succIdx, false);
                                            if (!pp.isInactive && rel.succMinutes != int.MinValue) {
                                                actDates.remStart = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.succMinutes));
                                            }
                                        }
                                    } else {
                                        if (!pp.isInactive && rel.succMinutes != int.MinValue) {
                                            FSharpValueOption<DateTime> newDate = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)rel.succMinutes));
                                            if ((int)pair.relType >= 2) {
                                                actXerDates.Add(pair.succIdx, new ActXerDates(FSharpValueOption<DateTime>.ValueNone, newDate));
                                            } else {
                                                actXerDates.Add(pair.succIdx, new ActXerDates(newDate, FSharpValueOption<DateTime>.ValueNone));
                                            }
                                        }
                                        succPrev = FSharpValueOption<DateTime>.ValueNone;
                                    }

                                    FSharpValueOption<DateTime> prevAref;
                                    FSharpValueOption<DateTime> prevArls;
                                    // prevAref and prevArls are read before this snapshot's values
                                    // are merged in. An active snapshot overwrites only the fields
                                    // it actually has, so a missing aref keeps the older one for
                                    // later comparisons. A new entry is made only when at least
                                    // one of the two is present.
                                    FSharpValueOption<RelXerDates> v14 = General.TryGetValueFast<RelationshipIdentity, RelXerDates>(relXerDates, pair);
                                    if (v14.Tag != 0) {
                                        RelXerDates relDates = v14.Item;
                                        prevAref = relDates.aref;
                                        prevArls = relDates.arls;
                                        if (!pp.isInactive) {
                                            if (rel.aref.Tag == 1) {
                                                relDates.aref = rel.aref;
                                            }
                                            if (rel.arls.Tag == 1) {
                                                relDates.arls = rel.arls;
                                            }
                                        }
                                    } else {
                                        if (!pp.isInactive && (rel.aref.Tag == 1 || rel.arls.Tag == 1)) {
                                            relXerDates.Add(pair, new RelXerDates(rel.aref, rel.arls));
                                        }
                                        prevAref = FSharpValueOption<DateTime>.ValueNone;
                                        prevArls = FSharpValueOption<DateTime>.ValueNone;
                                    }

                                    // Each date takes three columns. The left one is filled by
                                    // markDateShift(true) when the new date is earlier than the
                                    // previous one, the middle holds the date, and the right one
                                    // is filled by markDateShift(false) when it is later. Equal
                                    // dates or no previous date leave both marker cells blank, but
                                    // the cursor still steps over them.
                                    if (rel.predMinutes != int.MinValue) {
                                        // A date is the project's BaseDate plus a minute offset.
                                        // For example, a BaseDate at midnight plus 2880 minutes
                                        // lands two days later at midnight.
                                        DateTime v15 = pp.project.BaseDate.AddMinutes((double)rel.predMinutes);
                                        if (predPrev.Tag == 1 && DateTime.Compare(v15, predPrev.Item) < 0) {
                                            markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                        ExcelRange rng6 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                        rng6.Value = v15;
                                        rng6.Style.Numberformat.Format = "d-mmm-yy";
                                        if (predPrev.Tag == 1 && DateTime.Compare(v15, predPrev.Item) > 0) {
                                            markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                    } else {
                                        // Without a date the triple still spans three columns,
                                        // with "[missing]" in the middle, so every later cell in
                                        // the row keeps its column.
                                        c.contents = c.contents + 1;
                                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                        c.contents = c.contents + 1;
                                    }

                                    // aref and arls use the same three-column triple and marker
                                    // rules, compared against the values relXerDates held before
                                    // this relationship was merged.
                                    FSharpValueOption<DateTime> v16 = rel.aref;
                                    if (v16.Tag != 0) {
                                        DateTime relvl = v16.Item;
                                        if (prevAref.Tag == 1 && DateTime.Compare(relvl, prevAref.Item) < 0) {
                                            markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                        ExcelRange rng8 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                        rng8.Value = relvl;
                                        rng8.Style.Numberformat.Format = "d-mmm-yy";
                                        if (prevAref.Tag == 1 && DateTime.Compare(relvl, prevAref.Item) > 0) {
                                            markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                    } else {
                                        c.contents = c.contents + 1;
                                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                        c.contents = c.contents + 1;
                                    }
                                    // The type abbreviation takes a single column between the aref
                                    // and arls triples.
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = Helpers.printRelTypeAbbrev(pair.relType);
                                    FSharpValueOption<DateTime> v18 = rel.arls;
                                    if (v18.Tag != 0) {
                                        DateTime relsl = v18.Item;
                                        if (prevArls.Tag == 1 && DateTime.Compare(relsl, prevArls.Item) < 0) {
                                            markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                        ExcelRange rng9 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                        rng9.Value = relsl;
                                        rng9.Style.Numberformat.Format = "d-mmm-yy";
                                        if (prevArls.Tag == 1 && DateTime.Compare(relsl, prevArls.Item) > 0) {
                                            markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                    } else {
                                        c.contents = c.contents + 1;
                                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                        c.contents = c.contents + 1;
                                    }

                                    // The successor date, computed like the predecessor's from
                                    // BaseDate plus succMinutes, is compared against succPrev.
                                    if (rel.succMinutes != int.MinValue) {
                                        DateTime relfl = pp.project.BaseDate.AddMinutes((double)rel.succMinutes);
                                        if (succPrev.Tag == 1 && DateTime.Compare(relfl, succPrev.Item) < 0) {
                                            markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                        ExcelRange rng10 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                        rng10.Value = relfl;
                                        rng10.Style.Numberformat.Format = "d-mmm-yy";
                                        if (succPrev.Tag == 1 && DateTime.Compare(relfl, succPrev.Item) > 0) {
                                            markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                        } else {
                                            c.contents = c.contents + 1;
                                        }
                                    } else {
                                        c.contents = c.contents + 1;
                                        ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                        c.contents = c.contents + 1;
                                    }

                                    // The stub row ends with the successor id and name, 16 columns
                                    // after the header column. For example, with the header at
                                    // column 6 they land in columns 22 and 23.
                                    string v27 = encoding.GetString(actStrings.strings.activityIds[actStrings.idSlots[pair.succIdx]]);
                                    string strVal = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[rel.succNameIdx]]);
                                    int arg6 = c.contents;
                                    c.contents = arg6 + 1;
                                    int tg5 = arg6;
                                    ws.Cells[r.contents, tg5].Value = v27;
                                    int arg7 = c.contents;
                                    c.contents = arg7 + 1;
                                    int tg6 = arg7;
                                    ws.Cells[r.contents, tg6].Value = strVal;
                                    // The pred match row starts again at linkTable. It puts the
                                    // stub's predecessor id into the same two columns and reads
                                    // that activity's name from the matched project's activities.
                                    r.contents = r.contents + 1;
                                    c.contents = linkTable;
                                    cellHeader<string>(ws, r, c, "pred match", c4, c2);
                                    if (pp.isInactive) {
                                        ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                                    }
                                    // pair.predIdx indexes lp.activities directly, so the matched
                                    // project's activity array must cover that index. A name
                                    // differing from the stub's is shown in orange.
                                    CatalogActivity2 activity = lp.activities[pair.predIdx];
                                    string v28 = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[activity.nameIdx]]);
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = v8;
                                    ExcelRange rng18 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                    rng18.Value = v28;
                                    if (!string.Equals(v9, v28)) {
                                        rng18.Style.Font.Color.SetColor(orange);
                                    }
                                }
                            }
                            // A blank row separates the pred group from the succ group, but only
                            // when both kinds occur.
                            if (hasMatch && hasMiss) {
                                r.contents = r.contents + 1;
                            }
                            foreach (KeyValuePair<RelationshipIdentity, ExternalRelationshipInfo> info2 in predExRels.relationships) {
                                RelationshipIdentity pairValue = info2.Key;
                                ExternalRelationshipInfo relValue = info2.Value;
                                if (pairValue.isPred) {
                                    continue;
                                }

                                // Succ rows use the same layout as pred rows, so both groups line
                                // up column by column under one set of widths.
                                r.contents = r.contents + 1;
                                c.contents = linkTable;
                                cellHeader<string>(ws, r, c, "succ stub", c4, c1);
                                if (pp.isInactive) {
                                    ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                                }
                                // As in the first pass, the stub's predecessor name comes from the
                                // relationship's predNameIdx, while the match row reads the name
                                // from the matched project's activity.
                                string v29 = encoding.GetString(actStrings.strings.activityIds[actStrings.idSlots[pairValue.predIdx]]);
                                string v30 = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[relValue.predNameIdx]]);
                                int arg8 = c.contents;
                                c.contents = arg8 + 1;
                                int tg7 = arg8;
                                ws.Cells[r.contents, tg7].Value = v29;
                                int arg9 = c.contents;
                                c.contents = arg9 + 1;
                                int tg8 = arg9;
                                ws.Cells[r.contents, tg8].Value = v30;

                                // This pass shares actXerDates and relXerDates with the first
                                // pass; activity dates are compared against actPrevDates, as there.
                                FSharpValueOption<DateTime> predPrev;
                                FSharpValueOption<ActXerDates> v31 = General.TryGetValueFast<int, ActXerDates>(actXerDates, pairValue.predIdx);
                                if (v31.Tag != 0) {
                                    ActXerDates actDates = v31.Item;
                                    if (((int)pairValue.relType & 1) == 0) {
                                        predPrev = prevActDate(actPrevDates, pairValue.predIdx, true);
                                        if (!pp.isInactive && relValue.predMinutes != int.MinValue) {
                                            actDates.remFinish = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.predMinutes));
                                        }
                                    } else {
                                        predPrev = prevActDate(actPrevDates, pairValue.predIdx, false);
                                        if (!pp.isInactive && relValue.predMinutes != int.MinValue) {
                                            actDates.remStart = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.predMinutes));
                                        }
                                    }
                                } else {
                                    if (!pp.isInactive && relValue.predMinutes != int.MinValue) {
                                        FSharpValueOption<DateTime> newDate = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.predMinutes));
                                        if (((int)pairValue.relType & 1) == 0) {
                                            actXerDates.Add(pairValue.predIdx, new ActXerDates(FSharpValueOption<DateTime>.ValueNone, newDate));
                                        } else {
                                            actXerDates.Add(pairValue.predIdx, new ActXerDates(newDate, FSharpValueOption<DateTime>.ValueNone));
                                        }
                                    }
                                    predPrev = FSharpValueOption<DateTime>.ValueNone;
                                }

                                FSharpValueOption<DateTime> succPrev;
                                FSharpValueOption<ActXerDates> v33 = General.TryGetValueFast<int, ActXerDates>(actXerDates, pairValue.succIdx);
                                if (v33.Tag != 0) {
                                    ActXerDates actDates = v33.Item;
                                    if ((int)pairValue.relType >= 2) {
                                        succPrev = prevActDate(actPrevDates, pairValue.succIdx, true);
                                        if (!pp.isInactive && relValue.succMinutes != int.MinValue) {
                                            actDates.remFinish = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.succMinutes));
                                        }
                                    } else {
                                        succPrev = prevActDate(actPrevDates, pairValue.succIdx, false);
                                        if (!pp.isInactive && relValue.succMinutes != int.MinValue) {
                                            actDates.remStart = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.succMinutes));
                                        }
                                    }
                                } else {
                                    if (!pp.isInactive && relValue.succMinutes != int.MinValue) {
                                        FSharpValueOption<DateTime> newDate = FSharpValueOption<DateTime>.NewValueSome(pp.project.BaseDate.AddMinutes((double)relValue.succMinutes));
                                        if ((int)pairValue.relType >= 2) {
                                            actXerDates.Add(pairValue.succIdx, new ActXerDates(FSharpValueOption<DateTime>.ValueNone, newDate));
                                        } else {
                                            actXerDates.Add(pairValue.succIdx, new ActXerDates(newDate, FSharpValueOption<DateTime>.ValueNone));
                                        }
                                    }
                                    succPrev = FSharpValueOption<DateTime>.ValueNone;
                                }

                                FSharpValueOption<DateTime> prevAref;
                                FSharpValueOption<DateTime> prevArls;
                                FSharpValueOption<RelXerDates> v35 = General.TryGetValueFast<RelationshipIdentity, RelXerDates>(relXerDates, pairValue);
                                if (v35.Tag != 0) {
                                    RelXerDates relDates = v35.Item;
                                    prevAref = relDates.aref;
                                    prevArls = relDates.arls;
                                    if (!pp.isInactive) {
                                        if (relValue.aref.Tag == 1) {
                                            relDates.aref = relValue.aref;
                                        }
                                        if (relValue.arls.Tag == 1) {
                                            relDates.arls = relValue.arls;
                                        }
                                    }
                                } else {
                                    if (!pp.isInactive && (relValue.aref.Tag == 1 || relValue.arls.Tag == 1)) {
                                        relXerDates.Add(pairValue, new RelXerDates(relValue.aref, relValue.arls));
                                    }
                                    prevAref = FSharpValueOption<DateTime>.ValueNone;
                                    prevArls = FSharpValueOption<DateTime>.ValueNone;
                                }

                                // The date triples follow the same rules as the first pass: left
                                // marker when earlier, right marker when later, "[missing]" when
                                // absent, three columns in every case.
                                if (relValue.predMinutes != int.MinValue) {
                                    DateTime v15 = pp.project.BaseDate.AddMinutes((double)relValue.predMinutes);
                                    if (predPrev.Tag == 1 && DateTime.Compare(v15, predPrev.Item) < 0) {
                                        markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                    ExcelRange rng19 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                    rng19.Value = v15;
                                    rng19.Style.Numberformat.Format = "d-mmm-yy";
                                    if (predPrev.Tag == 1 && DateTime.Compare(v15, predPrev.Item) > 0) {
                                        markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                } else {
                                    c.contents = c.contents + 1;
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                    c.contents = c.contents + 1;
                                }
                                FSharpValueOption<DateTime> v36 = relValue.aref;
                                if (v36.Tag != 0) {
                                    DateTime relvl5 = v36.Item;
                                    if (prevAref.Tag == 1 && DateTime.Compare(relvl5, prevAref.Item) < 0) {
                                        markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                    ExcelRange rng21 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                    rng21.Value = relvl5;
                                    rng21.Style.Numberformat.Format = "d-mmm-yy";
                                    if (prevAref.Tag == 1 && DateTime.Compare(relvl5, prevAref.Item) > 0) {
                                        markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                } else {
                                    c.contents = c.contents + 1;
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                    c.contents = c.contents + 1;
                                }
                                ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = Helpers.printRelTypeAbbrev(pairValue.relType);
                                FSharpValueOption<DateTime> v37 = relValue.arls;
                                if (v37.Tag != 0) {
                                    DateTime relsl3 = v37.Item;
                                    if (prevArls.Tag == 1 && DateTime.Compare(relsl3, prevArls.Item) < 0) {
                                        markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                    ExcelRange rng22 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                    rng22.Value = relsl3;
                                    rng22.Style.Numberformat.Format = "d-mmm-yy";
                                    if (prevArls.Tag == 1 && DateTime.Compare(relsl3, prevArls.Item) > 0) {
                                        markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                } else {
                                    c.contents = c.contents + 1;
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                    c.contents = c.contents + 1;
                                }

                                if (relValue.succMinutes != int.MinValue) {
                                    DateTime relfl = pp.project.BaseDate.AddMinutes((double)relValue.succMinutes);
                                    if (succPrev.Tag == 1 && DateTime.Compare(relfl, succPrev.Item) < 0) {
                                        markDateShift(true, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                    ExcelRange rng23 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                    rng23.Value = relfl;
                                    rng23.Style.Numberformat.Format = "d-mmm-yy";
                                    if (succPrev.Tag == 1 && DateTime.Compare(relfl, succPrev.Item) > 0) {
                                        markDateShift(false, ws.Cells[r.contents, (c.contents = c.contents + 1) - 1]);
                                    } else {
                                        c.contents = c.contents + 1;
                                    }
                                } else {
                                    c.contents = c.contents + 1;
                                    ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = "[missing]";
                                    c.contents = c.contents + 1;
                                }

                                string v46 = encoding.GetString(actStrings.strings.activityIds[actStrings.idSlots[pairValue.succIdx]]);
                                string v47 = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[relValue.succNameIdx]]);
                                int arg10 = c.contents;
                                c.contents = arg10 + 1;
                                int tg9 = arg10;

                                ws.Cells[r.contents, tg9].Value = v46;
                                int arg11 = c.contents;
                                c.contents = arg11 + 1;
                                int tg10 = arg11;

                                ws.Cells[r.contents, tg10].Value = v47;
                                r.contents = r.contents + 1;
                                c.contents = linkTable;
                                cellHeader<string>(ws, r, c, "succ match", c4, c2);
                                if (pp.isInactive) {
                                    ws.Cells[r.contents, c.contents, r.contents, c.contents + 15].Style.Font.Color.SetColor(c4);
                                }
                                CatalogActivity2 activity2 = lp.activities[pairValue.succIdx];
                                string v48 = encoding.GetString(actStrings.strings.names[actStrings.nameSlots[activity2.nameIdx]]);
                                // The succ match row skips 15 columns past its header so the id
                                // and name land under the stub's successor columns. The count is 2
                                // for the predecessor id and name, 3 for each of the four date
                                // triples and 1 for the type.
                                c.contents = c.contents + 15;
                                ws.Cells[r.contents, (c.contents = c.contents + 1) - 1].Value = v46;
                                ExcelRange rng31 = ws.Cells[r.contents, (c.contents = c.contents + 1) - 1];
                                rng31.Value = v48;
                                if (!string.Equals(v47, v48)) {
                                    rng31.Style.Font.Color.SetColor(orange);
                                }
                            }
                        }
                    }
                    // This moves past the group's last row. After a relationship table or a
                    // no-match row, this and the next group's own increment leave one blank row
                    // between groups; after a match row without tables, the extra increment in the
                    // match branch makes it two.
                    r.contents = r.contents + 1;
                }

                // Fills column mark from the first nested row to the last row written with the
                // snapshot's fill colour, forming a band beside all of its groups.
                ExcelRange rng33 = ws.Cells[nestedRow, mark, r.contents - 1, mark];
                rng33.Style.Fill.PatternType = ExcelFillStyle.Solid;
                rng33.Style.Fill.BackgroundColor.SetColor(c0);
            }
            // A blank row closes the block, and the cursor returns to mark so the next snapshot's
            // block starts in the same column.
            r.contents = r.contents + 1;
            c.contents = mark;
        }
        // Widths are assigned from column 1 with the same post-increment step, one column per
        // statement, so the sequence must keep the order of the layout above. The first three
        // columns are 3 wide and the fourth 10. With the block starting at column 2, the fourth is
        // where the stub and match headers sit.
        c.contents = 1;
        ExcelWorksheet excelWorksheet = ws;
        int arg12 = c.contents;
        c.contents = arg12 + 1;
        excelWorksheet.Column(arg12).Width = 3d;
        ExcelWorksheet excelWorksheet2 = ws;
        int arg13 = c.contents;
        c.contents = arg13 + 1;
        excelWorksheet2.Column(arg13).Width = 3d;
        ExcelWorksheet excelWorksheet3 = ws;
        int arg14 = c.contents;
        c.contents = arg14 + 1;
        excelWorksheet3.Column(arg14).Width = 3d;
        ExcelWorksheet excelWorksheet4 = ws;
        int arg15 = c.contents;
        c.contents = arg15 + 1;
        excelWorksheet4.Column(arg15).Width = 10d;
        int arg16 = c.contents;
        c.contents = arg16 + 1;

        // The link-id column of snapshot and match rows, centred.
        int linkID = arg16;
        ws.Column(linkID).Width = 7.5;
        ws.Column(linkID).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg17 = c.contents;
        c.contents = arg17 + 1;

        // The date column of snapshot, stub and match rows, centred. With the block at column 2,
        // it is also the column of the relationship-row headers at linkTable.
        int linkIDLbl = arg17;

        ws.Column(linkIDLbl).Width = 11.5;
        ws.Column(linkIDLbl).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        // The project id and name columns either size to their content or get a fixed width of 60.
        // AutoFit measures the cells already written, so this step only works once every value is
        // in place.
        if (useAutoFit) {
            ExcelWorksheet excelWorksheet5 = ws;
            int arg18 = c.contents;
            c.contents = arg18 + 1;
            excelWorksheet5.Column(arg18).AutoFit();
        } else {
            ExcelWorksheet excelWorksheet6 = ws;
            int arg19 = c.contents;
            c.contents = arg19 + 1;
            excelWorksheet6.Column(arg19).Width = 60d;
        }
        if (useAutoFit) {
            ExcelWorksheet excelWorksheet7 = ws;
            int arg20 = c.contents;
            c.contents = arg20 + 1;
            excelWorksheet7.Column(arg20).AutoFit();
        } else {
            ExcelWorksheet excelWorksheet8 = ws;
            int arg21 = c.contents;
            c.contents = arg21 + 1;
            excelWorksheet8.Column(arg21).Width = 60d;
        }
        int arg22 = c.contents;
        c.contents = arg22 + 1;

        // From here the columns follow the relationship rows. Each 11-wide date column sits
        // between two 3.3-wide marker columns, and a thin white border is drawn on the side of
        // each marker column that faces the date.
        int borderR1 = arg22;
        ws.Column(borderR1).Width = 3.3;
        ws.Column(borderR1).Style.Border.Right.Style = ExcelBorderStyle.Thin;
        ws.Column(borderR1).Style.Border.Right.Color.SetColor(Color.White);
        int arg23 = c.contents;
        c.contents = arg23 + 1;

        int relActCol = arg23;
        ws.Column(relActCol).Width = 11d;
        ws.Column(relActCol).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg24 = c.contents;
        c.contents = arg24 + 1;

        int borderL1 = arg24;
        ws.Column(borderL1).Width = 3.3;
        ws.Column(borderL1).Style.Border.Left.Style = ExcelBorderStyle.Thin;

        ws.Column(borderL1).Style.Border.Left.Color.SetColor(Color.White);
        int arg25 = c.contents;
        c.contents = arg25 + 1;

        int borderR12 = arg25;
        ws.Column(borderR12).Width = 3.3;
        ws.Column(borderR12).Style.Border.Right.Style = ExcelBorderStyle.Thin;

        ws.Column(borderR12).Style.Border.Right.Color.SetColor(Color.White);
        int arg26 = c.contents;
        c.contents = arg26 + 1;

        int refLink1 = arg26;
        ws.Column(refLink1).Width = 11d;
        ws.Column(refLink1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg27 = c.contents;
        c.contents = arg27 + 1;

        int borderL12 = arg27;
        ws.Column(borderL12).Width = 3.3;
        ws.Column(borderL12).Style.Border.Left.Style = ExcelBorderStyle.Thin;
        ws.Column(borderL12).Style.Border.Left.Color.SetColor(Color.White);
        int arg28 = c.contents;
        c.contents = arg28 + 1;

        // A 7.5-wide centred column between the aref and arls triples, where the type abbreviation
        // goes.
        int relFlLbl1 = arg28;
        ws.Column(relFlLbl1).Width = 7.5;
        ws.Column(relFlLbl1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg29 = c.contents;
        c.contents = arg29 + 1;

        int borderR121 = arg29;
        ws.Column(borderR121).Width = 3.3;
        ws.Column(borderR121).Style.Border.Right.Style = ExcelBorderStyle.Thin;

        ws.Column(borderR121).Style.Border.Right.Color.SetColor(Color.White);
        int arg30 = c.contents;
        c.contents = arg30 + 1;

        int relFlCol1 = arg30;
        ws.Column(relFlCol1).Width = 11d;
        ws.Column(relFlCol1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg31 = c.contents;
        c.contents = arg31 + 1;

        int borderL13 = arg31;
        ws.Column(borderL13).Width = 3.3;
        ws.Column(borderL13).Style.Border.Left.Style = ExcelBorderStyle.Thin;

        ws.Column(borderL13).Style.Border.Left.Color.SetColor(Color.White);
        int arg32 = c.contents;
        c.contents = arg32 + 1;

        // The marker and date columns of the successor-date triple, with the same borders as the
        // triples before it.
        int link = arg32;
        ws.Column(link).Width = 3.3;
        ws.Column(link).Style.Border.Right.Style = ExcelBorderStyle.Thin;

        ws.Column(link).Style.Border.Right.Color.SetColor(Color.White);
        int arg33 = c.contents;
        c.contents = arg33 + 1;

        int linkText = arg33;
        ws.Column(linkText).Width = 11d;
        ws.Column(linkText).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        int arg34 = c.contents;
        c.contents = arg34 + 1;

        int borderL14 = arg34;

        ws.Column(borderL14).Width = 3.3;
        ws.Column(borderL14).Style.Border.Left.Style = ExcelBorderStyle.Thin;

        ws.Column(borderL14).Style.Border.Left.Color.SetColor(Color.White);
        // The last two columns take the successor id and name in relationship rows and are sized
        // like the project id and name columns.
        if (useAutoFit) {
            ExcelWorksheet excelWorksheet9 = ws;
            int arg35 = c.contents;
            c.contents = arg35 + 1;
            excelWorksheet9.Column(arg35).AutoFit();
        } else {
            ExcelWorksheet excelWorksheet10 = ws;
            int arg36 = c.contents;
            c.contents = arg36 + 1;
            excelWorksheet10.Column(arg36).Width = 60d;
        }
        if (useAutoFit) {
            ExcelWorksheet excelWorksheet11 = ws;
            int arg37 = c.contents;
            c.contents = arg37 + 1;
            excelWorksheet11.Column(arg37).AutoFit();
        } else {
            ExcelWorksheet excelWorksheet12 = ws;
            int arg38 = c.contents;
            c.contents = arg38 + 1;
            excelWorksheet12.Column(arg38).Width = 60d;
        }
    }

    /// <summary>
    /// Reads the date an activity had before the current snapshot. An index missing from prev gives
    /// none. Otherwise the result is remFinish when finish is true and remStart when false, and
    /// that side can itself be none if it was never recorded.
    /// </summary>
    private static FSharpValueOption<DateTime> prevActDate(Dictionary<int, ActXerDates> prev, int idx, bool finish) {
        ActXerDates d;
        if (!prev.TryGetValue(idx, out d)) {
            return FSharpValueOption<DateTime>.ValueNone;
        }
        return finish ? d.remFinish : d.remStart;
    }
}
