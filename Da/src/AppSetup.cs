using System;
using System.IO;
using System.Windows;
using Microsoft.FSharp.Core;

namespace Da
{
    /// <summary>The program's start: its data folder, the two databases in it, the context.</summary>
    public static partial class AppSetup
    {
        /// <summary>
        /// The data folder (made where missing) with its databases, main.db (settings, arrowsets,
        /// scenarios) and cache.db (parsed schedules), and its two cache folders; the databases
        /// created or brought up to the current schema (the migration's error, if it failed).
        /// </summary>
        public static Tuple<Types.DatabaseMetadata, FSharpResult<Unit, Exception>> createDatabases(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            var metadata = new Types.DatabaseMetadata(
                new Types.ConnectionStrings("Data Source=" + Path.Combine(dataDir, "main.db"), "Data Source=" + Path.Combine(dataDir, "cache.db")),
                Path.Combine(dataDir, "parsed schedules"), Path.Combine(dataDir, "simulations"));
            Directory.CreateDirectory(metadata.parsedSchedulesCacheFolder);
            Directory.CreateDirectory(metadata.simulationsCacheFolder);
            return Tuple.Create(metadata, Database.createOrUpdateDatabases(metadata));
        }

        /// <summary>The context of the program's run in dataDir, and the databases' migration result.</summary>
        public static Tuple<Types.ApplicationContext, FSharpResult<Unit, Exception>> createApplicationContext(Framework.AppManager appManager, Window mainWindow, string dataDir)
        {
            var (metadata, migration) = createDatabases(dataDir);
            return Tuple.Create(new Types.ApplicationContext(appManager, mainWindow, dataDir, metadata), migration);
        }
    }
}
