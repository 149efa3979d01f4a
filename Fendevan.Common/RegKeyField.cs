using System.Xml.Serialization;
using System.ComponentModel;
using Fendevan.Common.Editors;

namespace Fendevan.Common
{
	/// <summary>
	/// A registry key field, by value.
	/// </summary>
	[XmlType("RegKeyField")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class RegKeyField
	{
		string m_RootName;
		
		string m_ValueName;

		string m_KeyName;

		/// <summary>
		/// RegKeyField constructor
		/// </summary>
		public RegKeyField()
		{
            // All three start empty rather than null, so every attribute is written for a new
            // field.
            m_KeyName = m_RootName = m_ValueName = "";
        }

		/// <summary>
		/// Root path in the registry for the key
		/// </summary>
		[TypeConverter( typeof( Fendevan.Common.Editors.RegistryHiveDesriptor ) )]
		[XmlAttribute("RootName")]
		public string RootName
		{
			// Passed as the hive to WrapRegistry.OpenKey by RegInfosBase.
			get { return m_RootName;}
			set	{m_RootName = value;}
		}

		/// <summary>
		/// Key on the registry
		/// </summary>
		[XmlAttribute("KeyName")]
		public string KeyName
		{
			get { return m_KeyName;}
			set	{m_KeyName = value;}
		}

		/// <summary>
		/// Value on the key to reference
		/// </summary>
		[XmlAttribute("ValueName")]
		public string ValueName
		{
			get { return m_ValueName;}
			set	{m_ValueName = value;}
		}

		/// <summary>
		/// Overidden virtual methode
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Shows only KeyName. Fields differing only in root or value name display the same.
			return "RegistryKeyField{" + m_KeyName + "}";
		}
	}
}
