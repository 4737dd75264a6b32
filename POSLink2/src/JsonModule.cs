/*
 * Defines the data-contract shape of an outgoing JSON request and pulls the command name and the
 * raw properties text out of a received message by string searching rather than deserializing.
 * Both extractors first narrow the message through GetJsonModule to one object inside the outer
 * array, and any failed lookup yields an empty string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace POSLink2
{
    //傳送請求時題包格式
    [DataContract]
    [KnownType(typeof(Manage.ResourceFileData))]
    internal class JsonModule
    {
        /// <summary>
        /// EmitDefaultValue false leaves a null value out of the output; Order writes command
        /// before properties.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string command { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        internal object properties { get; set; }

        internal static string GetCommandName(string sourceMsg)
        {
            string jsonModule = GetJsonModule(sourceMsg);
            if (string.IsNullOrEmpty(jsonModule))
            {
                return "";
            }

            string _command = "";
            // Adding 10 skips the ten characters of "command": so the index lands on the value's
            // opening quote, which needs no space after the colon; in {"command":"Ping"} the text
            // between the two quotes gives Ping.
            int cmdBeginIndex = jsonModule.IndexOf("\"command\":") + 10;
            int cmdEndIndex = jsonModule.IndexOf('\"', cmdBeginIndex + 1);
            if (cmdBeginIndex >= 0 && cmdEndIndex > 0 && cmdEndIndex > cmdBeginIndex)
            {
                _command = jsonModule.Substring(cmdBeginIndex + 1, cmdEndIndex - cmdBeginIndex - 1);
            }
            else
            {
                return "";
            }

            return _command;
        }

        internal static string GetProperties(string sourceMsg)
        {
            string jsonModule = GetJsonModule(sourceMsg);
            if (string.IsNullOrEmpty(jsonModule))
            {
                return "";
            }
            // Dropping the outer braces makes the last remaining '}' the one that closes the
            // properties value, and adding 13 skips "properties": so that
            // {"command":"Ping","properties":{"a":1}} yields {"a":1}.
            jsonModule = jsonModule.Substring(1, jsonModule.Length - 2);
            string _properties = "";
            int propBeginIndex = jsonModule.IndexOf("\"properties\":") + 13;
            int propEndIndex = jsonModule.LastIndexOf('}');
            if (propBeginIndex >= 0 && propEndIndex > 0 && propEndIndex > propBeginIndex)
            {
                _properties = jsonModule.Substring(propBeginIndex, propEndIndex - propBeginIndex + 1);
            }
            else
            {
                return "";
            }

            return _properties;
        }

        /// <summary>
        /// Keeps the span from the first '[' to the last ']', then within it from the first '{' to
        /// the last '}'; a missing or reversed pair returns an empty string.
        /// </summary>
        private static string GetJsonModule(string sourceMsg)
        {
            string result = "";
            int arrBeginIndex = sourceMsg.IndexOf('[');
            int arrEndIndex = sourceMsg.LastIndexOf(']');
            if (arrBeginIndex >= 0 && arrEndIndex > 0 && arrEndIndex > arrBeginIndex)
            {
                result = sourceMsg.Substring(arrBeginIndex, arrEndIndex - arrBeginIndex + 1);
            }
            else
            {
                return "";
            }

            arrBeginIndex = result.IndexOf('{');
            arrEndIndex = result.LastIndexOf('}');
            if (arrBeginIndex >= 0 && arrEndIndex > 0 && arrEndIndex > arrBeginIndex)
            {
                result = result.Substring(arrBeginIndex, arrEndIndex - arrBeginIndex + 1);
            }
            else
            {
                return "";
            }

            return result;
        }
    }

    [DataContract]
    [KnownType(typeof(JsonModule))]
    internal class JsonRequestMainModule
    {
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string version { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        internal List<object> request { get; set; }
    }
}
