// Stand-in for the Dynamic.Json package: DJson.Parse gives a dynamic view of a JSON text (numbers as decimal).
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;

namespace Dynamic.Json
{
    public static class DJson
    {
        public static dynamic Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            using (var document = JsonDocument.Parse(json))
                return Convert(document.RootElement);
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return new DJsonObject(element.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value)));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return element.GetDecimal();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public class DJsonObject : DynamicObject
    {
        private readonly Dictionary<string, object> values;

        public DJsonObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            values[binder.Name] = value;
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            values.TryGetValue(indexes[0]?.ToString() ?? "", out result);
            return true;
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            values[indexes[0]?.ToString() ?? ""] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames() => values.Keys;
    }
}
