/*
 * Records the outcome of reading the license file, and its constructor throws on any combination
 * of values that cannot describe a single real read.
 */
namespace KeyLibrary.New
{
    public class ReadLicenseFileResult
    {
        public bool FileExists { get; }

        public Exception? ReadError { get; }

        public string? FileContents { get; }

        public ReadLicenseFileResult(bool fileExists, Exception? readError, string? fileContents)
        {
            // Contents and an error exclude each other, so a failed read carries no partial text.
            if (readError is not null && fileContents is not null)
                throw new InvalidOperationException("cannot have both file contents and an error");
            // Together with the next check, a missing file allows only (false, null, null).
            if (fileContents is not null && !fileExists)
                throw new InvalidOperationException($"cannot have non-null file contents if the file does not exist");
            if (readError is not null && !fileExists)
                throw new InvalidOperationException("there should not be a read error if the file does not exist");
            // An existing file must yield something, either contents (possibly empty) or an error,
            // so (true, null, null) throws.
            if (fileExists && readError is null && fileContents is null)
                throw new InvalidOperationException(
                    "if there file exists, there must be either a non-null fileContents (potentially empty), or a readError");

            this.FileExists = fileExists;
            this.ReadError = readError;
            this.FileContents = fileContents;
        }
    }
}
