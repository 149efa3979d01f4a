using System.Text ;
using System.Xml.Serialization ;
using System.ComponentModel ;

namespace Fendevan.RKCC.Kernel
{
	/// <summary>
	/// Configuration for adding new server.
	/// </summary>
	[XmlType("ConfigInhovaRfid")]
	[XmlInclude(typeof(ConfigBaseServer))]
	public class ConfigInhovaRfid : ConfigBaseServer
	{
		#region variables
		string serverIP ;
		int serverPort ;
		string idStation;
		int m_TimeOutCall ;
		bool encoderIsConnectedToKeyServer;
		#endregion

		#region constructor
		/// <summary>
		/// Constructor of ConfigInhovaRfid.
		/// </summary>
		public ConfigInhovaRfid( )
		{
            // These defaults apply only until XML deserialization overwrites them from the
            // attributes below.
            serverIP = "192.168.33.21";
			serverPort = 7777 ;
			idStation = "AAAAAAAA";
			// Assigning the field directly bypasses the 20-second minimum enforced by the
			// TimeOutCall setter.
			m_TimeOutCall = 60 ;//Time expressed in secundes
			encoderIsConnectedToKeyServer=true;//take in account the ServerIP and ServerPort
		}
		#endregion

		#region properties

		/// <summary>
		/// ServeurIP
		/// </summary>
		[Description( "The ip for InhovaRfid server." )]
		[XmlAttribute( "ServerIP" )]
		public string ServerIP
		{
			get{ return serverIP ;	}
			set{ serverIP = value ;	}
		}

		/// <summary>
		/// ServerPort
		/// </summary>
		[Description( "The port of the InhovaRfid server" )]
		[XmlAttribute( "ServerPort" )]
		public int ServerPort
		{
			get{ return serverPort ; }
			set{ serverPort = value ; }
		}

		/// <summary>
		/// The id of the station.
		/// </summary>
		[XmlAttribute("IdStation")]
		[Description("The id of the station.")]
		public string IdStation
		{	
			get { return idStation; } 
			set { idStation = value; }
		}

        /// <summary>
        /// Timeout for awaited response from the keyserver
        /// </summary>
        [Description("The number of seconds to wait for a response from the keyserver")]
        [XmlAttribute("TimeOutCall")]
        public int TimeOutCall
        {
            get { return m_TimeOutCall; }
            set
            {
                // Values under 20 seconds, including zero and negatives, are raised to 20. For
                // example, 5 becomes 20 and 45 stays 45.
                if (value < 20)
                    m_TimeOutCall = 20;
                else
                    m_TimeOutCall = value;

            }
        }
        /// <summary>
        /// The XML attribute name differs from both the property and the field. Keep
        /// "EncoderIsConectedToKeyServer" spelled as is, or existing files stop setting this flag.
        /// </summary>
        [Description("Encoder can be connected to Inhova server or to kiosk")]
        [XmlAttribute("EncoderIsConectedToKeyServer")]
        public bool EncoderIsDirectlyConnectedToKeyServer
        {
            get { return encoderIsConnectedToKeyServer; }
            set { encoderIsConnectedToKeyServer = value; }
        }
		#endregion

		/// <summary>
		/// Return the type of the network server( like RfidNetwork )
		/// </summary>
		/// <returns>/// The type of the network server( like RfidNetwork ).
		/// </returns>
		public override string ToString( )
		{
			// Returns a fixed label, not the server address.
			return "ConfigInhovaRfid" ;
		}

	} // end class
}
