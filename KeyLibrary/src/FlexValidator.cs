/*
 * Checks a subscription license with a remote verification service over HTTP.
 * postToFlexSubscription posts the key, name, email, machine id and a fixed source value as JSON,
 * then reads errorCode and errorMsg from the JSON reply. It does not throw: any failure becomes a
 * result with code 500 and the caught exception. VerifyFlexLicense maps that code to log strings
 * and user text, with 200 meaning verified. The body's errorCode, not the HTTP status, decides the
 * outcome.
 */
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace KeyLibrary
{
	public class FlexValidator
	{
		/// <summary>
		/// A read-only auto-property with an initializer; only a constructor can overwrite it.
		/// </summary>
		string url { get; } = "https://belrovel.com/api/v1/verification";

		public FlexValidator()
		{
		}

		// Points the verification at another server; the default above stays for the program.
		public FlexValidator(string url)
		{
			this.url = url;
		}

		/// <summary>
		/// ReturnCode comes from the reply body's errorCode, APIErrorMessage from errorMsg, and
		/// RequestError from a caught or synthesized exception.
		/// </summary>
		public class FlexVerificationResult
		{
			public int ReturnCode { get; }
			public string APIErrorMessage { get; }
			public Exception RequestError { get; }
			public FlexVerificationResult(int returnCode, string apiErrorMessage, Exception requestError)
			{
				this.ReturnCode = returnCode;
				this.APIErrorMessage = apiErrorMessage;
				this.RequestError = requestError;
			}
		}
		public async Task<FlexVerificationResult> postToFlexSubscription(string name, string email, string key, string machineId, CancellationToken token)
		{
			// Null arguments are sent as empty strings, so the body always has all five
			// properties.
			var postBody = JsonConvert.SerializeObject(new
			{
				key = key ?? string.Empty,
				name = name ?? string.Empty,
				email = email ?? string.Empty,
				source = "app",
				machineID = machineId ?? string.Empty
			});
			
			StringContent payload = new StringContent(postBody, System.Text.Encoding.UTF8, "application/json");
			try
			{
				HttpClient httpClient = new HttpClient();
				
				HttpResponseMessage response = await httpClient.PostAsync(url, payload, token);
				
				string contents = await response.Content.ReadAsStringAsync();
				try
				{
					// A deserialization error is caught by the inner catch and becomes code 500
					// with that exception.
					FlexValidator.VerificationKeysBodyJson? objects = Newtonsoft.Json.JsonConvert.DeserializeObject<FlexValidator.VerificationKeysBodyJson>(contents);
					if (objects == null)
					{
						return new FlexVerificationResult(500, null, new Exception("json problem"));
					}
					int returnCode;
					// errorCode arrives as a string; a missing or non-integer value such as "abc"
					// gives 500.
					if (objects.errorCode == null || !int.TryParse(objects.errorCode, out returnCode))
					{
						return new FlexVerificationResult(500, null, new Exception("verification returned json body without errorCode property"));
					}
					else if (objects.errorMsg != null)
					{
						return new FlexVerificationResult(returnCode, objects.errorMsg, null);
					}
					else
					{
						// With a numeric errorCode but no errorMsg, the code is kept and an
						// exception is attached; VerifyFlexLicense reads only ReturnCode, so a 200
						// here still counts as success.
						return new FlexVerificationResult(returnCode, null, new Exception("verification returned malformed json body"));
					}
				}
				catch (Exception ex)
				{
					return new FlexVerificationResult(500, null, ex);
				}
			}
			catch(Exception e)
			{
				return new FlexVerificationResult(500, null, e);
			}
			finally
			{
				// finally runs after each return above, so the content is disposed on every path.
				if(payload != null)
					payload.Dispose();
			}
		}

		/// <summary>
		/// exceptionStrings pairs a description with a message; responseStrings holds a main
		/// message and an optional second line.
		/// </summary>
		public class FlexSubResult
		{
			public (string description, string message) exceptionStrings;
			public int returnCode;
			public (string mainMessage, string? secondaryMessage) responseStrings;

			public FlexSubResult((string description, string message) exceptionStrings, int returnCode,
				(string mainMessage, string? secondaryMessage) responseInfo)
			{
				this.exceptionStrings = exceptionStrings;
				this.returnCode = returnCode;
				this.responseStrings = responseInfo;
			}
		}

		/// <summary>
		/// Property names match the JSON keys of the reply; errorStatus is filled but not read
		/// here.
		/// </summary>
		public class VerificationKeysBodyJson
		{
			public string? errorCode { get; set; }
			public string? errorStatus { get; set; }
			public string? errorMsg { get; set; }

		}

		/// <summary>
		/// Codes 400, 403 and 407 share one generic message. 404 and 405 ask for a new key. 410
		/// names the email as inactive and gives an account address built from the key. Any other
		/// non-200 code, including the 500 from a failed post, gets the generic message and keeps
		/// its code.
		/// </summary>
		public async Task<FlexSubResult> VerifyFlexLicense(string key, string name, string email, string machineId, string product)
		{
			try
			{
				using (var token = new CancellationTokenSource())
				{
					CancellationToken cancelToken = token.Token;
					var flexQueryResults = await postToFlexSubscription(name, email, key, machineId, cancelToken);


					if (flexQueryResults.ReturnCode != 200)
					{
						switch (flexQueryResults.ReturnCode)
						{
							case (400):
								return new FlexSubResult(
									("flex subscription authentication failed - no key was sent", "request to verify flex license failed"),
									400,
									("There was an unexpected problem when attempting to verify flex license.", null));
							case (403):
								return new FlexSubResult(
									("could not verify flex subscription", "request to verify flex license failed"),
									403,
									("There was an unexpected problem when attempting to verify flex license.", null));
							case (404):
								return new FlexSubResult(
									("flex subscription license not found", "request to verify flex license failed"),
									404,
									("There was a problem activating...", 
									"We couldn't find the license key you entered in our system. Please enter a new key (or contact Belrovel if you need assistance):"));
							case (405):
								return new FlexSubResult(
									("flex subscription expired", "request to verify flex license failed"),
									405,
									("Please Purchase " + product + ".", "We're sorry, your license has expired. Please enter your new license key (or activation code):"));
							case (407):
								return new FlexSubResult(
									("should not get here - could not verify flex subscription", "request to verify flex license failed"),
									407,
									("There was an unexpected problem when attempting to verify flex license.", null));
							case (410):
								var accountLink = "https://belrovel.com/my_belrovel.php?id=" + key;
								return new FlexSubResult(
									("user not active on this flex subscription", "request to verify flex license failed"),
									410,
									( "This user is not assigned as an active user on the flex license.\n" + email, accountLink));
							default:
								return new FlexSubResult(
									("flex subscription authentication failed with unknown return code", "request to verify flex license failed"),
									flexQueryResults.ReturnCode,
									("There was an unexpected problem when attempting to verify flex license.", null));
						}
					}
					// Success is returned with empty strings and a null second message.
					return new FlexSubResult(("", ""), 200, ("", null));
				}
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
