/*
 * Reads saved datasets back from disk. SerializedDataset gets structural equality and a
 * completeness test, and small function objects wrap the individual steps of loading.
 * ReadSerializedDatasetClosure parses the "files" JSON of one stored dataset and rejects it
 * through IsMissingData. LoadStoredDatasetsClosure lists the stored datasets under the application
 * data directory, and StoredDatasetNewestFirstComparer orders them by last load. The remaining
 * stateless function objects tag paths as folders or files, project lookup entries, normalize
 * folder paths, compare snapshots and fill a map with not-found messages; each exposes one shared
 * Instance so callers reuse a single object.
 */
namespace Da {
public static partial class DatasetManagement
{
public static partial class Persistence
{
public sealed partial class SerializedDataset : global::System.IEquatable<global::Da.DatasetManagement.Persistence.SerializedDataset>, global::System.Collections.IStructuralEquatable
{
	/// <summary>
	/// Structural equality with a supplied comparer. Any object that is not a SerializedDataset,
	/// including null, yields false; otherwise the comparer is passed on to the typed overload that
	/// takes it.
	/// </summary>
	public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
	{
		if (obj is global::Da.DatasetManagement.Persistence.SerializedDataset obj2)
		{
			return this.Equals(obj2, comp);
		}
		return false;
	}

	/// <summary>
	/// Marked JsonIgnore so Newtonsoft neither writes this derived flag into the files JSON nor
	/// expects it when reading.
	/// </summary>
	[global::Newtonsoft.Json.JsonIgnore]
	public bool IsMissingData
	{
		get
		{
			// A record is incomplete when the id is absent or the root folder array is
			// null; either makes it unusable for restoring a project.
			if (!this._id.HasValue || this._rootFolders == null)
			{
				return true;
			}
			// Array.Exists stops at the first match, so a single null folder path is enough to
			// fail the record, while an empty array passes.
			if (global::System.Array.Exists(this._rootFolders, path => path == null))
			{
				return true;
			}
			// Each root .xer file entry needs a non-null path, and every nested snapshot must itself be
			// complete. The check recurses into SerializedSnapshot.IsMissingData, so one bad
			// snapshot fails the whole dataset.
			if (this._rootXerFiles == null || global::System.Array.Exists(this._rootXerFiles, entry => entry.Item1 == null || global::System.Array.Exists(entry.Item2, snapshot => snapshot.IsMissingData)))
			{
				return true;
			}
			// Nested .xer file entries carry three parts. The path must be non-null, the middle value must
			// be present, and every snapshot must be complete.
			if (this._nestedXerFiles == null || global::System.Array.Exists(this._nestedXerFiles, entry => entry.Item1 == null || !entry.Item2.HasValue || global::System.Array.Exists(entry.Item3, snapshot => snapshot.IsMissingData)))
			{
				return true;
			}
			if (this._inactiveNestedFolders == null)
			{
				return true;
			}
			// The last check mirrors the one on the root folders. A null array or any null element in the
			// inactive nested folders marks the record as incomplete.
			return global::System.Array.Exists(this._inactiveNestedFolders, path => path == null);
		}
	}

	/// <summary>
	/// Compares fields in a fixed order and stops at the first mismatch: id, root folders, root
	/// .xer entries, nested .xer entries, the alignActivities flag, then inactive nested folders.
	/// Arrays and tuples go through F# generic equality, which compares them element by element
	/// rather than by reference. Two separately deserialized copies of the same files JSON
	/// therefore compare equal.
	/// </summary>
	public bool Equals(global::Da.DatasetManagement.Persistence.SerializedDataset obj)
	{
		if (this != null)
		{
			if (obj != null)
			{
				if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._id, obj._id))
				{
					if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._rootFolders, obj._rootFolders))
					{
						if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._rootXerFiles, obj._rootXerFiles))
						{
							if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._nestedXerFiles, obj._nestedXerFiles))
							{
								// Unlike the other fields, alignActivities is compared with plain
								// ==.
								if (this._alignActivities == obj._alignActivities)
								{
									return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(this._inactiveNestedFolders, obj._inactiveNestedFolders);
								}
								return false;
							}
							return false;
						}
						return false;
					}
					return false;
				}
				return false;
			}
			return false;
		}
		return obj == null;
	}

	/// <summary>
	/// The object override forwards to the typed Equals, so both overloads give the same answer; an
	/// argument that is not a SerializedDataset gives false.
	/// </summary>
	public sealed override bool Equals(object obj)
	{
		if (obj is global::Da.DatasetManagement.Persistence.SerializedDataset obj2)
		{
			return this.Equals(obj2);
		}
		return false;
	}
}


