/*
 * Runs a TCP server that accepts many clients on one port, rebuilds whole messages from the chunks
 * each client sends, and reports connects, disconnects and messages through events. Start drops
 * any previous listener and clients, then binds, listens and begins an asynchronous accept. Each
 * accept callback prunes dead or idle connections, registers the new one under its "address:port"
 * name and re-arms the accept. Received chunks are scanned for message start and end with
 * SmartParserPackets, joined and raised as DataReceived. The connection table is static, so it is
 * shared by every instance in the process. ConfigParameters must run before Start for port and
 * backlog changes to take effect.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Fendevan.Communication
{
	public class SocketXMLServNoAck: IServerBaseCommunication, IDisposable
	{		
		/// <summary>
		/// Default backlog passed to Listen when no maximum is given or configured.
		/// </summary>
		private	const	int			default_MaxConnections	= 100;
		/// <summary>
		/// Idle limit in minutes; VerifyConnections compares it with TimeSpan.TotalMinutes.
		/// </summary>
		private	const	int			default_IdleConnetion	= 150;	
		public event ClientConnectedEvent OnClientConnectedEvent;
		public event ClientDisconnectedEvent OnClientDisconnectedEvent;
		public event DataReceivedEvent OnDataReceivedEvent;
		private IPEndPoint			m_IPendpoint;
		private System.Net.Sockets.Socket			m_Socket;
		private ManualResetEvent	m_EvtClose;
		private int					m_MaxConnections, m_IdleConnetion;
		private bool				m_disposed = false;
		private int					m_ListenPort;
		/// <summary>
		/// Keyed by the "address:port" name of each client; it also serves as the lock object for
		/// every change to the table.
		/// </summary>
		static private Hashtable	m_AllConnections = new Hashtable();
		private SmartParserPackets	m_Parser;
		//---------------------------------------------------------------
		private void FireClientDisconnectedEvent(EventClientArgs e)
		{
			if (OnClientDisconnectedEvent != null)
			{ 
				try
				{
					OnClientDisconnectedEvent(this,  e);
				}
				catch{}
			}
		}

		private void FireDataReceivedEvent(EventDataReceivedArgs e)
		{
			if (OnDataReceivedEvent != null)
			{ 
				try
				{
					OnDataReceivedEvent(this,  e);
				}
				catch{}
			}
		}

		private void FireClientConnectedEvent(EventClientArgs e)
		{
			if (OnClientConnectedEvent != null)
			{ 
				try
				{
					OnClientConnectedEvent(this, e);
				}
				catch{}
			}
		}
		//---------------------------------------------------------------
		public	SocketXMLServNoAck()
		{
			this.m_MaxConnections	= default_MaxConnections;
			// Port 1000 is used when the caller gives none.
			this.m_ListenPort		= 1000;
			_SocketXMLServNoAck();
		}

		public SocketXMLServNoAck(int pListenPort)
		{
            this.m_MaxConnections = default_MaxConnections;
			this.m_ListenPort		= pListenPort;
			_SocketXMLServNoAck();
		}

		public	SocketXMLServNoAck(int pListenPort, int MaxConnections)
		{
			this.m_MaxConnections	= MaxConnections;
			this.m_ListenPort		= pListenPort;
			_SocketXMLServNoAck();
		}

		/// <summary>
		/// Shared tail of all constructors; the parser starts empty here and gets its recognised
		/// names only from ConfigParameters.
		/// </summary>
		private void _SocketXMLServNoAck()
		{
			this.m_IdleConnetion	= default_IdleConnetion;
			this.m_disposed			= false;
			this.m_EvtClose			= new ManualResetEvent(false);
			this.m_Parser			= new SmartParserPackets(true);
		}

		public	void Dispose()
		{ 
			Dispose(true);
			GC.SuppressFinalize( this ); 
		}

		/// <summary>
		/// The finalizer path (disposing false) does nothing; m_disposed is set only after Close,
		/// so repeated Dispose calls close once.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.m_disposed)
				if (disposing)
				{
					this.Close();
					this.m_disposed = true;
				} 
		}

		~SocketXMLServNoAck()
		{ 
			Dispose( false ); 
		}

		/// <summary>
		/// Only checks that a listening socket exists, which holds from Start until Close.
		/// </summary>
		public	bool	IsRuning
		{
			get
			{
				try
				{
					return  this.m_Socket!=null;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns a count, not a flag, and counts the clients of every instance because the table
		/// is static.
		/// </summary>
		public	int		IsNoClients
		{
			get
			{
				return m_AllConnections.Count;
			}
		}

		public	void	Close()
		{
			m_EvtClose.Set();
			// Brief pause after signalling the close, before the listener is torn down.
			System.Threading.Thread.Sleep(10);
			try
			{
				// The listener goes first; a pending accept callback then either sees m_Socket
				// null or fails in EndAccept, and in both cases stops re-arming.
				if (m_Socket!=null)
				{
					if (m_Socket.Connected)
						m_Socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
					m_Socket.Close();	
					m_Socket	= null;
				}
				lock (m_AllConnections)
				{
					// Each client is closed, disposed and reported as disconnected before the
					// table is cleared.
					foreach (SocketData Connection in m_AllConnections.Values)
					{
						if (Connection != null)
						{
							Connection.Close();
							Connection.Dispose();
							FireClientDisconnectedEvent(new EventClientArgs(Connection.UniqueName));
						}
					}
					m_AllConnections.Clear();
				}
			}
			catch (Exception ex)
			{
				// Errors during close are only written to the console.
				Console.WriteLine(ex.Message);
			}
			finally
			{
				m_EvtClose.Reset();
				this.m_Socket = null;
			}
		}

		public	void	Start()
		{
			// Restarting is allowed: the old listener and all clients are dropped first.
			this.Close();
			m_Socket	= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			IPEndPoint	ipEnd			= new IPEndPoint(IPAddress.Any, this.m_ListenPort);
			// Bind sits outside the try, so a bind failure such as a port already in use reaches
			// the caller, while Listen or BeginAccept failures just close the server.
			m_Socket.Bind(ipEnd);
			try
			{
				m_IPendpoint		= new IPEndPoint(IPAddress.Any, this.m_ListenPort);
				m_Socket.Listen(this.m_MaxConnections);					
				m_Socket.BeginAccept(new AsyncCallback(OnClientConnect) , this);
			}
			catch
			{ 
				this.Close();
			}
		}

		//---------------------------------------------------------------
		public    	void    ConfigParameters(object myParam)
		{
			// Properties are read by name from any object via TypeDescriptor; a missing or
			// mistyped ListenPort keeps the current port, while missing MaxConnections or
			// IdleConnetion fall back to the defaults.
			if (myParam == null)
				return;
			PropertyDescriptorCollection myAttributes = TypeDescriptor.GetProperties(myParam);
			try
			{
				this.m_ListenPort		= (int) myAttributes["ListenPort"].GetValue(myParam);
			}
			catch{}
			try
			{
				this.m_MaxConnections	= (int) myAttributes["MaxConnections"].GetValue(myParam);
			}
			catch
			{
				m_MaxConnections		= default_MaxConnections;
			}
			
			try
			{
				this.m_IdleConnetion	= (int) myAttributes["IdleConnetion"].GetValue(myParam);
			}
			catch
			{
				m_IdleConnetion		= default_IdleConnetion;
			}

			// Clearing first makes a repeated call replace the recognised names instead of adding
			// to them.
			m_Parser.Clear();
			System.Array systemArray	= null;
			try
			{
				systemArray	= (System.Array) myAttributes["NameXMLFunctionsRecognized"].GetValue(myParam);  
			}
			catch{}
			if (systemArray!=null)
			{
				foreach (string strName in systemArray)
				{
					// Null and empty names in the configured array are skipped.
					if (strName == null || strName.Length == 0)
						continue;
					m_Parser.AddNameClass(strName);
				}
			}
			else
			{
				// Fallback list, used only when NameXMLFunctionsRecognized is absent or not an
				// array.
				m_Parser.AddNameClass("GetArrivingReservation");
				m_Parser.AddNameClass("GetDepartingReservation");
				m_Parser.AddNameClass("GuestRemoteCheckIn");
				m_Parser.AddNameClass("GuestRemoteCheckOut");
				m_Parser.AddNameClass("CancelCheckIn");
				m_Parser.AddNameClass("CancelCheckOut");
				m_Parser.AddNameClass("ModifyGuest");
				m_Parser.AddNameClass("GetGuestMessages");
				m_Parser.AddNameClass("ReleaseRoom");
				m_Parser.AddNameClass("AssignRoom");
				m_Parser.AddNameClass("PostCharge");
				m_Parser.AddNameClass("GetInHouseReservation");
				m_Parser.AddNameClass("AddPackage");
				m_Parser.AddNameClass("GetProFormaFolio");
			}
		}

		//---------------------------------------------------------------
		public	bool	AsyncSendCommand(string pUniqueName, byte[] p_sData)
		{
			// A true result means the bytes were handed to Send, not that the client received
			// them; false for an unknown name or a dropped client.
			SocketData	Connection	= (SocketData) m_AllConnections[pUniqueName];
			if (Connection==null || !Connection.IsConnected)
				return	false;
			Connection.Send(p_sData);
			return true;
		}

		//---------------------------------------------------------------
		static private void OnClientConnect(IAsyncResult asyn)
		{
			// The callback is static; the owning server arrives through AsyncState.
			SocketXMLServNoAck	 pSocketServNoAck = (SocketXMLServNoAck) asyn.AsyncState;
			try
			{
				// Returning without BeginAccept ends the accept loop once the server is closed or
				// disposed.
				if (pSocketServNoAck==null || pSocketServNoAck.m_disposed || pSocketServNoAck.m_Socket==null)
					return;
				Socket		clientSocket	= pSocketServNoAck.m_Socket.EndAccept(asyn);
				string		uniqueName		= IPAddress.Parse(((IPEndPoint)clientSocket.RemoteEndPoint).Address.ToString())+ ":" + ((IPEndPoint)clientSocket.RemoteEndPoint).Port.ToString();
				SocketData Connection;
				lock (m_AllConnections)
				{
					//--------------------------------------
					pSocketServNoAck.VerifyConnections();
					m_AllConnections.Remove(uniqueName);
					//--------------------------------------
					Connection	= new SocketData(clientSocket);
					Connection.UniqueName	= uniqueName;
					m_AllConnections.Add(uniqueName, Connection);
				}
				// Handlers are attached after the entry is in the table, so an error handler can
				// find and remove it.
				Connection.OnDataArrivalEvent += new DataArrivalEvent(pSocketServNoAck.Socket_OnDataArrivalEvent);
				Connection.OnErrorEvent	+= new ErrorEvent(pSocketServNoAck.Socket_OnErrorEvent);
				//--------------------------------------
				pSocketServNoAck.m_Socket.BeginAccept(new AsyncCallback(OnClientConnect) , pSocketServNoAck);
				pSocketServNoAck.FireClientConnectedEvent(new EventClientArgs(uniqueName));
			}
			catch
			{
				// a client lost while being accepted: go on accepting the others
				try
				{
					if (pSocketServNoAck!=null && !pSocketServNoAck.m_disposed && pSocketServNoAck.m_Socket!=null)
						pSocketServNoAck.m_Socket.BeginAccept(new AsyncCallback(OnClientConnect) , pSocketServNoAck);
				}
				catch{}
			}
		}

		/// <summary>
		/// The caller holds the table lock. Entries are gathered first and removed in a second pass
		/// because a Hashtable cannot change while it is enumerated. With the 150-minute default, a
		/// client last active 151 minutes ago is closed and reported.
		/// </summary>
		private void VerifyConnections()
		{
			try
			{
				Hashtable	Deleteds	= new Hashtable();
                foreach (SocketData Connection in m_AllConnections.Values)
                {
                    if (Connection != null)
                    {
                        TimeSpan timeActivity = DateTime.Now - Connection.LastActivity;
                        if (!Connection.IsConnected || timeActivity.TotalMinutes >= m_IdleConnetion)
                        {
                            Connection.Close();
                            Connection.Dispose();
                            Deleteds.Add(Connection.UniqueName, null);
                        }
                    }
                }
                foreach (string uniqueName in Deleteds.Keys)
                {
                    m_AllConnections.Remove(uniqueName);
                    FireClientDisconnectedEvent(new EventClientArgs(uniqueName));
                }
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		//---------------------------------------------------------------
		private void Socket_OnDataArrivalEvent(object sender, EventArgsReceivedData e)
		{
			// The Busy flag stops re-entry per connection: a second arrival while busy returns at
			// once, and its chunks stay queued for the running loop, whose exit test notices the
			// grown queue.
			if (e.HolderReceive.Busy)
				return;
			e.HolderReceive.Busy	= true;
			try
			{
				int			szReceiveds	= 0;
				bool		bRest;
				do
				{
                    bRest = false;
                    // A snapshot, so the queue may grow while this pass scans it.
                    DataHolder[] vDataHolder = e.HolderReceive.ToArray();
                    szReceiveds = vDataHolder.Length;
                    if (szReceiveds == 0) return;

                    int iPacketStart = -1;
                    int iPacketEnd = -1;
                    int iPacketLastCopy = -1;
                    DataHolder varDataHolder = null, varNextDataHolder = null;
                    int szPacket = 0;
                    DataHolder lastDataHolderPacket = null;
                    string StartElement = "";
                    for (int i = 0; i < vDataHolder.Length; i++)
                    {
                        varDataHolder = vDataHolder[i];
                        if (i + 1 >= vDataHolder.Length)
                            varNextDataHolder = null;
                        else
                            varNextDataHolder = vDataHolder[i + 1];
                        if (varDataHolder.cnBuffer == null || varDataHolder.szBuffer == 0)
                            continue;
                        // A header restarts the message and its byte count; bytes seen before it
                        // are discarded from the count.
                        if (m_Parser.IsHeaderPacket(i, vDataHolder, ref StartElement))
                        {
                            iPacketStart = i;
                            szPacket = 0;
                        }
                        szPacket = szPacket + varDataHolder.szBuffer;
                        // A footer marks the last chunk that may be dropped, even when no header
                        // was seen, so stray tail chunks are removed too.
                        if (m_Parser.IsFooterPacket(lastDataHolderPacket, varDataHolder, ref StartElement))
                        {
                            if (iPacketStart != -1) iPacketEnd = i;
                            iPacketLastCopy = i;
                        }
                        if (iPacketStart != -1 && iPacketEnd != -1)
                        {
                            // Example: header in chunk 0 and footer in chunk 2 with sizes 10, 20
                            // and 5 give a 35-byte message copied from chunks 0 to 2, after which
                            // three chunks are dequeued.
                            var Packet = new byte[szPacket];
                            int indexPacket = 0;
                            for (int m = iPacketStart; m <= iPacketEnd; m++)
                            {
                                Array.Copy(vDataHolder[m].cnBuffer, 0, Packet, indexPacket, vDataHolder[m].szBuffer);
                                indexPacket = indexPacket + vDataHolder[m].szBuffer;
                            }
                            // the next message may begin after the end tag, in the same chunk: that rest stays queued
                            bRest = m_Parser.KeepRestAfterMessage(ref Packet, varDataHolder, StartElement);
                            FireDataReceivedEvent(new EventDataReceivedArgs(e.HolderReceive.UniqueName, StartElement, Packet, Packet.Length));
                            Packet = null;

                            iPacketLastCopy = iPacketEnd;
                            iPacketStart = -1;
                            iPacketEnd = -1;
                            // parse the rest again from the head of the queue
                            if (bRest)
                            {
                                // The last chunk still holds the start of the next message, so it
                                // is not dequeued; the pass stops and the outer loop rescans from
                                // the queue head.
                                iPacketLastCopy--;
                                break;
                            }
                        }
                        lastDataHolderPacket = varDataHolder;
                    }
                    // Exactly iPacketLastCopy + 1 chunks leave the head of the queue.
                    if (iPacketLastCopy != -1)
                    {
                        for (int i = 0; i <= iPacketLastCopy; i++)
                        {
                            e.HolderReceive.Dequeue();
                            szReceiveds--;
                        }
                    }
				}
				while((bRest || szReceiveds!=e.HolderReceive.Count) && e.HolderReceive.Count!=0);
				e.HolderReceive.Busy	= false;
			}
			catch 
			{
				// Any parsing error discards every chunk queued for that client.
				e.HolderReceive.Clear();
			}
			finally
			{
				e.HolderReceive.Busy	= false;
			}
		}

		/// <summary>
		/// A failing client is removed under the lock, closed if still connected and reported as
		/// disconnected; errors here are swallowed.
		/// </summary>
		private void Socket_OnErrorEvent(object sender, EventArgsException e)
		{
			try
			{
				SocketData Connection	= (SocketData) sender;
				string	uniqueName			= Connection.UniqueName;
				lock (m_AllConnections)
					m_AllConnections.Remove(uniqueName);
				if (Connection.IsConnected)
				{
					Connection.Close();	 
					Connection.Dispose();
				}
				FireClientDisconnectedEvent(new EventClientArgs(uniqueName));
			}
			catch
			{ 
			}
		}

	}
}
