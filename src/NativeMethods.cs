using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// class used to define native code dll methods
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// method used to open a connection with a given endpoint, function allocates memory needed for binding handle and context handle and initalizes client context
        /// </summary>
        /// <param name="endpoint">Endpoint to connect to.</param>
        /// <param name="clientId">the named client id</param>
        /// <param name="serverInfoSize">size of the serverInfo buffer in bytes</param>
        /// <param name="serverInfo">contains information returned by server with all capabilites supported</param>
        /// <param name="handleBinding">RPC bind handle object to be instantiated</param>
        /// <param name="contextHandle">RPC context handle object to be instantiated</param>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Errors Document.</returns>
        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "OpenRpcConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int OpenRpcConnection([MarshalAs(UnmanagedType.LPWStr)] string endpoint,
                                          [MarshalAs(UnmanagedType.LPWStr)] string clientId,
                                          int serverInfoSize,
                                          [MarshalAs(UnmanagedType.LPWStr)] StringBuilder serverInfo,
                                          [Out] IntPtr handleBinding,
                                          [Out] IntPtr contextHandle);
        /// <summary>
        /// method to close the connectoinwith a given endpoint,function handles data cleanup, deallocates memory. 
        /// </summary>
        /// <param name="handleBinding">binding handle object to be deallocated</param>
        /// <param name="contextHandle">context handle object to be deallocated</param>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Errors Document.</returns>
        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "CloseRpcConnection", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int CloseRpcConnection([In, Out] IntPtr handleBinding,
                                           [In, Out] IntPtr contextHandle);

        /// <summary>
        /// Runs a command over an open connection. contextHandle is the context handle value
        /// itself, read from the slot that OpenRpcConnection filled, not that slot's address.
        /// result must point at caller-allocated memory of pointer size. The native side stores
        /// there the address of a UTF-16 result string, which the caller copies and then releases
        /// with RpcUserFreeMem. cb may be null. The marshaller keeps the delegate reachable only
        /// for the length of this call, so the native side must not invoke it after returning.
        /// Callers read the result string for nonzero returns too, because it can carry error
        /// details in JSON.
        /// </summary>
        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "RpcExecuteCommand", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int RpcExecuteCommand(IntPtr contextHandle,
                                          [MarshalAs(UnmanagedType.LPWStr)] string serviceProvider,
                                          uint command,
                                          [MarshalAs(UnmanagedType.LPWStr)] string message,
                                          [MarshalAs(UnmanagedType.FunctionPtr)] CommandCallback cb, // Delegate that uses a cdecl calling convention.
                                          [Out] IntPtr result);

        /// <summary>
        /// method used to run a command in a native library
        /// </summary>
        /// <param name="contextHandle">pointer of the client context handle</param>
        /// <param name="serviceProvider">service to direct the command to</param>
        /// <param name="command">command for a given service provider</param>
        /// <param name="message">string containing information for execution of a given command</param>
        /// <param name="cb">callback for progress of command</param>
        /// <param name="result">returned data by service</param>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Errors Document.</returns>
        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "ExecuteCommand", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int ExecuteCommand(IntPtr contextHandle,
                                          [MarshalAs(UnmanagedType.LPWStr)] string serviceProvider,
                                          uint command,
                                          [MarshalAs(UnmanagedType.LPWStr)] string message,
                                          [MarshalAs(UnmanagedType.FunctionPtr)] CommandCallback cb, // Delegate that uses a cdecl calling convention.
                                          [Out] IntPtr result);
        /// <summary>
        /// method to deallocate memory created by the server
        /// </summary>
        /// <param name="ptr">pointer containing address to memory created from the server</param>
        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "RpcUserFreeMem", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void RpcUserFreeMem(IntPtr ptr);

        [DllImport("NativeRpcClient", CharSet = CharSet.Unicode, EntryPoint = "RpcUserAllocMem", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr RpcUserAllocMem(uint size);
    }
}
