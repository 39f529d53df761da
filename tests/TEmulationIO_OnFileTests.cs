/*
 * Runs TEmulationIO_OnFile on plain text files instead of a block: an IO row in ioEmulator_1.dat
 * carries time, DI, AI, DO and AO fields, dspEmulator_1.dat holds the buzzer flag and pixel rows,
 * and keys, traces and COM text go to their own files. Connect must load the row's inputs at once.
 */
using System;
using System.IO;
using Xunit;

namespace LanmeRia.Tests
{
	public class TEmulationIO_OnFileTests
	{
		readonly TEmulationIO_OnFile io = new TEmulationIO_OnFile();

		public TEmulationIO_OnFileTests()
		{
			Helpers.NewWorkFolder();
			io.IOFile = "ioEmulator_1.dat";
			File.WriteAllText("ioEmulator_1.dat", "-- header\nIO 00000001234 | 1 0 1 | +00042 -00007 | 1 1 0 | +00100 -00200 |\n");
			File.WriteAllText("dspEmulator_1.dat", "BZ: 1\n**  *\n *\n");
			Assert.True(io.Connect("unit", false));
		}

		[Fact]
		public void TheIORowGivesInputsOutputsAndTimeAndTakesInputsAndTraces()
		{
			Assert.Equal(new[] { 1, 0, 1 }, new[] { io.DI[1], io.DI[2], io.DI[3] });
			Assert.Equal(new[] { 42, -7 }, new[] { io.AI[1], io.AI[2] });

			io.ReadO();
			Assert.Equal(1234, io.TimerSec);
			Assert.Equal(new[] { 1, 1, 0 }, new[] { io.DO[1], io.DO[2], io.DO[3] });
			Assert.Equal(new[] { 100, -200 }, new[] { io.AO[1], io.AO[2] });

			io.DI[2] = 1;
			io.AI[1] = -5;
			Assert.Equal(1, io.WriteI());
			// WriteI rewrites only the IO row, keeping the header, the five-digit signed AI format
			// and the DO and AO fields.
			string row = "00000001234 | 1 1 1 | -00005 -00007 | 1 1 0 | +00100 -00200 |";
			Assert.Equal("-- header\nIO " + row + "\n", File.ReadAllText("ioEmulator_1.dat"));

			io.SaveTrace();
			io.SaveTrace();
			// Each SaveTrace appends the current row with a TR prefix and CRLF.
			Assert.Equal("TR " + row + "\r\nTR " + row + "\r\n", File.ReadAllText("ioTrace_1.dat"));
		}

		[Fact]
		public void ComDisplayAndKeyFilesAndDisconnect()
		{
			io.WriteCom("hi\r\n");
			io.WriteCom("ok\r\n");
			Assert.Equal("hi\r\nok\r\n", File.ReadAllText("comEmulator.dat"));

			io.ReadDisplay();
			Assert.True(io.Buzzer);
			// Each '*' is a set pixel at [line, column]; columns past a line's end read false, so
			// [0,5] is false for "**  *".
			Assert.Equal(new[] { true, true, false, false, true, false }, new[] { io.DisplayData[0, 0], io.DisplayData[0, 1], io.DisplayData[0, 2], io.DisplayData[0, 3], io.DisplayData[0, 4], io.DisplayData[0, 5] });
			Assert.True(io.DisplayData[1, 1]);
			Assert.False(io.DisplayData[1, 0]);

			io.TimerSec = 1234;
			io.Pressed(2, true);
			// Key 2 gives 4; the repeated press is no change and writes no line. Each line starts
			// with TimerSec in eleven digits, and Disconnect deletes the file.
			io.Pressed(2, true);
			io.Pressed(2, false);
			Assert.Equal("00000001234 KBD: +0000000004\r\n00000001234 KBD: +0000000000\r\n", File.ReadAllText("kbdEmulator_1.dat"));

			io.Disconnect();
			Assert.False(File.Exists("kbdEmulator_1.dat"));
		}
	}
}
