/*
 * Sends a request string to a terminal over its AIDL setting by wrapping it in a JSON envelope,
 * and returns the msg field of the JSON reply. DoTrans runs PackJson, passes the JSON text to
 * AidlSetting.DoTrans, then runs UnpackJson on the answer. AbortTransAidl forwards a cancel to the
 * same setting. The two DataContract classes fix the JSON member names, and _request and _response
 * are replaced on every call.
 */
using System;
using System.Text;
using POSLink2.CommSetting;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace POSLink2
{
    class AidlCommunication
    {
        private AidlSetting _aidlSetting;
        private AidlJsonPacker _request;
        private AidlJsonUnpacker _response;

        private Log _log = new Log();

        public AidlCommunication(Terminal terminal)
        {
            // Explicit cast: a CommSetting of another type throws InvalidCastException here, while
            // a null setting stays null and makes DoTrans return null.
            _aidlSetting = (AidlSetting)terminal.CommSetting;
        }

        public string DoTrans(string request)
        {
            if (_aidlSetting == null)
                return null;

            string requestMessage = PackJson(request);
            string responseMessage = _aidlSetting.DoTrans(requestMessage);
            // A null or empty reply, or one that deserializes to no object, gives null rather than
            // an exception.
            responseMessage = UnpackJson(responseMessage);

            return responseMessage;
        }
        public void AbortTransAidl()
        {
            if (_aidlSetting != null)
            {
                _aidlSetting.AbortTrans();
            }
        }
        /// 封包Json
        private string PackJson(string request)
        {
            _request = new AidlJsonPacker();
            _request.Message = request;
            _request.Version = Common.Version;

            if (_aidlSetting == null)
                return null;

            _request.PackageName = _aidlSetting.PackageName;

            var ms = new MemoryStream();

            var type = _request.GetType();
            var jsonSerializerSettings = new DataContractJsonSerializerSettings
            {
                EmitTypeInformation = EmitTypeInformation.Never
            };
     var jsonSerializer = new DataContractJsonSerializer(type, jsonSerializerSettings);

            jsonSerializer.WriteObject(ms, _request);

            byte[] jsonBytes = new byte[ms.Length];//Json出來的資料
            ms.Position = 0;
            ms.Read(jsonBytes, 0, (int)ms.Length);

            // DataContractJsonSerializer writes '/' as '\/', and the Replace turns it back, so a
            // message containing a/b is sent as a/b.
            return Encoding.UTF8.GetString(jsonBytes).Replace("\\/", "/");
        }

        /// 解封包Json
        private string UnpackJson(string response)
        {
            if (string.IsNullOrEmpty(response))
                return null;
            // Each character of the reply becomes exactly one byte before the serializer reads the
            // stream.
            byte[] responseBytes = Encoding.GetEncoding("iso-8859-1").GetBytes(response);

            DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(new AidlJsonUnpacker().GetType());

            MemoryStream msUnpacker = new MemoryStream(responseBytes);
            _response = jsonSerializer.ReadObject(msUnpacker) as AidlJsonUnpacker;

            if (_response == null)
                return null;

            return _response.msg;
        }
    }

    /// 序列化類
    [DataContract]
    class AidlJsonPacker
    {
        internal string Message { get; set; }

        /// <summary>
        /// Order 1 to 3 fixes the key order as msg, version, app_unique, e.g.
        /// {"msg":"...","version":"1.62","app_unique":"..."}, and EmitDefaultValue = false leaves
        /// out any member whose value is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string msg { get => Message; set => Message = value; }

        internal string Version { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 2)]
        internal string version { get => Version; set => Version = value; }

        internal string PackageName { get; set; }

        [DataMember(EmitDefaultValue = false, Order = 3)]
        internal string app_unique { get => PackageName; set => PackageName = value; }
    }

    /// 解序列化類
    [DataContract]
    class AidlJsonUnpacker
    {
        internal string Message { get; set; }

        /// <summary>
        /// Only msg is read from the reply JSON, and any other members are ignored by the
        /// serializer.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        internal string msg { get => Message; set => Message = value; }
    }
}
