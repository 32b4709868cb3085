/*
 * Abstracts the network calls for activating a key and for checking whether an expired key was
 * renewed, plus the current UTC clock.
 */
using System.Threading;
using System.Threading.Tasks;

namespace KeyLibrary.New
{
    public interface ILicenseService
    {
        Task<ActivationKeysResult> PostToActivationKeys(string name, string email, string licenseKey, CancellationToken token);
        Task<WasKeyRenewedResult> PostToWasKeyRenewed(string expiredLicenseKey, CancellationToken token);
        System.DateTime NowUtc { get; }
    }
}
