using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Da;
using Microsoft.FSharp.Core;

namespace Tests.Da;

/// <summary>A fresh data folder with its two databases migrated, deleted afterwards.</summary>
public sealed class DaFolder : IDisposable
{
	public DaFolder()
	{
		Dir = Path.Combine(Path.GetTempPath(), "da-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Dir);
		Metadata = new Types.DatabaseMetadata(
			new Types.ConnectionStrings("Data Source=" + Path.Combine(Dir, "main.db"), "Data Source=" + Path.Combine(Dir, "cache.db")),
			Path.Combine(Dir, "parsed"), Path.Combine(Dir, "simulations"));
		Migration = Database.createOrUpdateDatabases(Metadata);
	}

	public string Dir { get; }
	public Types.DatabaseMetadata Metadata { get; }
	public FSharpResult<Unit, Exception> Migration { get; }

	/// <summary>
	/// The context the program hands its steps, without a window. Its constructor names the WPF
	/// Window type, which does not load here, so the fields are set directly.
	/// </summary>
	public Types.ApplicationContext Context()
	{
		var ctx = (Types.ApplicationContext)RuntimeHelpers.GetUninitializedObject(typeof(Types.ApplicationContext));
		foreach (var (name, value) in new (string, object)[] { ("dataDir", Dir), ("database", Metadata) })
			typeof(Types.ApplicationContext).GetField($"<{name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ctx, value);
		return ctx;
	}

	public static string Xer(string name, [CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here), "Xer", name);

	/// <summary>The snapshots of the given .xer files, prepared as the command line prepares them.</summary>
	public static ScheduleCaching.SnapshotToLoad[] Snapshots(params string[] files)
	{
		var encoding = FSharpValueOption<System.Text.Encoding>.NewValueSome(Types.encodings[0].encoding);
		return files.SelectMany((file, fileIdx) =>
		{
			var projects = global::Drarotro.XerParser.ParseProjectInfos(encoding, Xer(file)).ResultValue;
			return projects.normalProjects.Select(p => (fileIdx, info: Helpers.convertToProjectInfoSDA(projects, p)));
		}).Select((s, idx) => new ScheduleCaching.SnapshotToLoad(s.fileIdx, idx, s.info, true)).ToArray();
	}

	/// <summary>The loaded dataset of the given .xer files.</summary>
	public ScheduleCaching.LoadedDataset Load(params string[] files) =>
		DelayCalculation.loadDataset(Context(), System.Threading.CancellationToken.None, Snapshots(files)).ResultValue;

	public void Dispose()
	{
		Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
		try { Directory.Delete(Dir, true); }
		catch (IOException) { }
	}
}
