using System;
using System.Runtime.InteropServices;

namespace Ixvevo.Bridge.Client
{
	/// <summary>
	/// This is the callback that will be called when the command is complete. It will
	/// be called with the data returned by the command.
	/// </summary>
	/// <param name="data">XML that contains the command response.</param>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void CommandCallback(
	[MarshalAs(UnmanagedType.LPWStr)] string data);

	/// <summary>
	/// This struct holds the result returned by the client for a command invocation.
	/// </summary>
	public struct RpcClientResult
	{
		/// <summary>
		/// Command status. ( zero == success, non-zero == failure.)
		/// </summary>
		public int Status;

		/// <summary>
		/// This is the data returned from the command, if any.
		/// </summary>
		public String Message;
	}

	/// <summary>
	/// This is the callback that will be called when the command execution
	/// progresses. It will be called with the data returned by the command.
	/// </summary>
	/// <param name="data">XML that contains progress information.</param>
	public delegate void RpcProgressCallback(string data);
}
