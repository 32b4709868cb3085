using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Database
{
    /// <summary>
    /// Reads the snapshots' schedules off the calling thread, each from the parse cache when it
    /// holds the file's parse (DelayCalculation.loadDataset); the refusals come back as the error.
    /// </summary>
    public static Task<FSharpResult<ScheduleCaching.LoadedDataset, ScheduleCaching.LoadFailureInfo>> cachedReadFiles(Types.ApplicationContext appCtx, ScheduleCaching.SnapshotToLoad[] snapshotsToLoad) =>
        new DatasetManagement.StartLoadDataset(appCtx, snapshotsToLoad).Invoke(null);
}
