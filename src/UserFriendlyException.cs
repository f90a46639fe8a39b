/*
 * An exception that stores a message for users in its Data under "UserFriendlyMessage", with a
 * helper that wraps any exception in this type.
 */
using System;

namespace Eltador;

[Serializable]
public class UserFriendlyException : Exception
{
  public string UserFriendlyMessage => (string)Data["UserFriendlyMessage"];

  public UserFriendlyException(string userFriendlyMessage, Exception innerException = null)
    : base(userFriendlyMessage, innerException)
  {
    Data["UserFriendlyMessage"] = userFriendlyMessage;
  }

  /// <summary>
  /// Null gives null, and an existing instance comes back unchanged, so it is never wrapped twice.
  /// </summary>
  public static UserFriendlyException WrapWithOriginalMessage(Exception ex)
  {
    if (ex is null)
    {
      return null;
    }

    if (ex is UserFriendlyException userFriendlyException)
    {
      return userFriendlyException;
    }

    return new UserFriendlyException(ex.Message, ex);
  }
}
