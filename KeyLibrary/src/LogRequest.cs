/*
 * A message to log plus an error flag; the message must not be null.
 */
using System;

namespace KeyLibrary
{
	public class LogRequest
	{
		public string Message { get; }
		public bool IsError { get; }

		public LogRequest(string message, bool isError)
		{
			if(message == null)
				throw new ArgumentNullException(nameof(message));

			this.Message = message;
			this.IsError = isError;
		}
	}
}
