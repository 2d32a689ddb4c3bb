/*
 * Tests UtilHelper and the JSON helpers with a recording logger and a table holding one
 * service-origin code whose text has a {0} placeholder. They cover when error text is formatted,
 * how GenerateException chooses HResult, message and inner exception and logs the result, and
 * which log levels are written. They also cover null checks in the constructor, reading the
 * "result" key from a reply, and turning a Version string into ServerInfo.
 */
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Xunit;

namespace Ixvevo.Bridge.Client.Tests
{
    public class UtilHelperTests
    {
        /// <summary>
        /// Tagged 0x2 in the top nibble, the service origin, like the codes in RpcErrorHelper's
        /// caller table.
        /// </summary>
        private const int SizeError = 0x20000010;
        private readonly RecordingEventSource log = new RecordingEventSource();
        private readonly UtilHelper helper;

        public UtilHelperTests()
        {
            helper = new UtilHelper(log, new Dictionary<int, string> { { SizeError, "Size must be greater than: {0}." } });
        }

        [Fact]
        public void GetErrorTextFormatsOnlyWhenGivenArguments()
        {
            // The template is filled only when arguments are passed; without them it comes back
            // with {0} intact.
            Assert.Equal("Size must be greater than: 0.", helper.GetErrorText(SizeError, "0"));
            Assert.Equal("Size must be greater than: {0}.", helper.GetErrorText(SizeError));
        }

        [Fact]
        public void GenerateExceptionWithHResultAndNoMessageUsesTheConnectionMessage()
        {
            // A nonzero HResult with a null message takes the connection message, drops the inner
            // exception, stores the caller in Data, and logs at the given level as
            // "UtilHelper.Caller - message".
            HsaClientException e = helper.GenerateException("Caller", null, new Exception("inner"), 1722, EventLevel.Error);

            Assert.Equal(1722, e.HResult);
            Assert.Equal(HsaClientException.ClientConnectionErrorMessage, e.Message);
            Assert.Null(e.InnerException);
            Assert.Equal("Caller", e.Data[RpcClientConstants.InternalErrorLocation]);
            Assert.Equal(new[] { "Error: UtilHelper.Caller - " + HsaClientException.ClientConnectionErrorMessage }, log.Lines);
        }

        [Fact]
        public void GenerateExceptionKeepsTheMessageAndPicksHResultOverInner()
        {
            var inner = new InvalidOperationException("inner");

            // When an HResult is given it wins and the inner exception is dropped; only the call
            // without one keeps the inner exception.
            HsaClientException withCode = helper.GenerateException("Caller", "failed", inner, SizeError);
            Assert.Equal(SizeError, withCode.HResult);
            Assert.Equal("failed", withCode.Message);
            Assert.Null(withCode.InnerException);

            HsaClientException wrapped = helper.GenerateException("Caller", "failed", inner);
            Assert.Same(inner, wrapped.InnerException);
            Assert.Equal("failed", wrapped.Message);

            HsaClientException plain = helper.GenerateException("Caller", "failed");
            Assert.Null(plain.InnerException);
            Assert.Equal("failed", plain.Message);
            Assert.Equal("Caller", plain.Data[RpcClientConstants.InternalErrorLocation]);
            // Without a level, each of the three calls logs at Warn.
            Assert.Equal(3, log.Lines.Count);
            Assert.All(log.Lines, line => Assert.Equal("Warn: UtilHelper.Caller - failed", line));
        }

        [Fact]
        public void LogMessageWritesThreeLevelsAndDropsTheRest()
        {
            // The level defaults to Warning; Verbose and Critical match none of the three logger
            // calls and write nothing.
            helper.LogMessage("Class", "Method", "w");
            helper.LogMessage("Class", "Method", "i", EventLevel.Informational);
            helper.LogMessage("Class", "Method", "e", EventLevel.Error);
            helper.LogMessage("Class", "Method", "v", EventLevel.Verbose);
            helper.LogMessage("Class", "Method", "c", EventLevel.Critical);

            Assert.Equal(new[] { "Warn: Class.Method - w", "Info: Class.Method - i", "Error: Class.Method - e" }, log.Lines);
        }

        [Fact]
        public void ConstructorRejectsNullArguments()
        {
            // A null argument is wrapped in HsaClientException, with ParamName naming the
            // constructor parameter.
            var noSource = Assert.Throws<HsaClientException>(() => new UtilHelper(null, new Dictionary<int, string>()));
            Assert.Equal("inEventSource", Assert.IsType<ArgumentNullException>(noSource.InnerException).ParamName);

            var noTable = Assert.Throws<HsaClientException>(() => new UtilHelper(log, null));
            Assert.Equal("errorMessages", Assert.IsType<ArgumentNullException>(noTable.InnerException).ParamName);
        }

        [Fact]
        public void GetResultFromResponseReadsTheResultKey()
        {
            var reply = new RpcClientResult { Message = "{\"result\":{\"a\":1}}" };

            // The payload is read from the reply's "result" key, so {"a":1} comes back as the
            // JObject.
            Assert.Equal(1, JsonUtils.GetResultFromResponse<JObject>(log, "Method", reply).Value<int>("a"));
        }

        [Fact]
        public void GetResultFromResponseRejectsEmptyAndMalformedReplies()
        {
            // An empty reply and unparsable text fail with separate messages; only the parse
            // failure keeps Json.NET's JsonReaderException inside.
            var empty = Assert.Throws<HsaClientException>(() =>
                JsonUtils.GetResultFromResponse<JObject>(log, "Method", new RpcClientResult { Message = "" }));
            Assert.Equal("result message is empty", empty.Message);

            var malformed = Assert.Throws<HsaClientException>(() =>
                JsonUtils.GetResultFromResponse<JObject>(log, "Method", new RpcClientResult { Message = "not json" }));
            Assert.Equal("unable to deserialize result object", malformed.Message);
            Assert.IsType<JsonReaderException>(malformed.InnerException);
        }

        [Fact]
        public void ServerInfoConverterReadsTheVersion()
        {
            var converter = new ServerInfoConverter();

            // The converter turns the "Version" string into a Version, leaves ServerVersion null
            // when the key is absent, and rejects an array with its NotSupportedException text.
            Assert.Equal(new Version(6, 1, 0, 0),
                         JsonConvert.DeserializeObject<ServerInfo>("{\"Version\":\"6.1.0.0\"}", converter).ServerVersion);
            Assert.Null(JsonConvert.DeserializeObject<ServerInfo>("{\"Name\":\"host\"}", converter).ServerVersion);
            var e = Assert.ThrowsAny<Exception>(() => JsonConvert.DeserializeObject<ServerInfo>("[\"6.1.0.0\"]", converter));
            Assert.Equal(ServerInfoConverter.NotSupportedException, e.Message);
        }
    }
}
