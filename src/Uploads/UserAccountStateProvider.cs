/*
 * Reports whether the user is logged in, and works out, caches and returns the migration license
 * type and fallback flag for the currently selected license. Authentication changes raise a
 * property change for UserIsLoggedIn, and selected-license changes cancel any computation in
 * flight. GetMigrationLicenseInformationAsync lets one caller in at a time. It returns the cached
 * tuple while its key still equals the selected license. Otherwise it loads the stored license key
 * and its license data, classifies them, and repeats until the result was built for the license
 * that is still selected.
 */
using Eltador.Account.Authentication;
using Eltador.License;
using Eltador.UploadsMigration;
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License.Dto;

namespace Eltador.Uploads;

public class UserAccountStateProvider : ObservableObject
{
	private readonly IAuthenticationManager _authenticationManager;
	private readonly ILicenseKeyStorageWrapper _licenseKeyStorageWrapper;
	private readonly ILicenseInformationProvider _licenseInformationProvider;
	private readonly IEltadorLicense _eltadorLicense;
	private readonly ILogger _logger;

	/// <remarks>
	/// <para>The entry key is <c>null</c> if it's being determined for a cancelled license.</para>
	/// </remarks>
	private Tuple<MigrationLicenseType, bool, LicenseInfo> _migrationLicenseInfo;
	/// <summary>
	/// Token source of the computation now running. Each loop pass swaps its own source in and
	/// clears it only if it is still there, so the license-change handler cancels just the current
	/// pass.
	/// </summary>
	private CancellationTokenSource _migrationInfoCts;
	/// <summary>
	/// A single slot keeps at most one computation running and guards reads and writes of the
	/// cached tuple.
	/// </summary>
	private readonly SemaphoreSlim _migrationInfoSemaphore = new(1, 1);

	public UserAccountStateProvider(
		IAuthenticationManager authenticationManager,
		ILicenseKeyStorageWrapper licenseKeyStorageWrapper,
		ILicenseInformationProvider licenseInformationProvider,
		IEltadorLicense eltadorLicense,
		ILogger logger)
	{
		_authenticationManager = authenticationManager;
		_licenseKeyStorageWrapper = licenseKeyStorageWrapper;
		_licenseInformationProvider = licenseInformationProvider;
		_eltadorLicense = eltadorLicense;
		_logger = logger;

		_authenticationManager.AuthenticationStatusChanged += AuthenticationManager_OnAuthenticationStatusChanged;
		_eltadorLicense.SelectedLicenseChanged += OnSelectedLicenseChanged;
	}

	private void AuthenticationManager_OnAuthenticationStatusChanged(AuthenticationStatus status)
	{
		// Raised whatever status arrives; the property re-reads the manager's current status.
		RaisePropertyChanged(nameof(UserIsLoggedIn));
	}

	private void OnSelectedLicenseChanged(object sender, EventArgs e)
	{
		// if license has changed, cancel any ongoing calculations
		_migrationInfoCts?.Cancel();
	}

	public bool UserIsLoggedIn => _authenticationManager.AuthenticationStatus == AuthenticationStatus.Authenticated;

	public async Task<(MigrationLicenseType LicenseType, bool IsFallback)> GetMigrationLicenseInformationAsync(CancellationToken cancellationToken = default)
	{
		await _migrationInfoSemaphore.WaitAsync(cancellationToken);
		try
		{
			var migrationLicenseInfo = _migrationLicenseInfo;
			// A cache hit needs a cached tuple whose third item is == to the selected license;
			// anything else recomputes.
			if (migrationLicenseInfo is {Item3: var licenseInfoKey} && licenseInfoKey == _eltadorLicense.SelectedLicense)
			{
				return (migrationLicenseInfo.Item1, migrationLicenseInfo.Item2);
			}

			await _eltadorLicense.EnsureInitializedAsync().WaitAsync(cancellationToken);

			try
			{
				// use a loop because we might not have run the migration because the selected license was changed
				// while the migration was running - ensure that we return the _correct_ result
				while (true)
				{
					Tuple<MigrationLicenseType, bool, LicenseInfo> result = null;

					// Linked to the caller's token, so the awaits stop on either caller
					// cancellation or a license change.
					using var statusChangedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

					// Publishes this pass's source and cancels any source a previous pass left
					// behind.
					if (Interlocked.Exchange(ref _migrationInfoCts, statusChangedCts) is var lapsedCancellationTokenSource)
					{
						lapsedCancellationTokenSource?.Cancel();
					}

					try
					{
						var (licenseKey, _) =  await _licenseKeyStorageWrapper.GetLicenseKeyAsync().WaitAsync(statusChangedCts.Token);
						var license = (await _licenseInformationProvider.GetLicenseAsync(licenseKey).WaitAsync(statusChangedCts.Token)).LicenseData;

						// True exactly when GetMigrationLicenseType below yields Undefined: not a
						// trial, and neither the Educational nor the NotForResale flag is set.
						var isFallback = !(license.Type == LicenseType.Trial 
						                   || license.Flags.HasFlag(LicenseFlags.Educational) 
						                   || license.Flags.HasFlag(LicenseFlags.NotForResale));
						// The key is the license selected now, after the awaits, so the check
						// further down can detect a later switch.
						result = Tuple.Create(GetMigrationLicenseType(license), isFallback, _eltadorLicense.SelectedLicense);

						statusChangedCts.Token.ThrowIfCancellationRequested();
					}
					catch (OperationCanceledException e) when (e.CancellationToken == statusChangedCts.Token && !cancellationToken.IsCancellationRequested) { }
					finally
					{
						// Clears the shared field only if it still holds this pass's source, so a
						// newer source is never dropped.
						Interlocked.CompareExchange(ref _migrationInfoCts, null, statusChangedCts);
					}

					// A null result (cancelled before it was built) or a key that no longer
					// matches the selected license starts another pass.
					if (result?.Item3 != _eltadorLicense.SelectedLicense)
					{
						continue;
					}

					// store the result if the license has not changed in the meantime
					_migrationLicenseInfo = result;
					return (result.Item1, result.Item2);
				}
			}
			catch (Exception e)
			{
				// Logged, then rethrown unchanged; the outer finally still frees the semaphore.
				_logger.LogException(e);
				throw;
			}
		}
		finally
		{
			_migrationInfoSemaphore.Release();
		}
	}

	private static MigrationLicenseType GetMigrationLicenseType(LicenseData licenseData)
	{
		// Arms are tried in order, so a trial license that also carries the Educational flag maps
		// to Trial, and Educational beats NotForResale.
		var migrationLicenseType = licenseData switch
		{
			{Type: LicenseType.Trial} => MigrationLicenseType.Trial,
			{Flags: var flags} when flags.HasFlag(LicenseFlags.Educational) => MigrationLicenseType.Educational,
			{Flags: var flags} when flags.HasFlag(LicenseFlags.NotForResale) => MigrationLicenseType.NotForResale,
			_ => MigrationLicenseType.Undefined
		};
		return migrationLicenseType;
	}
}
