/*
 * Pairs a room number with an encoded string, and ConfigBaseServer keeps these in its room table
 * and looks them up by either value. Both values start empty, and ConfigBaseServer drops rooms
 * whose number stays empty.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Fendevan.RKCC.Kernel
{
	// SimulationRoom is used to remap room encoded string with room number. 

	[XmlType("SimRoom")]
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class SimulationRoom
	{
		// Members
		private string			m_EncodedString;
		private string			m_RoomNo;

		public SimulationRoom()
		{
			m_EncodedString				= m_RoomNo = "";
		}

		#region Properties
		[XmlAttribute("EncodedString")]
		public string	EncodedString
		{
		get { return m_EncodedString; }
		set { m_EncodedString = value; }
		}
		
		[XmlAttribute("RoomNo")]
		public string RoomNo
		{
		get { return m_RoomNo; }
		set { m_RoomNo = value; }
		}
		#endregion 

		public override string ToString()
		{
			return "Room["+m_RoomNo+"]";
		}
	}

}
