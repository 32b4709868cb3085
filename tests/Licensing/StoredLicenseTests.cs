using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Framework.Core;
using KeyLibrary;
using KeyLibrary.New;
using Serilog.Core;
using Stubs;
using Xunit;

namespace Tests.Licensing;

public class StoredLicenseTests : IDisposable
{
	static readonly DateTime Expired = new(2020, 1, 1);

	readonly TempFolders temp = new();

	BelrovelFolders Folders => temp.Folders;

	// Every key built here is one the rules refuse: expired, for another product, or not activated.
	static LicenseKey Key(Products product, DateTime expiration, LicenseTypes type) => new("Ann", 1, expiration, [product], type);

	LicenseLoader Loader(Uri serviceAddress) => new(Products.SDA, "SDA", Folders, new BelrovelLicenseService(serviceAddress), new FlexVerifier());

	public void Dispose() => temp.Dispose();

	[Fact]
	public void LicenseFileIsWrittenAndReadBack()
	{
		var store = new FileLicenseStore(Folders.LicenseFilePath);
		var key = Key(Products.SDA, Expired, LicenseTypes.SubscriptionActivated);

		// the first write moves the file in, the second replaces it
		Assert.True(store.WriteLicenseFile(StoredLicense.Encode(key, null, null, null)));
		Assert.True(store.WriteLicenseFile(StoredLicense.Encode(key, "act-1", "Ann", "ann@example.org")));
		var read = StoredLicense.Parse(store.ReadLicenseFile().FileContents).License;

		Assert.Equal((key.RawKey, "act-1", "Ann", "ann@example.org"), (read.Key.RawKey, read.ActivationId, read.Name, read.Email));
	}

	public static TheoryData<string, StoredLicenseStatus> RefusedLicenses => new()
	{
		{ null, StoredLicenseStatus.Missing },
		{ "not base64", StoredLicenseStatus.Unreadable },
		{ Convert.ToBase64String(Encoding.UTF8.GetBytes("QQ.1.3A.A84.26214418,act-1")), StoredLicenseStatus.Unreadable },
		// another product's licence reports WrongProduct although it has also expired
		{ StoredLicense.Encode(Key(Products.SPV, Expired, LicenseTypes.SubscriptionActivated), "act-1", null, null), StoredLicenseStatus.WrongProduct },
		{ StoredLicense.Encode(Key(Products.SDA, Expired, LicenseTypes.SubscriptionActivated), "act-1", null, null), StoredLicenseStatus.Expired },
		// no not-activated case: the rules test expiry first, so it would need a key that passes the expiry check
	};

	[Theory]
	[MemberData(nameof(RefusedLicenses))]
	public void LoaderRefusesStoredLicense(string fileContents, StoredLicenseStatus status)
	{
		if (fileContents != null)
			new FileLicenseStore(Folders.LicenseFilePath).WriteLicenseFile(fileContents);

		var state = Loader(new Uri("http://127.0.0.1:9/")).Load(Logger.None);

		Assert.Equal(status, state.Status);
		Assert.Null(state.ActiveKey);
	}

	// Only an expired subscription is sent for renewal; the stand-in refuses it, and an unreachable service changes nothing either.
	[Theory]
	[InlineData(LicenseTypes.SubscriptionActivated, true, RenewalOutcome.NotRenewed)]
	[InlineData(LicenseTypes.SubscriptionActivated, false, RenewalOutcome.ServiceUnreachable)]
	[InlineData(LicenseTypes.TrialSubscriptionOverdemoSet, true, null)]
	public async Task ExpiredLicenseStaysExpiredWhenNotRenewed(LicenseTypes type, bool serverUp, RenewalOutcome? outcome)
	{
		var server = new LicenseServer(TempFolders.FreePort());
		if (!serverUp)
			server.Dispose();
		var key = Key(Products.SDA, Expired, type);
		string contents = StoredLicense.Encode(key, "act-1", "Ann", "ann@example.org");
		new FileLicenseStore(Folders.LicenseFilePath).WriteLicenseFile(contents);
		var loader = Loader(server.BaseAddress);

		var state = await loader.RenewIfExpiredAsync(loader.Load(Logger.None), Logger.None, CancellationToken.None);
		server.Dispose();

		Assert.Equal((StoredLicenseStatus.Expired, outcome), (state.Status, state.Renewal?.Outcome));
		Assert.Null(state.ActiveKey);
		Assert.Equal(contents, File.ReadAllText(Folders.LicenseFilePath));
		Assert.Equal(serverUp && outcome != null ? new[] { $"/api/v1/subscription {{\"key\":\"{key.RawKey}\"}}" } : [], server.Requests.ToArray());
	}
}
