// Stand-in for the licence server (BelrovelLicenseService's base address and the flex
// verification): it refuses every activation, renewal and verification, in the JSON shape the
// clients read. It never accepts a key.
// Usage: LicenseServer <port>   (listens on http://127.0.0.1:<port>/)
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs;

public sealed class LicenseServer : IDisposable
{
	readonly HttpListener listener = new();

	public LicenseServer(int port)
	{
		BaseAddress = new Uri($"http://127.0.0.1:{port}/");
		listener.Prefixes.Add(BaseAddress.ToString());
		listener.Start();
		_ = Task.Run(serve);
	}

	public Uri BaseAddress { get; }
	/// <summary>Each request as "path body", in arrival order.</summary>
	public ConcurrentQueue<string> Requests { get; } = new();

	public static void Main(string[] args)
	{
		using var server = new LicenseServer(int.Parse(args[0]));
		Console.WriteLine($"listening on {server.BaseAddress}; Enter stops");
		Console.ReadLine();
	}

	// activatedKeys: key unknown; subscription: no newer key; verification: subscription expired.
	// The HTTP status repeats the errorCode, as the legacy WebActivator reads it from there.
	static (int code, string body) refusal(string path) => path switch
	{
		"/api/v1/activatedKeys" => (404, "{\"errorCode\":\"404\",\"errorMsg\":\"license key not found\"}"),
		"/api/v1/subscription"  => (404, "{\"errorCode\":\"404\",\"errorMsg\":\"no renewed license key\"}"),
		"/api/v1/verification"  => (405, "{\"errorCode\":\"405\",\"errorStatus\":\"expired\",\"errorMsg\":\"subscription expired\"}"),
		_                       => (400, "{\"errorCode\":\"400\",\"errorMsg\":\"unknown request\"}"),
	};

	async Task serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			string path = ctx.Request.Url!.AbsolutePath;
			using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				Requests.Enqueue(path + " " + reader.ReadToEnd());
			var (code, body) = refusal(path);
			byte[] answer = Encoding.UTF8.GetBytes(body);
			ctx.Response.StatusCode = code;
			ctx.Response.ContentType = "application/json";
			ctx.Response.OutputStream.Write(answer);
			ctx.Response.Close();
		}
	}

	public void Dispose() => listener.Close();
}
