namespace Framework.Core
{
	using System;
	using System.Threading.Tasks;

	/// <summary>
	/// Verifies a FLEXnet license over the network through KeyLibrary's
	/// FlexValidator.
	/// </summary>
	public sealed class FlexVerifier : IFlexVerifier
	{
		public Task<KeyLibrary.FlexValidator.FlexSubResult> VerifyAsync(
			string key, string name, string email, Guid machineId, KeyLibrary.Products product)
		{
			// The machine id goes out in the default "D" form, e.g.
			// "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
			return new KeyLibrary.FlexValidator().VerifyFlexLicense(
				key, name, email, machineId.ToString(), product.ToString());
		}
	}
}
