using Ixvevo.Bridge.Logging;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.Tests
{
    /// <summary>
    /// Logger that a caller hands in, keeping each line with its level
    /// </summary>
    internal sealed class RecordingEventSource : IHsaEventSource
    {
        public readonly List<string> Lines = new List<string>();

        public void Warn(string message) => Lines.Add("Warn: " + message);
        public void Info(string message) => Lines.Add("Info: " + message);
        public void Error(string message) => Lines.Add("Error: " + message);
    }
}
