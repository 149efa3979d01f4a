/*
 * Root configuration for card handling: one key-server settings block, an array of loyalty
 * settings, and separate choices of controller, library, kind and settings object for the encoder
 * and the antenna. The EncoderType and AntennaType setters keep each settings object matching its
 * kind, replacing it with fresh defaults when the kind changes; ServerSettings.ServerType follows
 * the same pattern. ActiveServerName is set from inside the assembly and never serialized. It
 * picks what ActiveSettings returns: the key settings by default, or a loyalty entry found by
 * external name. The constructor fills most fields so a new configuration has usable defaults.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using Fendevan.RKCE.Kernel;
using Fendevan.RKCA.Kernel;
using Fendevan.Common;
namespace Fendevan.RKCC.Kernel
{
	[XmlType("InterfaceServerCardCfg")]
	public class InterfaceServerCardCfg:object
	{
		private ServerSettings			m_KeysSettings;
		private string					m_ActiveServerName;
		private ServerSettingsLoyalty[]	m_LoyaltySettings;
		private EncodingControler		m_EncoderIsControledBy;
		private EncoderAccessLibrary	m_EncoderLibrary;
		/// <summary>
		/// Not set in the constructor, so it starts at the enum's zero value while
		/// m_EncoderSettings starts as the object the constructor builds. Loading an EncoderType
		/// equal to that zero value leaves the settings object untouched by the setter.
		/// </summary>
		private TypeOfEncoder			m_EncoderType;
		private object					m_EncoderSettings;
		private Fendevan.RKCE.Kernel.AntennaControler		m_AntennaIsControledBy;
		private Fendevan.RKCE.Kernel.AntennaAccessLibrary	m_AntennaLibrary;
		private Fendevan.RKCE.Kernel.TypeOfAntenna		m_AntennaType;
		private object									m_AntennaSettings;
		
		public InterfaceServerCardCfg()
		{
			m_KeysSettings				= new ServerSettings();
			m_ActiveServerName			= "";
			// An empty array rather than null, so lookups start from a valid array. The setter
			// still accepts null, which GetServerConfigByName tolerates.
			m_LoyaltySettings			= new ServerSettingsLoyalty[0];
			m_EncoderIsControledBy		= EncodingControler.EncoderModule;
			m_EncoderLibrary			= new EncoderAccessLibrary();
			m_EncoderSettings			= new ConfigOmronKernel() ;
			m_AntennaIsControledBy		= Fendevan.RKCE.Kernel.AntennaControler.EncoderModule;
			m_AntennaLibrary			= new Fendevan.RKCE.Kernel.AntennaAccessLibrary();
			m_AntennaSettings			= new Fendevan.RKCA.Kernel.ConfigProActiveKernel() ;
		}
		#region Properties

		[XmlElement(typeof(ServerSettings), ElementName="KeysSettings")]
		[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
		[System.ComponentModel.Category("Key Server Module")]
		public ServerSettings KeysSettings
		{
			get	{return m_KeysSettings;}
			set	{m_KeysSettings = value;}
		}

		/// <summary>
		/// Plain array property that the serializer and the collection editor replace as a whole.
		/// This class does no duplicate check on ExternalName.
		/// </summary>
		[XmlArray("LoyaltyCardSettings", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Module", typeof(ServerSettingsLoyalty), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
		[Fendevan.Common.Editors.TypeCollection(typeof(ServerSettingsLoyalty))]
		[Fendevan.Common.Editors.UniqueKey("ExternalName","LOY")]
		[System.ComponentModel.Editor(typeof(Fendevan.Common.Editors.CustomEditorCollection), typeof(System.Drawing.Design.UITypeEditor))]
		[System.ComponentModel.Category("Loyalty Cards Module")]
		public ServerSettingsLoyalty[] LoyaltyCardSettings
		{
			get	{return m_LoyaltySettings;}
			set {m_LoyaltySettings = value;}
		}
		
		[XmlAttribute("EncoderIsControledBy")]
		[System.ComponentModel.Category("Key Server Module")]
		[System.ComponentModel.Description("Decides whether the actual writing and reading of information on the key cards is controled by the encoder module or by the key server module.")]
		public EncodingControler EncoderIsControledBy
		{
		get{return m_EncoderIsControledBy;}
		set{m_EncoderIsControledBy=value;}
		}

		[XmlElement(typeof(EncoderAccessLibrary))]
		[System.ComponentModel.Category("Encoder Library")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Encoder library settings for the application.")]
		[System.ComponentModel.DesignerSerializationVisibility(	System.ComponentModel.DesignerSerializationVisibility.Content)]
		public EncoderAccessLibrary EncoderLibrary
		{
		get{return m_EncoderLibrary; }
		set{m_EncoderLibrary = value; }
		}
			
		[XmlAttribute("EncoderType")]
		[System.ComponentModel.Category("Encoder Module")]
		[System.ComponentModel.Description("Gets or sets encoder used.")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		public TypeOfEncoder EncoderType
		{
			get { return m_EncoderType; }
			set 
			{
				// Re-assigning the same kind does nothing, so a settings object loaded through
				// EncoderSettingsUsed is kept. Otherwise the object is replaced only when its
				// class does not match the new kind; the replacement holds fresh defaults and the
				// old values are lost. XmlSerializer reads attributes before child elements, so on
				// load EncoderType runs first and the settings element then overwrites what it
				// created.
				if ( m_EncoderType != value)
				{
					m_EncoderType = value;
					switch ( m_EncoderType )
					{
						case TypeOfEncoder.encOmron :
						{
							if ( ! ( m_EncoderSettings is ConfigOmronKernel) ) 
							{ m_EncoderSettings = new ConfigOmronKernel();
							}
							break;
						}
						case TypeOfEncoder.encNewEncoder :
						{
							if ( ! ( m_EncoderSettings is ConfigNewEncoder) ) 
							{ m_EncoderSettings = new ConfigNewEncoder();
							}
							break;
						}
						case TypeOfEncoder.encDigitalConcept :
						{
							if ( ! ( m_EncoderSettings is ConfigDigitalConcept) ) 
							{ m_EncoderSettings = new ConfigDigitalConcept();
							}
							break;
						}
						case TypeOfEncoder.encDE5240 :
						{
							if ( ! ( m_EncoderSettings is ConfigDE5240Kernel) ) 
							{ m_EncoderSettings = new ConfigDE5240Kernel();
							}
							break;
						}

						// Unlisted kinds fall back to the same settings class as the constructor
						// default.
						default:
						{
							if ( ! ( m_EncoderSettings is ConfigOmronKernel) ) 
							{ m_EncoderSettings = new ConfigOmronKernel();
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each element name maps to one settings class for loading. The object must be one of
		/// these four classes to be written out.
		/// </summary>
		[XmlElement(typeof(Fendevan.RKCE.Kernel.ConfigOmronKernel), ElementName = "ConfigOmronKernel")]
		[XmlElement(typeof(Fendevan.RKCE.Kernel.ConfigNewEncoder), ElementName = "ConfigNewEncoder")]
		[XmlElement(typeof(Fendevan.RKCE.Kernel.ConfigDigitalConcept), ElementName = "ConfigDigitalConcept")]
		[XmlElement(typeof(Fendevan.RKCE.Kernel.ConfigDE5240Kernel), ElementName = "ConfigDE5240Kernel")]
		[System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
		[System.ComponentModel.DesignerSerializationVisibility(	System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Category("Encoder Module")]
		[System.ComponentModel.Description("Gets or sets the encoder settings")]
		public object EncoderSettingsUsed
		{
			get{return m_EncoderSettings;}
			set{m_EncoderSettings = value; }
		}

		
		[XmlAttribute("AntennaIsControledBy")]
		[System.ComponentModel.Category("Encoder Module")]
		[System.ComponentModel.Description("Decides whether the actual writing and reading of information on the key cards is controled by the encoder module or by the an external antenna.")]
		public Fendevan.RKCE.Kernel.AntennaControler AntennaIsControledBy
		{
			get{return m_AntennaIsControledBy;}
			set{m_AntennaIsControledBy=value;}
		}

		[XmlElement(typeof(Fendevan.RKCE.Kernel.AntennaAccessLibrary), ElementName="AntennaLibrary")]
		[System.ComponentModel.Category("Antenna Library")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Antenna library settings for the application.")]
		[System.ComponentModel.DesignerSerializationVisibility(	System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Fendevan.RKCE.Kernel.AntennaAccessLibrary AntennaLibrary
		{
			get{return m_AntennaLibrary; }
			set{m_AntennaLibrary = value; }
		}
			
		[XmlAttribute("AntennaType")]
		[System.ComponentModel.Category("Antenna Module")]
		[System.ComponentModel.Description("Gets or sets antenna used.")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		public Fendevan.RKCE.Kernel.TypeOfAntenna AntennaType
		{
			get { return m_AntennaType; }
			set 
			{
				// Same pattern as EncoderType. Every branch, default included, ends with the
				// single antenna settings class this switch knows.
				if ( m_AntennaType != value)
				{
					m_AntennaType = value;
					switch ( m_AntennaType )
					{
						case Fendevan.RKCE.Kernel.TypeOfAntenna.antProActive :
						{
							if ( ! ( m_AntennaSettings is Fendevan.RKCA.Kernel.ConfigProActiveKernel) ) { m_AntennaSettings = new Fendevan.RKCA.Kernel.ConfigProActiveKernel();
							}
							break;
						}
						default:
						{
							if ( ! ( m_AntennaSettings is Fendevan.RKCA.Kernel.ConfigProActiveKernel) ) 
							{ m_AntennaSettings = new Fendevan.RKCA.Kernel.ConfigProActiveKernel();
							}
							break;
						}
					}
				}
			}
		}

		[XmlElement(typeof(Fendevan.RKCA.Kernel.ConfigProActiveKernel), ElementName = "ConfigProActiveKernel")]
		[System.ComponentModel.TypeConverter(typeof(ExpandableObjectConverter))]
		[System.ComponentModel.DesignerSerializationVisibility(	System.ComponentModel.DesignerSerializationVisibility.Content)]
		[System.ComponentModel.Category("Antenna Module")]
		[System.ComponentModel.Description("Gets or sets the antenna settings")]
		public object AntennaSettingsUsed
		{
			get{return m_AntennaSettings;}
			set{m_AntennaSettings = value; }
		}

		

		/// <summary>
		/// Runtime-only selection read by ActiveSettings. XmlIgnore keeps it out of saved files,
		/// and internal hides it from other assemblies.
		/// </summary>
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		internal string ActiveServerName
		{
			get	{return m_ActiveServerName;}
			set {m_ActiveServerName = value;}
		}

		/// <summary>
		/// Searches the loyalty array by ExternalName and returns the first match, so duplicate
		/// names resolve to the earlier entry. When the array is null, empty or has no match, it
		/// returns a new loyalty settings object with default ISO server config. Callers therefore
		/// always get a non-null result.
		/// </summary>
		private ServerSettings GetServerConfigByName(string pName)
		{
			if ( m_LoyaltySettings != null && m_LoyaltySettings.Length > 0)
			{
				foreach(ServerSettings settings in m_LoyaltySettings)
				{
					if (settings.ExternalName==pName) return settings;
				}
			}
			ErrorHolder eh = new ErrorHolder() ;
			eh.FillWithError("Unable to find Loyalty Settings : "+pName);
			ServerSettingsLoyalty ret = new ServerSettingsLoyalty();
			ret.ServerConfig = new ConfigISOServer();
			ret.ServerType = ServerCardType.svrIso;
			return ret;
		}

		
		
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public ServerSettings ActiveSettings
		{
			get
			{
				// Example: with ActiveServerName "LOY1" and KeysSettings.ExternalName "", the
				// names differ, so the loyalty array is searched for "LOY1". With ActiveServerName
				// null, empty, or equal to the key settings' name, KeysSettings is returned
				// directly.
				if (m_ActiveServerName != null && m_ActiveServerName.Length>0 && (m_KeysSettings.ExternalName!=m_ActiveServerName) ) 
				{
					return GetServerConfigByName(m_ActiveServerName);
				}
				return m_KeysSettings;
			}
		}

		
		#endregion Properties
	}

	
	
	
}
