/*
 * Two exception types for the renderer: one that carries nothing, and one that pairs a message and
 * an optional inner exception with an EltadorResult code.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class EltadorNotStartedException : Exception
    {
        public EltadorNotStartedException()
        {
        }
    }

    public class EltadorRendererException : Exception
    {
        public EltadorRendererException(EltadorResult errorCode, string message, Exception? innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Lets callers branch on the renderer's result code instead of parsing the message.
        /// </summary>
        public EltadorResult ErrorCode { get; }
    }
}
