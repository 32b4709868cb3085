using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.FSharp.Core;

namespace Da.Shared
{
    /// <summary>What the network's vertices are labelled with: nothing, the activity code, or code and name.</summary>
    [Serializable]
    public sealed class LabelsMode
    {
        LabelsMode(int tag, string name) => (Tag, this.name) = (tag, name);

        readonly string name;

        public int Tag { get; }

        public static LabelsMode NoLabel { get; } = new(0, "No labels");
        public static LabelsMode ActCodeOnly { get; } = new(1, "Activity ID");
        public static LabelsMode ActCodeAndName { get; } = new(2, "Activity ID and name");

        public static LabelsMode[] AllModes { get; } = { NoLabel, ActCodeOnly, ActCodeAndName };

        /// <summary>The mode as the mode list shows it.</summary>
        public override string ToString() => name;
    }

    /// <summary>What the network's vertices are coloured by: nothing (gray), WBS, calendar, constraint, start or finish date.</summary>
    [Serializable]
    public sealed class ColorsMode
    {
        ColorsMode(int tag, string name) => (Tag, this.name) = (tag, name);

        readonly string name;

        public int Tag { get; }

        public static ColorsMode NoColors { get; } = new(0, "No colors");
        public static ColorsMode WbsColors { get; } = new(1, "WBS");
        public static ColorsMode CalendarColors { get; } = new(2, "Calendar");
        public static ColorsMode ConstraintColors { get; } = new(3, "Constraint");
        public static ColorsMode StartDateColors { get; } = new(4, "Start date");
        public static ColorsMode FinishDateColors { get; } = new(5, "Finish date");

        public static ColorsMode[] AllModes { get; } = { NoColors, WbsColors, CalendarColors, ConstraintColors, StartDateColors, FinishDateColors };

        /// <summary>The mode as the mode list shows it.</summary>
        public override string ToString() => name;
    }

    /// <summary>How a vertex is drawn: one activity, a chain of activities, a summary (the project's finish), a redundant relationship.</summary>
    public enum VertexStyle
    {
        Activity,
        Chain,
        Summary,
        RedundantRelationship
    }

    /// <summary>How a vertex glows under the hover overlay.</summary>
    public enum OverlayNodeGlowStyle
    {
        Default,
        Desaturate
    }

    /// <summary>How an edge is drawn under the hover overlay.</summary>
    public enum OverlayEdgeStyle
    {
        Data,
        Highlight,
        Suppressed
    }

    /// <summary>
    /// A vertex of the network drawing: its colour set, label, style and centre. Colour and label
    /// are written in place by the colour and label modes.
    /// </summary>
    [Serializable]
    public sealed class VertexData
    {
        public VertexData(int colorSetId, string label, VertexStyle style, double x, double y)
        {
            this.colorSetId = colorSetId;
            this.label = label;
            this.style = style;
            this.x = x;
            this.y = y;
        }

        public int colorSetId;
        public string label;
        public VertexStyle style;
        public double x;
        public double y;

        public Point center => new Point(x, y);
    }

    /// <summary>
    /// An edge of the network drawing, from the centre of one vertex to another's; a bent edge
    /// (useMidpoint) runs through its midpoint.
    /// </summary>
    [Serializable]
    public sealed class EdgeStaticData
    {
        public EdgeStaticData(int vertex1, int vertex2, double x1, double y1, double x2, double y2, bool useMidpoint, double midX, double midY)
        {
            this.vertex1 = vertex1;
            this.vertex2 = vertex2;
            (this.x1, this.y1, this.x2, this.y2) = (x1, y1, x2, y2);
            this.useMidpoint = useMidpoint;
            (this.midX, this.midY) = (midX, midY);
        }

        public readonly int vertex1;
        public readonly int vertex2;
        public readonly double x1, y1, x2, y2;
        public readonly bool useMidpoint;
        public readonly double midX, midY;

        public Point center1 => new Point(x1, y1);
        public Point center2 => new Point(x2, y2);
        public Point midpoint => new Point(midX, midY);
    }

    /// <summary>A vertex and the edge that leads to it (none where the vertex is reached without one).</summary>
    [Serializable]
    public readonly struct VertexEdgeIdPair
    {
        public VertexEdgeIdPair(int vertexId, int? edgeId)
        {
            this.vertexId = vertexId;
            this.edgeId = edgeId;
        }

        public int vertexId { get; }
        public int? edgeId { get; }
    }

    /// <summary>
    /// What the network renderer draws: the vertices and edges, and the colour sets the vertices
    /// name by id (one colour, or two or three for a chain whose activities differ).
    /// </summary>
    [Serializable]
    public sealed class NetworkRenderInputs
    {
        public NetworkRenderInputs(Guid id, VertexData[] vertexData, EdgeStaticData[] edgeStaticData)
        {
            Id = id;
            VertexData = vertexData;
            EdgeStaticData = edgeStaticData;
        }

        readonly List<Color[]> colorSets = new();
        readonly Dictionary<(Color, Color, Color, int), int> colorSetIds = new();

