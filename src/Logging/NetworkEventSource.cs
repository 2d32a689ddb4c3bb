/*
 * Routes the Network client's Error, Warn and Info calls to the "Ixvevo-Bridge-Network"
 * EventSource as events 1, 2 and 3, each carrying the message string.
 */
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Event source for the Network service's client
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-Network")]
    public sealed class NetworkEventSource : EventSource, IHsaEventSource
    {
        /// <summary>
        /// Shared through this field only, since the constructor is private and one source per name
        /// is kept.
        /// </summary>
        public static readonly NetworkEventSource Log = new NetworkEventSource();

        private NetworkEventSource()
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
