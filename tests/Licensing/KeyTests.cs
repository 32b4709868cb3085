using System;
using System.Linq;
using System.Text;
using KeyLibrary;
using Xunit;

namespace Tests.Licensing;

public class KeyTests
{
	static readonly DateTime Expired = new(2020, 1, 1);
	// Keys are built here only for the rules to refuse: every one of them has expired.
	static readonly LicenseKey CodeKey = new("Ann", 1, Expired, [Products.SDA], LicenseTypes.SubscriptionActivated);

	static string Reversed(int value) => new(value.ToString("X").Reverse().ToArray());
	static int Sum(string s) => s.Sum(c => c);

	[Fact]
	public void KeyIsReadFromItsRawForm()
	{
		var made = new LicenseKey("Ann Lee", 3, Expired, [Products.SDA, Products.SPV], LicenseTypes.SubscriptionActivated);

		var read = new LicenseKey(made.RawKey);

		Assert.Equal(("Ann Lee", 3, (DateTime?)Expired, LicenseTypes.SubscriptionActivated), (read.Name, read.NumUsers, read.Expiration, read.LicenseType));
		Assert.Equal(new[] { Products.SPV, Products.SDA }, read.Products.Order());
	}

	// "#" in the checksum place is replaced by the matching checksum, so parsing reaches the field under test.
	// "QQ" is a plain name; "3A" is one user and "A84" an expiry in 1970 for it; 26214418 is SDA, subscription activated.
	[Theory]
	[InlineData("QQ.1.3A.A84", "BadStructure")]
	[InlineData("QQ..3A.A84.26214418", "BadStructure")]
	[InlineData("QQ.zz.3A.A84.26214418", "BadChecksum")]
	[InlineData("QQ.1.3A.A84.26214418", "BadChecksum")]
	[InlineData("QQ.1.3A.A84.SDA", "BadProperties")]
	[InlineData("Q Q.#.3A.A84.26214418", "BadName")]
	[InlineData("!!$.#.3A.A84.26214418", "BadName")]
	[InlineData("QQ.#.zz.A84.26214418", "BadNumUsers")]
	[InlineData("QQ.#.1.A84.26214418", "BadNumUsers")]
	[InlineData("QQ.#.3A.zz.26214418", "BadExpiration")]
	[InlineData("QQ.#.3A.1.26214418", "BadExpiration")]
	[InlineData("QQ.#.3A.A84.18", "BadProperties")]
	[InlineData("QQ.#.3A.A84.26214410", "BadProperties")]
	[InlineData("QQ.#.3A.A84.819218", "BadProperties")]
	[InlineData("QQ.#.3A.A84.26214414", "BadProperties")]
	public void MalformedKeyIsRejected(string rawKey, string reason)
	{
		var parts = rawKey.Split('.');
		if (parts.Length == 5 && parts[1] == "#")
			parts[1] = Reversed(Sum(parts[0]) + Sum(parts[2]) + Sum(parts[3]) + int.Parse(parts[4]));

		var error = Assert.Throws<BadKeyException>(() => new LicenseKey(string.Join(".", parts)));

		Assert.Equal(reason, error.Reason.ToString());
	}

	[Fact]
	public void ActivationCodeIsReadFromItsRawForm()
	{
		var made = new ActivationCode(CodeKey, "act-1", "ann@example.org", new DateTime(2021, 1, 1));

		var read = new ActivationCode(made.RawCode);

		Assert.Equal((CodeKey.RawKey, "act-1", "ann@example.org", new DateTime(2021, 1, 1)), (read.LicenseKey.RawKey, read.Id, read.Email, read.Expiration));
	}

	// The payload follows CodeKey's five parts ("K"): id, email, checksum ("#" is the matching one), expiry.
	// A payload without "K." is passed as it is, not base64-encoded.
	[Theory]
	[InlineData("%%%", "BadStructure")]
	[InlineData("K.aWQ=.YUBi.#", "BadStructure")]
	[InlineData("K..YUBi.#.A84", "BadStructure")]
	[InlineData("K.aWQ=.YUBi.zz.A84", "BadChecksum")]
	[InlineData("K.aWQ=.YUBi.1.A84", "BadChecksum")]
	[InlineData("K.!!.YUBi.#.A84", "BadId")]
	[InlineData("K.aWQ=.!!.#.A84", "BadEmail")]
	[InlineData("K.aWQ=.YUBi.#.zz", "BadExpiration")]
	public void MalformedActivationCodeIsRejected(string payload, string reason)
	{
		string rawCode = payload;
		if (payload.StartsWith("K."))
		{
			var parts = payload[2..].Split('.');
			if (parts.Length == 4 && parts[2] == "#")
				parts[2] = Reversed(Sum(parts[0]) + Sum(parts[1]) + Sum(parts[3]) + CodeKey.Checksum);
			rawCode = Convert.ToBase64String(Encoding.UTF8.GetBytes(CodeKey.RawKey + "." + string.Join(".", parts)));
		}

		var error = Assert.Throws<BadCodeException>(() => new ActivationCode(rawCode));

		Assert.Equal(reason, error.Reason.ToString());
	}
}
