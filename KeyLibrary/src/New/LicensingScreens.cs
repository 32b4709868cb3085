/*
 * Lists the screens of the newer license dialog, including renewal states absent from
 * LicenseManagementScreens.
 */
namespace KeyLibrary.New
{
    public enum LicensingScreens
    {
        ViewCurrentLicense,
        EnterAKey,
        AutoRenewing,
        AutoRenewalFailed,
        EnterNameAndEmail,
        Activating,
        AutomaticActivationFailed,
        EnterACode,
        ValidateActivatedEmail,
        PleaseContactBelrovel
    }
}
