/*
 * Exception for license keys that fail to parse, with a Reason category beside the message.
 */
using System;

namespace KeyLibrary
{
	public class BadKeyException : Exception
	{
		public enum Reasons
		{
			BadStructure,
			BadChecksum,
			BadName,
			BadNumUsers,
			BadExpiration,
			BadProperties,
			Other
		}

		public BadKeyException.Reasons Reason { get; }

		public BadKeyException(string message, BadKeyException.Reasons reason)
			: base(message)
		{
			this.Reason = reason;
		}

		/// <summary>
		/// Puts the Reason name first, then a blank line, then the standard exception text.
		/// </summary>
		override public string ToString()
		{
			return Reason.ToString() + "\n\n" + base.ToString();
		}
	}

}
