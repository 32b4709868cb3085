using Microsoft.FSharp.Core;

namespace Da.Shared
{
    /// <summary>A view's request to go to an activity (none when actId is ValueNone) and how the Gantt shows it.</summary>
    public sealed class ActivateActivityCommandOptions
    {
        public ActivateActivityCommandOptions(FSharpValueOption<int> actId, ActivityFocusBehavior focusBehavior) => (this.actId, this.focusBehavior) = (actId, focusBehavior);

        public readonly FSharpValueOption<int> actId;
        public readonly ActivityFocusBehavior focusBehavior;
    }

    /// <summary>The timeline's request to show an instant (minutes from the base date), kept inside the selected node's span when restricted.</summary>
    public sealed class SetCurrentInstantParameter
    {
        public SetCurrentInstantParameter(int instant, bool restrictedToCurrentInterval) => (this.instant, this.restrictedToCurrentInterval) = (instant, restrictedToCurrentInterval);

        public readonly int instant;
        public readonly bool restrictedToCurrentInterval;
    }

    /// <summary>The step of a move of the current instant.</summary>
    public enum MoveCurrentInstantUnit
    {
        Day,
        Hour,
        Minute
    }

    /// <summary>The timeline's request to move the current instant one unit back or forward, kept inside the selected node's span when restricted.</summary>
    public sealed class MoveCurrentInstantParameter
    {
        public MoveCurrentInstantParameter(MoveCurrentInstantUnit unit, bool goBackward, bool restrictedToCurrentInterval) =>
            (this.unit, this.goBackward, this.restrictedToCurrentInterval) = (unit, goBackward, restrictedToCurrentInterval);

        public readonly MoveCurrentInstantUnit unit;
        public readonly bool goBackward;
        public readonly bool restrictedToCurrentInterval;
    }
}
