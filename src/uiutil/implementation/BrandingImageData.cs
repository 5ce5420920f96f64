/*
 * Plain value record of a branding image's size, file location and position.
 */
using System;

namespace com.sap.nw.nwbc.uiutil.implementation
{
    internal struct BrandingImageData
    {
        public double Width;
        public double Height;
        public String FileLocation;
        public String Position;
    }
}
