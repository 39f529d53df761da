/*
 * Covers frmDisplay's MCXWeb parts on a free loopback port: the log window that MCXWebDebug opens,
 * which must show the unit's HTTP replies while the emulation runs, and the Web button, which
 * opens the address through xdg-open or reports why it cannot.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using ValraNo;
using Xunit;

namespace LanmeRia.Tests
{
	public class WebTests : IDisposable
	{
		readonly int port;
		frmDisplay display;

		public WebTests()
		{
			Helpers.NewWorkFolder();
			// Port 0 lets the system pick a free port; the listener stops at once so the form can
			// use the number.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
		}

		public void Dispose()
		{
			Helpers.Close(display);
		}

		[Fact]
		public void WebLogWindowShowsTheUnitsLogWhileTheEmulationRuns()
		{
			display = Helpers.OpenDisplay("[Simulator]\nMCXWebPort=" + port + "\nMCXWebDebug=1\n");
			frmMCXWebServer log = (frmMCXWebServer)typeof(frmMCXWebServer).GetField("frm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			TextBox text = Helpers.Get<TextBox>(log, "txtLog");
			Assert.True(log.Visible);
			Helpers.Get<Button>(display, "btnRun").PerformClick();
			Assert.True(Helpers.WaitFor(() => text.Text.Contains(" DI=00000000 AI1=0"), 8000));
			Assert.StartsWith("HTTP/1.1 200 OK", text.Text);

			// While paused, a cleared log must stay empty for 1.5 seconds; unpausing brings DI
			// lines back.
			Helpers.Get<CheckBox>(log, "chkPause").Checked = true;
			Helpers.Get<Button>(log, "btnClearLog").PerformClick();
			Helpers.Pump(1500);
			Assert.Equal("", text.Text);
			Helpers.Get<CheckBox>(log, "chkPause").Checked = false;
			Assert.True(Helpers.WaitFor(() => text.Text.Contains("DI="), 3000));

			Helpers.Get<Button>(display, "btnRun").PerformClick();
			// Stopping the emulation must drop the log's socket.
			Assert.Null(Helpers.Get<Socket>(log, "sk"));
			log.Close();
		}

		[Fact]
		public void WebButtonOpensTheBrowserOrSaysWhy()
		{
			string bin = Path.GetFullPath("bin"), opened = Path.GetFullPath("opened.txt");
			Directory.CreateDirectory(bin);
			// A script named xdg-open writes its first argument to opened.txt, showing which
			// address the button opened without a browser.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			display = Helpers.OpenDisplay("[Simulator]\nMCXWebPort=" + port + "\n");
			Button web = Helpers.Get<Button>(display, "btnWeb");
			Assert.True(web.Visible);
			try
			{
				Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
				Assert.Empty(Helpers.AnswerMessageBoxes(() => web.PerformClick()));
				Assert.True(Helpers.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened) == "http://127.0.0.1:" + port + "\n"));

				// A PATH holding only the work folder, which has no xdg-open, makes the start
				// fail; PATH is restored in finally for later tests.
				Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("."));
				Assert.Equal(new[] { "Can not start the browser!" }, Helpers.AnswerMessageBoxes(() => web.PerformClick()));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}

			// The port is cleared on disk after the window opened, so the click must read the
			// setting again and refuse.
			display.ini.SetINIInt("Simulator", "MCXWebPort", 0);
			Assert.Equal(new[] { "MCXWeb not enabled!" }, Helpers.AnswerMessageBoxes(() => web.PerformClick()));
		}
	}
}
