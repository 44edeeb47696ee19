/*
 * Unadvises every sink helper's cookie on the connection point, then releases the point and drops
 * the sink list, all under a lock on the provider; later calls return at once.
 */
using System;
using System.Runtime.InteropServices;

namespace SAOpenInstLib
{
	internal sealed partial class _DSAOpenInstEvents_EventProvider
	{
		private void ReleaseEventSinks()
		{
			lock (this)
			{
				if (this.m_ConnectionPoint == null)
				{
					return;
				}
				foreach (_DSAOpenInstEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
				{
					this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
				}
				Marshal.ReleaseComObject(this.m_ConnectionPoint);
				this.m_ConnectionPoint = null;
				this.m_aEventSinkHelpers = null;
			}
		}
	}
}
