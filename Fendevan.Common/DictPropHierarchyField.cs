using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using Fendevan.Common.Editors;

namespace Fendevan.Common
{
	/// <summary>
	/// Field bound by reflection to a dictionary - TYPE USED BY XMLSERIALIZER !
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("DictPropHierarchyField")]
	public class DictPropHierarchyField : PropHierarchyField
	{
		/// <summary>
		/// Identifier of the dictionary to use
		/// </summary>
		private string m_DictionarId;

		/// <summary>
		/// Default constructor -  TYPE USED BY XMLSERIALIZER !
		/// </summary>
		public DictPropHierarchyField() : this(null)
		{
		}

		/// <summary>
		/// Constructor with parent reference = Container with properties
		/// </summary>
		/// <param name="pParent"></param>
		public DictPropHierarchyField(object pParent) : base(pParent)
		{
			// Starts empty rather than null, so XmlSerializer always writes a DictionarId
			// attribute for a new field; assigning null later through the property drops it.
			m_DictionarId = "";
		}

		/// <summary>
		/// Identifier of the dictionary to use
		/// </summary>
		[XmlAttribute("DictionarId")]
		[Editor(typeof(CodeDictionaryEditor) , typeof( UITypeEditor ) )]
		[Location( @"FendevanResources.dll" , @"FendevanResources.Resource_Captions" )]
		[Category("Design")]
		public string DictionarId
		{
			get {return m_DictionarId;}
			set {m_DictionarId = value;}
		}

		/// <summary>
		/// Overided methode, only for see a better string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Fixed caption for the property grid. It differs from the base class caption, so the
			// two field kinds can be told apart in the designer.
			return "Dictionary Property Hierarchy Field";
		}

	}
}
