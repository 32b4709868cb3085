/*
 * Holds whether writing a license file succeeded.
 */
namespace KeyLibrary
{
	public class LicenseFileWriteResult
	{
		public bool WasWriteSuccessful { get; }

		public LicenseFileWriteResult(bool wasSuccessful)
		{
			this.WasWriteSuccessful = wasSuccessful;
		}
	}
}
