/*
 * Builds the Types module's start-up values once, in the static constructor: a fixed version tuple
 * and the list of encodings offered for .xer files. The code-pages provider is registered before
 * that list is filled, so each Windows code page it names can be resolved.
 */
using System;
using System.Text;
using Da;

namespace Da.StartupCode
{
    /// <summary>Start-up values of the Types module: the program version and the file encodings offered for .xer files.</summary>
    static class Types
    {
        internal static readonly Tuple<int, int, int> version = new Tuple<int, int, int>(1, 0, 0);

        /// <summary>
        /// Assigned only in the static constructor; it stays fixed after start-up.
        /// </summary>
        internal static readonly Da.Types.FileEncoding[] encodings;

        /// <summary>
        /// The registration must come before the first Encoding.GetEncoding call; on .NET Core
        /// those Windows code pages are otherwise not available and GetEncoding throws.
        /// </summary>
        static Types()
        {
            // .xer exports use the exporting machine's ANSI code page; the Windows code pages come
            // from the code-pages provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Passing false to UTF8Encoding gives an empty preamble, so this UTF-8 entry writes no
            // byte order mark.
            encodings = new[]
            {
                new Da.Types.FileEncoding(Encoding.GetEncoding(1252), "Windows-1252", "Western European"),
                new Da.Types.FileEncoding(new UTF8Encoding(false), "UTF-8", "Unicode"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1250), "Windows-1250", "Central European"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1251), "Windows-1251", "Cyrillic"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1253), "Windows-1253", "Greek"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1254), "Windows-1254", "Turkish"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1255), "Windows-1255", "Hebrew"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1256), "Windows-1256", "Arabic"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1257), "Windows-1257", "Baltic"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(1258), "Windows-1258", "Vietnamese"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(874), "Windows-874", "Thai"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(932), "Shift-JIS", "Japanese"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(936), "GBK", "Chinese Simplified"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(949), "Korean", "Korean"),
                new Da.Types.FileEncoding(Encoding.GetEncoding(950), "Big5", "Chinese Traditional"),
            };
        }
    }
}
