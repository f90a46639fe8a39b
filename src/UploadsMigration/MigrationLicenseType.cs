/*
 * Trial is bit 1, Educational bit 2; NotForResale's 3 sets both.
 */
namespace Eltador.UploadsMigration
{
    public enum MigrationLicenseType
    {
        Undefined = 0,
        Trial = 1 << 0,
        Educational = 1 << 1,
        NotForResale = 3
    }
}
