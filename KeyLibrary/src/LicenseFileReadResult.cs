/*
 * Outcome of reading a license file. The parameterless constructor marks failure and leaves
 * FileContents null; the other marks success and needs non-null, possibly empty, contents.
 */
using System;

namespace KeyLibrary
{
	public class LicenseFileReadResult
	{
		public bool WasReadSuccessful { get; }
		public string FileContents { get; }

		public LicenseFileReadResult()
		{
			this.WasReadSuccessful = false;
		}

		public LicenseFileReadResult(string fileContents)
		{
			if(fileContents == null)
				throw new ArgumentNullException(nameof(fileContents));

			this.WasReadSuccessful = true;
			this.FileContents = fileContents;
		}
	}
}
