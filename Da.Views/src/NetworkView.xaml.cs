// Stand-in for the network renderer (the drawn graph with its overlays and callouts), which is
// not rebuilt: it takes the same render inputs and shows the vertices as a list. README names it.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Da.Shared;

namespace Da.Views
{
    /// <summary>
    /// Stands in for the network renderer, which is not rebuilt: the vertices of the render inputs
    /// as a list (colour set, style, label), drawn again when the inputs say they changed; the
    /// controller's focused or highlighted vertex is selected and brought into view, and a double
    /// click runs SelectNodeCommand with the vertex's node click (select).
    /// </summary>
    public partial class NetworkView : UserControl
    {
        public static readonly DependencyProperty RenderInputsProperty = DependencyProperty.Register("RenderInputs", typeof(NetworkRenderInputs), typeof(NetworkView),
            new FrameworkPropertyMetadata(null, (d, e) => ((NetworkView)d).onRenderInputsChanged((NetworkRenderInputs)e.OldValue, (NetworkRenderInputs)e.NewValue)));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register("Controller", typeof(NetworkViewController), typeof(NetworkView),
            new FrameworkPropertyMetadata(null, (d, e) => ((NetworkView)d).onControllerChanged((NetworkViewController)e.OldValue, (NetworkViewController)e.NewValue)));

        public static readonly DependencyProperty SelectNodeCommandProperty = DependencyProperty.Register("SelectNodeCommand", typeof(ICommand), typeof(NetworkView));

        public NetworkView()
        {
            InitializeComponent();
        }

        public NetworkRenderInputs RenderInputs
        {
            get => (NetworkRenderInputs)GetValue(RenderInputsProperty);
            set => SetValue(RenderInputsProperty, value);
        }

        public NetworkViewController Controller
        {
            get => (NetworkViewController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        public ICommand SelectNodeCommand
        {
            get => (ICommand)GetValue(SelectNodeCommandProperty);
            set => SetValue(SelectNodeCommandProperty, value);
        }

        /// <summary>A vertex as the list shows it.</summary>
        public sealed class VertexItem
        {
            public int Id { get; init; }
            public VertexStyle Style { get; init; }
            public string Label { get; init; }
            public Brush[] Brushes { get; init; }
        }

        void onRenderInputsChanged(NetworkRenderInputs before, NetworkRenderInputs after)
        {
            if (before != null) before.Changed -= onInputsChanged;
            if (after != null) after.Changed += onInputsChanged;
            redraw();
        }

        void onControllerChanged(NetworkViewController before, NetworkViewController after)
        {
            if (before != null) before.Changed -= onControllerRequest;
            if (after != null) after.Changed += onControllerRequest;
        }

        void onInputsChanged(object sender, EventArgs e) => Dispatcher.BeginInvoke(new Action(redraw));

        void redraw()
        {
            var inputs = RenderInputs;
            var selected = vertexList.SelectedIndex;
            vertexList.ItemsSource = inputs?.VertexData.Select((v, i) => new VertexItem
            {
                Id = i,
                Style = v.style,
                Label = v.label,
                Brushes = v.colorSetId < inputs.ColorSets.Count
                    ? inputs.ColorSets[v.colorSetId].Select(c => (Brush)new SolidColorBrush(System.Windows.Media.Color.FromRgb(c.R, c.G, c.B))).ToArray()
                    : Array.Empty<Brush>(),
            }).ToArray();
            vertexList.SelectedIndex = selected;
        }

        void onControllerRequest(object sender, EventArgs e)
        {
            var controller = (NetworkViewController)sender;
            var vertex = controller.HighlightedVertex.IsSome ? controller.HighlightedVertex : controller.FocusedVertex;
            vertexList.SelectedIndex = vertex.IsSome ? vertex.Value : -1;
            if (vertexList.SelectedItem != null) vertexList.ScrollIntoView(vertexList.SelectedItem);
        }

        void onVertexDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var click = vertexList.SelectedItem is VertexItem item ? new NodeClickParameters(item.Id, NodeClickType.Select) : null;
            if (click != null && SelectNodeCommand?.CanExecute(click) == true)
            {
                SelectNodeCommand.Execute(click);
            }
        }
    }
}
