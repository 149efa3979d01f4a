/*
 * A Windows Forms harness that loads a card-server configuration from XML, builds an encoder from
 * it, and drives the encoder's members by name through reflection. Load Config File deserializes
 * the configuration and shows its encoder settings in the property grid. Run Module then creates
 * the encoder, passes on the antenna settings, subscribes to its events and enables the buttons
 * that fit whoever controls the encoder. Each toolbar button's Tag names a BaseEncoder property or
 * method that CallMethod reads or invokes, and encoder events are marshaled to the UI thread
 * before they touch the log or message label. Reconfiguration disposes the encoder and returns the
 * form to its initial state, so loading must come before running.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Fendevan.Common;
using Fendevan.RKCE.Kernel;
using Fendevan.RKCC.Kernel;

namespace Fendevan.RKCC.Test_RKCC
{
	public partial class TestEncoderModule : System.Windows.Forms.Form
	{
		/// <summary>
		/// Encoder settings shown in the property grid and handed to CreateEncoder; null until a
		/// configuration is loaded or created, and reset by Reconfiguration.
		/// </summary>
		private Fendevan.RKCE.Kernel.ConfigBaseEncoder	m_EncoderCfg;
		/// <summary>
		/// The whole loaded configuration, read later by btnRunModule_Click, CallMethod and
		/// ChangeStateControlsOnTestTab for library names, antenna settings and the controlling
		/// side.
		/// </summary>
		private Fendevan.RKCC.Kernel.InterfaceServerCardCfg m_InterfaceServerCardCfg;
		/// <summary>
		/// The live encoder, owned by this form and disposed on Reconfiguration, on Closing and in
		/// Dispose; null whenever no module is running.
		/// </summary>
		private Fendevan.RKCE.Kernel.BaseEncoder	m_Encoder;
		private System.Windows.Forms.TabControl m_TabControl;
		private System.Windows.Forms.TabPage tbpSettings;
		private System.Windows.Forms.PropertyGrid m_PropGrd;
		private System.Windows.Forms.Button btnReconfiguration;
		private System.Windows.Forms.Button btnRunModule;
		private System.Windows.Forms.Button btnCreateFileConfig;
		private System.Windows.Forms.Button btnLoadFileConfig;
		private System.Windows.Forms.TabPage tbpTest;
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.CheckBox chkAutoEject;
		private System.Windows.Forms.Label lblCountWrite;
		private System.Windows.Forms.TextBox txtCountWrite;
		private System.Windows.Forms.ComboBox cboMainTrackCT;
		private System.Windows.Forms.TextBox txtMainTrackValue;
		private System.Windows.Forms.Label lblMainTrack;
		private System.Windows.Forms.Label lblMainTrackvalue;
		private System.Windows.Forms.Label lblFirstExtraTrackValue;
		private System.Windows.Forms.Label lblFirstExtraTrack;
		private System.Windows.Forms.ComboBox cboFirstExtraTrackCT;
		private System.Windows.Forms.TextBox txtFirstExtraTrackValue;
		private System.Windows.Forms.Label lblSecondExtraTrackValue;
		private System.Windows.Forms.Label lblSecondExtraTrack;
		private System.Windows.Forms.ComboBox cboSecondExtraTrackCT;
		private System.Windows.Forms.TextBox txtSecondExtraTrackValue;
		private System.Windows.Forms.Label lblLogValue;
		private System.Windows.Forms.Button btnClearLog;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblMessages;
		private System.Windows.Forms.Button btnLightON;
		private System.Windows.Forms.Button btnLightOFF;
		private System.Windows.Forms.Button btnForwardEject;
		private System.Windows.Forms.Button btnForwardEjectTotal;
		private System.Windows.Forms.Button btnBackwardEject;
		private System.Windows.Forms.Button btnClearEncoder;
		private System.Windows.Forms.Button btnGetVersion;
        private System.Windows.Forms.Button btnBreakRead;
        private System.Windows.Forms.Button btnReadCard;
        private System.Windows.Forms.Button btnWriteCard;
        private System.Windows.Forms.Button btnIsCardInside;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbWriteCard;
        private System.Windows.Forms.RadioButton rbReadCard;
        private System.Windows.Forms.Button btnDuplicateCard;
        private System.Windows.Forms.Label lblEncoderTypeValue;
        private System.Windows.Forms.Label lblEncoderType;
        private System.Windows.Forms.Label lblEncoderControledByValue;
        private System.Windows.Forms.Label lblEncoderControledBy;
        private System.Windows.Forms.Button btnStopUnstackEjectSequence;
        private System.Windows.Forms.Button btnStartUnstackEjectSequence;
        private System.Windows.Forms.Button btnSwallowCard;
        private System.Windows.Forms.Button btnUnstack;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Button btnIsCardInsideOrOnExit;
        /// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TestEncoderModule()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();

			m_EncoderCfg = null;

			// Fills the three track-type combos with the names of OmronCardType's public fields;
			// IsSpecialName skips runtime-reserved fields such as an enum's value__ member, so
			// only card-type names appear.
			Type pType =typeof(Fendevan.Common.OmronCardType);
			FieldInfo[] pTabInfo = pType.GetFields();
			foreach(FieldInfo TypeInfo in pTabInfo)
			{
				try
				{
					if (!TypeInfo.IsSpecialName)
					{
						cboMainTrackCT.Items.Add(TypeInfo.Name);
						cboFirstExtraTrackCT.Items.Add(TypeInfo.Name);
						cboSecondExtraTrackCT.Items.Add(TypeInfo.Name);
					}
				}
				catch{}			
			}

			// Setting index 0 needs at least one name in each list, otherwise
			// ArgumentOutOfRangeException is thrown during construction.
			cboMainTrackCT.SelectedIndex = 0;
			cboFirstExtraTrackCT.SelectedIndex = 0;
			cboSecondExtraTrackCT.SelectedIndex = 0;

			// Passing false here never reads m_InterfaceServerCardCfg, which is still null; the
			// test tab and all toolbar buttons stay disabled until a module runs.
			ChangeStateControlsOnTestTab(false);
			ChangeStateLeftButtons(false,false);
		}

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The encoder is released whatever the disposing flag; Closing may already have
			// disposed it and set it to null, which the null check covers.
			if (m_Encoder	!= null)	m_Encoder.Dispose();
			m_Encoder = null;

			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur Windows Form
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_TabControl = new System.Windows.Forms.TabControl();
            this.tbpSettings = new System.Windows.Forms.TabPage();
            this.btnLoadFileConfig = new System.Windows.Forms.Button();
            this.lblEncoderControledByValue = new System.Windows.Forms.Label();
            this.lblEncoderControledBy = new System.Windows.Forms.Label();
            this.lblEncoderTypeValue = new System.Windows.Forms.Label();
            this.lblEncoderType = new System.Windows.Forms.Label();
            this.btnRunModule = new System.Windows.Forms.Button();
            this.m_PropGrd = new System.Windows.Forms.PropertyGrid();
            this.btnReconfiguration = new System.Windows.Forms.Button();
            this.btnCreateFileConfig = new System.Windows.Forms.Button();
            this.tbpTest = new System.Windows.Forms.TabPage();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.cboSecondExtraTrackCT = new System.Windows.Forms.ComboBox();
            this.txtSecondExtraTrackValue = new System.Windows.Forms.TextBox();
            this.cboFirstExtraTrackCT = new System.Windows.Forms.ComboBox();
            this.txtFirstExtraTrackValue = new System.Windows.Forms.TextBox();
            this.cboMainTrackCT = new System.Windows.Forms.ComboBox();
            this.txtMainTrackValue = new System.Windows.Forms.TextBox();
            this.txtCountWrite = new System.Windows.Forms.TextBox();
            this.lblCountWrite = new System.Windows.Forms.Label();
            this.chkAutoEject = new System.Windows.Forms.CheckBox();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.lblLogValue = new System.Windows.Forms.Label();
            this.lblSecondExtraTrackValue = new System.Windows.Forms.Label();
            this.lblSecondExtraTrack = new System.Windows.Forms.Label();
            this.lblFirstExtraTrackValue = new System.Windows.Forms.Label();
            this.lblFirstExtraTrack = new System.Windows.Forms.Label();
            this.lblMainTrackvalue = new System.Windows.Forms.Label();
            this.lblMainTrack = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblMessages = new System.Windows.Forms.Label();
            this.btnLightON = new System.Windows.Forms.Button();
            this.btnLightOFF = new System.Windows.Forms.Button();
            this.btnForwardEject = new System.Windows.Forms.Button();
            this.btnForwardEjectTotal = new System.Windows.Forms.Button();
            this.btnBackwardEject = new System.Windows.Forms.Button();
            this.btnClearEncoder = new System.Windows.Forms.Button();
            this.btnGetVersion = new System.Windows.Forms.Button();
            this.btnBreakRead = new System.Windows.Forms.Button();
            this.btnReadCard = new System.Windows.Forms.Button();
            this.btnWriteCard = new System.Windows.Forms.Button();
            this.btnIsCardInside = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbWriteCard = new System.Windows.Forms.RadioButton();
            this.rbReadCard = new System.Windows.Forms.RadioButton();
            this.btnDuplicateCard = new System.Windows.Forms.Button();
            this.btnStopUnstackEjectSequence = new System.Windows.Forms.Button();
            this.btnStartUnstackEjectSequence = new System.Windows.Forms.Button();
            this.btnSwallowCard = new System.Windows.Forms.Button();
            this.btnUnstack = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnIsCardInsideOrOnExit = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.m_TabControl.SuspendLayout();
            this.tbpSettings.SuspendLayout();
            this.tbpTest.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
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
            this.m_TabControl.TabIndex = 5;
            // 
            // tbpSettings
            // 
            this.tbpSettings.Controls.Add(this.btnLoadFileConfig);
            this.tbpSettings.Controls.Add(this.lblEncoderControledByValue);
            this.tbpSettings.Controls.Add(this.lblEncoderControledBy);
            this.tbpSettings.Controls.Add(this.lblEncoderTypeValue);
            this.tbpSettings.Controls.Add(this.lblEncoderType);
            this.tbpSettings.Controls.Add(this.btnRunModule);
            this.tbpSettings.Controls.Add(this.m_PropGrd);
            this.tbpSettings.Controls.Add(this.btnReconfiguration);
            this.tbpSettings.Controls.Add(this.btnCreateFileConfig);
            this.tbpSettings.Location = new System.Drawing.Point(4, 22);
            this.tbpSettings.Name = "tbpSettings";
            this.tbpSettings.Size = new System.Drawing.Size(496, 368);
            this.tbpSettings.TabIndex = 0;
            this.tbpSettings.Text = "Settings";
            // 
            // btnLoadFileConfig
            // 
            this.btnLoadFileConfig.Location = new System.Drawing.Point(8, 8);
            this.btnLoadFileConfig.Name = "btnLoadFileConfig";
            this.btnLoadFileConfig.Size = new System.Drawing.Size(104, 40);
            this.btnLoadFileConfig.TabIndex = 5;
            this.btnLoadFileConfig.Text = "Load Config File";
            this.btnLoadFileConfig.Click += new System.EventHandler(this.btnLoadFileConfig_Click);
            // 
            // lblEncoderControledByValue
            // 
            this.lblEncoderControledByValue.Location = new System.Drawing.Point(118, 32);
            this.lblEncoderControledByValue.Name = "lblEncoderControledByValue";
            this.lblEncoderControledByValue.Size = new System.Drawing.Size(210, 13);
            this.lblEncoderControledByValue.TabIndex = 12;
            this.lblEncoderControledByValue.Text = "-";
            this.lblEncoderControledByValue.Visible = false;
            // 
            // lblEncoderControledBy
            // 
            this.lblEncoderControledBy.Location = new System.Drawing.Point(5, 32);
            this.lblEncoderControledBy.Name = "lblEncoderControledBy";
            this.lblEncoderControledBy.Size = new System.Drawing.Size(114, 13);
            this.lblEncoderControledBy.TabIndex = 11;
            this.lblEncoderControledBy.Text = "Encoder controled by:";
            this.lblEncoderControledBy.Visible = false;
            // 
            // lblEncoderTypeValue
            // 
            this.lblEncoderTypeValue.Location = new System.Drawing.Point(118, 19);
            this.lblEncoderTypeValue.Name = "lblEncoderTypeValue";
            this.lblEncoderTypeValue.Size = new System.Drawing.Size(210, 13);
            this.lblEncoderTypeValue.TabIndex = 10;
            this.lblEncoderTypeValue.Text = "-";
            this.lblEncoderTypeValue.Visible = false;
            // 
            // lblEncoderType
            // 
            this.lblEncoderType.Location = new System.Drawing.Point(5, 19);
            this.lblEncoderType.Name = "lblEncoderType";
            this.lblEncoderType.Size = new System.Drawing.Size(114, 13);
            this.lblEncoderType.TabIndex = 9;
            this.lblEncoderType.Text = "Encoder type:";
            this.lblEncoderType.Visible = false;
            // 
            // btnRunModule
            // 
            this.btnRunModule.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            this.m_PropGrd.ViewBackColor = System.Drawing.Color.White;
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
            // btnCreateFileConfig
            // 
            this.btnCreateFileConfig.Location = new System.Drawing.Point(8, 8);
            this.btnCreateFileConfig.Name = "btnCreateFileConfig";
            this.btnCreateFileConfig.Size = new System.Drawing.Size(104, 40);
            this.btnCreateFileConfig.TabIndex = 6;
            this.btnCreateFileConfig.Text = "Create Config File";
            this.btnCreateFileConfig.Visible = false;
            this.btnCreateFileConfig.Click += new System.EventHandler(this.btnCreateFileConfig_Click);
            // 
            // tbpTest
            // 
            this.tbpTest.Controls.Add(this.btnClearLog);
            this.tbpTest.Controls.Add(this.cboSecondExtraTrackCT);
            this.tbpTest.Controls.Add(this.txtSecondExtraTrackValue);
            this.tbpTest.Controls.Add(this.cboFirstExtraTrackCT);
            this.tbpTest.Controls.Add(this.txtFirstExtraTrackValue);
            this.tbpTest.Controls.Add(this.cboMainTrackCT);
            this.tbpTest.Controls.Add(this.txtMainTrackValue);
            this.tbpTest.Controls.Add(this.txtCountWrite);
            this.tbpTest.Controls.Add(this.lblCountWrite);
            this.tbpTest.Controls.Add(this.chkAutoEject);
            this.tbpTest.Controls.Add(this.txtLog);
            this.tbpTest.Controls.Add(this.lblLogValue);
            this.tbpTest.Controls.Add(this.lblSecondExtraTrackValue);
            this.tbpTest.Controls.Add(this.lblSecondExtraTrack);
            this.tbpTest.Controls.Add(this.lblFirstExtraTrackValue);
            this.tbpTest.Controls.Add(this.lblFirstExtraTrack);
            this.tbpTest.Controls.Add(this.lblMainTrackvalue);
            this.tbpTest.Controls.Add(this.lblMainTrack);
            this.tbpTest.Location = new System.Drawing.Point(4, 22);
            this.tbpTest.Name = "tbpTest";
            this.tbpTest.Size = new System.Drawing.Size(496, 368);
            this.tbpTest.TabIndex = 1;
            this.tbpTest.Text = "Test";
            // 
            // btnClearLog
            // 
            this.btnClearLog.Location = new System.Drawing.Point(416, 156);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(72, 24);
            this.btnClearLog.TabIndex = 24;
            this.btnClearLog.Text = "Clear Log";
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            // 
            // cboSecondExtraTrackCT
            // 
            this.cboSecondExtraTrackCT.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSecondExtraTrackCT.Location = new System.Drawing.Point(8, 128);
            this.cboSecondExtraTrackCT.Name = "cboSecondExtraTrackCT";
            this.cboSecondExtraTrackCT.Size = new System.Drawing.Size(104, 21);
            this.cboSecondExtraTrackCT.TabIndex = 20;
            // 
            // txtSecondExtraTrackValue
            // 
            this.txtSecondExtraTrackValue.Location = new System.Drawing.Point(120, 128);
            this.txtSecondExtraTrackValue.Name = "txtSecondExtraTrackValue";
            this.txtSecondExtraTrackValue.Size = new System.Drawing.Size(368, 20);
            this.txtSecondExtraTrackValue.TabIndex = 19;
            // 
            // cboFirstExtraTrackCT
            // 
            this.cboFirstExtraTrackCT.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFirstExtraTrackCT.Location = new System.Drawing.Point(8, 88);
            this.cboFirstExtraTrackCT.Name = "cboFirstExtraTrackCT";
            this.cboFirstExtraTrackCT.Size = new System.Drawing.Size(104, 21);
            this.cboFirstExtraTrackCT.TabIndex = 16;
            // 
            // txtFirstExtraTrackValue
            // 
            this.txtFirstExtraTrackValue.Location = new System.Drawing.Point(120, 88);
            this.txtFirstExtraTrackValue.Name = "txtFirstExtraTrackValue";
            this.txtFirstExtraTrackValue.Size = new System.Drawing.Size(368, 20);
            this.txtFirstExtraTrackValue.TabIndex = 15;
            // 
            // cboMainTrackCT
            // 
            this.cboMainTrackCT.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMainTrackCT.Location = new System.Drawing.Point(8, 48);
            this.cboMainTrackCT.Name = "cboMainTrackCT";
            this.cboMainTrackCT.Size = new System.Drawing.Size(104, 21);
            this.cboMainTrackCT.TabIndex = 12;
            // 
            // txtMainTrackValue
            // 
            this.txtMainTrackValue.Location = new System.Drawing.Point(120, 48);
            this.txtMainTrackValue.Name = "txtMainTrackValue";
            this.txtMainTrackValue.Size = new System.Drawing.Size(368, 20);
            this.txtMainTrackValue.TabIndex = 11;
            this.txtMainTrackValue.Text = "123456789012345678901234567890";
            // 
            // txtCountWrite
            // 
            this.txtCountWrite.Location = new System.Drawing.Point(456, 8);
            this.txtCountWrite.Name = "txtCountWrite";
            this.txtCountWrite.Size = new System.Drawing.Size(32, 20);
            this.txtCountWrite.TabIndex = 7;
            this.txtCountWrite.Text = "1";
            // 
            // lblCountWrite
            // 
            this.lblCountWrite.Location = new System.Drawing.Point(344, 8);
            this.lblCountWrite.Name = "lblCountWrite";
            this.lblCountWrite.Size = new System.Drawing.Size(104, 20);
            this.lblCountWrite.TabIndex = 6;
            this.lblCountWrite.Text = "Nb of keys to write :";
            this.lblCountWrite.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkAutoEject
            // 
            this.chkAutoEject.Checked = true;
            this.chkAutoEject.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoEject.Location = new System.Drawing.Point(8, 8);
            this.chkAutoEject.Name = "chkAutoEject";
            this.chkAutoEject.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkAutoEject.Size = new System.Drawing.Size(88, 16);
            this.chkAutoEject.TabIndex = 5;
            this.chkAutoEject.Text = "AutoEject";
            this.chkAutoEject.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtLog
            // 
            this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLog.Location = new System.Drawing.Point(0, 188);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(496, 174);
            this.txtLog.TabIndex = 1;
            // 
            // lblLogValue
            // 
            this.lblLogValue.Location = new System.Drawing.Point(8, 167);
            this.lblLogValue.Name = "lblLogValue";
            this.lblLogValue.Size = new System.Drawing.Size(48, 16);
            this.lblLogValue.TabIndex = 23;
            this.lblLogValue.Text = "Mini Log";
            // 
            // lblSecondExtraTrackValue
            // 
            this.lblSecondExtraTrackValue.Location = new System.Drawing.Point(120, 112);
            this.lblSecondExtraTrackValue.Name = "lblSecondExtraTrackValue";
            this.lblSecondExtraTrackValue.Size = new System.Drawing.Size(160, 16);
            this.lblSecondExtraTrackValue.TabIndex = 22;
            this.lblSecondExtraTrackValue.Text = "Second Extra Track Value";
            // 
            // lblSecondExtraTrack
            // 
            this.lblSecondExtraTrack.Location = new System.Drawing.Point(8, 112);
            this.lblSecondExtraTrack.Name = "lblSecondExtraTrack";
            this.lblSecondExtraTrack.Size = new System.Drawing.Size(104, 16);
            this.lblSecondExtraTrack.TabIndex = 21;
            this.lblSecondExtraTrack.Text = "Second Extra Track";
            // 
            // lblFirstExtraTrackValue
            // 
            this.lblFirstExtraTrackValue.Location = new System.Drawing.Point(120, 72);
            this.lblFirstExtraTrackValue.Name = "lblFirstExtraTrackValue";
            this.lblFirstExtraTrackValue.Size = new System.Drawing.Size(160, 16);
            this.lblFirstExtraTrackValue.TabIndex = 18;
            this.lblFirstExtraTrackValue.Text = "First Extra Track Value";
            // 
            // lblFirstExtraTrack
            // 
            this.lblFirstExtraTrack.Location = new System.Drawing.Point(8, 72);
            this.lblFirstExtraTrack.Name = "lblFirstExtraTrack";
            this.lblFirstExtraTrack.Size = new System.Drawing.Size(104, 16);
            this.lblFirstExtraTrack.TabIndex = 17;
            this.lblFirstExtraTrack.Text = "First Extra Track";
            // 
            // lblMainTrackvalue
            // 
            this.lblMainTrackvalue.Location = new System.Drawing.Point(120, 32);
            this.lblMainTrackvalue.Name = "lblMainTrackvalue";
            this.lblMainTrackvalue.Size = new System.Drawing.Size(160, 16);
            this.lblMainTrackvalue.TabIndex = 14;
            this.lblMainTrackvalue.Text = "Main Track Value";
            // 
            // lblMainTrack
            // 
            this.lblMainTrack.Location = new System.Drawing.Point(8, 32);
            this.lblMainTrack.Name = "lblMainTrack";
            this.lblMainTrack.Size = new System.Drawing.Size(104, 16);
            this.lblMainTrack.TabIndex = 13;
            this.lblMainTrack.Text = "MainTrack";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblMessages);
            this.groupBox1.Location = new System.Drawing.Point(176, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(580, 80);
            this.groupBox1.TabIndex = 50;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " Messages displayed for the customer ";
            // 
            // lblMessages
            // 
            this.lblMessages.BackColor = System.Drawing.Color.AliceBlue;
            this.lblMessages.Location = new System.Drawing.Point(8, 16);
            this.lblMessages.Name = "lblMessages";
            this.lblMessages.Size = new System.Drawing.Size(566, 56);
            this.lblMessages.TabIndex = 7;
            this.lblMessages.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnLightON
            // 
            this.btnLightON.Enabled = false;
            this.btnLightON.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLightON.Location = new System.Drawing.Point(6, 98);
            this.btnLightON.Name = "btnLightON";
            this.btnLightON.Size = new System.Drawing.Size(104, 32);
            this.btnLightON.TabIndex = 107;
            this.btnLightON.Tag = "LightON";
            this.btnLightON.Text = "Light ON";
            this.btnLightON.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnLightOFF
            // 
            this.btnLightOFF.Enabled = false;
            this.btnLightOFF.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLightOFF.Location = new System.Drawing.Point(6, 136);
            this.btnLightOFF.Name = "btnLightOFF";
            this.btnLightOFF.Size = new System.Drawing.Size(104, 32);
            this.btnLightOFF.TabIndex = 108;
            this.btnLightOFF.Tag = "LightOFF";
            this.btnLightOFF.Text = "Light OFF";
            this.btnLightOFF.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnForwardEject
            // 
            this.btnForwardEject.Enabled = false;
            this.btnForwardEject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnForwardEject.Location = new System.Drawing.Point(129, 98);
            this.btnForwardEject.Name = "btnForwardEject";
            this.btnForwardEject.Size = new System.Drawing.Size(104, 32);
            this.btnForwardEject.TabIndex = 109;
            this.btnForwardEject.Tag = "ForwardEject";
            this.btnForwardEject.Text = "Forward Eject";
            this.btnForwardEject.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnForwardEjectTotal
            // 
            this.btnForwardEjectTotal.Enabled = false;
            this.btnForwardEjectTotal.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnForwardEjectTotal.Location = new System.Drawing.Point(129, 136);
            this.btnForwardEjectTotal.Name = "btnForwardEjectTotal";
            this.btnForwardEjectTotal.Size = new System.Drawing.Size(104, 32);
            this.btnForwardEjectTotal.TabIndex = 110;
            this.btnForwardEjectTotal.Tag = "ForwardEjectTotal";
            this.btnForwardEjectTotal.Text = "Forward Eject Total";
            this.btnForwardEjectTotal.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnBackwardEject
            // 
            this.btnBackwardEject.Enabled = false;
            this.btnBackwardEject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBackwardEject.Location = new System.Drawing.Point(129, 174);
            this.btnBackwardEject.Name = "btnBackwardEject";
            this.btnBackwardEject.Size = new System.Drawing.Size(104, 32);
            this.btnBackwardEject.TabIndex = 111;
            this.btnBackwardEject.Tag = "BackwardEject";
            this.btnBackwardEject.Text = "Backward Eject";
            this.btnBackwardEject.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnClearEncoder
            // 
            this.btnClearEncoder.Enabled = false;
            this.btnClearEncoder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClearEncoder.Location = new System.Drawing.Point(6, 60);
            this.btnClearEncoder.Name = "btnClearEncoder";
            this.btnClearEncoder.Size = new System.Drawing.Size(104, 32);
            this.btnClearEncoder.TabIndex = 112;
            this.btnClearEncoder.Tag = "ClearEncoder";
            this.btnClearEncoder.Text = "Clear Encoder";
            this.btnClearEncoder.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnGetVersion
            // 
            this.btnGetVersion.Enabled = false;
            this.btnGetVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGetVersion.Location = new System.Drawing.Point(6, 22);
            this.btnGetVersion.Name = "btnGetVersion";
            this.btnGetVersion.Size = new System.Drawing.Size(104, 32);
            this.btnGetVersion.TabIndex = 113;
            this.btnGetVersion.Tag = "GetVersion";
            this.btnGetVersion.Text = "Get Version";
            this.btnGetVersion.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnBreakRead
            // 
            this.btnBreakRead.Enabled = false;
            this.btnBreakRead.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnBreakRead.Location = new System.Drawing.Point(6, 174);
            this.btnBreakRead.Name = "btnBreakRead";
            this.btnBreakRead.Size = new System.Drawing.Size(104, 32);
            this.btnBreakRead.TabIndex = 114;
            this.btnBreakRead.Tag = "BreakRead";
            this.btnBreakRead.Text = "Break Read";
            this.btnBreakRead.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnReadCard
            // 
            this.btnReadCard.Enabled = false;
            this.btnReadCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnReadCard.Location = new System.Drawing.Point(6, 22);
            this.btnReadCard.Name = "btnReadCard";
            this.btnReadCard.Size = new System.Drawing.Size(104, 32);
            this.btnReadCard.TabIndex = 115;
            this.btnReadCard.Tag = "ReadCard";
            this.btnReadCard.Text = "Read Card";
            this.btnReadCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnWriteCard
            // 
            this.btnWriteCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnWriteCard.Location = new System.Drawing.Point(6, 60);
            this.btnWriteCard.Name = "btnWriteCard";
            this.btnWriteCard.Size = new System.Drawing.Size(104, 32);
            this.btnWriteCard.TabIndex = 116;
            this.btnWriteCard.Tag = "WriteCard";
            this.btnWriteCard.Text = "Write Card";
            this.btnWriteCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnIsCardInside
            // 
            this.btnIsCardInside.Enabled = false;
            this.btnIsCardInside.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnIsCardInside.Location = new System.Drawing.Point(128, 22);
            this.btnIsCardInside.Name = "btnIsCardInside";
            this.btnIsCardInside.Size = new System.Drawing.Size(104, 32);
            this.btnIsCardInside.TabIndex = 117;
            this.btnIsCardInside.Tag = "IsCardInside";
            this.btnIsCardInside.Text = "Is Card Inside";
            this.btnIsCardInside.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbReadCard);
            this.groupBox2.Controls.Add(this.rbWriteCard);
            this.groupBox2.Enabled = false;
            this.groupBox2.Location = new System.Drawing.Point(8, 7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(162, 80);
            this.groupBox2.TabIndex = 118;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Action type";
            // 
            // rbWriteCard
            // 
            this.rbWriteCard.Location = new System.Drawing.Point(24, 48);
            this.rbWriteCard.Name = "rbWriteCard";
            this.rbWriteCard.Size = new System.Drawing.Size(135, 24);
            this.rbWriteCard.TabIndex = 1;
            this.rbWriteCard.Text = "Write / Duplicate Card";
            this.rbWriteCard.Click += new System.EventHandler(this.rbWriteCard_Click);
            // 
            // rbReadCard
            // 
            this.rbReadCard.Checked = true;
            this.rbReadCard.Location = new System.Drawing.Point(24, 16);
            this.rbReadCard.Name = "rbReadCard";
            this.rbReadCard.Size = new System.Drawing.Size(104, 24);
            this.rbReadCard.TabIndex = 0;
            this.rbReadCard.TabStop = true;
            this.rbReadCard.Text = "Read Card";
            this.rbReadCard.Click += new System.EventHandler(this.rbReadCard_Click);
            // 
            // btnDuplicateCard
            // 
            this.btnDuplicateCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDuplicateCard.Location = new System.Drawing.Point(6, 98);
            this.btnDuplicateCard.Name = "btnDuplicateCard";
            this.btnDuplicateCard.Size = new System.Drawing.Size(104, 32);
            this.btnDuplicateCard.TabIndex = 119;
            this.btnDuplicateCard.Tag = "DuplicateCard";
            this.btnDuplicateCard.Text = "Duplicate Card";
            this.btnDuplicateCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnStopUnstackEjectSequence
            // 
            this.btnStopUnstackEjectSequence.Enabled = false;
            this.btnStopUnstackEjectSequence.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStopUnstackEjectSequence.Location = new System.Drawing.Point(6, 136);
            this.btnStopUnstackEjectSequence.Name = "btnStopUnstackEjectSequence";
            this.btnStopUnstackEjectSequence.Size = new System.Drawing.Size(104, 32);
            this.btnStopUnstackEjectSequence.TabIndex = 123;
            this.btnStopUnstackEjectSequence.Tag = "StopUnstackEjectSequence";
            this.btnStopUnstackEjectSequence.Text = "Stop Unstack - Eject Sequence";
            this.btnStopUnstackEjectSequence.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnStartUnstackEjectSequence
            // 
            this.btnStartUnstackEjectSequence.Enabled = false;
            this.btnStartUnstackEjectSequence.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStartUnstackEjectSequence.Location = new System.Drawing.Point(6, 98);
            this.btnStartUnstackEjectSequence.Name = "btnStartUnstackEjectSequence";
            this.btnStartUnstackEjectSequence.Size = new System.Drawing.Size(104, 32);
            this.btnStartUnstackEjectSequence.TabIndex = 122;
            this.btnStartUnstackEjectSequence.Tag = "StartUnstackEjectSequence";
            this.btnStartUnstackEjectSequence.Text = "Start Unstack - Eject Sequence";
            this.btnStartUnstackEjectSequence.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnSwallowCard
            // 
            this.btnSwallowCard.Enabled = false;
            this.btnSwallowCard.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSwallowCard.Location = new System.Drawing.Point(6, 22);
            this.btnSwallowCard.Name = "btnSwallowCard";
            this.btnSwallowCard.Size = new System.Drawing.Size(104, 32);
            this.btnSwallowCard.TabIndex = 121;
            this.btnSwallowCard.Tag = "SwallowCard";
            this.btnSwallowCard.Text = "Swallow Card";
            this.btnSwallowCard.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // btnUnstack
            // 
            this.btnUnstack.Enabled = false;
            this.btnUnstack.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUnstack.Location = new System.Drawing.Point(6, 60);
            this.btnUnstack.Name = "btnUnstack";
            this.btnUnstack.Size = new System.Drawing.Size(104, 32);
            this.btnUnstack.TabIndex = 120;
            this.btnUnstack.Tag = "GetCardFromStacker";
            this.btnUnstack.Text = "Unstack";
            this.btnUnstack.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnBreakRead);
            this.groupBox3.Controls.Add(this.btnIsCardInsideOrOnExit);
            this.groupBox3.Controls.Add(this.btnGetVersion);
            this.groupBox3.Controls.Add(this.btnLightON);
            this.groupBox3.Controls.Add(this.btnLightOFF);
            this.groupBox3.Controls.Add(this.btnForwardEject);
            this.groupBox3.Controls.Add(this.btnForwardEjectTotal);
            this.groupBox3.Controls.Add(this.btnBackwardEject);
            this.groupBox3.Controls.Add(this.btnIsCardInside);
            this.groupBox3.Controls.Add(this.btnClearEncoder);
            this.groupBox3.Location = new System.Drawing.Point(8, 94);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(238, 210);
            this.groupBox3.TabIndex = 124;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Common actions";
            // 
            // btnIsCardInsideOrOnExit
            // 
            this.btnIsCardInsideOrOnExit.Enabled = false;
            this.btnIsCardInsideOrOnExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnIsCardInsideOrOnExit.Location = new System.Drawing.Point(128, 60);
            this.btnIsCardInsideOrOnExit.Name = "btnIsCardInsideOrOnExit";
            this.btnIsCardInsideOrOnExit.Size = new System.Drawing.Size(104, 32);
            this.btnIsCardInsideOrOnExit.TabIndex = 118;
            this.btnIsCardInsideOrOnExit.Tag = "IsCardInsideOrOnExit";
            this.btnIsCardInsideOrOnExit.Text = "Is Card Inside Or On Exit";
            this.btnIsCardInsideOrOnExit.Click += new System.EventHandler(this.btnLeftToolbar_Click);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btnReadCard);
            this.groupBox4.Controls.Add(this.btnWriteCard);
            this.groupBox4.Controls.Add(this.btnDuplicateCard);
            this.groupBox4.Location = new System.Drawing.Point(8, 310);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(117, 178);
            this.groupBox4.TabIndex = 125;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Non-RFID actions";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btnStopUnstackEjectSequence);
            this.groupBox5.Controls.Add(this.btnSwallowCard);
            this.groupBox5.Controls.Add(this.btnStartUnstackEjectSequence);
            this.groupBox5.Controls.Add(this.btnUnstack);
            this.groupBox5.Location = new System.Drawing.Point(131, 310);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(115, 178);
            this.groupBox5.TabIndex = 126;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "RFID actions";
            // 
            // TestEncoderModule
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(764, 493);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.m_TabControl);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "TestEncoderModule";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Test Encoder Module";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormTestEncoderModule_Closing);
            this.m_TabControl.ResumeLayout(false);
            this.tbpSettings.ResumeLayout(false);
            this.tbpTest.ResumeLayout(false);
            this.tbpTest.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Deserializes an InterfaceServerCardCfg from the chosen XML file; on success its encoder
		/// settings go to the grid, the type and controller labels are shown, and Load is swapped
		/// for Run Module.
		/// </summary>
		private void btnLoadFileConfig_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlgOpenFile = new OpenFileDialog();
			dlgOpenFile.Title = "Open Server File Config";
			dlgOpenFile.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
			dlgOpenFile.FilterIndex = 1;
			dlgOpenFile.FileName = "RKCC*.xml";
			dlgOpenFile.RestoreDirectory = true;
			if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				ErrorHolder pError = new ErrorHolder();
				// A null result is treated as failure, and the reason reported from pError is
				// shown in the else branch.
				m_InterfaceServerCardCfg = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), dlgOpenFile.FileName, ref pError);
				if (m_InterfaceServerCardCfg != null)
				{
					// This cast throws InvalidCastException if EncoderSettingsUsed is not a
					// ConfigBaseEncoder.
					m_EncoderCfg = (ConfigBaseEncoder)m_InterfaceServerCardCfg.EncoderSettingsUsed;
					m_PropGrd.SelectedObject = m_EncoderCfg;

					lblEncoderTypeValue.Text = m_InterfaceServerCardCfg.EncoderType.ToString();
					lblEncoderControledByValue.Text = m_InterfaceServerCardCfg.EncoderIsControledBy.ToString();
					lblEncoderControledBy.Visible = lblEncoderControledByValue.Visible = lblEncoderType.Visible = lblEncoderTypeValue.Visible = true;

					btnLoadFileConfig.Visible = false;
					btnRunModule.Visible = true;
				}
				else MessageBox.Show("Error : " + pError.ErrorMessage, "Invalid File Content!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Reached on both the OK and cancel paths, so the dialog is disposed either way.
			dlgOpenFile.Dispose();
		}

		/// <summary>
		/// Builds a fresh ConfigOmronKernel with a default trace path for editing in the grid; this
		/// path fills m_EncoderCfg only, not m_InterfaceServerCardCfg.
		/// </summary>
		private void btnCreateFileConfig_Click(object sender, System.EventArgs e)
		{
			m_EncoderCfg			= new Fendevan.RKCE.Kernel.ConfigOmronKernel();
			m_PropGrd.SelectedObject=m_EncoderCfg;
			if (m_EncoderCfg != null)
			{
				// valeurs par defaut
				m_EncoderCfg.PathTrace = @"C:\Fendevan\logfiles\";
				btnLoadFileConfig.Visible				= false;
				btnCreateFileConfig.Visible				= false;
				btnRunModule.Visible					= true;
			}
		}

		private void btnRunModule_Click(object sender, System.EventArgs e)
		{
			// Creates the encoder from the library named in the loaded configuration; a null
			// return is reported as a connection failure and leaves the form unchanged.
			m_Encoder		= Fendevan.RKCC.Kernel.InterfaceServerCardNET.CreateEncoder(m_InterfaceServerCardCfg.EncoderLibrary, m_EncoderCfg);
			if (m_Encoder != null)
			{
				//antenna settings, as InterfaceServerCardNET hands them on
				m_Encoder.AntennaIsControledBy	= m_InterfaceServerCardCfg.AntennaIsControledBy;
				m_Encoder.AntennaLibrary		= m_InterfaceServerCardCfg.AntennaLibrary;
				m_Encoder.AntennaSettingsUsed	= m_InterfaceServerCardCfg.AntennaSettingsUsed as Fendevan.RKCA.Kernel.ConfigBaseAntenna;
				// Called after all three antenna properties are assigned, so the antenna is built
				// from these values.
				m_Encoder.CreateAntenna();

				//instances des evenements
				m_Encoder.OnMessage				+= new Fendevan.RKCE.Kernel.MessageEvent(m_Encoder_OnMessage);
				// Result and card-position events may be raised off the UI thread; their handlers
				// go through AddLineToLog, which marshals to the UI thread.
				m_Encoder.OnResultData			+= new Fendevan.RKCE.Kernel.ResultDataEvent(m_Encoder_OnResultData);
			    m_Encoder.OnCardInPosition		+= new Fendevan.RKCE.Kernel.CardIsInPositionEvent(m_Encoder_OnCardInPosition);

				btnRunModule.Visible					= false;
				btnReconfiguration.Visible				= true;
				m_PropGrd.Enabled						= false;

				// With state true this reads m_InterfaceServerCardCfg, so it must come after a
				// configuration is loaded.
				ChangeStateControlsOnTestTab(true);
                m_TabControl.SelectedIndex              = 1;

				// True when the key server module controls the encoder, which enables the RFID
				// group; otherwise the action-type radios and the non-RFID buttons are enabled.
				ChangeStateLeftButtons(true, m_InterfaceServerCardCfg.EncoderIsControledBy == EncodingControler.KeyServerModule);

                // Simulates a Read Card click so the combos hold every card type and only Read is
                // enabled; the handler ignores its null arguments.
                if (m_InterfaceServerCardCfg.EncoderIsControledBy == EncodingControler.EncoderModule)
                    rbReadCard_Click(null, null);
			}
			else
				MessageBox.Show("Error while trying to connect to the encoder!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Tears down the running module: disables the test tab first (false never reads the
		/// configuration), disposes the encoder, clears both configurations and the log, and
		/// restores the Load button with blank labels.
		/// </summary>
		private void btnReconfiguration_Click(object sender, System.EventArgs e)
		{
			ChangeStateControlsOnTestTab(false);

			if (m_Encoder	!= null)	m_Encoder.Dispose();
			m_Encoder		= null;
			m_EncoderCfg			= null;
			m_PropGrd.SelectedObject=m_EncoderCfg;
			m_InterfaceServerCardCfg=null;

			btnLoadFileConfig.Visible				= true;
			btnRunModule.Visible					= btnReconfiguration.Visible = false;
			m_PropGrd.Enabled						= true;

            txtLog.Text = "";

			ChangeStateLeftButtons(false,false);

			lblEncoderTypeValue.Text				= "-";
			lblEncoderControledByValue.Text			= "-";
			lblEncoderControledBy.Visible			= lblEncoderControledByValue.Visible = lblEncoderType.Visible = lblEncoderTypeValue.Visible = false;

		}

		/// <summary>
		/// Customer messages replace the text in lblMessages through the thread-safe setter.
		/// </summary>
		private void m_Encoder_OnMessage(object sender, Fendevan.RKCE.Kernel.EventArgsMessage e)
		{
			SetMessageText(e.Message);
		}

		/// <summary>
		/// Logs a result according to its runtime type: an exception's message, a string as is, an
		/// array read as OmrResultInfoTrack[] with one line per track, anything else via ToString;
		/// e.g. a track with InfoTrack ctCardIso2 and Result OK logs "[ctCardIso2]OK".
		/// </summary>
		private void m_Encoder_OnResultData(object sender, Fendevan.RKCE.Kernel.EventArgsResultData e)
		{
			if (e.Content is Exception)
			{	
				AddLineToLog(((Exception)e.Content).Message);
			}
			else if (e.Content is string)
			{	
				AddLineToLog(e.Content.ToString());
			}
			else if(e.Content is System.Array)
			{
				foreach(OmrResultInfoTrack item in (OmrResultInfoTrack[]) e.Content)
					AddLineToLog("["+item.InfoTrack.ToString()+"]"+item.Result);
			}
			else
			{
					AddLineToLog(e.Content.ToString());
			}
			
		}

		private void m_Encoder_OnCardInPosition(System.EventArgs e)
		{
			AddLineToLog("Card is in position.");
		}

        private void btnClearLog_Click(object sender, System.EventArgs e)
        {
            txtLog.Text = "";
        }

		/// <summary>
		/// Every toolbar button shares this handler; its Tag, not its caption, names the member to
		/// call, so Unstack invokes GetCardFromStacker.
		/// </summary>
		private void btnLeftToolbar_Click(object sender, System.EventArgs e)
		{
			Button btn = (Button)sender;
			CallMethod((string)btn.Tag);
		}



        /// <summary>
        /// Read mode: every card type is offered on all three tracks with no selection, which
        /// GetValueFromString turns into ctNone, and only Read Card is enabled.
        /// </summary>
        private void rbReadCard_Click(object sender, System.EventArgs e)
        {
            cboMainTrackCT.Items.Clear(); cboMainTrackCT.Text = "";
            cboFirstExtraTrackCT.Items.Clear(); cboFirstExtraTrackCT.Text = "";
            cboSecondExtraTrackCT.Items.Clear(); cboSecondExtraTrackCT.Text = "";

            Type pType = typeof(Fendevan.Common.OmronCardType);
            FieldInfo[] pTabInfo = pType.GetFields();
            foreach (FieldInfo TypeInfo in pTabInfo)
            {
                try
                {
                    if (!TypeInfo.IsSpecialName)
                    {
                        cboMainTrackCT.Items.Add(TypeInfo.Name);
                        cboFirstExtraTrackCT.Items.Add(TypeInfo.Name);
                        cboSecondExtraTrackCT.Items.Add(TypeInfo.Name);
                    }
                }
                catch { }
            }

            btnReadCard.Enabled = true;
            btnWriteCard.Enabled = btnDuplicateCard.Enabled = false;
        }

        /// <summary>
        /// Write mode: the main track offers every type except ctNone, ctCardIso1 and ctCardIso2,
        /// while both extra tracks offer only those three.
        /// </summary>
        private void rbWriteCard_Click(object sender, System.EventArgs e)
        {
            cboMainTrackCT.Items.Clear(); cboMainTrackCT.Text = "";
            cboFirstExtraTrackCT.Items.Clear(); cboFirstExtraTrackCT.Text = "";
            cboSecondExtraTrackCT.Items.Clear(); cboSecondExtraTrackCT.Text = "";

            Type pType = typeof(Fendevan.Common.OmronCardType);
            FieldInfo[] pTabInfo = pType.GetFields();
            foreach (FieldInfo TypeInfo in pTabInfo)
            {
                try
                {
                    if (!TypeInfo.IsSpecialName)
                    {
                        if(TypeInfo.Name!="ctNone" && TypeInfo.Name!="ctCardIso1" && TypeInfo.Name!="ctCardIso2")
                            cboMainTrackCT.Items.Add(TypeInfo.Name);
                        if (TypeInfo.Name == "ctNone" || TypeInfo.Name == "ctCardIso1" || TypeInfo.Name == "ctCardIso2")
                        cboFirstExtraTrackCT.Items.Add(TypeInfo.Name);
                        if (TypeInfo.Name == "ctNone" || TypeInfo.Name == "ctCardIso1" || TypeInfo.Name == "ctCardIso2")
                            cboSecondExtraTrackCT.Items.Add(TypeInfo.Name);
                    }
                }
                catch { }
            }

            // Only the main combo gets a selection; the extra combos stay blank and resolve to
            // ctNone when building write options.
            cboMainTrackCT.SelectedIndex = 0;

            btnReadCard.Enabled = false;
            btnWriteCard.Enabled = btnDuplicateCard.Enabled = true;
        }

        /// <summary>
        /// Disposes the encoder when the form closes; nulling it keeps Dispose from releasing it a
        /// second time.
        /// </summary>
        private void FormTestEncoderModule_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Encoder != null) m_Encoder.Dispose();
            m_Encoder = null;
        }

		/// <summary>
		/// Reads a property or calls a method on m_Encoder by name: a public property declared on
		/// BaseEncoder is read and its value logged, otherwise the method is invoked with arguments
		/// built from the test tab.
		/// </summary>
		private void CallMethod(string pNameMethod)
		{
			// Falls back to 1 when the count text is not an integer; "3" gives 3, while "abc" or
			// an empty box makes Convert.ToInt32 throw and the default stays.
			int CountWrite=1;
			try
			{
				CountWrite= Convert.ToInt32( txtCountWrite.Text);
			}
			catch{}

			object[] args=null;
			Type pType = typeof(Fendevan.RKCE.Kernel.BaseEncoder);
			try
			{
				if ( pType.GetProperty(pNameMethod) != null )
				{
					// DeclaredOnly limits the lookup to members declared on BaseEncoder itself,
					// not inherited ones.
					object ret= pType.InvokeMember(pNameMethod, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, null, m_Encoder, null);
					if (ret == null)
						AddLineToLog(pNameMethod + " = null");
					else
						AddLineToLog(pNameMethod + " = "+ ret.ToString());
				}
				else
				{
					ServerSettings server=m_InterfaceServerCardCfg.ActiveSettings;
					
					// Only ReadCard, WriteCard and DuplicateCard get an argument; any other name
					// is invoked with null args, meaning a parameterless method.
					switch (pNameMethod)
					{
						case "ReadCard":
							args=new object[1];
							args[0]=new OptionReadParams(this.GetValueFromString( cboMainTrackCT.Text),this.GetValueFromString( cboFirstExtraTrackCT.Text), this.GetValueFromString( cboSecondExtraTrackCT.Text),  chkAutoEject.Checked);
							break;
						case "WriteCard":
							args=new object[1];
							// Index 0, 1 and 2 mark the main, first extra and second extra tracks,
							// each pairing a card type from its combo with the text to write.
							args[0]=new OptionWriteParams(CountWrite ,chkAutoEject.Checked); 
							((OptionWriteParams) args[0]).MainOptionWrite.InfoTrack=this.GetValueFromString( cboMainTrackCT.Text);
							((OptionWriteParams) args[0]).MainOptionWrite.Index=0;
							((OptionWriteParams) args[0]).MainOptionWrite.TrackToWrite=txtMainTrackValue.Text;

							((OptionWriteParams) args[0]).SecondOptionWrite.InfoTrack=this.GetValueFromString( cboFirstExtraTrackCT.Text);
							((OptionWriteParams) args[0]).SecondOptionWrite.Index=1;
							((OptionWriteParams) args[0]).SecondOptionWrite.TrackToWrite=txtFirstExtraTrackValue.Text;

							((OptionWriteParams) args[0]).LastOptionWrite.InfoTrack=this.GetValueFromString( cboSecondExtraTrackCT.Text);
							((OptionWriteParams) args[0]).LastOptionWrite.Index=2;
							((OptionWriteParams) args[0]).LastOptionWrite.TrackToWrite=txtSecondExtraTrackValue.Text;
							break;
                        case "DuplicateCard":
							args=new object[1];
							args[0]=new OptionDuplicateParams(CountWrite ,chkAutoEject.Checked); 
							((OptionDuplicateParams) args[0]).MainOptionWrite.InfoTrack=this.GetValueFromString( cboMainTrackCT.Text);
							((OptionDuplicateParams) args[0]).MainOptionWrite.Index=0;
							((OptionDuplicateParams) args[0]).MainOptionWrite.TrackToWrite=txtMainTrackValue.Text;

							((OptionDuplicateParams) args[0]).SecondOptionWrite.InfoTrack=this.GetValueFromString( cboFirstExtraTrackCT.Text);
							((OptionDuplicateParams) args[0]).SecondOptionWrite.Index=1;
							((OptionDuplicateParams) args[0]).SecondOptionWrite.TrackToWrite=txtFirstExtraTrackValue.Text;

							((OptionDuplicateParams) args[0]).LastOptionWrite.InfoTrack=this.GetValueFromString( cboSecondExtraTrackCT.Text);
							((OptionDuplicateParams) args[0]).LastOptionWrite.Index=2;
							((OptionDuplicateParams) args[0]).LastOptionWrite.TrackToWrite=txtSecondExtraTrackValue.Text;
							break;

					}

					// Exceptions thrown inside the target come wrapped in
					// TargetInvocationException; the catch below logs the full ToString text,
					// including inner exceptions.
					pType.InvokeMember(pNameMethod, BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly, null, m_Encoder, args);
					
				}
			}
			catch(Exception ex)
			{
				AddLineToLog("Exception "+ ex.ToString());
			}
		}

		/// <summary>
		/// The common buttons always follow state; when enabling, isRFIDEncoder picks either the
		/// RFID group or the non-RFID group with the action-type radios, and when disabling, both
		/// groups go off.
		/// </summary>
		private void ChangeStateLeftButtons(bool state, bool isRFIDEncoder)
		{
            btnGetVersion.Enabled = btnClearEncoder.Enabled = btnLightON.Enabled = btnLightOFF.Enabled = btnBreakRead.Enabled = btnIsCardInside.Enabled = btnForwardEject.Enabled = btnForwardEjectTotal.Enabled = btnBackwardEject.Enabled = btnIsCardInsideOrOnExit.Enabled  = state;
			if (state)
			{
				if (isRFIDEncoder)
				{
					btnUnstack.Enabled = btnSwallowCard.Enabled = btnStartUnstackEjectSequence.Enabled = btnStopUnstackEjectSequence.Enabled = state;
				}
				else
				{
                    groupBox2.Enabled = state;
                    btnWriteCard.Enabled = btnDuplicateCard.Enabled = btnReadCard.Enabled = btnReadCard.Enabled = state;
				}
			}
			else
			{
                groupBox2.Enabled = state;
                btnWriteCard.Enabled = btnDuplicateCard.Enabled = btnReadCard.Enabled = btnReadCard.Enabled = btnUnstack.Enabled = btnSwallowCard.Enabled = btnStartUnstackEjectSequence.Enabled = btnStopUnstackEjectSequence.Enabled = state;
			}
		}

		/// <summary>
		/// Disabling, or an encoder controlled by the encoder module, switches every test-tab
		/// control; otherwise only the log and its Clear button are enabled, leaving the track
		/// inputs off.
		/// </summary>
		private void ChangeStateControlsOnTestTab(bool state)
		{
			// The !state test short-circuits, so the configuration is dereferenced only when
			// enabling.
			if (!state || m_InterfaceServerCardCfg.EncoderIsControledBy == EncodingControler.EncoderModule)
			{
                foreach (Control control in tbpTest.Controls)
                    control.Enabled = state;
			}
			else
			{
                lblLogValue.Enabled = btnClearLog.Enabled = txtLog.Enabled = state;
			}
		}

		/// <summary>
		/// Resolves a card-type name to its value by reflection; an unknown or blank name, or any
		/// lookup error, returns ctNone.
		/// </summary>
		private Fendevan.Common.OmronCardType GetValueFromString(string pValName)
		{
			Type pType = typeof(Fendevan.Common.OmronCardType);
			try
			{
				FieldInfo p= pType.GetField(pValName);
				if (p != null) return (OmronCardType) p.GetValue(null);
			}
			catch{}
			return OmronCardType.ctNone;
		}

		private delegate void AddLineToLogCallback (string text);
		/// <summary>
		/// Called from encoder threads as well as the UI thread; off the UI thread it re-enters
		/// itself through Invoke, which blocks the caller until the line is appended.
		/// </summary>
		private void AddLineToLog(string txt)
		{
			if (this.txtLog.InvokeRequired)
			{
				AddLineToLogCallback d = new AddLineToLogCallback(AddLineToLog);
				this.Invoke(d, new object[] { txt });
			}
			else
			{
				this.txtLog.Text += txt+"\r\n";
			}
		}

		private delegate void SetMessageTextCallback (string text);
		/// <summary>
		/// Same marshaling as AddLineToLog, but replaces the label text instead of appending.
		/// </summary>
		private void SetMessageText(string txt)
		{
			if (this.lblMessages.InvokeRequired)
			{
				SetMessageTextCallback d = new SetMessageTextCallback(SetMessageText);
				this.Invoke(d, new object[] { txt });
			}
			else
			{
				this.lblMessages.Text = txt;
			}
		}
	}
}
