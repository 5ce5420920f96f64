/*
 * Combinable bit flags; None is zero, meaning no flag set.
 */
using System;

namespace com.sap.nw.nwbc.uiutil.implementation
{
	[Flags]
	public enum FilterFlags : int
	{
		None = 0x0,

		Hidden = 0x1,
		Disabled = 0x2,
		RarelyUsed = 0x4,

	}


}
