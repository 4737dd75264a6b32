/*
 * Two extension helpers: a deep copy made by a JSON round trip, and a helper that takes the last
 * characters of a string.
 */
using Newtonsoft.Json;

namespace telviRo.Common.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// 经 JSON 的深拷贝
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            // Only what Json.NET serializes by default survives the copy. A null source comes back
            // as default(T).
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// 末尾 length 个字符(如卡号后四位)
        /// </summary>
        public static string GetLast(this string source, int length)
        {
            // Null, and strings no longer than length, come back unchanged; "ABCDEFG".GetLast(4)
            // gives "DEFG". A negative length reaches Substring and throws.
            if (source == null || source.Length <= length) return source;
            return source.Substring(source.Length - length);
        }
    }
}
