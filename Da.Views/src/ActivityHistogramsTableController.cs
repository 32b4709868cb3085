using Controls;

namespace Da.Views
{
    /// <summary>The report's activity histograms table: a grid box of the periods' counts.</summary>
    public class ActivityHistogramsTableController : SuperGridBoxController
    {
    }
}
