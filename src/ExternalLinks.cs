/*
 * Builds the product's outbound web links by joining a site base address, a path and a
 * utm_source=product tracking query whose utm_medium comes from a fixed Medium value. The pricing
 * links also insert the culture name and a utm_campaign value. Properties with an initializer are
 * built once, while the => properties rebuild their string or Uri on every read.
 */
using System;
using System.Globalization;

namespace Eltador
{
	public static class ExternalLinks
	{
		/// <summary>
		/// A closed set of medium values: the private constructor means only the static instances
		/// below can exist.
		/// </summary>
		private class Medium
		{
			public string Value { get; }

			private Medium(string value)
			{
				Value = value;
			}

			public static Medium Help { get; } = new Medium("help");

			public static Medium Skybox { get; } = new Medium("skybox");

			public static Medium About { get; } = new Medium("about");

			public static Medium StoreToolbar { get; } = new Medium("storetoolbar");

			public static Medium Trial { get; } = new Medium("trial");

			public static Medium AccountSettings { get; } = new Medium("account-settings");

			public static Medium LicensingSettings { get; } = new Medium("licensing-settings");

			public static Medium LicensingOverlay { get; } = new Medium("licensing-overlay");

			public static Medium Feedback { get; } = new Medium("feedback");
		}

		/// <summary>
		/// An empty path leaves the base followed directly by
		/// "?utm_source=product&amp;utm_medium=about".
		/// </summary>
		public static Uri WebsiteUrl { get; } = new Uri(LinkToEltador("", Medium.About));

		public static Uri DownloadAreaUrl { get; } = new Uri(LinkToEltador("download/", Medium.About));

		public static string WebsiteDisplayName => "www.eltador3d.com";

		public static string EltadorStoreToolbar(CultureInfo language)
		{
			return CultureSpecificLinkToEltador(language, "pricing/", Medium.StoreToolbar);
		}

		public static string EltadorStoreAbout(CultureInfo language)
		{
			return CultureSpecificLinkToEltador(language, "pricing/", Medium.About);
		}

		public static string EltadorStoreTrial(CultureInfo language)
		{
			return CultureSpecificLinkToEltador(language, "pricing/", Medium.Trial);
		}

		public static string EltadorStoreLicensingOverlay(CultureInfo language)
		{
			return CultureSpecificLinkToEltador(language, "pricing/", Medium.LicensingOverlay);
		}

		/// <summary>
		/// This fixed address and KnowledgeBaseRayTracedShadows are returned as written, with no
		/// tracking query added.
		/// </summary>
		public static string TrialSurvey => "https://www.surveymonkey.com/r/BM6QCMY";

		public static string HelpSkybox => LinkToEltadorKnowledgeBase("blog/knowledgebase/skybox-as-a-background/", Medium.Skybox);

		public static string HelpMultiGpu => LinkToEltadorKnowledgeBase("blog/knowledgebase/multi-gpu-issues/", Medium.Help);

		public static string HelpTroubleshooting => LinkToEltador("troubleshooting/", Medium.Help);

		public static string HelpRecommendedGraphicsDrivers => LinkToEltadorKnowledgeBase("blog/knowledgebase/recommended-graphic-drivers/", Medium.Help);

		public static Uri KnowledgeBaseRayTracedShadows => new Uri("https://learn.eltador3d.com/blog/knowledgebase/ray-traced-shadows/");

		public static string FeedbackHelpCenter => LinkToEltadorSupport("hc/en-us", Medium.Feedback);

		public static string LicensingSettingsHelpCenter => LinkToEltadorSupport("hc/en-us", Medium.LicensingSettings);

		public static Uri LicensingSettingsHelpCenterUrl => new Uri(LicensingSettingsHelpCenter);

		public static string AccountSettingsHelpCenter => LinkToEltadorSupport("hc/en-us", Medium.AccountSettings);

		public static Uri AccountSettingsHelpCenterUrl => new Uri(AccountSettingsHelpCenter);

		/// <summary>
		/// The "#seats_occupied" fragment is moved behind the query by BuildLink, giving
		/// "...activate_license/?utm_source=product&amp;utm_medium=licensing-settings#seats_occupied".
		/// </summary>
		public static Uri LicensingSettingsCoreFeatures => new Uri(LinkToEltador("community/blog/knowledgebase/activate_license/#seats_occupied", Medium.LicensingSettings));

		private static string LinkToEltadorKnowledgeBase(string path, Medium medium)
		{
			return BuildLink("https://learn.eltador3d.com/", path, medium);
		}

		private static string LinkToEltadorSupport(string path, Medium medium)
		{
			return BuildLink("https://support.eltador3d.com/", path, medium);
		}

		private static string LinkToEltador(string path, Medium medium)
		{
			return BuildLink("https://eltador3d.com/", path, medium);
		}

		private static string BuildLink(string baseUrl, string path, Medium medium)
		{
			// The query goes before a fragment such as "#seats_occupied", else it would be part of it.
			var parts = path.Split('#', 2);
			// Splitting on at most two parts keeps any later '#' inside the fragment, and a path
			// without '#' yields one part, so no fragment is appended.
			return baseUrl + parts[0] + "?utm_source=product&utm_medium=" + medium.Value + (parts.Length > 1 ? "#" + parts[1] : "");
		}

		private static string CultureSpecificLinkToEltador(CultureInfo language, string path, Medium medium)
		{
			// The culture is formatted through CultureInfo.ToString, so "de-DE" gives
			// "/de-DE/pricing/". InvariantCulture has an empty name, which leaves "//" here, and a
			// '#' in the path is not moved behind the query.
			return $"https://eltador3d.com/{language}/{path}?utm_source=product&utm_medium={medium.Value}&utm_campaign=windows";
		}
	}
}
