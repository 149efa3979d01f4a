using System;

namespace Fendevan.Communication
{
	/// <summary>
	/// State of a client call: sending, waiting for the answer, answer received.
	/// </summary>
	public enum StatusType
	{
		None,
		Sending,
		WaitingData,
		DataReceived
	}

	public delegate void DataReadyEventHandler(object sender, DataReadyEventArgs e);

	/// <summary>
	/// Answer of a client call: Data is the received bytes, or the Exception that ended the call.
	/// </summary>
	public class DataReadyEventArgs : EventArgs
	{
		private object m_Data;
		private StatusType m_Status;
		private string m_StartElement;

		/// <summary>
		/// Used for states other than a received answer; StartElement is then empty, never null.
		/// </summary>
		public DataReadyEventArgs(object pData, StatusType pStatus)
		{
			m_Data = pData;
			m_Status = pStatus;
			m_StartElement = "";
		}

		/// <summary>
		/// An answer always carries the status DataReceived.
		/// </summary>
		public DataReadyEventArgs(object pData, string pStartElement)
		{
			m_Data = pData;
			m_Status = StatusType.DataReceived;
			m_StartElement = pStartElement;
		}

		public object Data
		{
			get { return m_Data; }
		}

		public StatusType Status
		{
			get { return m_Status; }
		}

		/// <summary>Root element of an XML answer.</summary>
		public string StartElement
		{
			get { return m_StartElement; }
		}
	}

	/// <summary>
	/// A client connection: sends a request and raises OnDataReady with the answer.
	/// </summary>
	public interface IBaseCommunication : IDisposable
	{
		void CloseCommunication();
		void Abort();
		/// <summary>
		/// myParam is a settings object; the example passes an object with a TransportLayer holding
		/// the server address and port.
		/// </summary>
		void ConfigParameters(int p_iTimeout, Fendevan.Common.Logs pTracesCfg, object myParam);
		bool AsyncSendCommand(byte[] p_sData);
		event DataReadyEventHandler OnDataReady;
		StatusType Status { get; set; }
	}

	public class EventClientArgs : EventArgs
	{
		/// <summary>
		/// This is the key passed back to AsyncSendCommand to answer the same client.
		/// </summary>
		public readonly string UniqueName;

		public EventClientArgs(string pUniqueName)
		{
			UniqueName = pUniqueName;
		}
	}

	/// <summary>
	/// A message received by a server from the client UniqueName: Packet holds Length bytes, StartElement is its root element.
	/// </summary>
	public class EventDataReceivedArgs : EventClientArgs
	{
		public readonly string StartElement;
		public readonly byte[] Packet;
		/// <summary>
		/// Only the first Length bytes of Packet belong to the message, so read Packet up to
		/// Length, as the example does.
		/// </summary>
		public readonly int Length;

		public EventDataReceivedArgs(string pUniqueName, string pStartElement, byte[] pPacket, int pLength)
			: base(pUniqueName)
		{
			StartElement = pStartElement;
			Packet = pPacket;
			Length = pLength;
		}
	}

	public delegate void ClientConnectedEvent(object sender, EventClientArgs e);
	public delegate void ClientDisconnectedEvent(object sender, EventClientArgs e);
	public delegate void DataReceivedEvent(object sender, EventDataReceivedArgs e);

	/// <summary>
	/// A server accepting several clients, each one known by its unique name.
	/// </summary>
	public interface IServerBaseCommunication : IDisposable
	{
		event ClientConnectedEvent OnClientConnectedEvent;
		event ClientDisconnectedEvent OnClientDisconnectedEvent;
		event DataReceivedEvent OnDataReceivedEvent;
		bool IsRuning { get; }
		int IsNoClients { get; }
		void Start();
		void Close();
		void ConfigParameters(object myParam);
		/// <summary>
		/// pUniqueName is the UniqueName from the event of the client to answer.
		/// </summary>
		bool AsyncSendCommand(string pUniqueName, byte[] p_sData);
	}
}
