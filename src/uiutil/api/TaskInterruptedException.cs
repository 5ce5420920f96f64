/*
 * Marker exception; BeginRun treats it as an interruption and logs it at debug level.
 */
using System;

namespace com.sap.nw.nwbc.uiutil.api
{
    public class TaskInterruptedException : Exception
    {
    }
}
