using Microsoft.FSharp.Core;

namespace Drarotro.Scheduling;

public sealed partial class ScheduleInputs<TCalendarVersion>
{
    // Other names under which the engine files and Da read projectDefaultCalId.
    public FSharpValueOption<int> projectCalendarId => ProjectCalIdOption;

    public FSharpValueOption<int> defaultCalendarId => ProjectCalIdOption;

    public FSharpValueOption<int> projectDefaultCalendarId => ProjectCalIdOption;

    public FSharpValueOption<int> projectDefaultLagCalendarId => ProjectCalIdOption;
}
