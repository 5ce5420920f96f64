using Microsoft.Win32;

namespace com.sap.nw.nwbc.config
{
    public static class CfgUtil
    {
        /// <summary>
        /// Windows' personalization key, whose AppsUseLightTheme value is 0 in dark app mode.
        /// </summary>
        internal const string PersonalizeKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize";

        /// <summary>
        /// Whether Windows' app mode is light; light too where the value is not set.
        /// </summary>
        public static bool AppsInLightMode()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
            {
                return !(key?.GetValue("AppsUseLightTheme") is int value) || value != 0;
            }
        }
    }
}
