/*
 * Simulator window that shows an emulated device's display, LEDs and buzzer, and lets the user
 * drive its digital and analog inputs while watching its outputs. All device state lives in the
 * shared EmulationIO object. Input controls, the I/O grid and key handlers write DI, AI or key
 * presses and set Changed. The 250 ms refresh timer then reads outputs, pushes inputs with WriteI
 * and repaints. frmDisplay_Load parses command-line flags, opens per-session files named after the
 * session ID, and calls Init before Connect. Instances coordinate through the Run/Active INI
 * value, which the one-second reload timer polls. StartStopEmulation launches and kills the
 * external debugger process; it is driven by the Run button, the replay group and form closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValraNo;

namespace LanmeRia
{
	/// <summary>
	/// Descrizione di riepilogo per frmDisplay.
	/// </summary>
	public class frmDisplay : System.Windows.Forms.Form
	{

		/// <summary>
		/// The single window created in Main; Load uses it to set the title and the reload timer
		/// uses it to bring the window to the front.
		/// </summary>
		public static frmDisplay MainDisplay;
		/// <summary>
		/// True while the external debugger process is running, or from startup when -debuggerui is
		/// given; StartStopEmulation decides whether to start or stop from this flag.
		/// </summary>
		public static bool EmulationOn = false;
		/// <summary>
		/// Shared device state: the handlers below write inputs into it, and the timers and paint
		/// handlers read outputs and display data from it.
		/// </summary>
		public TEmulationIO EmulationIO = new TEmulationIO();
		private System.Windows.Forms.Label lblSimulator;
		private System.Windows.Forms.PictureBox picDisplay;
		private System.Windows.Forms.Button btnF1;
		private System.Windows.Forms.Button btnUP;
		private System.Windows.Forms.Button btnF2;
		private System.Windows.Forms.Button btnDW;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnESC;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown txtAI1;
		private System.Windows.Forms.TextBox txtAO1;
		private System.Windows.Forms.TextBox txtAO2;
		private System.Windows.Forms.NumericUpDown txtAI2;
		private System.Windows.Forms.TextBox txtAO3;
		private System.Windows.Forms.NumericUpDown txtAI3;
		private System.Windows.Forms.TextBox txtAO4;
		private System.Windows.Forms.NumericUpDown txtAI4;
		private System.Windows.Forms.CheckBox chkDI1;
		private System.Windows.Forms.CheckBox chkDI2;
		private System.Windows.Forms.CheckBox chkDI3;
		private System.Windows.Forms.CheckBox chkDI4;
		private System.Windows.Forms.CheckBox chkDI5;
		private System.Windows.Forms.CheckBox chkDI6;
		private System.Windows.Forms.CheckBox chkDI7;
		private System.Windows.Forms.CheckBox chkDI8;
		private System.Windows.Forms.CheckBox chkDO7;
		private System.Windows.Forms.CheckBox chkDO1;
		private System.Windows.Forms.CheckBox chkDO4;
		private System.Windows.Forms.CheckBox chkDO8;
		private System.Windows.Forms.CheckBox chkDO6;
		private System.Windows.Forms.CheckBox chkDO3;
		private System.Windows.Forms.CheckBox chkDO2;
		private System.Windows.Forms.CheckBox chkDO5;
		private System.Windows.Forms.Timer tmrRefresh;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.ComboBox txtConsoleW;
		private System.Windows.Forms.Label lblCom;
		private System.Windows.Forms.TextBox txtConsoleR;
		private Button btnRun;
		private Label lblTimeDescr;
		/// <summary>
		/// Opened in Load on Simulation_&lt;session&gt;.dat; holds display settings, window
		/// placement and the Run/Active value used to coordinate instances.
		/// </summary>
		public ValraNo.TIniFile ini = new ValraNo.TIniFile();
		/// <summary>
		/// One Process object reused for every start; StartStopEmulation refills its StartInfo each
		/// time before calling Start.
		/// </summary>
		private System.Diagnostics.Process p= new System.Diagnostics.Process();
		private Timer tmrReload;
		private Label label5;
		/// <summary>
		/// Screen pixels per display dot; ReadDisplayType sets 1 for a type-0 display wider than
		/// 128 dots, otherwise 2.
		/// </summary>
		public int XYScale = 2;
		private CheckBox chkShowIO;
		private PictureBox picBuzzer;
		private GroupBox grpReplay;
		private RadioButton btnStop;
		private RadioButton btnReplay;
		private RadioButton btnPause;
		private ToolTip toolTip1;
		private RadioButton btnRec;
		private PictureBox picLedMCX06;
		private PictureBox picBackgroundMCX06LED;
		private DataGridView dataGridView1;
		private CheckBox chkCOM;
		private PictureBox picBackgroundLCX06;
		private Label lblLed1;
		private Label lblLed2;
		private Label lblLed3;
		private Label lblBiosVer;
		private Label lblDevice;
		private Button btnWeb;
		private Button btnUIKeys;
		private Label lblUITarget;
		private Button btnConfig;
		/// <summary>
		/// Set by -DebugLedDisplay; lit dots on the LED panel are then drawn white instead of
		/// black.
		/// </summary>
		private bool DebugLedDisplay = false;

		/// <summary>
		/// Read from the Display section in ReadDisplayType. Type 0 is drawn as a pixel grid, -1 as
		/// a blank gray box, and any other value as the LED panel.
		/// </summary>
		private int DisplayType, DisplayWidth, DisplayHeight;

		/// <summary>
		/// Chooses Hidden rather than Minimized window style for the debugger process; defaults to
		/// hidden when the INI value is missing.
		/// </summary>
		private bool HideConsole;

		/// <summary>
		/// Windows message IDs checked in ProcessCmdKey so that only key-down messages are turned
		/// into device key presses.
		/// </summary>
		private const int WM_KEYDOWN = 0x100;
		private const int WM_SYSKEYDOWN = 0x104;

		/// <summary>
		/// Off-screen bitmap created in Load from the DisplayData bounds. Both paint handlers draw
		/// into it and then copy it to the screen, and picDisplay_Paint swaps in a
		/// brightness-adjusted copy on each paint.
		/// </summary>
		private System.Drawing.Image DisplayBuffer;
		/// <summary>
		/// Builds only the designer controls; all setup that needs the command line or the INI file
		/// waits for the Load event.
		/// </summary>
		public frmDisplay()
		{
			//
			// Necessario per la finestra di progettazione
			//
			InitializeComponent();
		}

		/// <summary>
		/// Pulire le risorse in uso.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the two timers and the tooltip created in InitializeComponent, so
			// disposing it releases them with the form.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDisplay));
			this.lblSimulator = new System.Windows.Forms.Label();
			this.btnUP = new System.Windows.Forms.Button();
			this.btnF2 = new System.Windows.Forms.Button();
			this.btnF1 = new System.Windows.Forms.Button();
			this.btnDW = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnESC = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.txtAI1 = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.txtAO1 = new System.Windows.Forms.TextBox();
			this.txtAO2 = new System.Windows.Forms.TextBox();
			this.txtAI2 = new System.Windows.Forms.NumericUpDown();
			this.txtAO3 = new System.Windows.Forms.TextBox();
			this.txtAI3 = new System.Windows.Forms.NumericUpDown();
			this.txtAO4 = new System.Windows.Forms.TextBox();
			this.txtAI4 = new System.Windows.Forms.NumericUpDown();
			this.lblTimeDescr = new System.Windows.Forms.Label();
			this.lblTime = new System.Windows.Forms.Label();
			this.chkDI1 = new System.Windows.Forms.CheckBox();
			this.chkDI2 = new System.Windows.Forms.CheckBox();
			this.chkDI3 = new System.Windows.Forms.CheckBox();
			this.chkDI4 = new System.Windows.Forms.CheckBox();
			this.chkDI5 = new System.Windows.Forms.CheckBox();
			this.chkDI6 = new System.Windows.Forms.CheckBox();
			this.chkDI7 = new System.Windows.Forms.CheckBox();
			this.chkDI8 = new System.Windows.Forms.CheckBox();
			this.chkDO7 = new System.Windows.Forms.CheckBox();
			this.chkDO1 = new System.Windows.Forms.CheckBox();
			this.chkDO4 = new System.Windows.Forms.CheckBox();
			this.chkDO8 = new System.Windows.Forms.CheckBox();
			this.chkDO6 = new System.Windows.Forms.CheckBox();
			this.chkDO3 = new System.Windows.Forms.CheckBox();
			this.chkDO2 = new System.Windows.Forms.CheckBox();
			this.chkDO5 = new System.Windows.Forms.CheckBox();
			this.tmrRefresh = new System.Windows.Forms.Timer(this.components);
			this.txtConsoleW = new System.Windows.Forms.ComboBox();
			this.lblCom = new System.Windows.Forms.Label();
			this.txtConsoleR = new System.Windows.Forms.TextBox();
			this.btnRun = new System.Windows.Forms.Button();
			this.tmrReload = new System.Windows.Forms.Timer(this.components);
			this.label5 = new System.Windows.Forms.Label();
			this.chkShowIO = new System.Windows.Forms.CheckBox();
			this.grpReplay = new System.Windows.Forms.GroupBox();
			this.btnReplay = new System.Windows.Forms.RadioButton();
			this.btnPause = new System.Windows.Forms.RadioButton();
			this.btnRec = new System.Windows.Forms.RadioButton();
			this.btnStop = new System.Windows.Forms.RadioButton();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.chkCOM = new System.Windows.Forms.CheckBox();
			this.btnWeb = new System.Windows.Forms.Button();
			this.btnUIKeys = new System.Windows.Forms.Button();
			this.picBuzzer = new System.Windows.Forms.PictureBox();
			this.picLedMCX06 = new System.Windows.Forms.PictureBox();
			this.picDisplay = new System.Windows.Forms.PictureBox();
			this.picBackgroundMCX06LED = new System.Windows.Forms.PictureBox();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			this.picBackgroundLCX06 = new System.Windows.Forms.PictureBox();
			this.lblLed1 = new System.Windows.Forms.Label();
			this.lblLed2 = new System.Windows.Forms.Label();
			this.lblLed3 = new System.Windows.Forms.Label();
			this.lblBiosVer = new System.Windows.Forms.Label();
			this.btnConfig = new System.Windows.Forms.Button();
			this.lblDevice = new System.Windows.Forms.Label();
			this.lblUITarget = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.txtAI1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI4)).BeginInit();
			this.grpReplay.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picBuzzer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picLedMCX06)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picDisplay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picBackgroundMCX06LED)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picBackgroundLCX06)).BeginInit();
			this.SuspendLayout();
			// 
			// lblSimulator
			// 
			this.lblSimulator.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSimulator.Location = new System.Drawing.Point(24, 4);
			this.lblSimulator.Name = "lblSimulator";
			this.lblSimulator.Size = new System.Drawing.Size(528, 40);
			this.lblSimulator.TabIndex = 0;
			this.lblSimulator.Text = "MCXSimulator";
			this.lblSimulator.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.toolTip1.SetToolTip(this.lblSimulator, "MCXSimulator v 3.67");
			// 
			// btnUP
			// 
			this.btnUP.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnUP.Location = new System.Drawing.Point(288, 56);
			this.btnUP.Name = "btnUP";
			this.btnUP.Size = new System.Drawing.Size(72, 38);
			this.btnUP.TabIndex = 1;
			this.btnUP.Tag = "0";
			this.btnUP.Text = "UP";
			this.toolTip1.SetToolTip(this.btnUP, "Right mouse click will hold the key pressed");
			this.btnUP.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnUP.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnUP.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnUP.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// btnF2
			// 
			this.btnF2.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnF2.Location = new System.Drawing.Point(368, 104);
			this.btnF2.Name = "btnF2";
			this.btnF2.Size = new System.Drawing.Size(72, 38);
			this.btnF2.TabIndex = 4;
			this.btnF2.Tag = "4";
			this.btnF2.Text = ">";
			this.toolTip1.SetToolTip(this.btnF2, "Right mouse click will hold the key pressed");
			this.btnF2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnF2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnF2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnF2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// btnF1
			// 
			this.btnF1.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnF1.Location = new System.Drawing.Point(288, 104);
			this.btnF1.Name = "btnF1";
			this.btnF1.Size = new System.Drawing.Size(72, 38);
			this.btnF1.TabIndex = 3;
			this.btnF1.Tag = "5";
			this.btnF1.Text = "<";
			this.toolTip1.SetToolTip(this.btnF1, "Right mouse click will hold the key pressed");
			this.btnF1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnF1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnF1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnF1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// btnDW
			// 
			this.btnDW.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnDW.Location = new System.Drawing.Point(288, 152);
			this.btnDW.Name = "btnDW";
			this.btnDW.Size = new System.Drawing.Size(72, 38);
			this.btnDW.TabIndex = 5;
			this.btnDW.Tag = "1";
			this.btnDW.Text = "DOWN";
			this.toolTip1.SetToolTip(this.btnDW, "Right mouse click will hold the key pressed");
			this.btnDW.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnDW.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnDW.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnDW.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// btnOK
			// 
			this.btnOK.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnOK.Location = new System.Drawing.Point(368, 152);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 38);
			this.btnOK.TabIndex = 6;
			this.btnOK.Tag = "3";
			this.btnOK.Text = "OK";
			this.toolTip1.SetToolTip(this.btnOK, "Right mouse click will hold the key pressed");
			this.btnOK.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnOK.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnOK.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnOK.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// btnESC
			// 
			this.btnESC.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnESC.Location = new System.Drawing.Point(368, 56);
			this.btnESC.Name = "btnESC";
			this.btnESC.Size = new System.Drawing.Size(72, 38);
			this.btnESC.TabIndex = 2;
			this.btnESC.Tag = "2";
			this.btnESC.Text = "ESC";
			this.toolTip1.SetToolTip(this.btnESC, "Right mouse click will hold the key pressed");
			this.btnESC.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyUp);
			this.btnESC.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseDown);
			this.btnESC.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnDW_MouseUp);
			this.btnESC.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btnDW_KeyDown);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(13, 242);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "DI";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(13, 280);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(24, 16);
			this.label6.TabIndex = 6;
			this.label6.Text = "DO";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(256, 240);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "AI";
			// 
			// txtAI1
			// 
			this.txtAI1.Location = new System.Drawing.Point(280, 240);
			this.txtAI1.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.txtAI1.Minimum = new decimal(new int[] {
            9999999,
            0,
            0,
            -2147483648});
			this.txtAI1.Name = "txtAI1";
			this.txtAI1.Size = new System.Drawing.Size(64, 20);
			this.txtAI1.TabIndex = 18;
			this.txtAI1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtAI1.Value = new decimal(new int[] {
            88888,
            0,
            0,
            -2147483648});
			this.txtAI1.ValueChanged += new System.EventHandler(this.txtAIx_ValueChanged);
			this.txtAI1.Validating += new System.ComponentModel.CancelEventHandler(this.txtAIx_Validating);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(256, 280);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(24, 16);
			this.label4.TabIndex = 6;
			this.label4.Text = "AO";
			// 
			// txtAO1
			// 
			this.txtAO1.Location = new System.Drawing.Point(280, 280);
			this.txtAO1.Name = "txtAO1";
			this.txtAO1.ReadOnly = true;
			this.txtAO1.Size = new System.Drawing.Size(48, 20);
			this.txtAO1.TabIndex = 30;
			this.txtAO1.Text = "-88888";
			this.txtAO1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// txtAO2
			// 
			this.txtAO2.Location = new System.Drawing.Point(352, 280);
			this.txtAO2.Name = "txtAO2";
			this.txtAO2.ReadOnly = true;
			this.txtAO2.Size = new System.Drawing.Size(48, 20);
			this.txtAO2.TabIndex = 31;
			this.txtAO2.Text = "-88888";
			this.txtAO2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// txtAI2
			// 
			this.txtAI2.Location = new System.Drawing.Point(352, 240);
			this.txtAI2.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.txtAI2.Minimum = new decimal(new int[] {
            9999999,
            0,
            0,
            -2147483648});
			this.txtAI2.Name = "txtAI2";
			this.txtAI2.Size = new System.Drawing.Size(64, 20);
			this.txtAI2.TabIndex = 19;
			this.txtAI2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtAI2.Value = new decimal(new int[] {
            88888,
            0,
            0,
            -2147483648});
			this.txtAI2.ValueChanged += new System.EventHandler(this.txtAIx_ValueChanged);
			this.txtAI2.Validating += new System.ComponentModel.CancelEventHandler(this.txtAIx_Validating);
			// 
			// txtAO3
			// 
			this.txtAO3.Location = new System.Drawing.Point(424, 280);
			this.txtAO3.Name = "txtAO3";
			this.txtAO3.ReadOnly = true;
			this.txtAO3.Size = new System.Drawing.Size(48, 20);
			this.txtAO3.TabIndex = 32;
			this.txtAO3.Text = "-88888";
			this.txtAO3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// txtAI3
			// 
			this.txtAI3.Location = new System.Drawing.Point(424, 240);
			this.txtAI3.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.txtAI3.Minimum = new decimal(new int[] {
            9999999,
            0,
            0,
            -2147483648});
			this.txtAI3.Name = "txtAI3";
			this.txtAI3.Size = new System.Drawing.Size(64, 20);
			this.txtAI3.TabIndex = 20;
			this.txtAI3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtAI3.Value = new decimal(new int[] {
            88888,
            0,
            0,
            -2147483648});
			this.txtAI3.ValueChanged += new System.EventHandler(this.txtAIx_ValueChanged);
			this.txtAI3.Validating += new System.ComponentModel.CancelEventHandler(this.txtAIx_Validating);
			// 
			// txtAO4
			// 
			this.txtAO4.Location = new System.Drawing.Point(496, 280);
			this.txtAO4.Name = "txtAO4";
			this.txtAO4.ReadOnly = true;
			this.txtAO4.Size = new System.Drawing.Size(48, 20);
			this.txtAO4.TabIndex = 33;
			this.txtAO4.Text = "-88888";
			this.txtAO4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// txtAI4
			// 
			this.txtAI4.Location = new System.Drawing.Point(496, 240);
			this.txtAI4.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
			this.txtAI4.Minimum = new decimal(new int[] {
            9999999,
            0,
            0,
            -2147483648});
			this.txtAI4.Name = "txtAI4";
			this.txtAI4.Size = new System.Drawing.Size(64, 20);
			this.txtAI4.TabIndex = 21;
			this.txtAI4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtAI4.Value = new decimal(new int[] {
            88888,
            0,
            0,
            -2147483648});
			this.txtAI4.ValueChanged += new System.EventHandler(this.txtAIx_ValueChanged);
			this.txtAI4.Validating += new System.ComponentModel.CancelEventHandler(this.txtAIx_Validating);
			// 
			// lblTimeDescr
			// 
			this.lblTimeDescr.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.lblTimeDescr.Location = new System.Drawing.Point(464, 56);
			this.lblTimeDescr.Name = "lblTimeDescr";
			this.lblTimeDescr.Size = new System.Drawing.Size(88, 40);
			this.lblTimeDescr.TabIndex = 10;
			this.lblTimeDescr.Text = "Time";
			this.lblTimeDescr.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// lblTime
			// 
			this.lblTime.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
			this.lblTime.Location = new System.Drawing.Point(464, 72);
			this.lblTime.Name = "lblTime";
			this.lblTime.Size = new System.Drawing.Size(88, 16);
			this.lblTime.TabIndex = 10;
			this.lblTime.Text = "0.0";
			this.lblTime.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			// 
			// chkDI1
			// 
			this.chkDI1.Checked = true;
			this.chkDI1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI1.Location = new System.Drawing.Point(37, 243);
			this.chkDI1.Name = "chkDI1";
			this.chkDI1.Size = new System.Drawing.Size(16, 16);
			this.chkDI1.TabIndex = 10;
			this.chkDI1.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI2
			// 
			this.chkDI2.Checked = true;
			this.chkDI2.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI2.Location = new System.Drawing.Point(66, 243);
			this.chkDI2.Name = "chkDI2";
			this.chkDI2.Size = new System.Drawing.Size(16, 16);
			this.chkDI2.TabIndex = 11;
			this.chkDI2.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI3
			// 
			this.chkDI3.Checked = true;
			this.chkDI3.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI3.Location = new System.Drawing.Point(93, 243);
			this.chkDI3.Name = "chkDI3";
			this.chkDI3.Size = new System.Drawing.Size(16, 16);
			this.chkDI3.TabIndex = 12;
			this.chkDI3.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI4
			// 
			this.chkDI4.Checked = true;
			this.chkDI4.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI4.Location = new System.Drawing.Point(120, 243);
			this.chkDI4.Name = "chkDI4";
			this.chkDI4.Size = new System.Drawing.Size(16, 16);
			this.chkDI4.TabIndex = 13;
			this.chkDI4.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI5
			// 
			this.chkDI5.Checked = true;
			this.chkDI5.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI5.Location = new System.Drawing.Point(149, 243);
			this.chkDI5.Name = "chkDI5";
			this.chkDI5.Size = new System.Drawing.Size(16, 16);
			this.chkDI5.TabIndex = 14;
			this.chkDI5.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI6
			// 
			this.chkDI6.Checked = true;
			this.chkDI6.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI6.Location = new System.Drawing.Point(178, 243);
			this.chkDI6.Name = "chkDI6";
			this.chkDI6.Size = new System.Drawing.Size(16, 16);
			this.chkDI6.TabIndex = 15;
			this.chkDI6.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI7
			// 
			this.chkDI7.Checked = true;
			this.chkDI7.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI7.Location = new System.Drawing.Point(205, 243);
			this.chkDI7.Name = "chkDI7";
			this.chkDI7.Size = new System.Drawing.Size(16, 16);
			this.chkDI7.TabIndex = 16;
			this.chkDI7.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDI8
			// 
			this.chkDI8.Checked = true;
			this.chkDI8.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDI8.Location = new System.Drawing.Point(233, 243);
			this.chkDI8.Name = "chkDI8";
			this.chkDI8.Size = new System.Drawing.Size(16, 16);
			this.chkDI8.TabIndex = 17;
			this.chkDI8.CheckedChanged += new System.EventHandler(this.chkDIx_CheckedChanged);
			// 
			// chkDO7
			// 
			this.chkDO7.Enabled = false;
			this.chkDO7.Location = new System.Drawing.Point(205, 281);
			this.chkDO7.Name = "chkDO7";
			this.chkDO7.Size = new System.Drawing.Size(16, 16);
			this.chkDO7.TabIndex = 28;
			// 
			// chkDO1
			// 
			this.chkDO1.Enabled = false;
			this.chkDO1.Location = new System.Drawing.Point(37, 281);
			this.chkDO1.Name = "chkDO1";
			this.chkDO1.Size = new System.Drawing.Size(16, 16);
			this.chkDO1.TabIndex = 22;
			// 
			// chkDO4
			// 
			this.chkDO4.Enabled = false;
			this.chkDO4.Location = new System.Drawing.Point(120, 281);
			this.chkDO4.Name = "chkDO4";
			this.chkDO4.Size = new System.Drawing.Size(16, 16);
			this.chkDO4.TabIndex = 25;
			// 
			// chkDO8
			// 
			this.chkDO8.Enabled = false;
			this.chkDO8.Location = new System.Drawing.Point(233, 281);
			this.chkDO8.Name = "chkDO8";
			this.chkDO8.Size = new System.Drawing.Size(16, 16);
			this.chkDO8.TabIndex = 29;
			// 
			// chkDO6
			// 
			this.chkDO6.Enabled = false;
			this.chkDO6.Location = new System.Drawing.Point(178, 281);
			this.chkDO6.Name = "chkDO6";
			this.chkDO6.Size = new System.Drawing.Size(16, 16);
			this.chkDO6.TabIndex = 27;
			// 
			// chkDO3
			// 
			this.chkDO3.Enabled = false;
			this.chkDO3.Location = new System.Drawing.Point(93, 281);
			this.chkDO3.Name = "chkDO3";
			this.chkDO3.Size = new System.Drawing.Size(16, 16);
			this.chkDO3.TabIndex = 24;
			// 
			// chkDO2
			// 
			this.chkDO2.Enabled = false;
			this.chkDO2.Location = new System.Drawing.Point(66, 281);
			this.chkDO2.Name = "chkDO2";
			this.chkDO2.Size = new System.Drawing.Size(16, 16);
			this.chkDO2.TabIndex = 23;
			// 
			// chkDO5
			// 
			this.chkDO5.Enabled = false;
			this.chkDO5.Location = new System.Drawing.Point(149, 281);
			this.chkDO5.Name = "chkDO5";
			this.chkDO5.Size = new System.Drawing.Size(16, 16);
			this.chkDO5.TabIndex = 26;
			// 
			// tmrRefresh
			// 
			this.tmrRefresh.Interval = 250;
			this.tmrRefresh.Tick += new System.EventHandler(this.tmrRefresh_Tick);
			// 
			// txtConsoleW
			// 
			this.txtConsoleW.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtConsoleW.Location = new System.Drawing.Point(48, 307);
			this.txtConsoleW.Name = "txtConsoleW";
			this.txtConsoleW.Size = new System.Drawing.Size(522, 22);
			this.txtConsoleW.TabIndex = 31;
			this.txtConsoleW.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtConsoleW_KeyPress);
			// 
			// lblCom
			// 
			this.lblCom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblCom.Location = new System.Drawing.Point(16, 307);
			this.lblCom.Name = "lblCom";
			this.lblCom.Size = new System.Drawing.Size(32, 22);
			this.lblCom.TabIndex = 32;
			this.lblCom.Text = "COM:";
			this.lblCom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// txtConsoleR
			// 
			this.txtConsoleR.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtConsoleR.Location = new System.Drawing.Point(16, 312);
			this.txtConsoleR.MaxLength = 2000;
			this.txtConsoleR.Multiline = true;
			this.txtConsoleR.Name = "txtConsoleR";
			this.txtConsoleR.ReadOnly = true;
			this.txtConsoleR.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtConsoleR.Size = new System.Drawing.Size(554, 63);
			this.txtConsoleR.TabIndex = 33;
			this.txtConsoleR.WordWrap = false;
			// 
			// btnRun
			// 
			this.btnRun.Location = new System.Drawing.Point(464, 104);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(88, 40);
			this.btnRun.TabIndex = 7;
			this.btnRun.Text = "&Run";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// tmrReload
			// 
			this.tmrReload.Interval = 1000;
			this.tmrReload.Tick += new System.EventHandler(this.tmrReload_Tick);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(37, 262);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(221, 16);
			this.label5.TabIndex = 36;
			this.label5.Text = "1   2   3   4   5   6   7   8";
			// 
			// chkShowIO
			// 
			this.chkShowIO.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkShowIO.Checked = true;
			this.chkShowIO.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkShowIO.Location = new System.Drawing.Point(550, 278);
			this.chkShowIO.Name = "chkShowIO";
			this.chkShowIO.Size = new System.Drawing.Size(21, 24);
			this.chkShowIO.TabIndex = 34;
			this.chkShowIO.Text = "+";
			this.toolTip1.SetToolTip(this.chkShowIO, "Display more I/O");
			this.chkShowIO.CheckedChanged += new System.EventHandler(this.chkShowIO_CheckedChanged);
			// 
			// grpReplay
			// 
			this.grpReplay.Controls.Add(this.btnReplay);
			this.grpReplay.Controls.Add(this.btnPause);
			this.grpReplay.Controls.Add(this.btnRec);
			this.grpReplay.Controls.Add(this.btnStop);
			this.grpReplay.Location = new System.Drawing.Point(438, 194);
			this.grpReplay.Name = "grpReplay";
			this.grpReplay.Size = new System.Drawing.Size(139, 40);
			this.grpReplay.TabIndex = 44;
			this.grpReplay.TabStop = false;
			this.grpReplay.Visible = false;
			// 
			// btnReplay
			// 
			this.btnReplay.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnReplay.AutoSize = true;
			this.btnReplay.Location = new System.Drawing.Point(108, 10);
			this.btnReplay.Name = "btnReplay";
			this.btnReplay.Size = new System.Drawing.Size(24, 24);
			this.btnReplay.TabIndex = 47;
			this.btnReplay.Text = ">";
			this.toolTip1.SetToolTip(this.btnReplay, "Replay");
			this.btnReplay.UseVisualStyleBackColor = true;
			this.btnReplay.CheckedChanged += new System.EventHandler(this.btnReplay_CheckedChanged);
			// 
			// btnPause
			// 
			this.btnPause.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnPause.AutoSize = true;
			this.btnPause.Enabled = false;
			this.btnPause.Location = new System.Drawing.Point(71, 9);
			this.btnPause.Name = "btnPause";
			this.btnPause.Size = new System.Drawing.Size(31, 24);
			this.btnPause.TabIndex = 47;
			this.btnPause.Text = "||";
			this.toolTip1.SetToolTip(this.btnPause, "Pause replay");
			this.btnPause.UseVisualStyleBackColor = true;
			this.btnPause.CheckedChanged += new System.EventHandler(this.btnPause_CheckedChanged);
			// 
			// btnRec
			// 
			this.btnRec.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnRec.AutoSize = true;
			this.btnRec.Location = new System.Drawing.Point(11, 10);
			this.btnRec.Name = "btnRec";
			this.btnRec.Size = new System.Drawing.Size(24, 24);
			this.btnRec.TabIndex = 47;
			this.btnRec.Text = "O";
			this.toolTip1.SetToolTip(this.btnRec, "Start recording");
			this.btnRec.UseVisualStyleBackColor = true;
			this.btnRec.CheckedChanged += new System.EventHandler(this.btnRec_CheckedChanged);
			// 
			// btnStop
			// 
			this.btnStop.Appearance = System.Windows.Forms.Appearance.Button;
			this.btnStop.AutoSize = true;
			this.btnStop.Checked = true;
			this.btnStop.Location = new System.Drawing.Point(41, 10);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(24, 24);
			this.btnStop.TabIndex = 47;
			this.btnStop.TabStop = true;
			this.btnStop.Text = "X";
			this.toolTip1.SetToolTip(this.btnStop, "Stop");
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.CheckedChanged += new System.EventHandler(this.btnStop_CheckedChanged);
			// 
			// chkCOM
			// 
			this.chkCOM.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkCOM.BackColor = System.Drawing.Color.Salmon;
			this.chkCOM.Location = new System.Drawing.Point(0, 304);
			this.chkCOM.Name = "chkCOM";
			this.chkCOM.Size = new System.Drawing.Size(48, 24);
			this.chkCOM.TabIndex = 46;
			this.chkCOM.Text = "Com1";
			this.chkCOM.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.toolTip1.SetToolTip(this.chkCOM, "Show/hide COM1 port simulator");
			this.chkCOM.UseVisualStyleBackColor = false;
			this.chkCOM.Visible = false;
			this.chkCOM.CheckedChanged += new System.EventHandler(this.chkCOM_CheckedChanged);
			// 
			// btnWeb
			// 
			this.btnWeb.AutoSize = true;
			this.btnWeb.Image = global::LanmeRia.Properties.Resources.network2;
			this.btnWeb.Location = new System.Drawing.Point(464, 152);
			this.btnWeb.Name = "btnWeb";
			this.btnWeb.Size = new System.Drawing.Size(38, 38);
			this.btnWeb.TabIndex = 9;
			this.toolTip1.SetToolTip(this.btnWeb, "Start browser for this device");
			this.btnWeb.UseVisualStyleBackColor = true;
			this.btnWeb.Visible = false;
			this.btnWeb.Click += new System.EventHandler(this.btnWeb_Click);
			// 
			// btnUIKeys
			// 
			this.btnUIKeys.FlatAppearance.BorderColor = System.Drawing.Color.DodgerBlue;
			this.btnUIKeys.FlatAppearance.BorderSize = 0;
			this.btnUIKeys.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
			this.btnUIKeys.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
			this.btnUIKeys.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnUIKeys.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnUIKeys.Location = new System.Drawing.Point(22, 54);
			this.btnUIKeys.Name = "btnUIKeys";
			this.btnUIKeys.Size = new System.Drawing.Size(260, 132);
			this.btnUIKeys.TabIndex = 0;
			this.btnUIKeys.Tag = "";
			this.btnUIKeys.UseVisualStyleBackColor = false;
			this.btnUIKeys.Leave += new System.EventHandler(this.btnUIKeys_Leave);
			this.btnUIKeys.KeyUp += new System.Windows.Forms.KeyEventHandler(this.btnUIKeys_KeyUp);
			this.btnUIKeys.Enter += new System.EventHandler(this.btnUIKeys_Enter);
			// 
			// picBuzzer
			// 
			this.picBuzzer.BackColor = System.Drawing.Color.Transparent;
			this.picBuzzer.Image = ((System.Drawing.Image)(resources.GetObject("picBuzzer.Image")));
			this.picBuzzer.Location = new System.Drawing.Point(226, 196);
			this.picBuzzer.Name = "picBuzzer";
			this.picBuzzer.Size = new System.Drawing.Size(32, 32);
			this.picBuzzer.TabIndex = 42;
			this.picBuzzer.TabStop = false;
			this.picBuzzer.Visible = false;
			// 
			// picLedMCX06
			// 
			this.picLedMCX06.BackColor = System.Drawing.Color.Black;
			this.picLedMCX06.Image = ((System.Drawing.Image)(resources.GetObject("picLedMCX06.Image")));
			this.picLedMCX06.Location = new System.Drawing.Point(24, 72);
			this.picLedMCX06.Name = "picLedMCX06";
			this.picLedMCX06.Size = new System.Drawing.Size(256, 96);
			this.picLedMCX06.TabIndex = 1;
			this.picLedMCX06.TabStop = false;
			this.picLedMCX06.Visible = false;
			this.picLedMCX06.Paint += new System.Windows.Forms.PaintEventHandler(this.picLedMCX06_Paint);
			this.picLedMCX06.Click += new System.EventHandler(this.picLedMCX06_Click);
			// 
			// picDisplay
			// 
			this.picDisplay.BackColor = System.Drawing.Color.Blue;
			this.picDisplay.Location = new System.Drawing.Point(24, 56);
			this.picDisplay.Name = "picDisplay";
			this.picDisplay.Size = new System.Drawing.Size(256, 128);
			this.picDisplay.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picDisplay.TabIndex = 1;
			this.picDisplay.TabStop = false;
			this.picDisplay.Click += new System.EventHandler(this.picDisplay_Click);
			// 
			// picBackgroundMCX06LED
			// 
			this.picBackgroundMCX06LED.BackColor = System.Drawing.Color.Black;
			this.picBackgroundMCX06LED.Image = ((System.Drawing.Image)(resources.GetObject("picBackgroundMCX06LED.Image")));
			this.picBackgroundMCX06LED.Location = new System.Drawing.Point(584, 8);
			this.picBackgroundMCX06LED.Name = "picBackgroundMCX06LED";
			this.picBackgroundMCX06LED.Size = new System.Drawing.Size(81, 36);
			this.picBackgroundMCX06LED.TabIndex = 1;
			this.picBackgroundMCX06LED.TabStop = false;
			this.picBackgroundMCX06LED.Visible = false;
			this.picBackgroundMCX06LED.Paint += new System.Windows.Forms.PaintEventHandler(this.picLedMCX06_Paint);
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Location = new System.Drawing.Point(583, 55);
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
			this.dataGridView1.Size = new System.Drawing.Size(250, 273);
			this.dataGridView1.TabIndex = 35;
			this.dataGridView1.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellLeave);
			this.dataGridView1.CellValueNeeded += new System.Windows.Forms.DataGridViewCellValueEventHandler(this.dataGridView1_CellValueNeeded);
			this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
			// 
			// picBackgroundLCX06
			// 
			this.picBackgroundLCX06.BackColor = System.Drawing.Color.Black;
			this.picBackgroundLCX06.Image = ((System.Drawing.Image)(resources.GetObject("picBackgroundLCX06.Image")));
			this.picBackgroundLCX06.Location = new System.Drawing.Point(680, 8);
			this.picBackgroundLCX06.Name = "picBackgroundLCX06";
			this.picBackgroundLCX06.Size = new System.Drawing.Size(81, 36);
			this.picBackgroundLCX06.TabIndex = 1;
			this.picBackgroundLCX06.TabStop = false;
			this.picBackgroundLCX06.Visible = false;
			this.picBackgroundLCX06.Paint += new System.Windows.Forms.PaintEventHandler(this.picLedMCX06_Paint);
			// 
			// lblLed1
			// 
			this.lblLed1.BackColor = System.Drawing.Color.Lime;
			this.lblLed1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblLed1.Location = new System.Drawing.Point(41, 204);
			this.lblLed1.Name = "lblLed1";
			this.lblLed1.Size = new System.Drawing.Size(14, 14);
			this.lblLed1.TabIndex = 47;
			// 
			// lblLed2
			// 
			this.lblLed2.BackColor = System.Drawing.Color.Orange;
			this.lblLed2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblLed2.Location = new System.Drawing.Point(61, 204);
			this.lblLed2.Name = "lblLed2";
			this.lblLed2.Size = new System.Drawing.Size(14, 14);
			this.lblLed2.TabIndex = 47;
			// 
			// lblLed3
			// 
			this.lblLed3.BackColor = System.Drawing.Color.Red;
			this.lblLed3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblLed3.Location = new System.Drawing.Point(81, 204);
			this.lblLed3.Name = "lblLed3";
			this.lblLed3.Size = new System.Drawing.Size(14, 14);
			this.lblLed3.TabIndex = 47;
			// 
			// lblBiosVer
			// 
			this.lblBiosVer.BackColor = System.Drawing.SystemColors.Control;
			this.lblBiosVer.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblBiosVer.Location = new System.Drawing.Point(24, 38);
			this.lblBiosVer.Name = "lblBiosVer";
			this.lblBiosVer.Size = new System.Drawing.Size(528, 15);
			this.lblBiosVer.TabIndex = 48;
			this.lblBiosVer.Text = "bios 1.00";
			this.lblBiosVer.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// btnConfig
			// 
			this.btnConfig.AutoSize = true;
			this.btnConfig.Image = global::LanmeRia.Properties.Resources.Config_Tools;
			this.btnConfig.Location = new System.Drawing.Point(514, 152);
			this.btnConfig.Name = "btnConfig";
			this.btnConfig.Size = new System.Drawing.Size(38, 38);
			this.btnConfig.TabIndex = 8;
			this.btnConfig.UseVisualStyleBackColor = true;
			this.btnConfig.Click += new System.EventHandler(this.btnConfig_Click);
			// 
			// lblDevice
			// 
			this.lblDevice.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblDevice.Location = new System.Drawing.Point(101, 194);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(119, 31);
			this.lblDevice.TabIndex = 50;
			this.lblDevice.Text = "MCX06D";
			this.lblDevice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblUITarget
			// 
			this.lblUITarget.BackColor = System.Drawing.Color.LightSkyBlue;
			this.lblUITarget.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblUITarget.Location = new System.Drawing.Point(24, 38);
			this.lblUITarget.Name = "lblUITarget";
			this.lblUITarget.Size = new System.Drawing.Size(72, 15);
			this.lblUITarget.TabIndex = 51;
			this.lblUITarget.Text = "UI-> 1";
			this.lblUITarget.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// frmDisplay
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 13);
			this.ClientSize = new System.Drawing.Size(843, 337);
			this.Controls.Add(this.lblUITarget);
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.lblDevice);
			this.Controls.Add(this.lblLed3);
			this.Controls.Add(this.lblLed2);
			this.Controls.Add(this.lblLed1);
			this.Controls.Add(this.chkCOM);
			this.Controls.Add(this.grpReplay);
			this.Controls.Add(this.picBuzzer);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.btnRun);
			this.Controls.Add(this.txtConsoleR);
			this.Controls.Add(this.lblCom);
			this.Controls.Add(this.txtConsoleW);
			this.Controls.Add(this.chkDI1);
			this.Controls.Add(this.txtAO1);
			this.Controls.Add(this.txtAI1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnDW);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnESC);
			this.Controls.Add(this.picBackgroundLCX06);
			this.Controls.Add(this.picBackgroundMCX06LED);
			this.Controls.Add(this.picLedMCX06);
			this.Controls.Add(this.picDisplay);
			this.Controls.Add(this.btnUP);
			this.Controls.Add(this.btnF2);
			this.Controls.Add(this.btnF1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.txtAO2);
			this.Controls.Add(this.txtAI2);
			this.Controls.Add(this.txtAO3);
			this.Controls.Add(this.txtAI3);
			this.Controls.Add(this.txtAO4);
			this.Controls.Add(this.txtAI4);
			this.Controls.Add(this.lblTime);
			this.Controls.Add(this.chkDI2);
			this.Controls.Add(this.chkDI3);
			this.Controls.Add(this.chkDI4);
			this.Controls.Add(this.chkDI5);
			this.Controls.Add(this.chkDI6);
			this.Controls.Add(this.chkDI7);
			this.Controls.Add(this.chkDI8);
			this.Controls.Add(this.chkDO7);
			this.Controls.Add(this.chkDO1);
			this.Controls.Add(this.chkDO4);
			this.Controls.Add(this.chkDO8);
			this.Controls.Add(this.chkDO6);
			this.Controls.Add(this.chkDO3);
			this.Controls.Add(this.chkDO2);
			this.Controls.Add(this.chkDO5);
			this.Controls.Add(this.lblTimeDescr);
			this.Controls.Add(this.chkShowIO);
			this.Controls.Add(this.btnConfig);
			this.Controls.Add(this.btnUIKeys);
			this.Controls.Add(this.lblBiosVer);
			this.Controls.Add(this.lblSimulator);
			this.Controls.Add(this.btnWeb);
			this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "frmDisplay";
			this.Text = "MCXSimulator";
			this.Load += new System.EventHandler(this.frmDisplay_Load);
			this.Closed += new System.EventHandler(this.frmDisplay_Closed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDisplay_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.txtAI1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtAI4)).EndInit();
			this.grpReplay.ResumeLayout(false);
			this.grpReplay.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picBuzzer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picLedMCX06)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picDisplay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picBackgroundMCX06LED)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picBackgroundLCX06)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Punto di ingresso principale dell'applicazione.
		/// </summary>
		[STAThread]
		static void Main() 
		{
            // Forcing en-US keeps number formatting (such as "#0.00") and Decimal.Parse of
            // arguments on a period decimal separator whatever the system locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentCulture;

			// Assigned before Application.Run because frmDisplay_Load reads MainDisplay.
			MainDisplay = new frmDisplay();
			Application.Run(MainDisplay);
		}

		/// <summary>
		/// Paints the pixel display. It refreshes display state from EmulationIO and updates the
		/// buzzer icon, LEDs and key captions. It then draws every dot into DisplayBuffer and blits
		/// a brightness-adjusted copy. The handler is attached in Load right after DisplayBuffer is
		/// created.
		/// </summary>
		private void picDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g;

			if (DisplayBuffer != null)
				g = Graphics.FromImage(DisplayBuffer);
			else
				g=e.Graphics;

			// Refreshes EmulationIO's display, buzzer, LED and brightness fields before anything
			// below reads them.
			EmulationIO.ReadDisplay();

			if (EmulationIO.Buzzer)
				picBuzzer.Visible = true;
			else
				picBuzzer.Visible = false;

			lblLed1.BackColor = EmulationIO.Led[0] ? System.Drawing.Color.Lime : System.Drawing.SystemColors.Control;
			lblLed2.BackColor = EmulationIO.Led[1] ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Control;
			lblLed3.BackColor = EmulationIO.Led[2] ? System.Drawing.Color.Red : System.Drawing.SystemColors.Control;

			// Keyboard LEDs are shown only when F2 is captioned "A", which ReadDisplayType sets
			// when the Keyboard string contains 'A'. Bits 0 to 5 colour UP, DOWN, ESC, OK, F2 and
			// F1.
			if (btnF2.Text=="A")
			{
				btnUP.ForeColor = (EmulationIO.kbdLeds & (1<<0))!=0 ? System.Drawing.Color.White : System.Drawing.SystemColors.ControlText;
				btnDW.ForeColor = (EmulationIO.kbdLeds & (1<<1))!=0 ? System.Drawing.Color.White : System.Drawing.SystemColors.ControlText;
				btnESC.ForeColor = (EmulationIO.kbdLeds & (1<<2))!=0 ? System.Drawing.Color.White : System.Drawing.SystemColors.ControlText;

				btnOK.ForeColor = (EmulationIO.kbdLeds & (1<<3))!=0 ? System.Drawing.Color.Orange : System.Drawing.SystemColors.ControlText;
				btnF2.ForeColor = (EmulationIO.kbdLeds & (1<<4))!=0 ? System.Drawing.Color.Red : System.Drawing.SystemColors.ControlText;
				btnF1.ForeColor = (EmulationIO.kbdLeds & (1<<5))!=0 ? System.Drawing.Color.Green : System.Drawing.SystemColors.ControlText;
			}
			int x,y;
			Brush c;
			// Type -1 has no dot data to draw, so the whole buffer is filled gray.
			if (DisplayType == -1)
			{
			    c = System.Drawing.Brushes.DarkGray;
				g.FillRectangle(c,0,0,DisplayBuffer.Size.Width, DisplayBuffer.Size.Height);
			}
			else
			{
				// Each dot becomes an XYScale square. With XYScale 2, the lit dot at x=10, y=3
				// fills pixels 20–21 across and 6–7 down.
				for(y=0;y<EmulationIO.DisplayH;y++)
					for(x=0;x<EmulationIO.DisplayW;x++)
					{
						if (EmulationIO.DisplayData[y,x])
							c=System.Drawing.Brushes.White;
						else
							c=System.Drawing.Brushes.Blue;

						g.FillRectangle(c,x*XYScale,y*XYScale,XYScale,XYScale);
					}
			}
			if (DisplayBuffer != null)
			{
				// The Graphics is released before the bitmap it draws on is replaced. The old
				// bitmap is disposed only after AdjustBrightness has copied it, so one buffer
				// stays alive between paints.
				g.Dispose();
				Image drawn = DisplayBuffer;
				DisplayBuffer = AdjustBrightness((Bitmap)DisplayBuffer, EmulationIO.Brightness);
				drawn.Dispose();
				e.Graphics.DrawImage(DisplayBuffer,0,0, DisplayBuffer.Size.Width, DisplayBuffer.Size.Height);
			}

			// Marks the right edge of a narrow display with a red line at DisplayWidth*2-1; a
			// width of 98 puts it at x=195.
			if (DisplayWidth < 128)
				e.Graphics.DrawLine(System.Drawing.Pens.Red,DisplayWidth*2-1,0,DisplayWidth*2-1,picDisplay.Height);
		}

		/// <summary>
		/// Returns a new bitmap darkened by subtracting (100-Value)/100 of full intensity from red,
		/// green and blue, clamped at zero. Value 100 leaves colours unchanged, 60 subtracts 0.4
		/// (about 102 of 255), and 0 turns everything black. The input bitmap is not disposed; the
		/// caller owns both.
		/// </summary>
		public static Bitmap AdjustBrightness(Bitmap Image, int Value)
		{
			float FinalValue = (100 - Value) / 100f;
			Bitmap NewBitmap = new Bitmap(Image.Width, Image.Height); 
			Graphics NewGraphics = Graphics.FromImage(NewBitmap); 

			float[][] FloatColorMatrix ={ 
				new float[] {1, 0, 0, 0, 0}, 
				new float[] {0, 1, 0, 0, 0}, 
				new float[] {0, 0, 1, 0, 0}, 
				new float[] {0, 0, 0, 1, 0}, 
				new float[] {-FinalValue, -FinalValue, -FinalValue, 1, 1}}; 

			System.Drawing.Imaging.ColorMatrix NewColorMatrix = new System.Drawing.Imaging.ColorMatrix(FloatColorMatrix); 
			System.Drawing.Imaging.ImageAttributes Attributes = new System.Drawing.Imaging.ImageAttributes(); 

			Attributes.SetColorMatrix(NewColorMatrix); 
			
			NewGraphics.DrawImage(Image, new Rectangle(0, 0, Image.Width, Image.Height), 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, Attributes);
			// Only the objects created here are released; the source bitmap is left to the caller.
			Attributes.Dispose(); NewGraphics.Dispose(); 
			return NewBitmap; 
		}


		/// <summary>
		/// Startup sequence. It parses flags, opens the session files and initialises EmulationIO.
		/// It then uses Run/Active to quit, reload or claim the session, and connects. Finally it
		/// loads display and I/O state, restores the window and starts the timers. Exiting early
		/// via Application.Exit skips everything after that point.
		/// </summary>
		private void frmDisplay_Load(object sender, System.EventArgs e)
		{
			bool run=false;
			bool quit=false;
			bool reload=false;
			bool force_restart=false;
			string loadfile="";

			// Session 1 is the default when -session is absent or its value cannot be parsed.
			EmulationIO.SessionID=1;

			string [] args= System.Environment.GetCommandLineArgs();
			// Starts at 1 because element 0 is the program path.
			for (int i=1;i<args.Length;i++)
			{
				if (args[i]=="-session" && i+1<args.Length)
				{
					try
					{
						// Parse errors keep the default; the cast truncates, so "2.7" becomes
						// session 2.
						EmulationIO.SessionID=(int)Decimal.Parse(args[i+1]);
					}catch(Exception){}
				}
				else if (args[i]=="-force_restart")
					force_restart=true;
				else if (args[i]=="-debuggerui")
				{
					btnRun.Enabled=false;
					btnRun.Text="(debug)";
					// In debugger mode another program drives the emulation, so Run is disabled
					// and EmulationOn starts true.
					EmulationOn=true;
				}
				else if (args[i]=="-DebugLedDisplay")
				{
					DebugLedDisplay=true;
				}
				else if (args[i]=="-showreplay")
				{
					grpReplay.Visible=true;
				}
				else if (args[i]=="-quit" || args[i]=="-stop")
					quit=true;
				else if (args[i]=="-reload")
					reload=true;
				else if (args[i]=="-start")
					run=true;
				else if (args[i]=="-load" && i+1<args.Length)
				{
					// Only a warning is shown here. The argument itself reaches the debugger
					// because StartStopEmulation forwards the command line with -load rewritten to
					// -args.
					loadfile=args[i+1];
					if (loadfile=="" || !System.IO.File.Exists(loadfile))
						MessageBox.Show("File not found: "+loadfile,"MCXSimulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// Naming files by session lets several simulator sessions share one working folder.
			EmulationIO.IOFile="ioEmulator_"+EmulationIO.SessionID+".dat";

			ini.OpenFile("Simulation_"+EmulationIO.SessionID+".dat");
			
			// Init must run before GetBiosVer and Connect below.
			EmulationIO.Init();

			// The version is stored times 100; 205 is shown as "bios 2.05".
			lblBiosVer.Text="bios "+(EmulationIO.GetBiosVer()/100.0).ToString("#0.00");
			MainDisplay.Text+=" - "+System.IO.Directory.GetCurrentDirectory()+(EmulationIO.SessionID!=1 ? ":"+EmulationIO.SessionID : "");

			// Applies the console controls' visibility for the unchecked startup state of chkCOM.
			chkCOM_CheckedChanged(null,new EventArgs());

			// Clearing Active to 0 makes the checks below behave as if no other instance were
			// running.
			if (force_restart)
				ini.SetINILong("Run","Active",0);

			String Title=ini.GetINIString("Simulator","Title");
			if (Title != "")
			{
				lblSimulator.Text = Title;
				MainDisplay.Text = Title;
			}

			// -quit/-stop asks a running instance to close by writing -1, which its reload timer
			// turns into Close, and then this process exits without connecting.
			if (quit)
			{
				if (ini.GetINILong("Run","Active")>=1)
					ini.SetINILong("Run","Active",-1);

				Application.Exit();
				return;
			}
			// With -reload and a running instance, Active 3 makes that instance restart its
			// emulation and this one exits. Without -reload, a running instance is still flagged 3
			// before this one tries to connect.
			if (reload)
			{
				if (ini.GetINILong("Run","Active")>=1)
				{
					ini.SetINILong("Run","Active",3);
					Application.Exit();
					return;
				}
			}
			else
				if (ini.GetINILong("Run","Active")>=1)
					ini.SetINILong("Run","Active",3);

			// The connection name combines the working folder and session ID; if Connect fails,
			// the program exits before claiming Active.
			if (!EmulationIO.Connect("MCX"+System.IO.Directory.GetCurrentDirectory()+"_"+EmulationIO.SessionID,force_restart))
			{
				Application.Exit();
				return;
			}
			// Marks this instance as the running one; the reload timer resets the value to 1 after
			// handling 2 or 3.
			ini.SetINILong("Run","Active",1);

			chkCOM.Visible = ini.GetINILong("Option","ShowCOM_Button")!=0;

			chkShowIO.Checked = ini.GetINILong("Simulator", "ShowIO", 0) != 0;


			// Must precede the loops below, which rely on the keyboard and display settings it
			// loads into EmulationIO.
			ReadDisplayType();

			// Copies stored inputs into the controls. Their change handlers write the same values
			// back and set Changed, so the first refresh tick pushes them to the device.
			for (int i=1;i<=8;i++)
			{
				CheckBox c = (CheckBox)GetControlByName("chkDI"+i);
				c.Checked=!(EmulationIO.DI[i]==0);
			}
			for (int i=1;i<=4;i++)
			{
				NumericUpDown c = (NumericUpDown)GetControlByName("txtAI"+i);
				// AI values must lie within the control's range of ±9999999, otherwise the Value
				// assignment throws.
				c.Value = EmulationIO.AI[i];
			}
				
			// Sized from the DisplayData array, not DisplayW/H; a 64×128 array with XYScale 2
			// gives a 256×128 bitmap.
			DisplayBuffer = new Bitmap((EmulationIO.DisplayData.GetUpperBound(1)+1)*XYScale,(EmulationIO.DisplayData.GetUpperBound(0)+1)*XYScale);
			// Attached here rather than in the designer so the pixel display is never painted
			// before DisplayBuffer exists.
			picDisplay.Paint+=new PaintEventHandler(this.picDisplay_Paint);
			dataGridView1.MouseWheel+=new MouseEventHandler(this.dataGridView1_MouseWheel);

			SetupIOtable();

			HideConsole = ini.GetINILong("Simulator","HideConsole",1) != 0;
			
			// Stored size and position override the designer values. With two or more screens, the
			// position comes from Window2, matching how frmDisplay_Closed saves it.
			this.Left = (int) ini.GetINILong("Window","Xpos",this.Left);
			this.Top = (int) ini.GetINILong("Window","Ypos",this.Top);
			this.Width = (int) ini.GetINILong("Window","Width",this.Width);
			this.Height = (int) ini.GetINILong("Window","Height",this.Height);
			if (Screen.AllScreens.Length>=2)
			{
				this.Left = (int) ini.GetINILong("Window2","Xpos",this.Left);
				this.Top = (int) ini.GetINILong("Window2","Ypos",this.Top);
			}
			Screen scr = Screen.FromControl(this);
			// If the window would stick out of its screen horizontally or vertically, it is
			// centred instead.
			if (this.Left<scr.Bounds.X || this.Left+this.Width>scr.Bounds.X+scr.Bounds.Width)
				CenterToParent();
			if (this.Top<scr.Bounds.Y || this.Top+this.Height>scr.Bounds.Y+scr.Bounds.Height)
				CenterToParent();

			// Timers start only after all state above is ready, since their ticks read
			// EmulationIO, the grid and DisplayBuffer.
			tmrRefresh.Enabled=true;
			tmrReload.Enabled=true;

			// -start launches the debugger at once and hides Run; otherwise only the web log and
			// Web button are set up.
			if (run)
			{	
				btnRun.Visible=false;
				StartStopEmulation("");
			}
			else
				StartEmulation2();
		}

		/// <summary>
		/// Loads display and device configuration, sizes the visible display box, frames it with
		/// btnUIKeys and enables keys from the Keyboard string. It is called at load and again on
		/// every emulation start, so INI edits take effect on restart.
		/// </summary>
		private void ReadDisplayType()
		{
			ValraNo.TIniFile devices = new TIniFile();
			String device = ini.GetINIString("Simulator","Device","");

			// devices.ini is looked up beside the executable first, then at a fixed absolute path.
			devices.OpenFile(Application.StartupPath +"\\devices.ini");
			if (!System.IO.File.Exists(devices.path))
				devices.OpenFile("E:\\Normerio\\Projects\\SWA\\NVMTools\\devices.ini");
			// -1 means no UI target is configured, so the label is hidden.
			int MMIEmulation=ini.GetINIInt("Simulator","MMIEmulation",-1);
			lblUITarget.Text = "UI-> "+MMIEmulation;
			if (MMIEmulation!=-1)
				lblUITarget.Visible=true;
			else
				lblUITarget.Visible=false;

			DisplayType = (int) ini.GetINILong("Display","DisplayType",0);
			DisplayWidth = (int) ini.GetINILong("Display","DisplayWidth",128);
			DisplayHeight = (int) ini.GetINILong("Display","DisplayHeight",64);

			// Each letter enables one key: U, D, X and O map to UP, DOWN, ESC and OK; L or Q
			// enables F1; R or A enables F2. The default "UDXORL" enables all six.
			EmulationIO.Keyboard = ini.GetINIString("Display","Key","UDXORL");
			EmulationIO.RealInputs = ini.GetINIBool("Simulator", "RealInputs", false);
			EmulationIO.ReadDeviceConfig(devices,device);
			if (device != "")
				lblDevice.Text=devices.GetINIString(device,"Descr",device.ToUpper());
			else
				lblDevice.Text="";

			if (DisplayType==0 && DisplayWidth>128)
				XYScale=1;
			else
				XYScale=2;

			if (DisplayType==0)
			{
				// A 98-dot display is shown 196 pixels wide at XYScale 2; every other type-0 width
				// uses the full 256 pixels.
				if (DisplayWidth==98)
				{
					picDisplay.Visible=true;
					picLedMCX06.Visible=false;
					picDisplay.Width=98*XYScale;
				}
				else
				{
					picDisplay.Visible=true;
					picLedMCX06.Visible=false;
					picDisplay.Width=256;
				}
				picDisplay.Height=128;
				EmulationIO.DisplayH=DisplayHeight;
				EmulationIO.DisplayW=DisplayWidth;
			}
			else if (DisplayType==-1)
			{
				// Type -1 keeps the blank box at full size and leaves DisplayH/W unchanged.
				picDisplay.Visible=true;
				picLedMCX06.Visible=false;
				picDisplay.Width=256;
				picDisplay.Height=128;
			}
			else
			{
				// LED-panel types always use a fixed 128×64 dot grid in the 256×96 picture box.
				picDisplay.Visible=false;
				picLedMCX06.Size=new Size(256,96);
				picLedMCX06.Visible=true;
				EmulationIO.DisplayH=64;
				EmulationIO.DisplayW=128;
			}

			// btnUIKeys is a flat button drawn 2 pixels around the visible display; while it has
			// focus, ProcessCmdKey turns keyboard keys into device keys.
			if (DisplayType<=0)
			{
				btnUIKeys.Left=picDisplay.Left-2;
				btnUIKeys.Top=picDisplay.Top-2;
				btnUIKeys.Width=picDisplay.Width+4;
				btnUIKeys.Height=picDisplay.Height+4;
				btnUIKeys.FlatAppearance.BorderColor = System.Drawing.Color.DodgerBlue;
			}
			else
			{
				btnUIKeys.Left=picLedMCX06.Left-2;
				btnUIKeys.Top=picLedMCX06.Top-2;
				btnUIKeys.Width=picLedMCX06.Width+4;
				btnUIKeys.Height=picLedMCX06.Height+4;
				btnUIKeys.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
			}

			btnF1.Enabled = (EmulationIO.Keyboard.IndexOf('L')>=0 || EmulationIO.Keyboard.IndexOf('Q')>=0);
			btnF2.Enabled = (EmulationIO.Keyboard.IndexOf('R')>=0 || EmulationIO.Keyboard.IndexOf('A')>=0);
			btnESC.Enabled = (EmulationIO.Keyboard.IndexOf('X')>=0);
			btnOK.Enabled = (EmulationIO.Keyboard.IndexOf('O')>=0);			
			btnUP.Enabled = (EmulationIO.Keyboard.IndexOf('U')>=0);
			btnDW.Enabled = (EmulationIO.Keyboard.IndexOf('D')>=0);

			// Q relabels F1 and A relabels F2; the "A" caption also enables key LED colouring in
			// picDisplay_Paint.
			if (EmulationIO.Keyboard.IndexOf('Q')>=0)
				btnF1.Text = "O";
			else
				btnF1.Text = "<";

			if (EmulationIO.Keyboard.IndexOf('A')>=0)
				btnF2.Text = "A";
			else
				btnF2.Text = ">";
		}

		/// <summary>
		/// Linear search of the form's top-level controls only, so controls inside grpReplay are
		/// never found. Returns null when no name matches, which callers then cast and use.
		/// </summary>
		private Control GetControlByName(string cName)
		{
			System.Collections.IEnumerator en = this.Controls.GetEnumerator();

			while(en.MoveNext())
				if (((Control)en.Current).Name==cName)
					return ((Control)en.Current);

			return null;
		}

		/// <summary>
		/// Runs every 250 ms. It syncs I/O with the device, updates the clock, output controls,
		/// console and grid, and triggers repaints.
		/// </summary>
		private void tmrRefresh_Tick(object sender, System.EventArgs e)
		{
			// Outputs are read first. Inputs are written only when something changed, and Changed
			// is cleared only when WriteI returns zero or more, so a failed write is retried on
			// the next tick.
			EmulationIO.ReadO();
			if (EmulationIO.Changed)
			{
				if (EmulationIO.WriteI()>=0)
					EmulationIO.Changed=false;
			}

			// TimerSec counts milliseconds; 3723456 shows as "1:02:03.4" (3723 s gives 1 h, 2 min,
			// 3 s, and 37234 % 10 gives 4 tenths).
			long time=EmulationIO.TimerSec/1000;
			lblTime.Text=(time/3600).ToString("0")+":"+
				(time/60%60).ToString("00")+":"+
				(time%60).ToString("00")+"."+
				((EmulationIO.TimerSec/100)%10).ToString("0");
	
			for (int i=1;i<=8;i++)
			{
				CheckBox c = (CheckBox)GetControlByName("chkDO"+i);
				c.Checked=!(EmulationIO.DO[i]==0);
			}
			for (int i=1;i<=4;i++)
			{
				TextBox c = (TextBox)GetControlByName("txtAO"+i);
				c.Text=EmulationIO.AO[i].ToString();
			}

			// Repainting runs the paint handlers, which read fresh display data from EmulationIO.
			picDisplay.Refresh();
			picLedMCX06.Refresh();
			if (chkCOM.Checked)
			{
				// Any error opening or reading the console file, such as it not existing yet,
				// leaves the console unchanged until the next tick.
				try
				{
					using (System.IO.FileStream fs = new System.IO.FileStream("comEmulator.dat",System.IO.FileMode.Open))
					{
						// The file is only read when it has grown, and only its last MaxLength
						// (2000) bytes; a 5000-byte file is read from offset 3000. If it shrank,
						// the smaller size is remembered so later growth is shown.
						if (fs.Length>EmulationIO.LastComSize)
						{
							EmulationIO.LastComSize = (int)fs.Length;
							int len=(int)fs.Length;

							if (len>txtConsoleR.MaxLength)
								len=txtConsoleR.MaxLength;

							fs.Seek(-len,System.IO.SeekOrigin.End);
							char [] chr= new char[len];

							System.IO.StreamReader sw = new System.IO.StreamReader(fs);

							sw.Read(chr,0,len);
							
							System.Text.StringBuilder s = new System.Text.StringBuilder();
							s.Append(chr);

							string str = s.ToString(0,s.Length);
							// The TextBox needs CRLF line breaks, so bare LF from the file is
							// expanded.
							str=str.Replace("\n","\r\n");

							txtConsoleR.Text=str;
							// Placing the caret at the end scrolls the console to the newest
							// output.
							txtConsoleR.SelectionStart=txtConsoleR.MaxLength;
							txtConsoleR.ScrollToCaret();
						}
						else if (fs.Length<EmulationIO.LastComSize)
							EmulationIO.LastComSize = (int)fs.Length;
						fs.Close();
					}
				}
				catch(Exception)
				{
				}
			}
			// Grid row i-1 shows channel i. Invalid AI/AO types turn the cell salmon, and channels
			// beyond numAI/numAO are grayed.
			int rows=dataGridView1.Rows.Count;
			for (int i=1;i<=rows;i++)
			{
				dataGridView1.Rows[i-1].Cells[1].Value = !(EmulationIO.DI[i]==0);
				dataGridView1.Rows[i-1].Cells[2].Value = !(EmulationIO.DO[i]==0);
				dataGridView1.Rows[i-1].Cells[3].Value = EmulationIO.AI[i];
				dataGridView1.Rows[i-1].Cells[4].Value = EmulationIO.AO[i];
				if (EmulationIO.AITypeInvalid[i])
					dataGridView1.Rows[i-1].Cells[3].Style.BackColor=System.Drawing.Color.LightSalmon;
				else
					dataGridView1.Rows[i-1].Cells[3].Style.BackColor=i>EmulationIO.numAI ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
				if (EmulationIO.AOTypeInvalid[i])
					dataGridView1.Rows[i-1].Cells[4].Style.BackColor=System.Drawing.Color.LightSalmon;
				else
					dataGridView1.Rows[i-1].Cells[4].Style.BackColor=i>EmulationIO.numAO ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
			}
		}

		private void chkDIx_CheckedChanged(object sender, System.EventArgs e)
		{
			// Both "chkDI" and "txtAI" are five characters long, so Substring(5,1) takes the
			// channel digit; "chkDI7" gives 7. This scheme only supports channels 1 to 9.
			int i = int.Parse(((Control)sender).Name.Substring(5,1));
			EmulationIO.DI[i]=(((CheckBox)sender).Checked ? 1 : 0);
			EmulationIO.Changed=true;
		}

		private void txtAIx_ValueChanged(object sender, System.EventArgs e)
		{
			int i = int.Parse(((Control)sender).Name.Substring(5,1));

			EmulationIO.AI[i] = (int) (((NumericUpDown)sender).Value);
			EmulationIO.Changed=true;
		}
		/// <summary>
		/// Re-reads Value when focus leaves, so a typed value is stored even if ValueChanged has
		/// not fired; the null event argument is not used.
		/// </summary>
		private void txtAIx_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			txtAIx_ValueChanged(sender,null);
		}


		private void txtConsoleW_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter sends the line with CRLF to the emulated port and keeps a history of at most
			// 10 lines, newest first, dropping the oldest when full.
			if (e.KeyChar=='\r')
			{		
				string line=txtConsoleW.Text;
				if (txtConsoleW.Items.Count>=10)
					txtConsoleW.Items.RemoveAt(txtConsoleW.Items.Count-1);

				txtConsoleW.Items.Insert(0,line);
				EmulationIO.WriteCom(line+"\r\n");
				txtConsoleW.Text="";
			}
		}

		/// <summary>
		/// The web log starts only when both MCXWebPort and MCXWebDebug are nonzero, while the Web
		/// button appears whenever a port is set.
		/// </summary>
		private void StartEmulation2()
		{
			int iPort = ini.GetINIInt("Simulator","MCXWebPort",0);
			if (iPort!=0 && ini.GetINILong("Simulator","MCXWebDebug",0)!=0)
				frmMCXWebServer.StartWebLog();

			btnWeb.Visible = iPort!=0;
		}

		/// <summary>
		/// Toggles emulation on EmulationOn. Starting reloads the configuration and launches the
		/// debugger with the simulator's own arguments plus options. Stopping clears the flag,
		/// stops the web log and kills the process.
		/// </summary>
		private void StartStopEmulation(string options)
		{
			if (!EmulationOn)
			{
				ReadDisplayType();
				SetupIOtable();

				StartEmulation2();

				// The debugger is looked up beside the executable first, then at a fixed absolute
				// path.
				p.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + "\\nvmdebugger.exe";
				if (!System.IO.File.Exists(p.StartInfo.FileName))
					p.StartInfo.FileName = "E:\\Normerio\\Projects\\NVMDebugDLL\\NVMDebugger\\bin\\Debug\\nvmdebugger.exe";
				string [] args = System.Environment.GetCommandLineArgs();
				// The program path is blanked so it is not forwarded, -load is renamed -args, and
				// arguments containing spaces are quoted. [path, -load, my file.bin] becomes
				// "-startedbysim  -args \"my file.bin\"".
				args[0]="";
				for(int i=0;i<args.Length;i++)
				{
					if (args[i]=="-load")
						args[i]="-args";
					if (args[i].IndexOf(" ")>=0)
						args[i]="\""+args[i]+"\"";
				}
				p.StartInfo.Arguments=String.Join(" ",args);
				p.StartInfo.Arguments="-startedbysim "+p.StartInfo.Arguments;
				p.StartInfo.WorkingDirectory=System.Environment.CurrentDirectory;
				if (HideConsole)
					p.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Hidden;
				else
					p.StartInfo.WindowStyle=System.Diagnostics.ProcessWindowStyle.Minimized;
				// Options carry mode flags from the replay group, such as "-replay -trace".
				p.StartInfo.Arguments+=" "+options;

				// When UseDll is set, no process is launched here and EmulationOn is left
				// unchanged.
				if (!EmulationIO.UseDll)
				{
					try
					{
						p.Start();
						EmulationOn=true;
					}
					catch(Exception)
					{
						MessageBox.Show("Bios simulator not found","MCXSimulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				// The clock restarts from zero on every start attempt.
				EmulationIO.TimerSec=0;
			}
			else
			{
				// Kill exceptions, for example when the process already exited or never started,
				// are ignored so stopping always completes.
				EmulationOn=false;
				frmMCXWebServer.StopWebLog();
				try
				{
					p.Kill();
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// The caption follows the new EmulationOn state. Focus moves to btnUIKeys so arrow keys go
		/// straight to the device. The timers also call this handler with null arguments.
		/// </summary>
		private void btnRun_Click(object sender, System.EventArgs e)
		{
			StartStopEmulation("");
			if (EmulationOn)
				btnRun.Text="&Stop";
			else
				btnRun.Text="&Run";

			btnUIKeys.Focus();
		}

		/// <summary>
		/// Final cleanup: kill the debugger, disconnect and write Active 0 so later invocations
		/// find no running instance.
		/// </summary>
		private void frmDisplay_Closed(object sender, System.EventArgs e)
		{
			EmulationOn=false;
			try
			{
				p.Kill();
			}
			catch(Exception)
			{
			}
			EmulationIO.Disconnect();

			ini.SetINIString("Run","Active","0");
			
			// Placement is saved only in the Normal state so minimized or maximized bounds are not
			// stored; the position goes to Window2 on multi-screen setups, matching Load.
			if (WindowState== System.Windows.Forms.FormWindowState.Normal)
			{
				ini.SetINILong("Window","Width",this.Width);
				ini.SetINILong("Window","Height",this.Height);
			
				if (Screen.AllScreens.Length>=2)
				{
					ini.SetINILong("Window2","Xpos",this.Left);
					ini.SetINILong("Window2","Ypos",this.Top);
				}
				else
				{
					ini.SetINILong("Window","Xpos",this.Left);
					ini.SetINILong("Window","Ypos",this.Top);
				}
			}
		}

		/// <summary>
		/// Each key button's Tag holds its device key code, the same codes MCXKeyPressed uses (UP
		/// 0, DOWN 1, ESC 2, OK 3, F2 4, F1 5).
		/// </summary>
		private void btnDW_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Button b=(Button) sender;
			EmulationIO.Pressed((byte) Decimal.Parse((string) b.Tag),true);
		}

		private void btnDW_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Releasing the right button leaves the key held and darkens the button; a later
			// left-button release sends the release and restores the colour.
			Button b=(Button) sender;
			if (e.Button==MouseButtons.Right)
				b.BackColor=Color.FromName("ControlDark");
			else
			{
				EmulationIO.Pressed((byte) Decimal.Parse((string) b.Tag),false);
				b.BackColor=Color.FromName("Control");
			}
		}

		private void btnDW_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Only Space presses the key, so Tab and other keys keep their usual roles on the
			// button.
			if (e.KeyData!=Keys.Space)
				return;
			Button b=(Button) sender;
			EmulationIO.Pressed((byte) Decimal.Parse((string) b.Tag),true);
		}

		private void btnDW_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData!=Keys.Space)
				return;
			Button b=(Button) sender;
			EmulationIO.Pressed((byte) Decimal.Parse((string) b.Tag),false);
		}

		/// <summary>
		/// Runs every second and handles two things. It stops emulation when the debugger process
		/// has exited on its own. It also acts on Run/Active requests written by other invocations
		/// of the program.
		/// </summary>
		private void tmrReload_Tick(object sender, System.EventArgs e)
		{
			// A non-empty FileName shows a process was configured; btnRun_Click then toggles
			// emulation off and resets the caption.
			if (EmulationOn && p!=null && p.StartInfo.FileName!="" && p.HasExited) 
			{
				btnRun_Click(null,null);
				MessageBox.Show("Simulator dll is missing","MCXSimulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Active 2 or more brings this window forward. 3 or more also restarts a running
			// emulation by toggling twice, skipped in debugger mode where Run is disabled. The
			// value is then reset to 1, while -1 closes this window.
			int active=ini.GetINIInt("Run","Active");
			if (active>=2)
			{
				MainDisplay.Activate();
				if (active>=3 && EmulationOn && btnRun.Enabled)
				{
					btnRun_Click(null,e);
					btnRun_Click(null,e);
				}

				ini.SetINILong("Run","Active",1);
			}
			else if (active==-1)
				Close();
		}

		/// <summary>
		/// Restarts emulation so new options take effect, but only once Load has enabled the
		/// refresh timer. In debugger mode, where Run reads "(debug)", it only shows a message.
		/// </summary>
		public void NotifyRestartRequest()
		{
			if (EmulationOn && tmrRefresh.Enabled)
			{
				if (btnRun.Text!="(debug)")
				{
					StartStopEmulation("");
					StartStopEmulation("");
				}
				else
					MessageBox.Show("Restart debugger to activate new options","MCXSimulator");
			}
		}

		/// <summary>
		/// Builds the five grid columns once, guarded by the column count, and adds one row per DI
		/// entry from index 1. Handlers rely on the column order Index, DI, DO, AI, AO. Every call
		/// re-greys cells for channels beyond numDI, numDO, numAI and numAO.
		/// </summary>
		private void SetupIOtable()
		{
			if (dataGridView1.Columns.Count<1)
			{
				dataGridView1.AutoSizeRowsMode=DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
				dataGridView1.ColumnHeadersBorderStyle=DataGridViewHeaderBorderStyle.Single;
				dataGridView1.CellBorderStyle=DataGridViewCellBorderStyle.Single;
				dataGridView1.GridColor=System.Drawing.Color.Black;
				dataGridView1.RowHeadersVisible=false;

				dataGridView1.Font=new System.Drawing.Font("Courier New",8);
				dataGridView1.DefaultCellStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
				dataGridView1.RowHeadersDefaultCellStyle.Alignment=DataGridViewContentAlignment.MiddleRight;
				dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
				dataGridView1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
				
				{
					DataGridViewColumn c = new DataGridViewTextBoxColumn();
					c.Name="Index";
					c.ReadOnly=true;
					c.AutoSizeMode= DataGridViewAutoSizeColumnMode.AllCells;
					c.SortMode=DataGridViewColumnSortMode.NotSortable;

					dataGridView1.Columns.Add(c);
				}
				{
					DataGridViewColumn c = new DataGridViewCheckBoxColumn();
					c.Name="DI";
					c.Width=40;
					c.SortMode=DataGridViewColumnSortMode.NotSortable;
					c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

					dataGridView1.Columns.Add(c);
				}
				{
					DataGridViewColumn c = new DataGridViewCheckBoxColumn();
					c.Name="DO";
					c.ReadOnly=true;
					c.SortMode=DataGridViewColumnSortMode.NotSortable;
					c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
					c.Width=40;

					dataGridView1.Columns.Add(c);
				}
				{
					DataGridViewColumn c = new DataGridViewTextBoxColumn();
					c.Name="AI";
					c.SortMode=DataGridViewColumnSortMode.NotSortable;
					c.Width=50;

					dataGridView1.Columns.Add(c);
				}
				{
					DataGridViewColumn c = new DataGridViewTextBoxColumn();
					c.Name="AO";
					c.ReadOnly=true;
					c.SortMode=DataGridViewColumnSortMode.NotSortable;
					c.Width=50;

					dataGridView1.Columns.Add(c);
				}

				for (int r=1;r<EmulationIO.DI.Length;r++)
				{
					// In virtual mode, cells are filled by dataGridView1_CellValueNeeded instead
					// of initial values.
					if (dataGridView1.VirtualMode)
						dataGridView1.Rows.Add();
					else
						dataGridView1.Rows.Add(r.ToString(),false,false,"0","0");
				}
			}
			int rows=dataGridView1.Rows.Count;
			for (int i=1;i<=rows;i++)
			{
				dataGridView1.Rows[i-1].Cells[1].Style.BackColor=i>EmulationIO.numDI ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
				dataGridView1.Rows[i-1].Cells[2].Style.BackColor=i>EmulationIO.numDO ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
				dataGridView1.Rows[i-1].Cells[3].Style.BackColor=i>EmulationIO.numAI ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
				dataGridView1.Rows[i-1].Cells[4].Style.BackColor=i>EmulationIO.numAO ? System.Drawing.Color.LightGray : System.Drawing.Color.White;
			}
		}

		/// <summary>
		/// Uses the console's left offset as a margin. It places the grid 10 pixels from the right
		/// edge, resizes the console and command box to fit, and widens or narrows the form by the
		/// grid width plus the margin. The choice is saved as ShowIO.
		/// </summary>
		private void chkShowIO_CheckedChanged(object sender, System.EventArgs e)
		{
			int x = txtConsoleR.Left;
			dataGridView1.Visible=chkShowIO.Checked;
			if (dataGridView1.Visible)
			{
				dataGridView1.Left=ClientSize.Width-dataGridView1.Width-10;
				txtConsoleR.Width=dataGridView1.Left-txtConsoleR.Left-x;
			}
			else
				txtConsoleR.Width=ClientSize.Width-txtConsoleR.Left-x;

			txtConsoleW.Width=txtConsoleR.Width-(txtConsoleW.Left-txtConsoleR.Left);

			if(dataGridView1.Visible)
				Width+= dataGridView1.Width+x;
			else
				Width-= dataGridView1.Width+x;

			ini.SetINILong("Simulator","ShowIO",chkShowIO.Checked ? 1 : 0);
		}

		/// <summary>
		/// Radio buttons raise CheckedChanged both when checked and unchecked. Moving from Rec to
		/// Stop first stops emulation via btnRec being unchecked; btnStop then sees EmulationOn
		/// false and does nothing.
		/// </summary>
		private void btnReplay_CheckedChanged(object sender, System.EventArgs e)
		{
			StartStopEmulation("-replay -trace");
		}

		private void btnRec_CheckedChanged(object sender, System.EventArgs e)
		{
			StartStopEmulation("-trace");
		}

		private void btnStop_CheckedChanged(object sender, System.EventArgs e)
		{
			if (EmulationOn)
				StartStopEmulation("");
		}

		private void btnPause_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}

		/// <summary>
		/// Paints the LED panel: black clear, the background image for the type (type 1 uses the
		/// MCX06LED image, any other the LCX06 image), then lit dots in black, or white in debug
		/// mode. No brightness adjustment is applied. The handler is also attached to both hidden
		/// background boxes.
		/// </summary>
		private void picLedMCX06_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g;

			if (DisplayBuffer != null)
				g = Graphics.FromImage(DisplayBuffer);
			else
				g=e.Graphics;

			EmulationIO.ReadDisplay();

			if (EmulationIO.Buzzer)
				picBuzzer.Visible = true;
			else
				picBuzzer.Visible = false;

			lblLed1.BackColor = EmulationIO.Led[0] ? System.Drawing.Color.Lime : System.Drawing.SystemColors.Control;
			lblLed2.BackColor = EmulationIO.Led[1] ? System.Drawing.Color.Orange : System.Drawing.SystemColors.Control;
			lblLed3.BackColor = EmulationIO.Led[2] ? System.Drawing.Color.Red : System.Drawing.SystemColors.Control;

			int x,y;
			Brush c=Brushes.Black;
	
			if (DebugLedDisplay)
				c=Brushes.White;

			g.Clear(System.Drawing.Color.Black);
			if (DisplayType==1)
				g.DrawImage(picBackgroundMCX06LED.Image,0,0,picLedMCX06.Width, picLedMCX06.Height);
			else
				g.DrawImage(picBackgroundLCX06.Image,0,0,picLedMCX06.Width, picLedMCX06.Height);
			
			for(y=0;y<EmulationIO.DisplayH;y++)
			{
				for(x=0;x<EmulationIO.DisplayW;x++)
				{
					if (EmulationIO.DisplayData[y,x])
					{
						g.FillRectangle(c,x*XYScale,y*XYScale,XYScale,XYScale);
					}
				}
			}
			if (DisplayBuffer != null)
			{
				g.Dispose();
				e.Graphics.DrawImage(DisplayBuffer,0,0, DisplayBuffer.Size.Width, DisplayBuffer.Size.Height);
			}
		}

		/// <summary>
		/// Each wheel notch (Delta 120) changes the selected AI by one, so Delta 240 adds 2. The
		/// change is mirrored into the txtAI control; rows past 4 have no such control, and the
		/// resulting exception is swallowed.
		/// </summary>
		private void dataGridView1_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (dataGridView1.CurrentCell.ColumnIndex==3)
			{
				EmulationIO.AI[dataGridView1.CurrentCell.RowIndex+1] += e.Delta/120;

				try
				{
					((NumericUpDown)GetControlByName("txtAI"+(dataGridView1.CurrentCell.RowIndex+1))).Value= EmulationIO.AI[dataGridView1.CurrentCell.RowIndex+1];
				}
				catch
				{
				}

				EmulationIO.Changed=true;
			}
		}

		private void dataGridView1_CellLeave(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex==3)
			{
				decimal value;
				// Text that does not parse leaves the AI unchanged; parsed values are truncated,
				// so 12.9 is stored as 12.
				if (!Decimal.TryParse((string)dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].EditedFormattedValue, out value))
					return;
				EmulationIO.AI[e.RowIndex+1] = (int)value;

				try
				{
					((NumericUpDown)GetControlByName("txtAI"+(e.RowIndex+1))).Value= EmulationIO.AI[e.RowIndex+1];
				}
				catch
				{
				}

				EmulationIO.Changed=true;
			}
		}

		private void dataGridView1_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex==1)
			{
				// EditedFormattedValue gives the checkbox's new state before the edit is
				// committed, so DI matches what the user sees.
				bool v = (bool)dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].EditedFormattedValue;
				EmulationIO.DI[e.RowIndex+1]=(v ? 1 : 0);

				try
				{
					((CheckBox)GetControlByName("chkDI"+(e.RowIndex+1))).Checked= !(EmulationIO.DI[e.RowIndex+1]==0);
				}
				catch
				{
				}
				EmulationIO.Changed=true;
			}
		}

		/// <summary>
		/// Used only in virtual mode; row r shows channel r+1 read directly from EmulationIO.
		/// </summary>
		private void dataGridView1_CellValueNeeded(object sender, System.Windows.Forms.DataGridViewCellValueEventArgs e)
		{
			if (e.ColumnIndex==0)
				e.Value=(e.RowIndex+1).ToString();
			if (e.ColumnIndex==1)
				e.Value= !(EmulationIO.DI[e.RowIndex+1]==0);
			else if (e.ColumnIndex==2)
				e.Value= !(EmulationIO.DO[e.RowIndex+1]==0);
			else if (e.ColumnIndex==3)
				e.Value= EmulationIO.AI[e.RowIndex+1].ToString();
			else if (e.ColumnIndex==4)
				e.Value= EmulationIO.AO[e.RowIndex+1].ToString();
		}

		private void chkCOM_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkCOM.Checked)
			{
				txtConsoleR.Visible=true;
				txtConsoleW.Visible=true;
				lblCom.Visible=true;
			}
			else
			{
				txtConsoleR.Visible=false;
				txtConsoleW.Visible=false;
				lblCom.Visible=false;
			}
		}

		/// <summary>
		/// SetupForm must run before the dialog is shown modally.
		/// </summary>
		private void btnConfig_Click(object sender, System.EventArgs e)
		{
			frmConfig f = new frmConfig();
			f.SetupForm();
			f.ShowDialog();
		}

		private void frmDisplay_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Stops emulation before the form closes; Closed then kills the process again and
			// ignores the failure.
			if (EmulationOn)
				StartStopEmulation("");
		}

		private void btnWeb_Click(object sender, EventArgs e)
		{
			try
			{
				int iPort = ini.GetINIInt("Simulator","MCXWebPort",0);

				if (iPort != 0)
				{
					string url="http://127.0.0.1:"+iPort;
					try
					{
						// The local URL is first opened through the shell; if that throws,
						// xdg-open is tried, and if both fail the outer handler reports it.
						System.Diagnostics.Process.Start(url);
					}
					catch
					{
						System.Diagnostics.Process.Start("xdg-open",url);
					}
				}
				else
					MessageBox.Show("MCXWeb not enabled!","MCXSimulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch
			{
				MessageBox.Show("Can not start the browser!","MCXSimulator", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Only while the display frame has focus, key-down messages are mapped to device keys;
			// consumed keys return true, so arrows do not move focus and Enter does not click.
			if (btnUIKeys.Focused)
			{
				if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_SYSKEYDOWN)
				{
					if (MCXKeyPressed(keyData, true))
						return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		
		private void btnUIKeys_KeyUp(object sender, KeyEventArgs e)
		{
			MCXKeyPressed(e.KeyData, false);
		}

		/// <summary>
		/// Returns true when the key is mapped. 0xff marks an unmapped key passed back to normal
		/// handling, while 0xfe marks a mapped key whose button is disabled and which is swallowed
		/// without a press. Backspace acts as Escape, and keys with modifiers fall through
		/// unmapped.
		/// </summary>
		private bool MCXKeyPressed(Keys Key,bool pressed)
		{
			byte a=0xff;
			switch(Key)
			{
				case Keys.Down: a=1;break;
				case Keys.Up: a=0;break;
				case Keys.Left: 
					if (btnF1.Enabled == true)
						a=5;
					else
						a=0xfe;
					break;
				case Keys.Right: 
					if (btnF2.Enabled == true) 
						a=4;
					else
						a=0xfe;
					break;
				case Keys.Back:
				case Keys.Escape: 
					if (btnESC.Enabled == true) 
						a=2;
					else
						a=0xfe;
					break;
				case Keys.Enter: a=3;break;
			}
			if (a!=0xff)
			{
				if (a!=0xfe)
					EmulationIO.Pressed(a,pressed);
				return true;
			}
			return false;
		}

		private void picDisplay_Click(object sender, EventArgs e)
		{
			// Clicking the display focuses its frame so keyboard keys start reaching the device.
			btnUIKeys.Focus();
		}
		
		private void picLedMCX06_Click(object sender, EventArgs e)
		{
			btnUIKeys.Focus();
		}

		private void btnUIKeys_Enter(object sender, EventArgs e)
		{
			// A 2-pixel border shows when the frame has focus; Leave hides it again.
			btnUIKeys.FlatAppearance.BorderSize = 2;
		}

		private void btnUIKeys_Leave(object sender, EventArgs e)
		{
			btnUIKeys.FlatAppearance.BorderSize = 0;
		}
	}
}
