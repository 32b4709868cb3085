/*
 * Holds shared dataset-management state and saves the opened dataset as JSON. Every readonly field
 * is set once: the encodings view in its initializer, the rest in the static constructor. Their
 * order matters, since the view is grouped before it is shared and the delimiter is set before its
 * string form is taken. Saving walks the open project's root nodes into lists, wraps them in a
 * SerializedDataset, then writes it on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Da
{
    internal static class ControlModule
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so this view already exists
        /// when its grouping is added below.
        /// </summary>
        internal static readonly System.Windows.Data.ListCollectionView encodingsLclw = new ListCollectionView(Da.Types.encodings);

        /// <summary>
        /// the encodings view, grouped by region
        /// </summary>
        internal static readonly ListCollectionView supportedFileEncodingsLclw1;
        /// <summary>
        /// Position in Da.Types.encodings of the first encoding that IsWindows1252 accepts; F#'s
        /// FindIndex throws if none matches, which would fail type initialization.
        /// </summary>
        internal static readonly int k_nilUsIndex;
        /// <summary>
        /// Zero counts, two empty sets and the label "[New Analysis Set]".
        /// </summary>
        internal static readonly DatasetManagement.NodeStats nilNodeStats;

        /// <summary>
        /// `node-state-cardinality`
        /// </summary>
        [SuppressMessage("", "IDE1006")]
        internal static int k_nsc = 0;

        /// <summary>
        /// Each pair holds a tooltip title, then its body text.
        /// </summary>
        internal static readonly Tuple<string, string> ttpSnapshotNotFound;
        internal static readonly Tuple<string, string> ttpFileNotFound;
        internal static readonly Tuple<string, string> ttpFolderNotFound;
        internal static readonly string k_fna;
        internal static readonly char dirSepChar;
        /// <summary>
        /// Not readonly, so it can be reassigned later, but k_fna keeps the value copied during
        /// static initialization.
        /// </summary>
        internal static char delimiterChar;
        /// <summary>
        /// On Windows this holds '\\' and '/'; where both separators are '/', the character appears
        /// twice.
        /// </summary>
        internal static readonly char[] dsChars;
        internal static readonly TaskDebouncer<DatasetManagement.OpenProjectModel> ttpTaskDebMergeRowsPriggy;
        internal static readonly TaskDebouncer<DatasetManagement.OpenProjectModel> ttpTaskDebMergeRows;
        internal static readonly TaskDebouncerByKey<Unit, Guid> ttpTaskDebByKeyScanAndAppendOsmmCrties;
        internal static readonly TaskDebouncerByKey<Unit, Guid> ttpTaskDebByKeyFolders;
        /// <summary>
        /// Not set in the static constructor, so it starts at zero.
        /// </summary>
        [SuppressMessage("", "IDE1006")]
        internal static int k_fc;

        static ControlModule()
        {
            // Groups items by each encoding's "region" property; the field declared next refers to
            // this same view object.
            encodingsLclw.GroupDescriptions.Add(new PropertyGroupDescription("region"));
            supportedFileEncodingsLclw1 = encodingsLclw;
            // FuncConvert.FromFunc turns the .NET predicate into the F# function type that
            // ArrayModule.FindIndex expects.
            k_nilUsIndex = ArrayModule.FindIndex(FuncConvert.FromFunc<Da.Types.FileEncoding, bool>(DatasetManagement.IsWindows1252), Da.Types.encodings);
            nilNodeStats = new DatasetManagement.NodeStats(0, 0, 0, SetModule.Empty<int>(), SetModule.Empty<int>(), "[New Analysis Set]");
            ttpSnapshotNotFound = new Tuple<string, string>("Snapshot not found", "This snapshot has been removed since the file was first imported. If this is acceptable, remove it by clicking the [remove snapshot] link.");
            ttpFileNotFound = new Tuple<string, string>("File not found (or inaccessible)", "This file has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");
            ttpFolderNotFound = new Tuple<string, string>("Folder not found (or inaccessible)", "This folder has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");
            dirSepChar = Path.DirectorySeparatorChar;
            delimiterChar = DatasetManagement.defaultDollarSignReplacement;
            k_fna = delimiterChar.ToString();
            dsChars = new char[] {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar};
            ttpTaskDebMergeRowsPriggy = new TaskDebouncer<DatasetManagement.OpenProjectModel>();
            ttpTaskDebMergeRows = new TaskDebouncer<DatasetManagement.OpenProjectModel>();
            ttpTaskDebByKeyScanAndAppendOsmmCrties = new TaskDebouncerByKey<Unit, Guid>();
            ttpTaskDebByKeyFolders = new TaskDebouncerByKey<Unit, Guid>();
        }
    }

    public static partial class DatasetManagement
    {
        public static partial class Persistence
        {
            /// <summary>
            /// Builds the lists on the calling thread, so only the finished SerializedDataset
            /// reaches the background task.
            /// </summary>
            public static async Task saveJsonLastDatasetAsync(StoredDataset storedDataset, OpenProjectModel openProjectModel)
            {
                var rootFolders = new List<string>();
                var rootXerFiles = new List<(string, SerializedSnapshot[])>();
                var nestedXerFiles = new List<(string, bool?, SerializedSnapshot[])>();
                var inactiveNestedFolders = new List<string>();
                // Root files and folders are kept by path; nested files keep whether they are
                // included, and excluded nested folders are listed.
                foreach (var node in openProjectModel.rootNodes)
                    collectInfoAboutOpenedNodesRecursively(openProjectModel, rootFolders, rootXerFiles, nestedXerFiles, inactiveNestedFolders, node, true);
                // The stored dataset id is wrapped as a nullable Guid; the project's
                // alignActivities setting is saved as well.
                var serializedDataset = new SerializedDataset(new Guid?(storedDataset.id), rootFolders.ToArray(), rootXerFiles.ToArray(), nestedXerFiles.ToArray(), openProjectModel.alignActivities, inactiveNestedFolders.ToArray());
                // File-system work runs off the calling thread; awaiting it means callers see the
                // file written, or the I/O exception, only when the task completes.
                await Task.Run(() =>
                {
                    // create the dataset folder if it doesn't exist yet
                    if (!Directory.Exists(storedDataset.path))
                        Directory.CreateDirectory(storedDataset.path);
                    // WriteAllText replaces any earlier content, so each save leaves one snapshot
                    // in a file named "files" with no extension.
                    File.WriteAllText(Path.Combine(storedDataset.path, "files"), JsonConvert.SerializeObject(serializedDataset));
                });
            }
        }
    }
}
