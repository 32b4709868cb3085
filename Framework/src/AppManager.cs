using Framework.Core;
using KeyLibrary;
using Serilog;
using System;

namespace Framework;
public class AppManager
{
    public AppManager(Products product, string version, string applicationName, string supportUrl)
    {
        if (string.IsNullOrWhiteSpace(applicationName)) { throw new ArgumentException("null or whitespace", nameof(applicationName)); }
        if (string.IsNullOrWhiteSpace(version)) { throw new ArgumentException("null or whitespace", nameof(version)); }

        appName = applicationName;
        this.version = version;

        //---prepare AFTER the app's config directory is initialized.
        folders = BelrovelFolders.ForCurrentUser(applicationName);
        folders.EnsureCreated();

        // The machine id is loaded or created before the dialogs exist because the licensing
        // view-model and the online flex check both receive it as a string.
        Guid machineId = MachineIdentity.LoadOrCreate(folders);
        UsageDataSettings usage = UsageDataSettings.Load(folders);

        //---all first-run / activation modal dialogs happen here, BEFORE tracing / logging /
        //   uploading can start. The user must have a license before anything heavier kicks in.
        dialogs = LicenseDialogs.CreateBeforeLogging(applicationName, version, product, supportUrl, folders, machineId);

        //---now that the user has clicked through (or has a recognized license), the session can come online.
        session = LogSession.Start(new LogSessionOptions(folders, machineId, product, version, usage)
        {
            LicenseKey = dialogs.ActiveKey?.RawKey,
            ActivationId = null,                          // legacy installs don't have an activation id
            SubmitLogsEndpoint = LogSession.DefaultSubmitLogsEndpoint,
            WriteToConsole = true
        });

        //---any license-key handoff that happens after startup needs to flow into the session so
        //   subsequent crashes / telemetry carry the correct license identity. LicenseDialogs reads
        //   the currently-active key on every checkLicense(), but its ActiveKey field is what the
        //   session carries at shutdown / the SessionEnd marker. Wire the delegate dynamically.
        session.SessionEndLicenseKey = () => dialogs.ActiveKey?.RawKey;

        //---LicenseDialogs needs the session to flush logs when transmission is disabled from the
        //   telemetry prompt. The dialogs were constructed before LogSession existed, so attach it
        //   now via this dedicated setter.
        dialogs.AttachLog(session);

        //---set Serilog.Log.Logger so any third-party code that reaches for the static Log will
        //   land in this session's pipe instead of the default pass-through logger. Keeps
        //   log-lifecycle details inside the logging subsystem rather than leaking the underlying
        //   Serilog logger up to application code.
        Log.Logger = session.Logger;
    }

    private readonly string appName;
    public string AppName => appName;

    private readonly string version;
    public string AppVersion => version;

    private readonly BelrovelFolders folders;

    //---absolute path to the .Belrovel directory in the user's AppData folder.
    public string BelrovelDirectory => folders.BelrovelDirectory;

    //---absolute path to this application's private AppData folder.
    public string AppDirectory => folders.AppDirectory;

    private readonly LicenseDialogs dialogs;

    private readonly LogSession session;

    public Serilog.ILogger Logger => session.Logger;

    //---throws on a null or empty counterName. counterName may be a predefined SessionCounterName
    //   value (e.g. Counter.LeftNavRibbonButton) or an arbitrary string for third-party /
    //   experimental use.
    //
    //---also reachable as a Serilog extension method: Log.Logger.IncrementCounter("name").
    //   Both delegate to Extensions.IncrementCounter, which routes through the Counters static
    //   facade.
    public void IncrementCounter(string counterName)
    {
        // This check is stricter than the extension method, which silently ignores null or empty
        // names. Here the same input throws.
        if (string.IsNullOrEmpty(counterName)) { throw new ArgumentException("cannot be null or empty", nameof(counterName)); }
        this.Logger.IncrementCounter(counterName);
    }

    /// <summary>
    /// This forwards straight to the dialogs. It returns false after the failure dialog has been
    /// shown, so the caller should not show its own error.
    /// </summary>
    public bool CheckFlexLicense(object dialogOwnerWindow, string key, string name, string email, string machineId, string product)
    {
        return dialogs.CheckFlexLicense(dialogOwnerWindow, key, name, email, machineId, product);
    }

    /// <summary>
    /// This returns false only when no valid license is installed afterwards or a flex check fails.
    /// It may show modal dialogs and block on a network call.
    /// </summary>
    public bool CheckLicense(object dialogOwnerWindow, bool alwaysShowDialog = false, bool showTelemetryPromptOnFirstKeyInstallation = true)
    {
        return dialogs.CheckLicense(dialogOwnerWindow, alwaysShowDialog, showTelemetryPromptOnFirstKeyInstallation);
    }

    public void ShowTelemetryPrompt(object dialogOwnerWindow)
    {
        dialogs.ShowTelemetryPrompt(dialogOwnerWindow);
    }

    public void ShowAbout(object dialogOwnerWindow)
    {
        dialogs.ShowAbout(dialogOwnerWindow);
    }

    /// <summary>
    /// This is an immutable snapshot of the license state. Name and Email are never null, but
    /// LicenseKey, ActivationId and ExpirationDate are passed through as given.
    /// </summary>
    public class LicenseInfo
    {
        public string LicenseKey { get; }
        public string ActivationId { get; }
        public string Name { get; }
        public string Email { get; }
        public string ExpirationDate { get; }
        public bool IsTrial { get; }

        public LicenseInfo(string licenseKey, string activationId, string name, string email, string expirationDate, bool isTrial)
        {
            LicenseKey = licenseKey;
            ActivationId = activationId;
            Name = name ?? "";
            Email = email ?? "";
            ExpirationDate = expirationDate;
            IsTrial = isTrial;
        }
    }

    /// <summary>
    /// This can return null when the licensing view-model is missing.
    /// </summary>
    public LicenseInfo GetLicenseInfo()
    {
        return dialogs.GetLicenseInfo();
    }

    /// <summary>
    /// Flush any queued log events to the server without tearing the session down.
    /// </summary>
    public void FlushLogs()
    {
        session.Flush();
    }

    /// <summary>
    /// Tear down the active log session. Must be called when the client is exiting normally so
    /// the server sees a clean SessionEnd entry.
    ///
    /// Returns a Task so the caller can await the final flush if running async code.
    /// </summary>
    public System.Threading.Tasks.Task Close(int timeLimitMs = 5000)
    {
        // The time limit is in milliseconds and bounds the final flush. The default of 5000 is 5
        // seconds.
        return session.CloseAsync(timeLimitMs);
    }
}
