
/*
 * Keeps the top level of an opened-dataset tree as a sorted array of root nodes, and adds either a
 * XER file path or a folder path to it. Each add returns the id of the node that now stands for
 * that path, together with the resulting root array. AddXerFileToRootNodes and
 * AddFolderToRootNodes first look for a root that already covers the path. A match is either
 * returned as is or descended into through addXerFileToFolder or addFolderToFolder; otherwise a
 * new root is created and placed by compareOpenedDatasetNodes. The incoming array is never
 * written: a changed root goes into a copy, and when the nested helper hands back the same folder
 * object the original array is returned. All the closures share one FSharpRef counter for new node
 * ids, and they reuse a separator-index list and a moved-id set on every Invoke instead of
 * creating them per call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Da;
using Da.Shared;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using UtilFs;

namespace Da {
    public static partial class DatasetManagement {
        public sealed partial class PathType : global::System.IEquatable<DatasetManagement.PathType>, global::System.Collections.IStructuralEquatable, global::System.IComparable<DatasetManagement.PathType>, global::System.IComparable, global::System.Collections.IStructuralComparable {
            /// <summary>
            /// Case with tag 0. The getter hands out one shared instance, but equality and ordering
            /// never rely on that; they compare tags only.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static DatasetManagement.PathType Unknown {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0), global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return global::Da.DatasetManagement.PathType._unique_Unknown;
                }
            }

            /// <summary>
            /// True only when the tag is 0. The other two Is properties test tags 1 and 2 in the
            /// same way.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsUnknown {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._tag == 0;
                }
            }

            /// <summary>
            /// Case with tag 1, also a single shared instance.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static DatasetManagement.PathType KnownAsFolder {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1), global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return global::Da.DatasetManagement.PathType._unique_KnownAsFolder;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsKnownAsFolder {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._tag == 1;
                }
            }

            /// <summary>
            /// Case with tag 2, also a single shared instance.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public static DatasetManagement.PathType KnownAsFile {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2), global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return global::Da.DatasetManagement.PathType._unique_KnownAsFile;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsKnownAsFile {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._tag == 2;
                }
            }

            /// <summary>
            /// Raw case number: 0 Unknown, 1 KnownAsFolder, 2 KnownAsFile. CompareTo and
            /// GetHashCode work directly on this number, so reordering the cases changes sort order
            /// and hashes.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode, global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Tag {
                [global::System.Diagnostics.DebuggerNonUserCode]
                get {
                    return this._tag;
                }
            }

            [global::System.Runtime.CompilerServices.SpecialName, global::System.Diagnostics.DebuggerNonUserCode]
            internal object __DebugDisplay() {
                // Debugger display text, built with the F# structured "%+A" printer and a 0.8
                // width/precision setting.
                return ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.PathType, string>>(new PrintfFormat<FSharpFunc<PathType, string>, Unit, string, string, PathType>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Prints with F# structured formatting, which for these field-less cases gives the
            /// case name, such as KnownAsFolder.
            /// </summary>
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<global::Da.DatasetManagement.PathType, string>>(new PrintfFormat<FSharpFunc<PathType, string>, Unit, string, string, PathType>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders null first, then by tag: null &lt; Unknown &lt; KnownAsFolder &lt;
            /// KnownAsFile. The result is the tag difference, not just -1/0/1. For example,
            /// KnownAsFile against Unknown gives 2 - 0 = 2, so callers must test only the sign.
            /// </summary>
            public int CompareTo(DatasetManagement.PathType obj) {
                if (this == (DatasetManagement.PathType)null) {
                    return !(obj == (DatasetManagement.PathType)null) ? -1 : 0;
                }
                if (!(obj == (DatasetManagement.PathType)null)) {
                    int tag = this._tag;
                    int tag2 = obj._tag;
                    return tag != tag2 ? tag - tag2 : 0;
                }
                return 1;
            }

            /// <summary>
            /// The cast lets null through as null, which then sorts first. An object of any other
            /// type makes the cast throw InvalidCastException.
            /// </summary>
            public int CompareTo(object obj) {
                return this.CompareTo((DatasetManagement.PathType)obj);
            }

            /// <summary>
            /// The comparer argument is not consulted; the ordering is the same tag difference as
            /// the typed CompareTo.
            /// </summary>
            public int CompareTo(object obj, global::System.Collections.IComparer comp) {
                DatasetManagement.PathType pathType = (DatasetManagement.PathType)obj;
                if (this == (DatasetManagement.PathType)null) {
                    return !(pathType == (DatasetManagement.PathType)null) ? -1 : 0;
                }
                if (!((DatasetManagement.PathType)obj == (DatasetManagement.PathType)null)) {
                    int tag = this._tag;
                    int tag2 = pathType._tag;
                    return (tag != tag2) ? (tag - tag2) : 0;
                }
                return 1;
            }

            /// <summary>
            /// The hash is the tag itself, so values are 0, 1 or 2, and null also hashes to 0.
            /// Equal tags always give equal hashes, which matches Equals.
            /// </summary>
            public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
                return (this == (DatasetManagement.PathType)null) ? 0 : this._tag;
            }

            /// <summary>
            /// Delegates to the comparer overload, whose result does not depend on the comparer
            /// passed.
            /// </summary>
            public sealed override int GetHashCode() {
                return this.GetHashCode((global::System.Collections.IEqualityComparer)LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Two nulls are equal, and null never equals a non-null value; otherwise only the tags
            /// are compared and comp is ignored.
            /// </summary>
            public bool Equals(DatasetManagement.PathType obj, global::System.Collections.IEqualityComparer comp) {
                if (this == (DatasetManagement.PathType)null) {
                    return obj == (DatasetManagement.PathType)null;
                }
                if (obj != (DatasetManagement.PathType)null) {
                    int tag = this._tag;
                    int tag2 = obj._tag;
                    return tag == tag2;
                }
                return false;
            }

            /// <summary>
            /// A null argument or any non-PathType object gives false before the tag comparison
            /// runs.
            /// </summary>
            public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
                DatasetManagement.PathType pathType = this;
                DatasetManagement.PathType pathType2 = obj as DatasetManagement.PathType;
                return pathType2 != null && pathType.Equals(pathType2, comp);
            }

            /// <summary>
            /// Same tag-only rule as the comparer overload.
            /// </summary>
            public bool Equals(DatasetManagement.PathType obj) {
                if (this == (DatasetManagement.PathType)null) {
                    return obj == (DatasetManagement.PathType)null;
                }
                if (obj != (DatasetManagement.PathType)null) {
                    int tag = this._tag;
                    int tag2 = obj._tag;
                    return tag == tag2;
                }
                return false;
            }

            /// <summary>
            /// Returns false for null or for an object of another type.
            /// </summary>
            public sealed override bool Equals(object obj) {
                DatasetManagement.PathType pathType = obj as DatasetManagement.PathType;
                return pathType != null && this.Equals(pathType);
            }
        }

        /// <summary>
        /// Wraps a node in a chain of new parent folders, one per pair of consecutive separator
        /// positions in path, starting from separator number startSepNum. The result is the
        /// outermost new folder, or the node itself when nothing needs wrapping.
        /// </summary>
        [Serializable]
        internal sealed class WrapInParentFolders : OptimizedClosures.FSharpFunc<global::System.Collections.Generic.IReadOnlyCollection<int>, int, IOpenedDatasetNode, IOpenedDatasetNode> {
            /// <summary>
            /// Shared id counter, read and advanced once for every folder created.
            /// </summary>
            public FSharpRef<int> nextNodeId;

            /// <summary>
            /// Full path whose separator positions are listed in sepIndices; folder paths and names
            /// are cut from it.
            /// </summary>
            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal WrapInParentFolders(FSharpRef<int> nextNodeId, string path) {
                this.nextNodeId = nextNodeId;
                this.path = path;
            }

            /// <summary>
            /// Example: path "a/b/c/f" with sepIndices [1,3,5] and startSepNum 0 gives pairs (1,3)
            /// and (3,5). FoldBack handles (3,5) first, making folder "c" around node, then (1,3),
            /// making folder "b" around "c", so inner folders get the lower ids. When startSepNum
            /// is the last index only one separator remains, no pair exists, and node comes back
            /// unchanged.
            /// </summary>
            public override IOpenedDatasetNode Invoke(global::System.Collections.Generic.IReadOnlyCollection<int> sepIndices, int startSepNum, IOpenedDatasetNode node) {
                return (startSepNum != sepIndices.Count - 1) ? SeqModule.FoldBack<Tuple<int, int>, IOpenedDatasetNode>(new CreateParentFolder(this.nextNodeId, this.path), SeqModule.Pairwise<int>(SeqModule.Skip<int>(startSepNum, sepIndices)), node) : node;
            }
        }

        /// <summary>
        /// Fold step for WrapInParentFolders: builds one folder between two separator positions,
        /// holding the already-built child as its only entry.
        /// </summary>
        [Serializable]
        internal sealed class CreateParentFolder : OptimizedClosures.FSharpFunc<Tuple<int, int>, IOpenedDatasetNode, IOpenedDatasetNode> {
            public FSharpRef<int> nextNodeId;

            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal CreateParentFolder(FSharpRef<int> nextNodeId, string path) {
                this.nextNodeId = nextNodeId;
                this.path = path;
            }

            /// <summary>
            /// For the pair (3,5) on "a/b/c/f" this takes the next id and builds a folder with
            /// prefix "a/b/c/", which includes the closing separator, and segment text "c".
            /// </summary>
            public override IOpenedDatasetNode Invoke(Tuple<int, int> tupledArg, IOpenedDatasetNode childNode) {
                int startSep = tupledArg.Item1;
                int endSep = tupledArg.Item2;
                // The current counter value becomes this folder's id, and the counter moves on by
                // one so the next folder gets a fresh id.
                int result = this.nextNodeId.contents;
                this.nextNodeId.contents = this.nextNodeId.contents + 1;
                return new OpenedFolder(result, this.path.Substring(0, endSep + 1), this.path.Substring(startSep + 1, endSep - startSep - 1), new IOpenedDatasetNode[1]{
            childNode
        });
            }
        }

        /// <summary>
        /// Adds the XER file at path to the root array. It returns the file node's id and the root
        /// array, which is either the original, a copy with one folder replaced, or a new array
        /// with the file inserted in sorted order.
        /// </summary>
        [Serializable]
        internal sealed class AddXerFileToRootNodes : FSharpFunc<global::Da.Shared.IOpenedDatasetNode[], Tuple<int, global::Da.Shared.IOpenedDatasetNode[]>> {
            /// <summary>
            /// Separator positions filled by fillSepIndices before being passed to
            /// addXerFileToFolder; its contents are overwritten on each use.
            /// </summary>
            public global::System.Collections.Generic.List<int> sepIndicesBuffer;
            public FSharpRef<int> nextNodeId;
            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddXerFileToRootNodes(global::System.Collections.Generic.List<int> sepIndicesBuffer, FSharpRef<int> nextNodeId, string path) {
                this.sepIndicesBuffer = sepIndicesBuffer;
                this.nextNodeId = nextNodeId;
                this.path = path;
            }

            /// <summary>
            /// Only the first matching root is used: either a folder whose normalized path is a
            /// prefix of path, or an XER file node with exactly this path.
            /// </summary>
            public override Tuple<int, IOpenedDatasetNode[]> Invoke(IOpenedDatasetNode[] rootNodes) {
                FSharpOption<int> foundIndex = ArrayModule.TryFindIndex<IOpenedDatasetNode>(new MatchesXerFilePath(this.path), rootNodes);
                FSharpOption<Tuple<int, IOpenedDatasetNode>> foundEntry;
                // Pairs the index with the node, so the folder branch can later write the
                // replacement into the same slot.
                if (foundIndex != null) {
                    int index = foundIndex.Value;
                    foundEntry = FSharpOption<Tuple<int, IOpenedDatasetNode>>.Some(new Tuple<int, IOpenedDatasetNode>(index, rootNodes[index]));
                }
                else {
                    foundEntry = null;
                }
                if (foundEntry != null) {
                    IOpenedDatasetNode foundNode = foundEntry.Value.Item2;
                    if (foundNode is OpenedFolder) {
                        OpenedFolder openedFolder = (OpenedFolder)foundNode;
                        int folderIndex = foundEntry.Value.Item1;
                        // Collects separator positions of path from the folder's last character
                        // onward, so the nested add works only on the part of the path below that
                        // folder.
                        DatasetManagement.fillSepIndices(this.sepIndicesBuffer, this.path, openedFolder.normalizedPath.Length - 1, false);
                        // Starts at -1 and keeps that value unless addXerFileToFolder writes the
                        // id of the node it found or created.
                        FSharpRef<int> newNodeId = new FSharpRef<int>(-1);
                        OpenedFolder node = DatasetManagement.addXerFileToFolder(this.nextNodeId, newNodeId, openedFolder, this.path, this.sepIndicesBuffer, 0);
                        int contents;
                        IOpenedDatasetNode[] rootNodes2;
                        // If the same folder instance comes back, the tree did not change, and the
                        // original array is returned so callers can see that by reference.
                        if (FSharpFunc<OpenedFolder, OpenedFolder>.InvokeFast(UtilFs.General.isSameObject<OpenedFolder>(), openedFolder, node))
                            return new Tuple<int, IOpenedDatasetNode[]>(newNodeId.contents, rootNodes);
                        contents = newNodeId.contents;
                        IOpenedDatasetNode openedFolder2 = node;
                        // Copy-on-write: the caller's array stays untouched and only the copy
                        // holds the rebuilt folder.
                        rootNodes2 = ArrayModule.Copy<IOpenedDatasetNode>(rootNodes);
                        rootNodes2[folderIndex] = openedFolder2;
                        return new Tuple<int, IOpenedDatasetNode[]>(contents, rootNodes2);
                    }
                    // The file is already a root, so its existing id is returned and no node is
                    // created.
                    if (foundNode is OpenedXerFile) {
                        OpenedXerFile openedXerFile = (OpenedXerFile)foundNode;
                        return new Tuple<int, IOpenedDatasetNode[]>(openedXerFile.nodeId, rootNodes);
                    }
                }
                // Reached when no root covers the path. The file becomes a new root, built with
                // path for both path arguments and an id from the shared counter.
                OpenedXerFile openedXerFile2 = DatasetManagement.createXerFileNode(this.nextNodeId, this.path, this.path);
                // insertIntoOrderedArray receives the node comparer, so the new root lands at its
                // sorted position among the existing roots.
                return new Tuple<int, IOpenedDatasetNode[]>(openedXerFile2.nodeId, DatasetManagement.insertIntoOrderedArray<IOpenedDatasetNode>(DatasetManagement.NodeComparerC.Instance.Invoke, openedXerFile2, rootNodes));
            }
        }

        /// <summary>
        /// Match test used by AddXerFileToRootNodes to pick the root a XER path belongs under or
        /// equals.
        /// </summary>
        [global::System.Serializable]
        internal sealed class MatchesXerFilePath : global::Microsoft.FSharp.Core.FSharpFunc<IOpenedDatasetNode, bool> {
            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MatchesXerFilePath(string path) {
                this.path = path;
            }

            /// <summary>
            /// A folder matches by prefix, so a folder with normalized path "x/" matches
            /// "x/y/z.xer". A file matches only on the exact ordinal string. Any other node type
            /// never matches.
            /// </summary>
            public override bool Invoke(IOpenedDatasetNode node) {
                if (node is OpenedFolder) {
                    OpenedFolder openedFolder = (OpenedFolder)node;
                    // string.StartsWith with no comparison argument compares using the current
                    // culture.
                    return this.path.StartsWith(openedFolder.normalizedPath);
                }
                if (node is OpenedXerFile) {
                    OpenedXerFile openedXerFile = (OpenedXerFile)node;
                    return string.Equals(this.path, openedXerFile.path);
                }
                return false;
            }
        }

        /// <summary>
        /// Root-order comparer that adds nothing of its own; it defers entirely to
        /// compareOpenedDatasetNodes. Instance is a shared stateless singleton.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NodeComparerA : OptimizedClosures.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode, int> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NodeComparerA() { }
            public override int Invoke(IOpenedDatasetNode node1, IOpenedDatasetNode node2) {
                return DatasetManagement.compareOpenedDatasetNodes(node1, node2);
            }
            internal static readonly DatasetManagement.NodeComparerA Instance = new DatasetManagement.NodeComparerA();
        }

        /// <summary>
        /// Same delegation to compareOpenedDatasetNodes, with its own singleton.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NodeComparerB : OptimizedClosures.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode, int> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NodeComparerB() { }
            public override int Invoke(IOpenedDatasetNode node1, IOpenedDatasetNode node2) {
                return DatasetManagement.compareOpenedDatasetNodes(node1, node2);
            }
            internal static readonly DatasetManagement.NodeComparerB Instance = new DatasetManagement.NodeComparerB();
        }

        /// <summary>
        /// Comparer passed to insertIntoOrderedArray when a new XER file root is inserted.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NodeComparerC : OptimizedClosures.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode, int> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NodeComparerC() { }
            public override int Invoke(IOpenedDatasetNode node1, IOpenedDatasetNode node2) {
                return DatasetManagement.compareOpenedDatasetNodes(node1, node2);
            }
            internal static readonly DatasetManagement.NodeComparerC Instance = new DatasetManagement.NodeComparerC();
        }

        /// <summary>
        /// Adds a folder path to the root array. It returns the folder node's id and the root
        /// array, either unchanged, copied with one ancestor replaced, or rebuilt with a new root
        /// folder that adopts existing roots lying under it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class AddFolderToRootNodes : global::Microsoft.FSharp.Core.FSharpFunc<global::Da.Shared.IOpenedDatasetNode[], global::System.Tuple<int, global::Da.Shared.IOpenedDatasetNode[]>> {
            /// <summary>
            /// Ids of roots moved into a newly created folder. It is cleared at the start of that
            /// branch, filled by MoveUnderNewFolder, and then read when the moved roots are
            /// filtered out.
            /// </summary>
            public global::System.Collections.Generic.HashSet<int> movedNodeIds;

            public global::System.Collections.Generic.List<int> sepIndicesBuffer;

            public FSharpRef<int> nextNodeId;

            public string path;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal AddFolderToRootNodes(global::System.Collections.Generic.HashSet<int> movedNodeIds, global::System.Collections.Generic.List<int> sepIndicesBuffer, FSharpRef<int> nextNodeId, string path) {
                this.movedNodeIds = movedNodeIds;
                this.sepIndicesBuffer = sepIndicesBuffer;
                this.nextNodeId = nextNodeId;
                this.path = path;
            }

            /// <summary>
            /// The normalized form is used for every lookup and comparison; the raw path is used
            /// only for the new folder's trimmed text.
            /// </summary>
            public override Tuple<int, IOpenedDatasetNode[]> Invoke(IOpenedDatasetNode[] rootNodes) {
                string normalizedPath = DatasetManagement.normalize(this.path);
                // IsAncestorFolder matches only folders, so the cast below cannot fail. The first
                // folder whose path is a prefix, the same folder included, is taken.
                FSharpOption<int> foundIndex = ArrayModule.TryFindIndex<IOpenedDatasetNode>(new IsAncestorFolder(normalizedPath), rootNodes);
                if (foundIndex != null) {
                    int index = foundIndex.Value;
                    OpenedFolder openedFolder = (OpenedFolder)rootNodes[index];
                    // The exact folder is already a root, so its id is returned and nothing is
                    // added.
                    if (string.Equals(openedFolder.normalizedPath, normalizedPath))
                        return new Tuple<int, IOpenedDatasetNode[]>(openedFolder.nodeId, rootNodes);
                    // The trailing flag is true here and false for XER files; positions are
                    // gathered from the ancestor's last character onward.
                    DatasetManagement.fillSepIndices(this.sepIndicesBuffer, normalizedPath, openedFolder.normalizedPath.Length - 1, true);
                    FSharpRef<int> newNodeId = new FSharpRef<int>(-1);
                    OpenedFolder node = DatasetManagement.addFolderToFolder(this.nextNodeId, newNodeId, openedFolder, normalizedPath, this.sepIndicesBuffer, 0);
                    int contents;
                    IOpenedDatasetNode[] rootNodes2;
                    // The same instance back means no change, so the original array is kept.
                    // Otherwise the copy receives the new folder at the ancestor's index.
                    if (FSharpFunc<OpenedFolder, OpenedFolder>.InvokeFast(UtilFs.General.isSameObject<OpenedFolder>(), openedFolder, node))
                        return new Tuple<int, IOpenedDatasetNode[]>(newNodeId.contents, rootNodes);
                    contents = newNodeId.contents;
                    IOpenedDatasetNode openedFolder2 = node;
                    rootNodes2 = ArrayModule.Copy<IOpenedDatasetNode>(rootNodes);
                    rootNodes2[index] = openedFolder2;
                    return new Tuple<int, IOpenedDatasetNode[]>(contents, rootNodes2);
                }
                // The set is reused across calls, so stale ids from an earlier add must be removed
                // before Choose records new ones.
                this.movedNodeIds.Clear();
                // Array.choose runs eagerly, so by the next line every root it adopted is both in
                // children and recorded in movedNodeIds.
                IOpenedDatasetNode[] children = ArrayModule.Choose<IOpenedDatasetNode, IOpenedDatasetNode>(new MoveUnderNewFolder(this.movedNodeIds, this.sepIndicesBuffer, this.nextNodeId, normalizedPath), rootNodes);
                // The new folder's id is taken only after the adoption pass, so any ids handed out
                // during that pass are lower than this one.
                int folderNodeId = this.nextNodeId.contents;
                this.nextNodeId.contents = this.nextNodeId.contents + 1;
                // Example: path "a/b/" gives the trimmed text "a/b".
                // Path.TrimEndingDirectorySeparator removes one trailing separator but leaves a
                // root path such as "/" as is.
                OpenedFolder newFolder = new OpenedFolder(folderNodeId, normalizedPath, Path.TrimEndingDirectorySeparator(this.path), children);
                int newFolderId = newFolder.nodeId;
                // Drops the adopted roots from the top level by id, so each of them now appears
                // only under the new folder.
                IOpenedDatasetNode[] rootNodes3 = ArrayModule.Filter<IOpenedDatasetNode>(FuncConvert.FromFunc<IOpenedDatasetNode, bool>(node => !this.movedNodeIds.Contains(node.Id)), rootNodes);
                // Inserts the new folder into the filtered roots at its sorted position, using
                // NodeComparerD.
                return new Tuple<int, IOpenedDatasetNode[]>(newFolderId, DatasetManagement.insertIntoOrderedArray<IOpenedDatasetNode>(DatasetManagement.NodeComparerD.Instance.Invoke, newFolder, rootNodes3));
            }
        }

        /// <summary>
        /// Predicate for AddFolderToRootNodes: true for a folder whose normalized path is a prefix
        /// of, or equal to, the target; false for every non-folder node.
        /// </summary>
        [global::System.Serializable]
        internal sealed class IsAncestorFolder : global::Microsoft.FSharp.Core.FSharpFunc<IOpenedDatasetNode, bool> {
            public string normalizedPath;

            [global::System.Diagnostics.DebuggerNonUserCode]
            internal IsAncestorFolder(string normalizedPath) {
                this.normalizedPath = normalizedPath;
            }

            public override bool Invoke(IOpenedDatasetNode node) {
                OpenedFolder? openedFolder = node as OpenedFolder;
                if (openedFolder != null) {
                    // Culture-sensitive StartsWith, the same as in MatchesXerFilePath.
                    return this.normalizedPath.StartsWith(openedFolder.normalizedPath);
                }
                return false;
            }
        }

        /// <summary>
        /// Comparer passed to insertIntoOrderedArray when a new root folder is inserted.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NodeComparerD : OptimizedClosures.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode, int> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NodeComparerD() { }
            public override int Invoke(IOpenedDatasetNode node1, IOpenedDatasetNode node2) {
                return DatasetManagement.compareOpenedDatasetNodes(node1, node2);
            }
            internal static readonly DatasetManagement.NodeComparerD Instance = new DatasetManagement.NodeComparerD();
        }

        /// <summary>
        /// Another instance of the same delegation to compareOpenedDatasetNodes, with its own
        /// singleton.
        /// </summary>
        [global::System.Serializable]
        internal sealed class NodeComparerE : OptimizedClosures.FSharpFunc<IOpenedDatasetNode, IOpenedDatasetNode, int> {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal NodeComparerE() { }
            public override int Invoke(IOpenedDatasetNode node1, IOpenedDatasetNode node2) {
                return DatasetManagement.compareOpenedDatasetNodes(node1, node2);
            }
            internal static readonly DatasetManagement.NodeComparerE Instance = new DatasetManagement.NodeComparerE();
        }

        [Serializable]
        internal sealed partial class MoveUnderNewFolder : global::Microsoft.FSharp.Core.FSharpFunc<IOpenedDatasetNode, global::Microsoft.FSharp.Core.FSharpOption<IOpenedDatasetNode>> {
            /// <summary>
            /// Same set as in AddFolderToRootNodes, held by reference, so ids recorded here decide
            /// which roots that closure later filters out.
            /// </summary>
            public global::System.Collections.Generic.HashSet<int> movedNodeIds;

            /// <summary>
            /// Shared separator buffer, reused from the owning AddFolderToRootNodes.
            /// </summary>
            public global::System.Collections.Generic.List<int> sepIndicesBuffer;

            /// <summary>
            /// Shared id counter, the same reference used by every other closure here.
            /// </summary>
            public FSharpRef<int> nextNodeId;

            /// <summary>
            /// Normalized path of the folder being created; the roots are checked against it during
            /// Array.choose.
            /// </summary>
            public string normalizedPath;

            /// <summary>
            /// Stores the shared objects by reference; none of them is copied.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal MoveUnderNewFolder(HashSet<int> movedNodeIds, List<int> sepIndicesBuffer, FSharpRef<int> nextNodeId, string normalizedPath) {
                this.movedNodeIds = movedNodeIds;
                this.sepIndicesBuffer = sepIndicesBuffer;
                this.nextNodeId = nextNodeId;
                this.normalizedPath = normalizedPath;
            }
        }
    }
}
