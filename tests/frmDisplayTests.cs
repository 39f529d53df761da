/*
 * Tests frmDisplay, the main window, each in a fresh work folder: start-up from Simulation_1.dat
 * and saved inputs, running and stopping nvmdebugger.exe as the unit, the fields and IO table that
 * feed the shared block, display sizing, keys and their LEDs, closing, tracing, the COM console
 * and the table toggle. Controls are reached by field name through C, and the form's timers get
 * time through Helpers.Pump and WaitFor.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	public class frmDisplayTests : IDisposable
	{
		readonly string dir;
		frmDisplay f;

		public frmDisplayTests()
		{
			dir = Helpers.NewWorkFolder();
		}

		public void Dispose()
		{
			// Tests that close the form themselves leave it disposed, so only a form still open is
			// closed here.
			if (f != null && !f.IsDisposed)
				Helpers.Close(f);
		}

		T C<T>(string name)
		{
			return Helpers.Get<T>(f, name);
		}

		TIniFile Ini()
		{
			TIniFile ini = new TIniFile();
			ini.OpenFile(Path.Combine(dir, "Simulation_1.dat"));
			return ini;
		}

		/// <summary>
		/// Writes ioEmulator_1.dat with the given DI channels set and the rest zero, for the form
		/// to load when it opens.
		/// </summary>
		static void SaveInputs(params int[] di)
		{
			TEmulationIO saved = new TEmulationIO();
			saved.IOFile = "ioEmulator_1.dat";
			foreach (int i in di)
				saved.DI[i] = 1;
			saved.WriteI_ToFile();
		}

		/// <summary>
		/// Grid cells have no PerformClick, so the protected mouse handlers are invoked at the
		/// cell's centre; Helpers.Call searches base types, where these handlers are declared.
		/// </summary>
		static void Click(DataGridView grid, int column, int row)
		{
			Rectangle r = grid.GetCellDisplayRectangle(column, row, false);
			MouseEventArgs m = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
			Helpers.Call(grid, "OnMouseDown", m);
			Helpers.Call(grid, "OnMouseClick", m);
			Helpers.Call(grid, "OnMouseUp", m);
		}

		void Run()
		{
			C<Button>("btnRun").PerformClick();
			Assert.True(frmDisplay.EmulationOn);
		}

		[Fact]
		public void StartShowsTheFolderBiosDeviceSavedInputsAndTakesTheBlock()
		{
			TEmulationIO saved = new TEmulationIO();
			saved.IOFile = "ioEmulator_1.dat";
			saved.DI[2] = 1;
			saved.AI[1] = 42;
			saved.WriteI_ToFile();

			f = Helpers.OpenDisplay("[Simulator]\nDevice=mcx06d\n[Window]\nXpos=40\nYpos=30\n");

			// The title adds the folder to a fixed prefix, "bios 3.12" matches GetBiosVer's 312,
			// the device shows in upper case and Xpos/Ypos set the location.
			Assert.Equal("MCXSimulator - " + dir, f.Text);
			Assert.Equal("bios 3.12", C<Label>("lblBiosVer").Text);
			Assert.Equal("MCX06D", C<Label>("lblDevice").Text);
			Assert.Equal(new Point(40, 30), f.Location);
			Assert.False(C<CheckBox>("chkDI1").Checked);
			Assert.True(C<CheckBox>("chkDI2").Checked);
			Assert.Equal(42, C<NumericUpDown>("txtAI1").Value);
			// Opening alone, before Run, sets Active and takes the block, so another plain Connect
			// fails.
			Assert.Equal(1, Ini().GetINIInt("Run", "Active"));
			TEmulationIO other = new TEmulationIO();
			Assert.False(other.Connect(Helpers.BlockName(), false));
		}

		[Fact]
		public void RunStartsTheUnitWhoseOutputsAreShownAndStopKillsIt()
		{
			// Grid row r shows channel r+1, so rows 1, 2 and 11 hold DI2 from its checkbox and DI3
			// and DI12 from the file, each with the DO the unit echoes.
			SaveInputs(3, 12);
			f = Helpers.OpenDisplay("[Simulator]\nDevice=mcx15b\nShowIO=1\n");
			Run();
			Process p = C<Process>("p");
			Assert.Equal("&Stop", C<Button>("btnRun").Text);
			Assert.StartsWith("-startedbysim", p.StartInfo.Arguments);
			Assert.Equal(dir, p.StartInfo.WorkingDirectory);

			C<CheckBox>("chkDI2").Checked = true;
			C<NumericUpDown>("txtAI2").Value = 55;
			// The clock must leave 0:00:00.0 and read h:mm:ss.f within the first ten seconds.
			Assert.True(Helpers.WaitFor(() => C<CheckBox>("chkDO2").Checked && C<TextBox>("txtAO2").Text == "55" && C<Label>("lblTime").Text != "0:00:00.0"));
			Assert.Matches(@"^0:00:0\d\.\d$", C<Label>("lblTime").Text);
			DataGridView grid = C<DataGridView>("dataGridView1");
			foreach (int row in new[] { 1, 2, 11 })
			{
				Assert.Equal(true, grid.Rows[row].Cells[1].FormattedValue);
				Assert.Equal(true, grid.Rows[row].Cells[2].FormattedValue);
			}
			Assert.Equal(false, grid.Rows[0].Cells[2].FormattedValue);
			Assert.Equal(55, grid.Rows[1].Cells[4].Value);
			// AI cells are white for a valid type, light salmon for a type the device forbids and
			// light grey above numAI; row 8 is AI9.
			Assert.Equal(Color.White, grid.Rows[0].Cells[3].Style.BackColor);
			Assert.Equal(Color.LightSalmon, grid.Rows[1].Cells[3].Style.BackColor); // AI2Type has no 0
			Assert.Equal(Color.LightGray, grid.Rows[8].Cells[3].Style.BackColor);   // numAI=8

			C<Button>("btnRun").PerformClick();
			Assert.False(frmDisplay.EmulationOn);
			Assert.Equal("&Run", C<Button>("btnRun").Text);
			Assert.True(p.WaitForExit(3000));
		}

		[Fact]
		public void AMissingOrEndedUnitIsReported()
		{
			f = Helpers.OpenDisplay();
			string unit = Path.Combine(Application.StartupPath, "nvmdebugger.exe");
			// The unit lives in the shared program folder, so it is renamed back in finally for
			// every later test.
			File.Move(unit, unit + ".away");
			try
			{
				Assert.Equal(new[] { "Bios simulator not found" }, Helpers.AnswerMessageBoxes(() => C<Button>("btnRun").PerformClick()));
				Assert.False(frmDisplay.EmulationOn);
			}
			finally
			{
				File.Move(unit + ".away", unit);
			}

			Run();
			// Killing a running unit must end the emulation with this message and reset the
			// button.
			var shown = Helpers.AnswerMessageBoxes(() =>
			{
				C<Process>("p").Kill();
				Helpers.WaitFor(() => !frmDisplay.EmulationOn);
			});
			Assert.Equal(new[] { "Simulator dll is missing" }, shown);
			Assert.Equal("&Run", C<Button>("btnRun").Text);
		}

		[Fact]
		public void TableAndFieldsSetTheInputsInTheBlock()
		{
			SaveInputs(3);
			f = Helpers.OpenDisplay("[Simulator]\nShowIO=1\nRealInputs=1\n");
			Assert.True(f.EmulationIO.RealInputs);
			DataGridView grid = C<DataGridView>("dataGridView1");
			Helpers.Pump(300);

			// Column 1 holds DI; clicking DI3's cell clears the saved 1 in EmulationIO and its
			// checkbox, and a second click sets it again.
			Click(grid, 1, 2);
			Assert.Equal(0, f.EmulationIO.DI[3]);
			Assert.False(C<CheckBox>("chkDI3").Checked);
			Helpers.Pump(300);
			Click(grid, 1, 2);
			Assert.True(C<CheckBox>("chkDI3").Checked);

			grid.CurrentCell = grid.Rows[1].Cells[3];
			grid.Rows[1].Cells[3].Value = "77";
			Helpers.Call(f, "dataGridView1_CellLeave", grid, new DataGridViewCellEventArgs(3, 1));
			Assert.Equal(77, C<NumericUpDown>("txtAI2").Value);

			// A delta of 240 is two notches of 120, and AI2 rises one per notch, 77 to 79; a
			// non-numeric entry left behind is not taken.
			Helpers.Call(grid, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 240));
			Assert.Equal(79, f.EmulationIO.AI[2]);
			Assert.Equal(79, C<NumericUpDown>("txtAI2").Value);
			grid.Rows[1].Cells[3].Value = "abc";
			grid.CurrentCell = grid.Rows[2].Cells[3];
			Assert.Equal(79, f.EmulationIO.AI[2]);

			C<CheckBox>("chkDI8").Checked = true;
			C<NumericUpDown>("txtAI4").Value = -12;
			// Gives the timer time to write; DI1..DI8 are single bytes from offset 7, so DI3 and
			// DI8 are at 9 and 14, and AI2 and AI4 are 4-byte ints at 75 and 83.
			Helpers.Pump(400);
			byte[] block = Helpers.Block(Helpers.BlockName());
			Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 0, 1 }, new[] { block[7], block[8], block[9], block[10], block[11], block[12], block[13], block[14] });
			Assert.Equal(79, BitConverter.ToInt32(block, 75));
			Assert.Equal(-12, BitConverter.ToInt32(block, 83));
		}

		[Fact]
		public void DisplayTypesSizeTheScreen()
		{
			// The default 128 by 64 screen is doubled to 256 pixels, 98 wide becomes 196, 256 by
			// 128 stays at scale 1, and types 1 and 2 show the LED picture instead.
			var cases = new[]
			{
				new { ini = "", visible = true, width = 256, w = 128, h = 64, scale = 2 },
				new { ini = "[Display]\nDisplayWidth=98\n", visible = true, width = 196, w = 98, h = 64, scale = 2 },
				new { ini = "[Display]\nDisplayWidth=256\nDisplayHeight=128\n", visible = true, width = 256, w = 256, h = 128, scale = 1 },
				new { ini = "[Display]\nDisplayType=1\n", visible = false, width = 256, w = 128, h = 64, scale = 2 },
				new { ini = "[Display]\nDisplayType=2\n", visible = false, width = 256, w = 128, h = 64, scale = 2 },
				new { ini = "[Display]\nDisplayType=-1\n[Simulator]\nTitle=Unit 7\n", visible = true, width = 256, w = 128, h = 64, scale = 2 },
			};
			foreach (var c in cases)
			{
				f = Helpers.OpenDisplay(c.ini);
				PictureBox display = C<PictureBox>("picDisplay");
				Assert.Equal(c.visible, display.Visible);
				Assert.Equal(!c.visible, C<PictureBox>("picLedMCX06").Visible);
				Assert.Equal(c.width, display.Width);
				Assert.Equal(c.w, f.EmulationIO.DisplayW);
				Assert.Equal(c.h, f.EmulationIO.DisplayH);
				Assert.Equal(c.scale, f.XYScale);
				Assert.Equal(c.visible ? Color.DodgerBlue : Color.DarkGray, C<Button>("btnUIKeys").FlatAppearance.BorderColor);

				Control screen = c.visible ? (Control)display : C<PictureBox>("picLedMCX06");
				// The buffer is read before drawing, so when the screen shows, the old image has
				// been replaced and disposed and its Width throws.
				Image drawn = C<Image>("DisplayBuffer");
				using (Bitmap b = new Bitmap(screen.Width, screen.Height))
				{
					screen.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
					if (c.visible)
						Assert.Throws<ArgumentException>(() => drawn.Width); // replaced and freed
					if (c.w == 98)
						Assert.Equal(Color.Red.ToArgb(), b.GetPixel(195, 60).ToArgb());
					if (c.ini.Contains("DisplayType=-1"))
					{
						Color grey = b.GetPixel(100, 60);
						// DarkGray is 169 per channel, checked within two either way; the Title
						// setting replaces the window title.
						Assert.All(new[] { grey.R, grey.G, grey.B }, v => Assert.InRange(v, 167, 171)); // DarkGray
						Assert.Equal("Unit 7", f.Text);
					}
				}
				Helpers.Close(f);
			}
		}

		[Fact]
		public void KeysReachTheUnitAndItsLedsBuzzerAndKeyLedsComeBack()
		{
			f = Helpers.OpenDisplay("[Display]\nKey=UDXOQA\n");
			Button up = C<Button>("btnUP"), ok = C<Button>("btnOK"), keys = C<Button>("btnUIKeys");
			Assert.Equal("A", C<Button>("btnF2").Text);
			Assert.Equal("O", C<Button>("btnF1").Text);
			C<CheckBox>("chkDI1").Checked = true;
			Run();
			string name = Helpers.BlockName();

			// A right click leaves UP held, key state 1, until a left release; the unit answers
			// with the buzzer, a white UP label and, as DI1 is set, LED 1 in lime.
			Helpers.Call(up, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
			Helpers.Call(up, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
			Assert.True(Helpers.WaitFor(() => C<PictureBox>("picBuzzer").Visible && up.ForeColor == Color.White && C<Label>("lblLed1").BackColor == Color.Lime));
			Assert.Equal(1, BitConverter.ToInt32(Helpers.Block(name), 33579)); // held by the right click
			Helpers.Call(up, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
			Assert.Equal(0, BitConverter.ToInt32(Helpers.Block(name), 33579));

			// Space on OK gives key state 8; releasing it clears the buzzer and UP's colour.
			Helpers.Call(ok, "OnKeyDown", new KeyEventArgs(Keys.Space));
			Assert.Equal(8, BitConverter.ToInt32(Helpers.Block(name), 33579));
			Helpers.Call(ok, "OnKeyUp", new KeyEventArgs(Keys.Space));
			Assert.True(Helpers.WaitFor(() => !C<PictureBox>("picBuzzer").Visible && up.ForeColor != Color.White));

			f.Activate();
			keys.Focus();
			Helpers.Pump(100);
			Assert.True(keys.Focused);
			Assert.Equal(2, keys.FlatAppearance.BorderSize);
			// 0x100 is WM_KEYDOWN; with the keys button focused and bordered, ProcessCmdKey takes
			// Down, returns true and presses value 2, and key-up releases it.
			Message down = Message.Create(keys.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
			Assert.True((bool)Helpers.Call(f, "ProcessCmdKey", down, Keys.Down));
			Assert.Equal(2, BitConverter.ToInt32(Helpers.Block(name), 33579));
			Helpers.Call(keys, "OnKeyUp", new KeyEventArgs(Keys.Down));
			Assert.Equal(0, BitConverter.ToInt32(Helpers.Block(name), 33579));
			C<Button>("btnRun").Focus();
			Helpers.Pump(100);
			Assert.Equal(0, keys.FlatAppearance.BorderSize);
		}

		[Fact]
		public void KeysMissingFromTheKeyboardAreDisabled()
		{
			// With only UDXO in the key string, F1 and F2 are disabled and F1 shows "<"; a Left
			// arrow is still consumed but presses nothing.
			f = Helpers.OpenDisplay("[Display]\nKey=UDXO\n");
			Assert.False(C<Button>("btnF1").Enabled);
			Assert.False(C<Button>("btnF2").Enabled);
			Assert.True(C<Button>("btnESC").Enabled);
			Assert.Equal("<", C<Button>("btnF1").Text);
			Button keys = C<Button>("btnUIKeys");
			f.Activate();
			keys.Focus();
			Helpers.Pump(100);
			Message down = Message.Create(keys.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
			Assert.True((bool)Helpers.Call(f, "ProcessCmdKey", down, Keys.Left));
			Assert.Equal(0, BitConverter.ToInt32(Helpers.Block(Helpers.BlockName()), 33579));
		}

		[Fact]
		public void CloseSavesInputsFreesTheBlockAndKeepsTheWindowPlace()
		{
			f = Helpers.OpenDisplay();
			Run();
			Process p = C<Process>("p");
			C<CheckBox>("chkDI4").Checked = true;
			C<NumericUpDown>("txtAI3").Value = 33;
			f.Location = new Point(50, 60);
			// Closing must stop the unit, save DI4 and AI3, clear Active, store place and width
			// and free the block.
			Helpers.Close(f);

			Assert.True(p.WaitForExit(3000));
			TEmulationIO saved = new TEmulationIO();
			saved.IOFile = "ioEmulator_1.dat";
			saved.ReadI_FromFile();
			Assert.Equal(1, saved.DI[4]);
			Assert.Equal(33, saved.AI[3]);
			TIniFile ini = Ini();
			Assert.Equal(0, ini.GetINIInt("Run", "Active"));
			Assert.Equal(50, ini.GetINIInt("Window", "Xpos"));
			Assert.Equal(60, ini.GetINIInt("Window", "Ypos"));
			Assert.True(ini.GetINIInt("Window", "Width") > 0);
			Assert.True(saved.Connect(Helpers.BlockName(), false));
			saved.Disconnect();
		}

		[Fact]
		public void RecordAndReplayStartTheUnitWithTraceOptions()
		{
			f = Helpers.OpenDisplay();
			// p is read before any start, so the later Arguments checks show the form reuses one
			// Process object.
			Process p = C<Process>("p");
			C<RadioButton>("btnRec").Checked = true;
			Assert.True(frmDisplay.EmulationOn);
			Assert.EndsWith(" -trace", p.StartInfo.Arguments);
			C<RadioButton>("btnReplay").Checked = true;
			Assert.True(frmDisplay.EmulationOn);
			Assert.EndsWith(" -replay -trace", p.StartInfo.Arguments);
			Assert.False(p.HasExited);
			C<RadioButton>("btnStop").Checked = true;
			Assert.False(frmDisplay.EmulationOn);
			Assert.True(p.WaitForExit(3000));
		}

		[Fact]
		public void ComConsoleShowsTheComFileAndSendsTypedLines()
		{
			File.WriteAllText("comEmulator.dat", "boot\n");
			f = Helpers.OpenDisplay("[Option]\nShowCOM_Button=1\n");
			CheckBox com = C<CheckBox>("chkCOM");
			ComboBox input = C<ComboBox>("txtConsoleW");
			Assert.True(com.Visible);
			Assert.False(input.Visible);
			com.Checked = true;
			Assert.True(input.Visible);

			for (int i = 1; i <= 10; i++)
			{
				input.Text = "line" + i;
				Helpers.Call(input, "OnKeyPress", new KeyPressEventArgs('\r'));
			}
			input.SelectedIndex = 9; // the oldest line, recalled from the history
			Helpers.Call(input, "OnKeyPress", new KeyPressEventArgs('\r'));
			// A recalled line is sent, cleared and moved to the top with the count kept at ten;
			// each line goes to comEmulator.dat with CRLF after the existing text.
			Assert.Equal("", input.Text);
			Assert.Equal(10, input.Items.Count);
			Assert.Equal("line1", input.Items[0]);
			Assert.Equal("line10", input.Items[1]);
			Assert.StartsWith("boot\nline1\r\nline2\r\n", File.ReadAllText("comEmulator.dat"));
			Assert.EndsWith("line10\r\nline1\r\n", File.ReadAllText("comEmulator.dat"));
			Assert.True(Helpers.WaitFor(() => C<TextBox>("txtConsoleR").Text.EndsWith("line1\r\r\n")));
		}

		[Fact]
		public void PlusButtonShowsTheTableAndRemembersIt()
		{
			f = Helpers.OpenDisplay();
			DataGridView grid = C<DataGridView>("dataGridView1");
			CheckBox plus = C<CheckBox>("chkShowIO");
			Assert.False(grid.Visible);
			// Checking the plus box shows the table, widens the form, puts the table 10 pixels
			// from the right edge and saves ShowIO=1; unchecking undoes it.
			int width = f.Width;
			plus.Checked = true;
			Helpers.Pump(100);
			Assert.True(grid.Visible);
			Assert.True(f.Width > width);
			Assert.Equal(f.ClientSize.Width - 10, grid.Right);
			Assert.Equal(1, Ini().GetINIInt("Simulator", "ShowIO"));
			plus.Checked = false;
			Assert.False(grid.Visible);
			Assert.Equal(0, Ini().GetINIInt("Simulator", "ShowIO"));
		}
	}
}
