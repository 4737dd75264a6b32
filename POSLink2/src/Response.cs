/*
 * Base class for command responses, holding the response code and message shared by every
 * subclass. The internal lower-case properties are the JSON data members filled by the
 * DataContract serializer. The public properties expose the same two fields to callers. Subclasses
 * implement UnPackJson, while UnPackSingleJson extracts a JSON fragment and deserialises it into a
 * given type.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace POSLink2
{
    [DataContract]
    [ComVisible(true)]
    [Guid("46FFBEE8-E48D-448B-8942-DF7B94FB6C62")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public abstract class Response
    {        
        protected string _responseCode;
        protected string _responseMessage;
       
        /// <summary>
        /// EmitDefaultValue false omits a null code when serialising, and Order puts the code
        /// before the message.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string responseCode
        {
            get
            {
                return _responseCode;
            }
            set
            {
                _responseCode = value;
            }
        }
        
        [DataMember(EmitDefaultValue = false, Order = 2)]        
        internal string responseMessage
        {
            get
            {
                return _responseMessage;
            }
            set
            {
                _responseMessage = value;
            }
        }

        internal abstract bool UnPackJson(byte[] buffer);

        /// <summary>
        /// Returns null when JsonModule.GetProperties yields null or an empty string. Otherwise the
        /// text becomes ISO-8859-1 bytes read by a serializer for type, so the caller must cast the
        /// result to that type.
        /// </summary>
        internal static object UnPackSingleJson(string sourceStr, Type type)
        {
            string response = JsonModule.GetProperties(sourceStr);
            
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }
            
            byte[] resultBuffer = Encoding.GetEncoding("iso-8859-1").GetBytes(response);
                        
            DataContractJsonSerializer ser = new DataContractJsonSerializer(type);

            MemoryStream stream = new MemoryStream(resultBuffer);
            return ser.ReadObject(stream);
        }


        // Multi
        internal static object[] UnPackMultipleCommandJson()
        {

            return null;
        }

        public string ResponseCode
        {
            get
            {
                return _responseCode;
            }
            set
            {
                _responseCode = value;
            }
        }
        
        public string ResponseMessage
        {
            get
            {
                return _responseMessage;
            }
            set
            {
                _responseMessage = value;
            }
        }
    }
}
