namespace Eltador.EltadorViews
{
    /// <summary>
    /// Provides functionality to get a <see cref="TypeRepository"/>.
    /// </summary>
    public interface IExternalTypeRepositoryProvider
    {
        /// <summary>
        /// Gets a type repository.
        /// </summary>
        /// <returns>A type repository.</returns>
        TypeRepository GetRepository();
    }
}
