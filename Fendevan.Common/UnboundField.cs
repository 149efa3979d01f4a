using System.Xml.Serialization;
using System.ComponentModel;

namespace Fendevan.Common
{
	/// <summary>
	/// A class representing a value wich is not bound to any dictionary.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("UnboundField")]
	public class UnboundField
	{
		private string m_DefaultValue;

		/// <summary>
		/// Default constructor
		/// </summary>
		public UnboundField()
		{
			// Starts empty, so the DefaultValue attribute is always written for a new field.
			m_DefaultValue = "";
		}

		/// <summary>
		/// Get/set the value
		/// </summary>
		[XmlAttribute("DefaultValue")]
		public string DefaultValue
		{
			get { return m_DefaultValue;}
			set {m_DefaultValue = value;}
		}

		/// <summary>
		/// Overided ToString (for designer property)
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Fixed caption shown in the property grid.
			return "Unbound Field";
		}
	}
}
