using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Framework.Core;

namespace Tests.Licensing;

/// <summary>The per-user folder layout under a fresh temp root, deleted afterwards.</summary>
public sealed class TempFolders : IDisposable
{
	public TempFolders()
	{
		Folders = new BelrovelFolders(Path.Combine(Path.GetTempPath(), "da-tests-" + Guid.NewGuid().ToString("N")), "Da");
		Folders.EnsureCreated();
	}

	public BelrovelFolders Folders { get; }

	/// <summary>A port on 127.0.0.1 that is free right now, for a stand-in to listen on.</summary>
	public static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		try { Directory.Delete(Folders.BelrovelDirectory, recursive: true); }
		catch (IOException) { }
	}
}
