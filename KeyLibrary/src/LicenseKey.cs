/*
 * Parses and builds license keys of five period-separated segments: name, checksum, user count,
 * expiration and a products number. The user count and expiration get the name segment's character
 * sum added, then are written as reversed uppercase hex. The checksum, also reversed hex, is that
 * sum plus the character sums of those two segments plus the products number. The products number
 * is a product bit mask times 100 plus the license type, with bit positions from ProductCodes. The
 * two constructors mirror each other and must change together.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KeyLibrary
{
	public class LicenseKey
	{
		public LicenseKey(string rawKey)
		{
			// Parse the raw license key
			if(rawKey == null)
				throw new ArgumentNullException(nameof(rawKey));

			// Splitting on periods means a plain-text name segment cannot contain a period.
			string[] candidate = rawKey.Split('.');
			if(candidate.Length != 5)
				throw new BadKeyException("a valid license key consists of five substrings delimited by periods", BadKeyException.Reasons.BadStructure);

			if(candidate.Any(v=>v == string.Empty))
				throw new BadKeyException("one or more of the five substrings is empty", BadKeyException.Reasons.BadStructure);

			string key = candidate[0];
			string obfuscatedChecksum = candidate[1];
			string obfuscatedNumUsers = candidate[2];
			string obfuscatedExpiration = candidate[3];
			string products = candidate[4];

			// Parse the checksum
			int checksum;
			bool result = int.TryParse(new string(obfuscatedChecksum.Reverse().ToArray()), NumberStyles.AllowHexSpecifier, null, out checksum);
			if(result == false)
				throw new BadKeyException("checksum is not a (reversed) hexadecimal number", BadKeyException.Reasons.BadChecksum);

			// Parse the products
			int productsVal;
			// The products segment is plain decimal, not reversed hex; a leading minus sign parses
			// here and is rejected further down.
			result = int.TryParse(products, out productsVal);
			if(result == false)
				throw new BadKeyException("properties is not an integer", BadKeyException.Reasons.BadProperties);

			// Compute checksum
			int keyNumValue = this.numericValue(key);
			int sum = keyNumValue + productsVal + this.numericValue(obfuscatedNumUsers) + this.numericValue(obfuscatedExpiration);

			// Verify checksum
			if(checksum != sum)
				throw new BadKeyException("the checksum does not match the computed checksum", BadKeyException.Reasons.BadChecksum);

			// Decode key
			string name;
			// A trailing "$" marks a base64 UTF-8 name, the form the component constructor writes.
			// Any other segment is the name itself and must contain no whitespace.
			if(key.EndsWith("$"))
			{
				string encoded = key.Substring(0, key.Length - 1);
				try
				{
					name = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
				}
				catch
				{
					throw new BadKeyException("the name is not a valid base 64 encoding", BadKeyException.Reasons.BadName);
				}
			}
			else
			{
				if(key.Any(char.IsWhiteSpace))
					throw new BadKeyException("the name has space characters in it", BadKeyException.Reasons.BadName);

				name = key;
			}

			// Decode numUsers
			int numUsersValue;
			result = int.TryParse(new string(obfuscatedNumUsers.Reverse().ToArray()), NumberStyles.AllowHexSpecifier, null, out numUsersValue);
			if(result == false)
				throw new BadKeyException("numUsers is not a (reversed) hexadecimal number", BadKeyException.Reasons.BadNumUsers);

			// Removes the seed added when building: a key character sum of 500 and a stored value
			// of 505 give 5 users.
			int numUsers = numUsersValue - keyNumValue;
			if(numUsers < 0)
				throw new BadKeyException("numUsers is negative", BadKeyException.Reasons.BadNumUsers);

			// Decode expiration
			long expirationValue;
			result = long.TryParse(new string(obfuscatedExpiration.Reverse().ToArray()), NumberStyles.AllowHexSpecifier, null, out expirationValue);
			if(result == false)
				throw new BadKeyException("expiration is not a (reversed) hexadecimal number", BadKeyException.Reasons.BadExpiration);

			// Same seed removal; zero seconds means no expiration and leaves Expiration null.
			long expirationSeconds = expirationValue - keyNumValue;
			if(expirationSeconds < 0)
				throw new BadKeyException("expiration is negative", BadKeyException.Reasons.BadExpiration);

			DateTime? expiration = null;
			if(expirationSeconds > 0)
				expiration = new DateTime(1970, 1, 1).AddSeconds(expirationSeconds);

			// Process properties
			if(productsVal < 0)
				throw new BadKeyException("properties is negative", BadKeyException.Reasons.BadProperties);

			if(productsVal < 100)
				throw new BadKeyException("properties is missing a product component", BadKeyException.Reasons.BadProperties);

			// Determine license type
			int rawVal = productsVal % 100;
			if(Enum.IsDefined(typeof(LicenseTypes), rawVal) == false)
				throw new BadKeyException($"license type value {rawVal} is not defined", BadKeyException.Reasons.BadProperties);

			// The Full and Maintenance types, activated or not, are rejected below, after the
			// product check, though the component constructor accepts them.
			var licenseType = (LicenseTypes)rawVal;

			// Convert bit string into list of product codes
			var productBits = productsVal / 100;
			// For example, 257 is "100000001". The '1' at index 0 is code 9 - 1 - 0 = 8 and the
			// one at index 8 is code 0, so codes come out highest first.
			var productsBitString = Convert.ToString(productBits, 2);

			var prodCodes = productsBitString.Select((bit, index) => bit == '1' ? productsBitString.Length - 1 - index : -1)
				.Where(code => code >= 0).ToList();

			// GetProduct returns null for a code with no product, such as 13, and the next check
			// reports it.
			var productList = prodCodes.Select(ProductCodes.GetProduct).ToList();

			// Verify that all product codes are valid with corresponding products
			if(productList.Contains(null))
			{
				var index = productList.IndexOf(null);
				throw new BadKeyException($"there is no product with code {prodCodes[index]}", BadKeyException.Reasons.BadProperties);
			}
			

			// Verify that license type is valid
			if(licenseType == LicenseTypes.FullNotActivated || licenseType == LicenseTypes.MaintenanceNotActivated || licenseType == LicenseTypes.FullActivated || licenseType == LicenseTypes.MaintenanceActivated)
				throw new BadKeyException($"license type is invalid", BadKeyException.Reasons.BadProperties);

			// Initialize properties
			this.RawKey = rawKey;
			this.Name = name;
			this.NumUsers = numUsers;
			this.Expiration = expiration;
			// The nullable results are unwrapped; the null check above ensures each has a value.
			this.Products = new ReadOnlyCollection<Products>(productList.Select(p=> p.Value).ToList());
			this.LicenseType = licenseType;
			this.Checksum = checksum;
		}

		/// <summary>
		/// The name must be non-empty ASCII, the expiration null or later than the base time,
		/// products non-empty and licenseType a defined value.
		/// </summary>
		public LicenseKey(string name, int numUsers, DateTime? expiration, IEnumerable<Products> products, LicenseTypes licenseType)
		{
			// Validate name
			if(name == null)
				throw new ArgumentNullException(nameof(name));

			if(name.Length == 0)
				throw new ArgumentException("name cannot be empty", nameof(name));

			if(isASCII(name) == false)
				throw new ArgumentException("name is not an ascii string", nameof(name));

			// Validate expiration
			DateTime baseTime = new DateTime(1970, 1, 1);
			if(expiration.HasValue && (expiration <= baseTime))
				throw new ArgumentException("expiration must be later than Jan 1, 1970", nameof(expiration));

			// Validate products
			if(products == null)
				throw new ArgumentNullException(nameof(products));

			List<Products> productList = products.ToList();

			if(productList.Count == 0)
				throw new ArgumentException("products cannot be empty", nameof(products));

			// Validate license type
			if(Enum.IsDefined(typeof(LicenseTypes), licenseType) == false)
				throw new InvalidEnumArgumentException("the value passed for the licenseType is not a valid enum value");

			// Initialize properties
			this.Name = name;
			this.NumUsers = numUsers;
			this.Expiration = expiration;
			this.Products = new ReadOnlyCollection<Products>(productList);
			this.LicenseType = licenseType;

			// Calculate the check value
			var encodedName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(name)) + "$";
			// val is the character sum of the base64 name plus "$", the same sum the parser takes
			// from segment one. It seeds the user count and the expiration.
			int val = this.numericValue(encodedName);

			// Obfuscate properties
			var encodedNumUsers = this.obfuscate(numUsers, val);
			// No expiration is written as 0 seconds, which the parser turns back into null.
			var encodedExpiration = this.obfuscate(expiration.HasValue ? (int)expiration.Value.Subtract(baseTime).TotalSeconds : 0, val);

			// Create product bit-string value
			int productsVal = productList.Select(p => 1 << ProductCodes.GetCode(p)).Aggregate((accum, val) => accum | val) * 100 + (int)licenseType;

			// Compute the checksum
			int sum = val + this.numericValue(encodedNumUsers) + this.numericValue(encodedExpiration) + productsVal;
			// productsVal ORs 1 shifted by each product's code. SPV and PAS (codes 0 and 8) give
			// 257, which with a type value of 5 becomes 25705; repeated products set the same bit.
			// The checksum uses seed 0, which is plain reversed hex.
			var obfuscatedChecksum = this.obfuscate(sum, 0);

			// Build raw key
			this.RawKey = $"{encodedName}.{obfuscatedChecksum}.{encodedNumUsers}.{encodedExpiration}.{productsVal}";
			this.Checksum = sum;
		}

		/// <summary>
		/// The UTF-8 byte count equals the char count only when every char is below 128.
		/// </summary>
		private bool isASCII(string str)
		{
			return System.Text.Encoding.UTF8.GetByteCount(str) == str.Length;
		}

		private int numericValue(string str)
		{
			return str.Sum(c=>(int)c);
		}

		/// <summary>
		/// Value 3 with seed 297 gives 300, hex "12C", stored as "C21".
		/// </summary>
		private string obfuscate(int value, int seed)
		{
			return new string((value + seed).ToString("X").Reverse().ToArray());
		}

		/// <summary>
		/// From the text constructor this is the input unchanged, so a plain-text name keeps that
		/// form.
		/// </summary>
		public string RawKey { get; }

		public string Name { get; }

		public int NumUsers { get; }

		public DateTime? Expiration { get; }

		public IReadOnlyCollection<Products> Products { get; }

		public LicenseTypes LicenseType { get; }

		/// <summary>
		/// ActivationCode adds this value into its own checksum.
		/// </summary>
		public int Checksum { get; }

		public bool IsTrial
		{
			get
			{
				return this.LicenseType == LicenseTypes.TrialOverdemoNotSet || this.LicenseType == LicenseTypes.TrialOverdemoSet || this.LicenseType == LicenseTypes.TrialSubscriptionOverdemoNotSet || this.LicenseType == LicenseTypes.TrialSubscriptionOverdemoSet;
			}
		}

		public bool IsSubscription
		{
			get
			{
				return this.LicenseType == LicenseTypes.SubscriptionActivated || this.LicenseType == LicenseTypes.SubscriptionNotActivated;
			}
		}

		public bool IsActivated
		{
			get
			{
				return this.LicenseType == LicenseTypes.FullActivated || this.LicenseType == LicenseTypes.MaintenanceActivated || this.LicenseType == LicenseTypes.SubscriptionActivated;
			}
		}

		public bool CanOverwriteKey
		{
			get
			{
				// False only for the three types listed; every other type gives true.
				return this.LicenseType != LicenseTypes.FullNotActivated && this.LicenseType != LicenseTypes.TrialOverdemoNotSet && this.LicenseType != LicenseTypes.TrialSubscriptionOverdemoNotSet;
			}
		}
	}
}
