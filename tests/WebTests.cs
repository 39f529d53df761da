using System;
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

			Helpers.Get<CheckBox>(log, "chkPause").Checked = true;
			Helpers.Get<Button>(log, "btnClearLog").PerformClick();
			Helpers.Pump(1500);
			Assert.Equal("", text.Text);
			Helpers.Get<CheckBox>(log, "chkPause").Checked = false;
			Assert.True(Helpers.WaitFor(() => text.Text.Contains("DI="), 3000));

			Helpers.Get<Button>(display, "btnRun").PerformClick();
			Assert.Null(Helpers.Get<Socket>(log, "sk"));
			log.Close();
		}

		[Fact]
		public void WebButtonOpensTheBrowserOrSaysWhy()
		{
			display = Helpers.OpenDisplay("[Simulator]\nMCXWebPort=" + port + "\n");
			Button web = Helpers.Get<Button>(display, "btnWeb");
			Assert.True(web.Visible);
			Assert.Equal(new[] { "Can not start the browser!" }, Helpers.AnswerMessageBoxes(() => web.PerformClick()));

			display.ini.SetINIInt("Simulator", "MCXWebPort", 0);
			Assert.Equal(new[] { "MCXWeb not enabled!" }, Helpers.AnswerMessageBoxes(() => web.PerformClick()));
		}
	}
}
