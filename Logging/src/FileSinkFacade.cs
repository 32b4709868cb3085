using System;
using System.Text;
using System.Threading;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Sinks.File;
using RollingInterval = Serilog.RollingInterval;

namespace Logging;

/// <summary>
/// A Serilog file sink that can be flushed: the file is closed, an action runs while no file is
/// open, and the next event opens a new file. Takes the arguments of WriteTo.File.
/// </summary>
sealed class FileSinkFacade : ILogEventSink, IDisposable
{
	readonly Func<Logger> createFileLogger;
	readonly object syncRoot = new();
	Logger fileLogger;
	long eventIndex;
	bool isDisposed;

	public FileSinkFacade(ITextFormatter formatter, string path, LogEventLevel restrictedToMinimumLevel, long? fileSizeLimitBytes, LoggingLevelSwitch minimumLevel, bool shared, bool bufferingEnabled, TimeSpan? flushToDiskInterval, RollingInterval rollingInterval, bool rollOnFileSizeLimit, int? retainedFileCountLimit, Encoding encoding, FileLifecycleHooks hooks)
	{
		createFileLogger = ()=> new LoggerConfiguration().MinimumLevel.Verbose()
			.WriteTo.File(formatter, path, restrictedToMinimumLevel, fileSizeLimitBytes, minimumLevel, bufferingEnabled, shared, flushToDiskInterval, rollingInterval, rollOnFileSizeLimit, retainedFileCountLimit, encoding, hooks)
			.CreateLogger();
		fileLogger = createFileLogger();
	}

	/// <summary>The number of events written so far.</summary>
	public long CurrentEventIndex => Interlocked.Read(ref eventIndex);

	public void Emit(LogEvent logEvent)
	{
		lock (syncRoot)
		{
			if (isDisposed)
				return;
			fileLogger.Write(logEvent);
			++eventIndex;
		}
	}

	/// <summary>
	/// Closes the current file, runs the action and reopens; does nothing when events past
	/// maxEventIndex have been written since (the file is then still in use).
	/// </summary>
	public void Flush(Action actionWhileNoFileOpen, long maxEventIndex)
	{
		lock (syncRoot)
		{
			if (isDisposed || eventIndex > maxEventIndex)
				return;
			fileLogger.Dispose();
			try
			{
				actionWhileNoFileOpen();
			}
			finally
			{
				fileLogger = createFileLogger();
			}
		}
	}

	public void Dispose()
	{
		lock (syncRoot)
		{
			if (isDisposed)
				return;
			isDisposed = true;
			fileLogger.Dispose();
		}
	}
}
