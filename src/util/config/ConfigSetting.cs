using System;
using System.Configuration;
using System.Globalization;

namespace com.sap.nw.nwbc.util.config
{
    public sealed class ConfigSetting
    {
        private readonly string _name;
        private readonly object _defaultValue;

        internal ConfigSetting(string name, object defaultValue)
        {
            _name = name;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// The appSettings value of this setting's name, converted to T, else the default value.
        /// </summary>
        public T GetValue<T>()
        {
            var value = ConfigurationManager.AppSettings[_name];
            if (value == null)
            {
                return (T)_defaultValue;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
