using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Framework.Core;
using KeyLibrary;
using Stubs;
using Xunit;

namespace Tests.Licensing;

public class LogSessionTests : IDisposable
{
	readonly TempFolders temp = new();
	readonly UsageDataServer server = new(TempFolders.FreePort());
	Guid machineId;

	BelrovelFolders Folders => temp.Folders;

	// as the program starts it, with the usage stand-in as the endpoint
	LogSession Start()
	{
		machineId = MachineIdentity.LoadOrCreate(Folders);
		return LogSession.Start(new LogSessionOptions(Folders, machineId, Products.SDA, "1.0", UsageDataSettings.Load(Folders))
		{
			LicenseKey = "K1",
			ActivationId = "A1",
			SubmitLogsEndpoint = server.Endpoint,
			WriteToConsole = false,
		});
	}

	public void Dispose()
	{
		server.Dispose();
		temp.Dispose();
	}

	[Fact]
	public async Task SessionUploadsItsFiles()
	{
		var session = Start();
		session.Logger.Information("analysis {run} started", 1);
		Counters.Increment("analyses");
		session.Flush();
		// a close before the server's first answer leaves the files pending for the next session, so wait for it
		Assert.True(SpinWait.SpinUntil(() => !server.Uploads.IsEmpty, 10_000));
		session.Logger.Information("analysis {run} started", 2);
		await session.CloseAsync();

		var uploads = server.Uploads.ToArray();
		Assert.All(uploads, upload => Assert.Equal(
			("K1", "A1", machineId.ToString(), session.SessionId.ToString(), "SDA"),
			(upload.Headers["BelrovelPrimaryId"], upload.Headers["BelrovelSecondaryId"], upload.Headers["BelrovelInstallationId"], upload.Headers["BelrovelSessionId"], upload.Headers["BelrovelProductId"])));
		// the flush closed file 0; the rest of the session, its end with the counters, went into file 1
		var files = uploads.SelectMany(upload => upload.Files).ToDictionary(file => file.Key, file => file.Value.Split('\n'));
		Assert.Equal(new[] { "0", "1" }, files.Keys.Order());
		Assert.Equal($"{session.SessionId}_0_K1_A1", files["0"][0]);
		Assert.Contains(files["0"], line => line.Contains("\"run\":1"));
		Assert.Equal($"{session.SessionId}_1_K1_A1", files["1"][0]);
		Assert.Contains(files["1"], line => line.Contains("\"run\":2"));
		Assert.Contains(files["1"], line => line.Contains("session ended") && line.Contains("\"analyses\":1"));
	}

	[Fact]
	public async Task NothingIsSentWithTelemetryOff()
	{
		File.WriteAllText(Folders.TelemetrySwitchPath, "f");
		var session = Start();
		session.Logger.Information("analysis {run} started", 1);
		await session.CloseAsync();

		Assert.Empty(server.Uploads);
		Assert.Equal(0, server.KeepAlives);
		// the session's file is kept in the archive instead
		Assert.Single(Directory.GetFiles(Path.Combine(Folders.LogDirectory, "archive")));
	}
}
