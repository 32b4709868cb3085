namespace Da
{
    public static partial class Serialization
    {
        /// <summary>The activity progress mode by its case name (a dataset setting).</summary>
        public static class ActivityProgressMode
        {
            public static string serialize(Da.ActivityProgressMode mode) => mode.Tag switch
            {
                Da.ActivityProgressMode.Tags.AllChanges => "AllChanges",
                Da.ActivityProgressMode.Tags.DecreasesOnly => "DecreasesOnly",
                _ => "DecreasesOnlyCappedToWorkingTime"
            };
        }
    }
}
