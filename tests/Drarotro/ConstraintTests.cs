using System;
using Drarotro;
using Microsoft.FSharp.Core;
using Xunit;
using static Tests.Drarotro.Network;

namespace Tests.Drarotro;

/// <summary>
/// Constraints on successors of A (2 days from Monday 8:00, finishing Tue 16:00), packed with
/// Helpers.mapActivityConstraint as the analysis packs them.
/// </summary>
public class ConstraintTests
{
    private static ActivityConstraint early(EarlyDateConstraint constraint) =>
        ActivityConstraint.NewEarlyDate((constraint, FSharpValueOption<LateDateConstraint>.ValueNone));

    private static (Network net, int a) afterA(ActivityConstraint constraint, out int constrained)
    {
        var net = new Network();
        int a = net.Add(960);
        constrained = net.Add(480, constraint: constraint);
        net.Link(a, constrained, RelationshipType.FS);
        // Five days keep the project finish at Fri 16:00.
        net.Add(2400);
        return (net.Calculate(), a);
    }

    [Fact]
    public void Start_on_or_after_holds_back_only_when_later_than_logic()
    {
        // Thursday 8:00 is later than the Wed 8:00 logic gives; Tuesday 8:00 is earlier.
        var (late, _) = afterA(early(EarlyDateConstraint.NewStartOnOrAfter(new DateTime(2024, 1, 4, 8, 0, 0))), out int b);
        Assert.Equal((At(3, 8), At(3, 16)), (late.ES(b), late.EF(b)));
        var (earlier, _) = afterA(early(EarlyDateConstraint.NewStartOnOrAfter(new DateTime(2024, 1, 2, 8, 0, 0))), out int c);
        Assert.Equal(At(2, 8), earlier.ES(c));
    }

    [Fact]
    public void Finish_on_or_after_backs_the_start_off_the_finish()
    {
        // Finish Fri 16:00 at the earliest; one day back is Fri 8:00.
        var (net, _) = afterA(early(EarlyDateConstraint.NewFinishOnOrAfter(new DateTime(2024, 1, 5, 16, 0, 0))), out int d);
        Assert.Equal((At(4, 8), At(4, 16)), (net.ES(d), net.EF(d)));
    }

    [Fact]
    public void Mandatory_dates_override_logic_and_cut_the_link()
    {
        // Mandatory start Tue 8:00 although A only finishes Tue 16:00.
        var (start, _) = afterA(ActivityConstraint.NewMandatoryStart(new DateTime(2024, 1, 2, 8, 0, 0)), out int e);
        Assert.Equal((At(1, 8), At(1, 16)), (start.ES(e), start.EF(e)));
        // The link into a mandatory date neither drives nor carries float, so A's float comes from
        // the project finish alone: Tue 16:00 to Fri 16:00.
        Assert.False(start.IsDriving(0));
        Assert.Equal(int.MaxValue, start.RelFloat(0));
        Assert.Equal(3 * 480, start.TotalFloat(0));

        // Mandatory finish Fri 16:00: Fri 8:00-16:00.
        var (finish, _) = afterA(ActivityConstraint.NewMandatoryFinish(new DateTime(2024, 1, 5, 16, 0, 0)), out int f);
        Assert.Equal((At(4, 8), At(4, 16)), (finish.ES(f), finish.EF(f)));
    }

    [Fact]
    public void As_late_as_possible_uses_up_the_free_float()
    {
        // Logic gives Wed 8:00-16:00; the project finishes Fri 16:00 and nothing follows, so the
        // backward pass moves it two days later, to Friday, with no float left.
        var (net, a) = afterA(ActivityConstraint.AsLateAsPossible, out int g);
        Assert.Equal((At(4, 8), At(4, 16)), (net.ES(g), net.EF(g)));
        Assert.Equal(0, net.TotalFloat(g));
        // A may finish as late as G's late start, Fri 8:00: two working days after Tue 16:00.
        Assert.Equal(2 * 480, net.TotalFloat(a));
    }
}
