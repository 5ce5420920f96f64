using System.Collections.Generic;

namespace com.sap.nw.nwbc.util.CSSParser
{
    /// <summary>
    /// The class rules of a CSS file, in file order.
    /// </summary>
    public class CssDocument
    {
        public List<CssRule> Rules { get; } = new List<CssRule>();
    }
}
