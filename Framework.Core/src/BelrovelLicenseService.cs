/*
 * Sends license activation and renewal-check requests as JSON POSTs to two endpoints, and turns
 * each reply into a result object instead of throwing. The two endpoint addresses are resolved
 * once from a base address. Each method serializes its inputs, posts them through the one shared
 * HttpClient, reads the body and deserializes it into a private body class. The code in the result
 * comes from the body's errorCode text, not the HTTP status. A null body, a missing or unparseable
 * errorCode, a deserialization exception or any failure while sending gives code 500 with the
 * exception attached.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KeyLibrary.New;
using Newtonsoft.Json;
using Serilog;

namespace Framework.Core;

/// <summary>
/// The two server calls:
///   POST {base}/api/v1/activatedKeys
///   POST {base}/api/v1/subscription
/// Transport and parsing failures are reported as errorCode 500 rather than thrown.
/// </summary>
public sealed class BelrovelLicenseService : ILicenseService
{
	/// <summary>
	/// The license server used when no base address is given.
	/// </summary>
	public static readonly Uri DefaultBaseAddress = new Uri( "https://licensing.example" );

	private readonly HttpClient httpClient;
	private readonly Uri activatedKeysUrl;
	private readonly Uri subscriptionUrl;

	public BelrovelLicenseService( Uri baseAddress = null, HttpClient httpClient = null )
	{
		Uri base_ = baseAddress ?? DefaultBaseAddress;
		this.httpClient = httpClient ?? new HttpClient();
		// Relative resolution drops a last path segment that has no trailing slash: a base path of
		// /x gives /api/v1/activatedKeys, while /x/ gives /x/api/v1/activatedKeys.
		activatedKeysUrl = new Uri( base_, "api/v1/activatedKeys" );
		subscriptionUrl = new Uri( base_, "api/v1/subscription" );
	}

	/// <summary>
	/// The current UTC time.
	/// </summary>
	public DateTime NowUtc => DateTime.UtcNow;

	/// <inheritdoc/>
	public async Task<ActivationKeysResult> PostToActivationKeys( string name, string email, string licenseKey, CancellationToken token )
	{
		// Null inputs are sent as empty strings, so every request carries all four keys, and
		// source is fixed to app.
		string json = JsonConvert.SerializeObject( new { licenseKey = licenseKey ?? "", name = name ?? "", email = email ?? "", source = "app" } );
		using var payload = new StringContent( json, Encoding.UTF8, "application/json" );

		try
		{
			var response = await httpClient.PostAsync( activatedKeysUrl, payload, token );
			string content = await response.Content.ReadAsStringAsync();

			try
			{
				var bodyJson = JsonConvert.DeserializeObject<ActivationKeysBodyJson>( content );

				if ( bodyJson == null )
				{
					return new ActivationKeysResult( 500, null, null, null, new Exception( "json problem" ) );
				}

				// errorCode arrives as text. A missing value, or one such as "E1" that
				// int.TryParse rejects, turns the reply into 500 whatever the other fields hold.
				if ( bodyJson.errorCode == null || !int.TryParse( bodyJson.errorCode, out int errorCode ) )
				{
					return new ActivationKeysResult( 500, null, null, null, new Exception( "activationKeys returned json body without errorCode property" ) );
				}

				// A success needs both activatedKey and activationId, and it wins over errorMsg
				// when both are present. With only one of the two, the reply falls to errorMsg or,
				// failing that, to the malformed case, which still carries the parsed errorCode.
				if ( bodyJson.activatedKey != null && bodyJson.activationId != null )
				{
					return new ActivationKeysResult( errorCode, null, bodyJson.activatedKey, bodyJson.activationId, null );
				}
				else if ( bodyJson.errorMsg != null )
				{
					return new ActivationKeysResult( errorCode, bodyJson.errorMsg, null, null, null );
				}
				else
				{
					return new ActivationKeysResult( errorCode, null, null, null, new Exception( "activationKeys returned malformed json body" ) );
				}
			}
			catch ( Exception ex )
			{
				return new ActivationKeysResult( 500, null, null, null, ex );
			}
		}
		catch ( Exception ex )
		{
			// This catch also receives a cancellation raised through token while posting, so a
			// cancelled call returns 500 rather than throwing.
			return new ActivationKeysResult( 500, null, null, null, ex );
		}
	}

	/// <inheritdoc/>
	public async Task<WasKeyRenewedResult> PostToWasKeyRenewed( string expiredLicenseKey, CancellationToken token )
	{
		string json = JsonConvert.SerializeObject( new { key = expiredLicenseKey ?? "" } );
		using var payload = new StringContent( json, Encoding.UTF8, "application/json" );

		try
		{
			var response = await httpClient.PostAsync( subscriptionUrl, payload, token );
			string content = await response.Content.ReadAsStringAsync();

			try
			{
				var bodyJson = JsonConvert.DeserializeObject<WasKeyRenewedBodyJson>( content );

				if ( bodyJson == null )
				{
					return new WasKeyRenewedResult( 500, null, null, null, null, null, null, new Exception( "json problem" ) );
				}

				if ( bodyJson.errorCode == null || !int.TryParse( bodyJson.errorCode, out int errorCode ) )
				{
					return new WasKeyRenewedResult( 500, null, null, null, null, null, null, new Exception( "wasKeyRenewed returned json body without errorCode property" ) );
				}

				// Unlike the activation path, empty strings count as absent here. An empty
				// newLicenseKey with an empty errorMsg gives the malformed result.
				if ( !string.IsNullOrEmpty( bodyJson.newLicenseKey ) )
				{
					Log.Information( "license key auto-renewed from {oldLicenseKey} to {licenseKey}", expiredLicenseKey, bodyJson.newLicenseKey ?? "[none]" );
					// autoRenew, endDate and the two URLs are passed on as raw text only on
					// renewal; every other branch leaves them null.
					return new WasKeyRenewedResult( errorCode, null, bodyJson.newLicenseKey, bodyJson.autoRenew, bodyJson.endDate, bodyJson.myBelrovelUrl, bodyJson.stripeUrl, null );
				}
				else if ( !string.IsNullOrEmpty( bodyJson.errorMsg ) )
				{
					return new WasKeyRenewedResult( errorCode, bodyJson.errorMsg, null, null, null, null, null, null );
				}
				else
				{
					return new WasKeyRenewedResult( errorCode, null, null, null, null, null, null, new Exception( "wasKeyRenewed returned malformed json body" ) );
				}
			}
			catch ( Exception ex )
			{
				return new WasKeyRenewedResult( 500, null, null, null, null, null, null, ex );
			}
		}
		catch ( Exception ex )
		{
			return new WasKeyRenewedResult( 500, null, null, null, null, null, null, ex );
		}
	}

	/// <summary>The activatedKeys response body.</summary>
	private class ActivationKeysBodyJson
	{
		public string errorCode
		{
			get;
			set;
		}

		public string errorMsg
		{
			get;
			set;
		}

		public string activatedKey
		{
			get;
			set;
		}

		public string activationId
		{
			get;
			set;
		}
	}

	/// <summary>The subscription response body.</summary>
	private class WasKeyRenewedBodyJson
	{
		public string errorCode
		{
			get;
			set;
		}

		public string errorMsg
		{
			get;
			set;
		}

		public string newLicenseKey
		{
			get;
			set;
		}

		public string autoRenew
		{
			get;
			set;
		}

		public string endDate
		{
			get;
			set;
		}

		public string myBelrovelUrl
		{
			get;
			set;
		}

		public string stripeUrl
		{
			get;
			set;
		}
	}
}
