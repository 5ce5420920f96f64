namespace com.sap.nw.nwbc.util.config
{
    /// <summary>
    /// Hands out settings whose values come from the application's appSettings.
    /// </summary>
    public sealed class ConfigManager
    {
        public static readonly ConfigManager Instance = new ConfigManager();

        private ConfigManager()
        {
        }

        /// <summary>
        /// The description documents the setting for readers; the value is looked up by name.
        /// </summary>
        public ConfigSetting AddConfigSetting(string name, object defaultValue, string description)
        {
            return new ConfigSetting(name, defaultValue);
        }
    }
}
