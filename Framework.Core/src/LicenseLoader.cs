namespace Framework.Core
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// One launch's accounting of the stored key. <see cref="Stored"/> is the
	/// stored license (or the renewed one after a successful renewal);
	/// <see cref="ActiveKey"/> is the key to actually run on.
	/// </summary>
	public sealed class LicenseState
	{
		internal LicenseState(KeyLibrary.New.StoredLicenseStatus status,
			KeyLibrary.New.StoredLicense stored, KeyLibrary.New.RenewalResult renewal)
		{
			Status = status;
			Stored = stored;
			Renewal = renewal;
		}

		public KeyLibrary.New.StoredLicenseStatus Status { get; }

		public KeyLibrary.New.StoredLicense Stored { get; }

		/// <summary>The key to run on now, or null when the stored license isn't runnable.</summary>
		public KeyLibrary.LicenseKey ActiveKey
		{
			get
			{
				// Only Valid runs: Expired, WrongProduct and the other statuses all give no key,
				// even though Stored may still be set.
				if (Status != KeyLibrary.New.StoredLicenseStatus.Active)
					return null;
				return Stored?.Key;
			}
		}

		/// <summary>This launch's own renewal, if the stored license had expired; null otherwise.</summary>
		public KeyLibrary.New.RenewalResult Renewal { get; }
	}

	/// <summary>
	/// Reads the key file into a <see cref="LicenseState"/>, renews an expired
	/// subscription key, and checks FLEXnet keys with an <see cref="IFlexVerifier"/>.
	/// </summary>
	public sealed class LicenseLoader
	{
		private const int FlexRequestFailedCode = 500;

		private readonly KeyLibrary.New.ProductInfo productInfo;
		private readonly BelrovelFolders folders;
		private readonly KeyLibrary.New.ILicenseService service;
		private readonly IFlexVerifier flexVerifier;

		public LicenseLoader(KeyLibrary.Products product, string productDisplayName,
			BelrovelFolders folders, KeyLibrary.New.ILicenseService service, IFlexVerifier flexVerifier)
		{
			this.productInfo = new KeyLibrary.New.ProductInfo(product, productDisplayName);
			this.folders = folders ?? throw new ArgumentNullException(nameof(folders));
			this.service = service ?? throw new ArgumentNullException(nameof(service));
			this.flexVerifier = flexVerifier ?? throw new ArgumentNullException(nameof(flexVerifier));
		}

		public LicenseState Load(Serilog.ILogger logger)
		{
			if (logger == null)
				throw new ArgumentNullException(nameof(logger));

			var result = new FileLicenseStore(this.folders.LicenseFilePath, logger).ReadLicenseFile();
			// No contents and no error means the store found no file; contents with an error can't
			// happen from FileLicenseStore.
			if (result.FileContents == null)
			{
				if (result.ReadError == null)
				{
					logger.Verbose("key file does not exist");
					return new LicenseState(KeyLibrary.New.StoredLicenseStatus.Missing, null, null);
				}

				// Can't tell what's in the file right now - treated the same
				// as a malformed one.
				logger.Error("error reading the key file: {errorType} (HResult {hresult})",
					result.ReadError.GetType().Name, result.ReadError.HResult);
				return new LicenseState(KeyLibrary.New.StoredLicenseStatus.Unreadable, null, null);
			}

			var parsed = KeyLibrary.New.StoredLicense.Parse(result.FileContents);
			if (parsed.License == null)
			{
				if (parsed.Error is KeyLibrary.BadKeyException badKey)
					logger.Error("first line of key file is not a license key because {badKeyReason}", badKey.Reason);
				else
					logger.Error("the key file could not be used: {problem} ({errorType})",
						parsed.Problem, parsed.Error?.GetType().Name);
				return new LicenseState(KeyLibrary.New.StoredLicenseStatus.Unreadable, null, null);
			}

			var stored = parsed.License;
			// Time comes from the service's NowUtc instead of the local clock, so tests and the
			// server agree on expiry.
			var status = KeyLibrary.New.StoredLicenseRules.Evaluate(
				stored, this.productInfo.Product, this.service.NowUtc);

			switch (status)
			{
				case KeyLibrary.New.StoredLicenseStatus.WrongProduct:
					logger.Error("the stored license key is for the wrong product");
					break;
				case KeyLibrary.New.StoredLicenseStatus.Expired:
					logger.Debug("license key expired on {expiration}", stored.Key.Expiration);
					break;
				case KeyLibrary.New.StoredLicenseStatus.NotActivated:
					logger.Debug("stored key is not a trial and also not activated");
					break;
			}

			return new LicenseState(status, stored, null);
		}

		public async Task<LicenseState> RenewIfExpiredAsync(
			LicenseState state, Serilog.ILogger logger, CancellationToken token)
		{
			if (state == null)
				throw new ArgumentNullException(nameof(state));
			if (logger == null)
				throw new ArgumentNullException(nameof(logger));

			var stored = state.Stored;
			// Only an expired subscription key is renewed; any other state comes back unchanged
			// and with a null Renewal.
			if (state.Status != KeyLibrary.New.StoredLicenseStatus.Expired
				|| stored == null
				|| !stored.Key.IsSubscription)
			{
				return state;
			}

			var store = new FileLicenseStore(this.folders.LicenseFilePath, logger);
			var renewer = new KeyLibrary.New.LicenseRenewer(
				this.productInfo, this.service, store, logger);

			var renewal = await renewer.RenewAsync(
				stored.Key, stored.Name, stored.Email, alreadyFetched: null, expiredKeyIsStored: true, token);

			// NotNeeded with a new key means another process already renewed, so this launch
			// adopts that key as Valid too.
			if ((renewal.Outcome == KeyLibrary.New.RenewalOutcome.Renewed
					|| renewal.Outcome == KeyLibrary.New.RenewalOutcome.AlreadyRenewedElsewhere)
				&& renewal.NewKey != null)
			{
				// Round-trip the new key through the key file's encoding so
				// the state holds what a later read of the file would.
				var reparsed = KeyLibrary.New.StoredLicense.Parse(KeyLibrary.New.StoredLicense.Encode(
					renewal.NewKey, renewal.ActivationId, stored.Name, stored.Email));
				var reparsedLicense = reparsed.License;
				// If the encoded key failed to reparse, Stored is null here and ActiveKey is null
				// despite the Valid status.
				return new LicenseState(KeyLibrary.New.StoredLicenseStatus.Active, reparsedLicense, renewal);
			}

			// On a failed renewal the old status stays, but the renewal result is kept so callers
			// can report why.
			return new LicenseState(state.Status, stored, renewal);
		}

		/// <summary>
		/// Checks an active FLEXnet monthly key with the verifier; any other
		/// key is reported as not FLEXnet.
		/// </summary>
		public async Task<(FlexCheck Check, KeyLibrary.FlexValidator.FlexSubResult Result)> VerifyFlexAsync(
			LicenseState state, Guid machineId, CancellationToken token)
		{
			if (state == null)
				throw new ArgumentNullException(nameof(state));

			var key = state.ActiveKey;
			if (key == null || key.LicenseType != KeyLibrary.LicenseTypes.FlexSubscription)
				return (FlexCheck.NotFlex, null);

			// Checked before the network call so a cancelled launch never contacts the server.
			token.ThrowIfCancellationRequested();

			KeyLibrary.FlexValidator.FlexSubResult result;
			try
			{
				result = await this.flexVerifier.VerifyAsync(
					key.RawKey, state.Stored?.Name ?? "", state.Stored?.Email ?? "", machineId, this.productInfo.Product);
			}
			catch (Exception)
			{
				// A throw out of the verifier means the server couldn't be
				// reached at all.
				token.ThrowIfCancellationRequested();
				return (FlexCheck.Unreachable, null);
			}

			token.ThrowIfCancellationRequested();

			// 200 is verified; the request-failed code is its own outcome;
			// any other reply counts as unreachable.
			if (result.returnCode == 200)
				return (FlexCheck.Verified, result);
			if (result.returnCode == FlexRequestFailedCode)
				return (FlexCheck.RequestFailed, result);
			// Every code besides 200 and 500 still returns the raw result so callers can log its
			// code.
			return (FlexCheck.Unreachable, result);
		}
	}
}
