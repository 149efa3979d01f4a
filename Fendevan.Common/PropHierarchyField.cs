using System.ComponentModel;
using System.Xml.Serialization;
using Fendevan.Common.Editors;

namespace Fendevan.Common
{
	/// <summary>
	/// Field bound by reflection - TYPE USED BY XMLSERIALIZER !
	/// </summary>
	[XmlType("PropHierarchyField")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class PropHierarchyField
	{
		/// <summary>
		/// Parent is XmlIgnore. After deserialization it stays null until the editor or owner sets
		/// it again.
		/// </summary>
		private object	m_pParent;

		/// <summary>
		/// Hierarchy for reflexion (Ex : Detail.Master.OtherObject1.OtherObject1.Property)
		/// </summary>
		private string m_PropHierarchy;

		/// <summary>
		/// Default constructor -  TYPE USED BY XMLSERIALIZER !
		/// </summary>
		public PropHierarchyField() : this(null)
		{
		}

		/// <summary>
		/// Constructor with parent reference = Container with properties
		/// </summary>
		/// <param name="pParent"></param>
		public PropHierarchyField(object pParent) 
		{
			// Empty rather than null, so a new field always serializes with a PropHierarchy
			// attribute.
			m_PropHierarchy = "";
			m_pParent = pParent;
		}

		/// <summary>
		/// Hierarchy for reflexion (Ex : Detail.Master.OtherObject1.OtherObject1.Property)
		/// </summary>
		[TypeConverter( typeof( Fendevan.Common.Editors.ObjectPropsDesriptor ) )]
		[LibrariesTarget("PMS_Kernel.dll", "Fendevan.Common.dll")]
		[BackScanTarget("Parent", "Parent", "BindClassType")]
		[XmlAttribute("PropHierarchy")]
		public string PropHierarchy
		{
			get {return m_PropHierarchy;}
			set
			{
				// The dotted path is stored as given and is not checked here against Parent.
				m_PropHierarchy = value;
			}
		}

		/// <summary>
		/// Valid and hide, it's for editor only
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public object Parent
		{
			get
			{
				return m_pParent;
			}
			set
			{
				m_pParent = value;
			}
		}

		/// <summary>
		/// Overided method, only for show a string better
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Fixed caption for the property grid. DictPropHierarchyField overrides it with its
			// own.
			return "Property Hierarchy Field";
		}
	}
}
