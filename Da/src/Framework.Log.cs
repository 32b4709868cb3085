/*
 * Passes each verbose, information and error call unchanged to Serilog's static logger, so
 * templates and property values reach whatever that logger was configured with.
 */
using System;

namespace Framework
{
    /// <summary>The program's log calls, written to the log session's logger (Serilog's static Log).</summary>
    public static class Log
    {
        public static void Verbose(string messageTemplate, params object[] propertyValues) =>
            Serilog.Log.Verbose(messageTemplate, propertyValues);

        public static void Information(string messageTemplate, params object[] propertyValues) =>
            Serilog.Log.Information(messageTemplate, propertyValues);

        public static void Error(string messageTemplate, params object[] propertyValues) =>
            Serilog.Log.Error(messageTemplate, propertyValues);

        /// <summary>
        /// The exception goes to Serilog as its own argument, so it is attached to the event rather
        /// than read as a template property.
        /// </summary>
        public static void Error(Exception exception, string messageTemplate, params object[] propertyValues) =>
            Serilog.Log.Error(exception, messageTemplate, propertyValues);
    }
}
