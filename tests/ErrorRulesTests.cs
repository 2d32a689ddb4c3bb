/*
 * Checks the status-code rules: the top four bits pick the origin, the builders tag a code with
 * its origin, and RpcErrorHelper picks a message by origin, using the caller's table only for
 * service codes.
 */
using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;
using Xunit;

namespace Ixvevo.Bridge.Client.Tests
{
    public class ErrorRulesTests
    {
        [Theory]
        [InlineData(0x20000001u, ErrorOrigin.Service)]
        [InlineData(0x60000001u, ErrorOrigin.ServiceHost)]
        [InlineData(0xA0000001u, ErrorOrigin.Client)]
        [InlineData(0x80070005u, ErrorOrigin.System)]
        [InlineData(0x30000001u, ErrorOrigin.Unknown)]
        [InlineData(0u, ErrorOrigin.NoError)]
        public void GetErrorOriginReadsTheTopNibble(uint status, ErrorOrigin origin)
        {
            // Codes from 0x80000000 up don't fit in int, so the uint data is cast unchecked to
            // keep the bit pattern.
            Assert.Equal(origin, ErrorParser.GetErrorOrigin(unchecked((int)status)));
        }

        [Fact]
        public void CodeBuildersTagTheLow28Bits()
        {
            Assert.Equal(unchecked((int)0xA0000001), ErrorParser.ClientApplicationErrorCode(1));
            Assert.Equal(0x20000005, ErrorParser.ServiceApplicationErrorCode(5));
            // The host builder replaces an existing service tag 0x2 with 0x6 and keeps the low 28
            // bits; zero stays zero for every builder.
            Assert.Equal(0x60000005, ErrorParser.ServiceHostApplicationErrorCode(0x20000005));
            Assert.Equal(0, ErrorParser.ClientApplicationErrorCode(0));
            Assert.Equal(0, ErrorParser.ServiceApplicationErrorCode(0));
            Assert.Equal(0, ErrorParser.ServiceHostApplicationErrorCode(0));
        }

        [Fact]
        public void ServiceCodesResolveThroughTheCallersTable()
        {
            var helper = new RpcErrorHelper(new Dictionary<int, string> { { 0x20000007, "Seven failed" } });

            Assert.Equal("Seven failed", helper.GetMessageForStatus(0x20000007));
            Assert.Equal(RpcErrorHelper.UnknownApplicationError, helper.GetMessageForStatus(0x20000008));
            // Without a table even a listed service code falls back to UnknownApplicationError.
            Assert.Equal(RpcErrorHelper.UnknownApplicationError, new RpcErrorHelper().GetMessageForStatus(0x20000007));
        }

        [Fact]
        public void OtherOriginsResolveWithoutTheCallersTable()
        {
            var helper = new RpcErrorHelper(new Dictionary<int, string> { { 0x20000007, "Seven failed" } });

            Assert.Equal("The specified service module name is invalid",
                         helper.GetMessageForStatus(ServiceHostErrors.HpServiceHostInvalidModuleName));
            Assert.Equal("Service host is not ready to serve requests",
                         helper.GetMessageForStatus(ServiceHostErrors.HPServiceHostNotReady));
            Assert.Equal(RpcErrorHelper.UnknownApplicationError, helper.GetMessageForStatus(0x60000009));
            // 1722 has a zero top nibble yet still gets SystemError; only 0 maps to Success, and
            // client-tagged codes have no messages here.
            Assert.Equal(RpcErrorHelper.SystemError, helper.GetMessageForStatus(1722));
            Assert.Equal(RpcErrorHelper.Success, helper.GetMessageForStatus(0));
            Assert.Equal(RpcErrorHelper.UnknownApplicationError, helper.GetMessageForStatus(ErrorParser.ClientApplicationErrorCode(1)));
        }
    }
}
