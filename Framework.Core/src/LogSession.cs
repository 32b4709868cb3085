namespace Framework.Core
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Logging;

	/// <summary>
	/// Options for starting a logging session, grouping what
	/// <see cref="LogSession.Start"/> needs to build a <see cref="LogSystem"/>
	/// under <see cref="BelrovelFolders.LogDirectory"/>.
	/// </summary>
	public sealed class LogSessionOptions
	{
		public LogSessionOptions(BelrovelFolders folders, Guid machineId, KeyLibrary.Products product,
			string appVersion, UsageDataSettings settings)
		{
			if (string.IsNullOrWhiteSpace(appVersion))
				throw new ArgumentException("null or whitespace", nameof(appVersion));

			this.Folders = folders ?? throw new ArgumentNullException(nameof(folders));
			this.MachineId = machineId;
			this.Product = product;
			this.AppVersion = appVersion;
			this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		public BelrovelFolders Folders { get; }

		public Guid MachineId { get; }

		public KeyLibrary.Products Product { get; }

		public string AppVersion { get; }

		public UsageDataSettings Settings { get; }

		public string LicenseKey { get; set; }

		public string ActivationId { get; set; }

		/// <summary>
		/// Overridable test hook; defaults to the public usagedata endpoint.
		/// </summary>
		public Uri SubmitLogsEndpoint { get; set; } = LogSession.DefaultSubmitLogsEndpoint;

		/// <summary>
		/// Mirror log events to stdout as well. On by default.
		/// </summary>
		public bool WriteToConsole { get; set; } = true;
	}

	/// <summary>
	/// One process's logging session: wires Serilog into
	/// <see cref="Logging.LogSystem"/>, and exposes the session lifecycle
	/// (identity changes, transmission control, close) that a caller drives
	/// around a product's own logic.
	/// </summary>
	public sealed class LogSession
	{
		public static readonly Uri DefaultSubmitLogsEndpoint =
			new Uri("https://usagedata.example/api/SubmitLogs");

		private readonly LogSystem logSystem;
		private readonly string appVersion;
		private readonly DateTime sessionStart;
		private readonly object syncRoot = new object();
		private string licenseKey;
		private bool isClosed;

		private LogSession(LogSystem logSystem, string appVersion, DateTime sessionStart, string licenseKey)
		{
			this.logSystem = logSystem;
			this.appVersion = appVersion;
			this.sessionStart = sessionStart;
			// Keeps its own copy of the key because the close-line enricher reads it under
			// syncRoot, not from LogSystem.
			this.licenseKey = licenseKey;
		}

		/// <summary>
		/// Creates the session's local log directory and starts a fresh
		/// <see cref="Logging.LogSystem"/> over it with the options' identity,
		/// settings, and endpoint.
		/// </summary>
		public static LogSession Start(LogSessionOptions options)
		{
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			// Taken before the directory and LogSystem are set up, so the reported session length
			// includes startup.
			var sessionStart = DateTime.UtcNow;

			string logDir = options.Folders.LogDirectory;
			System.IO.Directory.CreateDirectory(logDir);

			var logSystem = new LogSystem(
				logDir, options.LicenseKey, options.ActivationId,
				options.MachineId.ToString(), options.Product.ToString(),
				options.Settings.Transmit, options.Settings.DevName, options.SubmitLogsEndpoint,
				options.WriteToConsole);

			return new LogSession(logSystem, options.AppVersion, sessionStart, options.LicenseKey);
		}

		/// <summary>
		/// The session's Serilog logger.
		/// </summary>
		public Serilog.ILogger Logger => this.logSystem.Logger;

		/// <summary>
		/// This logging session's id.
		/// </summary>
		public Guid SessionId => this.logSystem.SessionId;

		/// <summary>
		/// The underlying <see cref="Logging.LogSystem"/>.
		/// </summary>
		internal LogSystem LogSystem => this.logSystem;

		/// <summary>
		/// If set, supplies the license key shown on this session's own
		/// close-line, overriding the value a caller last told
		/// <see cref="ChangeIdentity"/> (or the one <see cref="Start"/> recorded).
		/// </summary>
		internal Func<string> SessionEndLicenseKey { get; set; }

		/// <summary>
		/// Records a new identity for this session - called after a license
		/// renewal or whenever a caller learns a different key or activation
		/// id to report on.
		/// </summary>
		public void ChangeIdentity(string licenseKey, string activationId)
		{
			this.logSystem.ChangeIdentity(licenseKey, activationId);
			// LogSystem is updated before the lock is taken, so a close racing this call may
			// report either the old or the new key.
			lock (this.syncRoot)
			{
				this.licenseKey = licenseKey;
			}
		}

		/// <summary>
		/// Ends transmission of log events to the network.
		/// </summary>
		public void EndTransmission()
		{
			this.logSystem.EndTransmission();
		}

		/// <summary>
		/// Forces a flush of the logging pipeline.
		/// </summary>
		public void Flush()
		{
			this.logSystem.Flush();
		}

		/// <summary>
		/// Closes the session: logs the one close-line event, then stops and
		/// flushes the logging pipeline within <paramref name="timeLimitMs"/>.
		/// Idempotent - only the first call does the work.
		/// </summary>
		public async Task CloseAsync(int timeLimitMs = 5000)
		{
			lock (this.syncRoot)
			{
				// The flag is set under the lock, so concurrent callers can't both write the
				// close-line.
				if (this.isClosed)
					return;

				this.isClosed = true;
			}

			// Truncated to whole minutes below: a 90-second session reports 1.
			var sessionDur = DateTime.UtcNow - this.sessionStart;

			this.Logger
				.ForContext(new SessionEndEnricher(this))
				.Information("session ended after {sessionDur} min", (int)sessionDur.TotalMinutes);

			// Cancellation fires 500 ms before the hard limit, e.g. 4500 ms of 5000, to leave
			// StopAndFlush time to wind down; limits under 500 cancel at once.
			using var cts = new CancellationTokenSource(Math.Max(0, timeLimitMs - 500));

			var stopAndFlushTask = this.logSystem.StopAndFlush(cts.Token);

			// Returns at the limit even if flushing hangs; exceptions from a stop that loses the
			// race go unobserved.
			await Task.WhenAny(stopAndFlushTask, Task.Delay(timeLimitMs)).ConfigureAwait(false);

			// If the delay task won, stopAndFlushTask may still be running.
			_ = stopAndFlushTask;
		}

		/// <summary>
		/// Adds the session-end properties: app version, license key,
		/// activation id, OS version, transmission statistics, and the
		/// per-process counters.
		/// </summary>
		private class SessionEndEnricher : Serilog.Core.ILogEventEnricher
		{
			private readonly LogSession session;

			public SessionEndEnricher(LogSession session)
			{
				this.session = session;
			}

			public void Enrich(Serilog.Events.LogEvent logEvent,
				Serilog.Core.ILogEventPropertyFactory propertyFactory)
			{
				var (major, minor, build) = OsVersion.Get();
				string osVersion = $"{major}.{minor}";
				string osFullVersion = $"{major}.{minor}.{build}";
				bool osIs64Bit = Environment.Is64BitOperatingSystem;
				var (initialTransmissionMs, numTransmissions, averageTransmissionMs, maxTransmissionMs)
					= this.session.logSystem.TransmissionStats;

				string licenseKey;
				// The override is called outside syncRoot, so it may take its own locks without
				// nesting.
				var sessionEndLicenseKey = this.session.SessionEndLicenseKey;
				if (sessionEndLicenseKey != null)
				{
					licenseKey = sessionEndLicenseKey();
				}
				else
				{
					lock (this.session.syncRoot)
						licenseKey = this.session.licenseKey;
				}

				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("appVersion", this.session.appVersion));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("licenseKey", licenseKey ?? "[none]"));
				// Always "[none]", whatever activation id ChangeIdentity was given.
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("activationId", "[none]"));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("osVersion", osVersion));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("osFullVersion", osFullVersion));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("osIs64Bit", osIs64Bit));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("initialTransmissionMs", initialTransmissionMs));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("numTransmissions", numTransmissions));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("averageTransmissionMs", averageTransmissionMs));
				logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("maxTransmissionMs", maxTransmissionMs));

				// Counters come last and are added only if absent, so a counter named like a fixed
				// property, such as "appVersion", is dropped.
				foreach (var (counterName, counterValue) in Counters.GetCounters())
				{
					logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(counterName, counterValue));
				}
			}
		}
	}
}
