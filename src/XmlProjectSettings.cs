/*
 * Keeps per-user settings in memory and mirrors them to one XML file through an injected file
 * system provider. The constructor fixes the file path and calls Load, which copies each element
 * it finds onto the properties; most settings keep their current value when their element is
 * missing. Property setters go through the overriding SetProperty, which raises SettingChanged for
 * most settings. Save serialises every property, the path map and the skipped versions into a
 * fresh document and raises Saved whether or not the write succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;

namespace Eltador
{
    /// <summary>
    /// Per-user settings read from Eltador.config in the local user data folder at construction
    /// and rewritten in full on every Save. Only last-used paths and skipped versions save
    /// themselves; other properties are written when Save is called.
    /// </summary>
    public class XmlProjectSettings : ObservableObject, IProjectSettings
    {
        private readonly string _fileName;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly Dictionary<string, string> _lastUsedPaths;
        private readonly HashSet<string> _skippedVersions;

        private const string LastUsedPathName = "LastUsedPath";
        private const string SkippedVersionPathName = "SkippedVersion";
        private const string KeyName = "Key";
        private const string ValueName = "Value";

        /// <summary>
        /// Set by Load only when the file had no encrypted password; Save compares against it so an
        /// untouched plaintext password keeps being written to the old element.
        /// </summary>
        private string _originalUnencryptedProxyPassword;

        private PluginEndpointType _webservicesEndpoint;

        public XmlProjectSettings(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _fileName = Path.Combine(applicationDirectories.LocalUserData, "Eltador.config");
            _logger = logger;
            _lastUsedPaths = new Dictionary<string, string>();
            _skippedVersions = new HashSet<string>();
            // Load runs before anyone can subscribe, so the setters it calls raise SettingChanged
            // with no listeners attached.
            Load();
        }

        /// <summary>
        /// Load changes this instance's members rather than replacing it, so a reference taken
        /// before a later Load sees the new values.
        /// </summary>
        public WebProxySettings WebProxySettings { get; protected set; } = new WebProxySettings();

        /// <summary>
        /// Unlike the neighbouring settings this bypasses SetProperty, so setting it raises no
        /// SettingChanged.
        /// </summary>
        public bool IsDeveloper { get; set; }

        public PluginEndpointType WebservicesEndpoint
        {
            get => _webservicesEndpoint;
            set => SetProperty(ref _webservicesEndpoint, value);
        }
        private bool _usageReportingActive = true;
        public bool UsageReportingActive
        {
            get => _usageReportingActive;
            // The setter is private, so only Load changes this value; it stays true when the file
            // lacks the element.
            private set => SetProperty(ref _usageReportingActive, value);
        }

        private bool _isAlphaUser;
        public bool IsAlphaUser
        {
            get => _isAlphaUser;
            set => SetProperty(ref _isAlphaUser, value);
        }

        private string _feedbackName;
        [UserData]
        public string FeedbackName
        {
            get => _feedbackName;
            set => SetProperty(ref _feedbackName, value);
        }

        private string _feedbackEmail;
        [UserData]
        public string FeedbackEmail
        {
            get => _feedbackEmail;
            set => SetProperty(ref _feedbackEmail, value);
        }

        private bool _showFirstStepsWindow = true;
        public bool ShowFirstStepsWindow
        {
            get => _showFirstStepsWindow;
            set => SetProperty(ref _showFirstStepsWindow, value);
        }

        private bool _surveyAnswered;
        public bool SurveyAnswered
        {
            get => _surveyAnswered;
            set => SetProperty(ref _surveyAnswered, value);
        }
        /// <summary>
        /// Starts at DateTime.MinValue and keeps it when the file has no SurveySuppressDate
        /// element.
        /// </summary>
        private DateTime _surveySuppressDate = DateTime.MinValue;
        public DateTime SurveySuppressDate
        {
            get => _surveySuppressDate;
            set => SetProperty(ref _surveySuppressDate, value);
        }

        /// <summary>
        /// Defaults to Warning; Load replaces it only when the stored text parses as a LogLevel
        /// name or number.
        /// </summary>
        private LogLevel _logLevel = LogLevel.Warning;
        public LogLevel LogLevel
        {
            get => _logLevel;
            set => SetProperty(ref _logLevel, value);
        }

        private bool _suppressCriticalGraphicsDriverWarning;
        public bool SuppressCriticalGraphicsDriverWarning
        {
            get => _suppressCriticalGraphicsDriverWarning;
            set => SetProperty(ref _suppressCriticalGraphicsDriverWarning, value);
        }
        
        private bool _prioritizePreConfigDuringStartup;
        public bool PrioritizePreConfigDuringStartup
        {
            get => _prioritizePreConfigDuringStartup;
            set => SetProperty(ref _prioritizePreConfigDuringStartup, value);
        }
        
        /// <summary>
        /// Returns the stored path only while it still names an existing directory or file; an
        /// unknown key or a vanished path gives null without removing the entry, and a null key
        /// throws inside TryGetValue and also ends in null.
        /// </summary>
        public string GetLastUsedPath(string key)
        {
            try
            {
                if (_lastUsedPaths.TryGetValue(key, out var path))
                {
                    if (_fileSystemProvider.DirectoryExists(path) || _fileSystemProvider.Exists(path))
                        return path;
                }
            }
            catch
            {
                // Exceptions signal a containing of invalid characters and result in returning null
            }

            return null;
        }

        public void SetLastUsedPath(string key, string path)
        {
            // A blank or whitespace path removes the key instead of storing it, and every call
            // rewrites the whole file at once.
            if (string.IsNullOrWhiteSpace(path))
                _lastUsedPaths.Remove(key);
            else
                _lastUsedPaths[key] = path;

            Save();
        }

        public IReadOnlySet<string> SkippedVersions => _skippedVersions;

        /// <summary>
        /// Adding a version already in the set changes nothing but still rewrites the file.
        /// </summary>
        public void AddSkippedVersion(string version)
        {
            _skippedVersions.Add(version);
            Save();
        }

        public void Save()
        {
            try
            {
                using (var writer = new StringWriter())
                {
                    // The document is rendered to a string first, so the file is only written
                    // after serialisation succeeds; the directory is created just before the
                    // write.
                    var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
                    doc.Add(new XElement("ProjectSettings"));
                    var root = doc.Root;
                    root.Add(new XElement("LicUseSystemProxy", WebProxySettings.UseSystemProxy));
                    root.Add(new XElement("LicProxyUrl", WebProxySettings.Url));
                    root.Add(new XElement("LicProxyPort", WebProxySettings.Port));
                    root.Add(new XElement("LicProxyUsername", WebProxySettings.Username));

                    // An empty password writes no password element at all, so the next Load reads
                    // null for it.
                    if (!string.IsNullOrEmpty(WebProxySettings.Password))
                    {
                        if (WebProxySettings.Password == _originalUnencryptedProxyPassword)
                        {
                            // No new password has been entered; the password was loaded from an unencrypted version, so save
                            // it as unencrypted for backwards-compatibility.
                            root.Add(new XElement("LicProxyPassword", WebProxySettings.Password));
                        }
                        else
                        {
                            // A new or changed password goes encrypted to the V2 element and the
                            // plaintext element is no longer written, so the next Load takes the
                            // decrypt path.
                            root.Add(new XElement("LicProxyPasswordV2", LowSecurityStringEncryptor.Encrypt(WebProxySettings.Password)));
                        }
                    }
                    
                    // An unknown endpoint value is written as an empty string, which Load maps
                    // back to Production.
                    root.Add(new XElement("WebservicesEndpoint", ConvertEndpointTypeToString(WebservicesEndpoint)));
                    
                    root.Add(new XElement("UsageReportingActive", UsageReportingActive));
                    root.Add(new XElement("IsAlphaUser", IsAlphaUser));
                    root.Add(new XElement("IsDeveloper", IsDeveloper));
                    root.Add(new XElement("FeedbackName", FeedbackName));
                    root.Add(new XElement("FeedbackEmail", FeedbackEmail));

                    root.Add(new XElement("ShowFirstStepsWindow", ShowFirstStepsWindow));
                    root.Add(new XElement("SurveyAnswered", SurveyAnswered));
                    root.Add(new XElement("SurveySuppressDate", SurveySuppressDate));
                    
                    root.Add(new XElement("LogLevel", LogLevel));
                    root.Add(new XElement("SuppressCriticalGraphicsDriverWarning", SuppressCriticalGraphicsDriverWarning));
                    root.Add(new XElement("PrioritizePreConfigDuringStartup", PrioritizePreConfigDuringStartup));

                    // Each path entry becomes a LastUsedPath element with Key and Value
                    // attributes; each skipped version becomes a SkippedVersion element holding
                    // the version as its text.
                    root.Add(_lastUsedPaths.Select(ToPathElement).ToArray());
                    root.Add(_skippedVersions.Select(ToPathElement));

                    doc.Save(writer);
                    _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_fileName));
                    _fileSystemProvider.WriteAllText(_fileName, writer.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and Saved below is still raised.
                _logger.LogException(ex, "Error saving project settings", LogLevel.Error);
            }

            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both converters share a name, so each Select call above picks its overload by element
        /// type.
        /// </summary>
        private static XElement ToPathElement(KeyValuePair<string, string> kvp)
        {
            var element = new XElement(LastUsedPathName);
            element.SetAttributeValue(KeyName, kvp.Key);
            element.SetAttributeValue(ValueName, kvp.Value);
            return element;
        }

        private static XElement ToPathElement(string version)
        {
            var element = new XElement(SkippedVersionPathName);
            element.SetValue(version);
            return element;
        }

        public void Load()
        {
            // Without a provider every default stays in place.
            if (_fileSystemProvider == null) return;
            try
            {
                if (_fileSystemProvider.Exists(_fileName))
                {
                    var contents = _fileSystemProvider.ReadAllText(_fileName);
                    var doc = XDocument.Parse(contents);
                    var root = doc.Root;
                    if (root == null) return;
                    WebProxySettings.UseSystemProxy = (bool?)root.Element("LicUseSystemProxy") ?? WebProxySettings.UseSystemProxy;
                    WebProxySettings.Url = (string)root.Element("LicProxyUrl");
                    // The port is read as an int and narrowed to short, so under the default
                    // unchecked context a stored 70000 becomes 4464 (70000 − 65536); a missing
                    // element keeps the current port.
                    WebProxySettings.Port = (short?)(int?)root.Element("LicProxyPort") ?? WebProxySettings.Port;
                    WebProxySettings.Username = (string)root.Element("LicProxyUsername");
                    var password = (string) root.Element("LicProxyPassword");
                    var encryptedPassword = (string)root.Element("LicProxyPasswordV2");

                    // When both password elements exist the V2 value wins; if it fails to decrypt,
                    // the error is logged and the plaintext element's value, possibly null, is
                    // used, while _originalUnencryptedProxyPassword stays unset.
                    if (!string.IsNullOrEmpty(encryptedPassword))
                    {
                        try
                        {
                            password = LowSecurityStringEncryptor.Decrypt(encryptedPassword);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogException(ex, "Failed to decrypt proxy password", LogLevel.Error);
                        }
                    }
                    else
                    {
                        _originalUnencryptedProxyPassword = password;
                    }

                    WebProxySettings.Password = password;

                    var endpointTypeString = (string)root.Element("WebservicesEndpoint");
                    // A missing or unrecognised value falls back to Production.
                    WebservicesEndpoint = ConvertStringToEndpointType(endpointTypeString);
                    
                    // An element whose text is not a valid XML boolean throws on this cast, and
                    // the outer catch then skips every setting read after it.
                    UsageReportingActive = (bool?)root.Element("UsageReportingActive") ?? UsageReportingActive;
                    IsAlphaUser = (bool?)root.Element("IsAlphaUser") ?? IsAlphaUser;
                    IsDeveloper = (bool?)root.Element("IsDeveloper") ?? IsDeveloper;
                    // A missing FeedbackName becomes an empty string, whereas a missing
                    // FeedbackEmail becomes null.
                    FeedbackName = (string)root.Element("FeedbackName") ?? "";
                    FeedbackEmail = (string)root.Element("FeedbackEmail");

                    ShowFirstStepsWindow = (bool?)root.Element("ShowFirstStepsWindow") ?? ShowFirstStepsWindow;
                    SurveyAnswered = (bool?)root.Element("SurveyAnswered") ?? SurveyAnswered;
                    SurveySuppressDate = (DateTime?)root.Element("SurveySuppressDate") ?? SurveySuppressDate;
                    
                    if (Enum.TryParse((root.Element("LogLevel")?.Value), out LogLevel logLevel))
                        LogLevel = logLevel;
                    SuppressCriticalGraphicsDriverWarning = (bool?)root.Element("SuppressCriticalGraphicsDriverWarning") ?? SuppressCriticalGraphicsDriverWarning;
                    PrioritizePreConfigDuringStartup = (bool?)root.Element("PrioritizePreConfigDuringStartup") ?? PrioritizePreConfigDuringStartup;

                    // Paths are replaced wholesale, but skipped versions below are only added to,
                    // so a later Load keeps versions already in the set.
                    _lastUsedPaths.Clear();
                    foreach (var pathElement in root.Elements(LastUsedPathName))
                    {
                        // A LastUsedPath element missing either attribute throws here and stops
                        // the load at the outer catch; a repeated key keeps its last value.
                        var key = pathElement.Attribute(KeyName).Value;
                        _lastUsedPaths[key] = pathElement.Attribute(ValueName).Value;
                    }

                    foreach (var pathElement in root.Elements(SkippedVersionPathName))
                        _skippedVersions.Add(pathElement.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Error loading project settings", LogLevel.Error);
            }
        }
        
        /// <summary>
        /// Hides the base method so the setters here call it; it forwards to the base and raises
        /// SettingChanged only when the base reports a change.
        /// </summary>
        protected new bool SetProperty<T>(ref T propertyVariable, T value, [CallerMemberName] string propertyName = null)
        {
            if (base.SetProperty<T>(ref propertyVariable, value, propertyName))
            {
                // Changes to the endpoint and to the feedback name and email return true without
                // raising SettingChanged.
                if (propertyName != nameof(WebservicesEndpoint) &&
                    propertyName != nameof(FeedbackName) &&
                    propertyName != nameof(FeedbackEmail))
                {
                    // The event carries the property name and new value; setters called from a
                    // later Load raise it too, for every setting whose value changes.
                    SettingChanged?.Invoke(this, new ProjectSettingChangedEventArgs(propertyName, value));
                }
                
                return true;
            }

            return false;
        }

        private string ConvertEndpointTypeToString(PluginEndpointType type)
        {
            return type switch
            {
                PluginEndpointType.Production => "PRODUCTION",
                PluginEndpointType.Local => "LOCAL",
                PluginEndpointType.Sandbox => "SANDBOX",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "local" falls to the default arm and gives
        /// Production, not Local.
        /// </summary>
        private PluginEndpointType ConvertStringToEndpointType(string type)
        {
            return type switch
            {
                "PRODUCTION" => PluginEndpointType.Production,
                "LOCAL" => PluginEndpointType.Local,
                "SANDBOX" => PluginEndpointType.Sandbox,
                _ => PluginEndpointType.Production
            };
        }

        /// <summary>
        /// Raised after every Save attempt, including failed ones and those made by SetLastUsedPath
        /// or AddSkippedVersion.
        /// </summary>
        public event EventHandler Saved;
        public event EventHandler<ProjectSettingChangedEventArgs> SettingChanged;
    }
}
