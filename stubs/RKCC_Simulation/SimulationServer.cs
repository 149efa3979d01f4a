// Stand-in (not project code): a key-server plug-in playing the hotel lock vendor's key server,
// which these machines lack. Its key database is the room table of the configuration it is given
// (ConfigBaseServer.SimulationRooms: room number <-> encoded string). A loyalty module (ConfigISOServer,
// no room table) writes the reservation's CardInfo as is and reads a track back as CardInfo.
// Every answer comes through OnAsyncDataReady with the CallType of the call, as a real plug-in answers.
using System;
using Fendevan.Common;
using Fendevan.RKCC.Kernel;

namespace Fendevan.RKCC.Simulation
{
	public class SimulationServer : BaseServerCard
	{
		public const string VERSION = "RKCC_Simulation 1.0";

		private bool				m_IsSimulated;
		private ConfigBaseServer	m_Config = new ConfigBaseServer();
		private ASTraces			m_Log;
		private string				m_CardOnEncoder = "";		// the last key written: the card on the server's encoder
		private StayOptions			m_Options = new StayOptions();

		public SimulationServer(bool isSimulated)
		{
			m_IsSimulated = isSimulated;
		}

		public override ASTraces Log
		{
			set { m_Log = value; }
		}

		public override void ConfigParameters(object pObjConfig)
		{
			m_Config = (ConfigBaseServer)pObjConfig;
		}

		public override bool AsyncEncodeString(InfoClientKeyBase pInfoResa)
		{
			return Answer(Encode(pInfoResa), CallType.Write);
		}

		public override bool AsyncDecodeString(string pStrSource)
		{
			return Answer(Decode(pStrSource), CallType.Read);
		}

		public override bool AsyncDuplicateString(InfoClientKeyBase pInfoResa)
		{
			return Answer(Encode(pInfoResa), CallType.Duplicate);
		}

		public override bool GetVersion()
		{
			return Answer(VERSION + " (" + m_Config.GetType().Name + ", " + (m_IsSimulated ? "simulated" : "live") + ")", CallType.GetVersion);
		}

		public override bool GetOptions()
		{
			return Answer(m_Options, CallType.GetOptions);
		}

		public override bool UpdateNumberKeys(string pTransactionId, byte pNumberKeys)
		{
			Trace("UpdateNumberKeys " + pTransactionId + ": " + pNumberKeys);
			return Answer(true, CallType.UpdateNumberKeys);
		}

		public override bool ReadCardInfo(bool pAutoEject)
		{
			if (m_CardOnEncoder.Length == 0)
				return Answer(new Exception("No card on the key server's encoder"), CallType.Read);
			return Answer(Decode(m_CardOnEncoder), CallType.Read);
		}

		public override bool WriteInfoOnCard(object WriteCardOptions, object InformationToWrite)
		{
			return Answer(Encode(InformationToWrite as InfoClientKeyBase), CallType.Write);
		}

		public override bool DuplicateCard(object DuplicateCardOptions, object InformationToWrite)
		{
			return Answer(Encode(InformationToWrite as InfoClientKeyBase), CallType.Duplicate);
		}

		public override void Abort()
		{
		}

		public override void Dispose()
		{
		}

		// Encoded string of the reservation's room (or, for a loyalty module, its card info).
		private object Encode(InfoClientKeyBase pInfoResa)
		{
			if (pInfoResa == null)
				return new Exception("No reservation to encode");
			string room = pInfoResa.Room;
			if ((room == null || room.Length == 0) && pInfoResa.RoomIds != null && pInfoResa.RoomIds.Length > 0)
				room = pInfoResa.RoomIds[0];
			string encoded = (m_Config is ConfigISOServer) ? pInfoResa.CardInfo : m_Config.GetEncodedString(room);
			if (encoded == null || encoded.Length == 0)
				return new Exception("Room " + room + " unknown to the key server");
			m_CardOnEncoder = encoded;
			m_Options = pInfoResa.Options;
			return encoded;
		}

		private object Decode(string pTrack)
		{
			string room = m_Config.GetRoomNo(pTrack);
			if (pTrack == null || pTrack.Length == 0 || (room.Length == 0 && !(m_Config is ConfigISOServer)))
				return new Exception("Card unknown to the key server: " + pTrack);
			InfoClientKeyBase info = new InfoClientKeyBase();
			info.Room = room;
			info.CardInfo = info.MainTrackISO = pTrack;
			return info;
		}

		private bool Answer(object pResult, CallType pCallType)
		{
			Trace(pCallType + " -> " + pResult);
			FireOnAsyncDataReady(new EventArgsDataReady(pResult, pCallType));
			return true;
		}

		private void Trace(string pMsg)
		{
			if (m_Log != null)
				m_Log.Write("SimulationServer", pMsg);
		}
	}
}
