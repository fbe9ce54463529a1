/*
 * Checks that both configuration loaders read JSON settings files whose secrets are stored
 * encrypted with CryptoService, and hand back the clear text. The MySQL loader reads a fixed
 * system path, so the test creates and removes that file itself. The REST loader takes its folder
 * and file name from configuration keys, or from an explicit FromFile call. Each secret is
 * encrypted with the user name as salt and the flag set to true, which is what the loaders are
 * expected to decrypt with.
 */
using GaldaLor.DataProtection.Common.Utils.Configuration;
using GaldaLor.DataProtection.Common.Utils.Cryptography;
using Microsoft.Extensions.Configuration;

namespace GaldaLor.DataProtection.Common.Utils.Tests
{
    public class ConfigurationTests
    {
        private readonly ICryptoService crypto = new CryptoService();

        [Fact]
        public async Task MySqlSettingsLoadOnceTheFileIsThere()
        {
            const string filePath = "/etc/mysql/passwd.conf";
            // The path is fixed, so the test stops rather than overwrite a real file there.
            // ThrowsAny accepts any IOException subtype, such as a missing file or a missing
            // folder.
            Assert.False(File.Exists(filePath), "the test would overwrite " + filePath);
            // Calling once before the file exists also checks that this failed first load does not
            // stick, because the later calls must still succeed.
            Assert.ThrowsAny<IOException>(() => MySqlConfiguration.GetMySqlConfiguration());

            Directory.CreateDirectory("/etc/mysql");
            string password = crypto.Encrypt("dbpass", "dbuser", true);
            File.WriteAllText(filePath, $"{{\"user\":\"dbuser\",\"password\":\"{password}\",\"port\":3306,\"server\":\"db\",\"database\":\"app\"}}");
            try
            {
                // Several callers at first use must all get the loaded settings.
                var start = new Barrier(8);
                var loads = Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
                {
                    start.SignalAndWait();
                    return MySqlConfiguration.GetMySqlConfiguration();
                }, TaskCreationOptions.LongRunning)).ToArray();
                foreach (var settings in await Task.WhenAll(loads))
                {
                    // The password comes back as "dbpass", showing that the loader decrypted the
                    // stored cipher.
                    Assert.Equal(("dbuser", "dbpass", 3306, "db", "app"), (settings.user, settings.password, settings.port, settings.server, settings.database));
                }
            }
            finally
            {
                // Only the file is removed; /etc/mysql stays behind.
                File.Delete(filePath);
            }
        }

        [Fact]
        public void RestSettingsLoadFromConfigurationKeysThenFromFile()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            WriteRestConfig(Path.Combine(folder, "rest.conf"), "first");
            WriteRestConfig(Path.Combine(folder, "other.conf"), "second");
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["RestAPIConfigfPath"] = folder,
                ["RestAPIConfigFileName"] = "rest.conf"
            }).Build();

            // The constructor loads rest.conf from the folder named by the two configuration keys.
            IRestAPIConfiguration restConfig = new RestAPIConfiguration(config: config);
            Assert.Equal(("first", "Admin", "host"), (restConfig.ConfigParameters.RestServiceAdminPassword, restConfig.ConfigParameters.User, restConfig.ConfigParameters.ServerName));

            // FromFile reads a different file and returns its settings, here with the password
            // "second".
            Assert.Equal("second", restConfig.FromFile(folder, "other.conf").ConfigParameters.RestServiceAdminPassword);
            Directory.Delete(folder, true);
        }

        private void WriteRestConfig(string path, string password)
        {
            // The password salt is "admin" in lower case, unlike the "Admin" user field.
            File.WriteAllText(path, $"{{\"restServiceAdminPassword\":\"{crypto.Encrypt(password, "admin", true)}\",\"user\":\"Admin\",\"servername\":\"host\",\"status\":\"up\"}}");
        }
    }
}
