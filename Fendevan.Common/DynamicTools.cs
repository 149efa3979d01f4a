/*
 * Defines the configuration records that the XML serializer and the property grid both work with.
 * RegCardBind describes one card field, and ApplicationConfigTables holds DynamicTable entries,
 * each holding DynamicField entries. Each field keeps a polymorphic Item whose class follows
 * DynamicFieldType: changing the type swaps in a new item of the matching class, and hierarchy
 * items are tied back to their owning field. A table makes itself Parent of every field in a newly
 * assigned FieldsList, and its MaxLevel is the largest "[]" count that any field reports.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

using System.ComponentModel;
using System.Drawing.Design;

using Fendevan.Common.Editors;

namespace Fendevan.Common
{
	[TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("RegCardBind")]

	public class RegCardBind
	{
		/// <summary>
		/// Sets design defaults: optional, editable, visible and typed as System.String. All three
		/// strings start empty and DependingValues starts as an empty array rather than null.
		/// </summary>
		public RegCardBind()
		{
			m_Mandatory = false;
			m_Readonly  = false;
            m_Visible   = true;
			
			m_FieldType      = typeof(string).ToString();
			// Chained assignment: DictionaryCode, FieldName and FieldMaxValue all receive the same
			// "".
			m_DictionaryCode = 
			m_FieldName      =
			m_FieldMaxValue  = "";
			// Goes through the property, so an UnboundField item is created only if UNBOUNDFIELD
			// differs from the enum's default value; otherwise the change check in the setter
			// skips the switch and Item stays null.
			DynamicFieldType = DynamicFieldType.UNBOUNDFIELD;
            
            m_DynamicValue   = false;
            m_DependingField = "";
            m_DependingValues= new string[0];

            m_IndexVisible = 0;
		}

		/// <summary>
		/// Each XmlElement maps an element name to a concrete item class, so the serializer chooses
		/// the class from the element name when reading and from the runtime type when writing.
		/// </summary>
		[XmlElement("UnboundField",        typeof(UnboundField))]
        [XmlElement("TemporaryField",      typeof(TemporaryField))]
        [XmlElement("PropHierarchyField",  typeof(PropHierarchyField))]
        [XmlElement("DictPropHierarchyField",  typeof(DictPropHierarchyField))]
        [XmlElement("RegKeyField",         typeof(RegKeyField))]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Category("Design")]
		public object Item
		{
			get {return m_Item;}
			set 
			{
				m_Item=value;
				// Hierarchy items need a back reference to their owner. DictPropHierarchyField is
				// handled through the PropHierarchyField cast as well, so it has to be usable as
				// one. The setter also runs when the serializer assigns the element, so loaded
				// items get wired too.
				if(m_Item is PropHierarchyField || m_Item is DictPropHierarchyField) ((PropHierarchyField)m_Item).Parent = this;
			}
		}

		[XmlAttribute("DynamicFieldType")]
		[Category("Design"), RefreshProperties(RefreshProperties.All)]
        public DynamicFieldType DynamicFieldType
		{
			get{return m_DynamicFieldType;}
			set
			{
				// Assigning the current type is a no-op, which keeps the existing item and its
				// settings.
				if(m_DynamicFieldType != value)
				{
					m_DynamicFieldType=value;
					switch(m_DynamicFieldType)
					{
						// The is-checks keep an item that already has the right class. Only a
						// mismatched item is replaced, and hierarchy items are built with this
						// field as their owner.
						case DynamicFieldType.PROPHIERARCHYFIELD:		if(!(m_Item is PropHierarchyField))
																		m_Item = new PropHierarchyField(this);
																		break;

						case DynamicFieldType.DICTPROPHIERARCHYFIELD:	if(!(m_Item is DictPropHierarchyField))
																		m_Item = new DictPropHierarchyField(this);
																		break;

						case DynamicFieldType.REGKEYFIELD:				if(!(m_Item is RegKeyField))
																		m_Item = new RegKeyField();
																		break;
						
						case DynamicFieldType.UNBOUNDFIELD:				if(!(m_Item is UnboundField))
						                                                m_Item=new UnboundField();
																		break;

						case DynamicFieldType.TEMPORARYFIELD:			if(!(m_Item is TemporaryField))
						                                                m_Item=new TemporaryField();
						                                                break;
																		
						// Any value outside the five handled types clears the item.
						default: m_Item=null; break;
					}
				}
			}
		}
        [XmlAttribute("FieldMaxValue")]
        [Category("Design")]
		public string FieldMaxValue
		{
			get { return m_FieldMaxValue; }
			set { m_FieldMaxValue = value; }
		}

        [XmlAttribute("FieldType")]
		[TypeConverter(typeof(FieldTypeDesriptor))]
        [Category("Design")]
		public string FieldType
		{
			get {return m_FieldType;}
			set {m_FieldType=value;}
		}

        [XmlAttribute("FieldName")]
        [Category("Design")]
		public string FieldName
		{
			get {return m_FieldName;}
			set {m_FieldName=value;}
		}

        [Category("Design"), XmlAttribute("DictionaryCode")]
		[Editor(typeof(CodeDictionaryEditor), typeof(UITypeEditor))]
        [Location("FendevanResources.dll","FendevanResources.Resource_RegCard")]
		public string DictionaryCode
		{
			get {return m_DictionaryCode;}
			set {m_DictionaryCode=value;}
		}
		
		[Category("Behavior")]
		[XmlAttribute("Mandatory")]
		public bool Mandatory
		{
			get {return m_Mandatory;}
			set {m_Mandatory=value;}
		}

		[Category("Required fields and relations")]
		[XmlAttribute("DynamicValue")]
		public bool DynamicValue
		{
			get {return m_DynamicValue;}
			set {m_DynamicValue=value;}
		}

		[Category("Required fields and relations")]
		[XmlAttribute("DependingField")]
        public string DependingField
		{
			get {return m_DependingField;}
			set {m_DependingField=value;}
		}

		[Category("Required fields and relations")]
		[TypeCollection(typeof(string)), UniqueKey(true), 
		Editor( typeof(CustomEditorCollection), typeof(UITypeEditor) ),
		XmlArray ("DependingValues", Form=System.Xml.Schema.XmlSchemaForm.Unqualified),
		XmlArrayItem ( "Val", typeof (string), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false) ]
        public string[] DependingValues
		{
			get {return m_DependingValues;}
			set {m_DependingValues=value;}
		}

		[Category("Behavior")]
		[XmlAttribute("Readonly")]
		public bool Readonly
		{
			get {return m_Readonly;}
			set {m_Readonly=value;}
		}

        [Category("Behavior")]
        [XmlAttribute("Visible")]
        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; }
        }

		[Category("Behavior")]
		[XmlAttribute("IndexVisible")]
		public int IndexVisible
		{
			get {return m_IndexVisible;}
			set {m_IndexVisible=value;}
		}

		/// <summary>
		/// Runtime-only back reference to the owning table, set by that table's FieldsList setter;
		/// it is never written to XML.
		/// </summary>
		[XmlIgnore,Browsable(false)]
		public object Parent
		{
			get {return m_pParent;}
			set {m_pParent=value;}
		}
		public override string ToString()
		{
			return "RegCardField{"+m_FieldName+"}";
		}
		/// <summary>
		/// Counts the "[]" markers in the hierarchy path, for example "Rooms[].Beds[].Code" gives
		/// 2. It returns 0 unless the declared type and the item's class agree on one of the two
		/// hierarchy kinds, and also when the path is empty.
		/// </summary>
		public int GetMaxLevel()
		{
			int max=0;
			if( ((DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD) && (m_Item is PropHierarchyField)) ||
			    ((DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD) && (m_Item is DictPropHierarchyField)) )
			{
				PropHierarchyField phf=(PropHierarchyField)m_Item;
				string sPropH=phf.PropHierarchy;
				
				if(sPropH.Length==0) return max;
				
				bool bFind=false;
				int iPos=0;

				do
				{
					// Searches from iPos. After each hit, iPos moves one character on so the next
					// search starts past this '[' and every marker is counted once.
					iPos=sPropH.IndexOf("[]",iPos);
					if(iPos!=-1) {bFind=true;iPos++;max++;}
					else bFind=false;
				}
				while(bFind);
			}
			return max;
		}

      object m_pParent = null;

		object              m_Item;
		DynamicFieldType    m_DynamicFieldType;
		
		string m_FieldType;
		string m_DictionaryCode;
		string m_FieldName;
		string m_FieldMaxValue;

		bool   m_Mandatory;
		bool   m_Readonly, m_Visible;
		
		bool   m_DynamicValue;
		string m_DependingField;
		string[] m_DependingValues;

		int m_IndexVisible;
	}

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("ApplicationConfigTables")]
    public class ApplicationConfigTables
    {
        public ApplicationConfigTables()
        {
            m_ApplicationName="";
        }

        [XmlAttribute("ApplicationName")]
        [Category("Design")]
        public string ApplicationName 
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }

        [Category("Design"), Description("Custom dynamic table collection from application.")]
        [TypeCollection(typeof(DynamicTable)), UniqueKey("TableName","Table"), 
            Editor( typeof(CustomEditorCollection), typeof(UITypeEditor) )]
        [XmlArrayItem("TablesList",IsNullable=false)]
        public DynamicTable[] TablesList
        {
            get { return m_TablesList; }
            set { m_TablesList = value; }
        }

        /// <summary>
        /// Linear scan using case-sensitive ordinal string equality; the first table with a
        /// matching name wins. Returns null when the list is null or empty, or when nothing
        /// matches.
        /// </summary>
        public DynamicTable GetDynamicTable(string sTableName)
        {
            if(TablesList==null || TablesList.Length == 0) return null;

			foreach(DynamicTable dt in TablesList)
				if(dt.TableName == sTableName) return dt;
		
			return null;
        }


		string m_ApplicationName;
		DynamicTable[] m_TablesList;

    }

	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("DynamicTable")]
	public class DynamicTable
	{
		/// <summary>
		/// Both strings start empty. The fill mode starts as Simple and many records are not
		/// expected.
		/// </summary>
		public DynamicTable()
		{
			m_BindClassType=m_TableName="";
			m_FillMode=FillMode.Simple;
            m_ManyRecsExpected = false;
		}

		[Category("Bind"), 
		LibrariesTarget("PMS_Kernel.dll","Fendevan.Common.dll"),
		XmlAttribute("BindClassType"), TypeConverter(typeof(ObjectBindDesriptor))]
		public string BindClassType
		{
			get	{ return m_BindClassType; }
			set { m_BindClassType = value; }
		}

		[Category("Bind")]
		[XmlAttribute("TableName")]
		public string TableName
		{
			get	{ return m_TableName; }
			set { m_TableName = value; }
		}

        [Category("Behavior"), XmlAttribute("FillMode")]
		public FillMode FillMode
		{
			get	{ return m_FillMode; }
			set { m_FillMode = value; }
		}

        [Category("Behavior"), XmlAttribute("ManyRecsExpected")]
        public bool ManyRecsExpected
        {
            get { return m_ManyRecsExpected; }
            set { m_ManyRecsExpected = value; }
        }

		/// <summary>
		/// The deepest "[]" nesting over all fields, found by calling DynamicField.GetMaxLevel on
		/// each; 0 when the list is null or empty. It is excluded from XML because it is always
		/// recomputed.
		/// </summary>
		[XmlIgnore,Browsable(false)]
		public int MaxLevel
		{
			get
			{
				int max=0;
				if(m_FieldsList!=null && m_FieldsList.Length!=0) 
					foreach(DynamicField f in m_FieldsList) max = Math.Max( f.GetMaxLevel(), max );
				return max;
			}
		}


        [Category("Fields"),Description("Custom dynamic fields collection from table."),
		TypeCollection(typeof(DynamicField)), UniqueKey("FieldName","Field"), SetParent,
		Editor( typeof(CustomEditorCollection), typeof(UITypeEditor) ), 
		XmlArrayItem("FieldsList",IsNullable=false)]
        public DynamicField[] FieldsList
        {
			get{ return m_FieldsList; }
			set
			{
                // Reference comparison: reassigning the same array does nothing, so fields added
                // to it in place are not re-parented. Null entries are skipped while the new
                // fields are parented.
                if (m_FieldsList != value)
                {
                    m_FieldsList = value;
                    if (m_FieldsList != null && m_FieldsList.Length != 0)
                        foreach (DynamicField df in m_FieldsList) if (df != null) df.Parent = this;
                }
			}
		}

        /// <summary>
        /// Exact, case-sensitive match on FieldName; false for a null or empty list.
        /// </summary>
        public bool HasField(string pFieldName)
        {
            if ((this.FieldsList == null) || (this.FieldsList.Length == 0)) return false;
            foreach (DynamicField df in this.FieldsList)
                if (df.FieldName == pFieldName) return true;
            return false;
        }
		public override string ToString()
		{
			return "DynamicTable{"+m_TableName+"}";
		}
		
		DynamicField[] m_FieldsList;

		bool m_ManyRecsExpected;

		string    m_BindClassType;
		FillMode m_FillMode;
		string    m_TableName;

	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	[XmlType("DynamicField")]
	public class DynamicField
	{
		public DynamicField():this(null){}
		/// <summary>
		/// ReadOnly starts true and is cleared by the DynamicFieldType setter when it selects an
		/// unbound or temporary type. As in RegCardBind, that setter acts only if UNBOUNDFIELD
		/// differs from the enum default.
		/// </summary>
		public DynamicField(object pParent)
		{
			m_FieldType=typeof(string).ToString();
			m_FieldName="";
            
			m_ReadOnly=true;
			m_Parent = pParent;

			DynamicFieldType = DynamicFieldType.UNBOUNDFIELD;
		}

		[XmlIgnore, Browsable(false)] 
		public object Parent
		{
			get {return m_Parent;}
			set {m_Parent = value;}
		}

		[Category("Dynamic Bind")]
        [XmlElement("UnboundField", typeof(UnboundField))]
        [XmlElement("TemporaryField", typeof(TemporaryField))]
        [XmlElement("PropHierarchyField", typeof(PropHierarchyField))]
		[XmlElement("DictPropHierarchyField", typeof(DictPropHierarchyField))]
        [XmlElement("RegKeyField", typeof(RegKeyField))]
        [TypeConverter(typeof(ExpandableObjectConverter))]
		public object Item
		{
			get {return m_Item;}
			// A null item makes the field editable. Hierarchy items get this field as Parent
			// through the same PropHierarchyField cast that RegCardBind uses.
			set {m_Item=value;
				if(m_Item==null) m_ReadOnly=false;
				else if((m_Item is PropHierarchyField) || (m_Item is DictPropHierarchyField)) ((PropHierarchyField)m_Item).Parent = this;
			}
		}

		[Category("Dynamic Bind")]
		[XmlAttribute("DynamicFieldType")]
		[RefreshProperties(RefreshProperties.All)]
        public DynamicFieldType DynamicFieldType
		{
			get{return m_DynamicFieldType;}
			set
			{
				if(m_DynamicFieldType != value)
				{
					m_DynamicFieldType=value;
					switch(m_DynamicFieldType)
					{
						case DynamicFieldType.PROPHIERARCHYFIELD:		if(!(m_Item is PropHierarchyField))
																		m_Item = new PropHierarchyField(this);
																		break;

						case DynamicFieldType.DICTPROPHIERARCHYFIELD:	if(!(m_Item is DictPropHierarchyField))
																		m_Item = new DictPropHierarchyField(this);
																		break;

						case DynamicFieldType.REGKEYFIELD:				if(!(m_Item is RegKeyField))
																		m_Item = new RegKeyField();
																		break;

						// The new-item assignment is the only statement under the if. The ReadOnly
						// reset below runs on every switch to UNBOUNDFIELD, whether or not the
						// item was replaced.
						case DynamicFieldType.UNBOUNDFIELD:				if(!(m_Item is UnboundField)) 
                                                                        m_Item = new UnboundField();
                                                                        m_ReadOnly=false;
																		break;

						// The same applies here: switching to a temporary field always clears
						// ReadOnly. Switching to hierarchy or registry-key types leaves ReadOnly
						// as it was.
						case DynamicFieldType.TEMPORARYFIELD:			if(!(m_Item is TemporaryField)) 
																		m_Item = new TemporaryField();
																		m_ReadOnly=false;
                                                                        break;
																		
						default: m_Item=null; break;
					}
				}
			}
		}

        [Category("Dynamic Bind")]
        [XmlAttribute("FieldName")]
        public string FieldName
		{
			get {return m_FieldName;}
			set {m_FieldName=value;}
		}

		[Category("Dynamic Bind")]
        [XmlAttribute("FieldType")]
        [TypeConverter(typeof(FieldTypeDesriptor))]
        public string FieldType
		{
			get {return m_FieldType;}
			set {m_FieldType=value;}
		}

        [Category("Dynamic Bind")]
        [XmlAttribute("ReadOnly")]
        public bool ReadOnly
		{
			get {return m_ReadOnly;}
			set {m_ReadOnly=value;}
		}

		/// <summary>
		/// Same counting as RegCardBind.GetMaxLevel. For example, a DICTPROPHIERARCHYFIELD whose
		/// path is "A[]" gives 1, and any other type gives 0.
		/// </summary>
		public int GetMaxLevel()
		{
			int max=0;
			if( ((DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD) && (m_Item is PropHierarchyField)) ||
				((DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD) && (m_Item is DictPropHierarchyField)) )
			{
				PropHierarchyField phf=(PropHierarchyField)m_Item;
				string sPropH=phf.PropHierarchy;
				
				if(sPropH.Length==0) return max;
				
				bool bFind=false;
				int iPos=0;

				do
				{
					iPos=sPropH.IndexOf("[]",iPos);
					if(iPos!=-1) {bFind=true;iPos++;max++;}
					else bFind=false;
				}
				while(bFind);
			}
			return max;
		}

		public override string ToString()
		{
			return "DynamicField{"+m_FieldName+"}";
		}

		object m_Parent;
		
		object m_Item;

		DynamicFieldType	m_DynamicFieldType;
		
		string			m_FieldName;
		string			m_FieldType;

		bool m_ReadOnly;
	}
}