[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal sealed class LoadStoredDatasetsClosure
{
	/// <summary>
	/// Captured context. Only its dataDir is read, and only when Invoke runs, so constructing the
	/// closure touches no files.
	/// </summary>
	public global::Da.Types.ApplicationContext appCtx;

	public LoadStoredDatasetsClosure(global::Da.Types.ApplicationContext appCtx)
	{
		this.appCtx = appCtx;
	}

	/// <summary>
	/// This reads every stored dataset through appCtx.dataDir. Ordering is applied separately by
	/// StoredDatasetNewestFirstComparer.
	/// </summary>
	internal global::Da.DatasetManagement.StoredDataset[] Invoke()
	{
		return global::Da.DatasetManagement.Persistence.loadAllStoredDatasets(this.appCtx.dataDir);
	}
}

[global::System.Serializable]
internal sealed class StoredDatasetNewestFirstComparer : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Da.DatasetManagement.StoredDataset, global::Da.DatasetManagement.StoredDataset, int>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal StoredDatasetNewestFirstComparer()
	{
	}

	/// <summary>
	/// The arguments are reversed, b before a, so a later lastLoad sorts first. For example, 2 Mar and 1
	/// Mar compare to -1 here, which places the 2 Mar dataset ahead.
	/// </summary>
	public override int Invoke(global::Da.DatasetManagement.StoredDataset a, global::Da.DatasetManagement.StoredDataset b)
	{
		return global::System.DateTime.Compare(b.lastLoad, a.lastLoad);
	}

	/// <summary>
	/// One shared instance; the comparer holds no state, so every caller can reuse it.
	/// </summary>
	internal static readonly global::Da.DatasetManagement.Persistence.StoredDatasetNewestFirstComparer Instance = new global::Da.DatasetManagement.Persistence.StoredDatasetNewestFirstComparer();
}


[global::System.Serializable]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
[global::System.Runtime.CompilerServices.SpecialName]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
internal sealed class ReadSerializedDatasetClosure
{
	public global::Da.DatasetManagement.StoredDataset storedDataset;

	public ReadSerializedDatasetClosure(global::Da.DatasetManagement.StoredDataset storedDataset)
	{
		this.storedDataset = storedDataset;
	}

	/// <summary>
	/// Reads and parses the whole JSON text in one go. A missing file or malformed JSON surfaces as
	/// the exception from File.ReadAllText or JsonConvert, and an incomplete record becomes a plain
	/// Exception. Callers therefore get either a complete SerializedDataset or an exception, never
	/// a partial record.
	/// </summary>
	internal global::Da.DatasetManagement.Persistence.SerializedDataset Invoke()
	{
		// The description is always stored in a file named "files" inside the dataset's directory,
		// path.
		string text = global::System.IO.Path.Combine(this.storedDataset.path, "files");
		global::Da.DatasetManagement.Persistence.SerializedDataset serializedDataset = global::Newtonsoft.Json.JsonConvert.DeserializeObject<global::Da.DatasetManagement.Persistence.SerializedDataset>(global::System.IO.File.ReadAllText(text));
		if (serializedDataset.IsMissingData)
		{
			throw new global::System.Exception("bad serialization");
		}
		return serializedDataset;
	}
}


[global::System.Serializable]
internal sealed class ToFolderPathEntry : global::Microsoft.FSharp.Core.FSharpFunc<string, (string, global::Da.DatasetManagement.PathType)>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal ToFolderPathEntry()
	{
	}

	/// <summary>
	/// Pairs the path, unchanged, with PathType.KnownAsFolder without checking the disk;
	/// ToFilePathEntry below does the same with KnownAsFile.
	/// </summary>
	public override (string, global::Da.DatasetManagement.PathType) Invoke(string path)
	{
		return (path, global::Da.DatasetManagement.PathType.KnownAsFolder);
	}

	internal static readonly global::Da.DatasetManagement.Persistence.ToFolderPathEntry Instance = new global::Da.DatasetManagement.Persistence.ToFolderPathEntry();
}

[global::System.Serializable]
internal sealed class XerFileLookupPath : global::Microsoft.FSharp.Core.FSharpFunc<(string, global::Da.DatasetManagement.Persistence.SerializedSnapshot[]), string>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal XerFileLookupPath()
	{
	}

	/// <summary>
	/// Returns only the path of a root .xer entry and discards its snapshot array.
	/// </summary>
	public override string Invoke((string, global::Da.DatasetManagement.Persistence.SerializedSnapshot[]) a)
	{
		return a.Item1;
	}

	internal static readonly global::Da.DatasetManagement.Persistence.XerFileLookupPath Instance = new global::Da.DatasetManagement.Persistence.XerFileLookupPath();
}

