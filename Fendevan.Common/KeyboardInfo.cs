/*
 * Wraps a list of keyboard layouts for XML and the property grid. The layouts serialize as
 * Keyboard elements inside a KeyboardCollection element, and the list starts as an empty array
 * rather than null.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using Fendevan.Common.Converter;
using Fendevan.Common.Editors;
using System.Drawing.Design;

namespace Fendevan.Common
{
    /// <summary>
    /// Structure handling keybs
    /// 
    /// </summary>
    [XmlTypeAttribute("KeyboardInfo"), System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter)) ] 
    public class KeyboardInfo
    {
        public KeyboardInfo()
        {
            m_Keybs = new KeybDetail[0];
        }

        public override string ToString()
        {
            // Shows the layout count, for example Count: 3; a null array, which the setter allows,
            // reads as Count: 0.
            return "Count: " + (m_Keybs != null ? m_Keybs.Length.ToString() : "0");
        }

        [XmlArray("KeyboardCollection", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Keyboard",typeof(KeybDetail), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [Editor(typeof(CustomEditorCollection), typeof(System.Drawing.Design.UITypeEditor)), UniqueKey("Prefix","pre"),TypeCollection(typeof(Fendevan.Common.KeybDetail))]	
        public KeybDetail[] KeyboardsDetails
        {
            get { return m_Keybs; }
            set { m_Keybs = value; }
        }
        

        private KeybDetail[] m_Keybs;
    }

}
