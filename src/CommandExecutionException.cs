/*
 * Exception for a failed command that also records the name of the method that failed.
 */
using System;

namespace Eltador
{
    public class CommandExecutionException : Exception
    {
        public CommandExecutionException(string method, string message, Exception innerException = null)
            : base(message, innerException)
        {
            this.Method = method;
        }

        public string Method { get; }
    }
}
