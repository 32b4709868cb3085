using Framework.Core;
using Framework.Views;
using KeyLibrary;
using KeyLibrary.New;
using Serilog;
using System;
using System.Threading.Tasks;
using static KeyLibrary.FlexValidator;

namespace Framework;

//---prompts and flows the user through the one-time (per license install) license activation experience
//   before the app starts up its logging.
public sealed class LicenseDialogs
{
    /// <summary>
    /// This public constructor requires a non-null session up front. The licensing view-model is
    /// then given the session's logger instead of the static one.
    /// </summary>
    public LicenseDialogs(
        string appName,
        string appVersion,
        Products product,
        string supportUrl,
        BelrovelFolders folders,
        Guid machineId,
        LogSession log)
        : this(appName, appVersion, product, supportUrl, folders, machineId,
            (log ?? throw new ArgumentNullException(nameof(log))).Logger)
    {
        this.session = log;
    }

    //---private chokepoint used by both the public ctor (with an attached session) and the
    //   pre-logging seam (before a session exists). Precondition: folders is non-null. The
    //   licensing view-model needs an ILogger at construction time; the pre-logging seam feeds
    //   it the static Serilog pipeline, the public ctor the session's logger.
    private LicenseDialogs(
        string appName,
        string appVersion,
        Products product,
        string supportUrl,
        BelrovelFolders folders,
        Guid machineId,
        Serilog.ILogger licensingLogger)
    {
        // This is the only null check on the inputs. The other strings are passed through as they
        // are.
        if (folders is null) { throw new ArgumentNullException(nameof(folders)); }

        this.appName = appName;
        this.appVersion = appVersion;
        this.product = product;
        this.machineId = machineId;

        var store = new FileLicenseStore(folders.LicenseFilePath);
        var service = new BelrovelLicenseService();

        // The machine id goes to licensing as its Guid string form. CheckLicense uses the same
        // form for the flex check, so the two stay consistent.
        licenseVm = new(appName, product, store, service, folders.TelemetrySwitchPath, new LicenseWindowFactory(), supportUrl, machineId.ToString(), licensingLogger);
    }

    //---internal factory used by AppManager to construct LicenseDialogs before the LogSession. This
    //   is effectively a seam for testing: testers can synthesize product, folders, and machineId
    //   values, walk the ctor + checkLicense / showTelemetryPrompt paths, and never think about
    //   Serilog at all. An attached LogSession can be wired afterward via AttachLog once one
    //   exists, so CheckFlexLicense and other downstream callers still reach a session.
    internal static LicenseDialogs CreateBeforeLogging(
        string appName,
        string appVersion,
        Products product,
        string supportUrl,
        BelrovelFolders folders,
        Guid machineId)
        => new(appName, appVersion, product, supportUrl, folders, machineId, Serilog.Log.Logger);

    //---late-bind a LogSession after construction. AppManager needs this because LicenseDialogs has
    //   to construct before LogSession exists (the license gate runs first). Null is rejected.
    internal void AttachLog(LogSession log)
    {
        // Calling this again replaces the session. From then on, EndTransmission and
        // ChangeIdentity target the new session.
        session = log ?? throw new ArgumentNullException(nameof(log));
    }

    private readonly string appName;
    private readonly string appVersion;
    private readonly Products product;
    private readonly Guid machineId;
    private readonly LicenseViewModel licenseVm;

    //---non-readonly because AppManager needs to construct LicenseDialogs BEFORE the LogSession
    //   (the license gate must run before logging/telemetry can start). AttachLog fills this in once
    //   the session comes online.
    private LogSession session;

    //---non-null private accessor for code paths that require a session (EndTransmission,
    //   identity changes). Throws if called before AttachLog: in production that
    //   is a caller bug, in tests it is an explicit signal that a test is missing the attach
    //   step.
    private LogSession Session => this.session ?? throw new InvalidOperationException("no log session is attached to the license dialogs");

    public AppManager.LicenseInfo GetLicenseInfo()
    {
        if (this.licenseVm == null) { return null; }
        var licensing = this.licenseVm.Licensing;
        if (licensing is null) { return null; }

        var licenseKey = licensing.CurrentLicenseKey ?? "";
        var activationId = licensing.CurrentLicenseActivationId ?? "";
        var name = this.licenseVm.ActiveKey is not null ? this.licenseVm.ActiveKey.Name : "";
        var activatedUser = licensing.CurrentLicenseActivatedUser;
        // An activated user of "N/A" or null is reported as an empty email.
        var email = activatedUser != "N/A" && activatedUser != null ? activatedUser : "";

        return new AppManager.LicenseInfo(licenseKey, activationId, name, email, licensing.CurrentLicenseExpiration, licensing.CurrentLicenseIsTrial);
    }

    public LicenseKey ActiveKey => this.licenseVm.ActiveKey;

