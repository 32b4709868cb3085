using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    /// <summary>
    /// Shared application-level messages for dataset lifecycle handling.
    /// </summary>
    public partial record Msg
    {
        /// <summary>
        /// Indicates that the load-dialog workflow completed or was cancelled.
        /// </summary>
        /// <param name="Item">
        /// The selected existing-database model; none represents cancellation.
        /// </param>
        public sealed record LoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel> Item) : Msg;

        /// <summary>
        /// Indicates that a file-browsing operation completed.
        /// </summary>
        /// <param name="Item">The selected file paths, or none if cancelled.</param>
        public sealed record BrowseForFilesCompleted(FSharpOption<string[]> Item) : Msg;

        /// <summary>
        /// Indicates that a folder-browsing operation completed.
        /// </summary>
        /// <param name="Item">The selected folder path, or none if cancelled.</param>
        public sealed record BrowseForFolderCompleted(FSharpOption<string> Item) : Msg;

        /// <summary>
        /// Files dropped into the application window.
        /// </summary>
        /// <param name="Item">The dropped file paths.</param>
        public sealed record DropFiles(string[] Item) : Msg;

        /// <summary>
        /// Removes the node identified by <c>Item</c> from the activity tree.
        /// </summary>
        /// <param name="Item">The identifier of the node to remove.</param>
        public sealed record RemoveNode(int Item) : Msg;

        /// <summary>
        /// Activates or deactivates the node identified by the first item.
        /// </summary>
        /// <param name="Item1">The identifier of the target node.</param>
        /// <param name="Item2">
        /// <c>true</c> to activate the node; <c>false</c> to deactivate it.
        /// </param>
        public sealed record SetNodeIsActive(int Item1, bool Item2) : Msg;

        /// <summary>
        /// Toggles the active state of the snapshot identified by the first item.
        /// </summary>
        /// <param name="Item1">The snapshot identifier.</param>
        /// <param name="Item2">
        /// <c>true</c> to activate the snapshot; <c>false</c> to deactivate it.
        /// </param>
        public sealed record SetSnapshotIsActive(int Item1, bool Item2) : Msg;

        /// <summary>
        /// Sets the active state of all snapshots.
        /// </summary>
        /// <param name="Item">
        /// <c>true</c> to activate all snapshots; <c>false</c> to deactivate them.
        /// </param>
        public sealed record SetAllSnapshotsAreActive(bool Item) : Msg;

        /// <summary>
        /// Opens the stored dataset with the identifier <c>id</c>.
        /// </summary>
        /// <param name="id">The identifier of the stored dataset.</param>
        public sealed record OpenStoredDataset(int id) : Msg;

        /// <summary>
        /// Removes the stored dataset with the identifier <c>Item</c>.
        /// </summary>
        /// <param name="Item">The identifier of the stored dataset.</param>
        public sealed record RemoveStoredDataset(int Item) : Msg;

        /// <summary>
        /// Indicates that removal of a stored dataset completed successfully.
        /// </summary>
        /// <param name="Item">The identifier of the removed dataset.</param>
        public sealed record RemoveStoredDatasetCompleted(int Item) : Msg;

        /// <summary>
        /// Updates the name of the active analysis set.
        /// </summary>
        /// <param name="Item">The new analysis-set name.</param>
        public sealed partial record UpdateAnalysisSetName(string Item) : Msg;
    }
}
