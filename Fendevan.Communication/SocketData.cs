using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
namespace Fendevan.Communication
{
	/// <summary>
	/// A TCP connection. Sends are queued and written by StartSend. Each received chunk is queued
	/// in m_HolderReceive and announced by OnDataArrivalEvent. A connection is either opened by
	/// Connect or wraps a socket accepted by a server.
	/// </summary>
	public class SocketData : IDisposable
	{
		private const int default_buffer_size = 4096;
		internal const int default_MaxLenQueue = 200;
		private ErrorEvent ErrorEventDelegate = null;
		private DataArrivalEvent DataArrivalEventDelegate = null;
		private ClosedByRemoteSideEvent ClosedByRemoteSideEventDelegate = null;
		private ConnectedToRemoteHostEvent ConnectedToRemoteHostEventDelegate = null;
		private ProgressEvent ProgressEventDelegate = null;
		private CompletedEvent CompletedEventDelegate = null;
		//apoios
		private AutoResetEvent m_EvtUnlockedSendQueue;
		/// <summary>
		/// m_EvtMoreDataToSend is set by Send and reset by StartSend before it empties the queue.
		/// m_EvtClose is set by Close to stop StartSend and the receive loop.
		/// </summary>
		private ManualResetEvent m_EvtMoreDataToSend;
		/// <summary>
		/// Set when a buffer is fully sent or cancelled; StartSend waits for it before starting the
		/// next buffer, so only one buffer is being sent at a time.
		/// </summary>
		private AutoResetEvent m_EvtSendReady;
		private ManualResetEvent m_EvtClose;		
		private IPEndPoint m_IPendpoint;
		private System.Net.Sockets.Socket m_Socket;
		private string m_IdUniqueName; //automaticamente criada (pode ser usada como chave)
		// essa classe se encarrega de liberar os dados recebidos quando nao forem mais utilizados
		private ClientData m_HolderReceive;
		private DateTime m_LastActivity;
		//Propriedades
		private string m_RemoteIp;
		private int m_RemotePort;
		private int m_LocalPort;
		private int m_BufferSz;
		/* fila de envio */
		private Queue m_SendQueue;
		private bool m_disposed = false;
		private StateEngine m_StateEngine;
		private int m_MaxLenQueue;


		public SocketData()
		{
			m_BufferSz = default_buffer_size;
			m_LocalPort = 0;

			SocketDataPrivate();
		}

		public SocketData(int buffer_size, int local_port)
		{
			m_BufferSz = buffer_size;
			m_LocalPort = local_port;

			SocketDataPrivate();
		}

		private void SocketDataPrivate()
		{
			m_EvtMoreDataToSend = new ManualResetEvent(false);
			m_EvtClose = new ManualResetEvent(false);
			m_EvtUnlockedSendQueue = new AutoResetEvent(true);
			m_EvtSendReady = new AutoResetEvent(false);
			m_SendQueue = new Queue();
			m_StateEngine = new StateEngine();
			this.m_LastActivity = DateTime.Now;
			m_HolderReceive = new ClientData(this);
			this.m_MaxLenQueue = default_MaxLenQueue;
		}

		/// <summary>
		/// For an accepted socket, sending and receiving start at once, before any handler is
		/// attached; chunks that arrive first stay queued until a handler is added.
		/// </summary>
		public SocketData(Socket pSocket)
		{
				m_BufferSz = default_buffer_size;
				m_LocalPort = 0;
			SocketDataPrivate();
			m_Socket = pSocket;
			if (IsConnected)
			{
				StartSendDelegate d = new StartSendDelegate(this.StartSend);
				// StartSend runs on the thread pool and stays there until the connection closes.
				IAsyncResult asyncresult = d.BeginInvoke(null, null);
				m_StateEngine.Reading = true;
				m_StateEngine.ReceiveBuffer = new byte[default_buffer_size];
				m_Socket.BeginReceive(m_StateEngine.ReceiveBuffer, 0, default_buffer_size,
					SocketFlags.None, new AsyncCallback(AsyncReceivedComplete), this);
			}
		}

