/*
 * Reads and writes the license file and takes a timed renewal lock.
 */
using System;

namespace KeyLibrary.New
{
    public interface ILicenseStore
    {
        ReadLicenseFileResult ReadLicenseFile();
        bool WriteLicenseFile(string contents);
        IDisposable TryLockForRenewal(TimeSpan timeout);
    }
}
