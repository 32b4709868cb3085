namespace Da.Shared
{
    /// <summary>What the details pane shows of the selected timeline node; each kind of node has its details record.</summary>
    public partial interface ITimelineNodeDetails
    {
    }
}
