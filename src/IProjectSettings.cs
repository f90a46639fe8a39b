using System.ComponentModel;
using Eltador.EltadorSettings;
using Eltador.License;

namespace Eltador;

/// <summary>
/// Contains user settings.
/// </summary>
public interface IProjectSettings : INotifyPropertyChanged
{
    /// <summary>
    /// Gets all web proxy settings.
    /// </summary>
    WebProxySettings WebProxySettings { get; }

    /// <summary>
    /// Gets/Sets the web services endpoint to be used
    /// </summary>
    PluginEndpointType WebservicesEndpoint { get; set; }

    /// <summary>
    /// Obsolete: Was introduced as a workaround for Eltador V3.0 Migration
    /// </summary>
    [Obsolete("Use Setting.SendPersonalizedUsageData instead. This property can be removed from Eltador 3.2 or later")]
    bool UsageReportingActive { get; }

    /// <summary>
    /// Gets/Sets whether the user is an alpha user.
    /// </summary>
    bool IsAlphaUser { get; set; }

    /// <summary>
    ///     Contains the name of the feedback & bug report sender
    /// </summary>
    string FeedbackName { get; set; }

    /// <summary>
    ///     Contains the email address of the feedback & bug report sender
    /// </summary>
    string FeedbackEmail { get; set; }

    /// <summary>
    /// Gets whether the user is a developer; unlike the other flags this is read-only here.
    /// </summary>
    bool IsDeveloper { get; }

    /// <summary>
    /// Gets / Sets the option of overriding the application start settings file by those that are
    /// stored in the Project Settings
    /// </summary>
    bool PrioritizePreConfigDuringStartup { get; set; }

    /// <summary>
    /// Gets / Sets whether the warning about Critical Graphics Driver should be shown / not shown
    /// </summary>
    bool SuppressCriticalGraphicsDriverWarning { get; set; }

    /// <summary>
    /// Gets / Sets whether the first steps window should be shown or suppressed on a start up.
    /// </summary>
    bool ShowFirstStepsWindow { get; set; }

    /// <summary>
    /// Gets / Sets whether the user has agreed to answer a survey.
    /// </summary>
    bool SurveyAnswered { get; set; }

    /// <summary>
    /// Gets / Sets the date until the survey window shouldn't be shown.
    /// </summary>
    DateTime SurveySuppressDate { get; set; }

    /// <summary>
    /// The log level to be used to suppress or let specifically defined messages through.
    /// </summary>
    LogLevel LogLevel { get; set; }

    /// <summary>
    /// Returns the most recent filesystem path associated with the specified key.
    /// </summary>
    /// <param name="key">The key to which the path is associated.</param>
    /// <returns>The last path saved  through a call to <see cref="SetLastUsedPath"/>, or, if no previous path was found, <c>null</c>.</returns>
    string GetLastUsedPath(string key);

    /// <summary>
    /// Sets the most recent filesystem path associated with the specified key.
    /// </summary>
    /// <param name="key">The key to which the path is associated.</param>
    /// <param name="path">The path to save.</param>
    void SetLastUsedPath(string key, string path);

    /// <summary>
    /// Gets the skipped versions.
    /// </summary>
    IReadOnlySet<string> SkippedVersions { get; }

    /// <summary>
    /// Adds a skipped version.
    /// </summary>
    /// <param name="version">The version to skip.</param>
    void AddSkippedVersion(string version);

    /// <summary>
    /// Forces an immediate write to the underlying persistence layer of all settings.
    /// </summary>
    void Save();

    /// <summary>
    /// Event that is raised whenever the settings are saved.
    /// </summary>
    event EventHandler Saved;

    /// <summary>
    /// Gets raised when a setting changed.
    /// </summary>
    event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;
}
