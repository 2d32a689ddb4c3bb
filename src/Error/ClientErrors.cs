/*
 * Defines the client-side error codes, built by tagging small numbers with the client origin bits,
 * and the log texts that RpcClient and the utilities look up by those codes.
 */
using Ixvevo.Bridge.Logging;
using System;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.Error
{
    internal sealed class ClientErrors
    {
        public const int HpHsaSuccess = 0;
        public const string ResultEmptyErrorMessage = "result message is empty";
        public const string ResultDeserializeErrorMessage = "unable to deserialize result object";
        public const string ResultBadFormatMessage = "unable to retrieve result not formatted correctly";
        public const string JsonEmptyMessage = "json cannot be empty";

        /// <summary>
        /// Each code is 0xA0000000 ORed with the number's low 28 bits, so NullParameter is
        /// 0xA0000001, a negative int that GetErrorOrigin reports as Client.
        /// </summary>
        public static int NullParameter = ErrorParser.ClientApplicationErrorCode(1);
        public static int ConnectionNotOpen = ErrorParser.ClientApplicationErrorCode(2);
        public static int OutOfMemory = ErrorParser.ClientApplicationErrorCode(3);
        public static int ExceptionMakingNativeCall = ErrorParser.ClientApplicationErrorCode(4);
        public static int NativeRpcClientInternalError = ErrorParser.ClientApplicationErrorCode(5);
        public static int NativeRpcClientLoadLibraryFailed = ErrorParser.ClientApplicationErrorCode(6);

        /// <summary>
        /// Static initializers run in textual order, so this table must stay below the codes. If it
        /// were moved above them, every key would still be 0 and the duplicate adds would throw.
        /// </summary>
        public static readonly Dictionary<int, string> Errors = new Dictionary<int, string>
        {
            { NullParameter, "RpcClient.ExecuteCommand - serviceProvider or message was null" },
            { ConnectionNotOpen, "RpcClient.ExecuteCommand - Tried to send message when connection was closed" },
            { OutOfMemory, "Client failed to allocate unmanaged memory" },
            { ExceptionMakingNativeCall, "Exception thrown in RpcClient.ExecuteCommand"}
        };
    }
}
