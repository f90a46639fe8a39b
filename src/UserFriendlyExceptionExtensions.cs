using System;
using System.Reflection;

namespace Eltador;

/// <summary>
/// Provides extension methods for working with <see cref="Exception" /> set as user-friendly.
/// </summary>
public static class UserFriendlyExceptionExtensions
{
  private const string MessageKey = "UserFriendlyMessage";

  /// <summary>
  /// Gets a message from provider exception if it is marked as user-friendly.
  /// </summary>
  public static string GetUserFriendlyMessage(this Exception ex)
  {
    if (ex is UserFriendlyException userFriendly)
    {
      // For this type the Data entry is returned, which the constructor fills with the exception
      // message and SetUserFriendlyMessage may overwrite later.
      return userFriendly.UserFriendlyMessage;
    }

    if (ex is TargetInvocationException)
    {
      // Reflection calls wrap the real error, so the search unwraps into the inner exception.
      return GetUserFriendlyMessage(ex.InnerException);
    }

    // Null means the exception was never marked; callers can treat that as "show a generic
    // message".
    if (!ex.Data.Contains(MessageKey))
    {
      return null;
    }

    // A non-string value under the key is ignored rather than converted.
    if (ex.Data[MessageKey] is not string message)
    {
      return null;
    }

    return message;
  }

  /// <summary>
  /// Marks provided exception as user-friendly and sets a provided message that should be displayed to a user
  /// </summary>
  public static T SetUserFriendlyMessage<T>(this T ex, string message) where T : Exception
  {
    // Overwrites any earlier message and returns the same instance so it can be thrown inline.
    ex.Data[MessageKey] = message;
    return ex;
  }

  /// <summary>
  /// Marks provided exception as user-friendly by implicitly setting a message of provided exception as a message to display to a user
  /// </summary>
  public static T MarkAsUserFriendly<T>(this T ex) where T : Exception
  {
    return ex.SetUserFriendlyMessage(ex.Message);
  }
}
