namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// A theme the user can switch to: built in, or a back-end theme.
    /// </summary>
    public abstract class Theme
    {
        protected Theme(string themeId)
        {
            ThemeId = themeId;
        }

        public string ThemeId { get; }

        public bool IsBackendTheme()
        {
            return this is BackendTheme;
        }

        public override string ToString()
        {
            return ThemeId;
        }
    }
}
