/*
 * Keeps simulation rooms in a Hashtable keyed by room number and answers lookups in both
 * directions between a room number and its encoded string. Rooms enter only through the
 * SimulationRooms setter, which rebuilds the whole table. Serialization and the collection editor
 * therefore read and replace the set of rooms as one array.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Fendevan.Common;
using Fendevan.Common.Editors;
using System.Drawing.Design;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Forms;


namespace Fendevan.RKCC.Kernel
{

	/// <summary>
	/// Description résumée de ConfigBaseServer.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ConfigBaseServer
	{
		// Members
		private Hashtable	m_hsSimulationRooms;		// hash table indexed by room number, containing the simulation rooms.

		public ConfigBaseServer()
		{
			m_hsSimulationRooms	= new Hashtable();
		}
		#region Properties


		[XmlArray("SimulationRooms", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Room", typeof(SimulationRoom), Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
		[Fendevan.Common.Editors.TypeCollection(typeof(SimulationRoom))]
		[Fendevan.Common.Editors.UniqueKey("RoomNo","ROOM")]
		[System.ComponentModel.Editor(typeof(Fendevan.Common.Editors.CustomEditorCollection), typeof(System.Drawing.Design.UITypeEditor))]

		
		public virtual SimulationRoom[] SimulationRooms
		{
		// Builds a fresh array on every read, so editing the returned array does not touch the
		// table. Element order follows Hashtable enumeration, not the order in which rooms were
		// given.
		get	{SimulationRoom[] rooms = new SimulationRoom[m_hsSimulationRooms.Count]; if ( m_hsSimulationRooms.Count > 0 ) m_hsSimulationRooms.Values.CopyTo(rooms,0); return rooms;}
		set {
				m_hsSimulationRooms.Clear();
				if ( value != null && value.Length > 0)
				{
					foreach(SimulationRoom r in value)
					{
						// Rooms with an empty room number are dropped without any error.
						if ( r.RoomNo.Length > 0 )
						{
							// Removing first means a repeated room number keeps the last room in
							// the array instead of making Add throw.
							m_hsSimulationRooms.Remove(r.RoomNo);
							m_hsSimulationRooms.Add(r.RoomNo,r);
						}
					}
				}
			}
		}
        #endregion Properties

 
		/// <summary>
		/// Find a room by its encoded string representation.
		/// </summary>
		public string GetRoomNo(string pEncodedString)
		{
			// Linear scan over the table. If two rooms share an encoded string, which one matches
			// depends on table order. Returns "" when none matches.
			foreach(SimulationRoom room in m_hsSimulationRooms.Values)
			{
				if ( room!=null && room.EncodedString == pEncodedString)
				{
					return room.RoomNo;
				}
			}
			return "";
		}
		/// <summary>
		/// Find the encoded string of a room by its room number.
		/// </summary>
		public string GetEncodedString(string pRooNo)
		{
			SimulationRoom room = (SimulationRoom) m_hsSimulationRooms[pRooNo];
			if ( room != null) return room.EncodedString;
			return "";
		}

		


	}
}
