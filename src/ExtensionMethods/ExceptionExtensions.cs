namespace Eltador.ExtensionMethods;

public static class ExceptionExtensions
{
    /// <summary>
    /// The messages of the exception and its inner exceptions, outermost first.
    /// </summary>
    public static string GetFullMessage(this Exception exception)
    {
        var messages = new List<string>();
        for (var e = exception; e != null; e = e.InnerException) messages.Add(e.Message);
        return string.Join(" ", messages);
    }
}
