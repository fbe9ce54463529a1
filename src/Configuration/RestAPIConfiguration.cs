/*
 * Loads the REST service settings from a JSON file and decrypts the admin password, with the
 * lower-cased user name as salt and a 128-bit key. The folder and file name are each taken in turn
 * from FromFile, then from IConfiguration keys, then from fixed defaults. Loading runs in the
 * constructor and again on each FromFile call, so a missing or unreadable file throws from either
 * place.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GaldaLor.DataProtection.Common.Utils.Cryptography;

namespace GaldaLor.DataProtection.Common.Utils.Configuration
{
    public class RestAPIConfiguration : IRestAPIConfiguration
    {
        private const string DEFAULT_PATH = @"/opt/galdalor/controlplane/conf";
        private const string DEFAULT_CONFIG_FILE_NAME = "restservice.conf";

        private const string CONFIG_PATH_KEY = "RestAPIConfigfPath";
        private const string CONFIG_FILE_NAME_KEY = "RestAPIConfigFileName";

        private readonly IConfiguration? config;
        private string configFileName;
        private string configFolderPath;
        private ICryptoService cryptoService;

        public RestAPIConfiguration(ICryptoService? cryptoService = null, IConfiguration? config = null)
        {
            this.cryptoService = cryptoService;
            this.config = config;

            InitializeConfig();
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can be called only through an
        /// IRestAPIConfiguration reference. It returns the same instance.
        /// </summary>
        IRestAPIConfiguration IRestAPIConfiguration.FromFile(string path, string fileName)
        {
            configFolderPath = path;
            configFileName = fileName;

            InitializeConfig();

            return this;
        }

        public RestAPIConfigParameter ConfigParameters { get; private set; }

        private void InitializeConfig()
        {
            string filePath = Path.Combine(GetFolderPath(), GetFileName());

            // Falls back to the factory when no service was injected; once assigned, the service
            // is kept for later reloads.
            cryptoService ??= CryptoFactory.Create();

            ConfigParameters = JsonConvert.DeserializeObject<RestAPIConfigParameter>(File.ReadAllText(filePath));
            // The salt is the lowered user name, so "Admin" and "admin" decrypt alike. A missing
            // user field throws here.
            string clearPassword = cryptoService.Decrypt(ConfigParameters.RestServiceAdminPassword, ConfigParameters.User.ToLower(), use128BitKey: true);

            ConfigParameters.RestServiceAdminPassword = clearPassword;
        }

        private string GetFolderPath()
        {
            var folder = configFolderPath;

            // Configuration is read only when FromFile gave no folder. A blank value from either
            // source ends in DEFAULT_PATH.
            if (config is not null && string.IsNullOrEmpty(configFolderPath))
            {
                folder = config.GetValue<string>(CONFIG_PATH_KEY);
            }

            return string.IsNullOrWhiteSpace(folder) ? DEFAULT_PATH : folder;
        }

        private string GetFileName()
        {
            var name = configFileName;

            if (config is not null && string.IsNullOrEmpty(configFileName))
            {
                name = config.GetValue<string>(CONFIG_FILE_NAME_KEY);
            }

            return string.IsNullOrWhiteSpace(name) ? DEFAULT_CONFIG_FILE_NAME : name;
        }
    }
}
