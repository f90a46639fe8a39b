/*
 * Turns local panorama and standalone package data into the request objects used for migration,
 * and reads an account panorama's id from its location.
 */
using Eltador.Panorama;
using Eltador.Panorama.Dto;
using Eltador.WebStandalone.Dto;
using System;
using System.Linq;
using System.Web;

namespace Eltador.UploadsMigration
{
	public static class MigrationRequestBuilder
	{
		public static Eltador.Panorama.Dto.MigrationRequest BuildPanoramaMigrationRequest(PanoramaData panoramaData)
		{
			PanoramaCamera ConvertCameraParams(PanoramaCameraParams camera) => new()
			{
				X = camera.x,
				Y = camera.y,
				Z = camera.z,
				Roll = camera.roll,
				Pitch = camera.pitch,
				Yaw = camera.yaw
			};

			return new Eltador.Panorama.Dto.MigrationRequest
			{
				DeletionGuid = GetDeletionDataFromLink(),
				ProjectName = panoramaData.ProjectName,
				Title = BuildNewPanoramaTitle(),
				Width = panoramaData.Width,
				Height = panoramaData.Height,
				Camera = ConvertCameraParams(panoramaData.Camera),
				Thubmnail = GenerateThumbnailData(),
			};

			// Reads the "deletionGuid" query parameter of the panorama's delete link. A missing or
			// malformed link or parameter throws.
			Guid GetDeletionDataFromLink()
			{
				var link = new Uri(panoramaData.DeleteLink);
				var queryValues = HttpUtility.ParseQueryString(link.Query);
				var deletionGuid = new Guid(queryValues.Get("deletionGuid"));
				return deletionGuid;
			}

			string BuildNewPanoramaTitle()
			{
				// Project name, then the creation time converted to local time in the "G" general
				// format.
				var newTitle = $"{panoramaData.ProjectName} {panoramaData.TimeOfCreation.ToLocalTime():G}";
				return newTitle;
			}

			// Prefers the stored thumbnail, falls back to the full image, and sends an empty array
			// when neither exists.
			byte[] GenerateThumbnailData()
			{
				if (panoramaData.ThumbnailContent != null)
				{
					var thumbnailContent = PanoramaUtils.CreateThumbnail(panoramaData.ThumbnailContent, 600);
					return thumbnailContent;
				}
				if (panoramaData.ImageContent != null)
				{
					var thumbnailContent = PanoramaUtils.CreateThumbnail(panoramaData.ImageContent, 600);
					return thumbnailContent;
				}
				return Array.Empty<byte>();
			}
		}

		public static Guid ParseAccountGuid(Uri accountPanoramaLocation)
		{
			// Parses the last path segment as the GUID. A location ending in "/" leaves the slash
			// in that segment, so the parse throws.
			var rawGuid = accountPanoramaLocation.Segments.Last();
			var guid = new Guid(rawGuid);
			return guid;
		}

		public static Eltador.WebStandalone.Dto.MigrationRequest BuildStandaloneMigrationRequest(UserIdentifiedPackageDetails standalonePackage)
		{
			var migrationRequest = new Eltador.WebStandalone.Dto.MigrationRequest
			{
				ProjectGuid = standalonePackage.Id,
				UserId = standalonePackage.Owner.UserId
			};
			return migrationRequest;
		}
	}
}
