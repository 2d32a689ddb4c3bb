using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// A class for communicating with RPC server
    /// </summary>
    public class RpcClient
    {
        /// <summary>
        /// The endpoint name of the RPC service for SysInfo services
        /// </summary>
        public const string SysInfoEndpoint = "HPSysInfoRpcEndpoint";
        /// <summary>
        /// The endpoint name of the RPC service for AppHelper service
        /// </summary>
        public const string AppHelperEndpoint = "HPAppHelperRpcEndpoint";
        /// <summary>
        /// The endpoint name of the RPC service for Network service
        /// </summary>
        public const string NetworkEndpoint = "HPNetworkRpcEndpoint";
        /// <summary>
        /// The endpoint name of the RPC service for OMEN service calls
        /// </summary>
        public const string OmenEndpoint = "HPOmenRpcEndpoint";
        /// <summary>
        /// The endpoint name of the RPC service for Diagnostics service
        /// </summary>
        public const string DiagnosticsEndpoint = "HPDiagnosticsRpcEndpoint";
        /// <summary>
        /// The endpoint name of the RPC service for Analytics service
        /// </summary>
        public const string AnalyticsEndpoint = "HPAnalyticsRpcEndpoint";
        /// <summary>
        /// The exeption message thrown when a RPC endpoint name is supplied
        /// that does not match one listed above in the supported endpoints
        /// </summary>
        public const string UnrecognizedRpcEndpointException = "Unrecognized RPC endpoint name";

        // GetServerInfo size max value
        private const int ServerInfoMaxSize = 128;

        // Error code thrown for invalid connection handle
        private const int InvalidHandle = 6;

        // Dictionary of endpoints to loggers
        private static readonly Lazy<Dictionary<string, IHsaEventSource>> loggers = new Lazy<Dictionary<string, IHsaEventSource>>(() =>
        {
            // AnalyticsEndpoint and any name not listed here fall back to the Diagnostics logger
            // in the constructor.
            return new Dictionary<string, IHsaEventSource>
            {
                {RpcClient.SysInfoEndpoint, SystemInformationEventSource.Log},
                {RpcClient.AppHelperEndpoint, ApplicationHelperEventSource.Log},
                {RpcClient.NetworkEndpoint, NetworkEventSource.Log},
                {RpcClient.OmenEndpoint, OmenEventSource.Log},
                {RpcClient.DiagnosticsEndpoint, DiagnosticsEventSource.Log}
            };
        });


        // RpcClient instances are cached because to each service with a unique instance of a client because there can 
        // be at most one connection made for a service that does all calls across Health & Wellness
        private static ConcurrentDictionary<string, RpcClient> clients = new ConcurrentDictionary<string, RpcClient>();

        // The name of the service that the RpcClient connects to
        private string endpoint;
        // The Id passed to the server for identifying the client
        private string clientId;
        // The connection handle used to indentify the RPC connection with a given server endpoint
        private IntPtr pBindingHandle;
        // Position of ClientContextHandle struct
        private IntPtr ppContextHandle;
        // State of connection to endpoint
        private bool connectionOpen;
        // Commands past the open check that still use the handles
        private int runningCommands;

        // Logging 
        private IHsaEventSource Logger;

        /// <summary>
        /// Use this to get a client for the supplied endpoint (e.g. SysInfo endpoint)
        /// </summary>
        /// <param name="rpcEndpoint">the application for rpc calls to server</param>
        /// <param name="id">any value to help uniquely identitify the requesting process, may be null</param>
        /// <returns>a singleton instance of a client for the provided endpoint</returns>
        public static RpcClient GetClientForEndpoint(string rpcEndpoint, string id)
        {
            if (!string.IsNullOrEmpty(rpcEndpoint))
            {
                // GetOrAdd with a value argument builds a new RpcClient on every call, even on a
                // cache hit. The extra instance is dropped, and its finalizer only logs, because
                // it never opened or allocated anything. The key is the exact endpoint string.
                return clients.GetOrAdd(rpcEndpoint, new RpcClient(rpcEndpoint, id));
            }
            // A null or empty endpoint yields null rather than an exception, so callers must check
            // the result.
            return null;
        }

        /// <summary>
        /// Returns a client for the provided endpoint
        /// </summary>
        /// <param name="rpcEndpoint">the appplication for rpc calls to server</param>
        /// <returns></returns>
        public static RpcClient GetClientForEndpoint(string rpcEndpoint)
        {
            if (!string.IsNullOrEmpty(rpcEndpoint))
            {
                return clients.GetOrAdd(rpcEndpoint, new RpcClient(rpcEndpoint));
            }
            return null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rpcEndpoint">supported endpoint name</param>
        /// <param name="id">the id passed to the server, may be null</param>
        private RpcClient(string rpcEndpoint, string id = null) 
        {
            this.endpoint = rpcEndpoint;
            this.Logger = loggers.Value.ContainsKey(endpoint) ? loggers.Value[endpoint] : loggers.Value[DiagnosticsEndpoint] ;

            // Without an id from the caller the client identifies itself with this fixed id.
            this.clientId = id ?? "debug";

            // default Handles
            pBindingHandle = IntPtr.Zero;
            // Zero means "not allocated"; AllocateHandles and DeallocateHandles decide on this
            // alone.
            ppContextHandle = IntPtr.Zero;
            connectionOpen = false;

            // create server info inctance
            RpcServerInfo = new ServerInfo();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~RpcClient()
        {
            // Cached instances stay referenced by the static dictionary and are never removed, so
            // only discarded GetOrAdd instances reach this finalizer.
            CloseConnection();
        }

        /// <summary>
        /// Rpc Server info property
        /// </summary>
        public ServerInfo RpcServerInfo { get; private set; }

        /// <summary>
        /// Method used to open contact with the service and allocates memory for binding handle, client context, and additional data
        /// </summary>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Errors Document.</returns>
        public int OpenConnection()
        {
            int status = 0;

            // The same lock guards CloseConnection and the open check in ExecuteCommand, so state
            // changes to one client are serialized.
            lock (this)
            {
                // Runs before the open check so that a reopen after CloseConnection, which frees
                // both slots, gets fresh memory. It does nothing when the slots already exist.
                AllocateHandles();

                // When the connection is already open there is no native call and status stays 0,
                // so repeated calls report success cheaply.
                if (!connectionOpen)
                {
                    // The same ServerInfoMaxSize is passed as the buffer size, so a longer server
                    // reply cannot be returned in full.
                    StringBuilder serverInfo = new StringBuilder(ServerInfoMaxSize);
                    // open connection 
                    status = NativeMethods.OpenRpcConnection(this.endpoint, this.clientId, ServerInfoMaxSize, serverInfo, this.pBindingHandle, this.ppContextHandle);

                    // if we recevived back a returned serverInfo
                    if (status == 0 && serverInfo.Length > 0)
                    {
                        try
                        {
                            // Only a successful open with a non-empty reply replaces
                            // RpcServerInfo. Otherwise it keeps its earlier value, initially a
                            // ServerInfo with a null version.
                            RpcServerInfo = JsonConvert.DeserializeObject<ServerInfo>(serverInfo.ToString(), new ServerInfoConverter());
                        }
                        catch (Exception e)
                        {
                            Logger.Error(string.Format("Deserializing ServerInfo json failed with message: {0}", e.Message));
                            // After a parse failure RpcServerInfo is null, not empty, yet the
                            // connection still counts as open.
                            RpcServerInfo = null;
                        }
                        
                    }

                    // Only status 0 marks the connection open. On failure the handle slots stay
                    // allocated until CloseConnection frees them.
                    connectionOpen = (status == 0);
                    Logger.Info("RpcClient.OpenRpcConnection returning with status " + status.ToString());
                }
            }

            return status;
        }
        public int OpenConnection(out ServerInfo serverInfo)
        {
            int status = OpenConnection();

            // Returns whatever RpcServerInfo holds, which is the value from an earlier open when
            // the connection was already open, or null after a parse failure.
            serverInfo = RpcServerInfo;

            return status;
        }
        /// <summary>
        /// method to closed made rpc connection, deallocates memory created from opening, data clean up
        /// </summary>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Errors Document.</returns>
        public int CloseConnection()
        {
            int status = 0;

            lock (this)
            {
                // Waits for running commands, which still use the handles closed and freed below.
                while (runningCommands > 0)
                {
                    Monitor.Wait(this);
                }
                // The native close runs only for an open connection, but the slots below are freed
                // in every case, including after a failed open.
                if (connectionOpen)
                {
                    // close connection
                    status = NativeMethods.CloseRpcConnection(pBindingHandle, ppContextHandle);
                    // Cleared whatever the close status is, so a failed close is not retried.
                    connectionOpen = false;
                }
                Logger.Info("RpcClient.CloseRpcConnection returning with status " + status.ToString());
                // delete binding and context handles
                DeallocateHandles();
            }
            return status;
        }

        /// <summary>
        /// Run the supplied service command
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="command"></param>
        /// <param name="message"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        public async Task<RpcClientResult> ExecuteCommandAsync(string serviceProvider, uint command, string message, RpcProgressCallback cb)
        {
            // Need to wrap ExecuteCommand in a task because it will call the CommandCallback cb on the caller's thread and the caller
            // does not have control of its own message pump.
            return await Task.Run(() =>
            {
                RpcClientResult cr = new RpcClientResult();
                // This overload has no stale-handle retry; only the overloads without a callback
                // reconnect.
                cr.Status = ExecuteCommand(serviceProvider, command, message, cb, out cr.Message);
                return cr;
            });
        }
        public async Task<RpcClientResult> ExecuteCommandAsync(string serviceProvider, uint command, string message)
        {
            return await Task.Run(() =>
            {
                RpcClientResult cr = new RpcClientResult();
                cr.Status = ExecuteCommand(serviceProvider, command, message, null, out cr.Message);

                // if there was a connection error and it is due to bad state just attempt to reconnect
                // this is put in to attempt to fix issues with state if client fails to close the rpc connection 
                // on exit e.g crash os neglect this will be handled
                if (cr.Status == RpcClient.InvalidHandle)
                {
                    // Forces OpenConnection past its already-open check. The same allocated slots
                    // are handed to the native open again.
                    lock (this)
                    {
                        connectionOpen = false;
                        OpenConnection();
                    }
                    // The retry result replaces the first one. If the reopen failed, this returns
                    // ConnectionNotOpen. A second InvalidHandle is returned unchanged.
                    cr.Status = ExecuteCommand(serviceProvider, command, message, null, out cr.Message);
                }
                return cr;
            });

        }

        /// <summary>
        /// method used to call the service after connection to endpoint is made, function allocates and deallocates memory
        /// </summary>
        /// <param name="serviceProvider">the application to make RPC endpoint server command</param>
        /// <param name="command">command to be passed to the service provider</param>
        /// <param name="message">string containing information for execution of a given RPC command</param>
        /// <param name="cb">progress callback between client and server</param>
        /// <param name="response">data returned from either server or client</param>
        /// <returns>Zero means success.Non-zero indicates an error.See Client Server Document.</returns>
        public int ExecuteCommand(string serviceProvider, uint command, string message, RpcProgressCallback cb, out string response)
        {
            IntPtr pResult = IntPtr.Zero;
            int err = 0;
            response = null;

            // validate inputs
            if (String.IsNullOrEmpty(serviceProvider) || message == null)
            {
                Logger.Error(ClientErrors.Errors[ClientErrors.NullParameter]);
                return ClientErrors.NullParameter;
            }

            // Only the open check is under the lock. The native call below runs outside it, so
            // commands on one client are not serialized by this class; CloseConnection waits for
            // the commands counted here.
            lock (this)
            {
                // check to see if connection is still open
                if (!connectionOpen)
                {
                    Logger.Error(ClientErrors.Errors[ClientErrors.ConnectionNotOpen]);
                    return ClientErrors.ConnectionNotOpen;
                }
                runningCommands++;
            }

            // allocate space for result
            try
            {
                // A pointer-sized slot (8 bytes in a 64-bit process, 4 in a 32-bit one) into which
                // the native call writes the address of its result string.
                pResult = Marshal.AllocHGlobal(Marshal.SizeOf(pResult));
            }
            catch (OutOfMemoryException)
            {
                Logger.Error(ClientErrors.Errors[ClientErrors.OutOfMemory]);
                EndCommand();
                return ClientErrors.OutOfMemory;
            }

            try
            {
                // ppContextHandle points at the slot the native open filled. The command takes the
                // handle value stored there.
                IntPtr ppContextHandleDeref = Marshal.PtrToStructure<IntPtr>(this.ppContextHandle);

                // wrapper function forwards to supplied callback but eats exceptions so they don't jump client control flow
                CommandCallback ccb = null;
                if (cb != null)
                {
                    // Exceptions from the supplied callback are logged and dropped, so they never
                    // propagate back through the native call.
                    ccb = (data) =>
                    {
                        try
                        {
                            cb(data);
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Supplied callback threw exception: " + e.Message);
                        }
                    };
                }
                // execute server rpc and store result accordingly
                err = NativeMethods.RpcExecuteCommand(ppContextHandleDeref, serviceProvider, command, message, ccb, pResult);

                // Read even when err is nonzero, because error responses carry JSON details.
                // PtrToStringUni returns null for a zero address.
                IntPtr pResultDeref = Marshal.PtrToStructure<IntPtr>(pResult);
                response = Marshal.PtrToStringUni(pResultDeref);
                // The string is copied into managed memory first, so the native buffer can be
                // released right after.
                NativeMethods.RpcUserFreeMem(pResultDeref);

            }
            catch (Exception e)
            {
                // Any managed exception during marshalling or the call becomes this code, and
                // response may then be null.
                err = ClientErrors.ExceptionMakingNativeCall;
                Logger.Error(ClientErrors.Errors[ClientErrors.ExceptionMakingNativeCall] + " - [EXCEPTION MESSAGE] => " + e.Message);
            }
            finally
            {
                // The slot is always freed here. The string it pointed to was released above.
                Marshal.FreeHGlobal(pResult);
                EndCommand();
            }

            return err;
        }

        /// <summary>
        /// Ends a command counted by ExecuteCommand and wakes a CloseConnection waiting for it.
        /// </summary>
        private void EndCommand()
        {
            lock (this)
            {
                runningCommands--;
                Monitor.PulseAll(this);
            }
        }
        /// <summary>
        /// Same single reconnect-and-retry on InvalidHandle as the async overload without a
        /// callback.
        /// </summary>
        public int ExecuteCommand(string serviceProvider, uint command, string message, out string response)
        {
            int status = ExecuteCommand(serviceProvider, command, message, null, out response);

            // if there was a connection error and it is due to bad state just attempt to reconnect
            // this is put in to attempt to fix issues with state if client fails to close the rpc connection 
            // on exit e.g crash os neglect this will be handled
            if (status == InvalidHandle)
            {
                lock (this)
                {
                    this.connectionOpen = false;
                    this.OpenConnection();
                }
                status = ExecuteCommand(serviceProvider, command, message, null, out response);
            }
            return status;
        }
        /// <summary>
        /// method to allocate memory to server only if needed for binding handle or context handle
        /// </summary>
        private void AllocateHandles()
        {
            if (pBindingHandle == System.IntPtr.Zero)
            {
                // Pointer-sized slots into which the native open writes the binding and context
                // handle values.
                pBindingHandle = Marshal.AllocHGlobal(Marshal.SizeOf(pBindingHandle));
            }

            // allocate space for Client Context Handle
            if (ppContextHandle == System.IntPtr.Zero)
            {
                ppContextHandle = Marshal.AllocHGlobal(Marshal.SizeOf(ppContextHandle));
            }
        }

        /// <summary>
        /// Frees and zeroes each slot, so a second call, or the finalizer after CloseConnection,
        /// does nothing.
        /// </summary>
        private void DeallocateHandles()
        {
            if (pBindingHandle != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pBindingHandle);
                pBindingHandle = System.IntPtr.Zero;
            }

            if (ppContextHandle != System.IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ppContextHandle);
                ppContextHandle = System.IntPtr.Zero;
            }
        }
    }
}
