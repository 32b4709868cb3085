/*
 * Tracks one export run for the dialog and turns its outcome into a message for the user plus an
 * error flag. StartExport clears the last outcome and resets progress before a run, and StopExport
 * records the new outcome after it. SetResult and ClearResult can also be called on their own.
 * Every change is announced through the property-changed event `ev`, which is declared in the
 * dialog's other part, so bound views refresh.
 */
using System.ComponentModel;
using Microsoft.FSharp.Core;

namespace Da.Report;

public static partial class Core
{
    /// <summary>The export dialog's run: whether one is under way, and the last one's outcome.</summary>
    public sealed partial class ExportVM
    {
        public bool IsExporting { get; private set; }

        public string ResultMessage { get; private set; } = "";

        public bool ResultMessageIsError { get; private set; }

        /// <summary>
        /// Raises PropertyChanged once for each name, in the order the names are given.
        /// </summary>
        void changed(params string[] names)
        {
            foreach (var name in names)
                ev.Trigger(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>A run begins: no outcome yet, nothing done.</summary>
        public void StartExport()
        {
            // IsExporting is already true when ClearResult and the PercentComplete setter raise
            // their notifications, and its own notification is raised last.
            IsExporting = true;
            ClearResult();
            PercentComplete = 0;
            changed(nameof(IsExporting));
        }

        /// <summary>The run ended with the given outcome.</summary>
        public void StopExport(Types.Cancellable<FSharpValueOption<ExportError>> result)
        {
            IsExporting = false;
            SetResult(result);
            changed(nameof(IsExporting));
        }

        /// <summary>The outcome shown: done, cancelled, or why the workbook wasn't written.</summary>
        public void SetResult(Types.Cancellable<FSharpValueOption<ExportError>> result)
        {
            // Only a Complete result can carry an error. Any other result, a cancelled one
            // included, leaves error as ValueNone, so ResultMessageIsError ends up false.
            var error = result is Types.Cancellable<FSharpValueOption<ExportError>>.Complete complete ? complete.Item : FSharpValueOption<ExportError>.ValueNone;
            ResultMessageIsError = error.IsSome;
            // Cancellation is tested first and success second. An error whose tag has no case
            // below, such as SaveAsFailedUnknown (3) or Unknown (6), gets the generic save
            // message.
            ResultMessage = result.IsCanceled ? "The export was cancelled." : error.IsNone ? "The report was exported." : error.Item.Tag switch
            {
                ExportError.Tags.CouldNotCreateDirectory => "The folder could not be created.",
                ExportError.Tags.DirectoryOverwriteScanFailed => "The folder could not be read.",
                ExportError.Tags.SaveAsFailedLockedByOtherProcess => "The workbook is open in another program.",
                ExportError.Tags.SaveAsFailedDueToExtensionNotXLSM => "A workbook with macros must end in .xlsm.",
                ExportError.Tags.SaveAsFailedDueToExtensionNotXLSX => "A workbook without macros must end in .xlsx.",
                _ => "The workbook could not be saved.",
            };
            changed(nameof(ResultMessage), nameof(ResultMessageIsError));
        }

        /// <summary>No outcome shown.</summary>
        public void ClearResult()
        {
            (ResultMessage, ResultMessageIsError) = ("", false);
            changed(nameof(ResultMessage), nameof(ResultMessageIsError));
        }
    }
}