        public Guid Id { get; }
        public VertexData[] VertexData { get; }
        public EdgeStaticData[] EdgeStaticData { get; }

        /// <summary>The registered colour sets by id.</summary>
        public IReadOnlyList<Color[]> ColorSets => colorSets;

        /// <summary>Raised when colours or labels were written, for the renderer to draw again.</summary>
        public event EventHandler Changed;

        public void ClearRegisteredColors()
        {
            colorSets.Clear();
            colorSetIds.Clear();
        }

        /// <summary>The id of the set of the given colours; equal sets share one id.</summary>
        int register(params Color[] colors)
        {
            var key = (colors[0], colors[1 % colors.Length], colors[colors.Length - 1], colors.Length);
            if (!colorSetIds.TryGetValue(key, out var id))
            {
                id = colorSets.Count;
                colorSets.Add(colors);
                colorSetIds.Add(key, id);
            }
            return id;
        }

        public int RegisterColor(Color color) => register(color);

        public int RegisterColorSet(Color first, Color last) => register(first, last);

        public int RegisterColorSet(Color first, Color interior, Color last) => register(first, interior, last);

        /// <summary>Tells the renderer that vertex colours or labels changed.</summary>
        public void NotifyChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// An element the user can point at in the network or the Gantt: the project's finish (tag 0)
    /// or an activity (tag 1, its index).
    /// </summary>
    [Serializable]
    public readonly struct ElementHandle
    {
        public ElementHandle(int tag, int item)
        {
            Tag = tag;
            Item = item;
        }

        public int Tag { get; }
        public int Item { get; }
    }

    /// <summary>What hovering an activity's vertex shows about it.</summary>
    [Serializable]
    public sealed class ActivityViewModel
    {
        public ActivityViewModel(FSharpValueOption<int> id, string code, string name, Color color, string wbsCode, string wbsName, string calendarName,
            string constraintText, DateTime start, DateTime finish, bool isStartActual, bool isFinishActual, int totalFloat, int remainingDuration,
            OverlayNodeGlowStyle glowStyle, OverlayEdgeStyle predEdgeStyle, bool isActivityToFind)
        {
            this.id = id;
            this.code = code;
            this.name = name;
            this.color = color;
            this.wbsCode = wbsCode;
            this.wbsName = wbsName;
            this.calendarName = calendarName;
            this.constraintText = constraintText;
            this.start = start;
            this.finish = finish;
            this.isStartActual = isStartActual;
            this.isFinishActual = isFinishActual;
            this.totalFloat = totalFloat;
            this.remainingDuration = remainingDuration;
            this.glowStyle = glowStyle;
            this.predEdgeStyle = predEdgeStyle;
            this.isActivityToFind = isActivityToFind;
        }

        public FSharpValueOption<int> id { get; }
        public string code { get; }
        public string name { get; }
        public Color color { get; }
        public string wbsCode { get; }
        public string wbsName { get; }
        public string calendarName { get; }
        public string constraintText { get; }
        public DateTime start { get; }
        public DateTime finish { get; }
        public bool isStartActual { get; }
        public bool isFinishActual { get; }
        public int totalFloat { get; }
        public int remainingDuration { get; }
        public OverlayNodeGlowStyle glowStyle { get; }
        public OverlayEdgeStyle predEdgeStyle { get; }
        public bool isActivityToFind { get; }
    }

    /// <summary>What hovering a chain's vertex shows: its activities.</summary>
    [Serializable]
    public sealed class ActivityChainViewModel
    {
        public ActivityChainViewModel(ActivityViewModel[] activities) => this.activities = activities;

        public ActivityViewModel[] activities { get; }
    }

    /// <summary>What hovering a vertex shows: one activity (tag 0) or a chain (tag 1).</summary>
    [Serializable]
    public abstract class VertexViewModel
    {
        VertexViewModel(int tag) => Tag = tag;

        public int Tag { get; }

        public static VertexViewModel NewActivityViewModel(Da.Shared.ActivityViewModel item) => new ActivityViewModel(item);

        public static VertexViewModel NewActivityChainViewModel(Da.Shared.ActivityChainViewModel item) => new ActivityChainViewModel(item);

        [Serializable]
        public sealed class ActivityViewModel : VertexViewModel
        {
            internal ActivityViewModel(Da.Shared.ActivityViewModel item) : base(0) => Item = item;

            public Da.Shared.ActivityViewModel Item { get; }
        }

        [Serializable]
        public sealed class ActivityChainViewModel : VertexViewModel
        {
            internal ActivityChainViewModel(Da.Shared.ActivityChainViewModel item) : base(1) => Item = item;

            public Da.Shared.ActivityChainViewModel Item { get; }
        }
    }
}

namespace Da.Shared
{
    /// <summary>A page of the network's delay annotations: the ids of the annotations it shows together.</summary>
    [Serializable]
    public sealed class AnnotationPage
    {
        public AnnotationPage(int[] annotationIds) => this.annotationIds = annotationIds;

        public int[] annotationIds { get; }
    }
}
