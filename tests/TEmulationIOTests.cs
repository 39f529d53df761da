/*
 * Drives TEmulationIO against the shared block named by Helpers.BlockName, reading and poking its
 * bytes through /dev/shm to check offsets, and starts nvmdebugger.exe where the unit has to
 * answer. Dispose forces finalizers of objects a test leaves behind to run before the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	public class TEmulationIOTests : IDisposable
	{
		readonly string name;

		public TEmulationIOTests()
		{
			Helpers.NewWorkFolder();
			name = Helpers.BlockName();
		}

		public void Dispose()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		TEmulationIO Connected(bool force = false)
		{
			TEmulationIO io = new TEmulationIO();
			io.IOFile = "ioEmulator_1.dat";
			Assert.True(io.Connect(name, force));
			return io;
		}

		static int Int32At(byte[] b, int offset)
		{
			return BitConverter.ToInt32(b, offset);
		}

		[Fact]
		public void ConnectRefusesATakenBlockUnlessForcedAndDisconnectFreesIt()
		{
			TEmulationIO first = Connected();
			TEmulationIO second = new TEmulationIO();
			second.IOFile = "ioEmulator_1.dat";

			// A held block refuses a plain Connect but accepts a forced one, and a second
			// Disconnect must not throw. After the forced holder disconnects, a plain Connect
			// succeeds even though first is still connected.
			Assert.False(second.Connect(name, false));
			Assert.True(second.Connect(name, true));
			second.Disconnect();
			second.Disconnect();

			TEmulationIO third = Connected();
			third.Disconnect();
			first.Disconnect();
		}

		[Fact]
		public void TheUnitAnswersInputsWithOutputsDisplayAndKeyState()
		{
			TEmulationIO io = Connected();
			// WriteI returns 1 once these inputs reach the block; the unit is expected to echo
			// them as DO1..DO4 = 1,0,1,0, AO1 = 42 and AO32 = -7, and to show DI1..DI3 on its
			// three LEDs.
			io.DI[1] = 1;
			io.DI[3] = 1;
			io.AI[1] = 42;
			io.AI[32] = -7;
			Assert.Equal(1, io.WriteI());
			Process unit = Helpers.StartUnit();
			try
			{
				Assert.True(Helpers.WaitFor(() => { io.ReadO(); return io.DO[1] == 1 && io.TimerSec > 0; }));
				Assert.Equal(new[] { 1, 0, 1, 0 }, new[] { io.DO[1], io.DO[2], io.DO[3], io.DO[4] });
				Assert.Equal(42, io.AO[1]);
				Assert.Equal(-7, io.AO[32]);

				io.ReadDisplay();
				Assert.Equal(new[] { true, false, true }, io.Led);
				Assert.Equal(100, io.Brightness);
				Assert.True(io.DisplayData[8, 8]);   // DI1's box, filled
				Assert.False(io.DisplayData[8, 24]); // DI2's box, empty
				Assert.False(io.Buzzer);

				// Key 3 sets bit 3 of the key state, so the unit turns the buzzer on and reports
				// kbdLeds = 8; release must clear both.
				io.Pressed(3, true);
				Assert.True(Helpers.WaitFor(() => { io.ReadDisplay(); return io.Buzzer && io.kbdLeds == 8; }));
				io.Pressed(3, false);
				Assert.True(Helpers.WaitFor(() => { io.ReadDisplay(); return !io.Buzzer && io.kbdLeds == 0; }));
			}
			finally
			{
				// Killing in finally keeps a failed assert from leaving the unit running for later
				// tests.
				unit.Kill();
				unit.WaitForExit();
			}

			// With the unit stopped the time stands still: WriteI reads it as ReadO does, though
			// DI1 lies right after the milliseconds.
			io.ReadO();
			long time = io.TimerSec;
			Assert.True(time > 0);
			io.WriteI();
			Assert.Equal(time, io.TimerSec);
			io.Disconnect();
		}

		[Fact]
		public void RealInputsConvertSensorTypesOneSixAndEighteen()
		{
			TEmulationIO io = Connected();
			// WriteI converts by AIType before storing: 250 as type 1 gives 9989, 250 as type 6
			// gives 1096, 2500 as type 18 gives 1009625, and AI4, its type left unset, stays 250.
			// The AI values are 4-byte ints from offset 71.
			io.RealInputs = true;
			io.AIType[1] = 1;
			io.AIType[2] = 6;
			io.AIType[3] = 18;
			io.AI[1] = 250;
			io.AI[2] = 250;
			io.AI[3] = 2500;
			io.AI[4] = 250;
			io.WriteI();

			byte[] b = Helpers.Block(name);
			Assert.Equal(9989, Int32At(b, 71));
			Assert.Equal(1096, Int32At(b, 75));
			Assert.Equal(1009625, Int32At(b, 79));
			Assert.Equal(250, Int32At(b, 83));
			io.Disconnect();
		}

		[Fact]
		public void PressedWritesOnlyChangesIntoAFiveSlotRing()
		{
			TEmulationIO io = Connected();
			// Pressing key k sets bit k, giving 1, 3, 7, 15, 31; these five changes fill ring
			// slots 0..4, so the slot index byte has wrapped to 0.
			io.Pressed(0, true);  // 1
			io.Pressed(1, true);  // 3
			io.Pressed(2, true);  // 7
			io.Pressed(3, true);  // 15
			io.Pressed(4, true);  // 31
			io.Pressed(4, true);  // no change, not written
			byte[] b = Helpers.Block(name);
			Assert.Equal(0, b[33587]);
			io.Pressed(0, false); // 30, into slot 0 again

			b = Helpers.Block(name);
			// The key state holds 30, slot 0 is overwritten with 30 and the index becomes 1, while
			// slots 1..4 keep 3, 7, 15, 31.
			Assert.Equal(30, Int32At(b, 33579));
			Assert.Equal(1, b[33587]);
			Assert.Equal(new[] { 30, 3, 7, 15, 31 }, new[] { Int32At(b, 33588), Int32At(b, 33592), Int32At(b, 33596), Int32At(b, 33600), Int32At(b, 33604) });
			io.Disconnect();
		}

		[Fact]
		public void ReadOFlagsChannelTypesThatTheDeviceDoesNotAllow()
		{
			TIniFile devices = new TIniFile();
			devices.OpenFile(Path.Combine(Helpers.BinDir, "devices.ini"));
			TEmulationIO io = Connected();
			Helpers.Poke(name, 327, 4, 0, 0, 0, 0, 0, 0, 0, 4);     // AI1 and AI9: type 4
			Helpers.Poke(name, 359, 11, 11);                        // AO1, AO2: type 11

			io.ReadDeviceConfig(devices, "mcx15b");
			io.ReadO();
			Assert.Equal(8, io.numAI);
			Assert.True(io.AITypeInvalid[1]);   // default list has no 4
			Assert.True(io.AITypeInvalid[2]);   // AI2Type=1;2;3;6 has no 0
			Assert.False(io.AITypeInvalid[3]);
			Assert.False(io.AITypeInvalid[9]);  // above numAI: never flagged
			Assert.True(io.AOTypeInvalid[1]);   // AO1Type=0;4 has no 11
			Assert.False(io.AOTypeInvalid[2]);  // default ;0;4;5;8;11;
			Assert.False(io.AOTypeInvalid[7]);  // above numAO

			// An empty device name lifts numAI to 32, so AI9 is now checked and flagged, and AI2
			// passes without its per-device list.
			io.ReadDeviceConfig(devices, "");
			io.ReadO();
			Assert.Equal(32, io.numAI);
			Assert.True(io.AITypeInvalid[9]);
			Assert.False(io.AITypeInvalid[2]);
			io.Disconnect();
		}

		[Fact]
		public void SavedInputsRoundTripThroughTheFileTemplate()
		{
			// A short unrelated file must still be replaced by the full template; DI1..DI32 appear
			// as eight groups of four digits and each AI as a sign and ten digits.
			File.WriteAllText("ioEmulator_1.dat", "short\n");
			TEmulationIO io = new TEmulationIO();
			io.IOFile = "ioEmulator_1.dat";
			io.DI[1] = 1;
			io.DI[32] = 1;
			io.AI[1] = 42;
			io.AI[2] = -7;
			io.AI[32] = 1234567;
			Assert.Equal(1, io.WriteI_ToFile());
			long length = new FileInfo("ioEmulator_1.dat").Length;
			Assert.Contains("IO       00000 | 1000 0000 0000 0000 0000 0000 0000 0001 | +0000000042 -0000000007 +0000000000", File.ReadAllText("ioEmulator_1.dat"));

			io.DI[1] = 0;
			io.AI[1] = -1;
			Assert.Equal(1, io.WriteI_ToFile());
			Assert.Equal(length, new FileInfo("ioEmulator_1.dat").Length);

			TEmulationIO back = new TEmulationIO();
			back.IOFile = "ioEmulator_1.dat";
			back.ReadI_FromFile();
			Assert.Equal(io.DI, back.DI);
			Assert.Equal(io.AI, back.AI);

			TEmulationIO missing = new TEmulationIO();
			missing.IOFile = "ioEmulator_2.dat";
			missing.ReadI_FromFile();
			// With no file AI stays all zero, and the new file matches the first one's length, so
			// the template size does not depend on earlier contents.
			Assert.Equal(new int[33], missing.AI);
			Assert.Equal(1, missing.WriteI_ToFile());
			Assert.Equal(length, new FileInfo("ioEmulator_2.dat").Length);
		}

		[Fact]
		public void DllModeLeavesTheBlockAloneAndSavesTheInputs()
		{
			TEmulationIO io = new TEmulationIO();
			io.UseDll = true;
			io.IOFile = "ioEmulator_1.dat";
			// With UseDll set, WriteI returns -1 and the other calls must not throw, yet AI1 = 42
			// must still be in the saved file for a new instance.
			io.Init();
			Assert.Equal(312, io.GetBiosVer());
			Assert.True(io.Connect(name, false));
			io.AI[1] = 42;
			Assert.Equal(-1, io.WriteI());
			io.ReadO();
			io.ReadDisplay();
			io.Pressed(1, true);
			io.Disconnect();

			TEmulationIO back = new TEmulationIO();
			back.IOFile = "ioEmulator_1.dat";
			back.ReadI_FromFile();
			Assert.Equal(42, back.AI[1]);
		}
	}
}
