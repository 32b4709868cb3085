/*
 * Exception for activation codes that fail to parse, with a Reason category. It has no access
 * modifier, so it is internal.
 */
using System;

namespace KeyLibrary
{
	class BadCodeException : Exception
	{
		public enum Reasons
		{
			BadStructure,
			BadChecksum,
			BadExpiration,
			BadId,
			BadEmail,
			Other
		}

		public BadCodeException.Reasons Reason { get; }

		public BadCodeException(string message, BadCodeException.Reasons reason)
			: base(message)
		{
			this.Reason = reason;
		}
	}
}
