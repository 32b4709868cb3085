/*
 * Drives the licence view model the way the application's dialogs build it: a file store for the
 * licence, and a licence service pointed at a local server that records each request it gets. Each
 * test starts a fresh view model, submits a key, activation code or stored licence, and checks the
 * message, the screen shown, the licence file and the server's requests. The aim is to show which
 * refusals are made locally and which go to the server. Telemetry and the flex verification result
 * are checked against the same temporary folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Framework;
using Framework.Core;
using Framework.Views;
using KeyLibrary;
using KeyLibrary.New;
using Xunit;

namespace Tests.Framework;

// The licence gate as LicenseDialogs builds it (LicenseViewModel over FileLicenseStore and
// BelrovelLicenseService), with the service pointed at the refusing stand-in. No window is shown.
// Every key made here is refused: expired, or for another product.
public sealed class LicensingTests : IDisposable
{
    /// <summary>
    /// A per-test set of temporary folders that supply the licence, telemetry and other paths.
    /// </summary>
    readonly Tests.Licensing.TempFolders temp = new();
    /// <summary>
    /// Listens on a free port, so tests running side by side do not clash.
    /// </summary>
    readonly Stubs.LicenseServer server = new(Tests.Licensing.TempFolders.FreePort());

    BelrovelFolders folders => temp.Folders;

    /// <summary>
    /// The server is stopped before the folders it could still be touching are removed.
    /// </summary>
    public void Dispose()
    {
        server.Dispose();
        temp.Dispose();
    }

    /// <summary>
    /// Constructing the view model already reads any stored licence, and it can send a renewal
    /// request before a key is entered.
    /// </summary>
    LicenseViewModel start() => new("Delay Analyzer", Products.SDA, new FileLicenseStore(folders.LicenseFilePath),
        new BelrovelLicenseService(server.BaseAddress), folders.TelemetrySwitchPath, new LicenseWindowFactory(),
        "https://support.example/", Guid.NewGuid().ToString(), Serilog.Core.Logger.None);

    /// <summary>
    /// Expiry is counted in days from now, so a negative number gives a key that has already
    /// expired.
    /// </summary>
    static LicenseKey key(Products product, int days, LicenseTypes type) =>
        new("Test User", 1, DateTime.UtcNow.AddDays(days), new[] { product }, type);

    /// <summary>
    /// The space after the path stops a longer path that begins with it from matching.
    /// </summary>
    string[] requests(string path) => server.Requests.Where(r => r.StartsWith(path + " ")).ToArray();

    [Fact]
    public async Task MalformedKeyGivesItsMessage()
    {
        var vm = start();
        vm.Licensing.KeyEntry = "ABCD.1234.not-a-key";
        await vm.Licensing.SubmitKey();

        Assert.StartsWith("We're sorry, that is not a valid license key or activation code.", vm.Licensing.Message);
        Assert.Equal(LicensingScreens.EnterAKey, vm.Licensing.CurrentScreen);
        Assert.Null(vm.ActiveKey);
        // A key that cannot be parsed is refused before any request is made.
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task KeyForAnotherProductOrExpiredTrialIsRefusedWithoutAsking()
    {
        var vm = start();
        // This key is both for another product and expired, yet the product message is the one
        // shown.
        vm.Licensing.KeyEntry = key(Products.SPV, -30, LicenseTypes.SubscriptionNotActivated).RawKey;
        await vm.Licensing.SubmitKey();
        Assert.Equal("We're sorry, that code is for a different Belrovel product. Please try another key.", vm.Licensing.Message);

        // A trial key that has expired is refused locally as well.
        vm.Licensing.KeyEntry = key(Products.SDA, -1, LicenseTypes.TrialOverdemoSet).RawKey;
        await vm.Licensing.SubmitKey();
        Assert.StartsWith("We're sorry, that trial key is expired.", vm.Licensing.Message);

        Assert.Null(vm.Licensing.ActiveLicenseKey);
        Assert.False(File.Exists(folders.LicenseFilePath));
        Assert.Empty(server.Requests);
    }

    [Fact]
    public async Task EnteredExpiredSubscriptionIsRefusedRenewal()
    {
        var vm = start();
        // An expired subscription key is not refused locally. It is sent to the server for
        // renewal, and the server's refusal leads to the AutoRenewalFailed screen.
        var expired = key(Products.SDA, -1, LicenseTypes.SubscriptionNotActivated);
        vm.Licensing.KeyEntry = expired.RawKey;
        await vm.Licensing.SubmitKey();

        Assert.Single(requests("/api/v1/subscription"), r => r.Contains(expired.RawKey));
        Assert.Equal(LicensingScreens.AutoRenewalFailed, vm.Licensing.CurrentScreen);
        Assert.StartsWith("We're sorry, that License Key is for a subscription that has expired.", vm.Licensing.Message);
        Assert.False(File.Exists(folders.LicenseFilePath));
    }

    [Fact]
    public void StoredExpiredSubscriptionIsRenewedRefusedAndTheCheckFails()
    {
        // A licence file written before the view model exists makes construction itself try the
        // renewal.
        var expired = key(Products.SDA, -2, LicenseTypes.SubscriptionActivated);
        string stored = StoredLicense.Encode(expired, "activation-1", "Test User", "test@example.com");
        File.WriteAllText(folders.LicenseFilePath, stored);

        var vm = start();

        Assert.Single(requests("/api/v1/subscription"), r => r.Contains(expired.RawKey));
        Assert.Null(vm.ActiveKey);
        Assert.Equal(LicensingScreens.AutoRenewalFailed, vm.Licensing.CurrentScreen);
        Assert.Null(vm.Licensing.CurrentLicenseKey);
        // "Copy the key" copies the stored key.
        Assert.Equal(expired.RawKey, vm.Licensing.KeyEntry);
        // After the refused renewal the stored file is left exactly as it was.
        Assert.Equal(stored, File.ReadAllText(folders.LicenseFilePath));
    }

    [Fact]
    public async Task ExpiredActivationCodeIsRefused()
    {
        // The activation code expired yesterday, and its key three days ago.
        var code = new ActivationCode(key(Products.SDA, -3, LicenseTypes.SubscriptionActivated), "activation-1", "test@example.com", DateTime.UtcNow.AddDays(-1));
        var vm = start();
        vm.Licensing.KeyEntry = code.RawCode;
        await vm.Licensing.SubmitKey();

        Assert.Equal("We're sorry, that Activation Code is expired.", vm.Licensing.Message);
        Assert.Null(vm.Licensing.ActiveLicenseKey);
        Assert.False(File.Exists(folders.LicenseFilePath));
    }

    [Fact]
    public void TelemetryChoiceIsSaved()
    {
        var vm = start();
        Assert.True(vm.IsTelemetryEnabled);
        // With no switch file, telemetry starts on and "t" is written straight away.
        Assert.Equal("t", File.ReadAllText(folders.TelemetrySwitchPath));

        vm.IsTelemetryEnabled = false;

        // Setting the property writes "f" at once, and a new view model reads it back as off.
        Assert.Equal("f", File.ReadAllText(folders.TelemetrySwitchPath));
        Assert.False(start().IsTelemetryEnabled);
    }

    [Fact]
    public async Task RefusedFlexVerificationGivesTheFailureDialogItsText()
    {
        var flex = key(Products.SDA, -1, LicenseTypes.FlexSubscription);
        // The validator posts to the verification path on the same server. The 405 it returns is
        // what the result view model turns into its text.
        var result = await new FlexValidator(server.BaseAddress + "api/v1/verification")
            .VerifyFlexLicense(flex.RawKey, "Test User", "test@example.com", Guid.NewGuid().ToString(), Products.SDA.ToString());

        Assert.Equal(405, result.returnCode);
        var vm = new FlexVerificationResultViewModel("Delay Analyzer", "https://support.example/", flex.RawKey, result);
        Assert.Equal("Please Purchase SDA.", vm.PleaseContactBelrovelInstructions);
        Assert.Null(vm.FlexInstructions);
        Assert.Single(requests("/api/v1/verification"));
    }
}
