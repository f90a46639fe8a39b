using System.Collections.Generic;
using Avalonia.Controls;

namespace Eltador.Settings;

/// <summary>
/// Represents settings provider that provides additional settings at startup from different sources.
/// </summary>
public interface IAdditionalSettingsProvider
{
    /// <summary>
    /// Creates settings tab items to integrate to Eltador settings main window.
    /// </summary>
    /// <returns>The tab items to aggregate in the main window.</returns>
    ICollection<TabItem> CreateTabItems(TabControl parent);
}
