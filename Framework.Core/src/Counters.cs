namespace Framework.Core
{
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Maintains counters that can be easily incremented from anywhere
	/// in the system. The Logging system queries all the counters at session
	/// end and adds them as properties to the log event.
	/// </summary>
	/// <remarks>
	/// Don't use a Counter for any situation where a very large number of
	/// events might take place (such as tracking pixels rendered by
	/// the graphics system). Counters are considered low-overhead, but 
	/// not zero overhead, hence there is a cost to perpetually increment
	/// a counter.
	/// </remarks>
	internal class Counters
	{
		/// <summary>
		/// Static, so counts are shared across the whole process and never reset; each key starts
		/// at 1 on its first increment.
		/// </summary>
		private static ConcurrentDictionary<string, int> map = new ConcurrentDictionary<string, int>();

		internal static int Increment(string counterName)
		{
			// AddOrUpdate can call a factory more than once under contention, but the count it
			// stores is updated atomically, so no increment is lost.
			var result = map.AddOrUpdate(
				counterName,
				addValueFactory: _ => { return 1;  },
				updateValueFactory: (_, n) => n + 1);
			return result;
		}

        internal static List<(string, int)> GetCounters()
		{
            // The new list result will simply be a snapshot at the moment the
            // method executed (and if the counter dictionary is altered during
            // enumeration, the copy may or may not contain the alteration).
            return map
                .Select(kvp => (kvp.Key, kvp.Value))
                .ToList();
        }
    }
}
