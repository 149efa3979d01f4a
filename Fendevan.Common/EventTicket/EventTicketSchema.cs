/*
 * Defines the XML shape of an event ticket: an EVENT_TICKET element holding a HEADER and a BODY,
 * with the body holding a KIOSK_TRANSACTION.
 */
using System.Drawing.Design;
using System.Xml.Serialization;

namespace Fendevan.Common.EventTicket
{
	[XmlType("BODY")]
	public class TicketBody
	{
        /// <summary>
        /// Starts as a new instance, so a fresh body serializes with its child element present
        /// instead of leaving it out.
        /// </summary>
        private KioskTransaction mKioskTransaction = new KioskTransaction();
        [XmlElement("KIOSK_TRANSACTION", typeof(KioskTransaction))]
        public KioskTransaction KioskTransaction
        {
            get
            {
                return this.mKioskTransaction;
            }
            set
            {
                this.mKioskTransaction = value;
            }
        }
    }

    [XmlType("EVENT_TICKET")]
	public class EventTicket
	{
        /// <summary>
        /// The header and body begin as new instances, so callers can fill them without null
        /// checks.
        /// </summary>
        private TicketHeader mHeader = new TicketHeader();

        [XmlElement("HEADER", typeof(TicketHeader))]
        public TicketHeader Header
        {
            get
            {
                return this.mHeader;
            }
            set
            {
                this.mHeader = value;
            }
        }

        private TicketBody mBody = new TicketBody();
        [XmlElement("BODY", typeof(TicketBody))]
        public TicketBody Body
        {
            get
            {
                return this.mBody;
            }
            set
            {
                this.mBody = value;
            }
        }

        /// <summary>
        /// Returns a fixed name, not the ticket contents.
        /// </summary>
        public override string ToString()
        {
            return "EventTicket";
        }
	}
}
