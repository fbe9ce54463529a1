/*
 * Maps the REST service's JSON config keys onto properties. After loading, RestAPIConfiguration
 * replaces the encrypted admin password with its decrypted form.
 */
using Newtonsoft.Json;

namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    public class RestAPIConfigParameter
    {
        [JsonProperty("restServiceAdminPassword")]
        public string RestServiceAdminPassword { get; set; }
        [JsonProperty("user")]
        public string User { get; set; }
        [JsonProperty("servername")]
        public string ServerName { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
