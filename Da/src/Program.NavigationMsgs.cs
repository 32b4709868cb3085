/*
 * Defines navigation and display message cases nested in the partial Program.Msg class, each a
 * small immutable class deriving from Program.Msg. Every case passes its own fixed integer to the
 * base Msg constructor, and no two cases here share a number. Payloads are stored in readonly
 * fields set once by an internal constructor and exposed through get-only properties. None of the
 * constructors validate their input, so nulls, negative indices and ValueNone are stored exactly
 * as given.
 */
using System;
using Controls;
using Microsoft.FSharp.Core;
using Da.Shared;
using static Da.Arrows.View;
using static Da.Arrows.Core;

namespace Da
{
    public static partial class Program
    {
        public partial class Msg
        {
            public partial class GoToVersionsWebpage : Program.Msg
            {
                /// <summary>
                /// Exposes the stored flag read-only. This part of the class adds only the getter
                /// and never changes the flag.
                /// </summary>
                public bool highlightCurrentVersion
                {
                    get { return _highlightCurrentVersion; }
                }
            }

            public class GoToUrl : Program.Msg
            {
                /// <summary>
                /// Kept exactly as passed in. A null or malformed URL is not rejected here, so
                /// whatever handles this message must cope with it.
                /// </summary>
                internal readonly string _url;

                /// <summary>
                /// Internal, so code outside the assembly can read a GoToUrl but cannot create one
                /// through this constructor.
                /// </summary>
                internal GoToUrl(string _url) : base(7)
                {
                    this._url = _url;
                }

                public string url
                {
                    get { return _url; }
                }
            }

            public class DatasetInitialized : Program.Msg
            {
                /// <summary>
                /// The six payload values are positional. Item1 through Item6 return them in
                /// constructor order, so reordering either the parameters or the properties
                /// silently changes which value each consumer receives.
                /// </summary>
                internal readonly TimeSpan item1;
                internal readonly Guid item2;
                internal readonly string item3;
                internal readonly ScheduleCaching.ScheduleInputsOutputsCache item4;
                internal readonly ArrowsAnalysisResults item5;
                internal readonly PartitionedDataset item6;

                /// <summary>
                /// TimeSpan and Guid are value types and are copied into the fields. The four
                /// reference-typed arguments are stored as given without null checks.
                /// </summary>
                internal DatasetInitialized(TimeSpan item1, Guid item2, string item3, ScheduleCaching.ScheduleInputsOutputsCache item4, ArrowsAnalysisResults item5, PartitionedDataset item6) : base(8)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                    this.item4 = item4;
                    this.item5 = item5;
                    this.item6 = item6;
                }

                public TimeSpan Item1 { get { return item1; } }
                public Guid Item2 { get { return item2; } }
                public string Item3 { get { return item3; } }
                public ScheduleCaching.ScheduleInputsOutputsCache Item4 { get { return item4; } }
                public ArrowsAnalysisResults Item5 { get { return item5; } }
                public PartitionedDataset Item6 { get { return item6; } }
            }

            public class CancelDatasetProcessing : Program.Msg
            {
                /// <summary>
                /// The restoration step named by the sender is carried unchanged to whatever
                /// handles the cancellation.
                /// </summary>
                internal readonly Program.RestorationStep item;

                internal CancelDatasetProcessing(Program.RestorationStep item) : base(9)
                {
                    this.item = item;
                }

                public Program.RestorationStep Item { get { return item; } }
            }

            // The node index that was selected
            public class SelectTimelineNode : Program.Msg
            {
                /// <summary>
                /// A struct option, so the payload itself is never null. ValueNone is a valid
                /// message distinct from any selection. When present, the tuple holds an optional
                /// int, a bool, an int and an offset mode, in that order, and Item returns them
                /// unchanged.
                /// </summary>
                internal readonly FSharpValueOption<(FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode)> item;

                internal SelectTimelineNode(FSharpValueOption<(FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode)> item) : base(10)
                {
                    this.item = item;
                }

                public FSharpValueOption<(FSharpValueOption<int>, bool, int, SuperListBoxSelectionOffsetMode)> Item { get { return item; } }
            }

            public class SelectActivity : Program.Msg
            {
                /// <summary>
                /// Wraps a single SelectActivityArgs value. Any validation belongs to whatever
                /// builds the args.
                /// </summary>
                internal readonly SelectActivityArgs item;

                internal SelectActivity(SelectActivityArgs item) : base(11)
                {
                    this.item = item;
                }

                public SelectActivityArgs Item { get { return item; } }
            }

