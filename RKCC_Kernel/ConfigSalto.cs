/*
 * XML-serializable settings for one server kind: server address, port and encoder number, filled
 * with defaults by the constructor and overwritten by deserialization or the setters.
 */
using System.Xml.Serialization ;

namespace Fendevan.RKCC.Kernel
{
	[XmlType("ConfigSalto")]
	[XmlInclude(typeof(ConfigBaseServer))]
	public class ConfigSalto : ConfigBaseServer
	{
		#region variables
		private string m_ServerIP ;
		private int m_ServerPort ;
		private string m_EncoderNo;
        #endregion

        #region constructor
        public ConfigSalto()
		{
			// These defaults stay in effect for any attribute missing from the XML.
			m_ServerIP="127.0.0.1";
			m_ServerPort = 8159 ;
			m_EncoderNo = "EC90EN" ;
		}
		#endregion

        #region Properties
        /// <summary>
        /// Returns a fixed label whatever the settings hold.
        /// </summary>
        public override string ToString()
		{
			return "{Salto Settings}";
		}

		[XmlAttribute("ServerIP")]
		public string ServerIP{
			get{ return m_ServerIP;}
			set{ m_ServerIP = value;}
		}
        
		[XmlAttribute("ServerPort")]
		public int ServerPort
		{
			get { return m_ServerPort ;}
			set { m_ServerPort = value ;}
		}

		[XmlAttribute("EncoderNo")]
		public string EncoderNo
		{
			get { return m_EncoderNo;}
			set { m_EncoderNo = value;}
		}

		#endregion
	}
}
