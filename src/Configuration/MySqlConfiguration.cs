using Newtonsoft.Json;
using GaldaLor.DataProtection.Common.Utils.Cryptography;

namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    /// <summary>
    /// Lazily loads the MySQL settings and, once a load succeeds, keeps them with the password
    /// already decrypted.
    /// </summary>
    public static class MySqlConfiguration
    {
        private static MySqlConfigParameter mySqlConfigParameter;

        public static MySqlConfigParameter GetMySqlConfiguration()
        {
            if (mySqlConfigParameter is null)
            {
                return InitializeConfig(new CryptoService());
            }

            return mySqlConfigParameter;
        }

        private static MySqlConfigParameter InitializeConfig(ICryptoService cryptoService)
        {
            const string filePath = @"/etc/mysql/passwd.conf";
            var configParameter = JsonConvert.DeserializeObject<MySqlConfigParameter>(File.ReadAllText(filePath));
            // The user name serves as the salt, so changing the user in the file requires
            // re-encrypting the password.
            string password = cryptoService.Decrypt(configParameter.password, configParameter.user, use128BitKey: true);

            configParameter.password = password;
            // Cached only once the password is decrypted, so a failed load is retried on the next call.
            mySqlConfigParameter = configParameter;

            return mySqlConfigParameter;
        }
    }

    public interface IMySqlConfiguration
    {
        MySqlConfigParameter GetMySqlConfiguration(ICryptoService cryptoService);
    }
}
