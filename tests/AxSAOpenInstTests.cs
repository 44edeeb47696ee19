using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AxSAOpenInstLib;
using SAOpenInstLib;
using Xunit;

namespace SAOpenInstLib.Tests
{
	// Under Mono, AxHost hosts no control (GetOcx is not implemented), so its calls throw
	// InvalidActiveXStateException, and it makes no window (CreateHandle and SetVisibleCore throw),
	// so its Form is not shown. Its events are tested by advising its multicaster by hand.
	public class AxSAOpenInstTests
	{
		[Fact]
		public void ControlOnAFormThrowsUntilItHostsTheOcx()
		{
			using (Form form = new Form())
			{
				AxSAOpenInst control = new AxSAOpenInst();
				form.Controls.Add(control);

				// No OCX is hosted, so every call on the control throws.
				Assert.Throws<AxHost.InvalidActiveXStateException>(() => control.IsConnected());
				Assert.Throws<AxHost.InvalidActiveXStateException>(() => control.SendMeasurements("Col1", "Grp1", "Tgt1", 0, 0));
			}
		}

		[Fact]
		public void MulticasterRaisesTheControlsEvents()
		{
			using (AxSAOpenInst control = new AxSAOpenInst())
			{
				object connectSender = null;
				object targetSender = null;
				_DSAOpenInstEvents_OnSetColGroupTargetEvent target = null;
				control.OnConnectToHardware += (sender, e) => connectSender = sender;
				control.OnSetColGroupTarget += (sender, e) =>
				{
					targetSender = sender;
					target = e;
				};
				SAOpenInst instrument = new SAOpenInst();
				UCOMIConnectionPoint connectionPoint;
				Guid events = typeof(_DSAOpenInstEvents).GUID;
				((UCOMIConnectionPointContainer)instrument).FindConnectionPoint(ref events, out connectionPoint);
				int cookie;
				// The multicaster is advised by hand because AxHost hosts no OCX here; the events
				// reach the control's handlers with the control as sender.
				connectionPoint.Advise(new AxSAOpenInstEventMulticaster(control), out cookie);

				// The asserts rely on these calls running the handlers before they return.
				InteropTests.SAStandIn_ConnectToHardware();
				InteropTests.SAStandIn_SetColGroupTarget("Col1", "Grp1", "Tgt1");
				// This is unadvised so the sink does not outlive the test.
				connectionPoint.Unadvise(cookie);

				Assert.Same(control, connectSender);
				Assert.Same(control, targetSender);
				Assert.Equal(new[] { "Col1", "Grp1", "Tgt1" }, new[] { target.collectionName, target.groupName, target.targetName });
			}
		}
	}
}
