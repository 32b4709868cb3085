/*
 * Dataset management messages modelled as an F# union, with each instance carrying an integer tag
 * that fixes its case. The Is properties answer which case a message is purely by comparing that
 * tag. Cases with no data are single shared instances created once in static fields and handed out
 * by the case properties, so every read of LoadDialog yields the same object. Cases with data are
 * built by the New factories, each of which allocates a case-specific subclass and passes the
 * payload through. Any code that switches on Tag depends on these numbers staying exactly as
 * assigned.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
[Serializable]
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[DebuggerDisplay("{__DebugDisplay(),nq}")]
[CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
public partial class Msg
{
    /// <summary>
    /// The case number is fixed at construction and is readonly, so a message never changes case
    /// after it is built.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly int _tag;
    /// <summary>
    /// This is the public read of the case number, and every Is property below is just a comparison
    /// against it.
    /// </summary>
    public int Tag { get { return _tag; } }

    /// <summary>
    /// Internal, so outside code cannot create a message with an arbitrary tag. DynamicDependency
    /// keeps Msg's fields, nested types and properties from being trimmed whenever this constructor
    /// is kept.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
    [DebuggerNonUserCode]
    internal Msg(int _tag)
    {
        // Whatever tag is stored here decides which Is property is true. For the shared instances
        // below the tag is given explicitly, for example 0 for LoadDialog.
        this._tag = _tag;
    }

    /// <summary>
    /// Created once when Msg is initialised, and LoadDialog returns this same instance every time.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_LoadDialog = new Msg(0);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg LoadDialog
    {
        // CompilationMapping records this getter as union case 0, which must agree with the tag 0
        // given to the shared instance.
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        get
        {
            return _unique_LoadDialog;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLoadDialog
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 0; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
    [DebuggerNonUserCode]
    public static Msg NewLoadDialogCompletedOrCanceled(FSharpOption<global::Da.DatasetManagement.OpenProjectModel> item)
    {
        return new LoadDialogCompletedOrCanceled (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsLoadDialogCompletedOrCanceled
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 1; }
    }

    /// <summary>
    /// Tag 2 is used both here and in the IsCancelDialog check, so the two must change together.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_CancelDialog = new Msg(2);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg CancelDialog
    {
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        get
        {
            // Returns the shared instance, so two reads of CancelDialog are the same object and
            // compare equal by reference.
            return _unique_CancelDialog;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsCancelDialog
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 2; }
    }

    /// <summary>
    /// BrowseForFiles (3) and BrowseForFolder (4) carry no data, while BrowseForFilesCompleted and
    /// BrowseForFolderCompleted, which do carry data, occupy tags 5 and 6.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_BrowseForFiles = new Msg(3);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg BrowseForFiles
    {
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
        get
        {
            return _unique_BrowseForFiles;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsBrowseForFiles
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 3; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_BrowseForFolder = new Msg(4);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg BrowseForFolder
    {
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
        get
        {
            return _unique_BrowseForFolder;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsBrowseForFolder
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 4; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
    [DebuggerNonUserCode]
    public static Msg NewBrowseForFilesCompleted(FSharpOption<string[]> item)
    {
        return new BrowseForFilesCompleted (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsBrowseForFilesCompleted
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 5; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
    [DebuggerNonUserCode]
    public static Msg NewBrowseForFolderCompleted(FSharpOption<string> item)
    {
        return new BrowseForFolderCompleted (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsBrowseForFolderCompleted
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 6; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 7)]
    [DebuggerNonUserCode]
    public static Msg NewDropFiles(string[] item)
    {
        return new DropFiles (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsDropFiles
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 7; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 8)]
    [DebuggerNonUserCode]
    public static Msg NewRemoveNode(int item)
    {
        return new RemoveNode (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsRemoveNode
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 8; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 9)]
    [DebuggerNonUserCode]
    public static Msg NewSetNodeIsActive(int item1, bool item2)
    {
        return new SetNodeIsActive (item1, item2);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSetNodeIsActive
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 9; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 10)]
    [DebuggerNonUserCode]
    public static Msg NewSetSnapshotIsActive(int item1, bool item2)
    {
        return new SetSnapshotIsActive (item1, item2);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSetSnapshotIsActive
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 10; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 11)]
    [DebuggerNonUserCode]
    public static Msg NewSetAllSnapshotsAreActive(bool item)
    {
        return new SetAllSnapshotsAreActive (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsSetAllSnapshotsAreActive
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 11; }
    }

    /// <summary>
    /// Tag 12 carries no data, so it is shared in the same way as LoadDialog.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_OpenNewDataset = new Msg(12);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg OpenNewDataset
    {
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 12)]
        get
        {
            return _unique_OpenNewDataset;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsOpenNewDataset
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 12; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 13)]
    [DebuggerNonUserCode]
    public static Msg NewOpenStoredDataset(int _id)
    {
        return new OpenStoredDataset (_id);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsOpenStoredDataset
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 13; }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_RequestQuickLoad = new Msg(14);

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static Msg RequestQuickLoad
    {
        [DebuggerNonUserCode, CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 14)]
        get
        {
            return _unique_RequestQuickLoad;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsRequestQuickLoad
    {
        // Reads only the tag, since RequestQuickLoad carries no data to inspect.
        [DebuggerNonUserCode]
        get { return this.Tag == 14; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 15)]
    [DebuggerNonUserCode]
    public static Msg NewRemoveStoredDataset(int item)
    {
        return new RemoveStoredDataset (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsRemoveStoredDataset
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 15; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 16)]
    [DebuggerNonUserCode]
    public static Msg NewRemoveStoredDatasetCompleted(int item)
    {
        return new RemoveStoredDatasetCompleted (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsRemoveStoredDatasetCompleted
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 16; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 17)]
    [DebuggerNonUserCode]
    public static Msg NewUpdateAnalysisSetName(string item)
    {
        return new UpdateAnalysisSetName (item);
    }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public bool IsUpdateAnalysisSetName
    {
        [DebuggerNonUserCode]
        get { return this.Tag == 17; }
    }

    [CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 18)]
    [DebuggerNonUserCode]
    public static Msg NewUpdateAnalysisSetEncodingIdx(int item)
    {
        return new UpdateAnalysisSetEncodingIdx (item);
    }

    /// <summary>
    /// The remaining shared instances are given fixed tags that are not consecutive, such as 20
    /// followed by 25, and 26 followed by 28. Each number must still match the case it stands for,
    /// so they cannot be renumbered to close the gaps.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_MakeCurrentEncodingDefault = new Msg(19);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_LoadDataset = new Msg(20);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_CancelUnalignedActivities = new Msg(25);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_SubmitUnalignedActivities = new Msg(26);

    /// <summary>
    /// CancelRdaConversion (28) and SubmitRdaConversion (29) sit next to each other, as do 25 and
    /// 26 for the unaligned activities and 30/31 and 32/33 for the two dialogs.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_CancelRdaConversion = new Msg(28);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_SubmitRdaConversion = new Msg(29);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_ShowExportXerCatalogDialog = new Msg(30);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_CloseExportXerCatalogDialog = new Msg(31);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_ShowScheduleMergeDialog = new Msg(32);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_CloseScheduleMergeDialog = new Msg(33);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_ObfuscateDataset = new Msg(34);

    /// <summary>
    /// NoOp carries tag 39, and like the other data-less cases it is one instance reused for every
    /// use.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Msg _unique_NoOp = new Msg(39);
}
}
