/*
 * A Windows Forms test bench that drives a key server and card encoder through
 * InterfaceServerCardNET. The user first loads an XML configuration, picks the active server from
 * the combo box and presses Run Module, which creates m_Server, subscribes to its events and
 * enables the action buttons. Each action button carries a string Tag that CallMethod maps to a
 * call on m_Server. Results raised through the server events are written to the mini log or the
 * message label, marshalled onto the UI thread when needed. Reconfiguration, closing and Dispose
 * each release m_Server and set it back to null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fendevan.Common;
using Fendevan.RKCC.Kernel;

namespace Fendevan.RKCC.Test_RKCC
{
	public class TestKeyServerAndEncoder : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed to every server created by Run Module; the constructor substitutes a new library
		/// when the caller passes null.
		/// </summary>
		RoomKeyAccessLibrary m_pRoomKeyAccessLibrary = null;

		private System.Windows.Forms.TabControl m_TabControl;
		private System.Windows.Forms.TabPage tbpSettings;
		private System.Windows.Forms.TabPage tbpTest;
		private System.Windows.Forms.Label lblServerUsed;
		private System.Windows.Forms.ComboBox cboActiveServer;
		private System.Windows.Forms.Button btnReconfiguration;
		private System.Windows.Forms.Button btnRunModule;
		private System.Windows.Forms.Button btnLoadFileConfig;
		private System.Windows.Forms.Button btnClearLog;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.Label lblLogValue;
		private System.Windows.Forms.Button btnIsCardInside;
		private System.Windows.Forms.Button btnWriteCard;
		private System.Windows.Forms.Button btnReadCard;
		private System.Windows.Forms.Button btnBreakRead;
		private System.Windows.Forms.Button btnGetVersion;
		private System.Windows.Forms.Button btnClearEncoder;
		private System.Windows.Forms.Button btnBackwardEject;
		private System.Windows.Forms.Button btnForwardEjectTotal;
		private System.Windows.Forms.Button btnForwardEject;
		private System.Windows.Forms.Button btnLightOFF;
		private System.Windows.Forms.Button btnLightON;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblMessages;
		private System.Windows.Forms.Button btnDuplicateCard;
		private System.Windows.Forms.CheckBox chkAutoEject;
		private System.Windows.Forms.PropertyGrid m_PropGrd;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rbReadCard;
		private System.Windows.Forms.RadioButton rbWriteCard;
		private System.Windows.Forms.PropertyGrid m_PropVal;
		private System.Windows.Forms.Label lblEncoderControledByValue;
		private System.Windows.Forms.Label lblEncoderControledBy;
		private System.Windows.Forms.Label lblEncoderTypeValue;
		private System.Windows.Forms.Label lblEncoderType;
		private System.Windows.Forms.Button btnIsCardInsideOrOnExit;
		private System.Windows.Forms.Button btnEncoderVersion;

		/// <summary>
		/// Set by the XML load; a null result also hides the Run Module step.
		/// </summary>
		InterfaceServerCardCfg m_InterfaceServerCardCfg = null;
		/// <summary>
		/// Null until Run Module succeeds; the action buttons are enabled only while it is set, so
		/// CallMethod never runs against null through the UI.
		/// </summary>
		InterfaceServerCardNET m_Server = null;
		/// <summary>
		/// Edited live in m_PropVal and sent as-is to WriteCard and DuplicateCard.
		/// </summary>
		InfoEncodeKey m_pInfoResa = null;

		private System.ComponentModel.Container components = null;

		public TestKeyServerAndEncoder( RoomKeyAccessLibrary pRoomKeyAccessLibrary)
		{
			InitializeComponent();

			m_pInfoResa = new InfoEncodeKey();
			// The grid edits this very instance, so values typed in the Test tab are exactly what
			// a write or duplicate sends.
			m_PropVal.SelectedObject = m_pInfoResa;

			if (pRoomKeyAccessLibrary == null) m_pRoomKeyAccessLibrary =  new RoomKeyAccessLibrary();
			else m_pRoomKeyAccessLibrary =  pRoomKeyAccessLibrary;
		}

		/// <summary>
		/// Releases the server before the designer components; the null assignment keeps a later
		/// dispose call in this class from reaching the same object twice.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (m_Server!=null) m_Server.Dispose();
			m_Server = null;

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Every action button's Tag is the key CallMethod switches on, and all of them share
		/// btnLeftToolbar_Click, so a renamed Tag needs the matching case label. Run Module and
		/// Reconfiguration sit at the same spot and are shown alternately.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_TabControl = new System.Windows.Forms.TabControl();
			this.tbpSettings = new System.Windows.Forms.TabPage();
			this.lblEncoderControledByValue = new System.Windows.Forms.Label();
			this.lblEncoderTypeValue = new System.Windows.Forms.Label();
			this.cboActiveServer = new System.Windows.Forms.ComboBox();
			this.btnRunModule = new System.Windows.Forms.Button();
			this.m_PropGrd = new System.Windows.Forms.PropertyGrid();
			this.btnLoadFileConfig = new System.Windows.Forms.Button();
			this.lblEncoderControledBy = new System.Windows.Forms.Label();
			this.lblEncoderType = new System.Windows.Forms.Label();
			this.lblServerUsed = new System.Windows.Forms.Label();
			this.btnReconfiguration = new System.Windows.Forms.Button();
			this.tbpTest = new System.Windows.Forms.TabPage();
			this.chkAutoEject = new System.Windows.Forms.CheckBox();
			this.m_PropVal = new System.Windows.Forms.PropertyGrid();
			this.btnClearLog = new System.Windows.Forms.Button();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.lblLogValue = new System.Windows.Forms.Label();
			this.btnIsCardInside = new System.Windows.Forms.Button();
			this.btnWriteCard = new System.Windows.Forms.Button();
			this.btnReadCard = new System.Windows.Forms.Button();
			this.btnBreakRead = new System.Windows.Forms.Button();
			this.btnGetVersion = new System.Windows.Forms.Button();
			this.btnClearEncoder = new System.Windows.Forms.Button();
			this.btnBackwardEject = new System.Windows.Forms.Button();
			this.btnForwardEjectTotal = new System.Windows.Forms.Button();
			this.btnForwardEject = new System.Windows.Forms.Button();
			this.btnLightOFF = new System.Windows.Forms.Button();
			this.btnLightON = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblMessages = new System.Windows.Forms.Label();
			this.btnDuplicateCard = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.btnIsCardInsideOrOnExit = new System.Windows.Forms.Button();
			this.btnEncoderVersion = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.rbWriteCard = new System.Windows.Forms.RadioButton();
			this.rbReadCard = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_TabControl.SuspendLayout();
			this.tbpSettings.SuspendLayout();
			this.tbpTest.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_TabControl
			// 
			this.m_TabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.tbpSettings,
																					   this.tbpTest});
			this.m_TabControl.Location = new System.Drawing.Point(252, 94);
			this.m_TabControl.Name = "m_TabControl";
			this.m_TabControl.SelectedIndex = 0;
			this.m_TabControl.Size = new System.Drawing.Size(504, 394);
			this.m_TabControl.TabIndex = 9;
			// 
			// tbpSettings
			// 
			this.tbpSettings.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.lblEncoderControledByValue,
																					  this.lblEncoderTypeValue,
																					  this.cboActiveServer,
																					  this.btnRunModule,
																					  this.m_PropGrd,
																					  this.btnLoadFileConfig,
																					  this.lblEncoderControledBy,
																					  this.lblEncoderType,
																					  this.lblServerUsed,
																					  this.btnReconfiguration});
			this.tbpSettings.Location = new System.Drawing.Point(4, 22);
			this.tbpSettings.Name = "tbpSettings";
			this.tbpSettings.Size = new System.Drawing.Size(496, 368);
			this.tbpSettings.TabIndex = 0;
			this.tbpSettings.Text = "Settings";
			// 
			// lblEncoderControledByValue
			// 
			this.lblEncoderControledByValue.Location = new System.Drawing.Point(118, 21);
			this.lblEncoderControledByValue.Name = "lblEncoderControledByValue";
			this.lblEncoderControledByValue.Size = new System.Drawing.Size(210, 13);
			this.lblEncoderControledByValue.TabIndex = 16;
			this.lblEncoderControledByValue.Text = "-";
			this.lblEncoderControledByValue.Visible = false;
			// 
			// lblEncoderTypeValue
			// 
			this.lblEncoderTypeValue.Location = new System.Drawing.Point(118, 8);
			this.lblEncoderTypeValue.Name = "lblEncoderTypeValue";
			this.lblEncoderTypeValue.Size = new System.Drawing.Size(210, 13);
			this.lblEncoderTypeValue.TabIndex = 14;
			this.lblEncoderTypeValue.Text = "-";
			this.lblEncoderTypeValue.Visible = false;
			// 
			// cboActiveServer
			// 
			this.cboActiveServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboActiveServer.Location = new System.Drawing.Point(118, 34);
			this.cboActiveServer.Name = "cboActiveServer";
			this.cboActiveServer.Size = new System.Drawing.Size(224, 21);
			this.cboActiveServer.TabIndex = 9;
			this.cboActiveServer.Visible = false;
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
			this.m_PropGrd.Location = new System.Drawing.Point(0, 61);
			this.m_PropGrd.Name = "m_PropGrd";
			this.m_PropGrd.Size = new System.Drawing.Size(496, 307);
			this.m_PropGrd.TabIndex = 3;
			this.m_PropGrd.ToolbarVisible = false;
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
			// lblEncoderControledBy
			// 
			this.lblEncoderControledBy.Location = new System.Drawing.Point(5, 21);
			this.lblEncoderControledBy.Name = "lblEncoderControledBy";
			this.lblEncoderControledBy.Size = new System.Drawing.Size(114, 13);
			this.lblEncoderControledBy.TabIndex = 15;
			this.lblEncoderControledBy.Text = "Encoder controled by:";
			this.lblEncoderControledBy.Visible = false;
			// 
			// lblEncoderType
			// 
			this.lblEncoderType.Location = new System.Drawing.Point(5, 8);
			this.lblEncoderType.Name = "lblEncoderType";
			this.lblEncoderType.Size = new System.Drawing.Size(114, 13);
			this.lblEncoderType.TabIndex = 13;
			this.lblEncoderType.Text = "Encoder type:";
			this.lblEncoderType.Visible = false;
			// 
			// lblServerUsed
			// 
			this.lblServerUsed.Location = new System.Drawing.Point(5, 34);
			this.lblServerUsed.Name = "lblServerUsed";
			this.lblServerUsed.Size = new System.Drawing.Size(120, 16);
			this.lblServerUsed.TabIndex = 10;
			this.lblServerUsed.Text = "Server used";
			this.lblServerUsed.Visible = false;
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
			// tbpTest
			// 
			this.tbpTest.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.chkAutoEject,
																				  this.m_PropVal,
																				  this.btnClearLog,
																				  this.txtLog,
																				  this.lblLogValue});
			this.tbpTest.Location = new System.Drawing.Point(4, 22);
			this.tbpTest.Name = "tbpTest";
			this.tbpTest.Size = new System.Drawing.Size(496, 368);
			this.tbpTest.TabIndex = 1;
			this.tbpTest.Text = "Test";
			this.tbpTest.Visible = false;
			// 
			// chkAutoEject
			// 
			this.chkAutoEject.Checked = true;
			this.chkAutoEject.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkAutoEject.Enabled = false;
			this.chkAutoEject.Location = new System.Drawing.Point(8, 8);
			this.chkAutoEject.Name = "chkAutoEject";
			this.chkAutoEject.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.chkAutoEject.Size = new System.Drawing.Size(88, 16);
			this.chkAutoEject.TabIndex = 28;
			this.chkAutoEject.Text = "AutoEject";
			this.chkAutoEject.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkAutoEject.CheckedChanged += new System.EventHandler(this.chkAutoEject_CheckedChanged);
			// 
			// m_PropVal
			// 
			this.m_PropVal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.m_PropVal.Enabled = false;
			this.m_PropVal.HelpVisible = false;
			this.m_PropVal.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_PropVal.Location = new System.Drawing.Point(136, 3);
			this.m_PropVal.Name = "m_PropVal";
			this.m_PropVal.Size = new System.Drawing.Size(357, 178);
			this.m_PropVal.TabIndex = 26;
			this.m_PropVal.ToolbarVisible = false;
			// 
			// btnClearLog
			// 
			this.btnClearLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnClearLog.Enabled = false;
			this.btnClearLog.Location = new System.Drawing.Point(413, 187);
			this.btnClearLog.Name = "btnClearLog";
			this.btnClearLog.Size = new System.Drawing.Size(80, 24);
			this.btnClearLog.TabIndex = 24;
			this.btnClearLog.Text = "Clear Log";
			this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
			// 
			// txtLog
			// 
			this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtLog.Location = new System.Drawing.Point(0, 217);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(496, 151);
			this.txtLog.TabIndex = 1;
			// 
			// lblLogValue
			// 
			this.lblLogValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblLogValue.Enabled = false;
			this.lblLogValue.Location = new System.Drawing.Point(5, 193);
			this.lblLogValue.Name = "lblLogValue";
			this.lblLogValue.Size = new System.Drawing.Size(48, 16);
			this.lblLogValue.TabIndex = 23;
			this.lblLogValue.Text = "Mini Log";
			// 
			// btnIsCardInside
			// 
			this.btnIsCardInside.Enabled = false;
			this.btnIsCardInside.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnIsCardInside.Location = new System.Drawing.Point(128, 22);
			this.btnIsCardInside.Name = "btnIsCardInside";
			this.btnIsCardInside.Size = new System.Drawing.Size(104, 32);
			this.btnIsCardInside.TabIndex = 128;
			this.btnIsCardInside.Tag = "IsCardInside";
			this.btnIsCardInside.Text = "Is Card Inside";
			this.btnIsCardInside.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnWriteCard
			// 
			this.btnWriteCard.Enabled = false;
			this.btnWriteCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnWriteCard.Location = new System.Drawing.Point(128, 22);
			this.btnWriteCard.Name = "btnWriteCard";
			this.btnWriteCard.Size = new System.Drawing.Size(104, 32);
			this.btnWriteCard.TabIndex = 127;
			this.btnWriteCard.Tag = "WriteCard";
			this.btnWriteCard.Text = "Write Card";
			this.btnWriteCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnReadCard
			// 
			this.btnReadCard.Enabled = false;
			this.btnReadCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnReadCard.Location = new System.Drawing.Point(6, 60);
			this.btnReadCard.Name = "btnReadCard";
			this.btnReadCard.Size = new System.Drawing.Size(104, 32);
			this.btnReadCard.TabIndex = 126;
			this.btnReadCard.Tag = "ReadCard";
			this.btnReadCard.Text = "Read Card";
			this.btnReadCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnBreakRead
			// 
			this.btnBreakRead.Enabled = false;
			this.btnBreakRead.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnBreakRead.Location = new System.Drawing.Point(6, 174);
			this.btnBreakRead.Name = "btnBreakRead";
			this.btnBreakRead.Size = new System.Drawing.Size(104, 32);
			this.btnBreakRead.TabIndex = 125;
			this.btnBreakRead.Tag = "BreakRead";
			this.btnBreakRead.Text = "Break Read";
			this.btnBreakRead.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnGetVersion
			// 
			this.btnGetVersion.Enabled = false;
			this.btnGetVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnGetVersion.Location = new System.Drawing.Point(6, 22);
			this.btnGetVersion.Name = "btnGetVersion";
			this.btnGetVersion.Size = new System.Drawing.Size(104, 32);
			this.btnGetVersion.TabIndex = 124;
			this.btnGetVersion.Tag = "GetVersion";
			this.btnGetVersion.Text = "Get Server Version";
			this.btnGetVersion.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnClearEncoder
			// 
			this.btnClearEncoder.Enabled = false;
			this.btnClearEncoder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnClearEncoder.Location = new System.Drawing.Point(6, 60);
			this.btnClearEncoder.Name = "btnClearEncoder";
			this.btnClearEncoder.Size = new System.Drawing.Size(104, 32);
			this.btnClearEncoder.TabIndex = 123;
			this.btnClearEncoder.Tag = "CleanEncoder";
			this.btnClearEncoder.Text = "Clear Encoder";
			this.btnClearEncoder.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnBackwardEject
			// 
			this.btnBackwardEject.Enabled = false;
			this.btnBackwardEject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnBackwardEject.Location = new System.Drawing.Point(127, 174);
			this.btnBackwardEject.Name = "btnBackwardEject";
			this.btnBackwardEject.Size = new System.Drawing.Size(104, 32);
			this.btnBackwardEject.TabIndex = 122;
			this.btnBackwardEject.Tag = "BackwardEject";
			this.btnBackwardEject.Text = "Backward Eject";
			this.btnBackwardEject.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnForwardEjectTotal
			// 
			this.btnForwardEjectTotal.Enabled = false;
			this.btnForwardEjectTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnForwardEjectTotal.Location = new System.Drawing.Point(127, 136);
			this.btnForwardEjectTotal.Name = "btnForwardEjectTotal";
			this.btnForwardEjectTotal.Size = new System.Drawing.Size(104, 32);
			this.btnForwardEjectTotal.TabIndex = 121;
			this.btnForwardEjectTotal.Tag = "ForwardEjectTotal";
			this.btnForwardEjectTotal.Text = "Forward Eject Total";
			this.btnForwardEjectTotal.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnForwardEject
			// 
			this.btnForwardEject.Enabled = false;
			this.btnForwardEject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnForwardEject.Location = new System.Drawing.Point(127, 98);
			this.btnForwardEject.Name = "btnForwardEject";
			this.btnForwardEject.Size = new System.Drawing.Size(104, 32);
			this.btnForwardEject.TabIndex = 120;
			this.btnForwardEject.Tag = "ForwardEject";
			this.btnForwardEject.Text = "Forward Eject";
			this.btnForwardEject.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnLightOFF
			// 
			this.btnLightOFF.Enabled = false;
			this.btnLightOFF.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnLightOFF.Location = new System.Drawing.Point(6, 136);
			this.btnLightOFF.Name = "btnLightOFF";
			this.btnLightOFF.Size = new System.Drawing.Size(104, 32);
			this.btnLightOFF.TabIndex = 119;
			this.btnLightOFF.Tag = "LightOFF";
			this.btnLightOFF.Text = "Light OFF";
			this.btnLightOFF.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnLightON
			// 
			this.btnLightON.Enabled = false;
			this.btnLightON.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnLightON.Location = new System.Drawing.Point(6, 98);
			this.btnLightON.Name = "btnLightON";
			this.btnLightON.Size = new System.Drawing.Size(104, 32);
			this.btnLightON.TabIndex = 118;
			this.btnLightON.Tag = "LightON";
			this.btnLightON.Text = "Light ON";
			this.btnLightON.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lblMessages});
			this.groupBox1.Location = new System.Drawing.Point(8, 7);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(748, 80);
			this.groupBox1.TabIndex = 129;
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
			// btnDuplicateCard
			// 
			this.btnDuplicateCard.Enabled = false;
			this.btnDuplicateCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnDuplicateCard.Location = new System.Drawing.Point(128, 60);
			this.btnDuplicateCard.Name = "btnDuplicateCard";
			this.btnDuplicateCard.Size = new System.Drawing.Size(104, 32);
			this.btnDuplicateCard.TabIndex = 130;
			this.btnDuplicateCard.Tag = "DuplicateCard";
			this.btnDuplicateCard.Text = "Duplicate Card";
			this.btnDuplicateCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.btnIsCardInsideOrOnExit,
																					this.btnEncoderVersion,																				
																					this.btnIsCardInside,
																					this.btnLightON,
																					this.btnLightOFF,
																					this.btnForwardEject,
																					this.btnForwardEjectTotal,
																					this.btnBackwardEject,
																					this.btnBreakRead,
																					this.btnClearEncoder});
			this.groupBox4.Location = new System.Drawing.Point(8, 173);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(238, 210);
			this.groupBox4.TabIndex = 131;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Encoder actions";
			// 
			// btnIsCardInsideOrOnExit
			// 
			this.btnIsCardInsideOrOnExit.Enabled = false;
			this.btnIsCardInsideOrOnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnIsCardInsideOrOnExit.Location = new System.Drawing.Point(128, 60);
			this.btnIsCardInsideOrOnExit.Name = "btnIsCardInsideOrOnExit";
			this.btnIsCardInsideOrOnExit.Size = new System.Drawing.Size(104, 32);
			this.btnIsCardInsideOrOnExit.TabIndex = 130;
			this.btnIsCardInsideOrOnExit.Tag = "IsCardInsideOrOnExit";
			this.btnIsCardInsideOrOnExit.Text = "Is Card Inside Or On Exit";
			this.btnIsCardInsideOrOnExit.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// btnEncoderVersion
			// 
			this.btnEncoderVersion.Enabled = false;
			this.btnEncoderVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnEncoderVersion.Location = new System.Drawing.Point(6, 22);
			this.btnEncoderVersion.Name = "btnEncoderVersion";
			this.btnEncoderVersion.Size = new System.Drawing.Size(104, 32);
			this.btnEncoderVersion.TabIndex = 129;
			this.btnEncoderVersion.Tag = "EncoderVersion";
			this.btnEncoderVersion.Text = "Get Encoder Version";
			this.btnEncoderVersion.Click += new System.EventHandler(this.btnLeftToolbar_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.btnWriteCard,
																					this.btnGetVersion,
																					this.btnDuplicateCard,
																					this.btnReadCard});
			this.groupBox5.Location = new System.Drawing.Point(8, 389);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(238, 99);
			this.groupBox5.TabIndex = 132;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Key server actions";
			// 
			// rbWriteCard
			// 
			this.rbWriteCard.Location = new System.Drawing.Point(24, 40);
			this.rbWriteCard.Name = "rbWriteCard";
			this.rbWriteCard.Size = new System.Drawing.Size(203, 24);
			this.rbWriteCard.TabIndex = 0;
			this.rbWriteCard.Text = "Write / Duplicate Card";
			this.rbWriteCard.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbReadCard
			// 
			this.rbReadCard.Location = new System.Drawing.Point(24, 12);
			this.rbReadCard.Name = "rbReadCard";
			this.rbReadCard.Size = new System.Drawing.Size(203, 24);
			this.rbReadCard.TabIndex = 1;
			this.rbReadCard.Text = "Read Card";
			this.rbReadCard.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.rbReadCard,
																					this.rbWriteCard});
			this.groupBox2.Enabled = false;
			this.groupBox2.Location = new System.Drawing.Point(8, 94);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(238, 73);
			this.groupBox2.TabIndex = 27;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Action Type";
			// 
			// TestKeyServerAndEncoder
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(764, 493);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox5,
																		  this.groupBox4,
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.m_TabControl});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MinimumSize = new System.Drawing.Size(638, 518);
			this.Name = "TestKeyServerAndEncoder";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Test Key Server & Encoder";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormTestServerCardModule_Closing);
			this.m_TabControl.ResumeLayout(false);
			this.tbpSettings.ResumeLayout(false);
			this.tbpTest.ResumeLayout(false);
			this.tbpTest.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnLoadFileConfig_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			dlgOpenFile.Title = "Open Server File Config" ;
			dlgOpenFile.Filter  = "XML files (*.xml)|*.xml|All files (*.*)|*.*" ;
			dlgOpenFile.FilterIndex = 1 ;
			dlgOpenFile.FileName = "RKCC*.xml" ;
			dlgOpenFile.RestoreDirectory = true;
			if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				string sFileName = dlgOpenFile.FileName ;
				ErrorHolder pError = new ErrorHolder();
				// A null result is treated as failure, and pError.ErrorMessage is then shown to
				// the user.
				m_InterfaceServerCardCfg = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), sFileName, ref pError) ;
				if (m_InterfaceServerCardCfg!=null)
				{
					// Set on the type itself, before Run Module constructs any server.
					InterfaceServerCardNET.PathFileNameConfig = sFileName;
					cboActiveServer.Enabled = true;
					cboActiveServer.DisplayMember = "ServerType";
					cboActiveServer.Items.Clear();
					// The keys settings always take index 0; btnRunModule_Click compares the
					// selection by reference against KeysSettings to choose which constructor to
					// call.
					cboActiveServer.Items.Add(m_InterfaceServerCardCfg.KeysSettings);
					if (m_InterfaceServerCardCfg.LoyaltyCardSettings!=null && m_InterfaceServerCardCfg.LoyaltyCardSettings.Length>0)
					{
						// Loyalty entries follow the keys entry; DisplayMember makes the combo
						// show each entry's ServerType.
						foreach(ServerSettingsLoyalty item in m_InterfaceServerCardCfg.LoyaltyCardSettings)
							cboActiveServer.Items.Add(item);                  
					}    
					cboActiveServer.SelectedIndex=0;

					m_PropGrd.SelectedObject = m_InterfaceServerCardCfg;

					lblEncoderTypeValue.Text = m_InterfaceServerCardCfg.EncoderType.ToString();
					lblEncoderControledByValue.Text = m_InterfaceServerCardCfg.EncoderIsControledBy.ToString();

					lblEncoderControledBy.Visible = lblEncoderType.Visible = lblEncoderTypeValue.Visible = lblEncoderControledByValue.Visible = true;
				}
				else MessageBox.Show("Error : " + pError.ErrorMessage, "Invalid File Content!",MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			dlgOpenFile.Dispose();

			// Outside the OK branch on purpose: a cancelled dialog keeps any earlier config
			// (Reconfiguration does not clear it), so the Run Module step still appears, while a
			// failed load leaves the field null and keeps the Load button visible.
			if (m_InterfaceServerCardCfg!=null)
			{
				btnLoadFileConfig.Visible = false; 
				btnRunModule.Visible = true;
				lblServerUsed.Visible = true;
				cboActiveServer.Visible = true;
			}
		}

		private void btnRunModule_Click(object sender, System.EventArgs e)
		{
			Logs pLog = new Logs();
			// Logs go to this fixed folder whichever server is chosen.
			pLog.LogFolder = "C:\\Fendevan\\logfiles\\";
			try
			{
				// For a loyalty entry, the selected item is cast to ServerSettings to obtain its
				// ExternalName.
				if (cboActiveServer.SelectedItem == m_InterfaceServerCardCfg.KeysSettings) m_Server = new InterfaceServerCardNET(m_pRoomKeyAccessLibrary, pLog );
				else m_Server = new InterfaceServerCardNET(m_pRoomKeyAccessLibrary, pLog ,((ServerSettings)cboActiveServer.SelectedItem).ExternalName );
			}
			catch (System.InvalidCastException ex)
			{
				// A cast failure closes the whole form, whereas any other exception just returns
				// and leaves the settings tab usable.
				System.Windows.Forms.MessageBox.Show( ex.Message + " Make sure you selected the correct Class Info!", "Invalid parameters", MessageBoxButtons.OK, MessageBoxIcon.Error);
				this.Close();
				return;
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show( ex.Message, "Invalid parameters", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}     


			if (m_Server!=null)
			{
				cboActiveServer.Enabled = false;
				btnRunModule.Visible = false; 
				btnReconfiguration.Visible = true;
				m_PropGrd.Enabled = false;
				m_TabControl.SelectedIndex= 1;

				// Handlers are attached to each newly created server; Reconfiguration disposes the
				// previous one first.
				m_Server.CardIsOutEvent += new CardIsOut(m_Server_CardIsOutEvent);
				m_Server.EndReadEvent += new CardReadEnd(m_Server_EndReadEvent);
				m_Server.EndWriteEvent += new CardWriteEnd(m_Server_EndWriteEvent);
				m_Server.EndDuplicateEvent += new CardDuplicateEnd(m_Server_EndDuplicateEvent);
				m_Server.OnMessageOmron += new MessageOmronEvent(m_Server_OnMessageOmron);
				m_Server.EndGetVersionEvent += new GetVersionEnd(m_Server_EndGetVersionEvent);
				m_Server.EndEncoderVersionEvent += new EncoderVersionEnd(m_Server_EndEncoderVersionEvent);

				groupBox2.Enabled = true;
				// This enables Write and Duplicate as well, so the radio setup below has to run
				// afterwards to narrow the buttons to read mode.
				ChangeStateLeftButtons(true);
				rbReadCard.Checked = true;
				rb_CheckedChanged(rbReadCard, EventArgs.Empty);		// no change event when still checked from the previous run
			}
			else MessageBox.Show(this,"Unable to create the server key","Error");
		}

		/// <summary>
		/// Returns the form to the load step. m_InterfaceServerCardCfg is kept; only the server and
		/// the UI state are reset.
		/// </summary>
		private void btnReconfiguration_Click(object sender, System.EventArgs e)
		{
			if (m_Server!=null) m_Server.Dispose();
			m_Server=null;
			m_PropGrd.SelectedObject = null;
			btnLoadFileConfig.Visible = true;
			btnRunModule.Visible = false;
			btnReconfiguration.Visible = false;
			lblServerUsed.Visible = false;
			cboActiveServer.Visible = false;
			lblEncoderControledBy.Visible = lblEncoderControledByValue.Visible = lblEncoderType.Visible = lblEncoderTypeValue.Visible = false;
			m_PropGrd.Enabled = true;
			txtLog.Text ="";
			ChangeStateLeftButtons(false);
			groupBox2.Enabled = false;
			chkAutoEject.Enabled = false;
			m_PropVal.Enabled = false;
		}
		private void btnClearLog_Click(object sender, System.EventArgs e)
		{
			txtLog.Text="";
		}

		#region server events
		/// <summary>
		/// Each end-of-operation handler sorts e.Item into Exception, expected type, other non-null
		/// or null, and logs one line through AddLineToLog.
		/// </summary>
		private void m_Server_CardIsOutEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("CardIsOutEvent : Exception = "+((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				AddLineToLog("CardIsOutEvent : Result = "+e.Item.ToString() );
			}
			else if (e.Item!=null)
			{
				AddLineToLog("CardIsOutEvent : Unknown result type = "+e.Item.ToString() );            
			}
			else
			{
				AddLineToLog("CardIsOutEvent : Null result type");
			}
		}

		private void m_Server_EndReadEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("EndReadEvent : Exception = "+((Exception)e.Item).Message);                
			}
			else if (e.Item is InfoClientKeyBase)
			{
				InfoClientKeyBase pResaShort = (InfoClientKeyBase)e.Item;
				AddLineToLog("EndReadEvent : Result = InfoClientKeyBase" );
				AddLineToLog("Room = "+ pResaShort.Room);
				AddLineToLog("CardInfo = "+ pResaShort.CardInfo);
			}
			else if (e.Item!=null)
			{
				AddLineToLog("EndReadEvent : Unknown result type = "+e.Item.ToString() );                
			}
			else
			{
				AddLineToLog("EndReadEvent : Null result type");
			}
		}

		private void m_Server_EndWriteEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("EndWriteEvent: Exception = "+((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				AddLineToLog("EndWriteEvent: Result = "+e.Item.ToString() );
			}
			else if (e.Item!=null)
			{
				AddLineToLog("EndWriteEvent: Unknown result type = "+e.Item.ToString() );            
			}
			else
			{
				AddLineToLog("EndWriteEvent: Null result type");
			}
		}

		private void m_Server_EndDuplicateEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("EndDuplicateEvent: Exception = "+((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				AddLineToLog("EndDuplicateEvent: Result = "+e.Item.ToString() );
			}
			else if (e.Item!=null)
			{
				AddLineToLog("EndDuplicateEvent: Unknown result type = "+e.Item.ToString() );            
			}
			else
			{
				AddLineToLog("EndDuplicateEvent: Null result type");
			}
		}

		private void m_Server_OnMessageOmron(Kernel.EventArgsMessageOmron e)
		{
			// Sent to the customer message label, which replaces its text instead of appending.
			SetMessageText(e.Message);
		}

		private void m_Server_EndGetVersionEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("EndGetVersionEvent: Exception = "+((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				AddLineToLog("EndGetVersionEvent: Result = "+e.Item.ToString() );
			}
			else if (e.Item!=null)
			{
				AddLineToLog("EndGetVersionEvent: Unknown result type = "+e.Item.ToString() );            
			}
			else
			{
				AddLineToLog("EndGetVersionEvent: Null result type");
			}
		}

		private void m_Server_EndEncoderVersionEvent(Kernel.EventArgsDataReady e)
		{
			if (e.Item is Exception)
			{
				AddLineToLog("EndEncoderVersionEvent: Exception = "+((Exception)e.Item).Message);
			}
			else if (e.Item is string)
			{
				AddLineToLog("EndEncoderVersionEvent: Result = "+e.Item.ToString() );
			}
			else if (e.Item!=null)
			{
				AddLineToLog("EndEncoderVersionEvent: Unknown result type = "+e.Item.ToString() );            
			}
			else
			{
				AddLineToLog("EndEncoderVersionEvent: Null result type");
			}    
		}

		#endregion

		private void FormTestServerCardModule_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_Server!=null) m_Server.Dispose();
			m_Server = null;
		}

		/// <summary>
		/// Relies on every wired button having a string Tag; a button with no Tag passes null,
		/// which matches no case.
		/// </summary>
		private void btnLeftToolbar_Click(object sender, System.EventArgs e)
		{
			Button button = (Button) sender;
			CallMethod((string)button.Tag);
		}

		/// <summary>
		/// Both radio buttons share this handler, and switching modes fires it twice. Because it
		/// reads both Checked states each time, the final state is consistent: read mode enables
		/// only Read Card, and write mode enables the grid, Write and Duplicate.
		/// </summary>
		private void rb_CheckedChanged(object sender, System.EventArgs e)
		{
			btnReadCard.Enabled = rbReadCard.Checked;
			m_PropVal.Enabled = btnWriteCard.Enabled = btnDuplicateCard.Enabled = rbWriteCard.Checked;
		}

		/// <summary>
		/// The handler is attached after the designer sets Checked, so m_pInfoResa.AutoEject keeps
		/// its own default until the user toggles the box. Refresh makes the grid show the new
		/// value.
		/// </summary>
		private void chkAutoEject_CheckedChanged(object sender, System.EventArgs e)
		{
			m_pInfoResa.AutoEject = chkAutoEject.Checked;
			m_PropVal.Refresh();
		}

		/// <summary>
		/// Names with no matching case do nothing.
		/// </summary>
		private void CallMethod(string pNameMethod)
		{
			bool res = false;
        
			switch (pNameMethod)
			{
				#region Actions Omron
				case "LightON" :
					m_Server.Light = true;
					break;
				case "LightOFF" :
					m_Server.Light = false;
					break;
				case "IsCardInside" :
					// The card-presence properties are read directly and logged at once, unlike
					// read, write and version results, which arrive through the server events.
					AddLineToLog("IsCardInside=" + m_Server.IsCardInside.ToString());
					break;
				case "IsCardInsideOrOnExit" :
					AddLineToLog("IsCardInsideOrOnExit=" + m_Server.IsCardInsideOrOnExit.ToString());
					break;
				case "EncoderVersion" :
					res = m_Server.EncoderVersion;
					break;
				case "ForwardEjectTotal" :
					m_Server.ForwardEjectTotal();
					break;
				case "ForwardEject" :
					m_Server.ForwardEject();
					break;
				case "BackwardEject" :
					m_Server.BackEject();
					break;
				case "BreakRead" :
					m_Server.BreakReadCard();
					break;
				case "CleanEncoder" :
					m_Server.CleanEncoder();
					break;
				case "ReadCard" :
					// The read takes the checkbox state directly, not m_pInfoResa.AutoEject.
					m_Server.ReadCard(chkAutoEject.Checked);
					break;
				case "WriteCard" :
					m_Server.WriteCard(m_pInfoResa);
					break;
				case "DuplicateCard" :
					m_Server.DuplicateCard(m_pInfoResa);
					break;
				#endregion
				#region Actions KeyServer
				case "GetVersion" :
					m_Server.GetVersion(); 
					break;
				#endregion
			}						
		}

		/// <summary>
		/// Covers the action buttons, the AutoEject box and the log controls; the Action Type group
		/// and m_PropVal are switched separately by the callers.
		/// </summary>
		private void ChangeStateLeftButtons(bool state)
		{
			btnBackwardEject.Enabled = state;
			btnBreakRead.Enabled = state;
			btnClearEncoder.Enabled = state;
			btnForwardEject.Enabled = state;
			btnForwardEjectTotal.Enabled = state;
			btnGetVersion.Enabled = state;
			btnLightOFF.Enabled = state;
			btnLightON.Enabled = state;
			btnReadCard.Enabled = state;
			btnWriteCard.Enabled = state;
			btnIsCardInside.Enabled = state;
			btnDuplicateCard.Enabled = state;
			btnEncoderVersion.Enabled = state;
			btnIsCardInsideOrOnExit.Enabled = state;
			btnClearLog.Enabled = state;
			lblLogValue.Enabled = state;
			chkAutoEject.Enabled = state;
		}

		private delegate void AddLineToLogCallback(string text);

		/// <summary>
		/// When called from another thread, Invoke re-enters this method synchronously on the UI
		/// thread, where InvokeRequired is false, so the line is appended there. Each append
		/// rewrites the whole Text string.
		/// </summary>
		private void AddLineToLog(string txt)
		{
			if (txtLog.InvokeRequired) 
			{
				AddLineToLogCallback callback = new AddLineToLogCallback( AddLineToLog );
				this.Invoke(callback, new object[] { txt});
			}
			else 
			{
				txtLog.Text += txt + "\r\n";
			}
		}

		private delegate void SetMessageTextCallback(string text);

		/// <summary>
		/// Uses the same marshalling pattern as AddLineToLog, keyed on lblMessages.
		/// </summary>
		private void SetMessageText(string txt)
		{
			if (lblMessages.InvokeRequired) 
			{
				SetMessageTextCallback callback = new SetMessageTextCallback(SetMessageText);
				this.Invoke(callback, new object[] { txt});
			}
			else 
			{
				lblMessages.Text = txt;
			}

		}
	}
}
