namespace Eltador.Assets.Modification;

/// <summary>
/// Marks an operation on an asset (create, delete, transform) that is pending or to be executed.
/// </summary>
public interface IAssetOperation
{
}
