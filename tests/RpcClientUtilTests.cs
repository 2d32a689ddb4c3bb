/*
 * Tests RpcClientUtil's three command runners against the SysInfo client, with a recording logger
 * and an empty error table. Successful runs return the "a" value from the reply payload. Failures
 * surface as HsaClientException carrying the host's error code and Data entries, the open status,
 * a client code for a missing library, or an inner ArgumentNullException for a null client or
 * helper.
 */
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Client.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Ixvevo.Bridge.Client.Tests
{
    [Collection(ServiceHost.Name)]
    public class RpcClientUtilTests
    {
        private const string Message = "{\"a\":1}";
        private readonly RecordingEventSource log = new RecordingEventSource();
        private readonly UtilHelper helper;
        // A file that exists, standing for a native service library
        private readonly string library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libNativeRpcClient.so");

        public RpcClientUtilTests()
        {
            helper = new UtilHelper(log, new Dictionary<int, string>());
        }

        /// <summary>
        /// Each use fetches the one cached SysInfo client, which the other tests in the collection
        /// also open and close.
        /// </summary>
        private static RpcClient Client => RpcClient.GetClientForEndpoint(RpcClient.SysInfoEndpoint);

        [Fact]
        public async Task RunDesktopExtensionCommandReturnsThePayload()
        {
            JObject result = await RpcClientUtil.RunDesktopExtensionCommandAsync<JObject>(
                Client, helper, log, "Service", Message, 3, RpcClientConstants.ResultJsonName);

            Assert.Equal(1, result.Value<int>("a"));
        }

        [Fact]
        public async Task RunDesktopExtensionCommandTurnsTheErrorReplyIntoAnException()
        {
            // An empty message makes the host answer with an error reply, which becomes the
            // exception: HResult 0x60000001, the ServiceHostErrors text for a null parameter, and
            // Data holding the internal code as uint 1, the location "DesktopExtension:Service"
            // and a description that starts with "DesktopExtension:" and has more after it.
            var e = await Assert.ThrowsAsync<HsaClientException>(() => RpcClientUtil.RunDesktopExtensionCommandAsync<JObject>(
                Client, helper, log, "Service", "", 3, RpcClientConstants.ResultJsonName));

            Assert.Equal(0x60000001, e.HResult);
            Assert.Equal(ServiceHostErrors.Errors[ServiceHostErrors.HpServiceHostNullParam], e.Message);
            Assert.Equal(1u, e.Data[RpcClientConstants.InternalErrorCode]);
            Assert.Equal("DesktopExtension:Service", e.Data[RpcClientConstants.InternalErrorLocation]);
            Assert.StartsWith("DesktopExtension:", (string)e.Data[RpcClientConstants.InternalErrorDescription]);
            Assert.NotEqual("DesktopExtension:", e.Data[RpcClientConstants.InternalErrorDescription]);
        }

        [Fact]
        public async Task RunDesktopExtensionCommandThrowsTheOpenStatus()
        {
            var e = await Assert.ThrowsAsync<HsaClientException>(() => RpcClientUtil.RunDesktopExtensionCommandAsync<JObject>(
                RpcClient.GetClientForEndpoint("NoSuchRpcEndpoint"), helper, log, "Service", Message, 3, RpcClientConstants.ResultJsonName));

            // The 1722 from opening the unserved endpoint is thrown unchanged as the HResult.
            Assert.Equal(1722, e.HResult);
        }

        [Fact]
        public async Task RunDesktopExtensionCommandRejectsNullClientOrHelper()
        {
            var noClient = await Assert.ThrowsAsync<HsaClientException>(() => RpcClientUtil.RunDesktopExtensionCommandAsync<JObject>(
                null, helper, log, "Service", Message, 3, RpcClientConstants.ResultJsonName));
            // Null arguments are not thrown bare; the ArgumentNullException is wrapped as the
            // inner exception.
            Assert.IsType<ArgumentNullException>(noClient.InnerException);

            var noHelper = await Assert.ThrowsAsync<HsaClientException>(() => RpcClientUtil.RunDesktopExtensionCommandAsync<JObject>(
                Client, null, log, "Service", Message, 3, RpcClientConstants.ResultJsonName));
            Assert.IsType<ArgumentNullException>(noHelper.InnerException);
        }

        [Fact]
        public async Task RunNativeDLLCommandRunsAnExistingLibrary()
        {
            // The library path must point at an existing file under the test's base directory.
            JObject result = await RpcClientUtil.RunNativeDLLCommandAsync<JObject>(
                Client, helper, log, library, Message, 3, RpcClientConstants.ResultJsonName);

            Assert.Equal(1, result.Value<int>("a"));
        }

        [Fact]
        public async Task RunNativeDLLCommandFailsToLoadAMissingLibrary()
        {
            var e = await Assert.ThrowsAsync<HsaClientException>(() => RpcClientUtil.RunNativeDLLCommandAsync<JObject>(
                Client, helper, log, library + ".missing", Message, 3, RpcClientConstants.ResultJsonName));

            // A path with no file behind it yields client code 6.
            Assert.Equal(ErrorParser.ClientApplicationErrorCode(6), e.HResult);
        }

        [Fact]
        public async Task RunCustomCapabilityCommandReturnsThePayload()
        {
            // This runner takes no result-key argument but still returns the inner object holding
            // "a".
            JObject result = await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(Client, helper, log, library, Message, 3);

            Assert.Equal(1, result.Value<int>("a"));
        }
    }
}
