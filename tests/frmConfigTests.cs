/*
 * Tests the settings dialog opened from frmDisplay's tools button: the values it shows from
 * Simulation_1.dat and devices.ini, how choosing a device changes related controls, what OK writes
 * and that Cancel writes nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	public class frmConfigTests : IDisposable
	{
		readonly string dir;
		frmDisplay display;
		frmConfig f;

		public frmConfigTests()
		{
			dir = Helpers.NewWorkFolder();
		}

		public void Dispose()
		{
			Helpers.Close(display);
		}

		T C<T>(string name)
		{
			return Helpers.Get<T>(f, name);
		}

		/// <summary>Clicks the tools button and, while its ShowDialog is open, runs the action on the dialog.</summary>
		void Open(Action action)
		{
			Exception failed = null;
			f = null;
			// PerformClick returns only when the modal dialog closes, so the action runs from a
			// UI-thread timer firing inside the dialog's message loop; the timer stops on finding
			// the dialog so the action runs once.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				f = Application.OpenForms.OfType<frmConfig>().FirstOrDefault(x => x.Visible);
				if (f == null)
					return;
				t.Stop();
				try
				{
					action();
				}
				catch (Exception e)
				{
					// A failed assert inside the tick would be lost in the message loop, so it is
					// kept and rethrown after the dialog returns, with its original stack through
					// ExceptionDispatchInfo.
					failed = e;
				}
				if (f.Visible)
					f.Close();
			};
			t.Start();
			Helpers.Get<Button>(display, "btnConfig").PerformClick();
			t.Dispose();
			// f stays null if no visible frmConfig ever appeared.
			Assert.NotNull(f);
			if (failed != null)
				ExceptionDispatchInfo.Capture(failed).Throw();
		}

		[Fact]
		public void OkWritesTheSettingsAndRestartsARunningEmulation()
		{
			display = Helpers.OpenDisplay("[Simulator]\nDevice=mcx06d\nMCXWebPort=8081\n[Display]\nDisplayType=0\nDisplayWidth=256\n");
			Helpers.Get<Button>(display, "btnRun").PerformClick();
			Process p = Helpers.Get<Process>(display, "p");
			int pid = p.Id;
			Assert.Empty(Helpers.AnswerMessageBoxes(() => Open(() =>
			{
				ComboBox device = C<ComboBox>("txtDevice");
				// The list is an empty entry then the devices.ini sections in upper case; mcx06d
				// from the settings is preselected, and its UI target box is disabled.
				Assert.Equal(new[] { "", "MCX06D", "MCX08M remote", "MCX15B" }, device.Items.Cast<string>());
				Assert.Equal(1, device.SelectedIndex);
				Assert.False(C<ComboBox>("txtUITarget").Enabled);
				Assert.True(C<RadioButton>("chk256").Checked);
				Assert.True(C<CheckBox>("chkWeb").Checked);
				Assert.Equal(8081, C<NumericUpDown>("txtHTTPPort").Value);

				// MCX08M remote enables the UI target and selects the 98-pixel display and the CC
				// keyboard.
				device.SelectedIndex = 2;
				Assert.True(C<ComboBox>("txtUITarget").Enabled);
				Assert.Equal(1, C<ComboBox>("txtUITarget").SelectedIndex);
				Assert.True(C<RadioButton>("chk98").Checked);
				Assert.True(C<CheckBox>("chkCCkbd").Checked);
				C<CheckBox>("chkWeb").Checked = false;
				C<TextBox>("txtSerialNumber").Text = "1234";
				C<TextBox>("txtTitle").Text = "Unit 9";
				C<ComboBox>("txtForceNodeID").SelectedIndex = 5;
				C<Button>("btnOk").PerformClick();
			})));

			TIniFile ini = new TIniFile();
			ini.OpenFile(Path.Combine(dir, "Simulation_1.dat"));
			// OK writes the device in lower case without " remote", MCXWebPort 0 for web off,
			// MMIEmulation 1, a 98 by 64 display and the key string UDXOQAQA.
			Assert.Equal("mcx08m", ini.GetINIString("Simulator", "Device"));
			Assert.Equal("1234", ini.GetINIString("Simulator", "SerialNumber"));
			Assert.Equal("Unit 9", ini.GetINIString("Simulator", "Title"));
			Assert.Equal(0, ini.GetINIInt("Simulator", "MCXWebPort", -1));
			Assert.Equal(1, ini.GetINIInt("Simulator", "MMIEmulation"));
			Assert.Equal(5, ini.GetINIInt("Simulator", "ForceNodeID"));
			Assert.Equal(0, ini.GetINIInt("Display", "DisplayType", -2));
			Assert.Equal(98, ini.GetINIInt("Display", "DisplayWidth"));
			Assert.Equal(64, ini.GetINIInt("Display", "DisplayHeight"));
			Assert.Equal("UDXOQAQA", ini.GetINIString("Display", "Key"));

			// OK restarts the running unit, so the same Process object has a new Id.
			Assert.True(frmDisplay.EmulationOn);
			Assert.NotEqual(pid, p.Id);
			Assert.Equal("MCX08M remote", Helpers.Get<Label>(display, "lblDevice").Text);

			Button run = Helpers.Get<Button>(display, "btnRun");
			run.Enabled = false; // as -debuggerui leaves it
			run.Text = "(debug)";
			pid = p.Id;
			// With Run disabled and relabelled, OK only asks for a debugger restart and the unit
			// keeps its Id.
			Assert.Equal(new[] { "Restart debugger to activate new options" }, Helpers.AnswerMessageBoxes(() => Open(() => C<Button>("btnOk").PerformClick())));
			Assert.Equal(pid, p.Id);
		}

		[Fact]
		public void DisplayTypesAreReadAndWrittenAndCancelChangesNothing()
		{
			display = Helpers.OpenDisplay("[Display]\nDisplayType=-1\nKey=UDXORL\n");
			string before = File.ReadAllText("Simulation_1.dat");
			Open(() =>
			{
				// DisplayType -1 selects chkNone and web off disables the port box; turning web on
				// offers 8080.
				Assert.True(C<RadioButton>("chkNone").Checked);
				Assert.False(C<CheckBox>("chkCCkbd").Checked);
				Assert.False(C<NumericUpDown>("txtHTTPPort").Enabled);
				C<CheckBox>("chkWeb").Checked = true;
				Assert.Equal(8080, C<NumericUpDown>("txtHTTPPort").Value);
				C<RadioButton>("chkLed").Checked = true;
				C<TextBox>("txtTitle").Text = "changed";
				C<Button>("btnCancel").PerformClick();
			});
			// Cancel must leave the file byte for byte unchanged.
			Assert.Equal(before, File.ReadAllText("Simulation_1.dat"));

			Open(() =>
			{
				C<RadioButton>("chkLcx").Checked = true;
				C<CheckBox>("chkCCkbd").Checked = true;
				C<CheckBox>("chkWeb").Checked = true;
				C<Button>("btnOk").PerformClick();
			});
			TIniFile ini = new TIniFile();
			ini.OpenFile("Simulation_1.dat");
			// chkLcx is stored as DisplayType 2, the CC keyboard appends QA to UDXORL, web on
			// stores 8080 and no chosen device keeps Device empty.
			Assert.Equal(2, ini.GetINIInt("Display", "DisplayType"));
			Assert.Equal("UDXORLQA", ini.GetINIString("Display", "Key"));
			Assert.Equal(8080, ini.GetINIInt("Simulator", "MCXWebPort"));
			Assert.Equal("", ini.GetINIString("Simulator", "Device"));

			Open(() =>
			{
				// Reopening reads the written values back into the controls.
				Assert.True(C<RadioButton>("chkLcx").Checked);
				Assert.True(C<CheckBox>("chkCCkbd").Checked);
			});
		}
	}
}
