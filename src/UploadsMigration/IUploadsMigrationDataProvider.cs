/*
 * Supplies migration data for uploads: it gathers all migration-ready data asynchronously, counts
 * ready items, checks a project name, a panorama or a standalone package for required migration,
 * can be reset, and signals changes through MigrationDataChanged.
 */
using System;
using System.Threading.Tasks;
using Eltador.Panorama;
using Eltador.WebStandalone.Dto;

namespace Eltador.UploadsMigration
{
    public interface IUploadsMigrationDataProvider
    {
        Task<MigrationReadyUploadData> GetAllMigrationDataAsync();
        void Reset();

        int GetCurrentMigrationReadyItemsCount();
        bool GetProjectContainsMigrationReadyContent(string projectName);
        (bool MigrationRequired, bool TrialRelevant) CheckMigrationRequired(PanoramaData panorama);
        bool CheckMigrationRequired(UserIdentifiedPackageDetails standalonePackage);

        event EventHandler MigrationDataChanged;

    }
}
