using System;

namespace Ixvevo.Bridge.Client.Exceptions
{
    /// <summary>
    /// General exception for all exceptions originating from within Hsa including, http client calls, rpc call return status that are errors that
    /// need to be presented as exceptions
    /// </summary>
    public class HsaClientException : Exception
    {
        /// <summary>
        /// Default message to populate hResult if no hResult supplied for client communication errors
        /// </summary>
        public const string ClientConnectionErrorMessage = "Unable to connect to Server";

        /// <summary>
        /// Inherited exception typically for catching client errors
        /// </summary>
        /// <param name="message"></param>
        public HsaClientException(string message) : base(message)
        {
        }

        /// <summary>
        /// Inherited exception wraps inner exception with supported message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public HsaClientException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor originating for client side error message handling
        /// </summary>
        /// <param name="hResult">status code of error generated</param>
        /// <param name="message">a message associated with the error, the client will provide its own aggregated message for a given status code and ignore this value</param>
        public HsaClientException(int hResult, string message = ClientConnectionErrorMessage) : base(message)
        {
            // The HResult setter is protected on Exception, so the status is set here. For
            // example, ClientApplicationErrorCode(1) is 0xA0000001, which is -1610612735 as an
            // int.
            HResult = hResult;
        }
    }
}
