using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.Utils
{
    public class UtilHelper
    {
        private RpcErrorHelper errorHelper;
        private IHsaEventSource eventSource;

        public UtilHelper(IHsaEventSource inEventSource, Dictionary<int, string> errorMessages)
        {
            if (inEventSource == null)
            {
                var e = new ArgumentNullException(nameof(inEventSource));
                // GenerateException is safe here before the fields are set: it does not use
                // errorHelper, and LogMessage skips logging while eventSource is null.
                throw GenerateException(nameof(UtilHelper), e.Message, e);
            }
            if (errorMessages == null)
            {
                var e = new ArgumentNullException(nameof(errorMessages));
                throw GenerateException(nameof(UtilHelper), e.Message, e);
            }
            this.eventSource = inEventSource;
            this.errorHelper = new RpcErrorHelper(errorMessages);
        }

        /// <summary>
        /// Returns a string with an error message from a supplied status code that can be formatted with zero to many variables.
        /// e.g. some error: 'Invalid Paramater. Size must be greater than: {0}.' UtilHelper.GetErrorText(SomeStatus.Errors, "0");
        /// => 'Invalid Paramater. Size must be greater than: 0.'
        /// </summary>
        /// <param name="status"></param>
        /// <param name="variables">Text args to format the error message</param>
        /// <returns></returns>
        public string GetErrorText(int status, params object[] variables)
        {
            string ret = errorHelper.GetMessageForStatus(status);

            // Formatting happens only when arguments are given, so messages with literal braces
            // pass through unchanged otherwise. An explicit null array throws.
            if (variables.Length > 0)
            {
                ret = string.Format(ret, variables);
            }

            return ret;
        }

        /// <summary>
        /// Creates a HsaClientException object from supplied paramaters including message, an inner exception that is derived from System.Exception and 
        /// finally an hResult.  
        /// 
        /// Logs a message with supplied callerName & variables determining if the call should be logged in an eventSource
        /// </summary>
        /// <param name="callerName">the callers name for logging purposes and populating in the data dictionary in exception object</param>
        /// <param name="message">the message to associate in the returned HsaClientException object</param>
        /// <param name="e">the inner exception thrown to be attached to returned HsaClientException object</param>
        /// <param name="hResult">if trying to show a server error we can pass in the status as a hResult to the HsaClientException object</param>
        /// <param name="eventLevel">the level of the event if logged</param>
        /// <returns></returns>
        public HsaClientException GenerateException(string callerName, string message = "", Exception e = null, int hResult = ErrorParser.HpHsaSuccess, EventLevel eventLevel = EventLevel.Warning)
        {
            HsaClientException hsaClientException = null;

            // A nonzero hResult takes precedence, and in that case e is not attached as the inner
            // exception.
            if (hResult != ErrorParser.HpHsaSuccess && string.IsNullOrEmpty(message))
            {
                // With no message, the exception gets ClientConnectionErrorMessage.
                hsaClientException = new HsaClientException(hResult);
            }
            else if (hResult != ErrorParser.HpHsaSuccess)
            {
                hsaClientException = new HsaClientException(hResult, message);
            }
            else if (e != null)
            {
                hsaClientException = new HsaClientException(message, e);
            }
            else
            {
                hsaClientException = new HsaClientException(message);
            }

            // When no message is supplied, the exception's own text is logged instead.
            if (string.IsNullOrEmpty(message))
            {
                message = hsaClientException.Message;
            }

            LogMessage(nameof(UtilHelper), callerName, message, eventLevel);

            // This key is set here, so callers must not add InternalErrorLocation to Data again.
            hsaClientException.Data.Add(RpcClientConstants.InternalErrorLocation, callerName);
            return hsaClientException;
        }

        /// <summary>
        /// Writes the supplied messages to the eventSource with the level supplied
        /// </summary>
        /// <param name="callerName"></param>
        /// <param name="message"></param>
        /// <param name="eventLevel"></param>
        public void LogMessage(string className, string callerName, string message, EventLevel eventLevel = EventLevel.Warning)
        {
            message = className + "." + callerName + " - " + message;

            // Levels other than these three, such as Verbose or Critical, are not logged.
            switch (eventLevel)
            {
                case EventLevel.Warning:
                    this.eventSource?.Warn(message);
                    break;
                case EventLevel.Informational:
                    this.eventSource?.Info(message);
                    break;
                case EventLevel.Error:
                    this.eventSource?.Error(message);
                    break;
                default:
                    break;
            }
        }
    }
}
