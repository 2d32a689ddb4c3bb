/*
 * Routes the AppHelper client's IHsaEventSource calls to an EventSource named
 * "Ixvevo-Bridge-ApplicationHelper", where Error, Warn and Info become events 1, 2 and 3 at the
 * matching levels.
 */
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Event source for the AppHelper service's client
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-ApplicationHelper")]
    public sealed class ApplicationHelperEventSource : EventSource, IHsaEventSource
    {
        /// <summary>
        /// The single instance; the private constructor keeps callers from making a second source
        /// with the same name.
        /// </summary>
        public static readonly ApplicationHelperEventSource Log = new ApplicationHelperEventSource();

        private ApplicationHelperEventSource()
        {
        }

        [Event(1, Level = EventLevel.Error)]
        public void Error(string message)
        {
            WriteEvent(1, message);
        }

        [Event(2, Level = EventLevel.Warning)]
        public void Warn(string message)
        {
            WriteEvent(2, message);
        }

        [Event(3, Level = EventLevel.Informational)]
        public void Info(string message)
        {
            WriteEvent(3, message);
        }
    }
}
