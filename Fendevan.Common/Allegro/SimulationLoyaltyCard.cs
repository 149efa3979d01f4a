/*
 * Describes one simulated loyalty card as three string attributes: number, expiry date and track
 * 2. The constructor fills all three with empty strings, and ToString shows the card number as the
 * grid label.
 */
using System.ComponentModel;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Fendevan.Allegro
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SimulationLoyaltyCard
    {
        public SimulationLoyaltyCard()
        {
            // The chained assignment sets all three fields to the same empty string, so a fresh
            // instance has no null values and ToString returns "" rather than null.
            m_sCardTrack2 = m_sCardExp = m_sCardNo = "";
        }
        /// <summary>
        /// Name is a constant that is not serialized and is hidden from the property grid.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string Name
        {
            get { return "SimLoyaltyCard"; }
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
        /// This label reflects whatever Number holds, including null if a caller sets it so.
        /// </summary>
        public override string ToString()
        {
            return m_sCardNo;
        }

    }
}
