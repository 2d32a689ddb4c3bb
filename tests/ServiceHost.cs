using System.Runtime.InteropServices;
using Xunit;

namespace Ixvevo.Bridge.Client.Tests
{
    /// <summary>
    /// The tests that share RpcClient's cached clients and the one stand-in host run one at a time.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServiceHost
    {
        public const string Name = "Service host";

        /// <summary>
        /// Restarts the stand-in host, so that every context issued before is stale.
        /// </summary>
        [DllImport("NativeRpcClient", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RestartServiceHost();

        /// <summary>
        /// The cached client for the endpoint, with a connection opened anew.
        /// </summary>
        public static RpcClient OpenFresh(string endpoint)
        {
            RpcClient client = RpcClient.GetClientForEndpoint(endpoint);
            client.CloseConnection();
            Assert.Equal(0, client.OpenConnection());
            return client;
        }
    }
}
