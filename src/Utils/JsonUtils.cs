using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.Utils
{
    public class JsonUtils
    {
        /// <summary>
        /// Extracts the result JSON object from the given Rpc response
        /// </summary>
        /// <typeparam name="T">the json data object type</typeparam>
        /// <param name="methodName"></param>
        /// <param name="result">the client result returned from the rpc call</param>
        /// <param name="resultJsonName">the key name of the result json data passed back from RunDesktopExtension</param>
        /// <returns></returns>
        public static T GetResultFromResponse<T>(IHsaEventSource eventSource, string methodName, RpcClientResult result, string resultJsonName = RpcClientConstants.ResultJsonName)
        {
            // The UtilHelper constructor throws for a null eventSource. That throw happens before
            // the try below and escapes as is.
            UtilHelper uh = new UtilHelper(eventSource, ClientErrors.Errors);

            T retVal = default(T);
            HsaClientException hse = null;

            string message = result.Message;

            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    JObject response = null;
                    try
                    {
                        response = JObject.Parse(message);

                        if (response != null)
                        {
                            // response["result"] is a 2nd call and may not be formatted correctly
                            retVal = response.Value<T>(resultJsonName);
                        }
                    }
                    catch (Exception jsonConvertError)
                    {
                        hse = uh.GenerateException(methodName, ClientErrors.ResultDeserializeErrorMessage,
                                                            jsonConvertError, ErrorParser.HpHsaSuccess,
                                                            EventLevel.Warning);
                    }
                }
                else
                {
                    hse = uh.GenerateException(methodName, ClientErrors.ResultEmptyErrorMessage, 
                                                            null, ErrorParser.HpHsaSuccess, 
                                                            EventLevel.Warning);
                }
            }
            catch (Exception exception)
            {
                // With an empty message and hResult 0, GenerateException wraps the exception and
                // logs its text instead.
                hse = uh.GenerateException(methodName, "", exception, ErrorParser.HpHsaSuccess, EventLevel.Warning);
            }

            if (hse != null)
            {
                // Every failure leaves as an HsaClientException logged at Warning level. On
                // success the value may still be default(T).
                throw hse;
            }
            return retVal;
        }
    }
}
