using System;
using System.Diagnostics;
using Xunit;

// One game window at a time: windows on one display take the focus from each other, and a level
// pauses itself when its window loses the focus.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RighteousAxe.Tests
{
	/// <summary>
	/// Runs one scenario in a game process of its own (one Game per process) and keeps its output.
	/// </summary>
	public class Session
	{
		public readonly string Output;

		public Session(string scenario, string option = "", bool mustPass = true)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(Driver).Assembly.Location + "\" " + scenario + " " + option);
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.Environment["ALSOFT_DRIVERS"] = "null";
			using (Process process = Process.Start(start))
			{
				var error = process.StandardError.ReadToEndAsync();
				Output = process.StandardOutput.ReadToEnd();
				if (!process.WaitForExit(600000))
				{
					process.Kill(true);
					process.WaitForExit();
				}
				Output += error.Result;
				if (mustPass)
					Assert.True(process.ExitCode == 0, scenario + " failed:\n" + Output);
			}
		}
	}
}
