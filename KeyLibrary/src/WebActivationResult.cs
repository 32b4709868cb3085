/*
 * Result of a web activation request. The parameterless constructor means the request did not
 * complete. The key-and-id form is a success, and the error form needs a code of at least 100.
 * Both completed forms set RequestCompleted, so only a present ErrorCode marks an error.
 */
using System;

namespace KeyLibrary
{
	public class WebActivationResult
	{
		public bool RequestCompleted { get; }
		public string? ActivatedKey { get; }
		public string? ActivationId { get; }
		public int? ErrorCode { get; }
		public string? ErrorMessage { get; }

		public WebActivationResult()
		{
		}

		public WebActivationResult(string activatedKey, string activationId)
		{
			if(activatedKey == null)
				throw new ArgumentNullException(nameof(activatedKey));

			if(activationId == null)
				throw new ArgumentNullException(nameof(activationId));

			this.RequestCompleted = true;
			this.ActivatedKey = activatedKey;
			this.ActivationId = activationId;
		}

		public WebActivationResult(int errorCode, string errorMessage)
		{
			if(errorCode < 100)
				throw new ArgumentException("errorCode cannot be less than 100");

			if(errorMessage == null)
				throw new ArgumentNullException(nameof(errorMessage));

			this.RequestCompleted = true;
			this.ErrorCode = errorCode;
			this.ErrorMessage = errorMessage;
		}
	}
}
