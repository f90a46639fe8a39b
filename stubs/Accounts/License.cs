// Stand-in for the licence client: holds no licence and refuses every licence request until a test's own Grant call gives it one.
namespace Eltador.License.Dto
{
	public enum LicenseType
	{
		Trial,
		Commercial,
		EducationalNonCommercial,
		NonCommercial,
	}

	[Flags]
	public enum LicenseFlags
	{
		None = 0,
		Educational = 1 << 0,
		NotForResale = 1 << 1,
		Promo = 1 << 2,
	}

	public sealed record LicenseData(LicenseType Type, LicenseFlags Flags);
}

namespace Eltador.License
{
	using Eltador.License.Dto;

	/// <summary>A licence the client holds; the instance is its identity.</summary>
	public sealed class LicenseInfo(string licenseId, LicenseData licenseData)
	{
		public string LicenseId { get; } = licenseId;
		public LicenseData LicenseData { get; } = licenseData;
	}

	public interface IEltadorLicense
	{
		LicenseInfo? SelectedLicense { get; }
		IEnumerable<LicenseInfo> AllLicenses { get; }
		event EventHandler SelectedLicenseChanged;
		Task EnsureInitializedAsync();
	}

	public interface IUserAccountLicenseKeyProvider
	{
		Task<string[]> GetLicensesAsync(CancellationToken cancellationToken = default);
	}

	public interface ILicenseKeyStorageWrapper
	{
		Task<(string LicenseKey, LicenseInfo License)> GetLicenseKeyAsync();
	}

	public interface ILicenseInformationProvider
	{
		Task<LicenseInfo> GetLicenseAsync(string licenseKey);
	}

	public sealed class StandInLicenseClient : IEltadorLicense, ILicenseKeyStorageWrapper, ILicenseInformationProvider
	{
		private readonly Dictionary<string, LicenseInfo> _byKey = new();
		private string? _selectedKey;

		public LicenseInfo? SelectedLicense => _selectedKey == null ? null : _byKey[_selectedKey];

		public IEnumerable<LicenseInfo> AllLicenses => _byKey.Values.ToArray();

		/// <summary>How long the licence server takes to answer a request.</summary>
		public TimeSpan ResponseDelay { get; set; }

		public event EventHandler? SelectedLicenseChanged;

		public Task EnsureInitializedAsync() => Task.CompletedTask;

		/// <summary>Gives the client a licence under its key and selects it. Only a test calls this.</summary>
		public LicenseInfo Grant(string licenseKey, string licenseId, LicenseType type, LicenseFlags flags = LicenseFlags.None)
		{
			var license = _byKey[licenseKey] = new LicenseInfo(licenseId, new LicenseData(type, flags));
			_selectedKey = licenseKey;
			SelectedLicenseChanged?.Invoke(this, EventArgs.Empty);
			return license;
		}

		public async Task<(string LicenseKey, LicenseInfo License)> GetLicenseKeyAsync()
		{
			var key = _selectedKey ?? throw new EltadorLicenseInvalidException("No licence is held.");
			await AnswerAsync();
			return (key, _byKey[key]);
		}

		public async Task<LicenseInfo> GetLicenseAsync(string licenseKey)
		{
			await AnswerAsync();
			return _byKey.TryGetValue(licenseKey, out var license) ? license : throw new EltadorLicenseInvalidException("The licence key is not held.");
		}

		private Task AnswerAsync() => ResponseDelay != TimeSpan.Zero ? Task.Delay(ResponseDelay) : Task.CompletedTask;
	}
}
