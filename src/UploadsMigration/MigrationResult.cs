/*
 * Outcome of a migration run. It records at most one failed item, set by the constructor used.
 */
using Eltador.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
	public class MigrationResult
	{
		/// <summary>
		/// The parameterless constructor gives a successful result; either other constructor marks
		/// it failed.
		/// </summary>
		public bool Success => FailedPanorama == null && FailedStandalone == null;
		public PanoramaData FailedPanorama { get; private set; }
		public UserIdentifiedPackageDetails FailedStandalone { get; private set; }

		public MigrationResult() {}

		public MigrationResult(PanoramaData failedPanorama)
		{
			FailedPanorama = failedPanorama;
		}

		public MigrationResult(UserIdentifiedPackageDetails failedStandalone)
		{
			FailedStandalone = failedStandalone;
		}
	}
}
