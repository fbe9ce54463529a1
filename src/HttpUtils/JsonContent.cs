using System.Text;
using Newtonsoft.Json;

namespace GaldaLor.DataProtection.Common.Utils.HttpUtils
{
    /// <summary>
    /// An object serialized with Newtonsoft.Json, sent as application/json.
    /// </summary>
    public class JsonContent : StringContent
    {
        public JsonContent(object value) : base(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json")
        {
        }
    }
}
