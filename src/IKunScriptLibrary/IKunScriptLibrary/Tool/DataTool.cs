/*
 * Converts objects to and from JSON text with Newtonsoft.Json. Any deserialization failure becomes
 * null, so callers test for null instead of catching exceptions.
 */
using Newtonsoft.Json;

namespace IKunScriptLibrary
{
    public class DataTool{
        /// <summary>
        /// 将对象类型的数据序列化为Json数据格式
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToJSON(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        /// <summary>
        /// 将json格式的数据反序列化为指定类型的数据
        /// </summary>
        /// <param name="input">json格式的数据</param>
        /// <returns></returns>
        public static T FromJSON<T>(string input) where T : class
        {
            // Malformed input is swallowed here. InspectLatestVersion and Json_to_obj receive the
            // null result instead of an exception.
            try
            {
                return JsonConvert.DeserializeObject<T>(input);
            }
            catch
            {

            }

            return null;
        }
    }
}
