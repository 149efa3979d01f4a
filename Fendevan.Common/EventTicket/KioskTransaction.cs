/*
 * Gathers one kiosk transaction into a single XML-serializable record. Stay and booking details,
 * the customer name and the start and end times of the kiosk session are written as attributes.
 * Each related result (payment, room access server, key dispenser, print, PMS, scenario,
 * registration card, loyalty card) is written as a child element. String setters map null to
 * empty, so those properties never read as null. Child objects are created up front except
 * KeyDispenser and RegCard, which stay null until assigned; a null child element is left out of
 * the XML.
 */
using System;
using System.Xml.Serialization;

namespace Fendevan.Common.EventTicket
{
    /// <summary>
    /// Gives the serializer the XML type name KIOSK_TRANSACTION in place of the class name.
    /// </summary>
    [XmlTypeAttribute("KIOSK_TRANSACTION")]
    public class KioskTransaction
    {
        [XmlAttributeAttribute("TransactionType")]
        public string TransactionType
        {
            get { return mTransactionType; }
            set { mTransactionType = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("RoomNumber")]
        public string RoomNumber
        {
            get { return mRoomNumber; }
            set { mRoomNumber = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("RoomType")]
        public string RoomType
        {
            get { return mRoomType; }
            set { mRoomType = (value != null) ? value : String.Empty; }
        }

        /// <summary>
        /// DateTime attributes are always written, in the XML date-time format; a field never
        /// assigned holds DateTime.MinValue and is written as that value.
        /// </summary>
        [XmlAttributeAttribute("DateStartStay")]
        public DateTime DateStartStay
        {
            get { return mDateStartStay; }
            set { mDateStartStay = value; }
        }

        [XmlAttributeAttribute("DateEndStay")]
        public DateTime DateEndStay
        {
            get { return mDateEndStay; }
            set { mDateEndStay = value; }
        }

        [XmlAttributeAttribute("ReservationNumber")]
        public string ReservationNumber
        {
            get { return mReservationNumber; }
            set { mReservationNumber = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("ConfirmationNumber")]
        public string ConfirmationNumber
        {
            get { return mConfirmationNumber; }
            set { mConfirmationNumber = (value != null) ? value : String.Empty; }
        }

        [XmlAttributeAttribute("CustomerName")]
        public string CustomerName
        {
            get { return mCustomerName; }
            set { mCustomerName = (value != null) ? value : String.Empty; }
        }

        /// <summary>
        /// Marks the kiosk session itself, separate from the stay dates above; the two are stored
        /// as given, with no ordering enforced between start and end.
        /// </summary>
        [XmlAttributeAttribute("StartKioskTransaction")]
        public DateTime StartKioskTransaction
        {
            get { return mStartKioskTransaction; }
            set { mStartKioskTransaction = value; }
        }

        [XmlAttributeAttribute("EndKioskTransaction")]
        public DateTime EndKioskTransaction
        {
            get { return mEndKioskTransaction; }
            set { mEndKioskTransaction = value; }
        }

        /// <summary>
        /// Each child element is named explicitly in upper case. The getters return the held
        /// instance, so callers can fill the pre-created objects in place rather than assigning new
        /// ones.
        /// </summary>
        [XmlElement("PAYMENT", typeof(Payment))]
        public Payment Payment
        {
            get { return mPayment; }
            set { mPayment = value; }
        }

        [XmlElement("ROOM_ACCESS_SERVER", typeof(RoomAccessServer))]
        public RoomAccessServer RoomAccessServer
        {
            get { return mRoomAccessServer; }
            set { mRoomAccessServer = value; }
        }

        [XmlElement("KEY_DISPENSER", typeof(KeyDispenser))]
        public KeyDispenser KeyDispenser
        {
            get { return mKeyDispenser; }
            set { mKeyDispenser = value; }
        }

        [XmlElement("PRINT", typeof(Print))]
        public Print Print
        {
            get { return mPrint; }
            set { mPrint = value; }
        }

        [XmlElement("PMS", typeof(PMS))]
        public PMS PMS
        {
            get { return mPMS; }
            set { mPMS = value; }
        }

        [XmlElement("SCENARIO", typeof(Scenario))]
        public Scenario Scenario
        {
            get { return mScenario; }
            set { mScenario = value; }
        }

        [XmlElement("REG_CARD", typeof(RegCard))]
        public RegCard RegCard
        {
            get { return mRegCard; }
            set { mRegCard = value; }
        }

        [XmlElement("LOYALTY_CARD", typeof(LoyaltyCard))]
        public LoyaltyCard LoyaltyCard
        {
            get { return mLoyaltyCard; }
            set { mLoyaltyCard = value; }
        }

        private DateTime mDateStartStay;
        private DateTime mDateEndStay;
        private DateTime mStartKioskTransaction;
        private DateTime mEndKioskTransaction;
        private string mTransactionType = String.Empty;
        private string mRoomNumber = String.Empty;
        private string mRoomType = String.Empty;
        private string mReservationNumber = String.Empty;
        private string mConfirmationNumber = String.Empty;
        private string mCustomerName = String.Empty;
        private Payment mPayment = new Payment();
        private RoomAccessServer mRoomAccessServer = new RoomAccessServer();
        /// <summary>
        /// Starts null, unlike most children, so no KEY_DISPENSER element is written until one is
        /// assigned; code reading KeyDispenser must allow for null.
        /// </summary>
        private KeyDispenser mKeyDispenser = null;
        private Print mPrint = new Print();
        private PMS mPMS = new PMS();
        private Scenario mScenario = new Scenario();
        /// <summary>
        /// Also starts null, so REG_CARD appears in the XML only after a RegCard is assigned.
        /// </summary>
        private RegCard mRegCard = null;
        private LoyaltyCard mLoyaltyCard = new LoyaltyCard();
    }
}
