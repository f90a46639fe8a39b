/*
 * Builds the window caption. When enabled, it is the custom caption from settings; otherwise it is
 * a suffix made from the active document's name. A branded variant puts a fixed name in front of
 * that suffix. Changes to either caption setting, a change of active document and a document
 * rename each raise PropertyChanged for both Caption and BrandedCaption. The two setting
 * subscriptions are made on the settings data current at construction.
 */
using Eltador.Cad.Documents;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using System;
using System.ComponentModel;

namespace Eltador.Renderer
{
	public class EltadorWindowCaptionManager : IEltadorWindowCaptionManager
	{
		private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
		private readonly ISettingsDataProvider _settingsDataProvider;

		public EltadorWindowCaptionManager(
			ICadDocuments documents,
			IRendererActiveDocumentObserver rendererActiveDocumentObserver,
			ISettingsDataProvider settingsDataProvider)
		{
			_rendererActiveDocumentObserver = rendererActiveDocumentObserver;
			_settingsDataProvider = settingsDataProvider;

			_settingsDataProvider.CurrentSettingsData.GetSetting<CustomWindowCaptionEnabled>().PropertyChanged += OnCaptionChangedEvent;
			_settingsDataProvider.CurrentSettingsData.GetSetting<CustomWindowCaption>().PropertyChanged += OnCaptionChangedEvent;
			_rendererActiveDocumentObserver.PropertyChanged += OnCaptionChangedEvent;
			documents.DocumentRenamed += OnCaptionChangedEvent;

		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The custom text replaces the default completely. With custom captions disabled and no
		/// active document, the result is empty.
		/// </summary>
		public string Caption
		{
			get
			{
				var customWindowCaptionEnabled = _settingsDataProvider.CurrentSettingsData.GetValue<CustomWindowCaptionEnabled, bool>();
				if (customWindowCaptionEnabled)
					return _settingsDataProvider.CurrentSettingsData.GetValue<CustomWindowCaption, string>();

				return GetDefaultCaptionString();
			}
		}

		public string BrandedCaption
		{
			get
			{
				var customWindowCaptionEnabled = _settingsDataProvider.CurrentSettingsData.GetValue<CustomWindowCaptionEnabled, bool>();
				if (customWindowCaptionEnabled)
					return _settingsDataProvider.CurrentSettingsData.GetValue<CustomWindowCaption, string>();

				// For a document named "Plan", this gives "Eltador", a non-breaking space, then
				// "- Plan".
				return "Eltador" + GetDefaultCaptionString();
			}
		}

		/// <summary>
		/// Sender and arguments are ignored, and both names are raised, because both captions
		/// depend on the same inputs.
		/// </summary>
		private void OnCaptionChangedEvent(object? sender, EventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Caption)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BrandedCaption)));
		}

		/// <summary>
		/// With no active document, Caption is empty and BrandedCaption is just "Eltador".
		/// </summary>
		protected virtual string GetDefaultCaptionString()
		{
			var activeDocument = _rendererActiveDocumentObserver.Source;
			if (activeDocument != null)
				return "\u00A0- " + activeDocument.Name;

			return string.Empty;
		}
	}
}
