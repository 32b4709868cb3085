/*
 * Holds the DbUp migration scripts for two SQLite databases, one list per database, each script a
 * fixed name with its SQL text. DbUp journals scripts by name and runs only those not yet
 * recorded, so a shipped script must keep its name and text. A schema change belongs in a new
 * script with the next number.
 */
using DbUp.Engine;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// The SQLite schema of the two databases, as DbUp scripts run in order. main keeps the
        /// settings, the period arrowsets and their scenarios; cache keeps parsed schedules.
        /// </summary>
        public static class Database
        {
            /// <summary>
            /// Expression-bodied, so each read builds a fresh array. Scenarios point at their
            /// arrowset through arrowset_id, and the index covers looking up a dataset's arrowsets
            /// by period and encoding version. The boolean flags are stored as INTEGER because
            /// SQLite has no boolean type.
            /// </summary>
            public static SqlScript[] mainMigrations => new[]
            {
                new SqlScript("0001_settings", """
                    CREATE TABLE global_settings (
                        key TEXT NOT NULL PRIMARY KEY,
                        value TEXT NOT NULL);
                    CREATE TABLE dataset_settings (
                        dataset_id TEXT NOT NULL,
                        key TEXT NOT NULL,
                        value TEXT NOT NULL,
                        PRIMARY KEY (dataset_id, key));
                    """),
                new SqlScript("0002_arrowsets_and_scenarios", """
                    CREATE TABLE dataset_period_arrowsets_BETA (
                        id INTEGER PRIMARY KEY AUTOINCREMENT,
                        dataset_id TEXT NOT NULL,
                        period_start TEXT NOT NULL,
                        period_finish TEXT NOT NULL,
                        encoding_version INTEGER NOT NULL,
                        encoded_arrows BLOB NOT NULL);
                    CREATE INDEX dataset_period_arrowsets_BETA_period
                        ON dataset_period_arrowsets_BETA (dataset_id, period_start, period_finish, encoding_version);
                    CREATE TABLE scenarios (
                        id INTEGER PRIMARY KEY AUTOINCREMENT,
                        arrowset_id INTEGER NOT NULL REFERENCES dataset_period_arrowsets_BETA (id),
                        name TEXT NOT NULL,
                        description TEXT NOT NULL,
                        is_default_created INTEGER NOT NULL,
                        is_read_only INTEGER NOT NULL,
                        encoded_arrow_ids BLOB NOT NULL);
                    """),
            };

            /// <summary>
            /// The composite key allows one parsed output per pair of cache id and project id;
            /// inserting the same pair again fails unless the statement replaces the row.
            /// </summary>
            public static SqlScript[] cacheMigrations => new[]
            {
                new SqlScript("0001_parsed_schedules", """
                    CREATE TABLE parsed_schedules (
                        cache_id TEXT NOT NULL,
                        project_id TEXT NOT NULL,
                        output BLOB NOT NULL,
                        PRIMARY KEY (cache_id, project_id));
                    """),
            };
        }
    }
}
