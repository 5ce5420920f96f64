namespace com.sap.nw.nwbc.model.runtime
{
    /// <summary>
    /// Where a navigation node opens. The default opens in place; the others open a new window.
    /// </summary>
    public enum LsapiNavMode
    {
        InPlace = 0,
        NewWindow,
        NewExternalWindow,
        NewExternalWindowForTCodeWithoutTransaction,
        NewExternalWindowForTransactionalTCode
    }
}