    public bool CheckFlexLicense(
        object dialogOwnerWindow, //WPF's WindowInteropHelper.Owner takes an IntPtr as a parameter, but the callsite from Revit passes in null.
        string key,
        string name,
        string email,
        string machineId,
        string product)
    {
        // This runs the validator on the thread pool and blocks until it finishes. Neither this
        // wrapper nor its caller sets any timeout.
        var result = Task.Run(() => new KeyLibrary.FlexValidator().VerifyFlexLicense(key, name, email, machineId, product)).GetAwaiter().GetResult();
        if (result.returnCode != 200)
        {
            // The message template comes from the server's response strings, so braces in it are
            // treated as Serilog placeholders.
            Log.Error(new Exception(result.exceptionStrings.Item1), result.exceptionStrings.Item2);
            var vm = new FlexVerificationResultViewModel(this.appName, this.licenseVm.supportUrl, key, result);
            vm.Show(dialogOwnerWindow);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks for the presence of a license.
    /// </summary>
    /// <param name="dialogOwnerWindow">
    /// To give the license window a modal owner while avoiding including a WPF framework, it takes in the owner window as an object and passes it off
    /// to the LicenseWindowFactory. The ownerWindow is read like this: `var iw = new WindowInteropHelper(ownerWindow as System.Windows.Window);`.
    /// </param>
    /// <returns>
    /// false if showing the dialog resulted in no valid, installed license. true otherwise.
    /// </returns>
    public bool CheckLicense(object dialogOwnerWindow, bool alwaysShowDialog = false, bool showTelemetryPromptOnFirstKeyInstallation = true)
    {
        // A flex license is rechecked online on every call, even when it is already installed and
        // no dialog is requested.
        if (licenseVm.ActiveKey is not null && licenseVm.ActiveKey.LicenseType == LicenseTypes.FlexSubscription)
        {
            if (!CheckFlexLicense(
                dialogOwnerWindow,
                licenseVm.ActiveKey.RawKey,
                licenseVm.Licensing.NameEntry,
                licenseVm.Licensing.EmailEntry,
                this.machineId.ToString(),
                product.ToString()) )
            {
                return false;
            }
        }

        // Returning early here means the telemetry and identity checks below run only after the
        // dialog has been shown.
        if (licenseVm.ActiveKey is not null && !alwaysShowDialog) { return true; }

        var oldKey = licenseVm.ActiveKey?.RawKey;
        var wasTelemEnabled = licenseVm.IsTelemetryEnabled;

        // NeverShow is 0 and ShowOnFirstKeyInstall is 1. So 1 & 1 gives ShowOnFirstKeyInstall when
        // the flag is true, and 1 & 0 gives NeverShow when it is false.
        licenseVm.ShowDialog(LicenseViewModel.TelemetryPromptModes.ShowOnFirstKeyInstall & (showTelemetryPromptOnFirstKeyInstallation ? LicenseViewModel.TelemetryPromptModes.ShowOnFirstKeyInstall : LicenseViewModel.TelemetryPromptModes.NeverShow), dialogOwnerWindow);

        // Transmission is ended only on a true-to-false opt-out transition. Turning telemetry back
        // on never restarts it here.
        if (wasTelemEnabled && !licenseVm.IsTelemetryEnabled) { Session.EndTransmission(); }

        // A flex key enters this branch even when unchanged, so it is always revalidated and
        // logged as an identity change.
        if (oldKey != licenseVm.ActiveKey?.RawKey || licenseVm.ActiveKey?.LicenseType == LicenseTypes.FlexSubscription)
        {
            if (licenseVm.ActiveKey?.LicenseType == LicenseTypes.FlexSubscription)
            {
                if (!CheckFlexLicense(
                    dialogOwnerWindow,
                    licenseVm.ActiveKey.RawKey,
                    licenseVm.Licensing.NameEntry,
                    licenseVm.Licensing.EmailEntry,
                    this.machineId.ToString(),
                    product.ToString()))
                {
                    return false;
                }
            }
            //---persist the license key handoff into the live log session.
            Session.ChangeIdentity(licenseVm.ActiveKey?.RawKey, null);
            Log.Information("user changed license from {oldLicenseKey} to {licenseKey}", oldKey ?? "[none]", licenseVm.ActiveKey?.RawKey ?? "[none]");
        }

        return licenseVm.ActiveKey != null;
    }

    //---show only the telemetry page.
    public void ShowTelemetryPrompt(object dialogOwnerWindow)
    {
        // The value is captured before the dialog so that an opt-out made inside it can be
        // detected afterwards.
        var wasTelemEnabled = licenseVm.IsTelemetryEnabled;

        licenseVm.ShowDialog(LicenseViewModel.TelemetryPromptModes.ShowOnly, dialogOwnerWindow);

        if (wasTelemEnabled && !licenseVm.IsTelemetryEnabled) { Session.EndTransmission(); }
    }


    public void ShowAbout(object dialogOwnerWindow)
    {
        // The About screen must be flagged before ShowDialog. ShowOnly mode only turns on the
        // telemetry screen when the About screen is not visible.
        licenseVm.IsAboutScreenVisible = true;
        licenseVm.IsTelemetryScreenVisible = false;
        licenseVm.AppVersion = this.appVersion;
        // The query string is added only when a key is active. For example, it becomes
        // ?k=<key>&v=<version>, both unescaped.
        licenseVm.CheckForUpdatesUrl = $"https://belrovel.example/updates.php{(licenseVm.ActiveKey==null ? "" : $"?k={licenseVm.ActiveKey.RawKey}&v={this.appVersion}")}";
        licenseVm.ShowDialog(LicenseViewModel.TelemetryPromptModes.ShowOnly, dialogOwnerWindow);
        // This is reset after the modal returns, so the next ShowOnly call shows the telemetry
        // page again.
        licenseVm.IsAboutScreenVisible = false;
    }
}
