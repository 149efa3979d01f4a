/*
 * Describes one on-screen keyboard layout: a prefix plus a list of keys, each with a primary and a
 * secondary label. It serializes to XML with the prefix as an attribute and the keys as Key
 * elements inside Keys. The constructor fills a 30-key QWERTY layout, which deserialization or the
 * Keys setter can replace wholesale. ToString reads the prefix as a culture name to build a
 * readable label.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms.Design;
using Fendevan.Common.Converter;
using Fendevan.Common.Editors;
using System.Drawing.Design;

namespace Fendevan.Common
{
	/// <summary>
	/// ExpandableObjectConverter lets a property grid expand this object into its Prefix and Keys
	/// properties.
	/// </summary>
	[XmlTypeAttribute("KeybDetail"), System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))] 
	public class KeybDetail

	{
		/// <summary>
		/// Fills the slots by row: 0 to 9 hold Q to P, 10 to 18 hold A to L, 19 is a space, 20 to
		/// 26 hold Z to M, and 27 to 29 are empty strings. Every secondary label is a single space.
		/// </summary>
		public KeybDetail()

		{
            m_Prefix = "";

            // Build an array those 30 keys

            m_lstKeys = new Key[30];
            // A new array holds only nulls, so each slot needs its own Key before the label
            // assignments below, or they would throw.
            for (int i=0; i < m_lstKeys.Length; i++) 
                m_lstKeys[i] = new Key();

            // Standard keyboard
            //

            m_lstKeys[0].PrimaryKey   =  "Q";
            m_lstKeys[0].SecondaryKey = " ";

            m_lstKeys[1].PrimaryKey   =  "W";
            m_lstKeys[1].SecondaryKey = " ";

            m_lstKeys[2].PrimaryKey   =  "E";
            m_lstKeys[2].SecondaryKey = " ";

            m_lstKeys[3].PrimaryKey   =  "R";
            m_lstKeys[3].SecondaryKey = " ";

            m_lstKeys[4].PrimaryKey   =  "T";
            m_lstKeys[4].SecondaryKey = " ";

            m_lstKeys[5].PrimaryKey   =  "Y";
            m_lstKeys[5].SecondaryKey = " ";

            m_lstKeys[6].PrimaryKey   =  "U";
            m_lstKeys[6].SecondaryKey = " ";

            m_lstKeys[7].PrimaryKey   =  "I";
            m_lstKeys[7].SecondaryKey = " ";

            m_lstKeys[8].PrimaryKey   =  "O";
            m_lstKeys[8].SecondaryKey = " ";

            m_lstKeys[9].PrimaryKey   =  "P";
            m_lstKeys[9].SecondaryKey = " ";

            m_lstKeys[10].PrimaryKey   =  "A";
            m_lstKeys[10].SecondaryKey = " ";

            m_lstKeys[11].PrimaryKey   =  "S";
            m_lstKeys[11].SecondaryKey = " ";

            m_lstKeys[12].PrimaryKey   =  "D";
            m_lstKeys[12].SecondaryKey = " ";

            m_lstKeys[13].PrimaryKey   =  "F";
            m_lstKeys[13].SecondaryKey = " ";

            m_lstKeys[14].PrimaryKey   =  "G";
            m_lstKeys[14].SecondaryKey = " ";

            m_lstKeys[15].PrimaryKey   =  "H";
            m_lstKeys[15].SecondaryKey = " ";

            m_lstKeys[16].PrimaryKey   =  "J";
            m_lstKeys[16].SecondaryKey = " ";

            m_lstKeys[17].PrimaryKey   =  "K";
            m_lstKeys[17].SecondaryKey = " ";

            m_lstKeys[18].PrimaryKey   =  "L";
            m_lstKeys[18].SecondaryKey = " ";

            // Slot 19 is a single space, while slots 27 to 29 are empty strings; code comparing
            // PrimaryKey sees these as different values.
            m_lstKeys[19].PrimaryKey   =  " ";
            m_lstKeys[19].SecondaryKey = " ";

            m_lstKeys[20].PrimaryKey   =  "Z";
            m_lstKeys[20].SecondaryKey = " ";

            m_lstKeys[21].PrimaryKey   =  "X";
            m_lstKeys[21].SecondaryKey = " ";

            m_lstKeys[22].PrimaryKey   =  "C";
            m_lstKeys[22].SecondaryKey = " ";

            m_lstKeys[23].PrimaryKey   =  "V";
            m_lstKeys[23].SecondaryKey = " ";

            m_lstKeys[24].PrimaryKey   =  "B";
            m_lstKeys[24].SecondaryKey = " ";

            m_lstKeys[25].PrimaryKey   =  "N";
            m_lstKeys[25].SecondaryKey = " ";

            m_lstKeys[26].PrimaryKey   =  "M";
            m_lstKeys[26].SecondaryKey = " ";

            m_lstKeys[27].PrimaryKey   =  "";
            m_lstKeys[27].SecondaryKey = " ";

            m_lstKeys[28].PrimaryKey   =  "";
            m_lstKeys[28].SecondaryKey = " ";

            m_lstKeys[29].PrimaryKey   =  "";
            m_lstKeys[29].SecondaryKey = " ";


		}

        [XmlAttribute("Prefix")]
        public string Prefix
		{
			get { return m_Prefix; }
			set { m_Prefix = value; }
		}
		
        /// <summary>
        /// On reading XML, the serializer builds a fresh array from the Key elements and assigns it
        /// here, so a file with any other number of keys replaces the 30 defaults. A missing Keys
        /// element leaves the defaults in place.
        /// </summary>
        [XmlArray("Keys", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Key", typeof(Key), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
        [Editor(typeof(CustomKeyboardEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Key[] Keys
		{
			get {return m_lstKeys;}
			set {m_lstKeys = value;}
		}

        public override string ToString() 
        {
            try
            {
                // Interprets the prefix as a culture name; for fr-FR the result is {fr-FR - French
                // (France)}.
                System.Globalization.CultureInfo c = new System.Globalization.CultureInfo(m_Prefix);
                return "{" + m_Prefix + " - " + c.EnglishName + "}";
            }
            catch
            {
                // An unknown culture name or a null prefix makes CultureInfo throw, and that case
                // ends here.
                return "{Invalid prefix}";
            }
        }

		private string m_Prefix;
        private Key[] m_lstKeys;
	}


    /// <summary>
    /// Key
    /// </summary>
    [XmlTypeAttribute("Key")]
    public class Key
    {
        public Key()
        {
            // Both labels default to one space, so a freshly built Key has no null label.
            m_PrimaryKey = " ";
            m_SecondaryKey = " ";
        }

        [XmlAttribute("PrimaryKey")]
        public string PrimaryKey
		{
			get { return m_PrimaryKey; }
			set { m_PrimaryKey = value; }
		}
		
        [XmlAttribute("SecondaryKey")]
        public string SecondaryKey
		{
			get { return m_SecondaryKey; }
			set { m_SecondaryKey = value; }
		}

        /// <summary>
        /// Shows both labels in braces, for example {Q} { } for the first default slot.
        /// </summary>
        public override string ToString()
        {
            return "{" + m_PrimaryKey + "} {" + m_SecondaryKey + "}";
        }

        
        private string m_PrimaryKey;
        private string m_SecondaryKey;
    }
}
