namespace KeyLibrary.New
{
    /// <summary>
    /// Results of a request to the remote system's activationKeys service.
    /// </summary>
    public class ActivationKeysResult
    {
        /// <summary>
        /// HTTP return code returned from the remote system.
        /// </summary>
        public int ReturnCode { get; }

        /// <summary>
        /// Error message string from a failed request; null if the request succeeded.
        /// </summary>
        public string? APIErrorMessage { get; }

        /// <summary>
        /// Activated license key; null if the request failed.
        /// </summary>
        public string? ActivatedLicenseKey { get; }

        /// <summary>
        /// Identifier from a successful activation; RenewAsync treats a blank value as a failed
        /// activation.
        /// </summary>
        public string? ActivationId { get; }

        /// <summary>
        /// Exception produced by a request that didn't reach the service's JSON error handling, e.g.
        /// no connectivity.  Null if the request succeeded.
        /// </summary>
        public Exception? RequestError { get; }

        /// <summary>
        /// Holds one reply as given; no consistency between the fields is enforced.
        /// </summary>
        public ActivationKeysResult(int returnCode,
            string? apiErrorMessage,
            string? activatedLicenseKey,
            string? activationId,
            Exception? requestError)
        {
            // ReturnCode has no meaning when RequestError is set, because the request never got a
            // JSON reply.
            ReturnCode = returnCode;
            APIErrorMessage = apiErrorMessage;
            ActivatedLicenseKey = activatedLicenseKey;
            ActivationId = activationId;
            RequestError = requestError;
        }
    }
}
