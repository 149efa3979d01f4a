/*
 * Holds settings for a simulated Omron encoder: two string lists of room-key and fidelity cards, a
 * default value read for each kind, and a delay between steps. The constructor sets empty arrays,
 * empty strings and an interval of 3. Each list is written as a wrapper element with one child
 * element per string.
 */
using System.ComponentModel;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    [XmlType(IncludeInSchema = true)]
     [TypeConverter(typeof(ExpandableObjectConverter))]
	public class SimulationOmronEncoder
	{
        public SimulationOmronEncoder()
        {
            m_sDefaultReadFidelityCardNumber = m_sDefaultReadRoomKeyCard = "";
            m_iIntervalOperations = 3;
            // Both lists start as empty arrays rather than null, so a fresh instance can be
            // enumerated without a null check.
            m_lstFidelityCards = new string[0];
            m_lstRoomKeyCards = new string[0];
        }

        /// <summary>
        /// The list is serialized as RoomKeyCardsCollection with one Room element per string.
        /// Because IsNullable is false, null entries are left out rather than written as nil
        /// elements.
        /// </summary>
        private string[] m_lstRoomKeyCards;
        /// <summary>
        /// Returns array of room key cards to be used for all simulated read or write operations by Omron encoder
        /// </summary>
        [Description("Collection of room key cards")]
        [XmlArray("RoomKeyCardsCollection", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Room", typeof(string), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [Editor(typeof(CustomEditorCollection), typeof(UITypeEditor))]
        [TypeCollection(typeof(string))]
        [UniqueKey(true)]
        public string[] RoomKeyCards
        {
            get { return m_lstRoomKeyCards; }
            set { m_lstRoomKeyCards = value; }
        }

        /// <summary>
        /// The list is serialized as FidelityCardsCollection with one FidelityCard element per
        /// string, and null entries are left out.
        /// </summary>
        private string[] m_lstFidelityCards;
        /// <summary>
        /// Returns array of fidelity programme cards to be used for all simulated read or write operations by Omron encoder
        /// </summary>
        [Description("Collection of fidelity cards")]
        [XmlArray("FidelityCardsCollection", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("FidelityCard", typeof(string), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [Editor(typeof(CustomEditorCollection), typeof(UITypeEditor))]
        [TypeCollection(typeof(string))]
        [UniqueKey(true)]
        public string[] FidelityCards
        {
            get { return m_lstFidelityCards; }
            set { m_lstFidelityCards = value; }
        }

        /// <summary>
        /// The two default-read values have no XML attributes, so each is written as a child
        /// element named after its property.
        /// </summary>
        private string m_sDefaultReadFidelityCardNumber;
        public string DefaultReadFidelityCardNo
        {
            get { return m_sDefaultReadFidelityCardNumber; }
            set { m_sDefaultReadFidelityCardNumber = value; }
        }

        private string m_sDefaultReadRoomKeyCard;
        public string DefaultReadRoomKeyCard
        {
            get { return m_sDefaultReadRoomKeyCard; }
            set { m_sDefaultReadRoomKeyCard = value; }
        }

        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// The default is 3 seconds. Any int is accepted without a range check.
        /// </summary>
        private int m_iIntervalOperations;
        [Description("Interval in seconds between different operations (eg: Insert card, reading, eject)")]
        public int IntervalOperations
        {
            get { return m_iIntervalOperations; }
            set { m_iIntervalOperations = value; }
        }
    }
}
