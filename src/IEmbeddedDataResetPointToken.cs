namespace Eltador;

/// <summary>
/// Marks a reset point of an <see cref="IEmbeddedDataProvider{TPayload}"/>; only the provider
/// that made it can restore it.
/// </summary>
public interface IEmbeddedDataResetPointToken
{
}
