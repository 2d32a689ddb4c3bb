using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.Error
{
	/// <summary>
	/// Codes are built through ErrorParser.ServiceHostApplicationErrorCode, so they carry the host
	/// origin and resolve through this table.
	/// </summary>
	public class ServiceHostErrors
	{
		/// <summary>
		/// ServiceHost received a NULL parameter and doesn't know how to interpret it.
		/// </summary>
		public static int HpServiceHostNullParam = ErrorParser.ServiceHostApplicationErrorCode(1);
		/// <summary>
		/// Service host is not ready to serve requests. 
		/// It is either starting up or shutting down.
		/// </summary>
		public static int HPServiceHostNotReady = ErrorParser.ServiceHostApplicationErrorCode(2);
		/// <summary>
		/// Error starting a new session in Service Host
		/// </summary>
		public static int HpServiceHostErrorStartingSession = ErrorParser.ServiceHostApplicationErrorCode(3);
		/// <summary>
		/// ServiceHost is not able to invoke the requested module because the module specified is NULL
		/// </summary>
		public static int HpServiceHostModuleIsNull = ErrorParser.ServiceHostApplicationErrorCode(4);
		/// <summary>
		/// ServiceHost is not able to invoke the requested module because the module name specified is invalid
		/// </summary>
		public static int HpServiceHostInvalidModuleName = ErrorParser.ServiceHostApplicationErrorCode(5);
		/// <summary>
		/// ServiceHost failed to start the requested DLL service module
		/// </summary>
		public static int HpServiceHostUnableToLoadModule = ErrorParser.ServiceHostApplicationErrorCode(6);

		/// <summary>
		/// Mapping of application and service errors
		/// </summary>
		public static readonly Dictionary<int, string> Errors = new Dictionary<int, string>
		{
			{HpServiceHostNullParam, "Service host received invalid null parameter"},
			{HPServiceHostNotReady, "Service host is not ready to serve requests"},
			{HpServiceHostErrorStartingSession, "An error occured when trying to start the client session"},
			{HpServiceHostModuleIsNull, "The specified service module has been destroyed"},
			{HpServiceHostInvalidModuleName, "The specified service module name is invalid"},
			{HpServiceHostUnableToLoadModule, "The specified service module failed to load"},
		};
	}

}
