// Stand-in for the usage-data server behind LogSessionOptions.SubmitLogsEndpoint: answers keep-alives
// and keeps every log upload (headers and multipart files) so a test can see what arrived.
// Usage: UsageDataServer <port>   (listens on http://127.0.0.1:<port>/)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs;

public sealed class LogUpload
{
	public Dictionary<string, string> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);
	/// <summary>Each uploaded file by its part name (the file index), gunzipped.</summary>
	public Dictionary<string, string> Files { get; } = new();
}

public sealed class UsageDataServer : IDisposable
{
	readonly HttpListener listener = new();

	public UsageDataServer(int port)
	{
		Endpoint = new Uri($"http://127.0.0.1:{port}/api/SubmitLogs");
		listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		listener.Start();
		_ = Task.Run(serve);
	}

	public Uri Endpoint { get; }
	public int KeepAlives;
	public ConcurrentQueue<LogUpload> Uploads { get; } = new();

	public static void Main(string[] args)
	{
		using var server = new UsageDataServer(int.Parse(args[0]));
		Console.WriteLine($"listening on {server.Endpoint}; Enter stops");
		Console.ReadLine();
	}

	async Task serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			try
			{
				var request = ctx.Request;
				if (request.Headers["BelrovelKeepAlive"] == "1")
					System.Threading.Interlocked.Increment(ref KeepAlives);
				else
				{
					var upload = new LogUpload();
					foreach (string name in request.Headers.AllKeys)
						upload.Headers[name] = request.Headers[name];
					using var body = new MemoryStream();
					request.InputStream.CopyTo(body);
					foreach (var (name, content) in parseMultipart(request.ContentType, body.ToArray()))
						upload.Files[name] = gunzip(content);
					Uploads.Enqueue(upload);
				}
				ctx.Response.StatusCode = 200;
			}
			catch (Exception)
			{
				ctx.Response.StatusCode = 400;
			}
			ctx.Response.Close();
		}
	}

	static string gunzip(byte[] data)
	{
		using var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
		using var reader = new StreamReader(gz, Encoding.UTF8);
		return reader.ReadToEnd();
	}

	// multipart/form-data: parts between "--boundary" lines, each with headers, a blank line and the content
	static IEnumerable<(string name, byte[] content)> parseMultipart(string contentType, byte[] body)
	{
		string boundary = contentType.Split(';').Select(p => p.Trim())
			.First(p => p.StartsWith("boundary=")).Substring("boundary=".Length).Trim('"');
		byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
		int pos = indexOf(body, delimiter, 0);
		while (pos >= 0)
		{
			int partStart = pos + delimiter.Length;
			if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
				yield break;
			int headersEnd = indexOf(body, "\r\n\r\n"u8.ToArray(), partStart);
			int next = indexOf(body, delimiter, headersEnd);
			string headers = Encoding.UTF8.GetString(body, partStart, headersEnd - partStart);
			string name = headers.Split(';', '\r', '\n').Select(p => p.Trim())
				.First(p => p.StartsWith("name=")).Substring("name=".Length).Trim('"');
			int contentStart = headersEnd + 4;
			yield return (name, body[contentStart..(next - 2)]);
			pos = next;
		}
	}

	static int indexOf(byte[] data, byte[] pattern, int start)
	{
		for (int i = start; i <= data.Length - pattern.Length; i++)
			if (data.AsSpan(i, pattern.Length).SequenceEqual(pattern))
				return i;
		return -1;
	}

	public void Dispose() => listener.Close();
}
