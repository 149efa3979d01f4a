/*
 * Holds one on/off flag per simulatable item, each written as an unqualified boolean XML attribute
 * and shown as an expandable node in a property grid. Each property only reads and writes its own
 * private field, with no checks and no link between flags. All flags start false except NFCPhone,
 * which starts true from its field initializer. When XML deserialization meets a missing
 * attribute, it does not call that setter, so the default stays in place.
 */
using System.Xml.Serialization;
using Fendevan.Common.Editors;
using System.ComponentModel;
using System.Drawing.Design;


namespace Fendevan.Allegro
{
    /// <summary>
    /// Class listing all objects that are simulatable
    /// </summary>
    [XmlType(IncludeInSchema = true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SimulateObjects
    {
        /// <summary>
        /// No constructor sets these fields, so each of these eight starts at the bool default,
        /// false.
        /// </summary>
        private bool m_bSimMonetique;
        private bool m_bSimLCPay;
        private bool m_bSimPrinters;
        private bool m_bSimSignature;
        private bool m_bSimOmronEncoder;
        private bool m_bSimCompartment;
        private bool m_bSimRoomkeylock;
        private bool m_bPassportScanner;

        /// <summary>
        /// Returns an empty string, so the collapsed row of this expandable object shows no summary
        /// text in the grid.
        /// </summary>
        public override string ToString()
        {
            return "";
        }


        [XmlAttribute(DataType = "boolean", AttributeName = "Monetique", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Monetique
        {
            get { return m_bSimMonetique; }
            set { m_bSimMonetique = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "LCPayment", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool LCPayment
        {
            get { return m_bSimLCPay; }
            set { m_bSimLCPay = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "Printers", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Printers
        {
            get { return m_bSimPrinters; }
            set { m_bSimPrinters = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "Signature", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Signature
        {
            get { return m_bSimSignature; }
            set { m_bSimSignature = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "OmronEncoder", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool OmronEncoder
        {
            get { return m_bSimOmronEncoder; }
            set { m_bSimOmronEncoder = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "Compartment", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Compartment
        {
            get { return m_bSimCompartment; }
            set { m_bSimCompartment = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "Roomkeylock", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Roomkeylock
        {
            get { return m_bSimRoomkeylock; }
            set { m_bSimRoomkeylock = value; }
        }

        [XmlAttribute(DataType = "boolean", AttributeName = "PassportScanner", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool PassportScanner
        {
            get { return m_bPassportScanner; }
            set { m_bPassportScanner = value; }
        }

        /// <summary>
        /// This is the only flag that defaults to true, so a settings file without an NFCPhone
        /// attribute still yields true.
        /// </summary>
        private bool m_NFCPhone = true;
        [XmlAttribute(DataType = "boolean", AttributeName = "NFCPhone", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool NFCPhone
        {
            get { return m_NFCPhone; }
            set { m_NFCPhone = value; }
        }

    }

}
