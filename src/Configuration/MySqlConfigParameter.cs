/*
 * Holds MySQL connection settings deserialized from JSON; port may be absent and then stays null.
 */
namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    public class MySqlConfigParameter
    {
        public string user { get; set; }
        public string password { get; set; }
        public int? port { get; set; }
        public string server { get; set; }
        public string database { get; set; }
    }
}
