using System.Collections.Concurrent;
using System.Reflection;

namespace Eltador.EltadorSettings;

/// <summary>
/// Defines a setting as containing user data. These settings need to be removed from diagnostic logs.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public sealed class UserDataAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is a file path.
    /// This means that the substitute string keeps the file extension
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is file path; otherwise, <c>false</c>.
    /// </value>
    public bool IsFilePath { get; set; }

    /// <summary>
    /// Attribute lookup is cached per member because reflection runs for every logged value; a null
    /// result is cached too.
    /// </summary>
    private static readonly ConcurrentDictionary<MemberInfo, UserDataAttribute> AttributeCache = new();

    public static string CensorValueIfUserData(MemberInfo memberInfo, object value)
    {
        UserDataAttribute userDataAttribute = AttributeCache.GetOrAdd(memberInfo, mi => 
            (UserDataAttribute)mi.GetCustomAttributes(typeof(UserDataAttribute), true).FirstOrDefault());
        string valueString = value?.ToString();

        // Null or empty values are returned as they are, so an empty value is never replaced by
        // the marker.
        if (userDataAttribute != null && !String.IsNullOrEmpty(valueString))
        {
            // For a path like "C:\a\b.txt" this yields "[REDACTED].txt", keeping only the
            // extension.
            return userDataAttribute.IsFilePath
                ? "[REDACTED]" + Path.GetExtension(valueString)
                : "[REDACTED]";
        }
            
        return valueString;
    }
}
