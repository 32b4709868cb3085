namespace Da.Shared
{
    /// <summary>Where the arrows chart was clicked, and with which button (left, right).</summary>
    public enum ArrowClickType
    {
        LclArrowPositions,
        RclArrowPositions,
        LclExpandedRowVisibility
    }

    /// <summary>The arrows chart's click: what was clicked and the arrow under it.</summary>
    public sealed class ArrowClickedArgs
    {
        public ArrowClickedArgs(ArrowClickType clickType, int clickedArrowId) => (this.clickType, this.clickedArrowId) = (clickType, clickedArrowId);

        public ArrowClickType clickType { get; }
        public int clickedArrowId { get; }
    }
}

namespace Da.Shared
{
    /// <summary>A find request for a Gantt bar (by its row) on the screen that shows it.</summary>
    public sealed class FindNodeParams
    {
        public FindNodeParams(int barIdx, Screen screen) => (BarIdx, Screen) = (barIdx, screen);

        public int BarIdx { get; }
        public Screen Screen { get; }
    }
}
