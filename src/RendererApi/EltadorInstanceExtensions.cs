/*
 * Extension helpers on IEltadorInstance. They subscribe to the started and stopped events through
 * weak handlers tied to a lifetime object, and read the renderer version inside an API scope.
 */
using System;

namespace Eltador.RendererApi
{
    public static class EltadorInstanceExtensions
    {
        public static void AddStartedWeakEventHandler(this IEltadorInstance source, EventHandler<EventArgs> handler, object lifetime)
        {
            // The variable is declared before it is assigned, so the unsubscribe lambda captures
            // it and removes exactly the delegate that was added.
            EventHandler weakHandler = null!;

            weakHandler = WeakEventHandler.Build(handler, lifetime,
                unsubscribe: h => source.EltadorStarted -= weakHandler).Invoke;

            source.EltadorStarted += weakHandler;
        }
        
        public static void AddStoppedWeakEventHandler(this IEltadorInstance source, EventHandler<EventArgs> handler, object lifetime)
        {
            EventHandler weakHandler = null!;

            weakHandler = WeakEventHandler.Build(handler, lifetime,
                unsubscribe: h => source.EltadorStopped -= weakHandler).Invoke;

            source.EltadorStopped += weakHandler;
        }

        public static string GetVersion(this IEltadorInstance source)
        {
            // The using declaration disposes the scope after GetVersion has returned its value.
            using var apiScope = source.BeginApiScope();
            var utils = apiScope.GetUtilitiesApi();

            return utils.GetVersion();
        }
    }
}
