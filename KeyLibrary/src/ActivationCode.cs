/*
 * Parses and builds activation codes that tie a license key to an id, an email and an expiration.
 * A code is the base64 form of UTF-8 text with nine period-separated segments. The first five are
 * the key's RawKey. Then come the base64 id, the base64 email, a checksum and the expiration, the
 * last two written as reversed uppercase hex. The text constructor undoes the component
 * constructor step by step, so any change to segment order, encoding or checksum must be made in
 * both.
 */
using System;
using System.Linq;
using System.Globalization;

namespace KeyLibrary
{
	public class ActivationCode
	{
		public ActivationCode(string rawCode)
		{
			if(rawCode == null)
				throw new ArgumentNullException(nameof(rawCode));

			// Decode and split payload
			string decoded;
			try
			{
				// Any failure while decoding is reported as BadStructure, and the original
				// exception is dropped.
				decoded = fromBase64(rawCode);
			}
			catch
			{
				throw new BadCodeException("the rawCode is not a valid base 64 encoding", BadCodeException.Reasons.BadStructure);
			}

			string[] payload = decoded.Split('.');
			// Base64 output never contains a period, so the id and email segments add no
			// separators: nine parts means the key's five plus four.
			if(payload.Length != 9)
				throw new BadCodeException("a valid payload consists of nine substrings delimited by periods", BadCodeException.Reasons.BadStructure);

			if(payload.Any(v => v == string.Empty))
				throw new BadCodeException("one or more of the nine substrings is empty", BadCodeException.Reasons.BadStructure);

			// Extract components
			var licenseKeyValue = string.Join(".", payload.Take(5));
			// The first five segments are rejoined and parsed as a LicenseKey on the next lines. A
			// bad key therefore throws BadKeyException, not BadCodeException, before this code's
			// own checksum is checked.
			var encId = payload[5];
			var encEmail = payload[6];
			var encChecksum = payload[7];
			var encExp = payload[8];

			// Create license key
			LicenseKey licenseKey = new LicenseKey(licenseKeyValue);

			// Verify checksum
			int payloadChecksum;
			// Reversed hex: "C21" is reversed to "12C", which parses as 300.
			var result = int.TryParse(new string(encChecksum.Reverse().ToArray()), NumberStyles.AllowHexSpecifier, null, out payloadChecksum);
			if(result == false)
				throw new BadCodeException("payload checksum is not a (reversed) hexadecimal number", BadCodeException.Reasons.BadChecksum);

			// The checksum covers the encoded id, email and expiration, so it is verified before
			// any of them is decoded, and a changed segment reports BadChecksum first.
			int computedChecksum = (this.numericValue(encId) + this.numericValue(encEmail) + this.numericValue(encExp) + licenseKey.Checksum);

			if(payloadChecksum != computedChecksum)
				throw new BadCodeException("the payload checksum does not match the computed payload checksum", BadCodeException.Reasons.BadChecksum);

			// Convert to clear-text
			string id;
			string email;

			try
			{
				id = fromBase64(encId);
			}
			catch
			{
				throw new BadCodeException("the id is not a valid base 64 encoding", BadCodeException.Reasons.BadId);
			}

			try
			{
				email = fromBase64(encEmail);
			}
			catch
			{
				throw new BadCodeException("the email is not a valid base 64 encoding", BadCodeException.Reasons.BadEmail);
			}

			// Convert remaining segments
			long exp;
			result = long.TryParse(new string(encExp.Reverse().ToArray()), NumberStyles.AllowHexSpecifier, null, out exp);
			if(result == false)
				throw new BadCodeException("activation expiration is not a (reversed) hexadecimal number", BadCodeException.Reasons.BadExpiration);

			// The expiration counts seconds from the same base DateTime that the component
			// constructor subtracts.
			DateTime expiration = new DateTime(1970, 1, 1).AddSeconds(exp);

			// Initialize properties
			this.RawCode = rawCode;
			this.LicenseKey = licenseKey;
			this.Id = id;
			this.Email = email;
			this.Expiration = expiration;
		}

		/// <summary>
		/// Id and email must be non-empty because the parser rejects empty segments.
		/// </summary>
		public ActivationCode(LicenseKey licenseKey, string id, string email, DateTime expiration)
		{
			if(licenseKey == null)
				throw new ArgumentNullException(nameof(licenseKey));

			if(id == null)
				throw new ArgumentNullException(nameof(id));

			if(id == "")
				throw new ArgumentException("id is empty", nameof(id));

			if(email == null)
				throw new ArgumentNullException(nameof(email));

			if(email == "")
				throw new ArgumentException("email is empty", nameof(email));

			DateTime baseTime = new DateTime(1970, 1, 1);
			if(expiration <= baseTime)
				throw new ArgumentException("expiration must be later than Jan 1, 1970", nameof(expiration));

			// Encode activation details
			string encId = toBase64(id);
			string encEmail = toBase64(email);
			// Truncated to whole seconds and stored as an int, so a round trip loses any fraction
			// of a second.
			int s = (int)expiration.Subtract(baseTime).TotalSeconds;
			// For example, 300 seconds is "12C" in hex and is stored as "C21".
			string encExp = new string(s.ToString("X").Reverse().ToArray());

			// Calculate checksum
			int sum = numericValue(encId) + numericValue(encEmail) + numericValue(encExp) + licenseKey.Checksum;
			// The checksum segment is joined before the expiration, matching indexes 7 and 8 that
			// the parser reads.
			string encChecksum = new string(sum.ToString("X").Reverse().ToArray());

			// Generate raw code value
			string rawValue = toBase64(licenseKey.RawKey + "." + encId + "." + encEmail + "." + encChecksum + "." + encExp);

			// Initialize properties
			this.RawCode = rawValue;
			this.LicenseKey = licenseKey;
			this.Id = id;
			this.Email = email;
			this.Expiration = expiration;
		}

		private bool isASCII(string str)
		{
			return System.Text.Encoding.UTF8.GetByteCount(str) == str.Length;
		}

		/// <summary>
		/// Sums UTF-16 code units: "AB" gives 65 + 66 = 131, and an empty string gives 0.
		/// </summary>
		private int numericValue(string str)
		{
			return str.Sum(c => (int)c);
		}

		/// <summary>
		/// UTF-8 bytes, base64-encoded; fromBase64 is its inverse and throws on text that is not
		/// valid base64.
		/// </summary>
		private string toBase64(string str)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
			return Convert.ToBase64String(bytes);
		}

		private string fromBase64(string str)
		{
			byte[] bytes = Convert.FromBase64String(str);
			return System.Text.Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// From the text constructor this is the input as given; from the component constructor it
		/// is the newly built code.
		/// </summary>
		public string RawCode { get; }

		public LicenseKey LicenseKey { get; }

		public string Id { get; }

		public string Email { get; }

		public DateTime Expiration { get; }
	}
}
