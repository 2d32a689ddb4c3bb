/*
 * Exercises RpcClient against a running host: per-endpoint caching, opening with the host version,
 * synchronous and asynchronous commands whose reply wraps the sent message under "result",
 * progress callbacks, rejection of bad input and closed connections, closing while a command runs,
 * and reconnection after the host restarts. Tests reopen the shared cached client themselves,
 * because an earlier test may have left it closed or stale.
 */
using Ixvevo.Bridge.Client.Error;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ixvevo.Bridge.Client.Tests
{
    /// <summary>
    /// Shares the ServiceHost collection so these tests never run alongside others that use the
    /// same cached clients.
    /// </summary>
    [Collection(ServiceHost.Name)]
    public class RpcClientTests
    {
        private const string Message = "{\"a\":1}";
        private const string Echo = "{\"result\":{\"a\":1}}";

        [Fact]
        public void GetClientForEndpointCachesOneClientPerEndpoint()
        {
            // The caller argument doesn't split the cache: both calls return one object, and an
            // empty endpoint gives null.
            Assert.Same(RpcClient.GetClientForEndpoint(RpcClient.NetworkEndpoint),
                        RpcClient.GetClientForEndpoint(RpcClient.NetworkEndpoint, "caller"));
            Assert.NotSame(RpcClient.GetClientForEndpoint(RpcClient.NetworkEndpoint),
                           RpcClient.GetClientForEndpoint(RpcClient.OmenEndpoint));
            Assert.Null(RpcClient.GetClientForEndpoint(""));
        }

        [Fact]
        public void OpenConnectionYieldsTheHostVersion()
        {
            RpcClient client = RpcClient.GetClientForEndpoint(RpcClient.SysInfoEndpoint);
            // Closing first means the open below starts from a closed connection whatever an
            // earlier test left.
            client.CloseConnection();

            Assert.Equal(0, client.OpenConnection(out ServerInfo info));
            Assert.Equal(new Version(6, 1, 0, 0), info.ServerVersion);
        }

        [Fact]
        public void ExecuteCommandEchoesTheMessageAndReportsProgress()
        {
            RpcClient client = ServiceHost.OpenFresh(RpcClient.SysInfoEndpoint);
            var progress = new List<string>();

            Assert.Equal(0, client.ExecuteCommand("Service", 7, Message, progress.Add, out string response));
            Assert.Equal(Echo, response);
            // Exactly one progress line arrives, and it names the command number.
            Assert.Contains("command=\"7\"", Assert.Single(progress));
        }

        [Fact]
        public async Task ExecuteCommandAsyncRunsBothOverloads()
        {
            RpcClient client = ServiceHost.OpenFresh(RpcClient.AppHelperEndpoint);
            var progress = new List<string>();

            RpcClientResult plain = await client.ExecuteCommandAsync("Service", 1, Message);
            RpcClientResult withProgress = await client.ExecuteCommandAsync("Service", 2, Message, progress.Add);

            Assert.Equal(0, plain.Status);
            Assert.Equal(Echo, plain.Message);
            Assert.Equal(0, withProgress.Status);
            Assert.Equal(Echo, withProgress.Message);
            Assert.Single(progress);
        }

        [Fact]
        public void ExecuteCommandRejectsNullMessageAndClosedConnection()
        {
            RpcClient client = ServiceHost.OpenFresh(RpcClient.DiagnosticsEndpoint);

            // A null message fails with client code 1 even on an open connection; once closed,
            // commands fail with client code 2 and leave the response null.
            Assert.Equal(ErrorParser.ClientApplicationErrorCode(1), client.ExecuteCommand("Service", 1, null, null, out _));
            Assert.Equal(0, client.CloseConnection());
            Assert.Equal(ErrorParser.ClientApplicationErrorCode(2), client.ExecuteCommand("Service", 1, Message, null, out string response));
            Assert.Null(response);
        }

        [Fact]
        public void CloseConnectionWaitsForARunningCommand()
        {
            RpcClient client = ServiceHost.OpenFresh(RpcClient.OmenEndpoint);
            Task<int> closing = null;
            bool closedDuringCommand = true;

            // The callback runs mid-command: the close it starts on another thread is still
            // blocked after 500 ms, and finishes with 0 only after the command returns.
            int status = client.ExecuteCommand("Service", 1, Message, _ =>
            {
                closing = Task.Run(() => client.CloseConnection());
                closedDuringCommand = closing.Wait(500);
            }, out string response);

            Assert.False(closedDuringCommand);
            Assert.Equal(0, status);
            Assert.Equal(Echo, response);
            Assert.Equal(0, closing.Result);
        }

        [Fact]
        public void UnservedEndpointFailsToOpen()
        {
            // An unserved endpoint still yields a client object; only opening fails, and commands
            // then fail with client code 2 as on a closed connection.
            RpcClient client = RpcClient.GetClientForEndpoint("NoSuchRpcEndpoint");

            Assert.Equal(1722, client.OpenConnection());
            Assert.Equal(ErrorParser.ClientApplicationErrorCode(2), client.ExecuteCommand("Service", 1, Message, out _));
        }

        [Fact]
        public async Task AfterHostRestartOnlyTheOverloadsWithoutCallbackReconnect()
        {
            RpcClient client = ServiceHost.OpenFresh(RpcClient.AnalyticsEndpoint);

            ServiceHost.RestartServiceHost();
            Assert.Equal(0, client.ExecuteCommand("Service", 1, Message, out string response));
            Assert.Equal(Echo, response);

            ServiceHost.RestartServiceHost();
            RpcClientResult plain = await client.ExecuteCommandAsync("Service", 1, Message);
            Assert.Equal(0, plain.Status);

            ServiceHost.RestartServiceHost();
            // After the third restart the callback overload doesn't reconnect: it returns status 6
            // and no message, while the two earlier calls recovered.
            RpcClientResult withProgress = await client.ExecuteCommandAsync("Service", 1, Message, _ => { });
            Assert.Equal(6, withProgress.Status);
            Assert.Null(withProgress.Message);
        }
    }
}
