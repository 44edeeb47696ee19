/*
 * Checks for four arguments, logs on and empties both queues. It then reads each non-blank line as
 * numbers and queues each line as one measurement and one cloud point, and finally sends both
 * queues.
 */
using System;
using System.Globalization;
using System.IO;
using SAOpenInstLib;

namespace Example
{
	// Sends a points file to SpatialAnalyzer as measurements of collection::group::target,
	// and the points' x y z as a cloud named after the target.
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Returns 2 on a wrong argument count and 0 after the sends, whatever the calls
			// report.
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: Example.exe POINTS_FILE COLLECTION GROUP TARGET  (a line \"x y z xUncert yUncert zUncert\" a point)");
				return 2;
			}
			SAOpenInst instrument = new SAOpenInst();
			Console.WriteLine("PopLogonDialog: " + instrument.PopLogonDialog());
			Console.WriteLine("IsConnected: " + instrument.IsConnected());
			// Clearing both queues first means only points read from this file are sent.
			instrument.ClearMeasurements();
			instrument.ClearCloud();
			foreach (string line in File.ReadAllLines(args[0]))
			{
				// Splitting on spaces and tabs with empty entries removed lets columns be
				// separated by any run of whitespace; a blank line gives no fields.
				string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length == 0)
				{
					continue;
				}
				// The invariant culture parses "1.5" the same under any locale; a line with fewer
				// than six numbers makes v[3] to v[5] throw, and a non-number throws a
				// FormatException.
				double[] v = Array.ConvertAll(fields, field => double.Parse(field, CultureInfo.InvariantCulture));
				Console.WriteLine("AddMeasurement: " + instrument.AddMeasurement(v[0], v[1], v[2], v[3], v[4], v[5]));
				Console.WriteLine("AddCloudPoint: " + instrument.AddCloudPoint(v[0], v[1], v[2]));
			}
			Console.WriteLine("SendMeasurements: " + instrument.SendMeasurements(args[1], args[2], args[3], 0, 0));
			Console.WriteLine("SendCloud: " + instrument.SendCloud(args[3], args[1]));
			return 0;
		}
	}
}
