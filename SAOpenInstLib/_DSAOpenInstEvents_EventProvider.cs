/*
 * Bridges COM connection-point events to .NET delegates. _DSAOpenInstEvents declares the callbacks
 * the component fires. Each subscription creates one _DSAOpenInstEvents_SinkHelper, advises it on
 * the container's connection point and keeps it in a list; the helper then forwards callbacks to
 * its delegate. The connection point is looked up on the first subscription and released when the
 * last one is removed, so a later subscription looks it up again. All add and remove work runs
 * under a lock on the provider.
 */
using System;
using System.Runtime.InteropServices;

namespace SAOpenInstLib
{
	[ComImport, Guid("1C227319-6256-4B87-88AD-89BC85103794"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
	public interface _DSAOpenInstEvents
	{
		/// <summary>
		/// DispIds 3 and 5 must match what the component invokes on the sink, or the callback is
		/// not routed to this member.
		/// </summary>
		[DispId(3)]
		void OnConnectToHardware();

		[DispId(5)]
		void OnSetColGroupTarget([MarshalAs(UnmanagedType.BStr)] string collectionName, [MarshalAs(UnmanagedType.BStr)] string groupName, [MarshalAs(UnmanagedType.BStr)] string targetName);
	}

	[ComVisible(false)]
	public delegate void _DSAOpenInstEvents_OnSetColGroupTargetEventHandler([MarshalAs(UnmanagedType.BStr)] string collectionName, [MarshalAs(UnmanagedType.BStr)] string groupName, [MarshalAs(UnmanagedType.BStr)] string targetName);
	[ComVisible(false)]
	public delegate void _DSAOpenInstEvents_OnConnectToHardwareEventHandler();

	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _DSAOpenInstEvents_SinkHelper : _DSAOpenInstEvents
	{
		public _DSAOpenInstEvents_OnSetColGroupTargetEventHandler m_OnSetColGroupTargetDelegate;
		public _DSAOpenInstEvents_OnConnectToHardwareEventHandler m_OnConnectToHardwareDelegate;

		/// <summary>
		/// Cookie returned by Advise; Unadvise needs it to detach exactly this helper.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Every helper is advised for both callbacks but has only one delegate set, so the null
		/// check turns the other callback into a no-op.
		/// </summary>
		public void OnSetColGroupTarget(string collectionName, string groupName, string targetName)
		{
			if (this.m_OnSetColGroupTargetDelegate != null)
			this.m_OnSetColGroupTargetDelegate(collectionName, groupName, targetName);
		}

		public void OnConnectToHardware()
		{
			if (this.m_OnConnectToHardwareDelegate != null)
				this.m_OnConnectToHardwareDelegate();
		}

		internal _DSAOpenInstEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnSetColGroupTargetDelegate = null;
			this.m_OnConnectToHardwareDelegate = null;
		}
	}

	internal sealed partial class _DSAOpenInstEvents_EventProvider : _DSAOpenInstEvents_Event, IDisposable
	{
		private System.Collections.ArrayList m_aEventSinkHelpers;

		private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint;

		private System.Runtime.InteropServices.UCOMIConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Asks the container for the connection point of the events interface by its GUID and
		/// starts an empty helper list; it is reached only while the connection point is null.
		/// </summary>
		private void Init()
		{
			Guid iidSAOpenInstEvents = typeof(_DSAOpenInstEvents).GUID;
			this.m_ConnectionPointContainer.FindConnectionPoint(ref iidSAOpenInstEvents, out this.m_ConnectionPoint);
			this.m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public _DSAOpenInstEvents_EventProvider(object container)
		{
			this.m_ConnectionPointContainer = (System.Runtime.InteropServices.UCOMIConnectionPointContainer)container;
		}

		public void Dispose()
		{
			this.ReleaseEventSinks();
			System.GC.SuppressFinalize(this);
		}

		public event _DSAOpenInstEvents_OnSetColGroupTargetEventHandler OnSetColGroupTarget
		{
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						Init();
					}
					var eventSinkHelper = new _DSAOpenInstEvents_SinkHelper();
					// Advise runs before the helper is listed, so if it throws, nothing is added;
					// the cookie is written straight into the helper.
					this.m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
					eventSinkHelper.m_OnSetColGroupTargetDelegate = value;
					this.m_aEventSinkHelpers.Add(eventSinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					var count = this.m_aEventSinkHelpers.Count;
					for (var i = 0; i < count; i++)
					{
						var sinkHelper = (_DSAOpenInstEvents_SinkHelper)this.m_aEventSinkHelpers[i];
						// Matches by delegate equality and removes only the first match, so a
						// handler added twice needs two removals.
						if (sinkHelper.m_OnSetColGroupTargetDelegate != null && sinkHelper.m_OnSetColGroupTargetDelegate.Equals(value))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							// count is read before RemoveAt. With count 1 the list is now empty,
							// so the connection point is released and nulled; with count 2 it
							// stays for the remaining helper.
							if (count <= 1)
							{
								Marshal.ReleaseComObject(this.m_ConnectionPoint);
								this.m_ConnectionPoint = null;
								this.m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		public event _DSAOpenInstEvents_OnConnectToHardwareEventHandler OnConnectToHardware
		{
			add
			{
				lock (this)
				{
					if (this.m_ConnectionPoint == null)
					{
						Init();
					}
					var eventSinkHelper = new _DSAOpenInstEvents_SinkHelper();
					this.m_ConnectionPoint.Advise(eventSinkHelper, out eventSinkHelper.m_dwCookie);
					eventSinkHelper.m_OnConnectToHardwareDelegate = value;
					this.m_aEventSinkHelpers.Add(eventSinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					var count = this.m_aEventSinkHelpers.Count;
					for (var i = 0; i < count; i++)
					{
						var sinkHelper = (_DSAOpenInstEvents_SinkHelper)this.m_aEventSinkHelpers[i];
						if (sinkHelper.m_OnConnectToHardwareDelegate != null && sinkHelper.m_OnConnectToHardwareDelegate.Equals(value))
						{
							this.m_aEventSinkHelpers.RemoveAt(i);
							this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
							if (count <= 1)
							{
								Marshal.ReleaseComObject(this.m_ConnectionPoint);
								this.m_ConnectionPoint = null;
								this.m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}
	}
}
