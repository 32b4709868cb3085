using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Serilog;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Compact;
using Serilog.Sinks.File;
using Serilog.Sinks.SystemConsole.Themes;
using RollingInterval = Serilog.RollingInterval;

namespace Logging;

public class LogSystem
{
	const RollingInterval LogFileRollingInterval = RollingInterval.Hour;
	const long LogFileMaxBytesUncompressed = 5L << 20;

	const int BacklogSegmentMaxItems = 500;

	const int BacklogChunkMaxItems = 50;
	const long BacklogChunkMaxBytes = 6L << 20;

	const int StaleFileCheckIntervalMs = 10_000;

	static readonly TimeSpan MaxRetryAfter = TimeSpan.FromHours(1);

	const string SessionLockFileName = "session.lock";
	const string TempFileName = "temp";

	// both must be unique, must not be prefixes of one another and together with fileNameFieldSep not be substrings of the other
	const char   fileNameFieldSep = '_';
	const string fileNameFieldSepStr = "_";

	readonly string  logDir;
	readonly string  pendingTransmissionDir;
	readonly string  archiveDir;
	readonly string  rejectedDir;
	readonly string  sessionDir;
	readonly Guid    sessionId;
	readonly FileStream  sessionLock;
	readonly string  sessionIdStr;

	readonly string  machineId;
	readonly string  productId;
	readonly bool    transmit;
	readonly Uri     submitLogsEndpoint;

	readonly char[] invalidFileNameChars;
	readonly object syncRoot;
	readonly Channel<string> newLogsChannel;
	      bool               newLogsChannelIsOpen;
	string currentLicenseKey;
	string currentActivationId;

	readonly FileSinkFacade fileSinkFacade;

	readonly ILogger logger;

	readonly CancellationTokenSource transmissionCts;
	readonly Task                    transmission;

	bool isStopped;
	bool isTransmissionEnded;

	readonly object transmissionSyncRoot;
	      bool      lastApiCallSucceeded;

	readonly object         statsSyncRoot;
	      int               initialTransmissionMs;
	      int               numLogTransmissions;
	      int               totalTransmissionMs;
	      int               maxTransmissionMs;

	readonly Dictionary<string, DateTime>  activeSessionFiles;
	readonly CancellationTokenSource       staleFileFlushingCts;
	readonly Task                          staleFileFlushing;

	readonly HashSet<string> unarchivableLogs = new(StringComparer.OrdinalIgnoreCase);

