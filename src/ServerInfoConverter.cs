using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// Json to class converter for deserializing the JSON from the Rpc server on OpenRpcConnection
    /// </summary>
    public class ServerInfoConverter : JsonConverter
    {
        private const string VersionKey = "Version";
        /// <summary>
        /// False keeps Newtonsoft.Json from ever calling WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Cannot write
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("WriteJson not implemented");
        }

        /// <summary>
        /// Reads a ServerInfo from a json object, throws when the json is not an object of the supported type
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Set up empty instance to return
            ServerInfo serverInfo = new ServerInfo();

            // Check type and data
            if (reader.TokenType == JsonToken.StartObject && CanConvert(objectType))
            {
                // Convert to a dictionary so we can process the Version string
                var si = serializer.Deserialize<Dictionary<string, string>>(reader);
                // Values are read as strings, so a nested object or array anywhere in the reply
                // throws. The key match is case-sensitive. A missing "Version" key yields a
                // ServerInfo with a null version.
                if (si.TryGetValue(VersionKey, out string version))
                {
                    serverInfo = new ServerInfo(version);
                }
            }
            else
            {
                // Reached for anything but a JSON object. OpenConnection catches this and sets
                // RpcServerInfo to null.
                throw new Exception(NotSupportedException);
            }
            return serverInfo;
        }

        /// <summary>
        /// Type to convert
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(ServerInfo));
        }

        public const string NotSupportedException = "ServerInfoConverter can only convert json objects to type ServerInfo";
    }
}
