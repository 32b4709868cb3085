namespace Da.Shared
{
    /// <summary>A folder or .xer file node of the open-schedules dialog's tree, known by its node id.</summary>
    public interface IOpenedDatasetNode
    {
        int Id { get; }
    }
}