	readonly TimeSpan[] conservativeBackoffCurve =
	[
		TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60),
		TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(30),
		TimeSpan.FromHours(1), TimeSpan.FromHours(4),
	];
	readonly Random retryJitter = new();
	readonly TimeSpan[] standardBackoffCurve =
	[
		TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(400), TimeSpan.FromMilliseconds(800),
		TimeSpan.FromSeconds(1.6), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60),
		TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(30),
		TimeSpan.FromHours(1), TimeSpan.FromHours(4),
	];


	public LogSystem(string logDirectory, string licenseKey, string activationId, string machineId, string productId, bool transmit, string? devName, Uri submitLogsEndpoint, bool writeToConsole)
	{
		if (logDirectory == null)     throw new ArgumentNullException("logDirectory");
		if (submitLogsEndpoint == null) throw new ArgumentNullException("submitLogsEndpoint");
		if (string.IsNullOrEmpty(machineId))     throw new ArgumentException("cannot be null or empty", "machineId");
		if (string.IsNullOrEmpty(productId))     throw new ArgumentException("cannot be null or empty", "productId");
		if (productId.Length != 3)               throw new ArgumentException("must have length 3",      "productId");
		if (!Directory.Exists(logDirectory))     throw new ArgumentException("not a valid directory",   "logDirectory");

		// test write access
		string testDir     = Path.Combine(logDirectory, "test" + Guid.NewGuid());
		string pendingDir  = Path.Combine(logDirectory, "pending");
		string archiveDir  = Path.Combine(logDirectory, "archive");
		var sessionId      = Guid.NewGuid();
		string sessionIdStr= sessionId.ToString();
		string sessionDir  = Path.Combine(logDirectory, sessionIdStr);
		try
		{
			Directory.CreateDirectory(testDir);
			// The test directory is deleted right away so it does not stay behind with permissions
			// from this probe.
			Directory.Delete(testDir); // we don't want to leave behind the test dir that was created through a CreateDirectory with potentially the wrong permissions

			if (!Directory.Exists(pendingDir)) Directory.CreateDirectory(pendingDir);
			if (!Directory.Exists(archiveDir)) Directory.CreateDirectory(archiveDir);

			for (int i = 0;; ++i)
			{
				Directory.CreateDirectory(sessionDir); // throws if any parent doesn't exist
				try
				{
					// CreateNew with FileShare.None marks this session as live; other instances
					// detect abandoned sessions by opening this file exclusively.
					sessionLock = new FileStream(Path.Combine(sessionDir, SessionLockFileName), FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
					break;
				}
				catch (DirectoryNotFoundException) when (i == 0) // in case the session dir was deleted in the meantime, we'll retry at most once, ignoring a full disk or other error conditions
				{
					// we could just use a while loop without the iterator variable but this is easier to read
				}
			}
		}
		catch (Exception ex)
		{
			throw new ArgumentException("directory cannot be written to", "logDirectory", ex);
		}

		this.logDir                = logDirectory;
		this.pendingTransmissionDir= pendingDir;
		this.archiveDir            = archiveDir;
		this.rejectedDir           = Path.Combine(logDirectory, "rejected");
		this.sessionDir            = sessionDir;
		this.sessionId             = sessionId;
		this.sessionIdStr          = sessionIdStr;
		this.machineId             = machineId;
		this.productId             = productId;
		this.transmit              = transmit;
		this.submitLogsEndpoint    = submitLogsEndpoint;
		this.currentLicenseKey     = licenseKey;
		this.currentActivationId   = activationId;

		this.invalidFileNameChars  = Path.GetInvalidFileNameChars();
		this.syncRoot              = new();
		// Single reader and single writer hold because only processLogFile writes, serialised by
		// the sink's flush callbacks, and only transmitLogs reads.
		this.newLogsChannel        = Channel.CreateUnbounded<string>(new UnboundedChannelOptions{SingleReader=true, SingleWriter=true, AllowSynchronousContinuations=false});
		this.newLogsChannelIsOpen  = transmit;
		int lastFileNumber         = -1;
		var lifecycleHooks         = new Hooks(
			produceTargetFileName: ()=>
			{
				// Numbers start at 0 and go up per file opened in this session; they combine with
				// the session ID to keep file names unique.
				lock (syncRoot) return encodeFileName(currentLicenseKey, currentActivationId, sessionIdStr, (++lastFileNumber).ToString());
			},
			onFileDeleting: path=>
			{
				processLogFile(path, true);
			}
		);
		// With a retained count of 1, Serilog deletes each rolled file, and the OnFileDeleting
		// hook compresses it into pending or archive first.
		this.fileSinkFacade        = new(new CompactJsonFormatter(), Path.Combine(sessionDir, "log"), LogEventLevel.Debug, LogFileMaxBytesUncompressed, minimumLevel: null, shared: false, bufferingEnabled: false, flushToDiskInterval: null, LogFileRollingInterval, rollOnFileSizeLimit: true, retainedFileCountLimit: 1, encoding: null, hooks: lifecycleHooks);

		// create logger
		var config = devName == null ? new LoggerConfiguration() : new LoggerConfiguration().Enrich.WithProperty("dev", devName);
		config = config.MinimumLevel.Verbose();
		if (writeToConsole)
			config = config.WriteTo.Console(restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}", theme: AnsiConsoleTheme.Code);
		this.logger = config.WriteTo.Sink(fileSinkFacade).CreateLogger();

		// start async tasks
		this.activeSessionFiles      = new();
		this.staleFileFlushingCts    = new();
		this.staleFileFlushing       = flushStaleLogFiles(staleFileFlushingCts.Token);
		// -
		this.statsSyncRoot           = new();
		this.initialTransmissionMs   = -1;
		this.numLogTransmissions     = 0;
		this.totalTransmissionMs     = 0;
		this.maxTransmissionMs       = 0;
		this.transmissionSyncRoot    = new();
		this.isTransmissionEnded     = !transmit;
		this.transmissionCts         = new();
		this.transmission            = transmit ? transmitLogs(newLogsChannel.Reader, transmissionCts.Token) : Task.CompletedTask;

		// Runs last, once every field is set, since abandoned-session processing calls
		// processLogFile.
		cleanUpFiles();
	}

	public ILogger Logger => logger;
	public Guid SessionId => sessionId;

	public void ChangeIdentity(string licenseKey, string activationId)
	{
		lock (syncRoot)
		{
			// if we flush after being stopped, we'll hang forever
			if (isStopped)
				throw new InvalidOperationException("log system has been stopped");
		}

		// The identity switch happens inside the flush, so files written under the old IDs are
		// processed before new names pick up the new IDs.
		fileSinkFacade.Flush(()=>
		{
			processAllSessionLogs(sessionDir);

			// update user IDs
			lock (syncRoot)
			{
				currentLicenseKey   = licenseKey;
				currentActivationId = activationId;
			}
		}, long.MaxValue);
	}

	public void Flush()
	{
		lock (syncRoot)
		{
			// if we flush after being stopped, we'll hang forever
			if (isStopped)
				return;
		}

		fileSinkFacade.Flush(()=>processAllSessionLogs(sessionDir), long.MaxValue);
	}

	public void EndTransmission()
	{
		lock (syncRoot)
		{
			// if we were stopped already or ending transmission doesn't change anything since it is already ended, nothing to do
			if (isStopped || isTransmissionEnded)
				return;
			isTransmissionEnded = true;
		}

		// archive all our remaining log files
		fileSinkFacade.Flush(()=>
		{
			processAllSessionLogs(sessionDir);
			lock (newLogsChannel)
				newLogsChannelIsOpen = false;
		}, long.MaxValue);

		// wait until transmission has run out of logs or until it gets cancelled
		transmission.ContinueWith(t=> _=t.IsFaulted);
		// Completing the channel lets the transmit loop end once the backlog and queued logs are
		// drained.
		newLogsChannel.Writer.TryComplete();

		// cancel in a little while in case there are many logs that need flushing
		Task.Delay(StaleFileCheckIntervalMs)
			.ContinueWith(_=>transmissionCts.Cancel());
	}

	// We use isStopped to allow Stop to potentially get called multiple times.  It is also exposed through the API.
	public async Task StopAndFlush(CancellationToken token)
	{
		lock (syncRoot)
		{
			if (isStopped)
				return;
			isStopped = true;
		}

		// great, now wait until our tasks are finished
		(logger as IDisposable)?.Dispose();
		// the following cancellation can cancel the staleFileFlushing task and cause the flushing of all file wrtiers
		staleFileFlushingCts.Cancel();
		try
		{
			await staleFileFlushing.ConfigureAwait(false);
		}
		catch (OperationCanceledException) {}
		catch {}
		try
		{
			processAllSessionLogs(sessionDir);
		}
		finally
		{
			// The lock is released only after processing, so no other instance treats this
			// directory as abandoned while it is being handled.
			sessionLock.Dispose();
		}
		try
		{
			Directory.Delete(sessionDir, recursive: true);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// can be ignored, this just leaves the directory behind
		}

		// Our transmission task could have reached its max retry count while there
		// are more logs to transmit.
		// We want to cancel the transmission in that case.
		bool lastApiCallSucceeded;
		lock (transmissionSyncRoot)
		{
			lastApiCallSucceeded = this.lastApiCallSucceeded;
		}
		newLogsChannel.Writer.TryComplete();
		IDisposable? tokenRegistration = null;
		if (!lastApiCallSucceeded)
		{
			// We don't wait for flushing, or for the transmission task to finish on its own in that case.
			transmissionCts.Cancel();
		}
		else
		{
			// We wait in the background until transmission task has run out of logs or until it gets cancelled.
			tokenRegistration = token.Register(()=>transmissionCts.Cancel());
		}
		try
		{
			await transmission.ConfigureAwait(false);
		}
		catch (OperationCanceledException) {}
		catch { /* ignored */ }
		tokenRegistration?.Dispose();
	}

	public (int initialTransmissionMs, int numLogFileTransmissions, int avgLogFileTransmissionMs, int maxLogFileTransmissionMs) TransmissionStats
	{
		get
		{
			lock (statsSyncRoot)
			{
				// Average rounds toward zero, e.g. total 1000 ms over 3 transfers gives 333.
				int avgLogFileTransmissionMs = numLogTransmissions==0 ? 0 : (int)((double)totalTransmissionMs/numLogTransmissions);
				return (initialTransmissionMs, numLogTransmissions, avgLogFileTransmissionMs, maxTransmissionMs);
			}
		}
	}


	void processLogFile(string sourcePath, bool leaveSourceFile)
	{
		string encodedFileName;
		using (var reader = new StreamReader(sourcePath))
			encodedFileName = reader.ReadLine()!;
		// The first line is the encoded target name written by Hooks.OnFileOpened; without it the
		// file is left as it is and not transmitted.
		if (string.IsNullOrWhiteSpace(encodedFileName) || encodedFileName.IndexOfAny(invalidFileNameChars)>=0)
		{
			SelfLog.WriteLine("File '{0}' had no valid header on deletion", sourcePath);
			return;
		}

		string destinationPath = transmit ? Path.Combine(pendingTransmissionDir, encodedFileName) : Path.Combine(archiveDir, encodedFileName);

		// Apparently OnFileDeleting is also called for files Serilog deletes itself,
		// in which case our file would have already been archived.
		if (File.Exists(destinationPath))
		{
			if (!leaveSourceFile)
				File.Delete(sourcePath);
			return;
		}

		// NB: at least on NTFS the operations in this method are crash safe

		// compress to temp file
		string destTempPath = Path.Combine(Path.GetDirectoryName(sourcePath) ?? throw new("impossible"), TempFileName);
		using (var sourceFile = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
		using (var destFile = new FileStream(destTempPath, FileMode.Create, FileAccess.Write, FileShare.None))
		using (var compressor = new System.IO.Compression.GZipStream(destFile, System.IO.Compression.CompressionLevel.Optimal))
			sourceFile.CopyTo(compressor);

		// move to final file
		File.Move(destTempPath, destinationPath);

		// add log to channel for transmission
		if (transmit)
		{
			bool newLogsChannelStillOpen;
			lock (newLogsChannel)
				newLogsChannelStillOpen = newLogsChannelIsOpen;
			// Once EndTransmission closes the channel, newly compressed files stay in the pending
			// directory and are picked up as backlog by a later session.
			if (newLogsChannelStillOpen && !newLogsChannel.Writer.TryWrite(destinationPath)) // transmission runs until newLogsChannel is closed and transmits all written values, specifically the channel currently always is unbounded and hence this cannot fail
				throw new("impossible");
		}

		// cleanup
		if (!leaveSourceFile)
			File.Delete(sourcePath);
	}

	void processAllSessionLogs(string sourceDir)
	{
		foreach (var path in Directory.GetFiles(sourceDir))
			if (isLogFileName(Path.GetFileName(path)))
				processLogFile(path, false);
	}

	static bool isLogFileName(string? fileName) => fileName!=null && fileName!=TempFileName && fileName!=SessionLockFileName;

	async Task flushStaleLogFiles(CancellationToken token)
	{
		while (true)
		{
			await Task.Delay(StaleFileCheckIntervalMs, token).ConfigureAwait(false);
			var checkTime = DateTime.Now;

			// NB: new session files can appear in this folder in between reading and deleting below
			var seenFileNames = new HashSet<string>();
			// 60.2 minutes just exceeds the hourly rolling interval, so a file counts as stale
			// only after the sink should have rolled it.
			var staleTime = TimeSpan.FromMinutes(60.2); // 1 hour and 12 sec - a bit longer than the rolling interval
			int numSeenFiles = 0;
			int numSeenStaleFiles = 0;
			foreach (var path in Directory.GetFiles(sessionDir))
			{
				string fileName = Path.GetFileName(path);
				if (isLogFileName(fileName))
				{
					seenFileNames.Add(fileName);
					++numSeenFiles;
					if (activeSessionFiles.TryGetValue(fileName, out var lastSeenTimestamp))
					{
						if (checkTime-lastSeenTimestamp>=staleTime)
							++numSeenStaleFiles;
					}
					else
						activeSessionFiles.Add(fileName, checkTime);
				}
			}

			// remove logs from active logs that no longer exist
			foreach (var fileName in activeSessionFiles.Keys.ToList())
				if (!seenFileNames.Contains(fileName))
					activeSessionFiles.Remove(fileName);

			// Files are flushed only when every log file is stale, which means the sink has
			// stopped writing at all.
			if (numSeenFiles>0 && numSeenStaleFiles==numSeenFiles) // implies at least one file
			{
				// OnFileDeleting being called upon deletion of all these files causes them to be transfered to the backlog.

				// remember the current event index and give the sink some time to roll over to a new file
				long currentEventIndex = fileSinkFacade.CurrentEventIndex;
				await Task.Delay(8000, token).ConfigureAwait(false);

				// if no new log file was created in the meantime, flush the stale files ourselves
				bool newFileCreated = Directory.GetFiles(sessionDir).Select(Path.GetFileName).Any(fileName => isLogFileName(fileName) && !seenFileNames.Contains(fileName!));
				if (!newFileCreated)
				{
					// Passing the remembered event index flushes only up to that point, so events
					// logged during the 8 s wait are not lost.
					fileSinkFacade.Flush(()=>processAllSessionLogs(sessionDir), currentEventIndex);
				}
			}
		}
	}


	void cleanUpFiles()
	{
		try
		{
			// for sessions other than our own, determine whether it quit without us noticing or we're still starting up - either way it is finished with its files, so let's process those
			foreach (var dir in Directory.GetDirectories(logDir))
			{
				if (Guid.TryParse(Path.GetFileName(dir), out var otherSessionId) && otherSessionId!=sessionId)
				{
					try
					{
						cleanUpAbandonedSession(dir);
					}
					catch (Exception ex)
					{
						SelfLog.WriteLine("Could not clean up session folder '{0}': {1}", dir, ex);
					}
				}
			}
		}
		catch (Exception ex)
		{
			SelfLog.WriteLine("Could not clean up session folders: {0}", ex);
		}
	}

	void cleanUpAbandonedSession(string dir)
	{
		string sessionLockPath = Path.Combine(dir, SessionLockFileName);
		if (File.Exists(sessionLockPath))
		{
			FileStream otherSessionLock;
			try
			{
				// try to acquire exclusive access to sessionLock file
				otherSessionLock = new FileStream(sessionLockPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (IOException)
			{
				// can't get exclusive access: presumably running instance or some exception occurred -> just ignore
				return;
			}

			using (otherSessionLock)
			{
				// we get here if we're allowed to access (we could open the file exclusively) and the process is gone without cleaning up after itself
				processAllSessionLogs(dir);
			}
		}
		else
		{
			// Without a session lock we only process and delete the directory if it has remaining log files and no session lock appeared in the meantime.
			bool anyLog = Directory.GetFiles(dir).Any(path => isLogFileName(Path.GetFileName(path)));
			// The lock check is repeated because a starting session may create its lock between
			// enumeration and processing.
			if (!anyLog || File.Exists(sessionLockPath))
				return;

			try
			{
				processAllSessionLogs(dir);
			}
			catch (IOException)
			{
				// can't get exclusive access: presumably running instance -> just ignore and leave the folder alone
				return;
			}
		}

		Directory.Delete(dir, recursive: true);
	}

	void moveToArchive(string pendingPath, string archivePath)
	{
		try
		{
			// This is the crash-safest way to do this.
			// File.Move only lets the user decide not to overwrite the target file or not.
			if (File.Exists(archivePath))
				File.Delete(pendingPath);
			else
				File.Move(pendingPath, archivePath);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException && (File.Exists(archivePath) || !File.Exists(pendingPath))) // can be ignored, this leaves previously moved over files behind if the application is restarted before all files were moved over
		{
			// The intention is achieved anyway.
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) // the destination is not writable - apparently the logs directory is not sufficient or corrupt
		{
			// This still counts as success for the transmission loop because the intention is still served.
			// The logs stay where they are and we don't try to upload them again.
			unarchivableLogs.Add(Path.GetFileName(pendingPath));
		}
	}


	// the transmit loop gets log files to send over and keeps sending until canceled
	async Task transmitLogs(ChannelReader<string> newLogs, CancellationToken token)
	{
		var logsToSend = new List<(string, string)>();
		using var client = new HttpClient();

		// initial keep alive
		int? keepAliveElapsedMs;
		try
		{
			keepAliveElapsedMs = await transmitWithRetryBackoffAsync(client, generateKeepAliveMsg, conservativeBackoffCurve, token).ConfigureAwait(false);
		}
		catch (SendRefusedException ex)
		{
			keepAliveElapsedMs = ex.ElapsedMs;
		}
		lock (statsSyncRoot)
			initialTransmissionMs = keepAliveElapsedMs.GetValueOrDefault();

		// loop until the procuder closes the channel because it wants to end
		while (!newLogs.Completion.IsCompleted)
		{
			// transmit the backlog until new logs are ready
			using (var backlogTransmissionCts = CancellationTokenSource.CreateLinkedTokenSource(token))
			{
				// A new log arriving cancels the backlog pass, so fresh logs get priority over old
				// ones; only the outer token's cancellation is rethrown below.
				var newLogReady = newLogs.WaitToReadAsync(token).AsTask().ContinueWith(_=>backlogTransmissionCts.Cancel());
				try
				{
					await transmitAllBacklogLogsAsync(client, backlogTransmissionCts.Token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					token.ThrowIfCancellationRequested();
				}
				await newLogReady.ConfigureAwait(false);
			}

			// transmit all new logs
			int newLogCount = 0;
			while (newLogs.TryRead(out var newLog))
			{
				// skip if file exists (log already transmitted)
				string fileName = Path.GetFileName(newLog);
				string archivePath = Path.Combine(archiveDir, fileName);
				// An existing archive copy means the file was already sent, e.g. recovered from a
				// crashed session and uploaded as backlog.
				if (File.Exists(archivePath))
					continue;

				// transmit content of file
				var (licenseKey, activationId, sessionId, fileIdx) = decodeFileName(fileName);
				logsToSend.Clear();
				logsToSend.Add((fileIdx, newLog));
				// The generator is called again on every retry, so files deleted meanwhile are
				// dropped from the request rather than failing it.
				Func<(string desc, HttpRequestMessage? msg)> generateSendLogsMsg = ()=>this.generateSendLogsMsg(licenseKey, activationId, machineId, productId, sessionId, logsToSend);
				if (newLogCount>0)
					await Task.Delay(TimeSpan.FromMilliseconds(200), token).ConfigureAwait(false);
				int? sendLogsElapsedMs;
				try
				{
					sendLogsElapsedMs = await transmitWithRetryBackoffAsync(client, generateSendLogsMsg, standardBackoffCurve, token).ConfigureAwait(false);
				}
				catch (SendRefusedException exception)
				{
					rejectLogFilesAfterFailedTransmission(logsToSend, exception.StatusCode);
					newLogCount++;
					continue;
				}

				// update stats
				if (sendLogsElapsedMs != null)
				{
					lock (statsSyncRoot)
					{
						this.numLogTransmissions++;
						this.totalTransmissionMs += sendLogsElapsedMs.Value;
						this.maxTransmissionMs = Math.Max(maxTransmissionMs, sendLogsElapsedMs.Value);
					}
				}

				// move transmitted log to archive
				moveToArchive(newLog, archivePath);
				newLogCount++;
			}
		}
	}

	async Task transmitAllBacklogLogsAsync(HttpClient client, CancellationToken token)
	{
		while (true)
		{
			// collect sorted list of up to segmentMaxItems backlog files
			token.ThrowIfCancellationRequested();
			var dirInfo  = new DirectoryInfo(pendingTransmissionDir);
			// Take runs before OrderBy, so each pass sorts at most 500 files in whatever order the
			// directory returned them, not the globally oldest 500.
			var backlogFiles = dirInfo.EnumerateFiles()
				.Where(info => !unarchivableLogs.Contains(info.Name))
				.Take(BacklogSegmentMaxItems)
				.OrderBy(info => info, new FileInfoComparer());
			// The stack pops the last sorted element first, so files go out in descending order of
			// the comparer.
			var remainingFilesStack = new Stack<FileInfo>(backlogFiles);
			if (remainingFilesStack.Count==0)
				return;

			// transmit the collected backlog logs in reasonably sized compressed batches
			var filesToSend = new List<FileInfo>();
			var logsToSend = new List<(string, string)>();
			while (remainingFilesStack.Count>0)
			{
				token.ThrowIfCancellationRequested();

				// collect set of consecutive files with same prefix up to maximum chunk size
				filesToSend.Clear();
				int numFiles = 0;
				long byteSize = 0;
				while (remainingFilesStack.Count>0 && numFiles<BacklogChunkMaxItems)
				{
					var info = remainingFilesStack.Peek();
					// A chunk ends on the byte limit or when the identity changes, since one
					// request carries one set of identity headers. A single file larger than 6 MiB
					// on an empty chunk still ends the loop with an empty list, and filesToSend[0]
					// would then throw.
					if (byteSize+info.Length>BacklogChunkMaxBytes ||
						filesToSend.Count>0 && compareFileInfos(filesToSend[^1], info)!=0)
					{
						break;
					}
					remainingFilesStack.Pop();
					filesToSend.Add(info);

					numFiles++;
					byteSize += info.Length;
				}
				var (licenseKey, activationId, sessionId, _) = decodeFileName(filesToSend[0].Name);
				logsToSend.Clear();
				foreach (var info in filesToSend)
					logsToSend.Add((decodeFileIdx(info.Name), info.FullName));

				// send over chunk
				Func<(string desc, HttpRequestMessage? msg)> generateSendLogsMsg = ()=>this.generateSendLogsMsg(licenseKey, activationId, machineId, productId, sessionId, logsToSend);
				try
				{
					await transmitWithRetryBackoffAsync(client, generateSendLogsMsg, standardBackoffCurve, token).ConfigureAwait(false);

					// if we get here, success: move over logs to the archive
					foreach (var info in filesToSend)
						moveToArchive(info.FullName, Path.Combine(archiveDir, info.Name));
				}
				catch (SendRefusedException exception)
				{
					rejectLogFilesAfterFailedTransmission(logsToSend, exception.StatusCode);
				}

				// give the system some time to catch its breath
				await Task.Delay(TimeSpan.FromMilliseconds(Math.Max(300, Math.Min(4000, filesToSend.Count*100))), token).ConfigureAwait(false);
			}
		}
	}

	async Task<int?> transmitWithRetryBackoffAsync(HttpClient client, Func<(string desc, HttpRequestMessage? msg)> msgGenerator, TimeSpan[] curve, CancellationToken token)
	{
		// attempt transmission computing a log message out of the current logs every time
		int curveIdx = 0;
		while (true)
		{
			// give up if system is shutting down
			token.ThrowIfCancellationRequested();

			TimeSpan? retryAfter = null;
			// A null message means none of the files could be opened, and that counts as nothing
			// to send rather than as a failure.
			var msg = msgGenerator().msg;
			if (msg == null)
				return null;
			try
			{
				// Timing the request does not always produce reliable results in burst situations since tasks have to be scheduled.
				// But the error is probably comparatively low and the information is only used to schedule further logs and to show to developers.
				var stopwatch   = Stopwatch.StartNew();
				using (msg)
				{
					using var response  = await client.SendAsync(msg).ConfigureAwait(false);
					stopwatch.Stop();
					int statusCode  = (int)response.StatusCode;
					// 408 and 429 are retried, honouring Retry-After, instead of being treated as
					// refusals.
					bool timeOut    = response.StatusCode == HttpStatusCode.RequestTimeout || statusCode==429; // 429 Too Many Requests was missing as a time-out overload in old .NET releases
					bool refuseLogs = statusCode >= 400 && statusCode < 500 && !timeOut;

					// update status flag to indicate whether the system quits on a full backlog or retries: retry unless the server refuses this transmission in particular
					lock (transmissionSyncRoot)
						lastApiCallSucceeded = response.IsSuccessStatusCode || refuseLogs;

					if (response.IsSuccessStatusCode)
					{
						// transmission successful
						return (int)stopwatch.ElapsedMilliseconds;
					}

					// transmission unsuccessful

					if (timeOut)
					{
						// try again after delay, using Retry-After header if present
						retryAfter = getRetryAfterTimeSpan(response);
					}
					// Client errors other than the time-outs handled above are refusals.
					else if (refuseLogs)
					{
						// exception escaping this task instead of retrying will have this file rejected
						throw new SendRefusedException(response.StatusCode, (int)stopwatch.ElapsedMilliseconds);
					}

					// otherwise try again after delay, Retry-After header not supposed to be present
				}
			}
			// swallow exceptions happening on the network
			catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
			{
				// couldn't send because there's no internet
				lock (transmissionSyncRoot)
					lastApiCallSucceeded = false;
			}

			var delay = curve[curveIdx];
			// Retry-After only lengthens the curve delay and is capped at one hour; a past Date
			// gives a negative span that never exceeds the delay.
			if (retryAfter>delay)
				delay = retryAfter<MaxRetryAfter ? retryAfter.Value : MaxRetryAfter; // ignore comically high requests, instead just don't send logs for a long time
			await Task.Delay(withJitter(delay), token).ConfigureAwait(false);
			// The index sticks at the last entry, so after the curve runs out every retry waits
			// that longest interval of about 4 hours, with jitter.
			curveIdx = Math.Min(curve.Length-1, curveIdx+1);
		}
	}

	/// <summary>
	/// Scales the delay by a factor in [0.8, 1.2), e.g. 5 s becomes 4 to 6 s, so clients do not
	/// retry in lockstep.
	/// </summary>
	TimeSpan withJitter(TimeSpan delay) => TimeSpan.FromMilliseconds(delay.TotalMilliseconds*(0.8+0.4*retryJitter.NextDouble()));

	void rejectLogFilesAfterFailedTransmission(IEnumerable<(string, string)> logs, HttpStatusCode statusCode)
	{
		// NB: we intentionally decided against renaming rejected files (with .rejected extensions, status code, timestamp etc
		// This might be handy later or serve as a debugging aid, but it introduces a bit of unnecessary complexity.
		foreach (var (_, path) in logs)
		{
			var fileName = Path.GetFileName(path);
			try
			{
				Directory.CreateDirectory(rejectedDir);
				File.Move(path, Path.Combine(rejectedDir, fileName));
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
			{
				// the destination is not writable - apparently the logs directory is not sufficient or corrupt
				// This still counts as success for the transmission loop because the intention is still served.
				// We want further logs to go through fine and this file stays in the way.
				unarchivableLogs.Add(fileName);
			}
		}
	}

	(string desc, HttpRequestMessage? msg) generateKeepAliveMsg()
	{
		var msg = new HttpRequestMessage(HttpMethod.Post, submitLogsEndpoint);
		msg.Headers.Add("BelrovelKeepAlive", "1");
		return (desc: "keep alive", msg: msg);
	}

	(string desc, HttpRequestMessage? msg) generateSendLogsMsg(string primaryId, string secondaryId, string installationId, string productId, string sessionId, IReadOnlyCollection<(string fileIdx, string fullPath)> logs)
	{
		var msg = new HttpRequestMessage(HttpMethod.Post, submitLogsEndpoint);
		msg.Headers.Add("BelrovelPrimaryId", primaryId ?? "");
		msg.Headers.Add("BelrovelSecondaryId", secondaryId ?? "");
		msg.Headers.Add("BelrovelInstallationId", installationId);
		msg.Headers.Add("BelrovelSessionId", sessionId);
		msg.Headers.Add("BelrovelProductId", productId);

		var postData = new MultipartFormDataContent();
		int numFiles = 0;
		foreach (var (fileIdx, fullPath) in logs)
		{
			FileStream stream;
			try
			{
				stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
			}
			catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException) // file was deleted after enumerating
			{
				continue;
			}

			postData.Add(new StreamContent(stream), fileIdx, fileIdx);
			numFiles++;
		}
		msg.Content = postData;
		if (numFiles==0)
		{
			msg.Dispose();
			return (desc: "send logs", msg: null);
		}

		return (desc: "send logs", msg: msg);
	}


	// helpers

	static TimeSpan? getRetryAfterTimeSpan(HttpResponseMessage response)
	{
		if (response.Headers.RetryAfter is {} retryAfter)
		{
			if (retryAfter.Delta is {} delta)
				return delta;
			if (retryAfter.Date is {} date)
				return date - DateTimeOffset.UtcNow;
		}
		return null;
	}

	// NB: this cannot be changed since it is stored on disk, on the server, and everywhere
	static string encodeFileName(string licenseKey, string activationId, string sessionId, string fileIdx)
	{
		// we use a character as a field separator that is better not contained in any arguments, but we don't check against it
		var fieldSep = fileNameFieldSepStr;
		// Field order is session ID, file index, license key, activation ID, e.g.
		// "<guid>_3_ABC_XYZ". A null license key or activation ID becomes "[none]", which
		// decodeFileName maps back to null.
		string[] shippedFields = [sessionId, fileIdx, licenseKey ?? "[none]", activationId ?? "[none]"];
		return String.Join(fieldSep, shippedFields);
	}
	static (string? licenseKey, string? activationId, string sessionId, string fileIdx) decodeFileName(string fileName)
	{
		var parts = fileName.Split(fileNameFieldSep);
		// Expects at least four fields split on the separator, as encodeFileName writes them; a
		// name with fewer fields throws IndexOutOfRangeException, and a separator inside a field
		// shifts every later field.
		return (licenseKey: parts[2]=="[none]" ? null : parts[2],
				activationId: parts[3]=="[none]" ? null : parts[3],
				sessionId: parts[0],
				fileIdx: parts[1]);
	}

	static string decodeFileIdx(string fileName)
	{
		// Reads the text between the first and second separator, which is the file index, e.g.
		// "s_12_k_a" yields "12".
		var (ind2, ind3, _) = firstThreeIndicesOf(fileName, fileNameFieldSep);
		return fileName[(ind2+1)..ind3];
	}

	static int compareFileInfos(FileInfo fileA, FileInfo fileB)
	{
		// Files are grouped by session ID, license key and activation ID; the file index is not compared.
		var (ind2, ind3, ind4) = firstThreeIndicesOf(fileA.Name, fileNameFieldSep);
		var (ind2b, ind3b, ind4b) = firstThreeIndicesOf(fileB.Name, fileNameFieldSep);
		// Compares the session ID and then, further down, the last two fields; the file index
		// between the first two separators is skipped, so every file index of one identity
		// compares equal.
		int cmpSessionId = fileA.Name.AsSpan(..ind2).CompareTo(fileB.Name.AsSpan(..ind2b), StringComparison.Ordinal);
		if (cmpSessionId!=0)
			return cmpSessionId;
		int cmpLicenseKey = fileA.Name.AsSpan((ind3+1)..ind4).CompareTo(fileB.Name.AsSpan((ind3b+1)..ind4b), StringComparison.Ordinal);
		if (cmpLicenseKey!=0)
			return cmpLicenseKey;
		// Everything after the third separator is compared, so a separator inside the activation
		// ID still groups the right files together.
		return fileA.Name.AsSpan((ind4+1)..).CompareTo(fileB.Name.AsSpan((ind4b+1)..), StringComparison.Ordinal);
	}

	static (int ind2, int ind3, int ind4) firstThreeIndicesOf(string str, char c)
	{
		Span<int> firstThreeInds = stackalloc int[3];
		int num = 0;
		for (int i=0; i<str.Length; i++)
		{
			if (str[i]==c)
			{
				firstThreeInds[num++] = i;
				if (num==3)
					return (firstThreeInds[0], firstThreeInds[1], firstThreeInds[2]);
			}
		}
		// Thrown for names with fewer than three separators, e.g. a stray file dropped into the
		// pending directory.
		throw new InvalidOperationException($"{nameof(str)} doesn't have three instances of {c}");
	}

	static int compareFileInfosIncludingCreationTime(FileInfo fileA, FileInfo fileB)
	{
		var c = compareFileInfos(fileA, fileB);
		if (c!=0)
			return c;
		// Within one identity, creation time orders the files, so older log files are sent first.
		return fileA.CreationTimeUtc.CompareTo(fileB.CreationTimeUtc);
	}


	// helper classes

	class Hooks : FileLifecycleHooks
	{
		readonly Func<string> produceTargetFileName;
		readonly Action<string> onFileDeleting;

		public Hooks(Func<string> produceTargetFileName, Action<string> onFileDeleting)
		{
			this.produceTargetFileName   = produceTargetFileName;
			this.onFileDeleting = onFileDeleting;
		}

		public override Stream OnFileOpened(Stream underlyingStream, System.Text.Encoding encoding)
		{
			// NB: I don't think we ever write the header twice to the same file
			if (underlyingStream.Length!=0)
			{
				SelfLog.WriteLine("Non-empty file '{0}' opened", (underlyingStream as FileStream)?.Name ?? "?");
				return base.OnFileOpened(underlyingStream, encoding); // this is a no-op for us
			}

			string targetFileName = produceTargetFileName();

			using (var writer = new StreamWriter(underlyingStream, encoding, bufferSize: 1024, leaveOpen: true))
			{
				// processLogFile reads this line back as the destination file name.
				writer.WriteLine(targetFileName); // 1st line is file name for log collection service
				writer.Flush();
				underlyingStream.Flush();
			}

			return base.OnFileOpened(underlyingStream, encoding);
		}

		public override void OnFileDeleting(string path)
		{
			base.OnFileDeleting(path); // this is a no-op for us
			onFileDeleting(path);
		}
	}

	struct FileInfoComparer: IComparer<FileInfo>
	{
		public int Compare(FileInfo? x, FileInfo? y)
		{
			if (x == null && y == null) return 0;
			if (x == null) return -1;
			if (y == null) return 1;
			return compareFileInfosIncludingCreationTime(x, y);
		}
	}

	private sealed class SendRefusedException : Exception
	{
		public SendRefusedException(HttpStatusCode statusCode, int elapsedMs) : base($"received status code {statusCode}")
		{
			this.StatusCode = statusCode;
			this.ElapsedMs  = elapsedMs;
		}

		public HttpStatusCode StatusCode { get; }
		public int            ElapsedMs  { get; }
	}
}