		/* Implement IDisposable. */
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/* Dispose(bool disposing) executes in two distinct scenarios.
        * If disposing equals true, the method has been called directly
        * or indirectly by a user's code. Managed and unmanaged resources
        * can be disposed.
        * If disposing equals false, the method has been called by the 
        * runtime from inside the finalizer and you should not reference 
        * other objects. Only unmanaged resources can be disposed.
        */
		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this.m_disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposing)
				{
					//chamar rotinas de liberar
					Close();
					// m_disposed is set only after Close, so callbacks that run during Close still
					// see the object as live.
					m_disposed = true;
				}
			}
		}

		/* Destructor.*/
		~SocketData()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}

		public int MaxLenQueue
		{
			get { return m_MaxLenQueue; }
			set
			{
				// Values below 1 become 1.
				if (value < 1)
					m_MaxLenQueue = 1;
				else
					m_MaxLenQueue = value;
			}
		}

		public IPEndPoint LocalIPEndPoint
		{
			get
			{
				try
				{
					return m_Socket == null ? null : (IPEndPoint)m_Socket.LocalEndPoint;
				}
				catch
				{
					return null;
				}
			}
		}

		public DateTime LastActivity
		{
			get
			{
				return m_LastActivity;
			}
			set
			{
				m_LastActivity = value;
			}
		}

		public string UniqueName
		{
			get
			{
				return m_IdUniqueName;
			}
			set
			{
				m_IdUniqueName = value;
			}
		}

		// public Properties
		public IPEndPoint RemoteIPEndPoint
		{
			get
			{
				return m_IPendpoint;
			}
		}

		public string RemoteIP
		{
			get
			{
				return m_RemoteIp;
			}
		}

		public ushort RemotePort
		{
			get
			{
				return (ushort)m_RemotePort;
			}
		}

		public void CancelSend()
		{
			m_StateEngine.StopSend = true;
		}

		public void CancelReceive()
		{
			m_StateEngine.StopReceive = true;
			m_HolderReceive.Clear();
		}

		public bool IsConnected
		{
			get
			{
				// The connection counts as connected while a connect is pending, before the socket
				// reports Connected.
				return m_Socket != null && ((m_Socket.Connected) || m_StateEngine.Connecting);
			}
		}

		public event ErrorEvent OnErrorEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ErrorEventDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ErrorEventDelegate -= value; }
		}

		public event DataArrivalEvent OnDataArrivalEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				DataArrivalEventDelegate += value;
				// a connection accepted by a server receives from its creation: raise the chunks queued before this handler came
				if (m_HolderReceive.Count > 0)
					new FireDataArrivalEventDelegate(FireDataArrivalEvent).BeginInvoke(new EventArgsReceivedData(m_HolderReceive), null, null);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { DataArrivalEventDelegate -= value; }
		}

		public event ClosedByRemoteSideEvent OnClosedByRemoteSideEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ClosedByRemoteSideEventDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ClosedByRemoteSideEventDelegate -= value; }
		}

		public event ConnectedToRemoteHostEvent OnConnectedToRemoteHostEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ConnectedToRemoteHostEventDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ConnectedToRemoteHostEventDelegate -= value; }
		}

		public event ProgressEvent OnProgressEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { ProgressEventDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { ProgressEventDelegate -= value; }
		}

		public event CompletedEvent OnCompletedEvent
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { CompletedEventDelegate += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { CompletedEventDelegate -= value; }
		}

		/// <summary>
		/// Handlers run on the thread that raises the event, mostly a thread-pool thread.
		/// </summary>
		private void FireErrorEvent(EventArgsException e)
		{
			if (ErrorEventDelegate != null) ErrorEventDelegate(this, e);
		}

		private void FireDataArrivalEvent(EventArgsReceivedData e)
		{
			if (DataArrivalEventDelegate != null) DataArrivalEventDelegate(this, e);
		}

		private void FireClosedByRemoteSideEvent(EventArgs e)
		{
			if (ClosedByRemoteSideEventDelegate != null) ClosedByRemoteSideEventDelegate(this, e);
		}

		private void FireConnectedToRemoteHostEvent(EventArgs e)
		{
			if (ConnectedToRemoteHostEventDelegate != null) ConnectedToRemoteHostEventDelegate(this, e);
		}

		private void FireProgressEvent(EventArgsProgress e)
		{
			if (ProgressEventDelegate != null) ProgressEventDelegate(this, e);
		}

		private void FireCompletedEvent(EventArgs e)
		{
			if (CompletedEventDelegate != null) CompletedEventDelegate(this, e);
		}

		public void ConfigLog(string pPath)
		{
			if (pPath == null)
			{
				pPath = "";
				return;
			}
			/* a ultima letra deve ser uma barra invertida */
			if (!pPath.EndsWith(@"\"))
				pPath += @"\";
		}

		public void Close()
		{
			m_StateEngine.Connecting = false;
			m_StateEngine.StopReceive = true;
			m_StateEngine.StopSend = true;
			// m_EvtClose is Reset again in finally, so the 10 ms sleep is the window in which
			// StartSend and the receive loop can see it set.
			m_EvtClose.Set();
			System.Threading.Thread.Sleep(10);
			try
			{
				if (m_Socket != null)
				{
					if (m_Socket.Connected)
						m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();
					m_Socket = null;
				}
			}
			catch
			{ }
			finally
			{
				m_EvtClose.Reset();
				m_Socket = null;
				// The flags are cleared so the same object can Connect again.
				m_StateEngine.StopSend = m_StateEngine.StopReceive = m_StateEngine.Reading = false;
			}
		}

		public void Connect(string remote_ip, int remote_port)
		{
			m_StateEngine.Connecting = true;
			m_RemoteIp = remote_ip;
			m_RemotePort = remote_port;
			if (m_Socket != null)
				Close();
			// Clearing the close signal keeps the new send loop from stopping at once.
			m_EvtClose.Reset();
			Reconnect();
		}

		public void Reconnect()
		{
			m_StateEngine.Connecting = true;
			m_StateEngine.StopReceive = m_StateEngine.StopSend = false;

			m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Binds to m_LocalPort on any local address; 0 lets the system pick a port.
			EndPoint pendpoint = new IPEndPoint(IPAddress.Any, m_LocalPort);

			try
			{
				m_Socket.Bind(pendpoint);
				#region Fixing IPAddress
				IPHostEntry host = null;
				IPAddress ipaddr = null;
				try
				{
					ipaddr = IPAddress.Parse(m_RemoteIp);
				}
				catch
				{
					// For a host name, the first resolved address is used; if none is found,
					// ipaddr stays null and creating the endpoint throws into the catch below.
					host = Dns.Resolve(m_RemoteIp);
					if (host != null && host.AddressList != null && host.AddressList.Length > 0)
						ipaddr = host.AddressList[0];
				}
				#endregion
				IPEndPoint remoteep = new IPEndPoint(ipaddr, m_RemotePort);
				m_IPendpoint = remoteep;
				m_LastActivity = DateTime.Now;
				m_IdUniqueName = IPAddress.Parse(m_IPendpoint.Address.ToString()) + ":" + m_IPendpoint.Port.ToString();

				IAsyncResult iar = m_Socket.BeginConnect(m_IPendpoint, new AsyncCallback(AsyncConnectComplete), this);
			}
			catch (Exception ex)
			{
				Close();
				FireErrorEvent(new EventArgsException(ex, ErrorLocation.CONNECTING));
			}
		}

		private delegate void FireConnectedToRemoteHostEventDelegate(EventArgs e);

		/// <summary>
		/// Static callback that gets the instance from AsyncState. On success it starts the
		/// connected event and StartSend asynchronously and clears Connecting.
		/// </summary>
		private static void AsyncConnectComplete(IAsyncResult ar)
		{
			bool has_error = false;
			SocketData pSelf = null;
			try
			{
				pSelf = (SocketData)ar.AsyncState;
				if (pSelf != null && !pSelf.m_disposed && pSelf.m_Socket != null)
				{
					pSelf.m_Socket.EndConnect(ar);
					FireConnectedToRemoteHostEventDelegate p = new FireConnectedToRemoteHostEventDelegate(pSelf.FireConnectedToRemoteHostEvent);
					IAsyncResult iar = p.BeginInvoke(EventArgs.Empty, null, null);

					StartSendDelegate d = new StartSendDelegate(pSelf.StartSend);
					iar = d.BeginInvoke(null, null);
				}
				pSelf.m_LastActivity = DateTime.Now;
			}
			catch (Exception ex)
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
				{
					#region Fixing TCPConnection (Server Closed)

					if (ex is SocketException)
					{
						SocketException se = (SocketException)ex;
						// These two codes are reported as a close by the remote side, not as an
						// error. The return still runs finally, which closes the connection.
						if (se.ErrorCode == 10053 || se.ErrorCode == 10054)
						{
							pSelf.FireClosedByRemoteSideEvent(EventArgs.Empty);
							return;
						}
					}

					#endregion
					pSelf.FireErrorEvent(new EventArgsException(ex, ErrorLocation.CONNECTING));
				}
			}
			catch
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
					pSelf.FireErrorEvent(new EventArgsException(new Exception("Unknown exception"), ErrorLocation.CONNECTING));
			}
			finally
			{
				if (pSelf != null && !pSelf.m_disposed)
				{
					if (has_error)
						pSelf.Close();
					else
						pSelf.m_StateEngine.Connecting = false;
				}
			}
		}

		public void Send(string buffer)
		{
			if (buffer == null || buffer.Length == 0)
				return;
			// Null or empty strings are ignored; text is sent as UTF-8.
			System.Text.Encoding e = new System.Text.UTF8Encoding(); // encoding
			Send(e.GetBytes(buffer));
		}

		public void Send(byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0)
				return;
			// Sending clears the stop flags, so Send works again after CancelSend.
			m_StateEngine.StopReceive = m_StateEngine.StopSend = false;
			// m_EvtUnlockedSendQueue starts set and serves as the lock on m_SendQueue: WaitOne
			// takes it and Set releases it. A WaitOne without its Set blocks every later send.
			this.m_EvtUnlockedSendQueue.WaitOne();
			m_SendQueue.Enqueue(buffer);
			this.m_EvtUnlockedSendQueue.Set();
			this.m_EvtMoreDataToSend.Set();
		}

		private delegate void FireProgressEventDelegate(EventArgsProgress e);

		/// <summary>
		/// A buffer goes out in pieces of at most m_BufferSz bytes, and Position counts the bytes
		/// already sent. For example, 10000 bytes with 4096 go out as 4096, 4096 and 1808.
		/// </summary>
		private static void AsyncSendComplete(IAsyncResult ar)
		{
			bool has_error = false;
			SocketData pSelf = null;
			try
			{
				pSelf = (SocketData)ar.AsyncState;
				if (pSelf != null && !pSelf.m_disposed && pSelf.m_Socket != null)
				{
					pSelf.m_LastActivity = DateTime.Now;
					int bytes_sent = pSelf.m_Socket.EndSend(ar);
					int total_bytes = pSelf.m_StateEngine.SendBuffer.Length;
					if ((bytes_sent + pSelf.m_StateEngine.Position) < total_bytes)
					{
						pSelf.m_StateEngine.Position += bytes_sent;
						// A cancel between pieces drops the rest of this buffer and the whole
						// queue, and sets m_EvtSendReady so StartSend is not left waiting.
						if (pSelf.m_StateEngine.StopSend)
						{
							pSelf.m_EvtUnlockedSendQueue.WaitOne();
							pSelf.m_SendQueue.Clear();
							pSelf.m_EvtUnlockedSendQueue.Set();
							pSelf.m_StateEngine.StopSend = false;
							pSelf.m_EvtSendReady.Set();
							return;
						}
						int offset = pSelf.m_StateEngine.Position;
						int buffer_size = (total_bytes - offset);
						IAsyncResult iar = pSelf.m_Socket.BeginSend(pSelf.m_StateEngine.SendBuffer,
							offset, buffer_size <= pSelf.m_BufferSz ? buffer_size : pSelf.m_BufferSz,
							SocketFlags.None, new AsyncCallback(AsyncSendComplete), pSelf);
						FireProgressEventDelegate p = new FireProgressEventDelegate(pSelf.FireProgressEvent);
						// The event reports the offset, the bytes still to send (not the piece
						// size) and the total.
						p.BeginInvoke(new EventArgsProgress(offset, buffer_size, total_bytes), null, null);
					}
					else
					{
						pSelf.m_StateEngine.Position = 0;
						pSelf.m_StateEngine.SendBuffer = null;
						pSelf.m_EvtSendReady.Set();
						// A connection made by Connect starts receiving only after its first send
						// completes.
						if (!pSelf.m_StateEngine.Reading)
						{
							pSelf.m_StateEngine.Reading = true;
							pSelf.m_StateEngine.ReceiveBuffer = new byte[default_buffer_size];
							pSelf.m_Socket.BeginReceive(pSelf.m_StateEngine.ReceiveBuffer, 0, default_buffer_size,
								SocketFlags.None, new AsyncCallback(AsyncReceivedComplete), pSelf);
						}
						pSelf.FireCompletedEvent(EventArgs.Empty);
					}
				}
			}
			catch (Exception ex)
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
				{
					#region Fixing TCPConnection (Server Closed)

					if (ex is SocketException)
					{
						SocketException se = (SocketException)ex;
						if (se.ErrorCode == 10053 || se.ErrorCode == 10054)
						{
							pSelf.FireClosedByRemoteSideEvent(EventArgs.Empty);
							return;
						}
					}

					#endregion
					pSelf.FireErrorEvent(new EventArgsException(ex, ErrorLocation.SENDING));
				}
			}
			catch
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
					pSelf.FireErrorEvent(new EventArgsException(new Exception("Unknown exception"), ErrorLocation.SENDING));
			}
			finally
			{
				if (has_error && (pSelf != null && !pSelf.m_disposed))
					pSelf.Close();
			}
		}

		private delegate void StartSendDelegate();

		/// <summary>
		/// Waits for data or for close, then sends the queue one buffer at a time. Returns when
		/// close is signalled or the socket is gone.
		/// </summary>
		private void StartSend()
		{
			WaitHandle[] waitMultiple = new WaitHandle[2] {
				m_EvtClose,
				m_EvtSendReady
			};
			WaitHandle[] waitAny = new WaitHandle[2] {
				m_EvtClose,
				m_EvtMoreDataToSend
			};
			try
			{
				int evt;
				while (true)
				{
					// aguardo vivo para envio de dados
					evt = WaitHandle.WaitAny(waitAny);
					// Index 0 is m_EvtClose.
					if (evt != 0 && m_Socket != null && m_Socket.Connected)
					{
						// The signal is reset before the queue is emptied, so a Send made
						// meanwhile sets it again and wakes the next round.
						m_EvtMoreDataToSend.Reset();
						while (m_SendQueue.Count > 0)
						{
							m_EvtUnlockedSendQueue.WaitOne();
							m_StateEngine.Position = 0;
							m_StateEngine.SendBuffer = (byte[])m_SendQueue.Dequeue();
							m_EvtUnlockedSendQueue.Set();
							int total_bytes = m_StateEngine.SendBuffer.Length;
							IAsyncResult iar = m_Socket.BeginSend(m_StateEngine.SendBuffer, m_StateEngine.Position,
								total_bytes <= m_BufferSz ? total_bytes : m_BufferSz, SocketFlags.None,
								new AsyncCallback(AsyncSendComplete), this);
							evt = WaitHandle.WaitAny(waitMultiple);
							if (!(evt != 0 && m_Socket != null && m_Socket.Connected))
							{
								// se status igual a 0 ou m_Socket Ã© null entao nao pode enviar mais nada
								return;
							}
						}
					}
					else
					{
						// ultimo evento sinalizado foi de encerramento, logo temina a thread
						break;
					}
				}
			}
			catch (Exception ex)
			{
				m_EvtUnlockedSendQueue.WaitOne();
				m_SendQueue.Clear();
				m_EvtUnlockedSendQueue.Set();

				if (ex is SocketException)
				{
					SocketException se = (SocketException)ex;
					// This code ends the loop quietly, without Close and without an event.
					if (se.ErrorCode == 10004)
					{
						// th is abroted
						return;
					}
					Close();
					#region Fixing TCPConnection (Server Closed)
					if (se.ErrorCode == 10053 || se.ErrorCode == 10054)
					{
						FireClosedByRemoteSideEvent(EventArgs.Empty);
						return;
					}
					#endregion
				}
				FireErrorEvent(new EventArgsException(ex, ErrorLocation.SENDING));
			}
		}

		// metodos auxiliares
		private delegate void FireDataArrivalEventDelegate(EventArgsReceivedData e);

		/// <summary>
		/// Each completed receive is queued as a DataHolder with its byte count, and the arrival
		/// event is raised asynchronously with the whole holder. Receiving 0 bytes means the peer
		/// closed.
		/// </summary>
		private static void AsyncReceivedComplete(IAsyncResult ar)
		{
			bool has_error = false;
			SocketData pSelf = null;
			int dataRead;
			byte[] buffer;
			try
			{
				pSelf = (SocketData)ar.AsyncState;
				if (pSelf != null && !pSelf.m_disposed && pSelf.m_Socket != null)
				{
					pSelf.m_LastActivity = DateTime.Now;
					dataRead = pSelf.m_Socket.EndReceive(ar);
					if (dataRead > 0)
					{
						buffer = pSelf.m_StateEngine.ReceiveBuffer;
						if (buffer != null)
						{
							// The buffer now belongs to the holder, so a new one is made for the
							// next receive.
							pSelf.m_StateEngine.ReceiveBuffer = null;
							FireDataArrivalEventDelegate p = new FireDataArrivalEventDelegate(pSelf.FireDataArrivalEvent);
							pSelf.m_HolderReceive.Enqueue(new DataHolder(buffer, dataRead));
							IAsyncResult iar = p.BeginInvoke(new EventArgsReceivedData(pSelf.m_HolderReceive), null, null);
						}
					}
					else
					{
						pSelf.FireClosedByRemoteSideEvent(EventArgs.Empty);
						return;
					}
					// Polls until there is data or the peer closes, then starts the next receive.
					// StopReceive or a closed socket stops reading.
					while (true)
					{
						if (!pSelf.m_disposed && pSelf.m_Socket != null && pSelf.m_Socket.Connected)
						{
							if (!pSelf.m_StateEngine.StopReceive)
							{
								// Returns 0 only when m_EvtClose is set; its 2 ms timeout is also
								// the pause between polls.
								if (WaitHandle.WaitAny(new WaitHandle[] { pSelf.m_EvtClose }, 2, true) == 0)
								{
									pSelf.m_StateEngine.Reading = false;
									return;
								}
								int available = pSelf.m_Socket.Available;
								// readable with nothing available: the peer closed, the receive below reads its end (0 bytes)
								if (available > 0 || pSelf.m_Socket.Poll(0, SelectMode.SelectRead))
								{
									// The buffer is sized to the available bytes, or 4096 when
									// only the close is pending.
									pSelf.m_StateEngine.ReceiveBuffer = new byte[available > 0 ? available : default_buffer_size];
									pSelf.m_StateEngine.Reading = true;
									pSelf.m_Socket.BeginReceive(pSelf.m_StateEngine.ReceiveBuffer
										, 0, pSelf.m_StateEngine.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(AsyncReceivedComplete), pSelf);
									break;
								}
							}
							else
							{
								pSelf.m_StateEngine.Reading = false;
								break;
							}
						}
						else
						{
							try
							{
								pSelf.m_StateEngine.Reading = false;
							}
							catch
							{ }
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
				{
					#region Fixing TCPConnection (Server Closed)

					if (ex is SocketException)
					{
						SocketException se = (SocketException)ex;
						if (se.ErrorCode == 10053 || se.ErrorCode == 10054)
						{
							System.Console.WriteLine("ReceivedComplete:Closed by remote side");
							pSelf.FireClosedByRemoteSideEvent(EventArgs.Empty);
							return;
						}
					}

					#endregion
					// Receive errors are reported with the CONNECTING location.
					pSelf.FireErrorEvent(new EventArgsException(ex, ErrorLocation.CONNECTING));
				}
			}
			catch
			{
				has_error = true;
				if (pSelf != null && !pSelf.m_disposed)
					pSelf.FireErrorEvent(new EventArgsException(new Exception("Unknown exception"), ErrorLocation.CONNECTING));
			}
			finally
			{
				if (pSelf != null && !pSelf.m_disposed)
				{
					if (has_error)
						pSelf.Close();
				}
			}
		}

		// classe auxiliares
		class StateEngine
		{
			/// <summary>
			/// Each property locks on this object, so a single read or write is seen across
			/// callback threads; a read followed by a write, as in Position += n, is not atomic.
			/// </summary>
			private bool m_StopReceive;
			private bool m_StopSend;
			private bool m_Connecting;
			private bool m_Reading;
			private int m_Position;
			private byte[] m_SendBuffer;
			private byte[] m_ReceiveBuffer;

			public StateEngine()
			{
				m_Reading = m_StopSend = m_StopReceive = m_Connecting = false;
				m_ReceiveBuffer = m_SendBuffer = null;
				m_Position = 0;
			}

			public bool Connecting
			{
				get
				{
					lock (this)
					{
						return m_Connecting;
					}
				}
				set
				{
					lock (this)
					{
						m_Connecting = value;
					}
				}
			}

			public bool StopSend
			{
				get
				{
					lock (this)
					{
						return m_StopSend;
					}
				}
				set
				{
					lock (this)
					{
						m_StopSend = value;
					}
				}
			}

			public bool StopReceive
			{
				get
				{
					lock (this)
					{
						return m_StopReceive;
					}
				}
				set
				{
					lock (this)
					{
						m_StopReceive = value;
					}
				}
			}

			public bool Reading
			{
				get
				{
					lock (this)
					{
						return m_Reading;
					}
				}
				set
				{
					lock (this)
					{
						m_Reading = value;
					}
				}
			}

			public int Position
			{
				get
				{
					lock (this)
					{
						return m_Position;
					}
				}
				set
				{
					lock (this)
					{
						m_Position = value;
					}
				}
			}

			public byte[] SendBuffer
			{
				get
				{
					lock (this)
					{
						return m_SendBuffer;
					}
				}
				set
				{
					lock (this)
					{
						m_SendBuffer = value;
					}
				}
			}

			public byte[] ReceiveBuffer
			{
				get
				{
					lock (this)
					{
						return m_ReceiveBuffer;
					}
				}
				set
				{
					lock (this)
					{
						m_ReceiveBuffer = value;
					}
				}
			}
		}
	}
}
