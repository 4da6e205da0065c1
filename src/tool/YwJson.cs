/*
 * Deserializes JSON text into a requested type through Newtonsoft.Json's JsonConvert.
 */
using Newtonsoft.Json;

namespace com.rallarex.working.tool
{
    public class YwJson
    {
        public static T JsonParse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
