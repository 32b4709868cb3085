/*
 * Drives the license-key, telemetry and about screens, which all share one window. Construction
 * wraps the file store and the license service in an adapter, builds a LicensingVM over it and
 * runs its Init. It then reads the telemetry switch file, creating it as enabled when it is
 * missing, and snapshots the active key. ShowDialog records the telemetry mode, picks the visible
 * screen, starts the licensing workflow for the license-key modes and hands itself to the window
 * factory. When the workflow finishes, onLicensingWorkflowCompleted refreshes the key snapshot and
 * then either switches to the telemetry screen or closes the window.
 */
using Framework.Core;
using Framework.Views;
using KeyLibrary;
using KeyLibrary.New;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Framework;
internal class LicenseViewModel : ViewModel
{
    public LicenseViewModel(string appName, Products product, FileLicenseStore licenseStore, BelrovelLicenseService licenseService, string telemetrySwitchPath, LicenseWindowFactory windowFactory, string supportUrl, string machineId, Serilog.ILogger licensingLogger)
    {
        this.productInfo = new(product, appName);
        this.telemetrySwitchPath = telemetrySwitchPath;
        this.windowFactory = windowFactory;
        this.supportUrl = supportUrl;
        this.machineId = machineId;
        var deps = new LicensingVMDependencies(licenseStore, licenseService);
        // onLicensingWorkflowCompleted is passed as the completion callback, and that callback is
        // the only place after construction where activeKey is refreshed.
        this.licensingVM = new(productInfo, deps, licensingLogger, this.onLicensingWorkflowCompleted, machineId);

        this.licensingVM.Init();

        this.OkCommand = this.Command(_ => this.ok());
        this.CopyTextCommand = this.Command(this.copyText);
        this.OpenUrlCommand = this.Command(this.openUrl);

        this.Title = appName;

        //---persist the last form the telemetry prompt was in
        try
        {
            // Only a file whose whole content is exactly "t" counts as enabled, so "f", an empty
            // file or "t" followed by a newline all read as disabled. If the file exists but
            // reading it throws, the swallowed exception leaves the field at its default of false.
            if (File.Exists(telemetrySwitchPath))
            {
                this.isTelemetryEnabled = (File.ReadAllText(telemetrySwitchPath) == "t");
            }
            else
            {
                //-----by default, everyone is opted in. If the switch file is missing (for example
                //-----because the AppData files were deleted) the opt-in is reinitialized to its
                //-----default value.
                this.isTelemetryEnabled = true;
                // The backing field is set directly, so neither change notification nor
                // persistTelemetrySetting runs here. The file is written by hand instead.
                File.WriteAllText(telemetrySwitchPath, "t");
            }
        }
        catch { }

        // This snapshot is taken after Init. ActiveKey keeps this value until a workflow
        // completes, even if LicensingVM's own key changes in between.
        activeKey = licensingVM.ActiveLicenseKey;
    }

    public LicenseKey ActiveKey => this.activeKey;
    private KeyLibrary.LicenseKey activeKey = null;

    public void ShowDialog(TelemetryPromptModes mode, object ownerWindow = null)
    {
        // The mode is stored so that onLicensingWorkflowCompleted can later decide whether to move
        // on to the telemetry page.
        this.telemetryMode = mode;
        // Both license-key modes show the key screen and restart the workflow. ShowOnly leaves the
        // workflow alone and does not reveal the telemetry page when the about screen is already
        // on, which is how the about view reuses this call. Any other value matches no case and
        // keeps the current visibility.
        switch (mode)
        {
            case TelemetryPromptModes.ShowOnFirstKeyInstall:
            case TelemetryPromptModes.NeverShow:
                this.IsLicenseKeyScreenVisible = true;
                this.IsTelemetryScreenVisible = false;
                licensingVM.EnterWorkflow();
                break;
            case TelemetryPromptModes.ShowOnly:
                this.IsLicenseKeyScreenVisible = false;
                if (!this.IsAboutScreenVisible) { this.IsTelemetryScreenVisible = true; }
                break;
        }

        // The window is closed through ok(), either from the OK command or from the workflow
        // completion callback.
        this.windowFactory.ShowDialog(this, ownerWindow);
    }

