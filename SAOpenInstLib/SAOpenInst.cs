/*
 * Declares the SAOpenInst COM interface. The CoClass attribute makes new SAOpenInst() create an
 * SAOpenInstClass, and the interface combines the dispatch interface with the .NET form of the two
 * events.
 */
using System;
using System.Runtime.InteropServices;

namespace SAOpenInstLib
{
	[ComImport, Guid("85B8AE91-F791-41A6-AE91-40F9E700F36E"), CoClass(typeof(SAOpenInstClass))]
	public interface SAOpenInst : _DSAOpenInst, _DSAOpenInstEvents_Event
	{
	}

	/// <summary>
	/// The runtime uses the named provider type to implement += and -= on these events.
	/// </summary>
	[ComEventInterface(typeof(_DSAOpenInstEvents), typeof(_DSAOpenInstEvents_EventProvider)), ComVisible(false)]
	public interface _DSAOpenInstEvents_Event
	{
		event _DSAOpenInstEvents_OnSetColGroupTargetEventHandler OnSetColGroupTarget;

		event _DSAOpenInstEvents_OnConnectToHardwareEventHandler OnConnectToHardware;
	}
}
