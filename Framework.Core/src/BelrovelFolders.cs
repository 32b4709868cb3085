using System;
using System.IO;

namespace Framework.Core;

/// <summary>
/// The directory levels of the per-user layout:
///     %APPDATA%\Belrovel Software\          &lt;- shared workspace
///     %APPDATA%\Belrovel Software\&lt;App&gt;\     &lt;- per-app
///     %APPDATA%\Belrovel Software\&lt;App&gt;\logs\
/// The license file and the daily-telemetry switch are filenames in the per-app level itself
/// (l, t), which is why there is deliberately no Licenses directory in it.
/// </summary>
public sealed class BelrovelFolders
{
	/// <param name="belrovelDirectory">The shared workspace — where the machine marker and the dev file live.</param>
	/// <param name="applicationName">The per-app directory name.</param>
	public BelrovelFolders( string belrovelDirectory, string applicationName )
	{
		// Whitespace-only names are rejected because Path.Combine would accept them and build a
		// path to a blank-named folder.
		if ( string.IsNullOrWhiteSpace( belrovelDirectory ) )
			throw new ArgumentException( "null or whitespace", nameof( belrovelDirectory ) );

		if ( string.IsNullOrWhiteSpace( applicationName ) )
			throw new ArgumentException( "null or whitespace", nameof( applicationName ) );

		BelrovelDirectory = belrovelDirectory;
		AppDirectory = Path.Combine( belrovelDirectory, applicationName );
		LogDirectory = Path.Combine( AppDirectory, "logs" );
		LicenseFilePath = Path.Combine( AppDirectory, "l" );
		TelemetrySwitchPath = Path.Combine( AppDirectory, "t" );
		// The marker sits in the shared workspace, not under AppDirectory, so every app of this
		// user sees the same id.
		MachineIdPath = Path.Combine( belrovelDirectory, "m" );
		DevFilePath = Path.Combine( belrovelDirectory, "dev" );
	}

	/// <summary>
	/// The current Windows user's workspace under %APPDATA%.
	/// </summary>
	public static BelrovelFolders ForCurrentUser( string applicationName )
	{
		string appData = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
		// The folder name built here is the one every path above is derived from. For example,
		// applicationName "X" gives the license file appData\Belrovel Software\X\l.
		return new BelrovelFolders( Path.Combine( appData, "Belrovel Software" ), applicationName );
	}

	/// <summary>%APPDATA%\Belrovel Software</summary>
	public string BelrovelDirectory
	{
		get;
	}

	/// <summary>%APPDATA%\Belrovel Software\&lt;App&gt; — holds the license file l.</summary>
	public string AppDirectory
	{
		get;
	}

	/// <summary>%APPDATA%\Belrovel Software\&lt;App&gt;\logs</summary>
	public string LogDirectory
	{
		get;
	}

	/// <summary>The license file (l).</summary>
	public string LicenseFilePath
	{
		get;
	}

	/// <summary>The daily-telemetry opt-in switch (t).</summary>
	public string TelemetrySwitchPath
	{
		get;
	}

	/// <summary>The per-user machine marker (m).</summary>
	public string MachineIdPath
	{
		get;
	}

	/// <summary>
	/// The dev-name file in the shared workspace.
	/// </summary>
	public string DevFilePath
	{
		get;
	}

	/// <summary>
	/// Creates the whole tree. The machine marker is created separately by
	/// <see cref="MachineIdentity.LoadOrCreate"/>.
	/// </summary>
	public void EnsureCreated()
	{
		// Directory.CreateDirectory does nothing for a folder that already exists, so repeat calls
		// are harmless. The parent must exist before AppDirectory and LogDirectory.
		Directory.CreateDirectory( BelrovelDirectory );
		Directory.CreateDirectory( AppDirectory );
		Directory.CreateDirectory( LogDirectory );
	}
}
