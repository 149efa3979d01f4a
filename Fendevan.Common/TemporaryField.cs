using System.Xml.Serialization;
using System.ComponentModel;

namespace Fendevan.Common
{
	/// <summary>
	/// A temporare field, by value.
	/// </summary>
	[XmlType("TemporaryField")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TemporaryField
	{
		string m_NameProperty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public TemporaryField()
		{
			// Starts empty, so the NameProperty attribute is always written for a new field.
			m_NameProperty = "";
		}

		/// <summary>
		/// NameProperty of the field
		/// </summary>
		[XmlAttribute("NameProperty")]
		public string NameProperty
		{
			get { return m_NameProperty;}
			set	{m_NameProperty = value;}
		}

		/// <summary>
		/// For designer property
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Fixed caption shown in the property grid.
			return "Temporary Field";
		}
	}
}
