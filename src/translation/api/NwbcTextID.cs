namespace com.sap.nw.nwbc.translation.api
{
    /// <summary>
    /// Ids of translated texts: the display names of the built-in themes.
    /// </summary>
    public enum NwbcTextID
    {
        SH_STANDARD_THEME_NAME,
        SH_STANDARDLIGHT_THEME_NAME,
        SH_BLUE_CRYSTAL_THEME_NAME,
        SH_HIGHCONTRAST_THEME_NAME,
        SH_SAP_HCB_THEME_NAME,
        SH_SAP_HCW_THEME_NAME,
        SH_BELIZE_THEME_NAME,
        SH_QUARTZ_LIGHT_THEME_NAME,
        SH_QUARTZ_DARK_THEME_NAME
    }
}
