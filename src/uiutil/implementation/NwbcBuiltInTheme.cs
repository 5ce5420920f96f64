using com.sap.nw.nwbc.translation.api;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// A theme whose resources ship with the client.
    /// </summary>
    public class NwbcBuiltInTheme : Theme
    {
        public NwbcBuiltInTheme(NwbcTextID textId, string themeId, string canvasId, string resourceId) : base(themeId)
        {
            TextId = textId;
            CanvasId = canvasId;
            ResourceId = resourceId;
        }

        /// <summary>
        /// The theme's display name.
        /// </summary>
        public NwbcTextID TextId { get; }

        public string CanvasId { get; }

        public string ResourceId { get; }

        /// <summary>
        /// The theme's value of the sap-theme URL parameter, e.g. "sap_belize".
        /// </summary>
        public string SapThemeUrlParameterValue { get; set; }

        public string WUIManglingParameterValue { get; set; }

        /// <summary>
        /// The theme's value in a GUI URL, e.g. "Belize".
        /// </summary>
        public string SapGuiUrlParameterValue { get; set; }
    }
}
