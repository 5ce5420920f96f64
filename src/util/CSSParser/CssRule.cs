using System.Collections.Generic;

namespace com.sap.nw.nwbc.util.CSSParser
{
    /// <summary>
    /// A class rule ".name { ... }": Class is the name without the dot.
    /// </summary>
    public class CssRule
    {
        public CssRule(string cssClass)
        {
            Class = cssClass;
        }

        public string Class { get; }

        public List<Attribute> Attributes { get; } = new List<Attribute>();
    }
}
