/*
 * Converts a license between its in-memory form and the license file text, and judges whether a
 * stored license is usable for a product. Encode joins the raw key with an optional activation id,
 * name and email using commas, then Base64-encodes the UTF-8 bytes. Parse reverses this and
 * returns a StoredLicenseParse holding either the license or a problem description.
 * StoredLicenseRules.Evaluate then takes a parsed, non-null license, the product and the current
 * UTC time and returns a StoredLicenseStatus.
 */
using System;
using System.Linq;
using System.Text;

namespace KeyLibrary.New
{
    public sealed class StoredLicense
    {
        public LicenseKey Key { get; }
        public string ActivationId { get; }
        public string Name { get; }
        public string Email { get; }

        internal StoredLicense(LicenseKey key, string activationId, string name, string email)
        {
            Key = key;
            ActivationId = activationId;
            Name = name;
            Email = email;
        }

        /// <summary>
        /// Only three layouts are written. When name and email are both given, all four fields are
        /// written and a null activation id becomes empty, so key K with name A and email b gives
        /// "K,,A,b". When only an activation id is given, the key and id are written; otherwise the
        /// key is written alone. A name without an email, or the reverse, is dropped.
        /// </summary>
        public static string Encode(LicenseKey key, string activationId, string name, string email)
        {
            string contents;
            if (name != null && email != null)
                contents = string.Join(",", new[] { key.RawKey, activationId ?? "", name, email });
            else if (activationId != null)
                contents = string.Join(",", new[] { key.RawKey, activationId });
            else
                contents = key.RawKey;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(contents));
        }

        public static StoredLicenseParse Parse(string fileContents)
        {
            if (fileContents == null)
            {
                return StoredLicenseParse.Failed(StoredLicenseParse.MissingProblem, null, false, null, null);
            }
    
            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(fileContents));
            }
            catch (Exception ex)
            {
                return StoredLicenseParse.Failed(StoredLicenseParse.NotBase64Problem, ex, false, null, null);
            }
    
            // Fields are taken by position, and any that are absent stay null; an empty activation
            // field, as in "K,,A,b", comes back as an empty string, not null.
            var parts = decoded.Split(',');
            string activationId = parts.Length >= 2 ? parts[1] : null;
            string name = parts.Length >= 3 ? parts[2] : null;
            string email = parts.Length >= 4 ? parts[3] : null;
    
            try
            {
                return StoredLicenseParse.Succeeded(new StoredLicense(new LicenseKey(parts[0]), activationId, name, email));
            }
            catch (BadKeyException ex)
            {
                // Decoding succeeded here, so the name and email are returned with FieldsWereRead
                // set; a caller can keep them even though the key itself is unusable.
                return StoredLicenseParse.Failed(
                    $"{StoredLicenseParse.NotAKeyProblem} because {ex.Reason}",
                    ex,
                    true,
                    name,
                    email);
            }
            catch (Exception ex)
            {
                return StoredLicenseParse.Failed(StoredLicenseParse.NotAKeyProblem, ex, true, name, email);
            }
        }
    }
    
    public sealed class StoredLicenseParse
    {
        internal const string MissingProblem = "missing";
        internal const string NotBase64Problem = "key file could not be base64 decoded";
        internal const string NotAKeyProblem = "first line of key file is not a license key";
    
        public StoredLicense License { get; }
        public string Problem { get; }
        public Exception Error { get; }
    
        internal bool FieldsWereRead { get; }
        internal string NameWhenKeyUnusable { get; }
        internal string EmailWhenKeyUnusable { get; }
    
        private StoredLicenseParse(StoredLicense license, string problem, Exception error, bool fieldsWereRead, string name, string email)
        {
            License = license;
            Problem = problem;
            Error = error;
            FieldsWereRead = fieldsWereRead;
            NameWhenKeyUnusable = name;
            EmailWhenKeyUnusable = email;
        }
    
        internal static StoredLicenseParse Succeeded(StoredLicense license)
        {
            return new StoredLicenseParse(license, null, null, false, null, null);
        }
    
        internal static StoredLicenseParse Failed(string problem, Exception error, bool fieldsWereRead, string name, string email)
        {
            return new StoredLicenseParse(null, problem, error, fieldsWereRead, name, email);
        }
    }
    
    public static class StoredLicenseRules
    {
        /// <summary>
        /// Checks run in a fixed order, so a key for another product reports WrongProduct even if
        /// it has also expired. Expiry uses a strict comparison, so a key expiring exactly at
        /// nowUtc is still active, and a key with no expiration never expires. Only non-trial keys
        /// with at least one user need an activation id, and a whitespace-only id counts as
        /// missing.
        /// </summary>
        public static StoredLicenseStatus Evaluate(StoredLicense license, Products product, DateTime nowUtc)
        {
            LicenseKey key = license.Key;
    
            if (!key.Products.Contains(product))
            {
                return StoredLicenseStatus.WrongProduct;
            }
    
            if (key.Expiration.HasValue && key.Expiration.Value < nowUtc)
            {
                return StoredLicenseStatus.Expired;
            }
    
            if (string.IsNullOrWhiteSpace(license.ActivationId) && !key.IsTrial && key.NumUsers > 0)
            {
                return StoredLicenseStatus.NotActivated;
            }
    
            return StoredLicenseStatus.Active;
        }
    }
}
