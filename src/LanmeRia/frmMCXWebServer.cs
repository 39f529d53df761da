/*
 * Shows the emulated unit's web log in a window by opening a TCP connection to the web port on the
 * local machine and polling it on a timer. A single static form instance is reused. StartWebLog
 * shows it and starts polling, and each tick connects, reads or closes depending on
 * frmDisplay.EmulationOn. Received text is appended to the log box unless paused.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace LanmeRia
{
    public partial class frmMCXWebServer : Form
    {
        /// <summary>
        /// Shared by the static start and stop methods; replaced with a new instance after the user
        /// closes and disposes it.
        /// </summary>
        static frmMCXWebServer frm=new frmMCXWebServer();

        System.Net.Sockets.Socket sk = null;

        public static void StartWebLog()
        {
            if (frm.IsDisposed)
                frm = new frmMCXWebServer();
            frm.Show();
            frm.tmrRefresh.Enabled = true;
        }

        public static void StopWebLog()
        {
            frm.tmrRefresh.Enabled = false;
            if (frm.sk != null)
            {
                frm.sk.Close();
                frm.sk = null;
            }
        }

        public frmMCXWebServer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new socket whenever none exists, because a closed socket is set to null rather
        /// than reused. A port of 0 in the Simulator section turns the log off. Any failure while
        /// connecting drops the socket, so the next tick retries with a new one.
        /// </summary>
        private void tmrRefresh_Tick(object sender, EventArgs e)
        {
            if (sk == null)
                sk = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            
            
            try
            {
            if ((frmDisplay.EmulationOn == true) && (sk.Connected == false))
            {
                int port = frmDisplay.MainDisplay.ini.GetINIInt("Simulator", "MCXWebPort", 0);
                if (port == 0)
                    return;
                sk.Connect(new System.Net.IPAddress(new byte[] { 127, 0, 0, 1 }), port);
                sk.Send(System.Text.Encoding.ASCII.GetBytes("GET /cgi-bin/mcxweblog.cgi HTTP/1.1\n\n"));
                txtLog.Clear();
            }
            else if ((frmDisplay.EmulationOn == false) && (sk.Connected == true))
            {
                sk.Close();
                sk = null;
                return;
            }
            }
            catch
            {
                sk.Close();
                sk = null;
                return;
            }

            if ((sk.Connected == true) && (sk.Available>0))
            {
                byte []data=new byte[sk.Available];
                if (data.Length > 0)
                {
                    sk.Receive(data);
                    // While paused, received data is still read but is discarded, not kept for
                    // later.
                    if (chkPause.Checked == false)
                    {
                        string s = System.Text.Encoding.UTF8.GetString(data);
                        s = txtLog.Text + s;
                        // Keeps only the last 100000 characters, so the box cannot grow without
                        // limit.
                        if (s.Length > 100000)
                            s = s.Substring(s.Length - 100000);
                        txtLog.Text = s;
                        txtLog.SelectionStart = txtLog.Text.Length;
                        txtLog.ScrollToCaret();
                    }
                }
            }
        }

        private void frmMCXWebServer_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (frm.sk != null)
            {
                frm.sk.Close();
                frm.sk = null;
            }
        }

        private void btnClearLog_Click(object sender, EventArgs e)
        {
            txtLog.Text = "";
        }

    }
}
