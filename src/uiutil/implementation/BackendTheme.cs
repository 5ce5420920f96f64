namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// A theme served by the back end: its CSS, under ThemeRootUrl, is applied on top of a
    /// built-in base theme.
    /// </summary>
    public class BackendTheme : Theme
    {
        public BackendTheme(string themeId, string themeRootUrl) : base(themeId)
        {
            ThemeRootUrl = themeRootUrl;
        }

        public string ThemeRootUrl { get; }

        /// <summary>
        /// Set by ThemeManager.ParseCustomTheme from the CSS's sapBaseThemeType rule.
        /// </summary>
        public NwbcBuiltInTheme BaseTheme { get; set; }

        internal BrandingImageData BrandingImage { get; set; }
    }
}
