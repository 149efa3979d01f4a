/*
 * Names the assembly file, the fully qualified server-card class to load and a setup file, with
 * defaults set in the constructor. The AssemblyName setter keeps only the file name and adds
 * ".dll" when it is missing. SetupFile is stored exactly as given. The attributes drive the
 * designer's file and class editors and the XML attribute names.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Fendevan.Common.Editors ;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Represents Assembly & Class to use for Room key access.
	/// This class is serializable.
	/// </summary>
	[System.Xml.Serialization.XmlType("RoomKeyAccessLibrary")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class RoomKeyAccessLibrary
	{
		#region variables
		private string m_RoomKeyConfigFile;
		private string m_ClassInfo;
		private string m_AssemblyName;
		#endregion 

		#region constructor
		public RoomKeyAccessLibrary()
		{
			// The defaults name one specific server assembly and class. They apply whenever the
			// XML omits the attribute.
			m_AssemblyName ="RKCC_VingCard.dll";
			m_ClassInfo	="Fendevan.RKCC.VingCard.VingCardServer";
			m_RoomKeyConfigFile = "RKCC.xml";
        }  		   
		#endregion

		#region Properties		
		/// <summary>
		/// Gets or sets Assembly used to instantiate the compartment object.
		/// </summary>
		[Description("Gets or sets Assembly used to instantiate the compartment object.")]
		[Editor(typeof(FileNameEditorEx),typeof(System.Drawing.Design.UITypeEditor))]
		[XmlAttribute("AssemblyName")]
		[OpenFilter("Library Files(*.DLL)|*.DLL|All files (*.*)|*.*","RKCC_*.dll")]
		public string AssemblyName 
		{
			get { return m_AssemblyName;}
			set 
			{ 
				string assemblyName = value;
				// The previous name is saved so a path that GetFileName rejects leaves the setting
				// unchanged.
				string saveName	= m_AssemblyName;
				try
				{
					assemblyName = System.IO.Path.GetFileName( assemblyName );
				}
				catch
				{
					assemblyName = saveName ;
				}
				// The length test leaves an empty name empty instead of turning it into ".dll".
				// "D:\bin\RKCC_X" ends up as "RKCC_X.dll", and "RKCC_X.DLL" is kept because the
				// check ignores case.
				if( assemblyName.Length != 0 && !assemblyName.ToLower().EndsWith( ".dll" ))
					m_AssemblyName = assemblyName +".dll" ; 
				else
					m_AssemblyName = assemblyName ; 
			}
		}

		/// <summary>
		/// Gets or sets Namespace.ClassName which must be instantiated.
		/// </summary>
		[Description("Gets or sets Namespace.ClassName which must be instantiated.")]
		[System.Xml.Serialization.XmlAttribute("ClassInfo")]
		[TypeConverter(typeof(ClassOnModuleBaseConverter))]
		[BackScanTarget("","AssemblyName")]
		[BaseName("Fendevan.RKCC.Kernel.BaseServerCard")]
		[RefreshProperties(RefreshProperties.All)]
		public string ClassInfo
		{
			// No check is made against AssemblyName here; any string is stored.
			get { return m_ClassInfo;}
			set { m_ClassInfo = value ;}
		}
		/// <summary>
		/// Gets or sets a custom path representing path config files.
		/// </summary>
		[Description("Gets or sets a custom path representing path config files.")]
		[XmlAttribute("SetupFile")]
		[OpenFilter("XML Files(*.XML)|*.XML|All files (*.*)|*.*","RKCC_*.xml")]
		[Editor(typeof(FileNameEditorEx),typeof(System.Drawing.Design.UITypeEditor))]
		public string SetupFile
		{
			// Serialized as the "SetupFile" attribute. Unlike AssemblyName, the value keeps any
			// directory and extension it is given.
			get { return m_RoomKeyConfigFile; }
			set { m_RoomKeyConfigFile = value ; 	}
		}				

		#endregion

		#region methods
		/// <summary>
		/// Shows the class name in braces, for example "{Fendevan.RKCC.VingCard.VingCardServer}"
		/// with the defaults.
		/// </summary>
		public override string ToString()
		{
			return "{"+this.m_ClassInfo +"}";
		}
		#endregion

	}
}
