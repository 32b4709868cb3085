using Drarotro;
using Drarotro.Scheduling;
using Xunit;
using static Tests.Drarotro.Network;

namespace Tests.Drarotro;

/// <summary>
/// Data date Wednesday 8:00. A (2 days) started Monday; C finished Monday; B (1 day left) started
/// Tuesday although its FS predecessor A is not finished; D (1 day) follows B and C.
/// </summary>
public class ProgressTests
{
    private static (Network net, int a, int b, int c, int d) build(bool progressOverride)
    {
        var net = new Network { DataDate = At(2, 8), ProgressOverride = progressOverride };
        int a = net.Add(960, actualStart: At(0, 8));
        int b = net.Add(480, actualStart: At(1, 8));
        int c = net.Add(480, actualStart: At(0, 8), actualFinish: At(0, 16));
        int d = net.Add(480);
        net.Link(a, b, RelationshipType.FS);
        net.Link(c, d, RelationshipType.FS);
        net.Link(b, d, RelationshipType.FS);
        return (net.Calculate(), a, b, c, d);
    }

    [Fact]
    public void Actual_dates_fix_the_past_and_remaining_work_starts_at_the_data_date()
    {
        var (net, a, _, c, _) = build(false);

        Assert.Equal(ActivityStatus.Complete, net.Outputs.forwardPass.actStatuses[c]);
        Assert.Equal(ActivityStatus.InProgress, net.Outputs.forwardPass.actStatuses[a]);
        // C keeps its actual dates; A's 960 remaining minutes run Wednesday and Thursday.
        Assert.Equal((At(0, 8), At(0, 16)), (net.ES(c), net.EF(c)));
        Assert.Equal((At(2, 8), At(3, 16)), (net.ES(a), net.EF(a)));
        // C's FS date (Mon 16:00) lies in the past and does not drive D.
        Assert.False(net.IsDriving(1));
    }

    [Fact]
    public void Retained_logic_holds_out_of_sequence_work_while_progress_override_lets_it_run()
    {
        // Retained logic: B's remaining day waits for A (Thu 16:00), so B works Friday and D the
        // following Monday (day 7).
        var (retained, _, b, _, d) = build(false);
        Assert.Equal((At(4, 8), At(4, 16)), (retained.ES(b), retained.EF(b)));
        Assert.Equal((At(7, 8), At(7, 16)), (retained.ES(d), retained.EF(d)));
        Assert.Equal(At(7, 16), retained.ProjectFinish);

        // Progress override: B ignores A and works from the data date, Wednesday; D Thursday.
        var (overridden, _, b2, _, d2) = build(true);
        Assert.Equal((At(2, 8), At(2, 16)), (overridden.ES(b2), overridden.EF(b2)));
        Assert.Equal((At(3, 8), At(3, 16)), (overridden.ES(d2), overridden.EF(d2)));
        // A no longer bounds the started B: its link carries no float.
        Assert.Equal(int.MaxValue, overridden.RelFloat(0));
    }
}
