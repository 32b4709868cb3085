using System;
using System.IO;
using System.Threading;

namespace Framework.Core;

/// <summary>
/// The per-user stable machine id: one Guid, generated once and reused after that.
/// It is stored in the shared workspace rather than in the per-app directory, so an upgrade keeps it.
/// </summary>
public static class MachineIdentity
{
	private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds( 10 );
	private const int MaxAttempts = 20;

	/// <summary>
	/// Returns the stored id when the marker parses; otherwise mints one under a cross-process
	/// lock. Throws IOException if the lock cannot be taken within LockTimeout or no attempt
	/// succeeds.
	/// </summary>
	public static Guid LoadOrCreate( BelrovelFolders folders )
	{
		if ( folders == null )
			throw new ArgumentNullException( nameof( folders ) );

		string path = folders.MachineIdPath;
		// The temp file and the lock file both live in this directory, so it must exist before
		// either is created.
		Directory.CreateDirectory( folders.BelrovelDirectory );

		if ( TryRead( path, out var existing ) )
			return existing;

		// One deadline for the whole wait; AcquireLock rethrows its last IOException or
		// UnauthorizedAccessException once it passes.
		var deadline = DateTime.UtcNow + LockTimeout;
		using ( AcquireLock( path + ".lock", deadline ) )
		{
			// Several first launches may reach this point together. The lock lets exactly one mint,
			// but only if every contender re-checks the file under the lock — the check above ran
			// before the lock was held, so without this each would mint its own Guid.
			for ( int attempt = 0; attempt < MaxAttempts; attempt++ )
			{
				if ( TryRead( path, out existing ) )
					return existing;

				// An unparseable file cannot be our marker mid-write (that goes through temp+Move),
				// so it is garbage and can be replaced.
				TryDelete( path );

				var minted = Guid.NewGuid();
				// A unique temp name per attempt, so two writers never share a temp file.
				string temp = Path.Combine(
					folders.BelrovelDirectory,
					"m." + Guid.NewGuid().ToString( "N" ) + ".tmp" );
				try
				{
					File.WriteAllText( temp, minted.ToString() );
					// Move fails if the marker already exists, so a Guid written by someone else
					// is never overwritten.
					File.Move( temp, path );
					return minted;
				}
				catch ( IOException ) when ( File.Exists( path ) )
				{
					// Another writer got there first; re-check the marker on the next attempt.
					continue;
				}
				finally
				{
					// Runs on every exit path; after a successful Move the temp file is already
					// gone and the delete does nothing.
					TryDelete( temp );
				}
			}
		}

		// Reached only after MaxAttempts rounds that each hit an IOException while a marker
		// existed but could not be parsed.
		throw new IOException( "Could not read or create the machine ID at " + path );
	}

	/// <summary>
	/// A marker that is missing or cannot be parsed is treated as not yet assigned.
	/// </summary>
	private static bool TryRead( string path, out Guid id )
	{
		// Retried because another writer can hold the marker for a moment, e.g. mid Move-replace.
		for ( int attempt = 1; ; attempt++ )
		{
			// An IOException or UnauthorizedAccessException on the last attempt is not caught and
			// escapes to the caller.
			try
			{
				return Guid.TryParse( File.ReadAllText( path ), out id );
			}
			catch ( FileNotFoundException )
			{
				id = Guid.Empty;
				return false;
			}
			catch ( DirectoryNotFoundException )
			{
				id = Guid.Empty;
				return false;
			}
			catch ( Exception ex ) when ( ( ex is IOException || ex is UnauthorizedAccessException ) && attempt < MaxAttempts )
			{
				Thread.Sleep( 10 );
			}
		}
	}

	/// <summary>
	/// FileShare.None makes the open itself the lock; the returned stream must be disposed to
	/// release it. The lock file is left on disk.
	/// </summary>
	private static FileStream AcquireLock( string lockPath, DateTime deadline )
	{
		for ( ; ; )
		{
			try
			{
				return new FileStream( lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None );
			}
			catch ( Exception ex ) when ( ( ex is IOException || ex is UnauthorizedAccessException ) && DateTime.UtcNow < deadline )
			{
				Thread.Sleep( 10 );
			}
		}
	}

	private static void TryDelete( string path )
	{
		try
		{
			File.Delete( path );
		}
		catch ( IOException )
		{
		}
		catch ( UnauthorizedAccessException )
		{
		}
	}
}
