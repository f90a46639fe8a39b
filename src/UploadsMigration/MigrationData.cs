/*
 * Data-only types that describe what a migration will upload: plain panoramas, panoramas that
 * conflict with existing account entries, and standalone packages, along with counts over them.
 */
using Eltador.Panorama;
using Eltador.Panorama.Dto;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.UploadsMigration
{
	public class MigrationPanoramaConflictData
	{
		public PanoramaData OldOnlinePanoramaData { get; init; }
		public Guid AccountPanoramaId { get; init; }
	}

	public class MigrationPanoramaData
	{
		public string Filename { get; init; }
		public PanoramaData Data { get; init; }
	}

	public class MigrationReadyUploadData
	{
		public List<MigrationPanoramaData> Panoramas { get; init; }

		public List<MigrationPanoramaConflictData> ConflictingPanoramas { get; init; }

		public List<UserIdentifiedPackageDetails> Standalones { get; init; }

		/// <summary>
		/// All three lists are read directly, so each must be set, even if empty.
		/// </summary>
		public bool HasData => Panoramas.Any() || ConflictingPanoramas.Any() || Standalones.Any();
		
		/// <summary>
		/// Counts conflicting panoramas as well. For example, 2 plain and 1 conflicting give 3.
		/// </summary>
		public int PanoramaCount => Panoramas.Count + ConflictingPanoramas.Count;
		
		public int AllMigrationItemsCount => Panoramas.Count + ConflictingPanoramas.Count + Standalones.Count;
	}
}
