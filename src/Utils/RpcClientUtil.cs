using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Ixvevo.Bridge.Client.Utils
{
    public class RpcClientUtil
    {
        /// <summary>
        /// Opens a connection via the RPC Client and then executes the supplied command.  Catches exeptions
        /// and throws UtilityExceptions derived from HsaClientException.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="utilHelper"></param>
        /// <param name="logger"></param>
        /// <param name="serviceName"></param>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <param name="resultJsonName"></param>
        /// <returns></returns>
        public static async Task<T> RunDesktopExtensionCommandAsync<T>(RpcClient client, UtilHelper utilHelper, IHsaEventSource logger, 
                                                                       string serviceName, string message, uint command, string resultJsonName)
        {
            T result = default(T);
            string methodName = nameof(RunDesktopExtensionCommandAsync);
            HsaClientException exception = null;

            if (client != null)
            {
                if (utilHelper != null)
                {
                    // Opens on every call. This does nothing when already open, and the connection
                    // is left open afterwards for reuse.
                    int status = client.OpenConnection();
                    if (status == ErrorParser.HpHsaSuccess)
                    {
                        // The overload without a callback, so a stale handle gets one reconnect
                        // and retry.
                        RpcClientResult rpccr = await client.ExecuteCommandAsync(serviceName, command, message);

                        if (rpccr.Status == ErrorParser.HpHsaSuccess)
                        {
                            result = JsonUtils.GetResultFromResponse<T>(logger, methodName, rpccr, resultJsonName);
                        }
                        else
                        {
                            // For a non-success status the response body is parsed for internal
                            // error fields.
                            exception = GetPopulatedHsaExceptionObject(utilHelper, logger, rpccr);
                        }
                    }
                    else
                    {
                        // Couldnt open connection for some reason.
                        exception = utilHelper.GenerateException(methodName, null, null, status, EventLevel.Error);
                    }
                }
                else
                {
                    var e = new ArgumentNullException(nameof(utilHelper));
                    exception = new HsaClientException(e.Message, e);
                }
            }
            else
            {
                var e = new ArgumentNullException(nameof(client));
                // With no helper the exception is built directly and nothing is logged.
                exception = utilHelper != null ? utilHelper.GenerateException(methodName, e.Message, e) : new HsaClientException(e.Message, e);
            }
            if (exception != null)
            {
                throw exception;
            }
            return result;
        }
        /// <summary>
        /// Native code client has a defined overidden pointer to hold the result of calling the RPC method of the service represented by
        /// serviceName paramter e.g. (name.dll)
        /// 
        /// In this case the response data returned by a native dll call is first passed through a managed instance to integrate with 
        /// garbage collection of unmanaged data to be deallocated after data is processed.
        /// 
        /// The logic of this method is used as a bridge for client to call a native dll.
        /// </summary>
        /// <typeparam name="T">supplied type of json returned object in ref C#</typeparam>
        /// <param name="client">supplied rpcClient instance</param>
        /// <param name="utilHelper">helper class instance</param>
        /// <param name="logger">supplied logging class with event source</param>
        /// <param name="serviceName">native code path and name of dll binary</param>
        /// <param name="message">json encoded string</param>
        /// <param name="command">command cli</param>
        /// <param name="resultJsonName">resulting name of json object i.e "results"</param>
        /// <returns>T - type of json object</returns>
        /// <exception cref="HsaClientException">Exception with message as the return value of result message describing error message code</exception>
        public static async Task<T> RunNativeDLLCommandAsync<T>(RpcClient client, UtilHelper utilHelper, IHsaEventSource logger, 
                                                                       string serviceName, string message, uint command, string resultJsonName)
        {
            T result = default(T);
            // Errors from this path are reported under the name RunCustomCapabilityCommandAsync.
            string methodName = nameof(RunCustomCapabilityCommandAsync);
            HsaClientException exception = null;

            // return the pointer at this location in memory
            IntPtr pResult = IntPtr.Zero;

            // allocate space for result
            pResult = Marshal.AllocHGlobal(Marshal.SizeOf(pResult));

            // read AppDomain config to derive path of executable location & concat with dll name => i.e path/name.dll
            string dependentLibraryPath = ReadDependentLibraryPath();
            if (!string.IsNullOrEmpty(dependentLibraryPath))
            {
                // The probing folder is prefixed as is: "lib" from the config becomes "lib\" and
                // then "lib\name.dll".
                serviceName = dependentLibraryPath + serviceName;
            }

            // A zero context handle means no RPC connection is used; the command runs in the named
            // native library.
            int status = NativeMethods.ExecuteCommand(IntPtr.Zero, serviceName, command, message, null, pResult);

            // Read before the status check. For the two native client errors below, this pointer
            // is neither read as a string nor freed.
            IntPtr pResultDeref = Marshal.PtrToStructure<IntPtr>(pResult);

            // minumal error checking for native call
            if (status == ClientErrors.NativeRpcClientInternalError || status == ClientErrors.NativeRpcClientLoadLibraryFailed)
            {
                string errMsg = utilHelper.GetErrorText(status);
                exception = utilHelper.GenerateException(methodName, errMsg, null, status);
            }
            else
            {
                string resultString = Marshal.PtrToStringUni(pResultDeref);

                RpcClientResult rpccr;
                rpccr.Status = status;
                rpccr.Message = resultString;

                if (rpccr.Status == ErrorParser.HpHsaSuccess)
                {
                    try
                    {
                        result = JsonUtils.GetResultFromResponse<T>(logger, methodName, rpccr, resultJsonName);
                    }
                    catch (HsaClientException e)
                    {
                        // Thrown below, after the native reply and the slot are freed.
                        exception = e;
                    }
                }
                else
                {
                    exception = GetPopulatedHsaExceptionObject(utilHelper, logger, rpccr);
                }
                NativeMethods.RpcUserFreeMem(pResultDeref);
            }

            // Free memory allocated
            Marshal.FreeHGlobal(pResult);

            if (exception != null)
            {
                throw exception;
            }
            return result;
        }

        /// <summary>
        /// Method that is used overload the RunDesktopExtensionCommandAsync to provide the data to the native dll instance running on 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client"></param>
        /// <param name="utilHelper"></param>
        /// <param name="logger"></param>
        /// <param name="serviceName"></param>
        /// <param name="message"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static async Task<T> RunCustomCapabilityCommandAsync<T>(RpcClient client, UtilHelper utilHelper, IHsaEventSource logger,
                                                                       string serviceName, string message, uint command)
        {
            // Role membership of the current token. Under UAC an administrator running without
            // elevation reports false and takes the DesktopExtension route.
            bool isAdministrator = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);

            if (isAdministrator)
            {
                return await RunNativeDLLCommandAsync<T>(client, utilHelper, logger, serviceName, message, command, RpcClientConstants.ResultJsonName);
            }
            else
            {
                return await RunDesktopExtensionCommandAsync<T>(client, utilHelper, logger, serviceName, message, command, RpcClientConstants.ResultJsonName);
            }
        }
        private static string ReadDependentLibraryPath()
        {
            string path = string.Empty;
            try
            {  
                // No config file, or no probing entry, leaves the path empty, so serviceName is
                // used unchanged.
                string config_file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (!string.IsNullOrEmpty(config_file) && System.IO.File.Exists(config_file))
                {
                    XElement doc = XElement.Load(config_file);
                    if (doc != null)
                    {
                        XNamespace ns = "urn:schemas-microsoft-com:asm.v1";
                        // "runtime" has no namespace, while assemblyBinding and probing live in
                        // asm.v1, so ns applies to those two only.
                        var runtime_elements = doc.Descendants("runtime").
                            Descendants(ns + "assemblyBinding").Descendants(ns + "probing");

                        // get the path of the application dir that is hosting the client for the RPC server
                        if (runtime_elements != null && runtime_elements.Count() > 0)
                        {
                            // Takes the first attribute of the first probing element, which in a
                            // standard config is privatePath.
                            path = runtime_elements.FirstOrDefault()?.FirstAttribute.Value;
                            // Ensures exactly one trailing backslash: "lib" and "lib\\" both
                            // become "lib\".
                            path = path.TrimEnd('\\') + "\\";
                        }
                    }
                }
            }
            catch (Exception) { }

            // Any failure while reading the config yields an empty path.
            return path;
        }

        /// <summary>
        /// Method parses the return result json obejct when supplied to a HsaClientException object.
        /// Handles and logs parsing issues. 
        /// </summary>
        /// <param name="utilHelper"></param>
        /// <param name="logger"></param>
        /// <param name="clientResult"></param>
        /// <returns></returns>
        public static HsaClientException GetPopulatedHsaExceptionObject(UtilHelper utilHelper, IHsaEventSource logger, RpcClientResult clientResult)
        {
            uint internalErrorCode = 0;
            // Each field is appended after the "DesktopExtension:" prefix; a missing string field
            // appends nothing.
            string internalErrorLocation = RpcClientConstants.desktopExtension + ":";
            string internalErrorDescription = RpcClientConstants.desktopExtension + ":";

            string methodName = "GetPopulatedHsaExceptionObject";

            string expectionMessage = utilHelper.GetErrorText(clientResult.Status);

            try
            {
                // An empty or unparseable message throws and lands in the catch. A missing
                // "result" yields null, and the next line then throws into the same catch.
                JObject result = JsonUtils.GetResultFromResponse<JObject>(logger, methodName, clientResult); 
                internalErrorCode = result.Value<uint>(RpcClientConstants.InternalErrorCode);
                internalErrorLocation += result.Value<string>(RpcClientConstants.InternalErrorLocation);
                internalErrorDescription += result.Value<string>(RpcClientConstants.InternalErrorDescription);
            }
            catch (Exception parseException)
            {
                // On a parse failure the error code stays 0 and the location is replaced rather
                // than prefixed.
                internalErrorLocation = nameof(RpcClientUtil) + ":" + methodName;
                internalErrorDescription = string.Format("{0}: Failed to parse Client Result Json. [{1}: {2}]",
                                                         internalErrorLocation, parseException.HResult, parseException.Message);
            }
            // The location goes in as callerName, so GenerateException stores it under
            // InternalErrorLocation. Adding that key again here would throw, because Data.Add
            // rejects duplicate keys.
            HsaClientException hsaClientException = utilHelper.GenerateException(internalErrorLocation, expectionMessage, null, clientResult.Status);
            hsaClientException.Data.Add(RpcClientConstants.InternalErrorCode, internalErrorCode);
            hsaClientException.Data.Add(RpcClientConstants.InternalErrorDescription, internalErrorDescription);
            return hsaClientException;
        }
    }
}
