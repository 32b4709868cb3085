namespace Framework.Core
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// One run of one analysis, written to the log as a single event with
	/// the run's counts and timings as properties.
	/// </summary>
	public sealed class AnalysisRun
	{
		/// <summary>The environment variable naming the process that started this one.</summary>
		public const string InvokedByVariable = "BELROVEL_INVOKED_BY";

		/// <summary>
		/// Replacement for any value that is too long or holds a disallowed character, so the raw
		/// text never reaches the log.
		/// </summary>
		private const string OtherInvokedBy = "other";
		/// <summary>
		/// A value of exactly 32 characters passes; 33 or more becomes "other" without its
		/// characters being checked.
		/// </summary>
		private const int InvokedByMaxLength = 32;

		private readonly KeyLibrary.Products product;
		private readonly string appVersion;
		private readonly RunSource runSource;
		private readonly string analysis;
		private readonly string outcome;
		private readonly long durationMs;

		/// <summary>
		/// Written only through the InvokedBy setter, so it is always either null or already
		/// sanitized.
		/// </summary>
		private string invokedBy;

		public AnalysisRun(KeyLibrary.Products product, string appVersion, RunSource runSource,
			string analysis, string outcome, long durationMs)
		{
			// All three strings feed the event's message template, so blank values are rejected
			// here rather than logged as empty fields.
			if (string.IsNullOrWhiteSpace(appVersion))
				throw new ArgumentException("null or whitespace", nameof(appVersion));
			if (string.IsNullOrWhiteSpace(analysis))
				throw new ArgumentException("null or whitespace", nameof(analysis));
			if (string.IsNullOrWhiteSpace(outcome))
				throw new ArgumentException("null or whitespace", nameof(outcome));

			this.product = product;
			this.appVersion = appVersion;
			this.runSource = runSource;
			this.analysis = analysis;
			this.outcome = outcome;
			this.durationMs = durationMs;
		}

		/// <summary>The parent process's name, sanitized; null when absent.</summary>
		/// <remarks>
		/// Sanitizing in the setter rather than at <see cref="Write"/> time means
		/// <see cref="InvokedByFromEnvironment"/> (which sanitizes its read)
		/// isn't the only place this guarantee holds.
		/// </remarks>
		public string InvokedBy
		{
			get { return this.invokedBy; }
			set { this.invokedBy = Sanitize(value); }
		}

		/// <summary>How long the XER export took, in ms; omitted when there was none.</summary>
		public long? ExportMs { get; set; }

		/// <summary>How many files the export produced; omitted when there was none.</summary>
		public int? XerFiles { get; set; }

		public int Projects { get; set; }

		public int Activities { get; set; }

		public int Relationships { get; set; }

		/// <summary>How many periods the run stepped through; omitted when unknown.</summary>
		public int? Periods { get; set; }

		/// <summary>The snapshot count; omitted when unknown.</summary>
		public int? Snapshots { get; set; }

		/// <summary>
		/// Reads <see cref="InvokedByVariable"/> from the environment, sanitized
		/// the same way as <see cref="InvokedBy"/>. Null when it's unset.
		/// </summary>
		public static string InvokedByFromEnvironment()
		{
			return Sanitize(Environment.GetEnvironmentVariable(InvokedByVariable));
		}

		public void Write(Serilog.ILogger logger)
		{
			if (logger == null)
				throw new ArgumentNullException(nameof(logger));

			// These four properties are always written; a zero count is still reported.
			var properties = new List<(string Name, object Value)>
			{
				("appVersion", this.appVersion),
				("projects", this.Projects),
				("activities", this.Activities),
				("relationships", this.Relationships),
			};
			// Optional properties go on only when set, so an unset nullable never shows up as a
			// null property.
			Add("invokedBy", this.invokedBy);
			Add("exportMs", this.ExportMs);
			Add("xerFiles", this.XerFiles);
			Add("periods", this.Periods);
			Add("snapshots", this.Snapshots);

			void Add(string name, object value)
			{
				if (value != null)
					properties.Add((name, value));
			}

			// The enricher adds properties only if absent, so the message template's own
			// properties win over any list entry with the same name.
			logger
				.ForContext(new PropertiesEnricher(properties))
				.Information("{product} {analysis} ran from {runSource}: {outcome} in {durationMs} ms",
					this.product.ToString(), this.analysis, RunSourceName(this.runSource),
					this.outcome, this.durationMs);
		}

		private static string RunSourceName(RunSource runSource)
		{
			switch (runSource)
			{
				case RunSource.Desktop:
					return "desktop";
				case RunSource.CommandLine:
					return "command-line";
				default:
					// A RunSource value without a name here throws, which makes Write fail for
					// that run rather than log an unnamed source.
					throw new ArgumentOutOfRangeException(nameof(runSource));
			}
		}

		/// <summary>
		/// Allows ASCII alphanumerics plus ".", "_", and "-" (so a Windows
		/// executable name like "Cache_svc.exe" passes as-is); a value that
		/// is too long or holds anything else is replaced with a fixed
		/// "other" rather than passing through.
		/// </summary>
		private static string Sanitize(string value)
		{
			// Null and empty both map to null, so an unset and an empty environment variable read
			// the same.
			if (string.IsNullOrEmpty(value))
				return null;
			if (value.Length > InvokedByMaxLength)
				return OtherInvokedBy;

			// Only ASCII is allowed: letters outside A-Z and a-z, even ones char.IsLetter accepts,
			// turn the whole value into "other".
			foreach (var c in value)
			{
				var allowed =
					(c >= 'A' && c <= 'Z') ||
					(c >= 'a' && c <= 'z') ||
					(c >= '0' && c <= '9') ||
					c == '.' || c == '_' || c == '-';
				if (!allowed)
					return OtherInvokedBy;
			}
			return value;
		}

		/// <summary>
		/// Sets the given properties on every event it sees.
		/// </summary>
		private sealed class PropertiesEnricher : Serilog.Core.ILogEventEnricher
		{
			private readonly System.Collections.Generic.IReadOnlyList<(string Name, object Value)> properties;

			public PropertiesEnricher(System.Collections.Generic.IReadOnlyList<(string Name, object Value)> properties)
			{
				this.properties = properties;
			}

			public void Enrich(Serilog.Events.LogEvent logEvent, Serilog.Core.ILogEventPropertyFactory propertyFactory)
			{
				foreach (var property in this.properties)
				{
					// The third argument false stores each value as a scalar and doesn't
					// destructure it.
					logEvent.AddPropertyIfAbsent(
						propertyFactory.CreateProperty(property.Name, property.Value, false));
				}
			}
		}
	}
}