            public class FindActivity : Program.Msg
            {
                /// <summary>
                /// Wraps a single FindActivityArgs value, stored as given.
                /// </summary>
                internal readonly FindActivityArgs item;

                internal FindActivity(FindActivityArgs item) : base(12)
                {
                    this.item = item;
                }

                public FindActivityArgs Item { get { return item; } }
            }

            public class SelectScreen : Program.Msg
            {
                /// <summary>
                /// Carries the screen to switch to, stored unchanged.
                /// </summary>
                internal readonly Shared.Screen item;

                internal SelectScreen(Shared.Screen item) : base(13)
                {
                    this.item = item;
                }

                public Shared.Screen Item { get { return item; } }
            }

            public class GoToReportSectionIdx : Program.Msg
            {
                /// <summary>
                /// Identifies the report section by integer index, with no range check. For
                /// example, -1 or a value past the last section is stored as is.
                /// </summary>
                internal readonly int item;

                internal GoToReportSectionIdx(int item) : base(14)
                {
                    this.item = item;
                }

                public int Item { get { return item; } }
            }

            public class GoToReportSection : Program.Msg
            {
                /// <summary>
                /// Names the section by value instead of by index, so handlers do not need the
                /// section list to decode it.
                /// </summary>
                internal readonly Shared.ReportSection item;

                internal GoToReportSection(Shared.ReportSection item) : base(15)
                {
                    this.item = item;
                }

                public Shared.ReportSection Item { get { return item; } }
            }

            public class GoToPeriodDetail : Program.Msg
            {
                /// <summary>
                /// The three period messages below all carry a bare int and differ only in class
                /// and base number. The handler tells them apart by their type.
                /// </summary>
                internal readonly int item;

                internal GoToPeriodDetail(int item) : base(16)
                {
                    this.item = item;
                }

                public int Item { get { return item; } }
            }

            public class GoToPeriodOverview : Program.Msg
            {
                /// <summary>
                /// Same int payload shape as GoToPeriodDetail, with no range check on the value.
                /// </summary>
                internal readonly int item;

                internal GoToPeriodOverview(int item) : base(17)
                {
                    this.item = item;
                }

                public int Item { get { return item; } }
            }

            public class GoToPeriodCumAccel : Program.Msg
            {
                /// <summary>
                /// Same int payload shape as the other two period messages, stored as given.
                /// </summary>
                internal readonly int item;

                internal GoToPeriodCumAccel(int item) : base(18)
                {
                    this.item = item;
                }

                public int Item { get { return item; } }
            }

            public class SetProjectFinishChartSeriesMode : Program.Msg
            {
                /// <summary>
                /// Project-finish and cumulative-acceleration charts use the same series-mode and
                /// x-axis-mode types. The message class alone tells which chart a mode applies to.
                /// </summary>
                internal readonly Shared.CurCumChartSeriesMode item;

                internal SetProjectFinishChartSeriesMode(Shared.CurCumChartSeriesMode item) : base(20)
                {
                    this.item = item;
                }

                public Shared.CurCumChartSeriesMode Item { get { return item; } }
            }

            public class SetProjectFinishChartXAxisMode : Program.Msg
            {
                /// <summary>
                /// Carries the x-axis mode for the project-finish chart.
                /// </summary>
                internal readonly Shared.CurCumChartXAxisMode item;

                internal SetProjectFinishChartXAxisMode(Shared.CurCumChartXAxisMode item) : base(21)
                {
                    this.item = item;
                }

                public Shared.CurCumChartXAxisMode Item { get { return item; } }
            }

            public class SetCumAccelChartSeriesMode : Program.Msg
            {
                /// <summary>
                /// Same series-mode type as SetProjectFinishChartSeriesMode, but aimed at the other
                /// chart.
                /// </summary>
                internal readonly Shared.CurCumChartSeriesMode item;

                internal SetCumAccelChartSeriesMode(Shared.CurCumChartSeriesMode item) : base(22)
                {
                    this.item = item;
                }

                public Shared.CurCumChartSeriesMode Item { get { return item; } }
            }

            public class SetCumAccelChartXAxisMode : Program.Msg
            {
                /// <summary>
                /// X-axis counterpart for the cumulative-acceleration chart. Its base number, 23,
                /// is the highest in this file.
                /// </summary>
                internal readonly Shared.CurCumChartXAxisMode item;

                internal SetCumAccelChartXAxisMode(Shared.CurCumChartXAxisMode item) : base(23)
                {
                    this.item = item;
                }

                public Shared.CurCumChartXAxisMode Item { get { return item; } }
            }
        }
    }
}
