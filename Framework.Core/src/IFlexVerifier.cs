using System;
using System.Threading.Tasks;
using KeyLibrary;

namespace Framework.Core;

/// <summary>
/// The result of verifying a Flex key.
/// </summary>
public enum FlexCheck
{
	/// <summary>Not a Flex key.</summary>
	NotFlex,

	/// <summary>The server verified the key.</summary>
	Verified,

	/// <summary>The server refused the key.</summary>
	Refused,

	/// <summary>The server could not be reached.</summary>
	Unreachable,

	/// <summary>The request failed (code 500).</summary>
	RequestFailed
}

/// <summary>
/// Verifies a Flex key: given the key, the caller's name and email, the machine id and the
/// app product, decide what the server says about it.
/// </summary>
public interface IFlexVerifier
{
	/// <summary>
	/// Decides one key's verdict.
	/// </summary>
	Task<KeyLibrary.FlexValidator.FlexSubResult> VerifyAsync( string key, string name, string email, Guid machineId, Products product );
}
