/*
 * Defines the enumerations shared by the licensing code: the product codes a key can cover,
 * numeric license type codes, user-facing error messages and the screens of the license dialog.
 * The message enum carries its display text in Description attributes, so the text can be read
 * back through reflection instead of being kept in a separate table.
 */
using System.ComponentModel;
using KeyLibrary;
using Serilog;

namespace KeyLibrary;

public enum Products
{
    SPV, SPA, SPP, STT, STP, SSC, LEN, PAS, SPX, CCP, JAV, RPP, SX2, VUE, VMS, VP6, SDA, AP6
}

/// <summary>
/// Each activated type sits ten above its not-activated counterpart: FullNotActivated 4 becomes
/// FullActivated 14, MaintenanceNotActivated 5 becomes 15, and SubscriptionNotActivated 8 becomes
/// 18. Values 10 to 13, 16 and 17 are unassigned, so casting one of those integers gives an unnamed
/// value.
/// </summary>
public enum LicenseTypes
{
    OldOverdemoNotSet = 0,
    OldOverdemoSet = 1,
    TrialOverdemoNotSet = 2,
    TrialOverdemoSet = 3,
    FullNotActivated = 4,
    MaintenanceNotActivated = 5,
    TrialSubscriptionOverdemoNotSet = 6,
    TrialSubscriptionOverdemoSet = 7,
    SubscriptionNotActivated = 8,
    FlexSubscription = 9,
    FullActivated = 14,
    MaintenanceActivated = 15,
    SubscriptionActivated = 18,
}

/// <summary>
/// Each member's Description attribute holds the exact sentence shown to the user, so renaming a
/// member leaves its text unchanged.
/// </summary>
public enum LicenseManagementMessages
{
    [Description(
        "We're sorry, that License Key is for a subscription that has expired. Please purchase a new subscription.")]
    LicenseExpired,

    [Description(
        "We're sorry, you cannot begin a new trial. Please purchase a license, or visit belrovel.example for subscription pricing.")]
    TrialNoOverwriteExpired,

    [Description(
        "We're sorry, that trial key is expired. Please purchase a license, or visit belrovel.example for subscription pricing.")]
    TrialKeyExpired,

    [Description(
        "We're sorry, that is not a valid license key or activation code. Please double check that you pasted the entire key into the box.")]
    InvalidLicenseKeyOrActivationCode,

    [Description(
        "We're sorry, your maintenance plan has expired. Analyzer now requires a subscription.")]
    MaintenanceExpired,

    [Description("We're sorry, that code is for a different Belrovel product. Please try another key.")]
    DifferentProduct,

    [Description("We're sorry, that Activation Code is invalid.")]
    ActivationInvalid,

    [Description("We're sorry, that Activation Code is expired.")]
    ActivationExpired,

    [Description(
        "We're sorry, the email address associated with that Activation Code does not match the one entered earlier.")]
    EmailDoesNotMatch,

    [Description(
        "We're sorry, there is a problem with your name and/or email. Please double check that you entered a valid email address, and contact Belrovel Support if needed.")]
    NameAndOrEmailInvalid
}

public enum LicenseManagementScreens
{
    EnterAKey, EnterNameAndEmail, AutomaticActivationFailed, WebActivation, Activating, LicenseKeyNotFound,
    ActivationDenied, ValidateActivatedEmail, CurrentKeyInfo, EnterACode, TrialIsSuccess, ActivationIsSuccess, EasyLicenseIsSuccess
}
