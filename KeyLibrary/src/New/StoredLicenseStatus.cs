/*
 * Results of license evaluation; Evaluate returns only the last four values.
 */
namespace KeyLibrary.New
{
    public enum StoredLicenseStatus
    {
        Missing, Unreadable, WrongProduct, Expired, NotActivated, Active
    }
}
