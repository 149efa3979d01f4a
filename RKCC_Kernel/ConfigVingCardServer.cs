/*
 * Adds vision-link settings to the base room table: an interface kind, a parameters object whose
 * class follows that kind, a display name, a prefix character and a length. Setting
 * VisionInterface swaps in a fresh parameters object when the current one has the wrong class.
 * RefreshProperties then makes a property grid re-read the expanded parameters.
 */
using System.ComponentModel;
using Fendevan.Common;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms;


namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Description résumée de ConfigVingCardServer.
	/// </summary>
	
	[XmlType("ConfigVingCardServer")]
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]

	[XmlInclude(typeof(ConfigBaseServer))]
	public class ConfigVingCardServer : ConfigBaseServer
	{
		private VisionInterface m_VisionInterface;
		private object          m_VisionParameters;
		private string			m_ExternalName;
		/// <summary>
		/// Defaults are '0' and 4. Both setters store any value as given.
		/// </summary>
		private char m_RoomPrefixSymbol = '0';
		private int m_RoomNumberLength = 4;
		
		public ConfigVingCardServer()
		{
			m_ExternalName = "";
			m_VisionInterface = VisionInterface.None;
		}

		/// <summary>
		/// Returns the display name, which starts empty.
		/// </summary>
		public override string ToString()
		{
			return m_ExternalName;
		}
		#region Properties
		/// <summary>
		/// The element name tells XmlSerializer which of the two parameter classes to create on
		/// load. An object of any other class cannot be written.
		/// </summary>
		[XmlElement(typeof(VisionTcpParameters), ElementName="VisionTcpParameters")]
		[XmlElement(typeof(VisionDllParameters),ElementName="VisionDllParameters")]
		[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		[Description("Gets or sets vision parameters.")]
		public object           VisionParameters
		{
			get{return m_VisionParameters;}
			set{m_VisionParameters = value; }
		}

		[XmlAttribute("VisionInterface")]
		[System.ComponentModel.Description("Choose interface type for vision")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		public VisionInterface VisionInterface 
		{
			get { return m_VisionInterface; }
			set 
			{ 
				// Assigning the current kind does nothing, so a loaded or edited parameters object
				// survives. Example: switching from TCP to DLL replaces the TCP parameters with
				// new DLL defaults and loses the old values. Switching back creates new TCP
				// defaults, not the earlier ones.
				if ( m_VisionInterface != value) 
				{
					m_VisionInterface = value; 
					switch ( m_VisionInterface)
					{
						case VisionInterface.DllInterface :
						{
							if ( ! ( m_VisionParameters is VisionDllParameters) ) { m_VisionParameters = new VisionDllParameters(); }
							break;
						}
						case VisionInterface.TCPInterface :
						{
							if ( ! ( m_VisionParameters is VisionTcpParameters) ) { m_VisionParameters = new VisionTcpParameters(); }
							break;
						}
						// None and any other value fall back to TCP parameters.
						default:
						{
							if ( ! ( m_VisionParameters is VisionTcpParameters) ) { m_VisionParameters = new VisionTcpParameters(); }
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Get or Set RoomPrefixSymbol
		/// </summary>
		[XmlAttribute("RoomPrefixSymbol")]
		public char RoomPrefixSymbol
		{
			get { return m_RoomPrefixSymbol; } 
			set { m_RoomPrefixSymbol = value; }
		}

		/// <summary>
		/// Get or Set RoomNumberLength
		/// </summary>
		[XmlAttribute("RoomNumberLength")]
		public int RoomNumberLength
		{
			get { return m_RoomNumberLength; }
			set { m_RoomNumberLength = value; }
		}

		#endregion Properties
	}
}
