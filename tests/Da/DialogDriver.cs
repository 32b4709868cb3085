using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Da;
using Microsoft.FSharp.Core;
using Msg = Da.DatasetManagement.Msg;

namespace Tests.Da;

/// <summary>
/// Runs DatasetManagement.update as the program's loop does: each message's commands run, and the
/// messages they dispatch are fed back through update, until the one waited for arrives.
/// </summary>
public sealed class DialogDriver : IDisposable
{
	readonly BlockingCollection<Msg> inbox = new BlockingCollection<Msg>();
	readonly FSharpFunc<Msg, Unit> dispatch;

	public DialogDriver(DaFolder folder)
	{
		Folder = folder;
		Context = folder.Context();
		dispatch = FuncConvert.FromAction<Msg>(inbox.Add);
		Model = DatasetManagement.emptyOpenProjectModel(folder.Metadata);
	}

	public DaFolder Folder { get; }
	public global::Da.Types.ApplicationContext Context { get; }
	public DatasetManagement.OpenProjectModel Model { get; private set; }

	/// <summary>Updates the model with the message and starts its commands; the number of commands.</summary>
	public int Send(Msg msg)
	{
		var (model, cmd) = DatasetManagement.update(Context, dispatch, msg, Model);
		Model = model;
		foreach (var sub in cmd) sub.Invoke(dispatch);
		return cmd.Length;
	}

	/// <summary>Feeds the dispatched messages back until one with the tag arrives, which is returned, not sent.</summary>
	public Msg RunUntil(int tag)
	{
		while (true)
		{
			if (!inbox.TryTake(out var msg, TimeSpan.FromMinutes(1))) throw new TimeoutException($"no message with tag {tag}");
			if (msg.Tag == tag) return msg;
			Send(msg);
		}
	}

	/// <summary>Sends the message and then the ones it leads to, up to and including the one with the tag.</summary>
	public Msg SendAndRun(Msg msg, int tag)
	{
		Send(msg);
		var last = RunUntil(tag);
		Send(last);
		return last;
	}

	public void AddFiles(params string[] files) =>
		SendAndRun(Msg.NewDropFiles(files.Select(f => DaFolder.Xer(f)).ToArray()), 36);

	public DatasetManagement.OpenedXerFile[] XerFiles() => Model.rootNodes.OfType<DatasetManagement.OpenedXerFile>().ToArray();

	public DatasetManagement.OpenedSnapshot Snapshot(string file) =>
		Model.rootNodes.OfType<DatasetManagement.OpenedXerFile>().Single(f => Path.GetFileName(f.path) == file).snapshots.Single();

	public void Dispose() => inbox.Dispose();
}
