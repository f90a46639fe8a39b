/*
 * Checks that the external link helpers append the product tracking query, put the culture name
 * into the path for culture-specific pages, and place the query before any fragment.
 */
using System.Globalization;
using Xunit;

namespace Eltador.Common.Tests;

public sealed class ExternalLinksTests
{
    [Fact]
    public void LinksCarryProductSourceAndTheirMedium()
    {
        Assert.Equal("https://eltador3d.com/troubleshooting/?utm_source=product&utm_medium=help", ExternalLinks.HelpTroubleshooting);
        Assert.Equal("https://eltador3d.com/de-DE/pricing/?utm_source=product&utm_medium=trial&utm_campaign=windows",
            ExternalLinks.EltadorStoreTrial(new CultureInfo("de-DE")));
    }

    [Fact]
    public void QueryGoesBeforeFragment()
    {
        // The link is a Uri, so its path, query and fragment are checked separately.
        var link = ExternalLinks.LicensingSettingsCoreFeatures;
        Assert.Equal("/community/blog/knowledgebase/activate_license/", link.AbsolutePath);
        Assert.Equal("?utm_source=product&utm_medium=licensing-settings", link.Query);
        Assert.Equal("#seats_occupied", link.Fragment);
    }
}
