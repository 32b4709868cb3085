using System.Text.RegularExpressions;

namespace KeyLibrary.New;

/// <summary>
/// Prepares service messages for logging so that personal details submitted by the user do not
/// reach the log.
/// </summary>
internal static class LicenseLog
{
    private const int MaxServiceMessageLength = 200;

    private static readonly Regex EmailAddress = new(
        @"\S+@\S+",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Keeps the remote API's validation message while removing the submitted
    /// personal details. A length cap bounds any remaining data.
    /// </summary>
    internal static string? RedactServiceMessage(
        string? message,
        string? submittedName,
        string? submittedEmail)
    {
        if (message == null)
        {
            return null;
        }

        var redacted = message;

        // The exact submitted email is replaced first, so the generic address pattern below sees
        // "[email]" rather than a partial match.
        if (!string.IsNullOrWhiteSpace(submittedEmail))
        {
            redacted = Regex.Replace(
                redacted,
                Regex.Escape(submittedEmail),
                "[email]",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // Blank names are skipped because replacing whitespace would mangle the whole message.
        if (!string.IsNullOrWhiteSpace(submittedName))
        {
            redacted = Regex.Replace(
                redacted,
                Regex.Escape(submittedName),
                "[name]",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        // Catch email addresses echoed verbatim even when they were not the
        // address the user typed.
        redacted = EmailAddress.Replace(redacted, "[email]");

        // Example: a 250-character message becomes its first 200 characters plus "...", 203 in
        // all.
        if (redacted.Length <= MaxServiceMessageLength)
        {
            return redacted;
        }
        return redacted[..MaxServiceMessageLength] + "...";
    }
}
