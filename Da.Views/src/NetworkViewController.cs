using System;
using Microsoft.FSharp.Core;

namespace Da.Views
{
    /// <summary>
    /// What the program asks of the network view: to bring a vertex into view, and to highlight
    /// one (or none). The view follows the requests through Changed.
    /// </summary>
    public sealed class NetworkViewController
    {
        /// <summary>The vertex last brought into view.</summary>
        public FSharpValueOption<int> FocusedVertex { get; private set; }

        /// <summary>The vertex highlighted, and whether the view scrolls to it.</summary>
        public FSharpValueOption<int> HighlightedVertex { get; private set; }

        public bool ScrollToHighlighted { get; private set; }

        /// <summary>Raised on every request.</summary>
        public event EventHandler Changed;

        public void FocusOnVertex(int vertexId)
        {
            FocusedVertex = FSharpValueOption<int>.NewValueSome(vertexId);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void SetHighlightedVertex(FSharpValueOption<int> vertexId, bool scrollIntoView)
        {
            HighlightedVertex = vertexId;
            ScrollToHighlighted = scrollIntoView;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
