/*
 * Saves an open project into its dataset folder as an "info" JSON file plus the contents of
 * changed files. The public method first walks the nodes of dub and sorts them into four lists:
 * root folders, root xer files with their serialized snapshots, nested xer files grouped by path
 * with their directory's active flag, and nested folders. It then calls saveDataset to write an
 * initial info file, writes every changed file node to disk, and finally reads info back, replaces
 * the four lists and writes it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Da.Shared;
using Newtonsoft.Json;
using Serilog;

namespace Da
{
    public static partial class DatasetManagement
    {
        public static partial class Persistence
        {
            private static async Task saveDataset(StoredDataset dataset)
            {
                // The info is built from the dataset alone; the caller later overwrites its four
                // open-project lists.
                var serializedDatasetInfo = SerializedDatasetInfo.ofDataset(dataset);

                // The directory check and write run on the thread pool, so the caller's thread is
                // not blocked by disk I/O.
                await Task.Run(() =>
                {
                    // WriteAllText fails when the folder is missing, so the folder is created
                    // first.
                    if (!Directory.Exists(dataset.path))
                        Directory.CreateDirectory(dataset.path);

                    File.WriteAllText(Path.Combine(dataset.path, "info"), JsonConvert.SerializeObject(serializedDatasetInfo));
                });
            }

            public static async Task saveOpenProjectToDatasetAsync(StoredDataset storedDataset, OpenProjectModel openProjectModel)
            {
                var rootFolders = new List<string>();
                var rootXerFiles = new List<(string, SerializedSnapshot[])>();
                var nestedXerFiles = new List<(string, bool?, SerializedSnapshot[])>();
                var inactiveNestedFolders = new List<string>();

                foreach (var node in openProjectModel.dub)
                {
                    if (node is OpenedDatasetFolder fol)
                    {
                        rootFolders.Add(fol.relativePath);
                    }
                    else if (node is OpenedDatasetXerFile xer)
                    {
                        var snapshots =
                            xer.snapshots
                               .Select(snapshot => SerializedSnapshot.ofSnapshot(snapshot))
                               .ToArray();

                        rootXerFiles.Add((xer.relativePath, snapshots));
                    }
                    else if (node is OpenedDatasetNestedXerDirectory din)
                    {
                        // Snapshots are flattened and grouped by relativePath: two entries "a"
                        // with 1 and 2 snapshots give one pair ("a", 3 snapshots). An entry with
                        // no snapshots yields no pair.
                        var snapshots =
                            din.xerFiles
                               .SelectMany(xerFile =>
                                   xerFile.snapshots
                                          .Select(snapshot => SerializedSnapshot.ofSnapshot(snapshot))
                                          .Select(snapshot => (relativePath: xerFile.relativePath, snapshot: snapshot)))
                               .GroupBy(pair => pair.relativePath)
                               .Select(group => (relativePath: group.Key, snapshots: group.Select(pair => pair.snapshot).ToArray()));

                        foreach (var (relativePath, groupSnapshots) in snapshots)
                            nestedXerFiles.Add((relativePath, (bool?)din.isActive, groupSnapshots));
                    }
                    else if (node is OpenedDatasetNestedFolder nestedFolder)
                    {
                        // Nested folders always go into the inactive list.
                        inactiveNestedFolders.Add(nestedFolder.relativePath);
                    }
                    else
                    {
                        Log.Verbose("Uncaptured OpenedDatasetNode type : {NodeType}; Ignoring it.", node.GetType());
                    }
                }

                await saveDataset(storedDataset);

                // This second pass writes only file nodes, and only those flagged as changed.
                foreach (var node in openProjectModel.dub)
                {
                    if (node is OpenedDatasetFileNode file)
                    {
                        if (file.isChanged)
                        {
                            var outputPath = file.absolutePath;
                            // FileMode.Create truncates an existing file. The stream is disposed
                            // when the enclosing if block ends.
                            using var fs = File.Open(outputPath, FileMode.Create);
                            await file.head.content.CopyToAsync(fs);
                            // The flag is cleared only after the copy finishes, so a copy that
                            // throws leaves the node still marked as changed.
                            file.markAsNotChanged();
                        }
                    }
                    else
                    {
                        Log.Verbose("save-project @ dataset-{DatasetId}: ignoring non-file node {NodeTag}", storedDataset.id, node.tag);
                    }
                }

                // This reads the info file that saveDataset just wrote. System.Text.Json reads it
                // and Newtonsoft.Json writes it, so SerializedDatasetInfo has to round-trip under
                // both serializers.
                var serializedDatasetInfo = JsonDocument
                    .Parse(File.ReadAllText(Path.Combine(storedDataset.path, "info")))
                    .RootElement
                    .Deserialize<SerializedDatasetInfo>();

                // An empty list becomes an empty array, not null.
                serializedDatasetInfo.ActiveRootFolders = rootFolders.ToArray();
                serializedDatasetInfo.ActiveRootXerFiles = rootXerFiles.ToArray();
                serializedDatasetInfo.ActiveNestedXerFiles = nestedXerFiles.ToArray();
                serializedDatasetInfo.InactiveNestedFolders = inactiveNestedFolders.ToArray();

                File.WriteAllText(Path.Combine(storedDataset.path, "info"), JsonConvert.SerializeObject(serializedDatasetInfo));
            }
        }
    }
}
