using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// What covers the main window: nothing (tag 0), a message (1), the analysis progress (2),
        /// the report export settings (3), the Gantt export settings (4), the analysis settings (5).
        /// </summary>
        [Serializable]
        public partial class ModalDisplay : IStructuralEquatable
        {
            internal readonly int _tag;

            internal ModalDisplay(int _tag) { this._tag = _tag; }

            public int Tag => _tag;

            public static ModalDisplay NoModal { get; } = new(0);
            public static ModalDisplay CalculationProgress { get; } = new(2);
            public static ModalDisplay ReportExport { get; } = new(3);
            public static ModalDisplay GanttExport { get; } = new(4);
            public static ModalDisplay AnalysisOptions { get; } = new(5);

            public static ModalDisplay NewSimpleMessage(string item) => new SimpleMessage(item);

            public bool IsNoModal => _tag == 0;
            public bool IsSimpleMessage => _tag == 1;
            public bool IsCalculationProgress => _tag == 2;

            public sealed class SimpleMessage : ModalDisplay
            {
                internal readonly string item;

                internal SimpleMessage(string item) : base(1) { this.item = item; }

                public string Item => item;
            }

            public override bool Equals(object obj) =>
                obj is ModalDisplay other && _tag == other._tag
                && (_tag != 1 || string.Equals(((SimpleMessage)this).item, ((SimpleMessage)other).item));

            public bool Equals(object obj, IEqualityComparer comp) => Equals(obj);

            public override int GetHashCode() => _tag == 1 ? HashCode.Combine(1, ((SimpleMessage)this).item) : _tag;

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>A side or bottom pane of a screen: open or closed, and its size.</summary>
        [Serializable]
        public sealed class ScreenPaneState
        {
            public ScreenPaneState(bool isExpanded, double size) => (this.isExpanded, this.size) = (isExpanded, size);

            public bool isExpanded { get; }
            public double size { get; }

            public override bool Equals(object obj) => obj is ScreenPaneState o && o.isExpanded == isExpanded && o.size == size;

            public override int GetHashCode() => HashCode.Combine(isExpanded, size);
        }

        /// <summary>The main window's panes, each kept in the global setting of its key.</summary>
        [Serializable]
        public sealed class PaneStates
        {
            public const string arrowsBottomPaneKey = "arrows bottom pane";
            public const string timelinePaneKey = "timeline pane";
            public const string timelineDetailsPaneKey = "timeline details pane";
            public const string bottomPaneKey = "bottom pane";
            public const string ganttPaneKey = "gantt pane";

            public PaneStates(ScreenPaneState arrowsBottom, ScreenPaneState timeline, ScreenPaneState timelineDetails, ScreenPaneState bottom, ScreenPaneState gantt) =>
                (this.arrowsBottom, this.timeline, this.timelineDetails, this.bottom, this.gantt) = (arrowsBottom, timeline, timelineDetails, bottom, gantt);

            public ScreenPaneState arrowsBottom { get; }
            public ScreenPaneState timeline { get; }
            public ScreenPaneState timelineDetails { get; }
            public ScreenPaneState bottom { get; }
            public ScreenPaneState gantt { get; }
        }

        /// <summary>The progress the analysis modal shows: the step under way and its percent.</summary>
        public sealed class CalculationProgressVM : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public string Step { get; private set; } = "";

            public int Percent { get; private set; }

            public void UpdateProperties(DelayCalculation.CalculationProgress progress)
            {
                Step = progress.step;
                Percent = progress.percent;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Step)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Percent)));
            }
        }

        /// <summary>What the program is given from outside: the basic analysis (Da.Core's).</summary>
        public sealed class Services
        {
            public Services(Arrows.Core.IBasicAnalyzer basicAnalyzer) => this.basicAnalyzer = basicAnalyzer;

            public Arrows.Core.IBasicAnalyzer basicAnalyzer { get; }
        }
    }
}

namespace Da
{
    /// <summary>
    /// Structural equality and hashing through a comparer, as F# gives every union and record, for
    /// the message and restoration payloads whose types don't declare it: the comparer decides.
    /// </summary>
    internal static class StructuralEquality
    {
        internal static bool Equals(this object x, object y, IEqualityComparer comp) => comp.Equals(x, y);

        internal static int GetHashCode(this object x, IEqualityComparer comp) => comp.GetHashCode(x);

        internal static int CompareTo(this object x, object y, IComparer comp) => comp.Compare(x, y);
    }
}
