/*
 * Builds a weekly closing schedule as a tree: seven DayPlannings, each holding three
 * TransactionClosed objects, each holding an enabled flag and an array of TimeInterval. The
 * constructors build the whole tree with empty interval arrays, so a new object has no null nodes,
 * and deserialization replaces only the parts present in the XML. TimeInterval checks every From
 * and Until value with Utils.StringToDate against the pattern HH:mm:ss and throws on failure. A
 * bad time in a settings file therefore makes deserialization fail; XmlSerializer reports that as
 * an InvalidOperationException wrapping the original exception.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Fendevan.Common
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [XmlType("KioskPlannings")]
   public class KioskPlannings
    {

        /// <summary>
        /// There is one schedule per weekday, each exposed as its own upper-case XML element.
        /// </summary>
        private DayPlannings m_Monday;
       private DayPlannings m_Tuesday;
       private DayPlannings m_Wednesday;
       private DayPlannings m_Thursday;
        private DayPlannings m_Friday;
       private DayPlannings m_Saturday;
       private DayPlannings m_Sunday;


        public KioskPlannings()
        {
            // Every day gets its own DayPlannings instance, so a change to one day never affects
            // another.
            m_Monday = new DayPlannings();
            m_Tuesday = new DayPlannings();
            m_Wednesday = new DayPlannings();
            m_Thursday = new DayPlannings();
            m_Friday = new DayPlannings();
            m_Saturday = new DayPlannings();
            m_Sunday = new DayPlannings();
        }

        /// <summary>
        /// Only Monday is marked IsNullable, so a null Monday is written as an element with
        /// xsi:nil="true", while a null on any other day omits that day's element entirely.
        /// </summary>
        [ XmlElement("MONDAY", typeof(DayPlannings),IsNullable=true)]
        public DayPlannings Monday
        {
            get
            {
                return m_Monday;
            }
            set
            {
                m_Monday = value;
            }
        }

        /// <summary>
        /// Without IsNullable, a null Tuesday is simply omitted on serialization.
        /// </summary>
        [ XmlElement("TUESDAY", typeof(DayPlannings))]
        public DayPlannings Tuesday
        {
            get
            {
                return m_Tuesday;
            }
            set
            {
                m_Tuesday = value;
            }
        }

        [   XmlElement("WEDNESDAY", typeof(DayPlannings))]
        public DayPlannings Wednesday
        {
            get
            {
                return m_Wednesday;
            }
            set
            {
                m_Wednesday = value;
            }
        }

        [   XmlElement("THURSDAY", typeof(DayPlannings))]
        public DayPlannings Thursday
        {
            get
            {
                return m_Thursday;
            }
            set
            {
                m_Thursday = value;
            }
        }


        [ XmlElement("FRIDAY", typeof(DayPlannings))]
        public DayPlannings Friday
        {
            get { return m_Friday; }
            set { m_Friday = value; }
        }

        [ XmlElement("SATURDAY", typeof(DayPlannings))]
        public DayPlannings Saturday
        {
            get { return m_Saturday; }
            set { m_Saturday = value; }
        }

        [ XmlElement("SUNDAY", typeof(DayPlannings))]
        public DayPlannings Sunday
        {
            get { return m_Sunday; }
            set { m_Sunday = value; }
        }

        /// <summary>
        /// Returns a fixed label for the grid, whatever the contents.
        /// </summary>
        public override string ToString()
        {
            return "Kiosk Plannings";
        }
    }

    [XmlType("DayPlannings")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DayPlannings
    {
        /// <summary>
        /// These fields hold the closing settings for three transaction kinds, exposed as
        /// WalkinClosed, CheckinClosed and CheckoutClosed.
        /// </summary>
        private TransactionClosed m_WalkinPlannings;
        private TransactionClosed m_CheckinPlannings;
        private TransactionClosed m_CheckoutPlannings;

        public DayPlannings()
        {
            // Each transaction kind gets its own instance, so editing walk-in closings leaves
            // check-in and check-out untouched.
            m_WalkinPlannings = new TransactionClosed();
            m_CheckinPlannings = new TransactionClosed();
            m_CheckoutPlannings = new TransactionClosed();   
        }

        public override string ToString()
        {
            // Concatenates to the fixed text "{Day Planning}".
            return "{" + "Day Planning" + "}";
        }

        [XmlElement("WALKIN_CLOSED", typeof(TransactionClosed))]
        public TransactionClosed WalkinClosed
        {
            get
            {
                return m_WalkinPlannings;
            }
            set
            {
                m_WalkinPlannings = value;
            }
        }

        [XmlElement("CHECKIN_CLOSED", typeof(TransactionClosed))]
        public TransactionClosed CheckinClosed
        {
            get
            {
                return m_CheckinPlannings;
            }
            set
            {
                m_CheckinPlannings = value;
            }
        }

        [XmlElement("CHECKOUT_CLOSED", typeof(TransactionClosed))]
        public TransactionClosed CheckoutClosed
        {
            get
            {
                return m_CheckoutPlannings;
            }
            set
            {
                m_CheckoutPlannings = value;
            }
        }
    }

    [XmlType("TransactionClosed")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TransactionClosed
    {
        /// <summary>
        /// The array is serialized as TIME_INTERVALS with one TIME_INTERVAL per entry. Because
        /// IsNullable is true, a null entry is written as a nil element rather than dropped.
        /// </summary>
        private TimeInterval [] m_ClosingIntervals;



        [XmlArray("TIME_INTERVALS",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("TIME_INTERVAL", typeof(TimeInterval), 
            Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true)]
        public TimeInterval [] ClosingIntervals
        {
            get
            {
                return m_ClosingIntervals;
            }
            set
            {
                m_ClosingIntervals = value;
            }
        }

        /// <summary>
        /// Stored as the XML attribute "enabled"; the constructor sets it to false.
        /// </summary>
        private bool m_ClosedIsEnabled;
        [ XmlAttribute("enabled")]
        public bool ClosedIsEnabled
        {
            get
            {
                return m_ClosedIsEnabled;
            }
            set
            {
                m_ClosedIsEnabled = value;
            }
        }

        /// <summary>
        /// The defaults are disabled with an empty interval list, so ClosingIntervals is never null
        /// on a fresh instance.
        /// </summary>
        public TransactionClosed()
        {
            m_ClosedIsEnabled = false;
            m_ClosingIntervals = new TimeInterval[0];
        }

        public override string ToString()
        {
            return "Transaction Closing";
        }
    }

   [TypeConverter(typeof(ExpandableObjectConverter))]
   [XmlType("TimeInterval")]
    public class TimeInterval
    {
        /// <summary>
        /// The times are kept as strings and returned exactly as they were given, not as parsed
        /// DateTime values.
        /// </summary>
        private string m_from;
        private string m_until;

        public TimeInterval()
        {
            // The constructor writes the fields directly, bypassing the setter check; both default
            // to "00:00:00".
            m_from = "00:00:00";
            m_until = "00:00:00";
        }

        [XmlAttribute("From")]
        public string From
        {
            get
            {
                return m_from;
            }
            set
            {
                // Only the boolean result of Utils.StringToDate matters. The parsed tmpDate is
                // discarded, and the original string is stored unchanged.
                DateTime tmpDate = new DateTime();
                if (Utils.StringToDate(value, "HH:mm:ss", ref tmpDate) == true)
                    m_from = value;
                else
                    throw new Exception("Value must match the time format HH:mm:ss");
            }
        }

        [ XmlAttribute("Until")]
        public string Until
        {
            get
            {
                return m_until;
            }
            set
            {
                // This applies the same HH:mm:ss check as From. A failing value throws and leaves
                // the previous Until value in place.
                DateTime tmpDate = new DateTime();
                if ( Utils.StringToDate( value, "HH:mm:ss",ref tmpDate ) == true )
                   m_until = value;
                else
                   throw new Exception("Value must match the time format HH:mm:ss");
            }
        }

        public override string ToString()
        {
           // For example, From "08:00:00" and Until "12:00:00" give "08:00:00 - 12:00:00".
           return m_from + " - " + m_until;
        }
    }
}
