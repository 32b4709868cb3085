using System.Linq;
using Drarotro;
using Drarotro.Scheduling;
using Xunit;
using static Tests.Drarotro.Network;

namespace Tests.Drarotro;

/// <summary>
/// Forward and backward pass over a small network on the Monday-Friday 8:00-16:00 calendar, data
/// date Monday 8:00 (At(day, hour): day 0 is Monday 2024-01-01).
/// </summary>
public class NetworkTests
{
    // A 2d; B FS+1d from A; C 3d SS+1d from A; D 1d FF from C and FS from A; E 1d SF+4h from D;
    // F 1d FS from A.
    private static (Network net, int a, int b, int c, int d, int e, int f) build()
    {
        var net = new Network();
        int a = net.Add(960), b = net.Add(480), c = net.Add(1440), d = net.Add(480), e = net.Add(480), f = net.Add(480);
        net.Link(a, b, RelationshipType.FS, 480);
        net.Link(a, c, RelationshipType.SS, 480);
        net.Link(c, d, RelationshipType.FF);
        net.Link(a, d, RelationshipType.FS);
        net.Link(d, e, RelationshipType.SF, 240);
        net.Link(a, f, RelationshipType.FS);
        return (net, a, b, c, d, e, f);
    }

    [Fact]
    public void Network_with_all_relationship_types_gives_early_dates_floats_and_driving_links()
    {
        var (net, a, b, c, d, e, f) = build();
        net.Calculate();

        // A: Mon 8:00 + 960 working minutes = Tue 16:00.
        Assert.Equal((At(0, 8), At(1, 16)), (net.ES(a), net.EF(a)));
        // B: FS lag 480 from Tue 16:00 runs Wednesday, so B works Thursday.
        Assert.Equal((At(3, 8), At(3, 16)), (net.ES(b), net.EF(b)));
        // C: SS lag 480 from Mon 8:00 ends Mon 16:00; 1440 minutes are Tue-Thu.
        Assert.Equal((At(1, 8), At(3, 16)), (net.ES(c), net.EF(c)));
        // D: its finish is held to C's Thu 16:00 (FF), later than A's FS date, so it backs off to Thu 8:00.
        Assert.Equal((At(3, 8), At(3, 16)), (net.ES(d), net.EF(d)));
        // E: SF lag 240 from D's start Thu 8:00 sets its finish Thu 12:00; 480 minutes back is Wed 12:00.
        Assert.Equal((At(2, 12), At(3, 12)), (net.ES(e), net.EF(e)));
        Assert.Equal((At(2, 8), At(2, 16)), (net.ES(f), net.EF(f)));
        Assert.Equal(At(3, 16), net.ProjectFinish);

        // A, B, C and D form the critical path; E may finish as late as Thu 16:00 (240 minutes),
        // F may run Thursday instead of Wednesday (480).
        Assert.Equal(new[] { 0, 0, 0, 0, 240, 480 }, new[] { a, b, c, d, e, f }.Select(net.TotalFloat));
        Assert.Equal((At(3, 8), At(3, 16)), (net.LateStart(f), net.LateFinish(f)));
        Assert.Equal(At(3, 8), net.LateStart(e));

        // Every link drives its successor's early date except A->D (rel 3), which leaves D 480
        // working minutes: Tue 16:00 to D's late start Thu 8:00.
        Assert.Equal(new[] { true, true, true, false, true, true }, Enumerable.Range(0, 6).Select(net.IsDriving));
        Assert.Equal(480, net.RelFloat(3));
        Assert.Equal(0, net.RelFloat(2));
        // D->E: SF date Thu 12:00 against E's late finish Thu 16:00.
        Assert.Equal(240, net.RelFloat(4));
    }

    [Theory]
    [InlineData(false, LagCalendarMode.Predecessor)]
    [InlineData(false, LagCalendarMode.Successor)]
    [InlineData(true, LagCalendarMode.Predecessor)]
    [InlineData(true, LagCalendarMode.Successor)]
    public void Status_date_advance_passes_schedule_an_unprogressed_network_as_P6(bool progressOverride, LagCalendarMode lagMode)
    {
        var (net, a, b, c, d, e, f) = build();
        net.Mode = ForwardPassMode.SDA;
        net.ProgressOverride = progressOverride;
        net.LagMode = lagMode;
        net.Calculate();

        // Same dates and floats as the P6 pass above: one calendar, so every lag calendar agrees.
        Assert.Equal(new[] { At(0, 8), At(3, 8), At(1, 8), At(3, 8), At(2, 12), At(2, 8) }, new[] { a, b, c, d, e, f }.Select(net.ES));
        Assert.Equal(new[] { At(1, 16), At(3, 16), At(3, 16), At(3, 16), At(3, 12), At(2, 16) }, new[] { a, b, c, d, e, f }.Select(net.EF));
        Assert.Equal(new[] { 0, 0, 0, 0, 240, 480 }, new[] { a, b, c, d, e, f }.Select(net.TotalFloat));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(true, true)]
    public void Milestones_take_their_predecessors_finish_or_the_next_start(bool sda, bool progressOverride)
    {
        var net = new Network { Mode = sda ? ForwardPassMode.SDA : ForwardPassMode.P6, ProgressOverride = progressOverride };
        int a = net.Add(960);
        int finish = net.Add(0, ActivityType.FinishMilestone);
        int start = net.Add(0, ActivityType.StartMilestone);
        net.Link(a, finish, RelationshipType.FS);
        net.Link(a, start, RelationshipType.FS);
        // The successor of the start milestone: its FS link runs from the milestone's start.
        int next = net.Add(480);
        net.Link(start, next, RelationshipType.FS);
        net.Calculate();

        // A finish milestone lands on A's finish, Tue 16:00; a start milestone on the next start, Wed 8:00.
        Assert.Equal((At(1, 16), At(1, 16)), (net.ES(finish), net.EF(finish)));
        Assert.Equal((At(2, 8), At(2, 8)), (net.ES(start), net.EF(start)));
        Assert.Equal((At(2, 8), At(2, 16)), (net.ES(next), net.EF(next)));
    }
}
