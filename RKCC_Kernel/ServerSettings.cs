/*
 * Describes one card server: its kind, a settings object whose class follows that kind, a card
 * type, a display name, a simulation flag and two extra ISO track choices. The ServerType setter
 * keeps ServerConfig consistent with the kind, creating fresh default settings only when the
 * current object has the wrong class. The XmlElement list on ServerConfig lets XmlSerializer write
 * and read whichever class is present. BuidinternalSettings is a separate step that pushes
 * CardType into the settings object for one server kind, and no setter here runs it. The two
 * ExtraTrack properties are virtual so a subclass can suppress them.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Fendevan.Common;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Summary description for ServerSettings.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	[XmlType("ServerSettings")]
	public class ServerSettings
	{
		
		private string				m_ExternalName;
		private object				m_ServerConfig;
		private ServerCardType		m_ServerType;
		private OmronCardType		m_CardType;
		private bool                m_isSimulated;
		private ISOType 			m_ExtraTrackReadOne ;
		private ISOType 			m_ExtraTrackReadTwo ;
		
		/// <summary>
		/// The defaults describe an ISO server with no extra tracks and no simulation. ServerConfig
		/// already matches ServerType, so assigning svrIso later is a no-op that keeps this object.
		/// </summary>
		public ServerSettings()
		{
			m_ServerConfig =					new ConfigISOServer();
			m_ServerType =						ServerCardType.svrIso;
			m_CardType  =						OmronCardType.ctCardIso3;
			m_isSimulated =						false;
			m_ExternalName						= "";
			m_ExtraTrackReadOne =				m_ExtraTrackReadTwo = ISOType.ctNone;
		}
		/// <summary>
		/// Copies m_CardType into the server settings only when ServerType is svrLoyaltyVelveno and
		/// ServerConfig is an instance of the class tested below; every other combination does
		/// nothing. The copy happens once, so it must run after CardType and ServerConfig are
		/// final. Changing CardType later does not reach the settings object again.
		/// </summary>
		public void BuidinternalSettings()
		{
			// patch binary keypac with Omron cards type.

			if ( m_ServerType == ServerCardType.svrLoyaltyVelveno  && m_ServerConfig is ConfigLoyaltyBritishAirwaysEcServer)
			{
				((ConfigLoyaltyBritishAirwaysEcServer)m_ServerConfig).CardType = m_CardType;
			}
		}

	

		/// <summary>
		/// Gives the display text for lists and the property grid, which is empty for a new object.
		/// </summary>
		public override string ToString()
		{
			return m_ExternalName ;
		}
		#region Properties
			
			/// <summary>
			/// Gets or sets server used for key cards.
			/// </summary>
			[XmlElement(typeof(ConfigInhovaServer),				ElementName="ConfigInhovaServer")]
			[XmlElement(typeof(ConfigOnityServer),				ElementName="ConfigOnityServer")]
			[XmlElement(typeof(ConfigVingCardServer),			ElementName="ConfigVingCardServer")]
			[XmlElement(typeof(ConfigVingCardRFID),				ElementName="ConfigVingCardRFID")]
			[XmlElement(typeof(ConfigSaflokServer),				ElementName="ConfigSaflokServer")]
			[XmlElement(typeof(ConfigAtlasServer),				ElementName="ConfigAtlasServer")]
			[XmlElement(typeof(ConfigLoyaltySolvatorServer),		ElementName="ConfigLoyaltySolvatorServer")]
			[XmlElement(typeof(ConfigLoyaltyAClubServer),		ElementName="ConfigLoyaltyAClubServer")]
			[XmlElement(typeof(ConfigLoyaltyPullmanServer),		ElementName="ConfigLoyaltyPullmanServer")]
			[XmlElement(typeof(ConfigLoyaltyVelvenoServer),		ElementName="ConfigLoyaltyVelvenoServer")]
			[XmlElement(typeof(ConfigLoyaltyAlnonorServer),	ElementName="ConfigLoyaltyAlnonorServer")]
			[XmlElement(typeof(ConfigLoyaltyBritishAirwaysEcServer),	ElementName="ConfigLoyaltyBritishAirwaysEcServer")]
			[XmlElement(typeof(ConfigDenyFontaineServer),		ElementName="ConfigDenyFontaineServer")]
			[XmlElement(typeof(ConfigISOServer),				ElementName="ConfigISOServer")]
			[XmlElement(typeof(ConfigMesserschmitt),			ElementName="ConfigMesserschmitt")]
			[XmlElement(typeof(ConfigOmnitec),					ElementName="ConfigOmnitec")]
			[XmlElement(typeof(ConfigInhovaRfid),				ElementName="ConfigInhovaRfid")]
			[XmlElement(typeof(ConfigNewKeyServer),				ElementName="ConfigNewKeyServer")]
			[XmlElement(typeof(ConfigSalto),					ElementName="ConfigSalto")]
			[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
			[DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
			[Description("Gets or sets server used for key cards.")]
			
			
			public object	ServerConfig
			{
			// The XmlElement list above maps each element name to one settings class. Loading
			// picks the class from the element name, and XmlSerializer fails when writing an
			// object whose class is not in the list.
			get	{return m_ServerConfig;  }
			set {m_ServerConfig = value; }
			}

		
		[XmlAttribute("ServerType")]
		[System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
		[Description("Gets or sets server used.")]
		
		public Fendevan.Common.ServerCardType ServerType
		{
			get{return m_ServerType;}
			set
			{
				// Assigning the current kind does nothing. For a new kind, an existing settings
				// object of the right class is kept; otherwise a new default object replaces it
				// and the old values are lost. Example: changing from svrIso to another kind and
				// back yields new ISO defaults, not the first ones. Because attributes are read
				// before elements on load, the ServerConfig element then overwrites whatever this
				// setter created.
				if(m_ServerType != value)
				{
					m_ServerType = value;
					switch (m_ServerType)
					{
						case ServerCardType.svrInhova:
						{
							if ( !( m_ServerConfig is ConfigInhovaServer ) ) 
							{	
								m_ServerConfig = new ConfigInhovaServer();
							}
							break;
						}
						case ServerCardType.svrOnity :
						{
							if ( !( m_ServerConfig is ConfigOnityServer ) ) 
							{	
								m_ServerConfig = new ConfigOnityServer();
							}
							break;
						}
						case ServerCardType.svrVingCard :
						{
							if ( !( m_ServerConfig is ConfigVingCardServer ) ) 
							{	
								m_ServerConfig = new ConfigVingCardServer();
							}
							break;
						}
						case ServerCardType.svrVingCardRFID :
						{
							if ( !( m_ServerConfig is ConfigVingCardRFID ) ) 
							{	
								m_ServerConfig = new ConfigVingCardRFID();
							}
							break;
						}
						case ServerCardType.svrSaflok :
						{
							if ( !( m_ServerConfig is ConfigSaflokServer ) ) 
							{	
								m_ServerConfig = new ConfigSaflokServer();
							}
							break;
						}
						case ServerCardType.svrAtlas :
						{
							if ( !( m_ServerConfig is ConfigAtlasServer ) ) 
							{	
								m_ServerConfig = new ConfigAtlasServer();
							}
							break;
						}
						case ServerCardType.svrLoyaltySolvator :
						{
							if ( !( m_ServerConfig is Fendevan.RKCC.Kernel.ConfigLoyaltySolvatorServer ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigLoyaltySolvatorServer();
							}
							break;
						}
						case ServerCardType.svrLoyaltyAClub :
						{
							if ( !( m_ServerConfig is ConfigLoyaltyAClubServer ) ) 
							{	
								m_ServerConfig = new ConfigLoyaltyAClubServer();
							}
							break;
						}
						case ServerCardType.svrLoyaltyPullman :
						{
							if ( !( m_ServerConfig is ConfigLoyaltyPullmanServer ) ) 
							{	
								m_ServerConfig = new ConfigLoyaltyPullmanServer();
							}
							break;
						}
						case ServerCardType.svrLoyaltyVelveno :
						{
							if ( !( m_ServerConfig is ConfigLoyaltyVelvenoServer ) ) 
							{	
								m_ServerConfig = new ConfigLoyaltyVelvenoServer();
							}
							break;							
						}
						case ServerCardType.svrLoyaltyAlnonor :
						{
							if ( !( m_ServerConfig is Fendevan.RKCC.Kernel.ConfigLoyaltyAlnonorServer ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigLoyaltyAlnonorServer();
							}
							break;
						}
						case ServerCardType.svrLoyaltyBritishAirwaysEc :
						{
							if ( !( m_ServerConfig is ConfigLoyaltyBritishAirwaysEcServer ) ) 
							{	
								m_ServerConfig = new ConfigLoyaltyBritishAirwaysEcServer();
							}
							break;
						}
						case ServerCardType.svrDenyFontaine :
						{
							if ( !( m_ServerConfig is ConfigDenyFontaineServer ) ) 
							{	
								m_ServerConfig = new ConfigDenyFontaineServer();
							}
							break;
						}
						case ServerCardType.svrMesserschmittRfid :
						{
							if ( !( m_ServerConfig is ConfigMesserschmitt ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigMesserschmitt();
							}
							break;
						}
						case ServerCardType.svrOmnitec :
						{
							if ( !( m_ServerConfig is ConfigOmnitec ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigOmnitec();
							}
							break;
						}
						case ServerCardType.svrInhovaRfid :
						{
							if ( !( m_ServerConfig is ConfigInhovaRfid ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigInhovaRfid();
							}
							break;
						}
						case ServerCardType.svrSalto :
						{
							if ( !( m_ServerConfig is ConfigSalto ) ) 
							{	
								m_ServerConfig = new Fendevan.RKCC.Kernel.ConfigSalto();
							}
							break;
						}
						// svrIso shares its branch with default, so any kind not listed above also
						// gets ISO settings.
						case ServerCardType.svrIso :default:
						{
							if ( !(m_ServerConfig is ConfigISOServer) ) 
							{	
								m_ServerConfig = new ConfigISOServer();
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets card type used.
		/// </summary>
		
		[XmlAttribute("CardType")]
		[Description("Gets or sets card type used.")]
		public Fendevan.Common.OmronCardType		CardType
		{
		// Stored as given. It reaches the server settings only through BuidinternalSettings.
		get	{return m_CardType; }
		set	{m_CardType = value;}
		}

		
		/// <summary>
		/// Used by ToString, and by InterfaceServerCardCfg to choose the active settings by name.
		/// Lookups pick the intended entry only if the name is unique among the loyalty entries.
		/// </summary>
		[XmlAttribute("ExternalName")]
		[Description("Gets or sets External Name used.")]
		public string ExternalName
		{
		get { return m_ExternalName; }
		set { m_ExternalName = value; }
		}

		[XmlAttribute("IsSimulated")]
		[Description("Gets or sets server is simulated.")]
		public bool IsSimulated
		{
		get { return m_isSimulated; }
		set { m_isSimulated = value; }
		}
		
		/// <summary>
		/// Virtual so ServerSettingsLoyalty can override it to always return ctNone and ignore
		/// writes. Both tracks default to ctNone here.
		/// </summary>
		[XmlAttribute("ExtraTrackReadOne")]
		[Description("Enable read one extra track from card.")]
		public virtual ISOType	ExtraTrackReadOne
		{
			get {return m_ExtraTrackReadOne ;}
			set {m_ExtraTrackReadOne =value; }
		}
		
		[XmlAttribute("ExtraTrackReadTwo")] 
		[Description("Enable read one second extra track from card.")]
		public virtual ISOType	ExtraTrackReadTwo
		{
			get {return m_ExtraTrackReadTwo ;}
			set {m_ExtraTrackReadTwo =value; }
		}


		#endregion Properties

	}



}
