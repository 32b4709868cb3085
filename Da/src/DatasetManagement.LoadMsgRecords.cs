#nullable enable

namespace Da;

using System.Collections.Generic;
using Microsoft.FSharp.Core;

public static partial class DatasetManagement
{
    public abstract partial record Msg
    {
        /// <summary>Updates the name of the analysis set that the next package will contain.</summary>
        public partial record UpdateAnalysisSetName : Msg
        {
            /// <summary>
            /// The constructor is internal, so only this assembly can create the message; the value
            /// is kept as given, with no null or empty check.
            /// </summary>
            internal UpdateAnalysisSetName(string item) => this.item = item;

            public string Item => item;
        }

        /// <summary>Updates the encoding index that the next package will be encoded with.</summary>
        public record UpdateAnalysisSetEncodingIdx(int Item) : Msg;

        public record LoadDatasetSucceeded(ScheduleCaching.LoadedDataset Item) : Msg;

        public record LoadDatasetFailed(ScheduleCaching.LoadFailureInfo Item) : Msg;

        /// <summary>
        /// Carries the load context so the load can resume once the user answers the alignment
        /// dialog.
        /// </summary>
        public record ShowUnalignedActivitiesDialog(
            StoredDataset storedDataset,
            string datasetName,
            ScheduleCaching.LoadedDataset dataset,
            Dictionary<int, int[]> unalignedActivities) : Msg;

        /// <summary>
        /// Records the user's choice from the unaligned activities dialog.
        /// </summary>
        public record SetShouldAlignActivities(bool shouldAlign) : Msg;

        public record ShowRdaConversionDialog(
            StoredDataset storedDataset,
            string datasetName,
            ScheduleCaching.LoadedDataset Item3) : Msg;

        // File Operation Results
        public record ObfuscateDatasetCompleted(string outputDir, int filesWithError) : Msg;

        // Operation Completion
        public record OperationCompleted(OpenProjectModel Item1, bool saveDatasetFiles) : Msg;

        /// <summary>
        /// None means the operation was canceled; Some carries the resulting project model.
        /// </summary>
        public record OperationCompletedOrCanceled(FSharpOption<OpenProjectModel> Item) : Msg;

        // Project Operations
        public record External(ExternalMsg Item) : Msg;
    }
}