    private LicenseViewModel.TelemetryPromptModes telemetryMode;
    private readonly ProductInfo productInfo;
    private bool isTelemetryEnabled;
    private string machineId;
    public bool IsTelemetryEnabled
    {
        get => this.isTelemetryEnabled;
        set
        {
            // Persisting happens before SetField, even when the value has not changed.
            // persistTelemetrySetting avoids rewriting a file that already matches.
            this.persistTelemetrySetting(value);
            this.SetField(ref isTelemetryEnabled, value);
        }
    }

    private bool isLicenseKeyScreenVisible;
    public bool IsLicenseKeyScreenVisible
    {
        get => isLicenseKeyScreenVisible;
        set => this.SetField(ref isLicenseKeyScreenVisible, value);
    }

    private bool isTelemetryScreenVisible;
    public bool IsTelemetryScreenVisible
    {
        get => isTelemetryScreenVisible;
        set => this.SetField(ref isTelemetryScreenVisible, value);
    }

    private bool isAboutScreenVisible;
    public bool IsAboutScreenVisible
    {
        get => isAboutScreenVisible;
        set => this.SetField(ref isAboutScreenVisible, value);
    }

    private string title;
    public string Title
    {
        get => title;
        set => this.SetField(ref title, value);
    }

    private string appVersion;
    public string AppVersion
    {
        get => appVersion;
        set => this.SetField(ref appVersion, value);
    }

    private string checkForUpdatesUrl;
    public string CheckForUpdatesUrl
    {
        get => checkForUpdatesUrl;
        set => this.SetField(ref checkForUpdatesUrl, value);
    }


    private readonly string telemetrySwitchPath;

    private readonly LicenseWindowFactory windowFactory;
    public string AppName => this.productInfo.ProductDisplayName;
    private readonly KeyLibrary.New.LicensingVM licensingVM;
    public KeyLibrary.New.LicensingVM Licensing => this.licensingVM;
    /// <summary>
    /// LicenseDialogs reads this field directly to build the flex failure dialog.
    /// </summary>
    public readonly string supportUrl;
    public string SupportUrl => supportUrl;
    public string RenewLicenseUrl => licensingVM.RenewLicenseUrl;

    public DelegateCommand OkCommand { get; }

    public DelegateCommand CopyTextCommand { get; }

    public DelegateCommand OpenUrlCommand { get; }

    //---adapter class that forwards the licensing dependencies to the ILicenseStore and the ILicenseService
    private class LicensingVMDependencies : ILicensingDependencies, ILicenseStore, ILicenseService
    {
        private readonly ILicenseStore store;
        private readonly ILicenseService service;

        public LicensingVMDependencies(ILicenseStore store, ILicenseService service)
        {
            this.store = store;
            this.service = service;
        }

        public System.DateTime NowUtc => this.service.NowUtc;

        public Task<ActivationKeysResult> PostToActivationKeys(string name, string email, string licenseKey, CancellationToken token) => this.service.PostToActivationKeys(name, email, licenseKey, token);

        public Task<WasKeyRenewedResult> PostToWasKeyRenewed(string expiredLicenseKey, CancellationToken token) => this.service.PostToWasKeyRenewed(expiredLicenseKey, token);

        public ReadLicenseFileResult ReadLicenseFile() => this.store.ReadLicenseFile();

        public bool WriteLicenseFile(string contents) => this.store.WriteLicenseFile(contents);

        public IDisposable TryLockForRenewal(TimeSpan timeout) => this.store.TryLockForRenewal(timeout);

        public string GetExternalLicenseKeyOrActivationCode()
        {
            // A null directory leaves no folder to look in, so the method reports that there is no
            // external key.
            var directoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if(directoryPath == null) { return null; }
            // The external key is a file named "license" next to the executing assembly. Its whole
            // text is returned as read, including any trailing whitespace.
            var externalFilepath = Path.Combine(directoryPath, "license");
            if (!File.Exists(externalFilepath)) { return null; }
            return File.ReadAllText(externalFilepath);
        }