[global::System.Serializable]
internal sealed class ToFilePathEntry : global::Microsoft.FSharp.Core.FSharpFunc<string, (string, global::Da.DatasetManagement.PathType)>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal ToFilePathEntry()
	{
	}

	/// <summary>
	/// Tags the path as KnownAsFile and passes the string itself through untouched.
	/// </summary>
	public override (string, global::Da.DatasetManagement.PathType) Invoke(string path)
	{
		return (path, global::Da.DatasetManagement.PathType.KnownAsFile);
	}

	internal static readonly global::Da.DatasetManagement.Persistence.ToFilePathEntry Instance = new global::Da.DatasetManagement.Persistence.ToFilePathEntry();
}


[global::System.Serializable]
internal sealed class NormalizeFolderPath : global::Microsoft.FSharp.Core.FSharpFunc<string, string>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal NormalizeFolderPath()
	{
	}

	/// <summary>
	/// Delegates entirely to DatasetManagement.normalize. Wrapping it as a function object lets it
	/// be handed to mapping functions.
	/// </summary>
	public override string Invoke(string folderPath)
	{
		return global::Da.DatasetManagement.normalize(folderPath);
	}

	internal static readonly global::Da.DatasetManagement.Persistence.NormalizeFolderPath Instance = new global::Da.DatasetManagement.Persistence.NormalizeFolderPath();
}

[global::System.Serializable]
internal sealed class SerializedSnapshotComparer : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Da.DatasetManagement.Persistence.SerializedSnapshot, global::Da.DatasetManagement.Persistence.SerializedSnapshot, int>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal SerializedSnapshotComparer()
	{
	}

	/// <summary>
	/// The two-argument Invoke on OptimizedClosures.FSharpFunc lets callers pass both snapshots at
	/// once; the ordering itself comes from compareSerializedSnapshots.
	/// </summary>
	public override int Invoke(global::Da.DatasetManagement.Persistence.SerializedSnapshot snapshot1, global::Da.DatasetManagement.Persistence.SerializedSnapshot snapshot2)
	{
		return global::Da.DatasetManagement.Persistence.compareSerializedSnapshots(snapshot1, snapshot2);
	}

	internal static readonly global::Da.DatasetManagement.Persistence.SerializedSnapshotComparer Instance = new global::Da.DatasetManagement.Persistence.SerializedSnapshotComparer();
}

[global::System.Serializable]
internal sealed class AddSnapshotNotFoundMessages : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Microsoft.FSharp.Collections.FSharpMap<int, global::System.Tuple<string, string>>, int, global::Microsoft.FSharp.Collections.FSharpMap<int, global::System.Tuple<string, string>>>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal AddSnapshotNotFoundMessages()
	{
	}

	/// <summary>
	/// Fold step over snapshot ids. F# Map is immutable, so Add returns a new map and leaves the
	/// input untouched, and an id already present has its message pair replaced. For example,
	/// folding ids 3 and 7 over an empty map yields two entries that both hold the same
	/// snapshotNotFoundMsgs tuple.
	/// </summary>
	public override global::Microsoft.FSharp.Collections.FSharpMap<int, global::System.Tuple<string, string>> Invoke(global::Microsoft.FSharp.Collections.FSharpMap<int, global::System.Tuple<string, string>> map, int id)
	{
		return map.Add(id, global::Da.DatasetManagement.snapshotNotFoundMsgs);
	}

	internal static readonly global::Da.DatasetManagement.Persistence.AddSnapshotNotFoundMessages Instance = new global::Da.DatasetManagement.Persistence.AddSnapshotNotFoundMessages();
}

[global::System.Serializable]
internal sealed class XerFileLookupEntryFlag : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.KeyValuePair<string, (bool, global::Da.DatasetManagement.Persistence.SerializedSnapshot[])>, bool>
{
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal XerFileLookupEntryFlag()
	{
	}

	/// <summary>
	/// Reads only the boolean half of the entry's value; the key and the snapshot array are
	/// ignored.
	/// </summary>
	public override bool Invoke(global::System.Collections.Generic.KeyValuePair<string, (bool, global::Da.DatasetManagement.Persistence.SerializedSnapshot[])> kvp)
	{
		(bool, global::Da.DatasetManagement.Persistence.SerializedSnapshot[]) value = kvp.Value;
		return value.Item1;
	}

	internal static readonly global::Da.DatasetManagement.Persistence.XerFileLookupEntryFlag Instance = new global::Da.DatasetManagement.Persistence.XerFileLookupEntryFlag();
}

}
}
}
