/*
 * Provides a configuration dialog for the simulator. It loads settings from the main display's ini
 * into its controls and writes them back only when Ok is pressed. SetupForm must run before the
 * form is shown: it opens the device catalogue, fills the drop-downs and selects the stored
 * values. Choosing a device runs txtDevice_SelectedIndexChanged, which applies that device's
 * defaults for UI target, display type and keyboard. btnOk_Click then saves every control to the
 * Simulator and Display sections and signals the main display. Cancel closes without writing
 * anything.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ValraNo;

namespace LanmeRia
{
	public class frmConfig : Form
	{
		/// <summary>
		/// Settings ini shared with frmDisplay.MainDisplay; it is assigned in SetupForm, so it is
		/// null until that runs.
		/// </summary>
		private TIniFile ini;
		/// <summary>
		/// Device catalogue with one section per device, read for the device list and for each
		/// device's defaults.
		/// </summary>
		private TIniFile devices = new TIniFile();
		/// <summary>
		/// Section names of the listed devices; entry k here is item k+1 of txtDevice, whose item 0
		/// is blank.
		/// </summary>
		private string [] alldevs = new string[0];
		private IContainer components;
		private Button btnOk;
		private Button btnCancel;
		private ComboBox txtDevice;
		private Label label1;
		private Label lblUITarget;
		private ComboBox txtUITarget;
		private Label label2;
		private TextBox txtSerialNumber;
		private GroupBox groupBox1;
		private RadioButton chk98;
		private RadioButton chk128;
		private RadioButton chkLcx;
		private RadioButton chkLed;
		private RadioButton chk256;
		private TextBox txtTitle;
		private Label label3;
		private Label label4;
		private ComboBox txtForceNodeID;
		private RadioButton chkNone;
		private CheckBox chkCCkbd;
		private CheckBox chkWeb;
		private Label lblWeb;
		private NumericUpDown txtHTTPPort;

		public frmConfig()
		{
			InitializeComponent();
		}

		public void SetupForm()
		{
			// The catalogue is looked up next to the executable first; a second fixed location is
			// used when that file does not exist.
			devices.OpenFile(Application.StartupPath + @"\devices.ini");
			if(!File.Exists(devices.path))
				devices.OpenFile(@"E:\Normerio\Projects\SWA\NVMTools\devices.ini");

			ini = frmDisplay.MainDisplay.ini;

			txtUITarget.Items.Clear();
			txtUITarget.Items.Add("");
			// Items 1..127 hold their own number as text, so a selected index equals the value it
			// shows, e.g. index 5 shows "5".
			for (int i=1; i<128; i++)
				txtUITarget.Items.Add("" + i);

			string iniDev = ini.GetINIString("Simulator", "Device", "");
			string[] sections = devices.GetSections();
			ArrayList shown = new ArrayList();
			for (int i=0; i<sections.Length; i++)
			{
				// exclude devices that are displays
				if(devices.GetINIString(sections[i], "numdi")=="")
					continue;
				shown.Add(sections[i]);
			}
			alldevs = (string[])shown.ToArray(typeof(string));
			txtDevice.Items.Clear();
			txtDevice.Items.Add("");
			for (int i=0; i<alldevs.Length; i++)
			{
				txtDevice.Items.Add(devices.GetINIString(alldevs[i], "Descr", alldevs[i].ToUpper()));
				// The comparison ignores case. Setting SelectedIndex here fires
				// txtDevice_SelectedIndexChanged, which applies catalogue defaults; the stored UI
				// target and display settings read below then override them.
				if (alldevs[i].ToLower()==iniDev.ToLower()) 
					txtDevice.SelectedIndex=i+1;
			}


			// Any value below 1, including the -1 default for a missing key, selects the blank
			// item; a stored value must be at most 127 to be a valid index.
			int UITarget = ini.GetINIInt("Simulator", "MMIEmulation", -1);
			if (UITarget<1)
				txtUITarget.SelectedIndex = 0;
			else
				txtUITarget.SelectedIndex = UITarget;

			txtSerialNumber.Text = ini.GetINIString("Simulator", "SerialNumber");

			int DisplayType = ini.GetINIInt("Display", "DisplayType", 0);
			int DisplayWidth = ini.GetINIInt("Display", "DisplayWidth", 128);
			string Key = ini.GetINIString("Display", "Key", "UDXORL");
			if (DisplayType==0)
			{
				if(DisplayWidth==98)
					chk98.Checked = true;
				else if (DisplayWidth==256)
					chk256.Checked = true;
				else
					chk128.Checked = true;
			}
			else if (DisplayType==1)
				chkLed.Checked = true;
			else if (DisplayType==2)
				chkLcx.Checked = true;
			else if (DisplayType == -1)
				chkNone.Checked = true;
				
			// The keyboard option is on when the stored key string contains "A", which matches the
			// "QA" suffix that btnOk_Click appends.
			chkCCkbd.Checked = (Key.IndexOf("A")>=0);

			// Called directly to set the port controls' enabled state while chkWeb is still
			// unchecked; setting chkWeb.Checked below runs it again only if the value changes. For
			// example, a stored port of 9000 checks the box and enables the controls, while 0
			// leaves them unchecked and disabled.
			chkWeb_CheckedChanged(null, null);
			txtHTTPPort.Value = ini.GetINIInt("Simulator", "MCXWebPort", 0);
			chkWeb.Checked = (txtHTTPPort.Value>0);

			txtTitle.Text = ini.GetINIString("Simulator", "Title", "");
			
			txtForceNodeID.Items.Clear();
			txtForceNodeID.Items.Add("");
			for (int i=1; i<128; i++)
				txtForceNodeID.Items.Add("" + i);
			
			int ForceNodeID = ini.GetINIInt("Simulator", "ForceNodeID", -1);
			if (ForceNodeID<1)
				txtForceNodeID.SelectedIndex = 0;
			else
				txtForceNodeID.SelectedIndex = ForceNodeID;
		}

		/// <summary>
		/// Applies the chosen device's catalogue defaults; the blank item at index 0 means no
		/// device.
		/// </summary>
		private void txtDevice_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool forceUITarget = false;
			string selDev = "";
			if(txtDevice.SelectedIndex>0)
				selDev = alldevs[txtDevice.SelectedIndex-1].ToLower();

			if(selDev=="")
				forceUITarget = false;
			else
				forceUITarget = devices.GetINIBool(selDev, "remote_display", false);

			// A UI target can be chosen only for devices with remote_display set; otherwise it is
			// forced to blank, and when enabled a blank choice becomes 1.
			txtUITarget.Enabled = forceUITarget;
			if(!forceUITarget)
				txtUITarget.SelectedIndex = 0;
			else if(txtUITarget.SelectedIndex<1)
				txtUITarget.SelectedIndex=1;

			// Uses the same mapping as SetupForm: type 0 picks a width button (98, 256, or 128 for
			// anything else), 1 picks Led, 2 Lcx and -1 None; other types leave the current
			// choice.
			int DisplayType = devices.GetINIInt(selDev, "DisplayType", 0);
			int DisplayWidth = devices.GetINIInt(selDev, "DisplayWidth", 128);

			if (DisplayType==0)
			{
				if(DisplayWidth==98)
					chk98.Checked = true;
				else if (DisplayWidth==256)
					chk256.Checked = true;
				else
					chk128.Checked = true;
			}
			else if (DisplayType==1)
				chkLed.Checked = true;
			else if (DisplayType==2)
				chkLcx.Checked = true;
			else if (DisplayType == -1)
				chkNone.Checked = true;
				
			chkCCkbd.Checked = (devices.GetINIString(selDev, "key", "UDXORL").IndexOf("A")>=0);

		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			string selDev = "";
			if(txtDevice.SelectedIndex>0)
				selDev = alldevs[txtDevice.SelectedIndex-1].ToLower();

	
			ini.SetINIString("Simulator", "SerialNumber", txtSerialNumber.Text);

			// Device is stored blank when none is chosen, but mcxpc0 is then used below as the
			// catalogue section for the display fallback and the key.
			ini.SetINIString("Simulator", "Device", selDev);
				
			if (selDev=="") 
				selDev="mcxpc0";
				
			if (chk98.Checked)
			{
				ini.SetINILong("Display", "DisplayType", 0);
				ini.SetINILong("Display", "DisplayWidth", 98);
				ini.SetINILong("Display", "DisplayHeight", 64);
			}
			else if (chk128.Checked)
			{
				ini.SetINILong("Display", "DisplayType", 0);
				ini.SetINILong("Display", "DisplayWidth", 128);
				ini.SetINILong("Display", "DisplayHeight", 64);
			}
			else if (chk256.Checked)
			{
				ini.SetINILong("Display", "DisplayType", 0);
				ini.SetINILong("Display", "DisplayWidth", 256);
				ini.SetINILong("Display", "DisplayHeight", 128);
			}
			else if (chkLed.Checked)
			{
				ini.SetINILong("Display", "DisplayType", 1);
				ini.SetINILong("Display", "DisplayWidth", 128);
				ini.SetINILong("Display", "DisplayHeight", 64);
			}
			else if (chkLcx.Checked)
			{
				ini.SetINILong("Display", "DisplayType", 2);
				ini.SetINILong("Display", "DisplayWidth", 128);
				ini.SetINILong("Display", "DisplayHeight", 64);
			}
			else if (chkNone.Checked)
			{
				ini.SetINILong("Display", "DisplayType", -1);
				ini.SetINILong("Display", "DisplayWidth", 128);
				ini.SetINILong("Display", "DisplayHeight", 64);
			}
			else
			{
				// Reached only when no display button is checked; the device's own catalogue
				// values are then copied.
				ini.SetINIInt("Display", "DisplayType", devices.GetINIInt(selDev, "DisplayType"));
				ini.SetINIInt("Display", "DisplayWidth", devices.GetINIInt(selDev, "DisplayWidth", 128));
				ini.SetINIInt("Display", "DisplayHeight", devices.GetINIInt(selDev, "DisplayHeight", 64));
			}
			// The key string is the device's key (default "UDXORL") with "QA" appended for the
			// keyboard option, e.g. "UDXORLQA".
			ini.SetINIString("Display", "Key", devices.GetINIString(selDev, "key", "UDXORL")+ (chkCCkbd.Checked?"QA":""));

			// A port of 0 stores the web option as off, and SetupForm reads 0 back as unchecked.
			ini.SetINIInt("Simulator", "MCXWebPort", chkWeb.Checked?(int)txtHTTPPort.Value:0);
			
			// The blank item saves -1 and index k saves k, mirroring how SetupForm reads
			// MMIEmulation; ForceNodeID below follows the same rule.
			if (txtUITarget.SelectedIndex>=1)
				ini.SetINIInt("Simulator", "MMIEmulation", txtUITarget.SelectedIndex);
			else
				ini.SetINIInt("Simulator", "MMIEmulation", -1);

			ini.SetINIString("Simulator", "Title", txtTitle.Text);

			if (txtForceNodeID.SelectedIndex>=1)
				ini.SetINIInt("Simulator", "ForceNodeID", txtForceNodeID.SelectedIndex);
			else
				ini.SetINIInt("Simulator", "ForceNodeID", -1);
				
			// The main display is told that a restart is needed before the dialog closes.
			frmDisplay.MainDisplay.NotifyRestartRequest();
			
			Close();
		}

		private void chkWeb_CheckedChanged(object sender, EventArgs e)
		{
			lblWeb.Enabled = chkWeb.Checked;
			txtHTTPPort.Enabled = chkWeb.Checked;
			// Turning the web option on while the port is 0 fills in 8080, so an enabled web
			// option always shows a nonzero port.
			if(chkWeb.Checked && txtHTTPPort.Value == 0)
				txtHTTPPort.Value = 8080;
		}
		
		
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Components are disposed only on an explicit Dispose, not from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfig));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtDevice = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblUITarget = new System.Windows.Forms.Label();
            this.txtUITarget = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtSerialNumber = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkNone = new System.Windows.Forms.RadioButton();
            this.chk256 = new System.Windows.Forms.RadioButton();
            this.chk98 = new System.Windows.Forms.RadioButton();
            this.chk128 = new System.Windows.Forms.RadioButton();
            this.chkLcx = new System.Windows.Forms.RadioButton();
            this.chkLed = new System.Windows.Forms.RadioButton();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtForceNodeID = new System.Windows.Forms.ComboBox();
            this.chkCCkbd = new System.Windows.Forms.CheckBox();
            this.chkWeb = new System.Windows.Forms.CheckBox();
            this.lblWeb = new System.Windows.Forms.Label();
            this.txtHTTPPort = new System.Windows.Forms.NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtHTTPPort)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOk.Location = new System.Drawing.Point(43, 412);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(99, 37);
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(282, 412);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(99, 37);
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtDevice
            // 
            this.txtDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtDevice.FormattingEnabled = true;
            this.txtDevice.Location = new System.Drawing.Point(119, 68);
            this.txtDevice.Name = "txtDevice";
            this.txtDevice.Size = new System.Drawing.Size(262, 21);
            this.txtDevice.TabIndex = 1;
            this.txtDevice.SelectedIndexChanged += new System.EventHandler(this.txtDevice_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(21, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 21);
            this.label1.TabIndex = 3;
            this.label1.Text = "Device:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblUITarget
            // 
            this.lblUITarget.Location = new System.Drawing.Point(18, 112);
            this.lblUITarget.Name = "lblUITarget";
            this.lblUITarget.Size = new System.Drawing.Size(95, 21);
            this.lblUITarget.TabIndex = 5;
            this.lblUITarget.Text = "UI Target:";
            this.lblUITarget.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtUITarget
            // 
            this.txtUITarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtUITarget.FormattingEnabled = true;
            this.txtUITarget.Location = new System.Drawing.Point(119, 112);
            this.txtUITarget.Name = "txtUITarget";
            this.txtUITarget.Size = new System.Drawing.Size(62, 21);
            this.txtUITarget.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(15, 158);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 21);
            this.label2.TabIndex = 6;
            this.label2.Text = "Serial number:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtSerialNumber
            // 
            this.txtSerialNumber.Location = new System.Drawing.Point(119, 159);
            this.txtSerialNumber.Name = "txtSerialNumber";
            this.txtSerialNumber.Size = new System.Drawing.Size(117, 20);
            this.txtSerialNumber.TabIndex = 3;
            this.txtSerialNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkNone);
            this.groupBox1.Controls.Add(this.chk256);
            this.groupBox1.Controls.Add(this.chk98);
            this.groupBox1.Controls.Add(this.chk128);
            this.groupBox1.Controls.Add(this.chkLcx);
            this.groupBox1.Controls.Add(this.chkLed);
            this.groupBox1.Location = new System.Drawing.Point(57, 246);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(314, 68);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Display type";
            // 
            // chkNone
            // 
            this.chkNone.Location = new System.Drawing.Point(22, 19);
            this.chkNone.Name = "chkNone";
            this.chkNone.Size = new System.Drawing.Size(64, 16);
            this.chkNone.TabIndex = 0;
            this.chkNone.Text = "None";
            // 
            // chk256
            // 
            this.chk256.Location = new System.Drawing.Point(196, 46);
            this.chk256.Name = "chk256";
            this.chk256.Size = new System.Drawing.Size(80, 16);
            this.chk256.TabIndex = 5;
            this.chk256.Text = "256x128";
            // 
            // chk98
            // 
            this.chk98.Location = new System.Drawing.Point(196, 19);
            this.chk98.Name = "chk98";
            this.chk98.Size = new System.Drawing.Size(64, 16);
            this.chk98.TabIndex = 2;
            this.chk98.Text = "98x64";
            // 
            // chk128
            // 
            this.chk128.Checked = true;
            this.chk128.Location = new System.Drawing.Point(110, 19);
            this.chk128.Name = "chk128";
            this.chk128.Size = new System.Drawing.Size(80, 16);
            this.chk128.TabIndex = 1;
            this.chk128.TabStop = true;
            this.chk128.Text = "128x64";
            // 
            // chkLcx
            // 
            this.chkLcx.Location = new System.Drawing.Point(110, 46);
            this.chkLcx.Name = "chkLcx";
            this.chkLcx.Size = new System.Drawing.Size(48, 16);
            this.chkLcx.TabIndex = 4;
            this.chkLcx.Text = "Lcx";
            // 
            // chkLed
            // 
            this.chkLed.Location = new System.Drawing.Point(22, 46);
            this.chkLed.Name = "chkLed";
            this.chkLed.Size = new System.Drawing.Size(64, 16);
            this.chkLed.TabIndex = 3;
            this.chkLed.Text = "Led";
            // 
            // txtTitle
            // 
            this.txtTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTitle.Location = new System.Drawing.Point(119, 38);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(262, 20);
            this.txtTitle.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(15, 37);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(98, 21);
            this.label3.TabIndex = 41;
            this.label3.Text = "Title:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(18, 197);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(95, 21);
            this.label4.TabIndex = 44;
            this.label4.Text = "Force NodeID:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtForceNodeID
            // 
            this.txtForceNodeID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.txtForceNodeID.FormattingEnabled = true;
            this.txtForceNodeID.Location = new System.Drawing.Point(119, 197);
            this.txtForceNodeID.Name = "txtForceNodeID";
            this.txtForceNodeID.Size = new System.Drawing.Size(62, 21);
            this.txtForceNodeID.TabIndex = 4;
            // 
            // chkCCkbd
            // 
            this.chkCCkbd.AutoSize = true;
            this.chkCCkbd.Location = new System.Drawing.Point(79, 330);
            this.chkCCkbd.Name = "chkCCkbd";
            this.chkCCkbd.Size = new System.Drawing.Size(93, 17);
            this.chkCCkbd.TabIndex = 6;
            this.chkCCkbd.Text = "C.C. keyboard";
            this.chkCCkbd.UseVisualStyleBackColor = true;
            // 
            // chkWeb
            // 
            this.chkWeb.AutoSize = true;
            this.chkWeb.Location = new System.Drawing.Point(43, 365);
            this.chkWeb.Name = "chkWeb";
            this.chkWeb.Size = new System.Drawing.Size(72, 17);
            this.chkWeb.TabIndex = 7;
            this.chkWeb.Text = "MCXWeb";
            this.chkWeb.UseVisualStyleBackColor = true;
            this.chkWeb.CheckedChanged += new System.EventHandler(this.chkWeb_CheckedChanged);
            // 
            // lblWeb
            // 
            this.lblWeb.Location = new System.Drawing.Point(144, 366);
            this.lblWeb.Name = "lblWeb";
            this.lblWeb.Size = new System.Drawing.Size(49, 18);
            this.lblWeb.TabIndex = 46;
            this.lblWeb.Text = "http port:";
            // 
            // txtHTTPPort
            // 
            this.txtHTTPPort.Location = new System.Drawing.Point(199, 364);
            this.txtHTTPPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.txtHTTPPort.Name = "txtHTTPPort";
            this.txtHTTPPort.Size = new System.Drawing.Size(57, 20);
            this.txtHTTPPort.TabIndex = 8;
            this.txtHTTPPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtHTTPPort.Value = new decimal(new int[] {
            8080,
            0,
            0,
            0});
            // 
            // frmConfig
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(425, 471);
            this.Controls.Add(this.txtHTTPPort);
            this.Controls.Add(this.lblWeb);
            this.Controls.Add(this.chkWeb);
            this.Controls.Add(this.chkCCkbd);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtForceNodeID);
            this.Controls.Add(this.txtTitle);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtSerialNumber);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblUITarget);
            this.Controls.Add(this.txtUITarget);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtDevice);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmConfig";
            this.Text = "Configuration";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtHTTPPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

	}
}
