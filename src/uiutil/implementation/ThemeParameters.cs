using System.Collections.Generic;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    /// <summary>
    /// Resource values of a theme by resource key.
    /// </summary>
    public class ThemeParameters : Dictionary<string, object>
    {
        public ThemeParameters()
        {
        }

        public ThemeParameters(IDictionary<string, object> parameters) : base(parameters)
        {
        }
    }
}
