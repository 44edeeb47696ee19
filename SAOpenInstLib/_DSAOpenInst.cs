/*
 * Declares the component's IDispatch interface, which is called late-bound by DispId. Each DispId
 * must match the component's dispatch table: renaming a method leaves calls working, but changing
 * a DispId, or a parameter's type or order, sends the call to the wrong member or makes it fail.
 */
using System;
using System.Runtime.InteropServices;

namespace SAOpenInstLib
{
	[ComImport, Guid("85B8AE91-F791-41A6-AE91-40F9E700F36E"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DSAOpenInst
	{
		[DispId(-552)]
		void AboutBox();
		[DispId(1)]
		bool IsConnected();
		[DispId(2)]
		bool PopLogonDialog();
		[DispId(5)]
		bool SendMeasurements([MarshalAs(UnmanagedType.BStr)] string collectionName, [MarshalAs(UnmanagedType.BStr)] string groupName, [MarshalAs(UnmanagedType.BStr)] string targetName, double planarOffset, double radialOffset);
		[DispId(6)]
		void ClearMeasurements();
		[DispId(7)]
		void ClearCloud();
		[DispId(8)]
		bool AddMeasurement(double XValue, double YValue, double ZValue, double XUncert, double YUncert, double ZUncert);
		[DispId(9)]
		bool AddCloudPoint(double XValue, double YValue, double ZValue);
		[DispId(10)]
		bool SendCloud([MarshalAs(UnmanagedType.BStr)] string cloudName, [MarshalAs(UnmanagedType.BStr)] string collectionName);
	}
}
