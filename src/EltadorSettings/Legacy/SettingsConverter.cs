/*
 * Upgrades settings XML saved by older versions to the current schema, version 11.
 * ConvertToDeserializableState reads the root Version attribute, or infers 0 or 1 when it is
 * absent. It then runs each registered step from the next version up to 11 in order, and every
 * step edits the same XDocument in place. ConvertToSerializableState only writes the current
 * version onto the root before saving. Later steps depend on the element names left by earlier
 * ones, so a new schema change needs a new key one above the last and a raised CurrentVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Legacy
{
	public class SettingsConverter : ISettingsConverter
	{
		/// <summary>
		/// Each key is the version a step produces: the step at key n turns a version n-1 document
		/// into version n. Every key from 1 to CurrentVersion must be present, or the loop throws
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<int, Action<XDocument>> _updater = new Dictionary<int, Action<XDocument>>();

		public SettingsConverter()
		{
			_updater[1] = ConvertFrom1_6;
			_updater[2] = ConvertRestmodeToQuality;
			_updater[3] = SplitPapermodelMode;
			_updater[4] = RenameRenderQualityLowToDraft;
			_updater[5] = ConvertStereoModeToEnum;
			_updater[6] = AberrationCheckboxToSlider;
			_updater[7] = MotionblurCheckboxToSlider;
			_updater[8] = HorizonPlateRotation;
			_updater[9] = RenderingStyleEnum;
			_updater[10] = ScreenshotResolution;
			_updater[11] = ChromaticAberrationAndPanoramaResolution;
		}

		#region ISettingsConverter Members

		private int CurrentVersion => 11;

		public byte[] ConvertToDeserializableState(byte[] content)
		{
			using (var memStream = new MemoryStream(content))
			{
				var doc = XDocument.Load(memStream);
				var fileVersion = GuessVersion(doc);
				// A version 3 file runs steps 4 through 11. A file at version 11 or above runs no
				// steps and keeps its Version attribute unchanged.
				for (int version = fileVersion + 1; version <= CurrentVersion; version++)
					_updater[version](doc);

				using (var resultStream = new MemoryStream())
				{
					doc.Save(resultStream);
					return resultStream.ToArray();
				}

			}
		}

		//use this to prepare for serialization after settings changed with the options dialog
		public byte[] ConvertToSerializableState(byte[] content)
		{
			using (var memStream = new MemoryStream(content))
			{
				var doc = XDocument.Load(memStream);
				doc.Root.SetAttributeValue("Version", CurrentVersion);
				using (var resultStream = new MemoryStream())
				{
					doc.Save(resultStream);
					return resultStream.ToArray();
				}
			}
		}

		#endregion

		/// <summary>
		/// Without a Version attribute, a CameraLiveUpdate element marks version 1 and anything
		/// else counts as 0, so every step runs. A non-numeric attribute makes int.Parse throw.
		/// </summary>
		private int GuessVersion(XDocument doc)
		{
			var versionAttribute = doc.Root.Attribute("Version");
			if (versionAttribute == null)
			{
				var descendants = doc.Root.Descendants("CameraLiveUpdate");
				if (descendants.Any())
					return 1; //version 1.6
				return 0;
			}
			else
				return int.Parse(versionAttribute.Value);
		}

		/// <summary>
		/// These steps use Single, so a missing or duplicated element throws
		/// InvalidOperationException and stops the whole upgrade.
		/// </summary>
		private void ConvertFrom1_6(XDocument doc)
		{
			Convert1_6StereoModeToBoolean(doc);
			ConvertCameraUpdateModeToBoolean(doc);
			RenamePlayerHeight(doc);
			RenameHmd(doc);
		}

		private void RenameHmd(XDocument doc)
		{
			var hmdElement = doc.Root.Descendants("EnableHmd").Single();
			hmdElement.Name = "EnableHMD";
		}

		private void RenamePlayerHeight(XDocument doc)
		{
			var element = doc.Root.Descendants("PlayerHeight").Single();
			element.Name = "SpectatorHeight";
		}

		private void ConvertCameraUpdateModeToBoolean(XDocument doc)
		{
			var element = doc.Root.Descendants("CameraUpdateMode").Single();
			element.Name = "CameraLiveUpdate";

			// ON and LIVE both become true, and any other text throws XmlException.
			element.Value = element.Value switch
			{
				"OFF" => "false",
				"ON" => "true",
				"LIVE" => "true",
				_ => throw new XmlException("invalid settings")
			};
		}

		private void Convert1_6StereoModeToBoolean(XDocument doc)
		{
			var element = doc.Root.Descendants("StereoMode").Single();
			// Both side-by-side modes collapse to true; step 5 later turns this boolean into a
			// StereoMode name.
			element.Value = element.Value switch
			{
				"Off" => "false",
				"SideBySide" => "true",
				"PostSideBySide" => "true",
				_ => throw new XmlException("invalid settings")
			};
		}

		/// <summary>
		/// Frame counts map to quality names: up to 10 gives DRAFT, 11 to 50 gives MEDIUM, 51 to 99
		/// gives HIGH, and 100 or more gives ULTRA. For example, 60 gives HIGH.
		/// </summary>
		private void ConvertRestmodeToQuality(XDocument doc)
		{
			var element = doc.Root.Descendants("RestmodeConvergenceFrames").Single();
			int frames = int.Parse(element.Value);
			var quality = RenderQuality.MEDIUM;
			if (frames <= 10)
				quality = RenderQuality.DRAFT;
			else if (frames >= 100)
				quality = RenderQuality.ULTRA;
			else if (frames > 50)
				quality = RenderQuality.HIGH;
			element.Name = "RenderQuality";
			element.Value = quality.ToString();
		}

		private void ConvertStereoModeToEnum(XDocument doc)
		{
			// The value true becomes DUAL_RENDERING_FULL_WIDTH and false becomes NONE; bool.Parse
			// throws on any other text.
			var element = doc.Root.Descendants("StereoMode").SingleOrDefault();
			if (element != null)
			{
				var stereo = StereoMode.NONE;
				if (bool.Parse(element.Value))
					stereo = StereoMode.DUAL_RENDERING_FULL_WIDTH;
				element.Value = stereo.ToString();
			}
		}

		private void SplitPapermodelMode(XDocument doc)
		{
			// PapermodelModeEnabled is read here but left in place, because step 9 reads it again
			// and then removes it.
			bool pmEnabled = bool.Parse(doc.Root.Descendants("PapermodelModeEnabled").Single().Value);
			var pmThicknessElement = doc.Root.Descendants("PaperModelThickness").Single();
			pmThicknessElement.Name = "OutlineThickness";
			// When the mode was off, the renamed thickness is zeroed, so a disabled paper model
			// keeps no outline thickness.
			if (!pmEnabled)
				pmThicknessElement.Value = "0";
		}

		private void RenameRenderQualityLowToDraft(XDocument doc)
		{
			var element = doc.Root.Descendants("RenderQuality").SingleOrDefault();
			if (element != null && element.Value == "LOW")
				element.Value = "DRAFT";
		}

		private void AberrationCheckboxToSlider(XDocument doc)
		{
			var element = doc.Root.Descendants("EnableChromaticAberration").SingleOrDefault();
			if (element != null)
			{
				element.Name = "ChromaticAberration";
				// On becomes 0.3 and off becomes 0.0; step 11 later multiplies this by 100.
				element.Value = bool.Parse(element.Value) ? "0.3" : "0.0";
			}
		}

		private void MotionblurCheckboxToSlider(XDocument doc)
		{
			var element = doc.Root.Descendants("MotionBlur").SingleOrDefault();
			if (element != null)
			{
				element.Name = "MotionBlur";
				// True becomes 100.0 and false becomes 0.0.
				element.Value = bool.Parse(element.Value) ? "100.0" : "0.0";
			}
		}

		private void HorizonPlateRotation(XDocument doc)
		{
			var element = doc.Root.Descendants("HorizonPlateRotation").SingleOrDefault();
			if (element != null)
			{
				float rotation = XmlConvert.ToSingle(element.Value);
				// Scales the rotation by 3.6, so 50 becomes 180. XmlConvert reads and writes the
				// number in a culture-invariant format.
				rotation *= 3.6f;

				element.Value = XmlConvert.ToString(rotation);
			}
		}

		private void RenderingStyleEnum(XDocument doc)
		{
			XElement root = doc.Root;

			// Picks the first enabled flag in the order light view, polystyrol, paper model. The
			// finally block removes all three old elements whichever branch returns, and also when
			// a value fails to parse.
			string GetRenderingStyle()
			{
				var luminanceViewElement = root.Descendants("LuminanceView").SingleOrDefault();
				var polystyrolModeElement = root.Descendants("PolystyrolMode").SingleOrDefault();
				var papermodelModeElement = root.Descendants("PapermodelModeEnabled").SingleOrDefault();
				try
				{
					if (luminanceViewElement != null && XmlConvert.ToBoolean(luminanceViewElement.Value))
						return "LIGHT_VIEW";
					if (polystyrolModeElement != null && XmlConvert.ToBoolean(polystyrolModeElement.Value))
						return "POLYSTYROL";
					if (papermodelModeElement != null && XmlConvert.ToBoolean(papermodelModeElement.Value))
						return "WHITE";
					return "NONE";
				}
				finally
				{
					luminanceViewElement?.Remove();
					polystyrolModeElement?.Remove();
					papermodelModeElement?.Remove();
				}
			}

			var style = GetRenderingStyle();
			// The new element is added directly under the root, wherever the old flags were.
			root.Add(
				new XElement("RenderingStyle")
				{
					Value = style
				});
		}

		private void ScreenshotResolution(XDocument doc)
		{
			var screenshotResolutionElement = doc.Root.Descendants("ScreenshotResolution").SingleOrDefault();
			var screenshotResolutionXElement = doc.Root.Descendants("ScreenshotResolutionX").SingleOrDefault();
			var screenshotResolutionYElement = doc.Root.Descendants("ScreenshotResolutionY").SingleOrDefault();

			if (screenshotResolutionElement != null)
			{
				// _720P and _1080P map to named sizes. _4K becomes CUSTOM, with an explicit 3840
				// by 2160 only when both size elements exist. Any other value is left as it is.
				switch (screenshotResolutionElement.Value)
				{
					case "_720P":
						screenshotResolutionElement.Value = "HD";
						break;
					case "_1080P":
						screenshotResolutionElement.Value = "FULL_HD";
						break;
					case "_4K":
						screenshotResolutionElement.Value = "CUSTOM";
						if (screenshotResolutionXElement != null && screenshotResolutionYElement != null)
						{
							screenshotResolutionXElement.Value = "3840";
							screenshotResolutionYElement.Value = "2160";
						}
						break;
				}
			}
		}

		private void ChromaticAberrationAndPanoramaResolution(XDocument doc)
		{
			var chromaticAberrationElement = doc.Root.Descendants("ChromaticAberration").SingleOrDefault();
			if (chromaticAberrationElement != null)
			{
				float aberration = XmlConvert.ToSingle(chromaticAberrationElement.Value);
				// Moves aberration to a percent scale, so 0.3 becomes 30.
				aberration *= 100;
				chromaticAberrationElement.Value = XmlConvert.ToString(aberration);
			}

			var panoramaResolutionElement = doc.Root.Descendants("PanoramaResolution").SingleOrDefault();
			if (panoramaResolutionElement != null)
			{
				// _1024 becomes _2048, the smallest size PanoramaResolutionConverter maps.
				if (panoramaResolutionElement.Value == "_1024")
				{
					panoramaResolutionElement.Value = "_2048";
				}
			}
		}

	}
}
