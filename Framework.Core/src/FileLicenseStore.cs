namespace Framework.Core
{
	using System;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// A <see cref="KeyLibrary.New.ILicenseStore"/> over a plain local key
	/// file. Writes go to a sibling temp file that is then swapped in, and a
	/// sibling ".lock" file guards renewal between processes.
	/// </summary>
	public sealed class FileLicenseStore : KeyLibrary.New.ILicenseStore
	{
		/// <summary>
		/// Shared by read retries and swap retries: 20 attempts 25 ms apart wait about 475 ms in
		/// all.
		/// </summary>
		private const int Attempts = 20;
		private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(25);
		private static readonly TimeSpan LockRetryDelay = TimeSpan.FromMilliseconds(50);

		private readonly string licenseFilePath;
		private readonly string lockFilePath;
		private readonly Serilog.ILogger logger;

		public FileLicenseStore(string licenseFilePath, Serilog.ILogger logger = null)
		{
			if (string.IsNullOrWhiteSpace(licenseFilePath))
				throw new ArgumentException("null or whitespace", nameof(licenseFilePath));

			this.licenseFilePath = licenseFilePath;
			// For "key.lic" the lock file is "key.lic.lock", in the same folder, so both processes
			// derive the same lock path.
			this.lockFilePath = licenseFilePath + ".lock";
			this.logger = logger;
		}

		private Serilog.ILogger Logger => this.logger ?? Serilog.Log.Logger;

		public KeyLibrary.New.ReadLicenseFileResult ReadLicenseFile()
		{
			Exception lastError = null;

			for (var attempt = 0; attempt < Attempts; ++attempt)
			{
				if (attempt > 0)
					System.Threading.Thread.Sleep(RetryDelay);

				if (!File.Exists(this.licenseFilePath))
				{
					// A write in progress can leave a brief gap before the new
					// file is swapped in, so check once more rather than
					// treating the gap as final.
					if (WriteInProgress() || File.Exists(this.licenseFilePath))
						continue;
					// Missing and no temp file present after a second check: this is reported as
					// no file at all, not as an error.
					return new KeyLibrary.New.ReadLicenseFileResult(fileExists: false, null, null);
				}

				try
				{
					var contents = File.ReadAllText(this.licenseFilePath);
					return new KeyLibrary.New.ReadLicenseFileResult(fileExists: true, null, contents);
				}
				catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
				{
					lastError = exception;
				}
				catch (Exception exception)
				{
					return new KeyLibrary.New.ReadLicenseFileResult(fileExists: true, exception, null);
				}
			}

			// Still failing after the last attempt - report the last read error.
			if (!File.Exists(this.licenseFilePath))
				return new KeyLibrary.New.ReadLicenseFileResult(fileExists: false, null, null);
			return new KeyLibrary.New.ReadLicenseFileResult(fileExists: true, lastError, null);
		}

		public bool WriteLicenseFile(string contents)
		{
			var directory = Path.GetDirectoryName(Path.GetFullPath(this.licenseFilePath));
			// A GUID in the temp name lets writers in different processes never clash, and its
			// ".tmp" suffix matches the pattern WriteInProgress searches for.
			var tempName = Path.GetFileName(this.licenseFilePath)
				+ "." + Guid.NewGuid().ToString("N") + ".tmp";
			var template = Path.Combine(directory, tempName);

			try
			{
				Directory.CreateDirectory(directory);
				File.WriteAllText(template, contents);
				SwapIn(template);
				return true;
			}
			catch (Exception exception)
			{
				Logger.Error("couldn't write license file {file}: {errorType} (HResult {hresult})",
					Path.GetFileName(this.licenseFilePath), exception.GetType().Name, exception.HResult);
				return false;
			}
			finally
			{
				// Runs after a successful swap too; by then the temp name is gone and the delete
				// has nothing to remove.
				TryDelete(template);
			}
		}

		private bool WriteInProgress()
		{
			try
			{
				var directory = Path.GetDirectoryName(Path.GetFullPath(this.licenseFilePath));
				// Any leftover "<name>.*.tmp" counts as a write in progress, including one an
				// earlier crashed writer left behind.
				return Directory.Exists(directory) && Directory.EnumerateFiles(directory,
					Path.GetFileName(this.licenseFilePath) + ".*.tmp").Any();
			}
			catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
			{
				return false;
			}
		}

		private void SwapIn(string template)
		{
			// A process holding the file open can make the replace fail
			// briefly, so retry a bounded number of times.
			for (var attempt = 0; ; ++attempt)
			{
				try
				{
					// File.Replace needs an existing destination, so the first write goes through
					// Move.
					if (File.Exists(this.licenseFilePath))
					{
						File.Replace(template, this.licenseFilePath, destinationBackupFileName: null);
						return;
					}

					File.Move(template, this.licenseFilePath);
					return;
				}
				catch (Exception exception) when ((exception is IOException or UnauthorizedAccessException)
					&& attempt + 1 < Attempts)
				{
					System.Threading.Thread.Sleep(RetryDelay);
				}
			}
		}

		/// <summary>
		/// Returns the open lock stream, which the caller must dispose to release the lock, or null
		/// when renewal should be skipped.
		/// </summary>
		public IDisposable TryLockForRenewal(TimeSpan timeout)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			Exception lastError = null;

			try
			{
				// The parent is the same folder the license file itself lives
				// in; done up front so every retry below is about the lock file
				// specifically.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.lockFilePath)));
			}
			catch (Exception exception)
			{
				Logger.Warning("couldn't create the folder for the license renewal lock {file}: {errorType} (HResult {hresult})",
					Path.GetFileName(this.lockFilePath), exception.GetType().Name, exception.HResult);
				return null;
			}

			// Retries every 50 ms until the timeout; the lock is tried at least once even when
			// timeout is zero.
			for (;;)
			{
				try
				{
					// FileShare.None: whoever holds this is the only reader,
					// writer, or deleter of the lock file.
					return new FileStream(this.lockFilePath, FileMode.OpenOrCreate,
						FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException exception) when (IsHeldElsewhere(exception))
				{
					lastError = exception;
				}
				catch (Exception exception)
				{
					// Not a transient "the other process still has it open" -
					// no retry would ever get this lock, so don't renew.
					Logger.Warning("couldn't create the license renewal lock {file}: {errorType} (HResult {hresult}); renewing without it is not safe, so not renewing",
						Path.GetFileName(this.lockFilePath), exception.GetType().Name, exception.HResult);
					return null;
				}

				if (watch.Elapsed >= timeout)
				{
					// Skip this run's renewal rather than renewing unlocked.
					Logger.Warning("the license renewal lock {file} was still held by another process after {timeout}: {errorType} (HResult {hresult})",
						Path.GetFileName(this.lockFilePath), timeout,
						lastError?.GetType().Name, lastError?.HResult);
					return null;
				}
				System.Threading.Thread.Sleep(LockRetryDelay);
			}
		}

		/// <summary>
		/// Any other IOException, a sharing violation for example, is taken as another process
		/// holding the lock and retried.
		/// </summary>
		private static bool IsHeldElsewhere(IOException exception)
		{
			// These are about a path not existing, not about another process
			// holding a lock on one that does, so retrying them is pointless.
			return exception is not DirectoryNotFoundException
				and not FileNotFoundException
				and not PathTooLongException
				and not DriveNotFoundException;
		}

		private static void TryDelete(string path)
		{
			try
			{
				File.Delete(path);
			}
			catch (IOException)
			{
				// Best effort.
			}
			catch (UnauthorizedAccessException)
			{
				// Best effort.
			}
		}
	}
}
