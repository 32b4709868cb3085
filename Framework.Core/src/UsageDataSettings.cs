using System;
using System.IO;
using System.Threading;

namespace Framework.Core;

/// <summary>
/// The opt-in inputs to usage-data tracking: the "t" switch file, plus the dev name read from the dev file.
/// </summary>
public sealed class UsageDataSettings
{
	/// <summary>How many times a missing-looking "t" file is re-read before it is believed missing.</summary>
	private const int SwitchReadAttempts = 10;
	private static readonly TimeSpan SwitchReadRetryDelay = TimeSpan.FromMilliseconds( 20 );

	private UsageDataSettings( bool telemetryEnabled, string devName, bool transmit )
	{
		TelemetryEnabled = telemetryEnabled;
		DevName = devName;
		Transmit = transmit;
	}

	public bool TelemetryEnabled
	{
		get;
	}

	public string DevName
	{
		get;
	}

	public bool Transmit
	{
		get;
	}

	/// <summary>
	/// Reads the switch state, creating the switch (switched on) when it is missing.
	/// </summary>
	public static UsageDataSettings Load( BelrovelFolders folders )
	{
		if ( folders == null )
			throw new ArgumentNullException( nameof( folders ) );

		// Stays false if reading or creating the switch throws, so any failure leaves telemetry
		// off.
		bool trialStatus = false;

		try
		{
			if ( File.Exists( folders.TelemetrySwitchPath ) )
			{
				// Only content exactly "t" means on; an empty file or any other text means off.
				trialStatus = ReadSwitch( folders.TelemetrySwitchPath ) == "t";
			}
			else
			{
				trialStatus = true;
				// Can still yield false if another process created a switch that is off.
				trialStatus = CreateSwitch( folders );
			}
		}
		catch
		{
		}

		string devName = null;

		try
		{
			if ( File.Exists( folders.DevFilePath ) )
			{
				devName = File.ReadAllText( folders.DevFilePath );
			}
		}
		catch
		{
		}

		// An empty dev file is logged as "[default]" and stops transmission; a missing file leaves
		// devName null, which still allows it.
		string devNameRead = devName == "" ? "[default]" : devName;
		return new UsageDataSettings( trialStatus, devNameRead, trialStatus && devName != "" );
	}

	private static string ReadSwitch( string path )
	{
		int attempt = 1;

		// A writer holds this file only briefly, so a locked or empty "t" is re-read a few times
		// before its content is believed.
		for ( ; ; )
		{
			try
			{
				string content = File.ReadAllText( path );

				// Non-empty content is returned at once; empty content is believed only on the
				// last attempt, about 180 ms in.
				if ( content.Length > 0 || attempt == SwitchReadAttempts )
					return content;
			}
			catch ( Exception ex ) when ( ( ex is IOException || ex is UnauthorizedAccessException ) && attempt < SwitchReadAttempts )
			{
			}

			// Ten attempts at 20 ms each; an IOException on the final attempt is not caught and
			// escapes.
			Thread.Sleep( SwitchReadRetryDelay );
			attempt++;
		}
	}

	private static bool CreateSwitch( BelrovelFolders folders )
	{
		Directory.CreateDirectory( folders.AppDirectory );

		// Created through temp+Move rather than as an empty file, so readers never observe an
		// empty "t" — an empty "t" means the switch is off.
		string temp = Path.Combine(
			folders.AppDirectory,
			"t." + Guid.NewGuid().ToString( "N" ) + ".tmp" );
		try
		{
			File.WriteAllText( temp, "t" );
			// Move does not overwrite, so a switch another process already created is kept.
			File.Move( temp, folders.TelemetrySwitchPath );
			return true;
		}
		catch ( IOException ) when ( File.Exists( folders.TelemetrySwitchPath ) )
		{
			// Another process won the race; its value is read instead of assuming the switch is
			// on.
			return ReadSwitch( folders.TelemetrySwitchPath ) == "t";
		}
		finally
		{
			try
			{
				File.Delete( temp );
			}
			catch ( Exception ex ) when ( ex is IOException || ex is UnauthorizedAccessException )
			{
			}
		}
	}
}
