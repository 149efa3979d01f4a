/*
 * Event arguments carrying one read-only text message for MessageOmronEvent handlers.
 */
using System ;

namespace Fendevan.RKCC.Kernel
{
	public class EventArgsMessageOmron : EventArgs
	{
		public readonly string Message ;
		public EventArgsMessageOmron( string pMessage) : base()
		{
			Message = pMessage ;
		}
	}
}
