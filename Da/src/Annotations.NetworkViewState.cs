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
            internal readonly bool efx;
            internal readonly Guid efy;
            internal readonly AnnotationPage[] efz;
            internal readonly int ega;
            internal readonly Dictionary<int, int> egb;

            public AnnotationState(bool showDelayAnnotations, Guid annotationSetId, AnnotationPage[] pages, int pageIndex, Dictionary<int, int> pageIndexByNode)
            {
                efx = showDelayAnnotations;
                efy = annotationSetId;
                efz = pages;
                ega = pageIndex;
                egb = pageIndexByNode;
            }

            public bool showDelayAnnotations => efx;
            public Guid annotationSetId => efy;
            public AnnotationPage[] pages => efz;
            public int pageIndex => ega;
            public Dictionary<int, int> pageIndexByNode => egb;
        }

        /// <summary>
        /// The network screen: whether the legend is open, the colour and label modes, the delay
        /// annotations, the view's controller, and the chain labels made so far (by the chain's
        /// first and last activity; with names, also by its length).
        /// </summary>
        [Serializable]
        public sealed class NetworkViewState
        {
            internal readonly bool egc;
            internal readonly ColorsMode egd;
            internal readonly LabelsMode ege;
            internal readonly AnnotationState egf;
            internal readonly Da.Views.NetworkViewController egg;
            internal readonly Dictionary<ValueTuple<int, int>, string> egh;
            internal readonly Dictionary<ValueTuple<int, int, int>, string> egi;

            public NetworkViewState(bool isLegendPaneExpanded, ColorsMode colorMode, LabelsMode labelsMode, AnnotationState annotationState, Da.Views.NetworkViewController controller,
                Dictionary<ValueTuple<int, int>, string> chainLabels, Dictionary<ValueTuple<int, int, int>, string> chainFullLabels)
            {
                egc = isLegendPaneExpanded;
                egd = colorMode;
                ege = labelsMode;
                egf = annotationState;
                egg = controller;
                egh = chainLabels;
                egi = chainFullLabels;
            }

            public bool isLegendPaneExpanded => egc;
            public ColorsMode colorMode => egd;
            public LabelsMode labelsMode => ege;
            public AnnotationState annotationState => egf;
            public Da.Views.NetworkViewController controller => egg;
            public Dictionary<ValueTuple<int, int>, string> chainLabels => egh;
            public Dictionary<ValueTuple<int, int, int>, string> chainFullLabels => egi;
        }
    }
}
