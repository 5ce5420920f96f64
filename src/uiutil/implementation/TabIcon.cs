namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// A tab icon by name, e.g. "index16x16".
    /// </summary>
    public class TabIcon
    {
        public TabIcon(string iconName)
        {
            IconName = iconName;
        }

        public string IconName { get; }
    }
}
