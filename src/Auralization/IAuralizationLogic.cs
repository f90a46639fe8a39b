using System.ComponentModel;

namespace Eltador.Auralization;

/// <summary>
///  Describes logic for auralization.
/// </summary>
public interface IAuralizationLogic : INotifyPropertyChanged
{
    /// <summary>
    ///  Gets a value indicating whether auralization is supported or not.
    /// </summary>
    bool IsAuralizationSupported { get; }

    /// <summary>
    ///  Gets or sets a value indicating whether auralization is enabled or not.
    /// </summary>
    bool IsAuralizationEnabled { get; set; }
}
