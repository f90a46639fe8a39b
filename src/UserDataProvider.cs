/*
 * Exposes identifiers for the current user and license: the selected license's ID for a full-type
 * or promo-flagged license, two user-on-machine strings, and the IDs of every license.
 */
using Eltador.License;
using Eltador.License.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador;

public class UserDataProvider(IEltadorLicense license) : IUserDataProvider
{
    private readonly IEltadorLicense _license = license;

    /// <summary>
    /// Gives an empty string when neither check passes; both checks treat a missing selected
    /// license as false, so no null is dereferenced here.
    /// </summary>
    public string CustomerId => IsFull(_license) || IsPromo(_license) ? _license.SelectedLicense.LicenseId : string.Empty;

    /// <summary>
    /// Both IDs join the same user and machine names and differ only in the separator, so user "u"
    /// on machine "m" gives "u//m" here and "u@m" below.
    /// </summary>
    public string UserIdForPanorama => $"{Environment.UserName}//{Environment.MachineName}";
    public string UserIdForWebExport => $"{Environment.UserName}@{Environment.MachineName}";

    public IEnumerable<string> AllCustomerIds => _license.AllLicenses.Select(l => l.LicenseId);

    private static bool IsFull(IEltadorLicense license)
    {
        return license.SelectedLicense?.LicenseData.Type == LicenseType.Commercial
            || license.SelectedLicense?.LicenseData.Type == LicenseType.EducationalNonCommercial
            || license.SelectedLicense?.LicenseData.Type == LicenseType.NonCommercial;
    }

    static bool IsPromo(IEltadorLicense license) => license.SelectedLicense?.LicenseData.Flags.HasFlag(LicenseFlags.Promo) ?? false;
}
