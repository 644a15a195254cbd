// Stand-in for the JsonFx library's reader, handing on to System.Text.Json: objects become
// Dictionary<string, object>, arrays object[], whole numbers int (long when too large), other
// numbers double, then strings, booleans and null.
using System.Linq;
using System.Text.Json;

namespace JsonFx.Json
{
    public class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            using (JsonDocument document = JsonDocument.Parse(value))
                return (T)Convert(document.RootElement);
        }

        private static object Convert(JsonElement element)
        {
            int whole;
            long large;
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(Convert).ToArray();
                case JsonValueKind.Number:
                    if (element.TryGetInt32(out whole))
                        return whole;
                    if (element.TryGetInt64(out large))
                        return large;
                    return element.GetDouble();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
