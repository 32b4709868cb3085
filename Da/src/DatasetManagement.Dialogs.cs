using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace Da;

// The dialog's steps that show a window of their own. They name WPF types, so each stands in a
// method of its own, out of the update's way.
public static partial class DatasetManagement
{
    /// <summary>The .xer files the user picks, or None.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FSharpAsync<FSharpOption<string[]>> browseForFiles() =>
        FSharpAsync.AwaitTask(Task.FromResult(openXerFileDialog()));

    /// <summary>The folder the user picks, or None.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FSharpAsync<FSharpOption<string>> browseForFolder() =>
        FSharpAsync.AwaitTask(Task.FromResult(openDatabaseDialog()));

    /// <summary>
    /// Lets the user pick a folder of .xer files. An owner window keeps the dialog in front of
    /// it; without one the dialog has no owner.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FSharpOption<string> showOpenDatabaseDialog(System.Windows.Window owner)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = "Add a folder of .xer files" };
        var res = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
        return res == true ? FSharpOption<string>.Some(dialog.FolderName) : null;
    }

    /// <summary>Asks before a stored analysis set is removed; true on OK.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool confirmRemoveStoredDataset(string text) =>
        System.Windows.MessageBox.Show(text, "Remove Analysis Set", System.Windows.MessageBoxButton.OKCancel,
            System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.OK;

    /// <summary>Lets the user pick a folder, starting in the given one when it exists; None when cancelled.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static FSharpOption<string> chooseFolder(string title, string initialFolder)
    {
        var dialog = new Microsoft.Win32.OpenFolderDialog { Title = title };
        if (!string.IsNullOrEmpty(initialFolder) && System.IO.Directory.Exists(initialFolder))
            dialog.InitialDirectory = initialFolder;
        return dialog.ShowDialog() == true ? FSharpOption<string>.Some(dialog.FolderName) : null;
    }

    /// <summary>Shows a message the user acknowledges.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void showMessage(string text) => System.Windows.MessageBox.Show(text);
}
