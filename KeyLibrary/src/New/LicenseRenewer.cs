using Serilog;

namespace KeyLibrary.New;

/// <summary>
/// Result of attempting to renew an (expired) license key.
/// </summary>
public sealed class RenewalResult
{
    /// <summary>
    /// What happened during the renewal.
    /// </summary>
    public RenewalOutcome Outcome { get; }

    /// <summary>
    /// Set if a renewed key was obtained (regardless of whether activation
    /// succeeded). Null, otherwise.
    /// </summary>
    public LicenseKey? NewKey { get; }

    /// <summary>
    /// Set if an activation ID was obtained (regardless of whether
    /// anything was written to the license file). Null, otherwise.
    /// </summary>
    public string? ActivationId { get; }

    /// <summary>
    /// Set only to true if <see cref="Outcome"/> is <see cref="RenewalOutcome.Renewed"/> and the license file
    /// was overwritten or created with the contents in <see cref="NewKey"/>.
    /// </summary>
    public bool LicenseFileWritten { get; }

    /// <summary>
    /// Direct response from the wasKeyRenewed web service request. Non-null
    /// if that web request was initiated.
    /// </summary>
    public WasKeyRenewedResult? RenewalResponse { get; }

    /// <summary>
    /// Direct response from the activation web service request. Non-null
    /// if that web request was initiated (which it will not be, for example,
    /// if the license key is not associated with users).
    /// </summary>
    public ActivationKeysResult? ActivationResponse { get; }

    internal RenewalResult(
        RenewalOutcome outcome,
        LicenseKey? newKey,
        string? activationId,
        bool licenseFileWritten,
        WasKeyRenewedResult? renewalResponse,
        ActivationKeysResult? activationResponse)
    {
        Outcome = outcome;
        NewKey = newKey;
        ActivationId = activationId;
        LicenseFileWritten = licenseFileWritten;
        RenewalResponse = renewalResponse;
        ActivationResponse = activationResponse;
    }
}

/// <summary>
/// Renews an expired license key by attempting to renew it and, if needed, activating the renewed key.
/// </summary>
public sealed class LicenseRenewer
{
    /// <summary>
    /// Maximum time a call will wait to obtain the lock on the license store.
    /// </summary>
    public static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(30);

    private readonly ProductInfo product;
    private readonly ILicenseService service;
    private readonly ILicenseStore store;
    private readonly ILogger logger;

    /// <param name="product">The product for which to renew.</param>
    /// <param name="service">Accesses the web service to perform renewal.</param>
    /// <param name="store">Persistent data store.</param>
    /// <param name="logger">For logging.</param>
    public LicenseRenewer(ProductInfo product, ILicenseService service, ILicenseStore store, ILogger logger)
    {
        this.product = product;
        this.service = service;
        this.store = store;
        this.logger = logger;
    }

