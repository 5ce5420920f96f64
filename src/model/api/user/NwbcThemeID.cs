namespace com.sap.nw.nwbc.model.api.user
{
    /// <summary>
    /// Ids of the themes a user can choose; a name is the id ThemeManager uses.
    /// </summary>
    public enum NwbcThemeID
    {
        LIGHT,
        DARK,
        BLUE_CRYSTAL,
        HCB,
        CUSTOM,
        BELIZE,
        SAP_HCB,
        SAP_HCW,
        BELIZE_HCB,
        BELIZE_HCW,
        QUARTZ_LIGHT,
        QUARTZ_DARK
    }
}
