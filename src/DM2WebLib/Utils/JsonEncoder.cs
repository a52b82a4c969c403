using Newtonsoft.Json;

namespace DM2WebLib.Utils
{
    public static class JsonEncoder
    {
        /// <summary>
        /// JSON text of obj; indented when indent is set, without null members when ignoreNulls is set.
        /// </summary>
        public static string encode(object obj, bool indent, bool ignoreNulls)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include
            };
            return JsonConvert.SerializeObject(obj, indent ? Formatting.Indented : Formatting.None, settings);
        }
    }
}
