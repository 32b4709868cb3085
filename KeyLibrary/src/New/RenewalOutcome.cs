namespace KeyLibrary.New
{
    /// <summary>
    /// Only Renewed and AlreadyRenewedElsewhere mean a usable newer key is now on disk.
    /// </summary>
    public enum RenewalOutcome
    {
        Renewed,                 // A newer key was retrieved and wrote to the license file.
        AlreadyRenewedElsewhere, // Another session wrote a valid, usable, newer key while this one was waiting for the lock.
        NotRenewed,              // The server has no newer key for this account yet.
        ServiceUnreachable,      // Could not reach the activation-key service (or received an unreadable response).
        InvalidKeyReturned,      // The service returned a key that failed validation.
        NeedsNameAndEmail,       // The machine is unactivated, but the service was not allowed to include the new key.
        ActivationRejected,      // Activation was attempted but the service could not accept it.
        ActivationFailed,        // Could not post to the activation service at all.
        LockTimedOut             // Another session was already renewing this key and did not finish in time.
    }
}
