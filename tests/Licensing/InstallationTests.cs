using System.IO;
using Framework.Core;
using Xunit;

namespace Tests.Licensing;

public class InstallationTests : System.IDisposable
{
	readonly TempFolders temp = new();

	BelrovelFolders Folders => temp.Folders;

	public void Dispose() => temp.Dispose();

	[Fact]
	public void MachineIdIsTheSameOnTheNextLoad()
	{
		var id = MachineIdentity.LoadOrCreate(Folders);

		// the id sits in the shared workspace, so another app of the same user sees it too
		Assert.Equal(id, MachineIdentity.LoadOrCreate(new BelrovelFolders(Folders.BelrovelDirectory, "Other")));
	}

	[Theory]
	[InlineData(null, null, true, true)]   // no switch yet: it is created, switched on
	[InlineData("f", null, false, false)]  // switched off: it stays off
	[InlineData("t", "", true, false)]     // an empty dev file stops transmission
	public void TelemetrySwitchIsKept(string switchContent, string devContent, bool enabled, bool transmit)
	{
		if (switchContent != null)
			File.WriteAllText(Folders.TelemetrySwitchPath, switchContent);
		if (devContent != null)
			File.WriteAllText(Folders.DevFilePath, devContent);

		UsageDataSettings.Load(Folders);
		var settings = UsageDataSettings.Load(Folders);

		Assert.Equal((enabled, transmit), (settings.TelemetryEnabled, settings.Transmit));
		Assert.Equal(switchContent ?? "t", File.ReadAllText(Folders.TelemetrySwitchPath));
	}
}
