namespace KeyLibrary.New
{
    /// <summary>
    /// Results of a request to the remote system's wasKeyRenewed service.
    /// </summary>
    public class WasKeyRenewedResult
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
        /// New license key; null if not renewed or request failed.
        /// </summary>
        public string? NewLicenseKey { get; }

        /// <summary>
        /// Carried through from the response as received; the renewal flow shown does not read it.
        /// </summary>
        public string? AutoRenew { get; }

        public string? EndDate { get; }

        public string? MyBelrovelUrl { get; }

        public string? StripeUrl { get; }

        /// <summary>
        /// Exception produced by a request that didn't reach the service's JSON error handling, e.g.
        /// no connectivity.  Null if the request succeeded.
        /// </summary>
        public Exception? RequestError { get; }

        /// <summary>
        /// Holds one reply as given; RenewAsync checks NewLicenseKey first and looks at
        /// RequestError only when that is empty.
        /// </summary>
        public WasKeyRenewedResult(int returnCode,
            string? apiErrorMessage,
            string? newLicenseKey,
            string? autoRenew,
            string? endDate,
            string? myBelrovelUrl,
            string? stripeUrl,
            Exception? requestError)
        {
            // When a key was obtained, RenewAsync ignores RequestError, so a caller should not
            // assume the two fields are exclusive.
            ReturnCode = returnCode;
            APIErrorMessage = apiErrorMessage;
            NewLicenseKey = newLicenseKey;
            AutoRenew = autoRenew;
            EndDate = endDate;
            MyBelrovelUrl = myBelrovelUrl;
            StripeUrl = stripeUrl;
            RequestError = requestError;
        }
    }
}
