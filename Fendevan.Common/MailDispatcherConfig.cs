using System.Xml.Serialization;
using System.Collections;

namespace Fendevan.Common
{
	/// <summary>
	/// Summary description for MailDispatcherConfig.
	/// </summary>
	/// <example>
	///		<MailDispatcherConfig SMTPServer="10.100.15.86" 
	///			UseAuthentification="False">
	///			<MailAddresses>	
	///			</MailAddresses>
	///		</MailDispatcherConfig>
	/// </example>
	[XmlType("MailDispatcherConfig")]
	public class MailDispatcherConfig
	{
		#region MEMBERS
		/// <summary>
		/// Only the MailAddress element name and the attribute names below appear in the XML.
		/// Renaming them would stop existing files from loading those settings.
		/// </summary>
		private ArrayList	mMailAddresses		= null;
		/// <summary>
		/// String settings start empty, so an unconfigured instance serializes with empty
		/// attributes rather than omitting them.
		/// </summary>
		private string		mSMTPServer			= string.Empty;
		private bool		mUseAuthentication	= false;
		private bool		mUseSSL				= false;
		private string		mUsername			= string.Empty;
		private string		mPassword			= string.Empty;
		#endregion 

		#region INITIALISATION
		/// <summary>
		/// Constructor, allocate memory
		/// </summary>
		public MailDispatcherConfig()
		{
			// Created here so a document without MailAddresses still yields an empty list rather
			// than null.
			mMailAddresses = new ArrayList();
		}//MailDispatcherConfig()
		#endregion 

		#region PROPERTIES
		/// <summary>
		/// Mail Addresses
		/// </summary>
		[XmlArrayItem("MailAddress", typeof(string)), 
		XmlArray("MailAddresses")]
		public ArrayList MailAddresses
		{
			get {return mMailAddresses;}
			set {mMailAddresses = value;}
		}//MailAddresses()

		/// <summary>
		/// SMTPServer
		/// </summary>
		[XmlAttribute("SMTPServer")]
		public string SMTPServer
		{
			get {return mSMTPServer;}
			set {mSMTPServer = value;}
		}//SMTPServer()

		/// <summary>
		/// Use authentication (TRUE / FALSE)
		/// </summary>
		[XmlAttribute("UseAuthentification")]
		public bool UseAuthentication
		{
			// The property name differs from its XML attribute "UseAuthentification". Files must
			// use the attribute spelling.
			get {return mUseAuthentication;}
			set {mUseAuthentication = value;}
		}//UseAuthentication()

		/// <summary>
		/// Use SSL (TRUE / FALSE)
		/// </summary>
		[XmlAttribute("UseSSL")]
		public bool UseSSL
		{
			// XmlSerializer reads these booleans as xs:boolean: true, false, 1 or 0.
			get {return mUseSSL;}
			set {mUseSSL = value;}
		}//UseSSL()

		/// <summary>
		/// Username
		/// </summary>
		[XmlAttribute("Username")]
		public string Username
		{
			get {return mUsername;}
			set {mUsername = value;}
		}//Username()

		/// <summary>
		/// Password
		/// </summary>
		[XmlAttribute("Password")]
		public string Password
		{
			get {return mPassword;}
			set {mPassword = value;}
		}//Password()
		#endregion
	}
}
