/*
 * Drives the licence screen: Init reads and rates the stored licence, then SubmitKey, Activate and
 * the four commands move the view between screens through show, which sets CurrentScreen and
 * Message together. An entered text is tried first as a licence key and, only when the key
 * constructor rejects it, as an activation code. A key that needs activation or a code whose email
 * must be confirmed waits in pendingKey or pendingCode until Activate runs. Installing or renewing
 * ends in adopt, which makes the licence current and clears both pending values; install also
 * writes the licence file and reports through onCompleted whether it was the first licence.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Serilog;

namespace KeyLibrary.New;

/// <summary>
/// The licence screen's workflow: loads the stored licence, installs an entered key or activation
/// code, renews an expired subscription, and tells the view which screen and message to show. What
/// is accepted is decided by StoredLicenseRules, LicenseRenewer and the licence service.
/// </summary>
public sealed class LicensingVM : INotifyPropertyChanged
{
    private readonly ProductInfo product;
    private readonly ILicensingDependencies deps;
    private readonly ILogger logger;
    private readonly Action<bool> onCompleted;
    private readonly LicenseRenewer renewer;

    private StoredLicense current;      // the installed licence while it is active
    private LicenseKey storedKey;       // the stored key, active or not
    private bool licenseWasStored;      // false until a licence file exists, so the next install is the first
    private LicenseKey pendingKey;      // an entered key waiting for name and email
    private ActivationCode pendingCode; // an entered code waiting for its email to be confirmed

    /// <param name="onCompleted">Called when a workflow installs a licence; true when it is the first one.</param>
    /// <param name="machineId">The machine id; activation does not send it.</param>
    public LicensingVM(ProductInfo product, ILicensingDependencies deps, ILogger logger, Action<bool> onCompleted, string machineId)
    {
        this.product = product;
        this.deps = deps;
        this.logger = logger;
        this.onCompleted = onCompleted;
        this.renewer = new LicenseRenewer(product, deps, deps, logger);

        // The commands wrap the async workflows in lambdas, so Execute returns before the workflow
        // ends; the screen changes arrive later through CurrentScreen.
        SubmitKeyCommand = new DelegateCommand(async _ => await SubmitKey());
        ActivateCommand = new DelegateCommand(async _ => await Activate());
        NewKeyCommand = new DelegateCommand(_ => show(LicensingScreens.EnterAKey, null));
        EnterACodeCommand = new DelegateCommand(_ => show(LicensingScreens.EnterACode, null));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private LicensingScreens currentScreen = LicensingScreens.EnterAKey;
    public LicensingScreens CurrentScreen { get => currentScreen; private set => set(ref currentScreen, value); }

    private string message;
    public string Message { get => message; private set => set(ref message, value); }

    private string keyEntry;
    public string KeyEntry { get => keyEntry; set => set(ref keyEntry, value); }

    private string nameEntry;
    public string NameEntry { get => nameEntry; set => set(ref nameEntry, value); }

    private string emailEntry;
    public string EmailEntry { get => emailEntry; set => set(ref emailEntry, value); }

    public DelegateCommand SubmitKeyCommand { get; }
    public DelegateCommand ActivateCommand { get; }
    public DelegateCommand NewKeyCommand { get; }
    public DelegateCommand EnterACodeCommand { get; }

    public LicenseKey ActiveLicenseKey => current?.Key;
    public string CurrentLicenseKey => current?.Key.RawKey;
    public string CurrentLicenseActivationId => current?.ActivationId;
    /// <summary>
    /// "N/A" both when no licence is active and when the active one has no email.
    /// </summary>
    public string CurrentLicenseActivatedUser => string.IsNullOrEmpty(current?.Email) ? "N/A" : current.Email;
    /// <summary>
    /// Null with no active licence, "Never" for a key without expiration, else the short date in
    /// the current culture.
    /// </summary>
    public string CurrentLicenseExpiration => current == null ? null : current.Key.Expiration?.ToString("d") ?? "Never";
    public bool CurrentLicenseIsTrial => current?.Key.IsTrial ?? false;

    /// <summary>
    /// The query carries storedKey, which stays set for an expired or unactivated key, and is left
    /// off when no key was ever read or installed.
    /// </summary>
    public string RenewLicenseUrl => $"https://belrovel.example/my_belrovel.php{(storedKey == null ? "" : $"?id={storedKey.RawKey}")}";

    /// <summary>
    /// Reads the stored licence; an expired subscription is renewed here, blocking, before any
    /// window is shown.
    /// </summary>
    public void Init()
    {
        ReadLicenseFileResult read = deps.ReadLicenseFile();
        // Set from the file's existence rather than its contents, so an unreadable or unusable
        // file still makes the next install count as not the first.
        licenseWasStored = read.FileExists;
        if (read.ReadError != null)
        {
            // A read error does not stop Init: whatever FileContents holds is still parsed below.
            logger.Error("error reading the key file: {errorType} (HResult {hresult})", read.ReadError.GetType().Name, read.ReadError.HResult);
        }

        StoredLicenseParse parsed = StoredLicense.Parse(read.FileContents);
        StoredLicense stored = parsed.License;
        if (stored == null)
        {
            if (read.FileContents != null) { logger.Error("the key file could not be used: {problem}", parsed.Problem); }
            // When the file gives no usable licence, any name and email the parse could recover
            // still prefill the entries.
            NameEntry = parsed.NameWhenKeyUnusable;
            EmailEntry = parsed.EmailWhenKeyUnusable;
            show(LicensingScreens.EnterAKey, null);
        }
        else
        {
            storedKey = stored.Key;
            NameEntry = stored.Name;
            EmailEntry = stored.Email;
            // Stored licences are rated with the product and the current UTC time; the default
            // branch takes every status not listed, which is logged and shown as the wrong
            // product.
            switch (StoredLicenseRules.Evaluate(stored, product.Product, deps.NowUtc))
            {
                case StoredLicenseStatus.Active:
                    current = stored;
                    show(LicensingScreens.ViewCurrentLicense, null);
                    break;
                case StoredLicenseStatus.Expired when stored.Key.IsSubscription:
                    // The renewal runs on a pool thread and Init waits for it. It is passed
                    // fromWorkflow false, so a successful renewal here adopts the new key without
                    // calling onCompleted.
                    Task.Run(() => renew(stored.Key, true, false)).GetAwaiter().GetResult();
                    break;
                case StoredLicenseStatus.Expired:
                    show(LicensingScreens.EnterAKey, expiredMessage(stored.Key));
                    break;
                case StoredLicenseStatus.NotActivated:
                    pendingKey = stored.Key;
                    show(LicensingScreens.EnterNameAndEmail, null);
                    break;
                default:
                    logger.Error("the stored license key is for the wrong product");
                    show(LicensingScreens.EnterAKey, describe(LicenseManagementMessages.DifferentProduct));
                    break;
            }
        }

        // A key or code shipped beside the program, or else the stored key, is offered when nothing usable is installed.
        if (current == null) { KeyEntry = deps.GetExternalLicenseKeyOrActivationCode()?.Trim() ?? storedKey?.RawKey; }
    }

    /// <summary>
    /// Starts a showing of the licence screen from the installed licence, or where the last
    /// attempt stopped.
    /// </summary>
    public void EnterWorkflow()
    {
        // Activating and AutoRenewing only show while a request runs, so a new showing that finds
        // one of them starts again at key entry; any other screen is left as it was.
        if (current != null) { show(LicensingScreens.ViewCurrentLicense, null); }
        else if (CurrentScreen == LicensingScreens.AutoRenewing || CurrentScreen == LicensingScreens.Activating) { show(LicensingScreens.EnterAKey, null); }
    }

    /// <summary>
    /// Takes KeyEntry as a licence key, or else as an activation code.
    /// </summary>
    public async Task SubmitKey()
    {
        // A null entry becomes "", which then goes through the same key-then-code path as any
        // other text.
        string entry = KeyEntry?.Trim() ?? "";
        LicenseKey key;
        try
        {
            // BadKeyException is the only signal that the text is not a key; any other exception
            // from the constructor leaves this method.
            key = new LicenseKey(entry);
        }
        catch (BadKeyException)
        {
            submitCode(entry);
            return;
        }

        // The key is rated as a licence without activation id, name or email. An expired
        // subscription is renewed with fromWorkflow true, so a success there also calls complete.
        switch (StoredLicenseRules.Evaluate(new StoredLicense(key, null, null, null), product.Product, deps.NowUtc))
        {
            case StoredLicenseStatus.WrongProduct:
                show(LicensingScreens.EnterAKey, describe(LicenseManagementMessages.DifferentProduct));
                break;
            case StoredLicenseStatus.Expired when key.IsSubscription:
                await renew(key, false, true);
                break;
            case StoredLicenseStatus.Expired:
                show(LicensingScreens.EnterAKey, expiredMessage(key));
                break;
            case StoredLicenseStatus.NotActivated:
                pendingKey = key;
                // Clearing pendingCode makes Activate take the key path, not the code path.
                pendingCode = null;
                show(LicensingScreens.EnterNameAndEmail, null);
                break;
            default:
                // A trial or a key without users needs no activation; a stored trial that may not
                // be overwritten allows no new one.
                if (key.IsTrial && storedKey != null && !storedKey.CanOverwriteKey)
                {
                    show(LicensingScreens.EnterAKey, describe(LicenseManagementMessages.TrialNoOverwriteExpired));
                    break;
                }
                // Reached for Active and for any status not listed above; the key is installed
                // with no activation id, name or email.
                install(new StoredLicense(key, null, null, null));
                break;
        }
    }

    /// <summary>
    /// Activates the pending key online with NameEntry and EmailEntry, or confirms the email of a
    /// pending activation code.
    /// </summary>
    public async Task Activate()
    {
        string name = NameEntry?.Trim();
        string email = EmailEntry?.Trim();
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email))
        {
            // The screen stays where it is; only the message changes.
            show(CurrentScreen, describe(LicenseManagementMessages.NameAndOrEmailInvalid));
            return;
        }

        if (pendingCode != null)
        {
            // Emails are compared ignoring case, and the licence keeps the code's own email, so a
            // typed "A@X" matching "a@x" stores "a@x".
            if (!string.Equals(email, pendingCode.Email, StringComparison.OrdinalIgnoreCase))
            {
                show(LicensingScreens.ValidateActivatedEmail, describe(LicenseManagementMessages.EmailDoesNotMatch));
                return;
            }
            install(new StoredLicense(pendingCode.LicenseKey, pendingCode.Id, name, pendingCode.Email));
            return;
        }
        // Nothing is pending, for example after adopt has cleared both values, so there is nothing
        // to activate.
        if (pendingKey == null) { return; }

        // Set before the request so that EnterWorkflow can tell an activation still in progress.
        show(LicensingScreens.Activating, null);
        ActivationKeysResult activation = await deps.PostToActivationKeys(name, email, pendingKey.RawKey, CancellationToken.None);

        // As in LicenseRenewer, only a non-blank activation id counts as success.
        if (!string.IsNullOrWhiteSpace(activation.ActivationId))
        {
            install(new StoredLicense(pendingKey, activation.ActivationId, name, email));
        }
        else if (activation.RequestError != null)
        {
            logger.Error(activation.RequestError, "request to activationKeys failed");
            // A failed request goes to its own screen, with no message.
            show(LicensingScreens.AutomaticActivationFailed, null);
        }
        else if (activation.ReturnCode == 400)
        {
            // A 400 answer is taken as a bad name or email and sends the user back to those
            // entries; the service's message is logged only after LicenseLog redacts the name and
            // email from it.
            logger.Warning("activation refused: {message}", LicenseLog.RedactServiceMessage(activation.APIErrorMessage, name, email));
            show(LicensingScreens.EnterNameAndEmail, describe(LicenseManagementMessages.NameAndOrEmailInvalid));
        }
        else
        {
            logger.Error("activation refused with return code {returnCode}", activation.ReturnCode);
            // Any other refusal shows the service's own message text on the screen.
            show(LicensingScreens.PleaseContactBelrovel, activation.APIErrorMessage);
        }
    }

    //-------------

    private void submitCode(string entry)
    {
        ActivationCode code;
        try
        {
            // A BadCodeException with any reason but BadStructure means the text had the shape of
            // a code but was refused, shown as an invalid activation; BadStructure or any other
            // exception means the text is neither a key nor a code.
            code = new ActivationCode(entry);
        }
        catch (BadCodeException e) when (e.Reason != BadCodeException.Reasons.BadStructure)
        {
            show(CurrentScreen, describe(LicenseManagementMessages.ActivationInvalid));
            return;
        }
        catch (Exception)
        {
            show(CurrentScreen, describe(LicenseManagementMessages.InvalidLicenseKeyOrActivationCode));
            return;
        }

        // The code has its own expiration, checked before the expiry of the key it carries.
        if (code.Expiration < deps.NowUtc)
        {
            show(CurrentScreen, describe(LicenseManagementMessages.ActivationExpired));
            return;
        }
        // Only WrongProduct and Expired stop here; every other status goes on to the email check.
        switch (StoredLicenseRules.Evaluate(new StoredLicense(code.LicenseKey, code.Id, null, null), product.Product, deps.NowUtc))
        {
            case StoredLicenseStatus.WrongProduct:
                show(CurrentScreen, describe(LicenseManagementMessages.DifferentProduct));
                return;
            case StoredLicenseStatus.Expired:
                show(CurrentScreen, expiredMessage(code.LicenseKey));
                return;
        }
        pendingCode = code;
        pendingKey = null;
        show(LicensingScreens.ValidateActivatedEmail, null);
    }

    private async Task renew(LicenseKey expiredKey, bool expiredKeyIsStored, bool fromWorkflow)
    {
        show(LicensingScreens.AutoRenewing, null);
        // Blank entries are passed as null rather than as empty text.
        string name = string.IsNullOrWhiteSpace(NameEntry) ? null : NameEntry.Trim();
        string email = string.IsNullOrWhiteSpace(EmailEntry) ? null : EmailEntry.Trim();
        RenewalResult renewal = await renewer.RenewAsync(expiredKey, name, email, null, expiredKeyIsStored, CancellationToken.None);

        // Success needs both a new key and one of the two renewing outcomes; a new key with any
        // other outcome is not adopted.
        if (renewal.NewKey != null && (renewal.Outcome == RenewalOutcome.Renewed || renewal.Outcome == RenewalOutcome.AlreadyRenewedElsewhere))
        {
            // The renewer has already written the licence file.
            adopt(new StoredLicense(renewal.NewKey, renewal.ActivationId, name, email));
            if (fromWorkflow) { complete(); }
        }
        else if (renewal.Outcome == RenewalOutcome.NeedsNameAndEmail)
        {
            // The renewed key then goes through the same name-and-email activation as an entered
            // key.
            pendingKey = renewal.NewKey;
            show(LicensingScreens.EnterNameAndEmail, null);
        }
        else
        {
            logger.Information("the expired subscription was not renewed: {outcome}", renewal.Outcome);
            show(LicensingScreens.AutoRenewalFailed, describe(LicenseManagementMessages.LicenseExpired));
        }
    }

    private void install(StoredLicense license)
    {
        // A failed write is only logged: the licence is still adopted and reported, so it counts
        // as active for this session.
        if (!deps.WriteLicenseFile(StoredLicense.Encode(license.Key, license.ActivationId, license.Name, license.Email)))
        {
            logger.Warning("the new license could not be written to the license file");
        }
        adopt(license);
        complete();
    }

    private void adopt(StoredLicense license)
    {
        // Also sets storedKey, which the trial-overwrite check in SubmitKey and RenewLicenseUrl
        // read.
        current = license;
        storedKey = license.Key;
        pendingKey = null;
        pendingCode = null;
        show(LicensingScreens.ViewCurrentLicense, null);
        // The current-licence properties all follow the new licence.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    private void complete()
    {
        // True only for the first install after an Init that found no licence file;
        // licenseWasStored then stays true, so later installs report false.
        bool firstKeyInstalled = !licenseWasStored;
        licenseWasStored = true;
        logger.Information("license installed");
        onCompleted(firstKeyInstalled);
    }

    private void show(LicensingScreens screen, string text)
    {
        // Both setters raise PropertyChanged only for a real change, so showing the same screen
        // again with a new message notifies only Message.
        CurrentScreen = screen;
        Message = text;
    }

    /// <summary>
    /// Trial is tested first, so a trial subscription gets the trial message; a subscription or a
    /// FlexSubscription key gets LicenseExpired, and any other key gets MaintenanceExpired.
    /// </summary>
    private static string expiredMessage(LicenseKey key) => describe(
        key.IsTrial ? LicenseManagementMessages.TrialKeyExpired
        : key.IsSubscription || key.LicenseType == LicenseTypes.FlexSubscription ? LicenseManagementMessages.LicenseExpired
        : LicenseManagementMessages.MaintenanceExpired);

    /// <summary>
    /// The enum member must be a named field carrying a DescriptionAttribute; otherwise GetField or
    /// the attribute lookup yields null and this throws.
    /// </summary>
    private static string describe(LicenseManagementMessages m) =>
        typeof(LicenseManagementMessages).GetField(m.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;

    private void set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) { return; }
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
