/*
 * Reads and writes appSettings entries in the config file at a given path, reopening that file on
 * every call so each read sees the latest saved values.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Resources;

namespace GarlaRel.Manager
{
    public class AppConfigHelper
    {
        private ExeConfigurationFileMap configFileMap;
        /// <summary>
        /// The map makes OpenMappedExeConfiguration load the file at filePath instead of the
        /// running executable's own config.
        /// </summary>
        public AppConfigHelper(string filePath)
        {
            configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = filePath;
        }
        public void WriteConfig(KeyValuePair<string, string> keyValue)
        {
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            var asItem = config.AppSettings.Settings[keyValue.Key];
            // A missing key is added and an existing one is overwritten, so a key never appears
            // twice.
            if (asItem == null)
            {
                config.AppSettings.Settings.Add(new KeyValueConfigurationElement(keyValue.Key, keyValue.Value));
            }
            else
            {
                asItem.Value = keyValue.Value;
            }
            config.Save(ConfigurationSaveMode.Full);
        }

        public string ReadConfig(string key)
        {
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            var asItem = config.AppSettings.Settings[key];
            if (asItem != null)
                return asItem.Value;

            // A missing key returns an empty string, so callers cannot tell it apart from a key
            // stored with an empty value.
            return string.Empty;
        }
    }
}
