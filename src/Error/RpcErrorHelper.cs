using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.Error
{
    /// <summary>
    /// Maps numeric result codes to short messages, using the caller's table for service codes and
    /// the shared table for service host codes.
    /// </summary>
    public class RpcErrorHelper
    {
        /// <summary>
        /// Example message for Success
        /// </summary>
        public const string Success = "Success";

        /// <summary>
        /// Example message for System Errors
        /// </summary>
        public const string SystemError = "System Error: Refer to MSDN";

        /// <summary>
        /// Example message for unknown client and service error strings
        /// </summary>
        public const string UnknownApplicationError = "Unknown application error code";

        /// <summary>
        /// Null when built without service errors; GetMessageForStatus then reports every service
        /// code as unknown.
        /// </summary>
        Dictionary<int, string> serviceErrors;

        /// <summary>
        /// Creates the helper without service specific errors
        /// </summary>
        public RpcErrorHelper()
        {
            serviceErrors = null;
        }

        /// <summary>
        /// Creates the helper with service specific error strings
        /// </summary>
        /// <param name="serviceErrors">Map of service specific error codes and the error strings</param>
        public RpcErrorHelper(Dictionary<int, string> serviceErrors)
        {
            this.serviceErrors = serviceErrors;
        }

        /// <summary>
        /// Given the application result Status, returns a short description of the status. 
        /// This is the Status returned to the caller from the client.
        /// If an error can't be found a default message will be returned.
        /// </summary>
        /// <param name="status">error code as returned by Client</param>
        /// <returns>Short description of the error</returns>
        public string GetMessageForStatus(int status)
        {
            string errMsg = null;

            // The origin, not the code value itself, picks the lookup table, so a service code
            // never hits the host table and the reverse.
            switch (ErrorParser.GetErrorOrigin(status))
            {
                case ErrorOrigin.Client:
                    errMsg = UnknownApplicationError;
                    break;
                case ErrorOrigin.Service:
                    // TryGetValue sets errMsg to null on a miss, so the fallback must be assigned
                    // here or the caller would get null.
                    if (serviceErrors == null || serviceErrors.TryGetValue(status, out errMsg) == false)
                    {
                        errMsg = UnknownApplicationError;
                    }

                    break;
                case ErrorOrigin.ServiceHost:
                    // Only a missing key falls back.
                    if (ServiceHostErrors.Errors.TryGetValue(status, out errMsg) == false)
                    {
                        errMsg = UnknownApplicationError;
                    }
                    break;
                case ErrorOrigin.System:
                    errMsg = SystemError;
                    break;
                // A zero status reports Success without any table lookup.
                case ErrorOrigin.NoError:
                    errMsg = Success;
                    break;
                case ErrorOrigin.Unknown:
                    errMsg = UnknownApplicationError;
                    break;
            }

            return errMsg;
        }
    }
}
