using Framework.Core;
using Serilog;

namespace Framework;

//---Serilog extension methods so client code can log features via the familiar
//   Serilog.ILogger (e.g. Log.Logger.IncrementCounter("name")) instead of having to know
//   about the Counters static facade.
public static class Extensions
{
    //---never throws. counterName should be a SessionCounterName value (for example
    //   Counter.LeftNavRibbonButton); null or empty names are ignored.
    public static void IncrementCounter(this Serilog.ILogger logger, string counterName)
    {
        // Null and empty names are dropped without error. The logger argument is never used, and
        // counting always goes through the static Counters facade.
        if (string.IsNullOrEmpty(counterName)) { return; }
        Counters.Increment(counterName);
    }
}
