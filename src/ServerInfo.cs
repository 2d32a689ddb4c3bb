using System;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// Class to compile the information related to the server returned by Client opening a 
    /// connection adjacent to the comptuer
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// Version of server code returned by OpenRpcConnection
        /// </summary>
        public Version ServerVersion { get; set; }

        /// <summary>
        /// Construct with default data
        /// </summary>
        public ServerInfo()
        {
            // Null means the server did not report a usable version.
            ServerVersion = null;
        }

        /// <summary>
        /// Construct with a version string
        /// </summary>
        /// <param name="version">Version string in the format: d.d... e.g. "4.5.0.0"</param>
        public ServerInfo(string version)
        {
            // Version(string) throws on null, on malformed text, or on a single component: "4.5"
            // works, "4" throws.
            ServerVersion = new Version(version);
        }
    }
}
