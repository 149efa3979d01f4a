/*
 * Runs a Windows Forms launcher where the user picks a room key card plugin assembly and a class
 * inside it, then opens modal test dialogs for the encoder, the key server, or both together. On
 * load it lists the RKCC_*.dll files beside the executable and scans the chosen one for classes
 * matching the BaseServerCard base name. It then restores the last choice from an XML settings
 * file. One RoomKeyAccessLibrary instance holds the assembly name and class info. It is filled
 * from the combo boxes before a dialog that needs it opens, and the close button saves it to the
 * XML file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Globalization;
using Fendevan.RKCC.Kernel;
using Fendevan.Common;

namespace Fendevan.RKCC.Test_RKCC
{
	/// <summary>
	/// Main form used to select the room key card interface and launch the module tests.
	/// </summary>
	public class FormTestServerCard : System.Windows.Forms.Form
	{
		#region Local settings
		/// <summary>
		/// This is a relative path, so the file is read and written in the process's current
		/// directory, which need not be the executable's folder.
		/// </summary>
		private const string	LocalSettingsFilename = "Test_RKCC.xml";
		#endregion
		#region Member variables
		/// <summary>
		/// Stays null until InitLocalSettings or SetupRoomKeyAccessLibrary creates it; the combo
		/// box handlers update it only once it exists.
		/// </summary>
		private Fendevan.RKCC.Kernel.RoomKeyAccessLibrary	m_pRoomKeyAccessLibrary;
		#endregion

		#region Windows Forms Designer generated code
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox cbxAssemblyName;
		private System.Windows.Forms.Label lblAssemblyName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbxClassInfo;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnTestEncoderModule;
		private System.Windows.Forms.Button btnTestKeyServerModule;
		private System.Windows.Forms.Button btnTestServerCardModule;
		private System.Windows.Forms.Button btnClose;
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormTestServerCard()
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbxClassInfo = new System.Windows.Forms.ComboBox();
			this.lblAssemblyName = new System.Windows.Forms.Label();
			this.cbxAssemblyName = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnTestServerCardModule = new System.Windows.Forms.Button();
			this.btnTestKeyServerModule = new System.Windows.Forms.Button();
			this.btnTestEncoderModule = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.cbxClassInfo);
			this.groupBox1.Controls.Add(this.lblAssemblyName);
			this.groupBox1.Controls.Add(this.cbxAssemblyName);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(416, 96);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "1. Select the interface  to use";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 21);
			this.label2.TabIndex = 3;
			this.label2.Text = "Class Info";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxClassInfo
			// 
			this.cbxClassInfo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxClassInfo.Location = new System.Drawing.Point(120, 64);
			this.cbxClassInfo.Name = "cbxClassInfo";
			this.cbxClassInfo.Size = new System.Drawing.Size(280, 21);
			this.cbxClassInfo.TabIndex = 2;
			this.cbxClassInfo.SelectedIndexChanged += new System.EventHandler(this.cbxClassInfo_SelectedIndexChanged);
			// 
			// lblAssemblyName
			// 
			this.lblAssemblyName.Location = new System.Drawing.Point(16, 32);
			this.lblAssemblyName.Name = "lblAssemblyName";
			this.lblAssemblyName.Size = new System.Drawing.Size(88, 21);
			this.lblAssemblyName.TabIndex = 1;
			this.lblAssemblyName.Text = "Assembly Name";
			this.lblAssemblyName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxAssemblyName
			// 
			this.cbxAssemblyName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxAssemblyName.Location = new System.Drawing.Point(120, 32);
			this.cbxAssemblyName.Name = "cbxAssemblyName";
			this.cbxAssemblyName.Size = new System.Drawing.Size(280, 21);
			this.cbxAssemblyName.TabIndex = 0;
			this.cbxAssemblyName.SelectedIndexChanged += new System.EventHandler(this.cbxAssemblyName_SelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnTestServerCardModule);
			this.groupBox2.Controls.Add(this.btnTestKeyServerModule);
			this.groupBox2.Controls.Add(this.btnTestEncoderModule);
			this.groupBox2.Location = new System.Drawing.Point(16, 128);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(416, 248);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "2. Select the module to use";
			// 
			// btnTestServerCardModule
			// 
			this.btnTestServerCardModule.Location = new System.Drawing.Point(104, 184);
			this.btnTestServerCardModule.Name = "btnTestServerCardModule";
			this.btnTestServerCardModule.Size = new System.Drawing.Size(192, 48);
			this.btnTestServerCardModule.TabIndex = 4;
			this.btnTestServerCardModule.Text = "Test Key Server && Encoder";
			this.btnTestServerCardModule.Click += new System.EventHandler(this.btnTestServerCardModule_Click);
			// 
			// btnTestKeyServerModule
			// 
			this.btnTestKeyServerModule.Location = new System.Drawing.Point(104, 112);
			this.btnTestKeyServerModule.Name = "btnTestKeyServerModule";
			this.btnTestKeyServerModule.Size = new System.Drawing.Size(192, 48);
			this.btnTestKeyServerModule.TabIndex = 3;
			this.btnTestKeyServerModule.Text = "Test Key Server Communication";
			this.btnTestKeyServerModule.Click += new System.EventHandler(this.btnTestKeyServerModule_Click);
			// 
			// btnTestEncoderModule
			// 
			this.btnTestEncoderModule.Location = new System.Drawing.Point(104, 40);
			this.btnTestEncoderModule.Name = "btnTestEncoderModule";
			this.btnTestEncoderModule.Size = new System.Drawing.Size(192, 48);
			this.btnTestEncoderModule.TabIndex = 1;
			this.btnTestEncoderModule.Text = "Test Encoder Module";
			this.btnTestEncoderModule.Click += new System.EventHandler(this.btnTestEncoderModule_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(320, 400);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(112, 32);
			this.btnClose.TabIndex = 7;
			this.btnClose.Text = "&Close application";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FormTestServerCard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(448, 446);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "FormTestServerCard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Test Room Key Card Modules";
			this.Load += new System.EventHandler(this.FormTestServerCard_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FormTestServerCard());
		}

		/// <summary>
		/// Creates the library on first use, then copies the visible combo box texts into it, so
		/// the object passed on or saved matches the current selection even if no selection event
		/// reached it.
		/// </summary>
		private void SetupRoomKeyAccessLibrary()
		{
			// Setup the room key access library assembly section
			if( m_pRoomKeyAccessLibrary == null )
				m_pRoomKeyAccessLibrary = new RoomKeyAccessLibrary();
			m_pRoomKeyAccessLibrary.AssemblyName = cbxAssemblyName.Text;
			m_pRoomKeyAccessLibrary.ClassInfo	 = cbxClassInfo.Text;
		}

		/// <summary>
		/// The encoder dialog receives no library, so no setup is needed before it opens.
		/// </summary>
		private void btnTestEncoderModule_Click(object sender, System.EventArgs e)
		{
			TestEncoderModule	pFormTestEncoderModule;
			pFormTestEncoderModule = new TestEncoderModule();
			pFormTestEncoderModule.ShowDialog(this);
		}

		private void btnTestServerCardModule_Click(object sender, System.EventArgs e)
		{
			// Setup save library
			SetupRoomKeyAccessLibrary();
			TestKeyServerAndEncoder pFormTestServerCard;
			// The dialog gets the same instance that is later serialized, not a copy made here.
			pFormTestServerCard = new TestKeyServerAndEncoder(m_pRoomKeyAccessLibrary);
			pFormTestServerCard.ShowDialog(this);
		}

		private void btnTestKeyServerModule_Click(object sender, System.EventArgs e)
		{
			// Setup save library
			SetupRoomKeyAccessLibrary();
			TestKeyServer	pFormTestKeyServer;
			pFormTestKeyServer = new TestKeyServer(m_pRoomKeyAccessLibrary);
			pFormTestKeyServer.ShowDialog(this);
		}

		/// <summary>
		/// The library is set up before saving, so the file holds the current selections; within
		/// this form, settings are written only from this handler.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// Setup and save library
			SetupRoomKeyAccessLibrary();
			// Save local settings
			SaveLocalSettings();
			// Close the application
			Close();
		}

		/// <summary>
		/// Lists the plugin file names, without their directory, from the executable's folder,
		/// leaving out any name containing RKCC_Kernel.
		/// </summary>
		private string[] GetAssemblyNames()
		{
			try
			{
				string[]	sAssemblyFilenames;

				// Get all the dll starting with RKCC_
				sAssemblyFilenames = Directory.GetFiles(Application.StartupPath, "RKCC_*.dll");
				// Returns null unless at least two files match the pattern.
				if( sAssemblyFilenames != null  &&  sAssemblyFilenames.Length > 1 )
				{
					string[]	sAssemblyList;
					int			i, j;
					sAssemblyList = new string[sAssemblyFilenames.Length];
					for( i=0, j=0; i<sAssemblyFilenames.Length; i++ )
					{
						// We remove the kernel
						if( sAssemblyFilenames[i].IndexOf("RKCC_Kernel") == -1 )
							sAssemblyList[j++] = Path.GetFileName(sAssemblyFilenames[i]);
					}
					// For RKCC_Kernel.dll, RKCC_A.dll and RKCC_B.dll, three slots are allocated, j
					// ends at 2, and the array shrinks to RKCC_A.dll and RKCC_B.dll.
					Array.Resize(ref sAssemblyList, j);
					return sAssemblyList;
				}
				else
					return null;
			}
			catch(Exception exc)
			{
				// After showing the error it returns null, so the load handler adds no items and
				// skips the settings.
				MessageBox.Show(this, exc.Message, "Exception");
				return null;
			}
		}

		private void FormTestServerCard_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Make sure there is an English culture for the framework
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");

				// Init the assembly list with the dll names from our directory
				cbxAssemblyName.Items.Clear();
				// Get assembly files
				string[]	sAssemblyFilenames;
				sAssemblyFilenames = GetAssemblyNames();
				if( sAssemblyFilenames != null )
				{
					cbxAssemblyName.Items.AddRange(sAssemblyFilenames);
					// Setting the index fires cbxAssemblyName_SelectedIndexChanged, which fills
					// the class list before InitLocalSettings tries to match saved values against
					// it.
					cbxAssemblyName.SelectedIndex = 0;

					// Init the local settings
					InitLocalSettings();
				}
			}
			catch(Exception exc)
			{
				MessageBox.Show(exc.Message);
			}
		}

		public string[] ScanObjectsLib(string libName , string pBaseName)
		{
			try
			{
				return Fendevan.Common.Editors.ClassOnModuleBaseConverter.ScanObjectsLib(libName, pBaseName);
			}
			catch (Exception msg)
			{
				MessageBox.Show(msg.Message);
				// On failure the caller gets an empty array, so the class list is simply left
				// empty.
				return new string[0];
			}
		}

		private void cbxAssemblyName_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				string[]	pListOfClassInfo;
				// Try to figure it out the class info
				pListOfClassInfo = ScanObjectsLib(cbxAssemblyName.Text, "Fendevan.RKCC.Kernel.BaseServerCard");
				cbxClassInfo.Items.Clear();
				if( pListOfClassInfo != null  &&  pListOfClassInfo.Length > 0 )
				{
					foreach(string sItem in pListOfClassInfo)
						cbxClassInfo.Items.Add(sItem);
					// Selecting the first class fires cbxClassInfo_SelectedIndexChanged as well.
					cbxClassInfo.SelectedIndex = 0;
				}

				// If the library is not null, put it in
				if( m_pRoomKeyAccessLibrary != null )
				{
					// Keeps an existing library in step with the new assembly and its freshly
					// chosen class.
					m_pRoomKeyAccessLibrary.AssemblyName	= cbxAssemblyName.Text;
					m_pRoomKeyAccessLibrary.ClassInfo		= cbxClassInfo.Text;
				}
			}
			catch(Exception exc)
			{
				MessageBox.Show(this, exc.Message, "Exception");
			}
		}

		/// <summary>
		/// Loads saved settings if the file exists, falls back to a new library if none was loaded,
		/// and otherwise reselects the saved assembly and class in the combo boxes.
		/// </summary>
		private void InitLocalSettings()
		{
			// If local settings exist
			if( File.Exists(LocalSettingsFilename) )
				LoadLocalSettings();

			// If still not existing
			if( m_pRoomKeyAccessLibrary == null )
			{
				m_pRoomKeyAccessLibrary = new RoomKeyAccessLibrary();
			}
			else
			{
				// Verify the index of the selections available
				int		i;
				// The match is a substring test and stops at the first hit. The assembly is
				// matched first because changing it repopulates the class list.
				for( i=0; i<cbxAssemblyName.Items.Count; i++ )
					if( ((string)cbxAssemblyName.Items[i]).IndexOf(m_pRoomKeyAccessLibrary.AssemblyName) != -1 )
					{
						cbxAssemblyName.SelectedIndex = i;
						break;
					}
				for( i=0; i<cbxClassInfo.Items.Count; i++ )
					if( ((string)cbxClassInfo.Items[i]).IndexOf(m_pRoomKeyAccessLibrary.ClassInfo) != -1 )
					{
						cbxClassInfo.SelectedIndex = i;
						break;
					}
			}
		}

		private void LoadLocalSettings()
		{
			ErrorHolder	pError = new ErrorHolder();
			// Replaces the field with the deserialized object; if this leaves it null,
			// InitLocalSettings creates a fresh one.
			m_pRoomKeyAccessLibrary = (RoomKeyAccessLibrary) SerializableObject.LoadObjectXML(typeof(RoomKeyAccessLibrary), LocalSettingsFilename, ref pError);
			// If we found an error, report it
			if( pError.Error )
			{
				MessageBox.Show(pError.ErrorMessage);
			}
		}

		private void SaveLocalSettings()
		{
			ErrorHolder	pError = new ErrorHolder();
			SerializableObject.SerializeObjectXML(m_pRoomKeyAccessLibrary, LocalSettingsFilename, ref pError);
			// If we found an error, report it
			if( pError.Error )
			{
				MessageBox.Show(pError.ErrorMessage);
			}
		}

		private void cbxClassInfo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Before the library exists, only the combo box changes; SetupRoomKeyAccessLibrary
			// picks up the text later.
			if( m_pRoomKeyAccessLibrary != null )
				m_pRoomKeyAccessLibrary.ClassInfo = cbxClassInfo.Text;
		}
	}
}
