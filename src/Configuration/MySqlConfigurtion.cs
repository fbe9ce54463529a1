using Newtonsoft.Json;
using GaldaLor.DataProtection.Common.Utils.Cryptography;

namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    /// <summary>
    /// Lazily loads the MySQL settings once per process and keeps them with the password already
    /// decrypted.
    /// </summary>
    public static class MySqlConfiguration
    {
        private static MySqlConfigParameter mySqlConfigParameter;

        public static MySqlConfigParameter GetMySqlConfiguration()
        {
            if (mySqlConfigParameter is null)
            {
                mySqlConfigParameter = new MySqlConfigParameter();
                // The field is assigned before loading, so if loading throws, later calls return
                // the empty parameter object instead of retrying.
                return InitializeConfig(new CryptoService());
            }

            return mySqlConfigParameter;
        }

        private static MySqlConfigParameter InitializeConfig(ICryptoService cryptoService)
        {
            const string filePath = @"/etc/mysql/passwd.conf";
            mySqlConfigParameter = JsonConvert.DeserializeObject<MySqlConfigParameter>(File.ReadAllText(filePath));
            // The user name serves as the salt, so changing the user in the file requires
            // re-encrypting the password.
            string password = cryptoService.Decrypt(mySqlConfigParameter.password, mySqlConfigParameter.user, use128BitKey: true);

            mySqlConfigParameter.password = password;

            return mySqlConfigParameter;
        }
    }

    public interface IMySqlConfiguration
    {
        MySqlConfigParameter GetMySqlConfiguration(ICryptoService cryptoService);
    }
}
