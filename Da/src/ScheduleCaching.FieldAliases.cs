using Drarotro.Scheduling;
using ProcessedCalendar = Drarotro.Scheduling.Calendars.ProcessedCalendar;

namespace Da;

public static partial class ScheduleCaching
{
    public sealed partial class SnapshotToLoad
    {
        internal Types.ProjectInfoSDA fqq => _projectInfo;
    }

    public sealed partial class UnifiedDataset
    {
        internal Types.UnifiedSchedule<ProcessedCalendar> frd => _schedule;
    }
}