    /// <summary>
    /// Renew the supplied key.
    /// </summary>
    /// <param name="expiredKey">the key to renew.</param>
    /// <param name="storedName">The name associated with the expired license key, or null if no
    /// name was stored.</param>
    /// <param name="storedEmail">The email associated with the expired license key, or null if no
    /// email was stored.</param>
    /// <param name="alreadyFetched">Null, unless it has already been determined that this license
    /// key is invalid, if this value will be passed to renew rather than performing the request
    /// a second time.</param>
    /// <param name="expiredKeyIsStored">Whether the key expiring is actually the stored key,
    /// in which case the license file is checked for a renewal made by another process.</param>
    /// <param name="token">For handling cancellation of async request.</param>
    public async Task<RenewalResult> RenewAsync(
        LicenseKey expiredKey,
        string? storedName,
        string? storedEmail,
        WasKeyRenewedResult? alreadyFetched,
        bool expiredKeyIsStored,
        CancellationToken token)
    {
        // The blocking lock wait runs on the thread pool so the caller's thread is not held for up
        // to LockTimeout.
        using (IDisposable? renewalLock = await Task.Run(() => store.TryLockForRenewal(LockTimeout)))
        {
            // A null lock means another process held the renewal lock for the whole timeout;
            // nothing was sent or written.
            if (renewalLock == null)
            {
                logger.Error("timed out after {timeout} waiting for another process to finish renewing the license",
                    LockTimeout);
                return new RenewalResult(RenewalOutcome.LockTimedOut, null, null, false, null, null);
            }

            // Cancellation is checked only after the lock is held, so the using block releases it
            // on the way out.
            token.ThrowIfCancellationRequested();

            // The current license file may show that a peer instance of the license library has already renewed
            if (expiredKeyIsStored && readLicenseRenewedElsewhere(expiredKey) is {} newLicense)
            {
                logger.Verbose("the license was renewed by another process; using its key");
                return new RenewalResult(RenewalOutcome.AlreadyRenewedElsewhere, newLicense.Key, newLicense.ActivationId,
                    false, null, null);
            }

            // Only ask to renew if we're not passing in the pre-fetched results from a prior failed attempt
            WasKeyRenewedResult renewal = alreadyFetched ?? await service.PostToWasKeyRenewed(expiredKey.RawKey, token);

            // Null and empty keys both mean no renewal; RequestError then tells an unreachable
            // service apart from a service that answered "not renewed".
            if (renewal.NewLicenseKey == null || renewal.NewLicenseKey == "")
            {
                if (renewal.RequestError != null)
                {
                    logger.Error(renewal.RequestError, "request to wasKeyRenewed failed");
                    return new RenewalResult(RenewalOutcome.ServiceUnreachable, null, null, false, renewal, null);
                }

                logger.Debug("request to wasKeyRenewed returned error code {returnCode}", renewal.ReturnCode);
                return new RenewalResult(RenewalOutcome.NotRenewed, null, null, false, renewal, null);
            }

            LicenseKey newLicenseKey;
            try
            {
                // Parsing can throw BadKeyException or other exceptions; either way the renewal
                // response is kept in the result for the caller.
                newLicenseKey = new LicenseKey(renewal.NewLicenseKey);
            }
            catch (BadKeyException bke)
            {
                logger.Error(bke, "key returned from wasKeyRenewed is not valid because {badKeyReason}", bke.Reason);
                return new RenewalResult(RenewalOutcome.InvalidKeyReturned, null, null, false, renewal, null);
            }
            catch (Exception e)
            {
                logger.Error(e, "key returned from wasKeyRenewed is not valid");
                return new RenewalResult(RenewalOutcome.InvalidKeyReturned, null, null, false, renewal, null);
            }

            // Sanity check: the service claims this key renewed successfully, but for this product?
            if (!newLicenseKey.Products.Contains(product.Product))
            {
                logger.Error("key returned from wasKeyRenewed is not for this product");
                return new RenewalResult(RenewalOutcome.InvalidKeyReturned, null, null, false, renewal, null);
            }
            // Sanity check: the service claims this key renewed successfully, but it's already expired?
            if (newLicenseKey.Expiration is {} exp && exp < service.NowUtc)
            {
                logger.Error("key returned from wasKeyRenewed is already expired");
                return new RenewalResult(RenewalOutcome.InvalidKeyReturned, null, null, false, renewal, null);
            }
            // A key with zero users needs no activation, so it is stored without activation ID,
            // name or email.
            if (newLicenseKey.NumUsers == 0)
            {
                // Outcome stays Renewed even if the write fails; LicenseFileWritten reports the
                // write separately.
                bool renewalWritten = writeLicenseFile(StoredLicense.Encode(newLicenseKey, null, null, null));
                logger.Verbose("automatic activation of EasyLicense succeeded after auto-renewal");
                return new RenewalResult(RenewalOutcome.Renewed, newLicenseKey, null, renewalWritten, renewal, null);
            }

            // Manual activation is needed, but name & email are unknown, so we admit defeat.
            if (storedName == null || storedEmail == null)
            {
                logger.Verbose("auto-renew successful, but manual activation required as either name or email is not currently stored");
                return new RenewalResult(RenewalOutcome.NeedsNameAndEmail, newLicenseKey, null, false, renewal, null);
            }

            // Try to activate, which implies that we need a name and email
            ActivationKeysResult activation =
                await service.PostToActivationKeys(storedName, storedEmail, newLicenseKey.RawKey, token);

            // Only a non-blank ActivationId counts as success, whatever ReturnCode says.
            if (string.IsNullOrWhiteSpace(activation.ActivationId))
            {
                if (activation.RequestError != null)
                {
                    logger.Error(activation.RequestError, "request to activationKeys failed");
                    return new RenewalResult(RenewalOutcome.ActivationFailed, newLicenseKey, null, false, renewal, activation);
                }

                // 400 is the only code that blames the submitted name or email, so only its
                // message is logged, and only after redaction.
                if (activation.ReturnCode == 400)
                {
                    logger.Error("activationKeys service claims that there is an error in submitted name or email (return code {returnCode}): {redactedErrorMsg}",
                        activation.ReturnCode, LicenseLog.RedactServiceMessage(activation.APIErrorMessage, storedName, storedEmail));
                    return new RenewalResult(RenewalOutcome.ActivationRejected, newLicenseKey, null, false, renewal, activation);
                }

                // The remaining codes are logged separately but all give ActivationFailed.
                if (activation.ReturnCode == 200)
                {
                    logger.Error("activation of auto-renewed license returned 200 (success), but the activation id is missing (or empty) in the response");
                }
                else if (activation.ReturnCode == 403)
                {
                    logger.Error("activation of auto-renewed license denied due to killswitch");
                }
                else if (activation.ReturnCode == 404)
                {
                    logger.Error("activation failed because the license key is not in the remote system, even though auto-renewal just occurred");
                }
                else
                {
                    logger.Error("after successful auto-renewal, activation failed with unknown return code {returnCode}", activation.ReturnCode);
                }

                return new RenewalResult(RenewalOutcome.ActivationFailed, newLicenseKey, null, false, renewal, activation);
            }

            // Successful activation!
            bool licenseFileWritten = writeLicenseFile(
                StoredLicense.Encode(newLicenseKey, activation.ActivationId, storedName, storedEmail));
            logger.Verbose("automatic activation succeeded after auto-renewal");
            return new RenewalResult(RenewalOutcome.Renewed, newLicenseKey, activation.ActivationId, licenseFileWritten, renewal, activation);
        }
    }

