/*
 * Bundles license storage and service calls with clipboard access, URL opening and an externally
 * supplied key or code.
 */
using KeyLibrary;
using Serilog;

namespace KeyLibrary.New
{
    public interface ILicensingDependencies : ILicenseStore, ILicenseService
    {
        string GetExternalLicenseKeyOrActivationCode();
        bool WriteClipboard(string contents);
        string ReadClipboard();
        bool OpenUrl(string url);
    }
}
