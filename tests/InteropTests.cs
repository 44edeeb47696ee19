/*
 * xUnit tests that drive SAOpenInst against a native ole32 library loaded by P/Invoke. That
 * library writes each call it receives as a tab-separated line to the file named by
 * SA_STANDIN_OUT, and its exported functions raise the control's events. Received sets that
 * variable around one action and reads the lines back. The variable is process-wide, so the
 * assembly attribute makes tests run one at a time. The event tests check that handlers added
 * through the runtime's event provider run until they are removed or the provider is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SAOpenInstLib;
using Xunit;

// The stand-in's output file is named by an environment variable: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SAOpenInstLib.Tests
{
	public class InteropTests
	{
		// SpatialAnalyzer's side of the stand-in in stubs/libole32.so.
		[DllImport("ole32")]
		internal static extern void SAStandIn_ConnectToHardware();

		/// <summary>
		/// Raises OnSetColGroupTarget with the three names on each advised sink, synchronously, as
		/// the event tests rely on.
		/// </summary>
		[DllImport("ole32")]
		internal static extern void SAStandIn_SetColGroupTarget(string collection, string group, string target);

		// The lines SpatialAnalyzer received while send ran, each split into its fields.
		private static string[][] Received(Action send)
		{
			// GetTempFileName creates a fresh empty file, so only lines written while send runs
			// are read back.
			string file = Path.GetTempFileName();
			Environment.SetEnvironmentVariable("SA_STANDIN_OUT", file);
			try
			{
				send();
				// Fields are split on tabs, so names with spaces such as "Col A" stay in one
				// field.
				return File.ReadAllLines(file).Select(line => line.Split('\t')).ToArray();
			}
			finally
			{
				// The variable is cleared and the file deleted even when send or an assertion
				// throws, so the next test does not write into the old file.
				Environment.SetEnvironmentVariable("SA_STANDIN_OUT", null);
				File.Delete(file);
			}
		}

		// The provider the runtime creates for the events of an SAOpenInst, as it does on Windows.
		private static _DSAOpenInstEvents_Event CreateEventProvider(SAOpenInst instrument)
		{
			// Takes the provider type from the attribute on the event interface and constructs it
			// with the instrument as its argument.
			ComEventInterfaceAttribute attribute = typeof(_DSAOpenInstEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>();
			return (_DSAOpenInstEvents_Event)Activator.CreateInstance(attribute.EventProvider, instrument);
		}

		[Fact]
		public void NewSAOpenInstActivatesTheControl()
		{
			SAOpenInst instrument = new SAOpenInst();

			// The CoClass attribute on SAOpenInst makes new yield an SAOpenInstClass, which is a
			// runtime COM object.
			Assert.IsType<SAOpenInstClass>(instrument);
			Assert.True(Marshal.IsComObject(instrument));
		}

		[Fact]
		public void PopLogonDialogConnects()
		{
			SAOpenInst instrument = new SAOpenInst();

			// The instrument is not connected before logon; PopLogonDialog returns true and leaves
			// it connected.
			Assert.False(instrument.IsConnected());
			Assert.True(instrument.PopLogonDialog());
			Assert.True(instrument.IsConnected());
		}

		[Fact]
		public void SendMeasurementsDeliversEveryPointToItsTarget()
		{
			SAOpenInst instrument = new SAOpenInst();
			instrument.PopLogonDialog();
			// The point added here is cleared before Received runs, so the expected lines hold
			// only the two points added inside it.
			Assert.True(instrument.AddMeasurement(9, 9, 9, 9, 9, 9));
			instrument.ClearMeasurements();

			string[][] lines = Received(() =>
			{
				Assert.True(instrument.AddMeasurement(1.5, -2.25, 3e-7, 0.01, 0.02, 0.03));
				Assert.True(instrument.AddMeasurement(100.125, 0, -7, 0.1, 0.2, 0.3));
				// Sending writes one line per queued point, each line repeating the names and both
				// offsets.
				Assert.True(instrument.SendMeasurements("Col A", "Group1", "Target1", 0.5, 0.25));
			});

			// The expected "3e-07" for 3e-7 and, below, "60000000000" for 6e10 fix the number
			// format the recording uses.
			Assert.Equal(new[]
			{
				new[] { "SendMeasurements", "collection=Col A", "group=Group1", "target=Target1", "planarOffset=0.5", "radialOffset=0.25", "x=1.5", "y=-2.25", "z=3e-07", "xUncert=0.01", "yUncert=0.02", "zUncert=0.03" },
				new[] { "SendMeasurements", "collection=Col A", "group=Group1", "target=Target1", "planarOffset=0.5", "radialOffset=0.25", "x=100.125", "y=0", "z=-7", "xUncert=0.1", "yUncert=0.2", "zUncert=0.3" },
			}, lines);
		}

		[Fact]
		public void SendCloudDeliversEveryPointToItsCollection()
		{
			SAOpenInst instrument = new SAOpenInst();
			instrument.PopLogonDialog();
			// As with measurements, the cleared point must not appear among the sent lines.
			Assert.True(instrument.AddCloudPoint(9, 9, 9));
			instrument.ClearCloud();

			string[][] lines = Received(() =>
			{
				Assert.True(instrument.AddCloudPoint(1, 2, 3));
				Assert.True(instrument.AddCloudPoint(-4.5, 5.75, 6e10));
				Assert.True(instrument.SendCloud("Scan1", "Col1"));
			});

			Assert.Equal(new[]
			{
				new[] { "SendCloud", "cloud=Scan1", "collection=Col1", "x=1", "y=2", "z=3" },
				new[] { "SendCloud", "cloud=Scan1", "collection=Col1", "x=-4.5", "y=5.75", "z=60000000000" },
			}, lines);
		}

		[Fact]
		public void AboutBoxShowsTheControl()
		{
			SAOpenInst instrument = new SAOpenInst();

			string[][] lines = Received(() => instrument.AboutBox());

			// AboutBox records exactly one line, whose first field is the call's name.
			Assert.Equal("AboutBox", Assert.Single(lines)[0]);
		}

		[Fact]
		public void EventProviderCallsHandlersUntilRemovedOrDisposed()
		{
			SAOpenInst instrument = new SAOpenInst();
			_DSAOpenInstEvents_Event events = CreateEventProvider(instrument);
			int connects = 0;
			string names = null;
			_DSAOpenInstEvents_OnConnectToHardwareEventHandler onConnect = () => connects++;
			events.OnConnectToHardware += onConnect;
			events.OnSetColGroupTarget += (collection, group, target) => names = collection + "::" + group + "::" + target;

			// Both raises reach the handlers before the assertions below run.
			SAStandIn_ConnectToHardware();
			SAStandIn_SetColGroupTarget("Col1", "Grp1", "Tgt1");
			Assert.Equal(1, connects);
			Assert.Equal("Col1::Grp1::Tgt1", names);

			// Removing one handler leaves the other event still delivered.
			events.OnConnectToHardware -= onConnect;
			SAStandIn_ConnectToHardware();
			SAStandIn_SetColGroupTarget("Col2", "Grp2", "Tgt2");
			Assert.Equal(1, connects);
			Assert.Equal("Col2::Grp2::Tgt2", names);

			((IDisposable)events).Dispose();
			// After Dispose no handler runs, so names keeps the Col2 value.
			SAStandIn_SetColGroupTarget("Col3", "Grp3", "Tgt3");
			Assert.Equal("Col2::Grp2::Tgt2", names);
			// Keeps the instrument reachable until this point so it is not collected while the
			// provider still refers to it.
			GC.KeepAlive(instrument);
		}

		[Fact]
		public void EventProviderReconnectsAfterItsLastHandlerIsRemoved()
		{
			SAOpenInst instrument = new SAOpenInst();
			_DSAOpenInstEvents_Event events = CreateEventProvider(instrument);
			int first = 0, second = 0;
			// Disposing before any handler is added must not stop later additions from working.
			_DSAOpenInstEvents_OnConnectToHardwareEventHandler onFirst = () => first++, onSecond = () => second++;
			((IDisposable)events).Dispose();

			events.OnConnectToHardware += onFirst;
			events.OnConnectToHardware += onSecond;
			// Only onSecond remains, so the raise that follows counts second alone.
			events.OnConnectToHardware -= onFirst;
			SAStandIn_ConnectToHardware();
			// With no handlers left, the next raise counts nothing.
			events.OnConnectToHardware -= onSecond;
			SAStandIn_ConnectToHardware();
			// Adding a handler after the last one was removed connects again, so this raise counts
			// first.
			events.OnConnectToHardware += onFirst;
			SAStandIn_ConnectToHardware();

			Assert.Equal(1, first);
			Assert.Equal(1, second);
			// The instrument still answers calls after these add and remove cycles.
			Assert.True(instrument.PopLogonDialog());
			((IDisposable)events).Dispose();
		}
	}
}
