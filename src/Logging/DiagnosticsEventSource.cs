/*
 * Routes the Diagnostics client's IHsaEventSource calls to the "Ixvevo-Bridge-Diagnostics"
 * EventSource, turning Error, Warn and Info into events 1, 2 and 3 at Error, Warning and
 * Informational level.
 */
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Event source for the Diagnostics service's client
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-Diagnostics")]
    public sealed class DiagnosticsEventSource : EventSource, IHsaEventSource
    {
        public static readonly DiagnosticsEventSource Log = new DiagnosticsEventSource();

        private DiagnosticsEventSource()
        {
        }

        /// <summary>
        /// Each Event attribute ID must match the ID this method passes to WriteEvent.
        /// </summary>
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
