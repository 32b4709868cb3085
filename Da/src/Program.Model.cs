using System;
using Controls;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Program
{
    /// <summary>
    /// The main window's state: title, panes and Gantt columns (kept in the global settings), the
    /// modal, the dataset shown, the view controllers the window binds, the screen, the
    /// near-critical edit, the open-schedules dialog, closing, the analysis's cancellation and
    /// progress, a newer version.
    /// </summary>
    [Serializable]
    public sealed class Model
    {
        internal readonly string ckl;
        internal readonly PaneStates ckm;
        internal readonly GanttColumn[] ckn;
        internal readonly ModalDisplay cko;
        internal readonly FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> ckp;
        internal readonly SuperGridBoxController ckq;
        internal readonly GanttController ckr;
        internal readonly SelectedActivityDetailsController cks;
        internal readonly SuperGridBoxController ckt;
        internal readonly SelectedWbsNodeDetailsController cku;
        internal readonly SuperGridBoxController ckv;
        internal readonly GanttSlimController ckw;
        internal readonly SuperGridBoxController ckx;
        internal readonly SuperListBoxController cky;
        internal readonly ScheduleDetailsController ckz;
        internal readonly GanttController2 cla;
        internal readonly ActivityHistogramsTableController clb;
        internal readonly SuperListBoxController clc;
        internal readonly Screen cld;
        internal readonly FSharpValueOption<double> cle;
        internal readonly FSharpValueOption<DatasetManagement.OpenProjectModel> clf;
        internal readonly bool clg;
        internal readonly Helpers.CancellationSessionManager clh;
        internal readonly CalculationProgressVM cli;
        internal readonly FSharpValueOption<string> clj;

        public Model(
            string windowTitle,
            PaneStates paneStates,
            GanttColumn[] ganttColumns,
            ModalDisplay modalDisplay,
            FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset,
            SuperGridBoxController arrowsDetailsController,
            GanttController ganttController,
            SelectedActivityDetailsController ganttSelectedActivityDetailsController,
            SuperGridBoxController reportCumAccelDetailTableController,
            SelectedWbsNodeDetailsController ganttSelectedWbsNodeDetailsController,
            SuperGridBoxController ganttPredecessorsController,
            GanttSlimController ganttSlimController,
            SuperGridBoxController ganttSuccessorsController,
            SuperListBoxController timelineController,
            ScheduleDetailsController ganttScheduleDetailsController,
            GanttController2 reportSimpleAnalysisGanttController,
            ActivityHistogramsTableController reportActivityHistogramsTableController,
            SuperListBoxController reportTableOfContentsController,
            Screen screen,
            FSharpValueOption<double> nearCriticalEdit,
            FSharpValueOption<DatasetManagement.OpenProjectModel> datasetManagement,
            bool isClosing,
            Helpers.CancellationSessionManager cancellation,
            CalculationProgressVM calculationProgress,
            FSharpValueOption<string> latestVersion)
        {
            this.ckl = windowTitle;
            this.ckm = paneStates;
            this.ckn = ganttColumns;
            this.cko = modalDisplay;
            this.ckp = dataset;
            this.ckq = arrowsDetailsController;
            this.ckr = ganttController;
            this.cks = ganttSelectedActivityDetailsController;
            this.ckt = reportCumAccelDetailTableController;
            this.cku = ganttSelectedWbsNodeDetailsController;
            this.ckv = ganttPredecessorsController;
            this.ckw = ganttSlimController;
            this.ckx = ganttSuccessorsController;
            this.cky = timelineController;
            this.ckz = ganttScheduleDetailsController;
            this.cla = reportSimpleAnalysisGanttController;
            this.clb = reportActivityHistogramsTableController;
            this.clc = reportTableOfContentsController;
            this.cld = screen;
            this.cle = nearCriticalEdit;
            this.clf = datasetManagement;
            this.clg = isClosing;
            this.clh = cancellation;
            this.cli = calculationProgress;
            this.clj = latestVersion;
        }

        public string windowTitle => ckl;
        public PaneStates paneStates => ckm;
        public GanttColumn[] ganttColumns => ckn;
        public ModalDisplay modalDisplay => cko;
        public FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> dataset => ckp;
        public SuperGridBoxController arrowsDetailsController => ckq;
        public GanttController ganttController => ckr;
        public SelectedActivityDetailsController ganttSelectedActivityDetailsController => cks;
        public SuperGridBoxController reportCumAccelDetailTableController => ckt;
        public SelectedWbsNodeDetailsController ganttSelectedWbsNodeDetailsController => cku;
        public SuperGridBoxController ganttPredecessorsController => ckv;
        public GanttSlimController ganttSlimController => ckw;
        public SuperGridBoxController ganttSuccessorsController => ckx;
        public SuperListBoxController timelineController => cky;
        public ScheduleDetailsController ganttScheduleDetailsController => ckz;
        public GanttController2 reportSimpleAnalysisGanttController => cla;
        public ActivityHistogramsTableController reportActivityHistogramsTableController => clb;
        public SuperListBoxController reportTableOfContentsController => clc;
        public Screen screen => cld;
        public FSharpValueOption<double> nearCriticalEdit => cle;
        public FSharpValueOption<DatasetManagement.OpenProjectModel> datasetManagement => clf;
        public bool isClosing => clg;
        public Helpers.CancellationSessionManager cancellation => clh;
        public CalculationProgressVM calculationProgress => cli;
        public FSharpValueOption<string> latestVersion => clj;
    }
}
