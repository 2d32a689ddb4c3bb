/*
 * Command-line example that runs one command against the SysInfo endpoint. It checks the
 * arguments, opens the cached client's connection and prints the host version. It then passes the
 * provider, JSON message and command number to RpcClientUtil and prints the returned token
 * compactly. An HsaClientException is reported with its message, hex HResult and every Data entry.
 * The exit code is 2 for bad usage, 1 for a failed open or a thrown client exception, and 0 on
 * success, and the finally block closes the connection on each of those exits.
 */
using Ixvevo.Bridge.Client;
using Ixvevo.Bridge.Client.Exceptions;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RpcClientExample
{
    /// <summary>
    /// Runs one command through the SysInfo endpoint and prints its result
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // The command number must parse as uint, so "-1" or "7x" also lead to the usage text.
            if (args.Length < 3 || !uint.TryParse(args[1], out uint command))
            {
                Console.Error.WriteLine("usage: RpcClientExample.exe <service provider> <command number> <JSON message>");
                return 2;
            }

            RpcClient client = RpcClient.GetClientForEndpoint(RpcClient.SysInfoEndpoint);
            try
            {
                int status = client.OpenConnection(out ServerInfo serverInfo);
                if (status != 0)
                {
                    Console.WriteLine("OpenConnection failed with status " + status);
                    return 1;
                }
                Console.WriteLine("Server version: " + serverInfo?.ServerVersion);

                var utilHelper = new UtilHelper(DiagnosticsEventSource.Log, new Dictionary<int, string>());
                JToken result = await RpcClientUtil.RunDesktopExtensionCommandAsync<JToken>(client, utilHelper, DiagnosticsEventSource.Log,
                                                                                           args[0], args[2], command, RpcClientConstants.ResultJsonName);
                Console.WriteLine("Result: " + result?.ToString(Formatting.None));
                return 0;
            }
            catch (HsaClientException e)
            {
                // X8 pads the HResult to eight hex digits, so 1722 prints as 0x000006BA.
                Console.WriteLine(string.Format("Error: {0} (HResult 0x{1:X8})", e.Message, e.HResult));
                foreach (DictionaryEntry entry in e.Data)
                {
                    Console.WriteLine(string.Format("  {0}: {1}", entry.Key, entry.Value));
                }
                return 1;
            }
            finally
            {
                client.CloseConnection();
            }
        }
    }
}
