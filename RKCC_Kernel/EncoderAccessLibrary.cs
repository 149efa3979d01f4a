/*
 * Names the assembly file and the fully qualified class to load for key encoding, with defaults
 * set in the constructor. The AssemblyName setter keeps only the file name and makes sure it ends
 * in ".dll". The attributes on both properties drive the file-picker and class-list editors and
 * XML serialization.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Fendevan.Common.Editors ;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Represents Assembly & Class to use for key encoding.
	/// This class is serializable.
	/// </summary>
	[System.Xml.Serialization.XmlType("EncoderAccessLibrary")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class EncoderAccessLibrary
	{
		#region variables
		private string m_ClassInfo;
		private string m_AssemblyName;
		#endregion 

		#region constructor
		public EncoderAccessLibrary()
		{
			m_AssemblyName	="RKCE_Omron.dll";
			m_ClassInfo		="Fendevan.RKCE.Omron.OmronKernel";
		}        
		#endregion

		#region Properties		
		/// <summary>
		/// Gets or sets Assembly used to instantiate the encoder object.
		/// </summary>
		[Description("Gets or sets Assembly used to instantiate the encoder object.")]
		[Editor(typeof(FileNameEditorEx),typeof(System.Drawing.Design.UITypeEditor))]
		[XmlAttribute("AssemblyName")]
		[OpenFilter("Library Files(*.DLL)|*.DLL|All files (*.*)|*.*","RKCE_*.dll")]
		public string AssemblyName 
		{
			get { return m_AssemblyName;}
			set 
			{ 
				// The previous name is saved so it can be restored if the path cannot be parsed.
				string assemblyName = value;
				string saveName	= m_AssemblyName;
				try
				{
					// Drops any directory, so "C:\libs\RKCE_X" becomes "RKCE_X" before the
					// extension check.
					assemblyName = System.IO.Path.GetFileName( assemblyName );
				}
				catch
				{
					// If GetFileName throws, the stored name is kept instead of the bad value.
					assemblyName = saveName ;
				}
				// The check ignores case, so "RKCE_X.DLL" is kept as is while "RKCE_X" becomes
				// "RKCE_X.dll".
				if( !assemblyName.ToLower().EndsWith( ".dll" ))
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
		[RefreshProperties(RefreshProperties.All)]
		[BaseName("Fendevan.RKCE.Kernel.BaseEncoder")]
		public string ClassInfo
		{
			get { return m_ClassInfo;}
			set { m_ClassInfo = value ;}
		}
		#endregion

		#region methods
		/// <summary>
		/// Shows the class name in braces, for example "{Fendevan.RKCE.Omron.OmronKernel}" with the
		/// defaults.
		/// </summary>
		public override string ToString()
		{
			return "{"+this.m_ClassInfo +"}";
		}
		#endregion

	}
}
