/*
 * A Windows Forms harness for testing a key server: it loads a configuration from XML or creates a
 * blank one, builds a server object from the chosen settings, then sends it test requests and logs
 * the answers. The Settings tab edits the configuration. Run Module creates the server, attaches a
 * logger and a result handler, and switches to the Test tab. Each action button's Tag holds a
 * method name that CallMethod dispatches on. Results come back through m_Server_OnAsyncDataReady,
 * which writes to the log through the thread-marshalling AddLineToLog. Reconfiguration, Closing
 * and Dispose each dispose the server and set m_Server to null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fendevan.Common;
using Fendevan.RKCC.Kernel;
using Fendevan.RKCE.Kernel;

namespace Fendevan.RKCC.Test_RKCC
{
	public class TestKeyServer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed to InterfaceServerCardNET.CreateServer when Run Module is pressed; the
		/// constructor creates one when the caller passes null.
		/// </summary>
		private Fendevan.RKCC.Kernel.RoomKeyAccessLibrary m_pRoomKeyAccessLibrary;
		/// <summary>
		/// Configuration loaded from XML or created blank. Its EncoderIsControledBy value decides
		/// whether the card buttons or the string buttons are enabled.
		/// </summary>
		private Fendevan.RKCC.Kernel.InterfaceServerCardCfg	m_InterfaceServerCardCfg;
		/// <summary>
		/// Settings shown in m_PropGrd and handed to CreateServer; null until a configuration is
		/// loaded or created, and reset by Reconfiguration.
		/// </summary>
		private Fendevan.RKCC.Kernel.ServerSettings					m_ServerSettings;
		/// <summary>
		/// The live server, null until Run Module succeeds; every request in CallMethod is skipped
		/// while it is null.
		/// </summary>
		private Fendevan.RKCC.Kernel.IBaseServerCard				m_Server;

		/// <summary>
		/// Sample reservation sent by the encode, write and duplicate requests, and edited by the
		/// user in m_PropVal.
		/// </summary>
		private InfoClientKeyBase									m_pInfoResa;

		private System.Windows.Forms.TabControl m_TabControl;
		private System.Windows.Forms.TabPage	tbpSettings;
		private System.Windows.Forms.Button		btnReconfiguration;
		private System.Windows.Forms.Button		btnRunModule;
		private System.Windows.Forms.Button		btnCreateFileConfig;
		private System.Windows.Forms.Button		btnLoadFileConfig;
		private System.Windows.Forms.PropertyGrid m_PropGrd;
		private System.Windows.Forms.TabPage	tbpTest;
		private System.Windows.Forms.Button		btnClearLog;
		private System.Windows.Forms.TextBox	txtLog;
		private System.Windows.Forms.Label		lblLogValue;
		private System.Windows.Forms.ComboBox	cboActiveServer;
		private System.Windows.Forms.Label		lblServerUsed;
		private System.Windows.Forms.PropertyGrid m_PropVal;
		private System.Windows.Forms.Label		lblTrackvalue;
		private System.Windows.Forms.TextBox	txtTrackValue;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblMessages;
		private System.Windows.Forms.Button btnAsyncEncodeString;
		private System.Windows.Forms.Button btnAsyncDecodeString;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.Button btnAsyncDuplicateString;
		private System.Windows.Forms.Button btnGetVersion;
		private System.Windows.Forms.Button btnGetOptions;
		private System.Windows.Forms.Button btnUpdateNumberKeys;
		private System.Windows.Forms.RadioButton radioButton4;
		private System.Windows.Forms.TextBox txtNumberKeys;
		private System.Windows.Forms.TextBox txtTansactionId;
		private System.Windows.Forms.Label lblTransactionId;
		private System.Windows.Forms.Label lblNumberKeys;
		private System.Windows.Forms.Button btnReadCardInfo;
		private System.Windows.Forms.Button btnDuplicateCard;
		private System.Windows.Forms.Button btnWriteInfoOnCard;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label lblEncoderControledByValue;
        private System.Windows.Forms.Label lblEncoderControledBy;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TestKeyServer(RoomKeyAccessLibrary pRoomKeyAccessLibrary)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The object must exist before LoadDefaultValues fills it and before it is bound to
			// the property grid.
			m_pInfoResa = new InfoClientKeyBase();
			LoadDefaultValues();
			m_PropVal.SelectedObject = m_pInfoResa;

			if( pRoomKeyAccessLibrary == null )
				m_pRoomKeyAccessLibrary = new RoomKeyAccessLibrary();
			else
				m_pRoomKeyAccessLibrary = pRoomKeyAccessLibrary;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The server is released whether or not disposing is true, so it also goes away on a
			// finalizer pass.
			if (m_Server != null )
				m_Server.Dispose();
			m_Server = null;

			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_TabControl = new System.Windows.Forms.TabControl();
			this.tbpSettings = new System.Windows.Forms.TabPage();
			this.cboActiveServer = new System.Windows.Forms.ComboBox();
			this.btnLoadFileConfig = new System.Windows.Forms.Button();
			this.lblServerUsed = new System.Windows.Forms.Label();
			this.btnRunModule = new System.Windows.Forms.Button();
			this.m_PropGrd = new System.Windows.Forms.PropertyGrid();
			this.btnCreateFileConfig = new System.Windows.Forms.Button();
			this.btnReconfiguration = new System.Windows.Forms.Button();
			this.lblEncoderControledByValue = new System.Windows.Forms.Label();
			this.lblEncoderControledBy = new System.Windows.Forms.Label();
			this.tbpTest = new System.Windows.Forms.TabPage();
			this.txtTansactionId = new System.Windows.Forms.TextBox();
			this.lblTransactionId = new System.Windows.Forms.Label();
			this.txtNumberKeys = new System.Windows.Forms.TextBox();
			this.lblNumberKeys = new System.Windows.Forms.Label();
			this.m_PropVal = new System.Windows.Forms.PropertyGrid();
			this.btnClearLog = new System.Windows.Forms.Button();
			this.txtTrackValue = new System.Windows.Forms.TextBox();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.lblLogValue = new System.Windows.Forms.Label();
			this.lblTrackvalue = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton4 = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblMessages = new System.Windows.Forms.Label();
			this.btnAsyncDecodeString = new System.Windows.Forms.Button();
			this.btnAsyncEncodeString = new System.Windows.Forms.Button();
			this.btnAsyncDuplicateString = new System.Windows.Forms.Button();
			this.btnGetVersion = new System.Windows.Forms.Button();
			this.btnGetOptions = new System.Windows.Forms.Button();
			this.btnUpdateNumberKeys = new System.Windows.Forms.Button();
			this.btnReadCardInfo = new System.Windows.Forms.Button();
			this.btnDuplicateCard = new System.Windows.Forms.Button();
			this.btnWriteInfoOnCard = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.m_TabControl.SuspendLayout();
			this.tbpSettings.SuspendLayout();
			this.tbpTest.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_TabControl
			// 
			this.m_TabControl.Controls.Add(this.tbpSettings);
			this.m_TabControl.Controls.Add(this.tbpTest);
			this.m_TabControl.Location = new System.Drawing.Point(252, 94);
			this.m_TabControl.Name = "m_TabControl";
			this.m_TabControl.SelectedIndex = 0;
			this.m_TabControl.Size = new System.Drawing.Size(504, 394);
			this.m_TabControl.TabIndex = 7;
			// 
			// tbpSettings
			// 
			this.tbpSettings.Controls.Add(this.cboActiveServer);
			this.tbpSettings.Controls.Add(this.btnLoadFileConfig);
			this.tbpSettings.Controls.Add(this.lblServerUsed);
			this.tbpSettings.Controls.Add(this.btnRunModule);
			this.tbpSettings.Controls.Add(this.m_PropGrd);
			this.tbpSettings.Controls.Add(this.btnCreateFileConfig);
			this.tbpSettings.Controls.Add(this.btnReconfiguration);
            this.tbpSettings.Controls.Add(this.lblEncoderControledByValue);
            this.tbpSettings.Controls.Add(this.lblEncoderControledBy);
			this.tbpSettings.Location = new System.Drawing.Point(4, 22);
			this.tbpSettings.Name = "tbpSettings";
			this.tbpSettings.Size = new System.Drawing.Size(496, 368);
			this.tbpSettings.TabIndex = 0;
			this.tbpSettings.Text = "Settings";
			// 
			// cboActiveServer
			// 
			this.cboActiveServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboActiveServer.Location = new System.Drawing.Point(118, 8);
			this.cboActiveServer.Name = "cboActiveServer";
			this.cboActiveServer.Size = new System.Drawing.Size(210, 21);
			this.cboActiveServer.TabIndex = 9;
			this.cboActiveServer.Visible = false;
			this.cboActiveServer.SelectedIndexChanged += new System.EventHandler(this.cboActiveServer_SelectedIndexChanged);
			// 
			// btnLoadFileConfig
			// 
			this.btnLoadFileConfig.Location = new System.Drawing.Point(8, 8);
			this.btnLoadFileConfig.Name = "btnLoadFileConfig";
			this.btnLoadFileConfig.Size = new System.Drawing.Size(104, 40);
			this.btnLoadFileConfig.TabIndex = 5;
			this.btnLoadFileConfig.Text = "Load File Config";
			this.btnLoadFileConfig.Click += new System.EventHandler(this.btnLoadFileConfig_Click);
			// 
			// lblServerUsed
			// 
			this.lblServerUsed.Location = new System.Drawing.Point(5, 14);
			this.lblServerUsed.Name = "lblServerUsed";
			this.lblServerUsed.Size = new System.Drawing.Size(114, 13);
			this.lblServerUsed.TabIndex = 10;
			this.lblServerUsed.Text = "Server type:";
			this.lblServerUsed.Visible = false;
			// 
			// btnRunModule
			// 
			this.btnRunModule.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnRunModule.Location = new System.Drawing.Point(384, 8);
			this.btnRunModule.Name = "btnRunModule";
			this.btnRunModule.Size = new System.Drawing.Size(104, 40);
			this.btnRunModule.TabIndex = 7;
			this.btnRunModule.Text = "Run Module";
			this.btnRunModule.Visible = false;
			this.btnRunModule.Click += new System.EventHandler(this.btnRunModule_Click);
			// 
			// m_PropGrd
			// 
			this.m_PropGrd.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.m_PropGrd.HelpVisible = false;
			this.m_PropGrd.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_PropGrd.Location = new System.Drawing.Point(0, 54);
			this.m_PropGrd.Name = "m_PropGrd";
			this.m_PropGrd.Size = new System.Drawing.Size(496, 314);
			this.m_PropGrd.TabIndex = 3;
			this.m_PropGrd.ToolbarVisible = false;
			// 
			// btnCreateFileConfig
			// 
			this.btnCreateFileConfig.Location = new System.Drawing.Point(8, 8);
			this.btnCreateFileConfig.Name = "btnCreateFileConfig";
			this.btnCreateFileConfig.Size = new System.Drawing.Size(104, 40);
			this.btnCreateFileConfig.TabIndex = 6;
			this.btnCreateFileConfig.Text = "Create File Config";
			this.btnCreateFileConfig.Click += new System.EventHandler(this.btnCreateFileConfig_Click);
			// 
			// btnReconfiguration
			// 
			this.btnReconfiguration.Location = new System.Drawing.Point(384, 8);
			this.btnReconfiguration.Name = "btnReconfiguration";
			this.btnReconfiguration.Size = new System.Drawing.Size(104, 40);
			this.btnReconfiguration.TabIndex = 8;
			this.btnReconfiguration.Text = "Reconfiguration";
			this.btnReconfiguration.Visible = false;
			this.btnReconfiguration.Click += new System.EventHandler(this.btnReconfiguration_Click);
			// 
			// lblEncoderControledByValue
			// 
			this.lblEncoderControledByValue.Location = new System.Drawing.Point(118, 32);
			this.lblEncoderControledByValue.Name = "lblEncoderControledByValue";
			this.lblEncoderControledByValue.Size = new System.Drawing.Size(210, 13);
			this.lblEncoderControledByValue.TabIndex = 16;
			this.lblEncoderControledByValue.Text = "-";
			this.lblEncoderControledByValue.Visible = false;
			// 
			// lblEncoderControledBy
			// 
			this.lblEncoderControledBy.Location = new System.Drawing.Point(5, 32);
			this.lblEncoderControledBy.Name = "lblEncoderControledBy";
			this.lblEncoderControledBy.Size = new System.Drawing.Size(114, 13);
			this.lblEncoderControledBy.TabIndex = 15;
			this.lblEncoderControledBy.Text = "Encoder controled by:";
			this.lblEncoderControledBy.Visible = false;
			// 
			// tbpTest
			// 
			this.tbpTest.Controls.Add(this.txtTansactionId);
			this.tbpTest.Controls.Add(this.lblTransactionId);
			this.tbpTest.Controls.Add(this.txtNumberKeys);
			this.tbpTest.Controls.Add(this.lblNumberKeys);
			this.tbpTest.Controls.Add(this.m_PropVal);
			this.tbpTest.Controls.Add(this.btnClearLog);
			this.tbpTest.Controls.Add(this.txtTrackValue);
			this.tbpTest.Controls.Add(this.txtLog);
			this.tbpTest.Controls.Add(this.lblLogValue);
			this.tbpTest.Controls.Add(this.lblTrackvalue);
			this.tbpTest.Location = new System.Drawing.Point(4, 22);
			this.tbpTest.Name = "tbpTest";
			this.tbpTest.Size = new System.Drawing.Size(496, 368);
			this.tbpTest.TabIndex = 1;
			this.tbpTest.Text = "Test";
			this.tbpTest.Visible = false;
			// 
			// txtTansactionId
			// 
			this.txtTansactionId.Enabled = false;
			this.txtTansactionId.Location = new System.Drawing.Point(104, 70);
			this.txtTansactionId.Name = "txtTansactionId";
			this.txtTansactionId.Size = new System.Drawing.Size(80, 20);
			this.txtTansactionId.TabIndex = 29;
			// 
			// lblTransactionId
			// 
			this.lblTransactionId.Enabled = false;
			this.lblTransactionId.Location = new System.Drawing.Point(104, 54);
			this.lblTransactionId.Name = "lblTransactionId";
			this.lblTransactionId.Size = new System.Drawing.Size(80, 16);
			this.lblTransactionId.TabIndex = 30;
			this.lblTransactionId.Text = "Transaction Id";
			// 
			// txtNumberKeys
			// 
			this.txtNumberKeys.Enabled = false;
			this.txtNumberKeys.Location = new System.Drawing.Point(8, 70);
			this.txtNumberKeys.Name = "txtNumberKeys";
			this.txtNumberKeys.Size = new System.Drawing.Size(80, 20);
			this.txtNumberKeys.TabIndex = 27;
			// 
			// lblNumberKeys
			// 
			this.lblNumberKeys.Enabled = false;
			this.lblNumberKeys.Location = new System.Drawing.Point(8, 54);
			this.lblNumberKeys.Name = "lblNumberKeys";
			this.lblNumberKeys.Size = new System.Drawing.Size(88, 16);
			this.lblNumberKeys.TabIndex = 28;
			this.lblNumberKeys.Text = "Number of keys";
			// 
			// m_PropVal
			// 
			this.m_PropVal.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.m_PropVal.Enabled = false;
			this.m_PropVal.HelpVisible = false;
			this.m_PropVal.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_PropVal.Location = new System.Drawing.Point(190, 3);
			this.m_PropVal.Name = "m_PropVal";
			this.m_PropVal.Size = new System.Drawing.Size(306, 178);
			this.m_PropVal.TabIndex = 25;
			this.m_PropVal.ToolbarVisible = false;
			// 
			// btnClearLog
			// 
			this.btnClearLog.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnClearLog.Enabled = false;
			this.btnClearLog.Location = new System.Drawing.Point(424, 190);
			this.btnClearLog.Name = "btnClearLog";
			this.btnClearLog.Size = new System.Drawing.Size(72, 24);
			this.btnClearLog.TabIndex = 24;
			this.btnClearLog.Text = "Clear Log";
			this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
			// 
			// txtTrackValue
			// 
			this.txtTrackValue.Enabled = false;
			this.txtTrackValue.Location = new System.Drawing.Point(8, 19);
			this.txtTrackValue.Name = "txtTrackValue";
			this.txtTrackValue.Size = new System.Drawing.Size(176, 20);
			this.txtTrackValue.TabIndex = 11;
			// 
			// txtLog
			// 
			this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right) ;
			this.txtLog.Location = new System.Drawing.Point(0, 222);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(496, 148);
			this.txtLog.TabIndex = 1;
			// 
			// lblLogValue
			// 
			this.lblLogValue.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lblLogValue.Enabled = false;
			this.lblLogValue.Location = new System.Drawing.Point(8, 201);
			this.lblLogValue.Name = "lblLogValue";
			this.lblLogValue.Size = new System.Drawing.Size(48, 16);
			this.lblLogValue.TabIndex = 23;
			this.lblLogValue.Text = "Mini Log";
			// 
			// lblTrackvalue
			// 
			this.lblTrackvalue.Enabled = false;
			this.lblTrackvalue.Location = new System.Drawing.Point(8, 3);
			this.lblTrackvalue.Name = "lblTrackvalue";
			this.lblTrackvalue.Size = new System.Drawing.Size(160, 16);
			this.lblTrackvalue.TabIndex = 14;
			this.lblTrackvalue.Text = "Track Value";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioButton2);
			this.groupBox2.Controls.Add(this.radioButton1);
			this.groupBox2.Controls.Add(this.radioButton4);
			this.groupBox2.Enabled = false;
			this.groupBox2.Location = new System.Drawing.Point(8, 93);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(238, 108);
			this.groupBox2.TabIndex = 26;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Action Type";
			// 
			// radioButton2
			// 
			this.radioButton2.Location = new System.Drawing.Point(24, 16);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(208, 24);
			this.radioButton2.TabIndex = 1;
			this.radioButton2.Text = "Decode String / Read Card";
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.Location = new System.Drawing.Point(24, 42);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(208, 38);
			this.radioButton1.TabIndex = 0;
			this.radioButton1.Text = "Encode String / Write Card    Duplicate String / Duplicate Card";
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButton4
			// 
			this.radioButton4.Location = new System.Drawing.Point(24, 82);
			this.radioButton4.Name = "radioButton4";
			this.radioButton4.Size = new System.Drawing.Size(208, 24);
			this.radioButton4.TabIndex = 3;
			this.radioButton4.Text = "Update Number Keys";
			this.radioButton4.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lblMessages);
			this.groupBox1.Location = new System.Drawing.Point(8, 7);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(748, 80);
			this.groupBox1.TabIndex = 126;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Messages displayed in for the customer ";
			// 
			// lblMessages
			// 
			this.lblMessages.BackColor = System.Drawing.Color.AliceBlue;
			this.lblMessages.Location = new System.Drawing.Point(8, 16);
			this.lblMessages.Name = "lblMessages";
			this.lblMessages.Size = new System.Drawing.Size(734, 56);
			this.lblMessages.TabIndex = 7;
			this.lblMessages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnAsyncDecodeString
			// 
			this.btnAsyncDecodeString.Enabled = false;
			this.btnAsyncDecodeString.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAsyncDecodeString.Location = new System.Drawing.Point(6, 22);
			this.btnAsyncDecodeString.Name = "btnAsyncDecodeString";
			this.btnAsyncDecodeString.Size = new System.Drawing.Size(104, 32);
			this.btnAsyncDecodeString.TabIndex = 128;
			this.btnAsyncDecodeString.Tag = "AsyncDecodeString";
			this.btnAsyncDecodeString.Text = "Decode String";
			this.btnAsyncDecodeString.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnAsyncEncodeString
			// 
			this.btnAsyncEncodeString.Enabled = false;
			this.btnAsyncEncodeString.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAsyncEncodeString.Location = new System.Drawing.Point(6, 60);
			this.btnAsyncEncodeString.Name = "btnAsyncEncodeString";
			this.btnAsyncEncodeString.Size = new System.Drawing.Size(104, 32);
			this.btnAsyncEncodeString.TabIndex = 127;
			this.btnAsyncEncodeString.Tag = "AsyncEncodeString";
			this.btnAsyncEncodeString.Text = "Encode String";
			this.btnAsyncEncodeString.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnAsyncDuplicateString
			// 
			this.btnAsyncDuplicateString.Enabled = false;
			this.btnAsyncDuplicateString.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnAsyncDuplicateString.Location = new System.Drawing.Point(6, 100);
			this.btnAsyncDuplicateString.Name = "btnAsyncDuplicateString";
			this.btnAsyncDuplicateString.Size = new System.Drawing.Size(104, 32);
			this.btnAsyncDuplicateString.TabIndex = 129;
			this.btnAsyncDuplicateString.Tag = "DuplicateString";
			this.btnAsyncDuplicateString.Text = "Duplicate String";
			this.btnAsyncDuplicateString.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnGetVersion
			// 
			this.btnGetVersion.Enabled = false;
			this.btnGetVersion.Location = new System.Drawing.Point(6, 19);
			this.btnGetVersion.Name = "btnGetVersion";
			this.btnGetVersion.Size = new System.Drawing.Size(104, 32);
			this.btnGetVersion.TabIndex = 130;
			this.btnGetVersion.Tag = "GetVersion";
			this.btnGetVersion.Text = "Get Version";
			this.btnGetVersion.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnGetOptions
			// 
			this.btnGetOptions.Enabled = false;
			this.btnGetOptions.Location = new System.Drawing.Point(6, 57);
			this.btnGetOptions.Name = "btnGetOptions";
			this.btnGetOptions.Size = new System.Drawing.Size(104, 32);
			this.btnGetOptions.TabIndex = 131;
			this.btnGetOptions.Tag = "GetOptions";
			this.btnGetOptions.Text = "Get Options";
			this.btnGetOptions.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnUpdateNumberKeys
			// 
			this.btnUpdateNumberKeys.Enabled = false;
			this.btnUpdateNumberKeys.Location = new System.Drawing.Point(6, 95);
			this.btnUpdateNumberKeys.Name = "btnUpdateNumberKeys";
			this.btnUpdateNumberKeys.Size = new System.Drawing.Size(104, 32);
			this.btnUpdateNumberKeys.TabIndex = 132;
			this.btnUpdateNumberKeys.Tag = "UpdateNumberKeys";
			this.btnUpdateNumberKeys.Text = "Update Number Keys";
			this.btnUpdateNumberKeys.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnReadCardInfo
			// 
			this.btnReadCardInfo.Enabled = false;
			this.btnReadCardInfo.Location = new System.Drawing.Point(6, 21);
			this.btnReadCardInfo.Name = "btnReadCardInfo";
			this.btnReadCardInfo.Size = new System.Drawing.Size(104, 32);
			this.btnReadCardInfo.TabIndex = 135;
			this.btnReadCardInfo.Tag = "ReadCardInfo";
			this.btnReadCardInfo.Text = "Read Card Info";
			this.btnReadCardInfo.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnDuplicateCard
			// 
			this.btnDuplicateCard.Enabled = false;
			this.btnDuplicateCard.Location = new System.Drawing.Point(6, 99);
			this.btnDuplicateCard.Name = "btnDuplicateCard";
			this.btnDuplicateCard.Size = new System.Drawing.Size(104, 32);
			this.btnDuplicateCard.TabIndex = 134;
			this.btnDuplicateCard.Tag = "DuplicateCard";
			this.btnDuplicateCard.Text = "Duplicate Card";
			this.btnDuplicateCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnWriteInfoOnCard
			// 
			this.btnWriteInfoOnCard.Enabled = false;
			this.btnWriteInfoOnCard.Location = new System.Drawing.Point(6, 60);
			this.btnWriteInfoOnCard.Name = "btnWriteInfoOnCard";
			this.btnWriteInfoOnCard.Size = new System.Drawing.Size(104, 32);
			this.btnWriteInfoOnCard.TabIndex = 133;
			this.btnWriteInfoOnCard.Tag = "WriteInfoOnCard";
			this.btnWriteInfoOnCard.Text = "Write Info On Card";
			this.btnWriteInfoOnCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnGetVersion);
			this.groupBox3.Controls.Add(this.btnGetOptions);
			this.groupBox3.Controls.Add(this.btnUpdateNumberKeys);
			this.groupBox3.Location = new System.Drawing.Point(8, 205);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(117, 137);
			this.groupBox3.TabIndex = 136;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Common actions";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.btnAsyncEncodeString);
			this.groupBox4.Controls.Add(this.btnAsyncDecodeString);
			this.groupBox4.Controls.Add(this.btnAsyncDuplicateString);
			this.groupBox4.Location = new System.Drawing.Point(8, 348);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(117, 140);
			this.groupBox4.TabIndex = 137;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Non-RFID actions";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.btnReadCardInfo);
			this.groupBox5.Controls.Add(this.btnWriteInfoOnCard);
			this.groupBox5.Controls.Add(this.btnDuplicateCard);
			this.groupBox5.Location = new System.Drawing.Point(131, 348);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(115, 140);
			this.groupBox5.TabIndex = 138;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "RFID actions";
			// 
			// TestKeyServer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(764, 493);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.m_TabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "TestKeyServer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Test Key Server Communication";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormTestKeyServerModule_Closing);
			this.m_TabControl.ResumeLayout(false);
			this.tbpSettings.ResumeLayout(false);
			this.tbpTest.ResumeLayout(false);
			this.tbpTest.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows a file dialog and deserializes the chosen file into an InterfaceServerCardCfg. On
		/// success it fills the server-type combo and shows the key settings in the grid. It
		/// switches the Settings tab to its run state only once m_ServerSettings has been set.
		/// </summary>
		private void btnLoadFileConfig_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog file = new OpenFileDialog();
			file.Title = "Open Server File Config";

			file.Filter ="XML files (*.xml)|*.xml|All files (*.*)|*.*" ;
			file.FilterIndex = 1;
			file.FileName = "RKCC*.xml";
			file.RestoreDirectory = true;

			if(file.ShowDialog() == DialogResult.OK)
			{
				string path = file.FileName;

				ErrorHolder err = new ErrorHolder();

				// A null result means the load failed; err then carries the message shown in the
				// else branch.
				m_InterfaceServerCardCfg = (InterfaceServerCardCfg) SerializableObject.LoadObjectXML( typeof( InterfaceServerCardCfg ), path, ref err );
                if (m_InterfaceServerCardCfg != null)
                {
                    this.cboActiveServer.Enabled = true;
                    this.cboActiveServer.DisplayMember = "ServerType";
                    this.cboActiveServer.Items.Clear();

                    // Index 0 is always the key settings, followed by any loyalty settings. The
                    // selection handler casts each item to ServerSettings.
                    this.cboActiveServer.Items.Add(m_InterfaceServerCardCfg.KeysSettings);

                    if (m_InterfaceServerCardCfg.LoyaltyCardSettings != null && m_InterfaceServerCardCfg.LoyaltyCardSettings.Length > 0)
                    {
                        foreach (ServerSettingsLoyalty loyaltySetting in m_InterfaceServerCardCfg.LoyaltyCardSettings)
                            this.cboActiveServer.Items.Add(loyaltySetting);
                    }

                    // After Clear the index is -1, so this raises SelectedIndexChanged. That
                    // handler already assigns m_ServerSettings, and the config is non-null here,
                    // so its guard lets it through.
                    this.cboActiveServer.SelectedIndex = 0;

                    m_ServerSettings = m_InterfaceServerCardCfg.KeysSettings;
                    this.m_PropGrd.SelectedObject = m_ServerSettings;

                    this.lblEncoderControledByValue.Text = this.m_InterfaceServerCardCfg.EncoderIsControledBy.ToString();
                    this.lblEncoderControledByValue.Visible = this.lblEncoderControledBy.Visible = true;
                }
                else
                {
                    MessageBox.Show("Error : " + err.ErrorMessage, "Invalid File Content!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

			}
			file.Dispose();

			// A cancelled or failed first load leaves m_ServerSettings null, so the load and
			// create buttons stay visible.
			if(m_ServerSettings != null)
			{
				this.btnLoadFileConfig.Visible =
					this.btnCreateFileConfig.Visible = false;

				this.btnRunModule.Visible =
					this.lblServerUsed.Visible =
					this.cboActiveServer.Visible =
					this.btnRunModule.Enabled = true;
			}

		}

		/// <summary>
		/// Starts from an empty configuration. Only the key settings exist, so the server-type
		/// combo and its label stay hidden. Run Module later reads EncoderIsControledBy from this
		/// new object.
		/// </summary>
		private void btnCreateFileConfig_Click(object sender, System.EventArgs e)
		{
			m_InterfaceServerCardCfg = new InterfaceServerCardCfg();
			m_ServerSettings = new ServerSettings();

			this.m_PropGrd.SelectedObject = m_ServerSettings;

			if (m_ServerSettings != null)
			{
				this.btnLoadFileConfig.Visible =
					this.btnCreateFileConfig.Visible = false;

				this.btnRunModule.Visible = true;

				this.lblServerUsed.Visible = this.cboActiveServer.Visible = false;
			}
		}

		/// <summary>
		/// Returns the form to its initial state. It disposes the server, clears the settings and
		/// grid, restores the load and create buttons, and empties the log.
		/// </summary>
		private void btnReconfiguration_Click(object sender, System.EventArgs e)
		{
			if (m_Server != null )
				m_Server.Dispose();
			m_Server = null;

			m_ServerSettings = null;

			this.m_PropGrd.SelectedObject = null;

			this.btnLoadFileConfig.Visible =
				this.btnCreateFileConfig.Visible = true;

			this.btnRunModule.Visible =
				this.btnReconfiguration.Visible =
				this.lblServerUsed.Visible =
				this.cboActiveServer.Visible = false;

			this.m_PropGrd.Enabled = true;
			this.txtLog.Text = "";
            this.lblEncoderControledByValue.Visible = this.lblEncoderControledBy.Visible = false;

            // With state false the second argument is ignored and every test control is disabled.
            this.ChangeStateLeftButtons(false, true);
		}

		/// <summary>
		/// Creates the server from the selected settings and attaches the logger. It then
		/// configures the server and subscribes to its results. Only after both succeed does it
		/// lock the settings and move to the Test tab.
		/// </summary>
		private void btnRunModule_Click(object sender, System.EventArgs e)
		{
			// A null result is reported in the else branch and leaves the Settings tab unchanged.
			m_Server = InterfaceServerCardNET.CreateServer(this.m_pRoomKeyAccessLibrary, m_ServerSettings);

			if (m_Server != null)
			{
				ASTraces logger = new ASTraces();
				logger.VersionCreateur = "1.1.0";
				logger.Path = @"C:\Fendevan\logfiles\";
				logger.Prefixe = "KEY";
				logger.TypeLogFile = ASTraces.WORKFILE.TYPE_LOG;
				logger.OrigineFichier = "InterfServCard";
				logger.CreateurFichier = "InterfServCard";

				m_Server.Log = logger;

				//Initialisation de l'adresse IP, de son port, du mode asynchrone ou pas, du type d'encodage
				try
				{
					// An InvalidCastException here closes the whole form. Any other exception
					// disposes the server and stays on the Settings tab, so the user can edit and
					// retry.
					m_Server.ConfigParameters(m_ServerSettings.ServerConfig);
					// The handler is attached only when ConfigParameters did not throw.
					m_Server.OnAsyncDataReady += new AsyncDataReadyEvent(m_Server_OnAsyncDataReady);
				}
				catch (InvalidCastException ex)
				{
					MessageBox.Show(ex.Message + " Make sure you selected the correct Class Info!", "Invalid parameters", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Close();
					return;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Invalid parameters", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					m_Server.Dispose();
					m_Server = null;
					return;
				}

				// Locks the configuration while the server runs; Reconfiguration unlocks it.
				this.cboActiveServer.Enabled = false;
				this.btnRunModule.Visible = false;
				this.btnReconfiguration.Visible = true;
				this.m_PropGrd.Enabled = false;

				this.m_TabControl.SelectedIndex = 1;
				// A KeyServerModule controller enables the card buttons; any other value enables
				// the string buttons and the track box.
				ChangeStateLeftButtons(true, m_InterfaceServerCardCfg.EncoderIsControledBy == EncodingControler.KeyServerModule);
				// The explicit call below then narrows the enabled buttons to the read action of
				// the active family.
				this.radioButton2.Checked = true;
				radioButton_CheckedChanged(radioButton2, EventArgs.Empty);	// no change event when still checked from the previous run
			}
			else
			{
				MessageBox.Show(this, "Unable to create the server key", "Error");
			}
		}

		/// <summary>
		/// Dispatches on the runtime type of e.Item, and for strings and key info also on
		/// e.CallingMode. Exception is tested first, so a failure is never logged as an ordinary
		/// result. A null Item falls through to the last branch.
		/// </summary>
		private void m_Server_OnAsyncDataReady(object sender, EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("Exception: " + ((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				//Response from AsyncEncodeString, AsyncDuplicateString or GetVersion method
				switch (e.CallingMode)
				{
					// Example: a Write call returning "ABC" logs "Encode Track : ABC"; a string
					// with an unexpected CallingMode logs "Invalid response".
					case CallType.Write:
						//AsyncEncodeString
						AddLineToLog("Encode Track : " + e.Item.ToString());
						break;

					case CallType.Duplicate:
						//AsyncDuplicateString
						AddLineToLog("Encode Duplicate Track : " + e.Item.ToString());
						break;

					case CallType.GetVersion:
						//GetVersion
						AddLineToLog("Key server version : " + e.Item.ToString());
						break;

					default:
						AddLineToLog("Invalid response: " + e.Item.ToString());
						break;
				}
			}
			else if (e.Item is InfoClientKeyBase)
			{
				InfoClientKeyBase info;
				//Response from AsyncDecodeString
				if (e.CallingMode == CallType.Read)
				{
					// Only a Read call is expected to return key info; any other mode is logged as
					// an invalid read.
					info = (InfoClientKeyBase)e.Item;
					AddLineToLog("Response : InfoClientKeyBase");
					AddLineToLog("Room: " + info.Room);
					AddLineToLog("MainTrackISO: " + info.MainTrackISO);
					AddLineToLog("CardInfo: " + info.CardInfo);
				}
				else
				{
					AddLineToLog("Invalid response read: " + e.Item.ToString());
				}
			}
			else if (e.Item is StayOptions)
			{
				//Response from GetOptions
				StayOptions options = (StayOptions)e.Item;
				AddLineToLog("Response : StayOptions");

				// A null Labels array logs only the value line.
				if (options != null)
				{
					AddLineToLog("Value : " + options.Value);

					if (options.Labels != null)
					{
						foreach(string label in options.Labels)
							AddLineToLog("Label : " + label);
					}
				}
			}
			else if (e.Item is bool)
			{
				AddLineToLog("Response : Update successful");
			}
			else if (e.Item != null)
				AddLineToLog("Unknown result type : " + e.Item.ToString());
			else
				AddLineToLog("Null result type");
		}

		/// <summary>
		/// Swaps the settings being edited and the ones Run Module will use. It returns early
		/// before any configuration exists.
		/// </summary>
		private void cboActiveServer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_InterfaceServerCardCfg == null)
				return;

			m_PropGrd.SelectedObject = m_ServerSettings = (ServerSettings)cboActiveServer.SelectedItem;
		}

		private void btnClearLog_Click(object sender, System.EventArgs e)
		{
			this.txtLog.Text = "";
		}

		/// <summary>
		/// Shared by all three radio buttons. Each switch raises the event on both the old and the
		/// new button, so the Checked test acts only on the newly selected one.
		/// </summary>
		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton radio = ((RadioButton)sender);
			if (radio.Checked)
			{
				// The reservation grid is editable only for encode/write/duplicate, the actions
				// that send m_pInfoResa.
				m_PropVal.Enabled = radioButton1.Checked;
				this.btnUpdateNumberKeys.Enabled =
					this.lblNumberKeys.Enabled =
					this.txtNumberKeys.Enabled =
					this.lblTransactionId.Enabled =
					this.txtTansactionId.Enabled = radioButton4.Checked;

                // Example: with EncoderModule and radioButton2 checked, only Decode String and the
                // track box are enabled. With the other controller only Read Card Info is enabled,
                // and the string buttons stay as ChangeStateLeftButtons left them.
                if (m_InterfaceServerCardCfg.EncoderIsControledBy == EncodingControler.EncoderModule)
                {
                    this.btnAsyncEncodeString.Enabled = radioButton1.Checked;
                    this.btnAsyncDecodeString.Enabled = radioButton2.Checked;
                    this.btnAsyncDuplicateString.Enabled = radioButton1.Checked;
                    this.txtTrackValue.Enabled = lblTrackvalue.Enabled = this.radioButton2.Checked;
                }
                else
                {
                    this.btnWriteInfoOnCard.Enabled = radioButton1.Checked;
                    this.btnReadCardInfo.Enabled = radioButton2.Checked;
                    this.btnDuplicateCard.Enabled = radioButton1.Checked;
                }
			}
		}

		/// <summary>
		/// The Tag string must match a case label in CallMethod; an unmatched tag does nothing.
		/// </summary>
		private void btnLeftToolbar_Click(object sender, System.EventArgs e)
		{
			Button btn = (Button)sender;
			CallMethod((string)btn.Tag);
		}

		/// <summary>
		/// Disposes the server when the form closes; setting the field to null stops Dispose from
		/// releasing it a second time.
		/// </summary>
		private void FormTestKeyServerModule_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_Server != null)
				m_Server.Dispose();
			m_Server = null;
		}
		//**********************************************************************
		//** Appel des méthodes du serveur de clé selon la variable pNameMethod **
		private void CallMethod(string pNameMethod)
		{
			//On vérifie que l'objet du serveur de clé a bien été créé
			if (m_Server == null)
				return;

			// A name with no matching case is ignored without a message.
			switch (pNameMethod)
			{
				//AsyncEncodeString
				case "AsyncEncodeString":
					// Sends the reservation as currently edited in m_PropVal.
					m_Server.AsyncEncodeString(m_pInfoResa);
					break;

				case "AsyncDecodeString":
					m_Server.AsyncDecodeString(this.txtTrackValue.Text);
					break;

				case "DuplicateString":
					m_Server.AsyncDuplicateString(m_pInfoResa);
					break;

				case "GetVersion":
					m_Server.GetVersion();
					break;

				case "GetOptions":
					m_Server.GetOptions();
					break;

				case "UpdateNumberKeys":
					//Les messages on écho sont traités par la méthode d'écoute m_Server_OnAsyncDataReady

					byte numberKeys = 100;
					// byte.Parse rejects negative, non-numeric and over-255 text, and the empty
					// catch then leaves the value at 100. Example: "42" is sent, while "150" and
					// "abc" both reach the error message.
					try
					{
						numberKeys = byte.Parse(txtNumberKeys.Text);
					}
					catch {}

					if (numberKeys < 100)
						m_Server.UpdateNumberKeys(this.txtTansactionId.Text.Trim(), numberKeys);
					else
					{
						MessageBox.Show("The number of keys must be a number between 0 and 99.");
						txtNumberKeys.Focus();
						txtNumberKeys.SelectAll();
					}
					break;

				case "ReadCardInfo":
					m_Server.ReadCardInfo(false);
					break;

				case "WriteInfoOnCard":
					m_Server.WriteInfoOnCard(new WriteCardParameters(false), m_pInfoResa);
					break;

				case "DuplicateCard":
					m_Server.DuplicateCard(new DuplicateCardParameters(false), m_pInfoResa);
					break;
			}
		}

		/// <summary>
		/// With state false, every test control is disabled. With state true, the common controls
		/// and one action family are enabled, and the other family keeps its current state.
		/// </summary>
		private void ChangeStateLeftButtons(bool state, bool isRFIDEncoder)
		{
			this.lblLogValue.Enabled =
			this.btnClearLog.Enabled =
			this.groupBox2.Enabled =
			this.btnGetVersion.Enabled =
			this.btnGetOptions.Enabled =
			this.btnUpdateNumberKeys.Enabled =
			this.lblNumberKeys.Enabled =
			this.txtNumberKeys.Enabled =
			this.lblTransactionId.Enabled =
			this.txtTansactionId.Enabled =
			this.m_PropVal.Enabled = state;

			if (state)
            {
                if (isRFIDEncoder)
                {
                    this.btnDuplicateCard.Enabled = 
                        this.btnReadCardInfo.Enabled = 
                        this.btnWriteInfoOnCard.Enabled = state;
                }
                else
                {
                    this.btnAsyncDecodeString.Enabled =
                        this.btnAsyncEncodeString.Enabled =
                        this.btnAsyncDuplicateString.Enabled =
                        this.lblTrackvalue.Enabled =
                        this.txtTrackValue.Enabled = state;
                }
            }
			else
            {
				this.btnDuplicateCard.Enabled =
					this.btnReadCardInfo.Enabled =
					this.btnWriteInfoOnCard.Enabled =
					this.btnAsyncDecodeString.Enabled =
					this.btnAsyncEncodeString.Enabled =
					this.btnAsyncDuplicateString.Enabled =
					this.lblTrackvalue.Enabled =
					this.txtTrackValue.Enabled = false;
            }
		}

		//**********************************************************************
		//** Chargement des valeurs d'initialisation par defaut             **
		//** de la variable ref InfoResaBase                                **
		private void LoadDefaultValues()
		{
			// DateEnd is ten days from the moment the form is built, so the sample stay is always
			// current.
			m_pInfoResa.CustomFirstName			= "Sample";
			m_pInfoResa.CustomLastName			= "Customer";
			m_pInfoResa.DateEnd					= DateTime.Now.AddDays(10);
			m_pInfoResa.Options					= new StayOptions();
			m_pInfoResa.Options.Value			= "10100000";
			m_pInfoResa.Options.Labels			= new string[] {"Garage", "Salle de conférence", "Piscine"};
			// Two room ids, so encode and duplicate requests cover more than one room.
			m_pInfoResa.RoomIds					= new string[] {"110", "112"};
		}

		/// <summary>
		/// Matches AddLineToLog's signature so the method can re-invoke itself through
		/// Control.Invoke.
		/// </summary>
		private delegate void AddLineToLogCallback(string text);

		/// <summary>
		/// Result callbacks may arrive off the UI thread. In that case this call re-runs itself on
		/// the UI thread through Invoke and waits for it to finish.
		/// </summary>
		private void AddLineToLog(string txt)
		{
			if (txtLog.InvokeRequired)
			{
				AddLineToLogCallback d = new AddLineToLogCallback(AddLineToLog);
				this.Invoke(d, new object[]{txt});
			}
			else
			{
				// Each entry ends with CRLF, and the text keeps growing until Clear Log or
				// Reconfiguration empties it.
				txtLog.Text += txt + "\r\n";
			}
		}
	}
}
