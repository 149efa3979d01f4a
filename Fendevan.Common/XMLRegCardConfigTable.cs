/*
 * Holds a card grid layout in two forms. RegCardConfigTable is the editing model and keeps its
 * font as a System.Drawing.Font. XMLRegCardConfigTable has the same XML type name but stores the
 * font as plain XMLFont values that the XmlSerializer can write. To save, call BindObjects and
 * then SerializeObject; to load, call DeSerializeObject and then UnbindObjects. The FieldsList
 * array moves between the two by reference, and each assignment re-parents its RegCardBind entries
 * to the receiving table. RegCardFieldComparer orders fields by IndexVisible.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;

using Fendevan.Common.Editors;

namespace Fendevan.Common
{
    /// <summary>
    /// Orders RegCardBind objects by ascending IndexVisible with the invariant comparer. For
    /// example, 2 against 5 gives a negative result, so the field with 2 comes first. Both
    /// arguments are cast, so only RegCardBind instances may be compared.
    /// </summary>
    public class RegCardFieldComparer : IComparer 
    {
        int IComparer.Compare(Object x, Object y)
        {
            return Comparer.DefaultInvariant.Compare( ((RegCardBind) x).IndexVisible, ((RegCardBind) y).IndexVisible );
        }
    }

    [XmlType("RegCardConfigTable")]
    public class RegCardConfigTable
    {
        private string m_ApplicationName;
        private string m_TableName;
        private string m_BindClassType;
        private RegCardBind[] m_FieldsList;
        private int m_RowHeight = 20; 
        /// <summary>
        /// Default grid font is 10-point Arial. XMLFont's defaults are set to match it.
        /// </summary>
        private Font m_Font = new Font("Arial", 10);

        public RegCardConfigTable()
        {
            m_ApplicationName =
            m_TableName =
            m_BindClassType = "";
        }

        [Category("Design"),  Description("Application info name")]
        [XmlAttribute("ApplicationName")]
        public string ApplicationName
        {
            get {return m_ApplicationName;}
            set {m_ApplicationName=value;}
        }

        [Category("Design"), Description("Table name")]
        [XmlAttribute("TableName")]
        public string TableName
        {
            get {return m_TableName;}
            set {m_TableName=value;}
        }

        [Category("Design"), Description("Source base object bind"), 
        LibrariesTarget("PMS_Kernel.dll", "Fendevan.Common.dll"),
        XmlAttribute("BindClassType"), TypeConverter(typeof(ObjectBindDesriptor))]
        public string BindClassType
        {
            get {return m_BindClassType;}
            set {m_BindClassType=value;}
        }

        /// <summary>
        /// Largest GetMaxLevel over the card fields; 0 for a null or empty list.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public int MaxLevel
        {
            get
            {
                int max=0;
                if(m_FieldsList!=null && m_FieldsList.Length!=0) 
                    foreach(RegCardBind f in m_FieldsList) max = Math.Max( f.GetMaxLevel(), max );
                return max;
            }
        }

        [Category("Fields"), Description("Custom dynamic fields collection from table."),
        TypeCollection(typeof(RegCardBind)), UniqueKey("FieldName", "Field"), SetParent,
        Editor( typeof(CustomEditorCollection), typeof(UITypeEditor) ),
        XmlArrayItem("Fields", IsNullable=false)]
        public RegCardBind[] FieldsList
        {
            get {return m_FieldsList;}
            set 
            {
                // As in DynamicTable, only a different array reference triggers the assignment and
                // the re-parenting, and null entries are skipped.
                if(m_FieldsList!=value)
                {
                    m_FieldsList = value;
                    if(m_FieldsList!=null && m_FieldsList.Length!=0)
                        foreach(RegCardBind rb in m_FieldsList)
                            if(rb!=null) rb.Parent = this;
                }
            }
        }
        

        [Category("Design")]
        [XmlAttribute("RowHeight")]
        public int RowHeight 
        {
            get { return m_RowHeight; }
            set { m_RowHeight = value; }
        }

        [Category("Design")]
        [XmlAttribute("GridFont")]
        public Font GridFont
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

    }

    /// <summary>
    /// Flat, attribute-only copy of the Font constructor arguments. Public fields are used so that
    /// the XmlSerializer writes each one as an attribute.
    /// </summary>
    [XmlType("FontXML")]
    public class XMLFont
    {
        [XmlAttribute("FontfamilyName")]
        public string m_FontfamilyName;
        [XmlAttribute("FontemSize")]
        public float  m_FontemSize;
        [XmlAttribute("Fontstyle")]
        public FontStyle m_Fontstyle;
        [XmlAttribute("Fontunit")]
        public GraphicsUnit m_Fontunit;
        [XmlAttribute("FontgdiCharSet")]
        public byte    m_FontgdiCharSet;

        /// <summary>
        /// Defaults describe a regular 10-point Arial font, matching RegCardConfigTable's default
        /// GridFont.
        /// </summary>
        public XMLFont()
        {
            m_FontfamilyName = "Arial";
            m_FontemSize     = 10.0f;
            m_Fontstyle      = System.Drawing.FontStyle.Regular;
            m_Fontunit       = System.Drawing.GraphicsUnit.Point;
            m_FontgdiCharSet = 0;
        }
        

    }

    /// <summary>
    /// Uses the same XML type name as RegCardConfigTable, so both describe the same element shape.
    /// This class is the one actually passed to the serializer.
    /// </summary>
    [XmlType("RegCardConfigTable")]
    public class XMLRegCardConfigTable
    {
        private string m_ApplicationName;
        private string m_TableName;
        private string m_BindClassType;
        private RegCardBind[] m_FieldsList;
        private int m_RowHeight = 20;
        private XMLFont m_Font = new XMLFont();

        public XMLRegCardConfigTable()
        {
            m_ApplicationName =
            m_TableName =
            m_BindClassType = "";
        }

        [Category("Design"), Description("Application info name")]
        [XmlAttribute("ApplicationName")]
        public string ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }

        [Category("Design"), Description("Table name")]
        [XmlAttribute("TableName")]
        public string TableName
        {
            get { return m_TableName; }
            set { m_TableName = value; }
        }

        [Category("Design"), Description("Source base object bind"),
        LibrariesTarget("PMS_Kernel.dll", "Fendevan.Common.dll"),
        XmlAttribute("BindClassType"), TypeConverter(typeof(ObjectBindDesriptor))]
        public string BindClassType
        {
            get { return m_BindClassType; }
            set { m_BindClassType = value; }
        }

        [XmlIgnore, Browsable(false)]
        public int MaxLevel
        {
            get
            {
                int max = 0;
                if (m_FieldsList != null && m_FieldsList.Length != 0)
                    foreach (RegCardBind f in m_FieldsList) max = Math.Max(f.GetMaxLevel(), max);
                return max;
            }
        }

        [Category("Fields"), Description("Custom dynamic fields collection from table."),
        TypeCollection(typeof(RegCardBind)), UniqueKey("FieldName", "Field"), SetParent,
        Editor(typeof(CustomEditorCollection), typeof(UITypeEditor)),
        XmlArrayItem("Fields", IsNullable = false)]
        public RegCardBind[] FieldsList
        {
            get { return m_FieldsList; }
            set
            {
                if (m_FieldsList != value)
                {
                    m_FieldsList = value;
                    if (m_FieldsList != null && m_FieldsList.Length != 0)
                        foreach (RegCardBind rb in m_FieldsList)
                            if (rb != null) rb.Parent = this;
                }
            }
        }

        [Category("Design"), XmlAttribute("RowHeight")]
        public int RowHeight
        {
            get { return m_RowHeight; }
            set { m_RowHeight = value; }
        }


        [XmlElement("GridFont", typeof(XMLFont)), TypeConverter(typeof(ExpandableObjectConverter))]
        public XMLFont XMLGridFont
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        /// <summary>
        /// Creates or overwrites the file and writes this object as XML. A new serializer is built
        /// on every call.
        /// </summary>
        public void SerializeObject(string filename)
        {
            using (TextWriter writer = new StreamWriter(filename))
            {
                XmlSerializer xsl = new XmlSerializer(typeof(XMLRegCardConfigTable));
                xsl.Serialize(writer, this);
                writer.Close();
            }
        }
        /// <summary>
        /// Reads a whole XMLRegCardConfigTable back from the file. A missing file or malformed XML
        /// surfaces as the usual StreamReader or XmlSerializer exceptions.
        /// </summary>
        public static XMLRegCardConfigTable DeSerializeObject(string filename)
        {
            using (TextReader reader = new StreamReader(filename))
            {
                XmlSerializer xsl = new XmlSerializer(typeof(XMLRegCardConfigTable));
                XMLRegCardConfigTable _ValRef = (XMLRegCardConfigTable)xsl.Deserialize(reader);
                reader.Close();
                return _ValRef;
            }
        }
        /// <summary>
        /// Copies everything from the editing model. The font is split into its constructor parts,
        /// and GetName(0) takes the family name for the neutral language. Assigning FieldsList
        /// shares the same RegCardBind objects and makes this object their Parent.
        /// </summary>
        public void BindObjects(RegCardConfigTable pValRef)
        {
            XMLGridFont.m_FontfamilyName = pValRef.GridFont.FontFamily.GetName(0);
            XMLGridFont.m_FontemSize     = pValRef.GridFont.Size;
            XMLGridFont.m_Fontstyle      = pValRef.GridFont.Style;
            XMLGridFont.m_Fontunit       = pValRef.GridFont.Unit;
            XMLGridFont.m_FontgdiCharSet = pValRef.GridFont.GdiCharSet;
            RowHeight                    = pValRef.RowHeight;
            BindClassType                = pValRef.BindClassType;
            TableName = pValRef.TableName;
            FieldsList = pValRef.FieldsList;
            ApplicationName = pValRef.ApplicationName;
        }
        /// <summary>
        /// Rebuilds the editing model, creating a new Font from the stored parts. Because the new
        /// table's FieldsList starts null, assigning a non-empty list always re-parents the shared
        /// RegCardBind objects to the returned table.
        /// </summary>
        public RegCardConfigTable UnbindObjects()
        {
            RegCardConfigTable pValRef = new RegCardConfigTable();
            pValRef.GridFont       = new Font(XMLGridFont.m_FontfamilyName,
                                              XMLGridFont.m_FontemSize,
                                              XMLGridFont.m_Fontstyle,
                                              XMLGridFont.m_Fontunit,
                                              XMLGridFont.m_FontgdiCharSet);
            pValRef.RowHeight      = RowHeight;
            pValRef.BindClassType  = BindClassType;
            pValRef.TableName      = TableName;
            pValRef.FieldsList     = FieldsList;
            pValRef.ApplicationName = ApplicationName;
            return pValRef;
        }
    }
}
