/*
 * Holds simulation settings for bank cards: one default card, an editable array of extra cards,
 * and a delay between steps. The constructor sets every default, then XML deserialization
 * overwrites only the values present in the file. The default-card properties carry no XML
 * attributes, so the serializer writes them as child elements named after each property.
 * InfoDynamicSimBankCard is the array element type, and each of its instances takes a sequence
 * number from a shared counter to build its Name.
 */
using System.ComponentModel;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    [XmlType(IncludeInSchema = true)]
     [TypeConverter(typeof(ExpandableObjectConverter))]
	public class SimulationMonetique
	{
        public SimulationMonetique()
        {
            // Starting with an empty array rather than null lets callers iterate BankCards on a
            // fresh instance without a null check.
            m_DynamicFieldsBankCards = new InfoDynamicSimBankCard[0];

            m_sDefaultCardTrack2 = m_sDefaultCardOwnerName = m_sDefaultCardExp = m_sDefaultCardNumber = "";
            // The default delay is 2, in seconds according to the property's Description.
            m_iIntervalOperations = 2;
            m_sDefaultCardType = "VS";
            // A default card type code and a true PIN/chip flag are preset, and a settings file
            // can replace both.
            m_bDefaultCardIsPinChip = true;			
        }

        private string m_sDefaultCardOwnerName;
        public string DefaultCardOwnerName
        {
            get { return m_sDefaultCardOwnerName; }
            set { m_sDefaultCardOwnerName = value; }
        }

        private string m_sDefaultCardNumber;
        public string DefaultCardNo
        {
            get { return m_sDefaultCardNumber; }
            set { m_sDefaultCardNumber = value; }
        }

        private string m_sDefaultCardExp;
        public string DefaultCardExpDate
        {
            get { return m_sDefaultCardExp; }
            set { m_sDefaultCardExp = value; }
        }

        private string m_sDefaultCardTrack2;
        public string DefaultCardTrack2
        {
            get { return m_sDefaultCardTrack2; }
            set { m_sDefaultCardTrack2 = value; }
        }

        private string m_sDefaultCardType;
        public string DefaultCardType
        {
            get { return m_sDefaultCardType; }
            set { m_sDefaultCardType = value; }
        }

        private bool m_bDefaultCardIsPinChip;
        public bool DefaultCardIsPinChip
        {
            get { return m_bDefaultCardIsPinChip; }
            set { m_bDefaultCardIsPinChip = value; }
        }

        public override string ToString()
        {
            return "";
        }

        //--------------------------------------------------------------------------------
        private InfoDynamicSimBankCard[] m_DynamicFieldsBankCards;
        /// <summary>
        /// Collection of Simulated Bank Cards
        /// </summary>
        [Description("Collection of bank cards")]
        [XmlArray("BankCardsCollection", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("BankCard", typeof(InfoDynamicSimBankCard), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [Editor(typeof(CustomEditorCollection), typeof(UITypeEditor))]
        [UniqueKey("Number", "CD")]
        [TypeCollection(typeof(InfoDynamicSimBankCard))]
        public InfoDynamicSimBankCard[] BankCards
        {
            // The setter stores whatever array it receives, null included, without copying it.
            get { return m_DynamicFieldsBankCards; }
            set { m_DynamicFieldsBankCards = value; }
        }

        //--------------------------------------------------------------------------------
        private int m_iIntervalOperations;
        /// <summary>
        /// No range check is made, so any int, including zero or a negative value, is stored as
        /// given.
        /// </summary>
        [Description("Interval in seconds between different operations (eg: Insert card, reading, eject)")]
        public int IntervalOperations
        {
            get { return m_iIntervalOperations; }
            set { m_iIntervalOperations = value; }
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class InfoDynamicSimBankCard
    {
        /// <summary>
        /// The counter is static, so all instances share it and it is never reset. Each constructor
        /// call increments it and copies the result into lcounter. For example, three cards created
        /// in turn are named CreditCard1, CreditCard2 and CreditCard3, and a card built later, such
        /// as by a second deserialization, continues with CreditCard4.
        /// </summary>
        private static int counter = 0;
        private int lcounter = 0;

        public InfoDynamicSimBankCard()
        {
            counter++;
            lcounter = counter;
            m_sCardTrack2 = m_sCardExp = m_sCardNo = "";
        }

        [XmlIgnore]
        [Browsable(false)]
        public string Name
        {
            // The Name setter is empty, so assignments are ignored. The name is not serialized and
            // is hidden from the grid.
            get { return "CreditCard" + lcounter.ToString(); }
            set { }
        }


        private string m_sCardNo;
        [XmlAttribute(DataType = "string", AttributeName = "Number", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Number   // Number = Card No
        {
            get { return m_sCardNo; }
            set { m_sCardNo = value; }
        }


        private string m_sCardExp;
        [XmlAttribute(DataType = "string", AttributeName = "ExpDate", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ExpDate  // ExpDate = Exp date
        {
            get { return m_sCardExp; }
            set { m_sCardExp = value; }
        }


        private string m_sCardTrack2;
        [XmlAttribute(DataType = "string", AttributeName = "Track2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Track2  // Track2 = track 2
        {
            get { return m_sCardTrack2; }
            set { m_sCardTrack2 = value; }
        }


        /// <summary>
        /// Each card is labeled by its number, which is "" until Number is set.
        /// </summary>
        public override string ToString()
        {
            return m_sCardNo;
        }

    }
}
