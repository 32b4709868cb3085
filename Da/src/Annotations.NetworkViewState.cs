using System;
using System.Collections.Generic;
using Da.Shared;

namespace Da
{
    public static partial class Annotations
    {
        /// <summary>
        /// The network's delay annotations: whether they show, the id of the set they belong to
        /// (new for each analysis), their pages and the page shown, and the page last shown for
        /// each timeline node (only pages other than the first are kept).
        /// </summary>
        [Serializable]
        public sealed class AnnotationState
        {
            internal readonly bool _showDelayAnnotations;
            internal readonly Guid _annotationSetId;
            internal readonly AnnotationPage[] _pages;
            internal readonly int _pageIndex;
            internal readonly Dictionary<int, int> _pageIndexByNode;

            public AnnotationState(bool showDelayAnnotations, Guid annotationSetId, AnnotationPage[] pages, int pageIndex, Dictionary<int, int> pageIndexByNode)
            {
                _showDelayAnnotations = showDelayAnnotations;
                _annotationSetId = annotationSetId;
                _pages = pages;
                _pageIndex = pageIndex;
                _pageIndexByNode = pageIndexByNode;
            }

            public bool showDelayAnnotations => _showDelayAnnotations;
            public Guid annotationSetId => _annotationSetId;
            public AnnotationPage[] pages => _pages;
            public int pageIndex => _pageIndex;
            public Dictionary<int, int> pageIndexByNode => _pageIndexByNode;
        }

        /// <summary>
        /// The network screen: whether the legend is open, the colour and label modes, the delay
        /// annotations, the view's controller, and the chain labels made so far (by the chain's
        /// first and last activity; with names, also by its length).
        /// </summary>
        [Serializable]
        public sealed class NetworkViewState
        {
            internal readonly bool _isLegendPaneExpanded;
            internal readonly ColorsMode _colorMode;
            internal readonly LabelsMode _labelsMode;
            internal readonly AnnotationState _annotationState;
            internal readonly Da.Views.NetworkViewController _controller;
            internal readonly Dictionary<ValueTuple<int, int>, string> _chainLabels;
            internal readonly Dictionary<ValueTuple<int, int, int>, string> _chainFullLabels;

            public NetworkViewState(bool isLegendPaneExpanded, ColorsMode colorMode, LabelsMode labelsMode, AnnotationState annotationState, Da.Views.NetworkViewController controller,
                Dictionary<ValueTuple<int, int>, string> chainLabels, Dictionary<ValueTuple<int, int, int>, string> chainFullLabels)
            {
                _isLegendPaneExpanded = isLegendPaneExpanded;
                _colorMode = colorMode;
                _labelsMode = labelsMode;
                _annotationState = annotationState;
                _controller = controller;
                _chainLabels = chainLabels;
                _chainFullLabels = chainFullLabels;
            }

            public bool isLegendPaneExpanded => _isLegendPaneExpanded;
            public ColorsMode colorMode => _colorMode;
            public LabelsMode labelsMode => _labelsMode;
            public AnnotationState annotationState => _annotationState;
            public Da.Views.NetworkViewController controller => _controller;
            public Dictionary<ValueTuple<int, int>, string> chainLabels => _chainLabels;
            public Dictionary<ValueTuple<int, int, int>, string> chainFullLabels => _chainFullLabels;
        }
    }
}
