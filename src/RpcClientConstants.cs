namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// Constants used for the client and server model 
    /// </summary>
    public class RpcClientConstants
    {
        // Version for calling Client dll
        public const string Version = "6.1.0";
        /// <summary>
        /// Key of the payload object inside a response JSON; JsonUtils reads it by default.
        /// </summary>
        public const string ResultJsonName = "result";
        /// <summary>
        /// These three keys are read from error payloads and are also used as keys in
        /// Exception.Data.
        /// </summary>
        public const string InternalErrorCode = "internalErrorCode";
        public const string InternalErrorLocation = "internalErrorLocation";
        public const string InternalErrorDescription = "internalErrorDescription";

        // Command to be sent for capabilities executing within DesktopExtension client process
        public const string desktopExtension = "DesktopExtension";
    }
}