        public bool OpenUrl(string url)
        {
            // A null URL returns false without trying to launch anything. A true result means only
            // that Process.Start did not throw.
            if (url == null)
            {
                Log.Error("licensing VM requested a null url to be opened");
                return false;
            }
            try
            {
                using var _ = Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "couldn't open browser to url '{url}'", url);
            }
            return false;
        }

        public string ReadClipboard()
        {
            try
            {
                // A clipboard with no text returns an empty string, while a failure falls through
                // to null below.
                return System.Windows.Clipboard.GetText();
            }
            catch
            {
                //---code to read the clipboard somehow failed. This is a tolerable error in the user interface.
                //---the user just won't be able to paste, seems OK to me. there's no need to throw exceptions.
            }
            return null;
        }

        public bool WriteClipboard(string contents)
        {
            // Null is rejected with false and never reaches the clipboard, which keeps false
            // meaning that nothing was written.
            if(contents == null)
            {
                Log.Error("licensing VM requested writing null to the clipboard");
                return false;
            }
            
            try
            {
                System.Windows.Clipboard.SetText(contents);
                return true;
            }
            catch(Exception e)
            {
                Log.Error(e, "couldn't write to the clipboard");
            }
            return false;
        }
    }

    //-------------

    private void ok()
    {
        // Both the OK command and onLicensingWorkflowCompleted close the window through this
        // method.
        this.windowFactory.Close();
    }

    private void copyText(object text)
    {
        if (text is string textString)
        {
            try
            {
                System.Windows.Clipboard.SetText(textString);
            }
            catch (Exception e)
            {
                Log.Error(e, "couldn't write to the clipboard");
            }
        }
        else
        {
            Log.Error("asked to copy a non-string to the clipboard");
        }
    }

    private void openUrl(object url)
    {
        if (url is string urlString)
        {
            try
            {
                using var _ = Process.Start(new ProcessStartInfo { FileName = urlString, UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Error(e, "couldn't open browser to url '{url}'", url);
            }
        }
        else
        {
            Log.Error("asked to open a non-string url");
        }
    }

    private void persistTelemetrySetting(bool newValue)
    {
        try
        {
            if (newValue)
            {
                // The file is written only when it is missing or differs from "t". Setting true on
                // a file that already holds "t" does no disk write.
                if (!File.Exists(this.telemetrySwitchPath) || File.ReadAllText(this.telemetrySwitchPath) != "t") { File.WriteAllText(this.telemetrySwitchPath, "t"); }
            }
            else
            {
                // "f" is written only when the file is missing or holds exactly "t". A file with
                // other content, such as "x", already reads as disabled and is left alone.
                if (!File.Exists(this.telemetrySwitchPath) || File.ReadAllText(this.telemetrySwitchPath) == "t") { File.WriteAllText(this.telemetrySwitchPath, "f"); }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "couldn't persist telemetry setting");
        }
    }
    /// <summary>
    /// ShowOnFirstKeyInstall is the only mode that lets the completion callback switch to the
    /// telemetry page.
    /// </summary>
    public enum TelemetryPromptModes { NeverShow, ShowOnFirstKeyInstall, ShowOnly }

    private void onLicensingWorkflowCompleted(bool firstKeyInstalled)
    {
        this.activeKey = licensingVM.ActiveLicenseKey;
        // For example, with mode ShowOnFirstKeyInstall and firstKeyInstalled true, the key screen
        // hides and the telemetry screen shows while the window stays open. Every other
        // combination, including NeverShow, falls through and closes the window.
        if (this.telemetryMode == TelemetryPromptModes.ShowOnFirstKeyInstall && firstKeyInstalled)
        {
            this.IsLicenseKeyScreenVisible = false;
            this.IsTelemetryScreenVisible = true;
            return;
        }
        this.ok();
    }
}
