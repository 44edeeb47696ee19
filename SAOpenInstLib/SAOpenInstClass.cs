/*
 * Declares a COM class that .NET code can create and host as a control; its methods and events
 * have no managed body, so the runtime forwards each call to the COM object registered under the
 * class GUID. Outgoing calls use the _DSAOpenInst dispatch interface, and the component's
 * callbacks are exposed as the two events through the _DSAOpenInstEvents source interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SAOpenInstLib
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("SAOpenInstLib._DSAOpenInstEvents\0\0"), Guid("3242BBBB-D956-4FF6-99D8-646DC14B25E5")]
  public class SAOpenInstClass : _DSAOpenInst, SAOpenInst, _DSAOpenInstEvents_Event
	{
		/// <summary>
		/// DispId -552 is the standard OLE identifier for an About box, so hosts that look for that
		/// identifier can invoke this member.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(-552)]
		public virtual extern void AboutBox();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1)]
		public virtual extern bool IsConnected();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(2)]
		public virtual extern bool PopLogonDialog();

		/// <summary>
		/// The three strings are marshalled as BSTRs; the bool result comes from the component, and
		/// its meaning is defined there.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(5)]
		public virtual extern bool SendMeasurements([MarshalAs(UnmanagedType.BStr)] string collectionName, [MarshalAs(UnmanagedType.BStr)] string groupName, [MarshalAs(UnmanagedType.BStr)] string targetName, double planarOffset, double radialOffset);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(6)]
		public virtual extern void ClearMeasurements();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(7)]
		public virtual extern void ClearCloud();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(8)]
		public virtual extern bool AddMeasurement(double XValue, double YValue, double ZValue, double XUncert, double YUncert, double ZUncert);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(9)]
		public virtual extern bool AddCloudPoint(double XValue, double YValue, double ZValue);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(10)]
		public virtual extern bool SendCloud([MarshalAs(UnmanagedType.BStr)] string cloudName, [MarshalAs(UnmanagedType.BStr)] string collectionName);

		/// <summary>
		/// Subscribing attaches a handler to the _DSAOpenInstEvents source interface, and it runs
		/// when the component fires the matching dispatch member.
		/// </summary>
		public virtual extern event _DSAOpenInstEvents_OnSetColGroupTargetEventHandler OnSetColGroupTarget;

		public virtual extern event _DSAOpenInstEvents_OnConnectToHardwareEventHandler OnConnectToHardware;
	}
}
