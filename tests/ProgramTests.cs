/*
 * Checks the command line by starting LanmeRia.exe a second time under Mono in the same work
 * folder while a window runs there, then watching the unit's process and the Run section's Active
 * key in Simulation_1.dat, which every Get of the shared TIniFile rereads from disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	/// <summary>The command line: a second LanmeRia.exe in the same folder talks to the running window.</summary>
	public class ProgramTests : IDisposable
	{
		readonly TIniFile ini = new TIniFile();
		frmDisplay display;

		public ProgramTests()
		{
			Helpers.NewWorkFolder();
			ini.OpenFile(Path.Combine(Directory.GetCurrentDirectory(), "Simulation_1.dat"));
		}

		public void Dispose()
		{
			if (display != null && !display.IsDisposed)
				Helpers.Close(display);
		}

		/// <summary>
		/// A second instance must end within 30 seconds with exit code 0.
		/// </summary>
		static void Finish(Process second)
		{
			Assert.True(Helpers.WaitFor(() => second.HasExited, 30000));
			Assert.Equal(0, second.ExitCode);
		}

		[Fact]
		public void SecondStartAndReloadRestartTheRunningEmulationAndQuitClosesIt()
		{
			display = Helpers.OpenDisplay();
			Helpers.Get<Button>(display, "btnRun").PerformClick();
			Process unit = Helpers.Get<Process>(display, "p");

			// Both a plain second start and -reload must restart the unit, so the Process object
			// read from the form gets a new Id, and Active returns to 1.
			foreach (string args in new[] { "", "-reload" })
			{
				int pid = unit.Id;
				Finish(Helpers.StartProgram(args));
				Assert.True(Helpers.WaitFor(() => unit.Id != pid && ini.GetINIInt("Run", "Active") == 1));
				Assert.True(frmDisplay.EmulationOn);
			}

			Finish(Helpers.StartProgram("-quit"));
			Assert.True(Helpers.WaitFor(() => display.IsDisposed || !display.Visible));
			Assert.True(unit.WaitForExit(3000));
			Assert.Equal(0, ini.GetINIInt("Run", "Active"));
		}

		[Fact]
		public void ForceRestartTakesATakenBlock()
		{
			display = Helpers.OpenDisplay();
			Process second = Helpers.StartProgram("-force_restart");
			// With the block already held, -force_restart keeps running instead of exiting, so the
			// test kills it itself.
			Assert.False(Helpers.WaitFor(() => second.HasExited, 5000));
			Assert.Equal(1, ini.GetINIInt("Run", "Active"));
			second.Kill();
		}

		[Fact]
		public void SessionAndStartRunTheirOwnUnit()
		{
			Process window = Helpers.StartProgram("-session", "2", "-start");
			string block = "MCX" + Directory.GetCurrentDirectory() + "_2";
			// Session 2 must create Simulation_2.dat and its own block ending in _2, and leave
			// session 1's file uncreated.
			Assert.True(Helpers.WaitFor(() => File.Exists("Simulation_2.dat") && Helpers.Block(block)[1] >= 1, 20000));
			Assert.False(File.Exists("Simulation_1.dat"));

			Finish(Helpers.StartProgram("-session", "2", "-stop"));
			Finish(window);
		}
	}
}
