using Microsoft.Win32;

namespace com.sap.nw.nwbc.model.api.runtime
{
    public static class RuntimeUtil
    {
        /// <summary>
        /// Registry key (local machine) where the installed GUI records its release, e.g. 7700
        /// for 7.70, and its patch level.
        /// </summary>
        private const string GuiVersionKey = "Software\\SAP\\General";

        /// <summary>
        /// Sets major to the installed GUI's release and minor to its patch level; both 0 when
        /// none is installed.
        /// </summary>
        public static void GetSapGuiVersion(ref int major, ref int minor)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(GuiVersionKey))
            {
                major = key?.GetValue("GuiMajorVersion") as int? ?? 0;
                minor = key?.GetValue("GuiMinorVersion") as int? ?? 0;
            }
        }
    }
}
