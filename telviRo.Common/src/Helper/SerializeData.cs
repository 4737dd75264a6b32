/*
 * Thin wrappers over Json.NET with default settings. DeserializeObject is an extension on string;
 * Serialize is not.
 */
using Newtonsoft.Json;

namespace telviRo.Common.Helper
{
    public static class SerializeData
    {
        public static T DeserializeObject<T>(this string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        public static string Serialize(object data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