    /// <summary>
    /// Returns a license that another process already renewed and stored, or null if there is none
    /// or it cannot be read.
    /// </summary>
    private StoredLicense? readLicenseRenewedElsewhere(LicenseKey expiredKey)
    {
        ReadLicenseFileResult result;
        try
        {
            result = store.ReadLicenseFile();
        }
        catch (Exception e)
        {
            logger.Error("error reading the key file before renewing: {errorType} (HResult {hresult})", e.GetType().Name,
                e.HResult);
            return null;
        }

        StoredLicense? current = StoredLicense.Parse(result.FileContents).License;
        // An unparseable file, or a file still holding the expired key, means no one else has
        // renewed yet.
        if (current == null || current.Key.RawKey == expiredKey.RawKey)
        {
            return null;
        }

        // Only a license that is currently active for this product counts as renewed elsewhere.
        if (StoredLicenseRules.Evaluate(current, product.Product, service.NowUtc) != StoredLicenseStatus.Active)
        {
            return null;
        }
        return current;
    }

    private bool writeLicenseFile(string contents)
    {
        // The renewal itself succeeded regardless of whether the file could be
        // written, so a write failure must not lose it.
        try
        {
            // Returns false, instead of throwing, when the store reports failure or throws, so the
            // renewal result is kept.
            if (store.WriteLicenseFile(contents))
            {
                return true;
            }

            logger.Warning("the renewed license could not be written to the license file");
        }
        catch (Exception e)
        {
            logger.Warning("the renewed license could not be written to the license file: {errorType} (HResult {hresult})",
                e.GetType().Name, e.HResult);
        }
        return false;
    }
}
