/*
 * Plain settable holders pairing one Uri per visual state (normal, hover, down, disabled,
 * maximized) with a Stretch mode; ToggleUris adds Uris for the checked states.
 */
using System;
using System.Windows.Media;
using System.Windows;

namespace com.sap.nw.nwbc.core.implementation.util
{
    public class Uris
    {
        public Uri Normal { get; set; }

        public Uri Hover { get; set; }

        public Uri Down { get; set; }

        public Uri Disabled { get; set; }

        public Uri Maximized { get; set; }
        
        public Stretch Stretch { get; set; }
        
    }

    public class ToggleUris : Uris
    {
        public Uri CheckedHover { get; set; }

        public Uri CheckedDown { get; set; }

        public Uri CheckedNormal { get; set; }
    }
}
