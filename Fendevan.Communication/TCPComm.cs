/*
 * Sends framed byte commands to a TCP host through a SocketData connection and reports the framed
 * reply, or an error, through OnDataReady. AsyncSendCommand frames the payload and starts a
 * timeout watcher on a pool thread. It then either connects, in which case the send happens in the
 * connection callback, or sends at once. Socket callbacks pass received chunks to
 * OnDataArrivalEvent, which rebuilds STX…ETX frames across chunks and hands each one to
 * ProcessPacket for acknowledgement. Reply, socket error, remote close, abort and timeout all end
 * in FireOnAsyncDataReady, which resets the call state, releases the watcher and raises the event
 * unless CloseCommunication has run.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Runtime.CompilerServices;
using Fendevan.Common;

namespace Fendevan.Communication
{
	/// <summary>
	/// Summary description for TCPComm.
	/// </summary>
	public class TCPComm : IBaseCommunication
	{
		/// <summary>
		/// Outgoing frames are wrapped as STX payload ETX CR LF. Incoming frames are cut from STX
		/// to ETX. A chunk starting with ACK or NAK that completes no frame is only logged.
		/// </summary>
		private const byte STX = 2;
		private const byte ETX = 3;
		private const byte ACK = 6;
		private const byte NAK = 21;
		private const byte CR = 13;
		private const byte LF = 10;

		/// <summary>
		/// UTF-8 decoder used only to turn the shortened send preview into log text.
		/// </summary>
		private System.Text.Encoding encoding;
		private bool m_disposed;
		/// <summary>
		/// Socket wrapper whose events drive all receiving. Dispose sets it to null, so no other
		/// member may be called after Dispose.
		/// </summary>
		private SocketData m_socket;

		private delegate void TimeOutWatchDelegate();
		/// <summary>
		/// FireOnAsyncDataReady signals this to tell the waiting TimeOutWatch that the call
		/// finished. It is reset at the start of each send.
		/// </summary>
		private System.Threading.AutoResetEvent m_EvtTimeOut;

		private byte[] m_Data;
		/// <summary>
		/// Holds the current frame under the instance lock. The setter frames the value instead of
		/// storing it: a 5-byte payload becomes 9 bytes, with STX at 0, the payload at 1..5, ETX at
		/// 6, CR at 7 and LF at 8. Setting null clears the frame, so OnConnectedToRemoteHostEvent
		/// sends nothing for a finished call.
		/// </summary>
		private byte[] DataToSend 
		{
			get 
			{
				lock (this)
				{
					return m_Data;
				}
			}
			set 
			{
				lock (this)
				{
					m_Data = null;

					if (value != null)
					{
						m_Data = new byte[value.Length + 4];
						
						Array.Copy(value, 0, m_Data, 1, value.Length);
						m_Data[0] = STX;
						m_Data[m_Data.Length - 3] = ETX;
						m_Data[m_Data.Length - 2] = CR;
						m_Data[m_Data.Length - 1] = LF;
					}
				}
			}
		}

		/// <summary>
		/// Call state: None when idle, Sending until the frame goes to the socket, WaitingData
		/// until a reply arrives, DataReceived just before the reply is raised. ProcessPacket
		/// rejects frames that arrive while it is None.
		/// </summary>
		private StatusType m_CallType;
		private string m_ServerIP;
		private int		m_Port;
		private int		m_iTimeout;

		private string	m_sError;

		/// <summary>
		/// Subscribes to all four socket events and sets defaults that ConfigParameters may
		/// replace: local host, port 1609 and a 30000 ms timeout. The shutdown flag starts true, so
		/// no OnDataReady is raised until AsyncSendCommand clears it.
		/// </summary>
		public TCPComm()
		{
			encoding = new System.Text.UTF8Encoding();
			m_CallType = StatusType.None;
			m_disposed = false;
			m_socket = new SocketData();
			m_socket.OnErrorEvent += new ErrorEvent(OnSocketErrorEvent);
			m_socket.OnConnectedToRemoteHostEvent += new ConnectedToRemoteHostEvent(OnConnectedToRemoteHostEvent);
			m_socket.OnClosedByRemoteSideEvent += new ClosedByRemoteSideEvent(OnClosedByRemoteSideEvent);
			m_socket.OnDataArrivalEvent += new DataArrivalEvent(OnDataArrivalEvent);
			m_EvtTimeOut = new AutoResetEvent(false);
			m_sError = "";

            m_Log = new ASTraces();
            ErrorHolder.RegisterTrace(m_Log);
            m_ServerIP = "127.0.0.1";
			m_Port = 1609;
			m_iTimeout = 30000;
            m_bCommunicationIsShutdown = true;
		}

        #region NoShared
        /// <summary>
        /// True from construction and after CloseCommunication, false once AsyncSendCommand runs.
        /// While it is true, FireOnAsyncDataReady still resets the call state but raises no event.
        /// </summary>
        private bool m_bCommunicationIsShutdown;
        #endregion
        #region Dispose Memory Management
        public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        // Protected implementation of Dispose pattern. 
        private void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the socket. From the finalizer, disposing is
            // false, so nothing runs and m_disposed stays false. A second explicit call is skipped
            // by the flag.
            if (m_disposed == false)
            {
                if (disposing == true)
                {
                    m_socket.Close();
                    m_socket.Dispose();
                    m_socket = null;

                    m_disposed = true;
                }
            }
        }

        ~TCPComm()
        {
            Dispose(false);
        }
        #endregion

        public string ErrorMsg
		{
			get { return m_sError; }
		}

        public StatusType Status
        {
            get
            {
                lock (this)
                {
                    return m_CallType;
                }
            }
            set
            {
                lock (this)
                {
                    m_CallType = value;
                }
            }
        }

        /// <summary>
        /// The flag is set first so that any error or close events triggered by cancelling and
        /// closing the socket below are not passed to subscribers.
        /// </summary>
        public void CloseCommunication()
        {
            m_bCommunicationIsShutdown = true;
			m_socket.CancelSend();
			m_socket.CancelReceive();
			m_socket.Close();
        }

        /// <summary>
        /// Acts only while a call is pending. The state is reset before the event args are built,
        /// so they carry StatusType.None. The socket stays open, and FireOnAsyncDataReady releases
        /// the timeout watcher.
        /// </summary>
        public void Abort()
        {
            if (m_CallType != StatusType.None)
            {
                m_CallType = StatusType.None;
                FireOnAsyncDataReady(new DataReadyEventArgs(new Exception ("Abort was called"), m_CallType));
            }
        }

        /// <summary>
        /// ServerAddress (string) and ServerPort (int) are read by name through TypeDescriptor, so
        /// any object with those properties works. A missing property or a wrong type throws inside
        /// its own try and keeps the previous value. A null myParam returns before the log settings
        /// are applied, but the timeout is still taken.
        /// </summary>
        public void ConfigParameters(int p_iTimeout, Fendevan.Common.Logs pTracesCfg, object myParam)
        {
            m_iTimeout = p_iTimeout;
            if (myParam == null)
                return;

            PropertyDescriptorCollection _propertyDescriptorCollection = TypeDescriptor.GetProperties(myParam);

            try
            {
                m_ServerIP = (String)_propertyDescriptorCollection["ServerAddress"].GetValue(myParam);
            }
            catch
            {
            }
            try
            {
                m_Port = (int)_propertyDescriptorCollection["ServerPort"].GetValue(myParam);
            }
            catch
            {
            }

            m_Log.VersionCreateur = "1.0.0";
            m_Log.Path = pTracesCfg.LogFolder;
            m_Log.Prefixe = "COMM";
            m_Log.TypeLogFile = ASTraces.WORKFILE.TYPE_LOG;
            m_Log.OrigineFichier = pTracesCfg.KioskName;
            m_Log.CreateurFichier = "Fendevan.Communication.dll";
        }

        private ASTraces m_Log;

		/// <summary>
		/// Sends a command asynchronous(OnResult event is triggered when a response is received).
		/// </summary>
		/// <param name="p_sData">The data to be send to the host.</param>
        public bool AsyncSendCommand(byte[] p_sData)
		{
            // ret is never changed, so the method returns true; failures reach the caller only
            // through OnDataReady.
            bool ret = true;

            // Reset m_EvtTimeOut to signaled = false
			m_bCommunicationIsShutdown = false;
            m_sError = "";
            m_Log.Write("", "============================================================");
            m_Log.Write("", "Resetting m_EvtTimeOut in function AsyncSendCommand()");
			// The reset happens before the watcher starts, so a signal left from an earlier call
			// cannot end the new wait at once.
			m_EvtTimeOut.Reset();
            
            DataToSend = p_sData;

			TimeOutWatchDelegate TimeOutFunction = new TimeOutWatchDelegate(this.TimeOutWatch);
			// BeginInvoke runs TimeOutWatch on a thread-pool thread, so the timeout clock starts
			// before the connect or send. The IAsyncResult is never waited on.
			IAsyncResult cnx = TimeOutFunction.BeginInvoke (null, null);

            // If not connected, opens the socket.
            if (!m_socket.IsConnected)
            {
                m_CallType = StatusType.Sending;
                // Connect only opens the socket. OnConnectedToRemoteHostEvent sends the frame
                // later and moves the state to WaitingData.
                m_socket.Connect(m_ServerIP, m_Port);
            }
            else
            {
                m_CallType = StatusType.Sending;

                // Sends the data.
                if (DataToSend != null)
                {
                    // display only the first 63 caracters of DataToSend
                    int len = 63;
                    // The log preview is up to 60 frame bytes followed by three ASCII dots (46). A
                    // 100-byte frame logs bytes 0..59 plus "...", and a 10-byte frame logs bytes
                    // 0..6 plus "...".
                    if (DataToSend.Length < 63) len = DataToSend.Length;
                    byte[] tempDataToSend = new byte[len];
                    for (int i = 0; i < len - 3 ; i++)
                        tempDataToSend[i] = DataToSend[i];
                    tempDataToSend[len-3] = 46;
                    tempDataToSend[len-2] = 46;
                    tempDataToSend[len-1] = 46;
                    
                    m_Log.Write("SEND", encoding.GetString(tempDataToSend));
                }
                // Used when already connected; the state becomes WaitingData only after Send
                // returns.
                m_socket.Send(DataToSend);
                m_CallType = StatusType.WaitingData;

            }
            return ret;
		}

		#region Events
		private DataReadyEventHandler m_DataReady;

		/// <summary>
		/// Event that is raise when a command returns data.
		/// </summary>
		public event DataReadyEventHandler OnDataReady
		{
			// Synchronized locks the instance during add and remove, the same lock that DataToSend
			// and Status take.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_DataReady += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_DataReady -= value;
			}
		}
		#endregion

		//This function is raised when the response from the host is received
		private void FireOnAsyncDataReady(DataReadyEventArgs e)
		{
            // Tells commnand that no more data is to be received.
            m_CallType = StatusType.None;

			// The timeout path is recognised by its exact message text "TimeOut."; that watcher
			// has already stopped waiting, so the event is not set. Every other outcome wakes the
			// watcher so it does not report a timeout later.
			if( (e.Data as Exception) == null || ((e.Data as Exception).Message != "TimeOut.") )
			{
                m_Log.Write("", "Signaling event m_EvtTimeOut...");
				m_EvtTimeOut.Set();
			}

            // Clears the Data to send.
			DataToSend = null;

            // Subscribers run on whichever thread produced the outcome: a socket callback, the
            // watcher thread or the caller of Abort.
            if (m_DataReady != null && !m_bCommunicationIsShutdown)
            {
                m_DataReady(this, e);
            }
        }

		/// <summary>
		/// Waits up to m_iTimeout ms for the completion signal. With the default 30000, a reply
		/// after 5 s wakes it at 5 s. With no reply, it cancels pending socket I/O at 30 s and
		/// reports Exception("TimeOut.") with status None. The connection itself is left open.
		/// </summary>
		private void TimeOutWatch()
		{
			// The name is built from the current second and millisecond and only tags this
			// watcher's log lines.
			string _ctxThread = "MyThread" + DateTime.Now.Second + DateTime.Now.Millisecond;
			m_Log.Write("", "Creation de thread " + _ctxThread);
			if (!m_EvtTimeOut.WaitOne(m_iTimeout, true))
			{
				m_Log.Write("", "Timeout. Resetting m_EvtTimeOut. Thread name=" + _ctxThread);
				m_EvtTimeOut.Reset();
				m_CallType = StatusType.None;
				m_socket.CancelSend();
				m_socket.CancelReceive();

				FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("TimeOut."), m_CallType));

			}
			else
			{
				m_Log.Write("", "m_EvtTimeOut has been signaled. Thread name=" + _ctxThread);
			}
		}

        /// <summary>
        /// Sends the frame that AsyncSendCommand prepared once the socket opens. If a timeout or
        /// abort has already cleared DataToSend, nothing is sent.
        /// </summary>
        private void OnConnectedToRemoteHostEvent(object sender, EventArgs e)
		{
            // If there is some data to send, sends it.
			if (DataToSend != null)
			{
                if (DataToSend != null)
                {
                    // display only the first 63 caracters of DataToSend
                    int len = 63;
                    if (DataToSend.Length < 63) len = DataToSend.Length;
                    byte[] tempDataToSend = new byte[len];
                    for (int i = 0; i < len - 3 ; i++)
                        tempDataToSend[i] = DataToSend[i];
                    tempDataToSend[len-3] = 46;
                    tempDataToSend[len-2] = 46;
                    tempDataToSend[len-1] = 46;
                    m_Log.Write("SEND", encoding.GetString(tempDataToSend));
                }
				m_socket.Send(DataToSend);
				m_CallType = StatusType.WaitingData;
			}
		}

        /// <summary>
        /// A remote close is reported as an error carrying the state at that moment, for example
        /// WaitingData.
        /// </summary>
        private void OnClosedByRemoteSideEvent(object sender, EventArgs e)
		{
			FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Connection closed by remote server"), m_CallType));
		}

        private void OnSocketErrorEvent(object sender, EventArgsException e)
		{
			FireOnAsyncDataReady(new DataReadyEventArgs(e.exception, m_CallType));
		}

		//This function is raised when a data packet is received
        private void OnDataArrivalEvent(object sender, EventArgsReceivedData e)
        {
            #region
            // Busy stops re-entry: a second arrival during processing returns at once. The running
            // loop still picks up the new chunks, because it repeats while the queue holds more
            // than it left.
            if (e.HolderReceive.Busy)
                return;
            try
            {
                e.HolderReceive.Busy = true;

                //If bussy skip processing.
                //_SocketData value is saved by TransferDataToHolder so it shouldn't be critical.

                int iCount;
                // Each pass copies the queue to an array, scans the chunks in order, cuts out
                // every complete frame, then dequeues chunks 0..LastHolderCompleted.
                do
                {
                    //Converts the queue to a array so we can use C# array functions for some of the StTX/EndTX operations.
                    DataHolder[] Data = e.HolderReceive.ToArray();

                    iCount = Data.Length;
                    if (iCount == 0)
                        return;

                    // StartStructure and EndStructure are chunk indices; StartByte and EndByte are
                    // offsets within those chunks. SizeRequired counts the bytes from STX through
                    // ETX.
                    int StartStructure = -1;
                    int EndStructure = -1;
                    int StartByte = -1;
                    int EndByte = -1;
                    int LastHolderCompleted = -1;

                    DataHolder DataPart = null;

                    int SizeRequired = 0;

                    for (int j = 0; j < Data.Length; j++)
                    {
                        DataPart = Data[j];

                    	//Verifies that there is some data on the buffer.
                    	if (DataPart.cnBuffer == null || DataPart.szBuffer == 0)
                    		continue;

                        // Both searches cover only the valid bytes (szBuffer), not the whole
                        // array.
                        int iTemp = Array.IndexOf<byte>(DataPart.cnBuffer, STX, 0, DataPart.szBuffer);
                        int iEnd = Array.IndexOf<byte>(DataPart.cnBuffer, ETX, 0, DataPart.szBuffer);
                        // a start after the end of the open frame belongs to the next frame
                        if (iTemp != -1 && (StartStructure == -1 || iEnd == -1 || iTemp < iEnd))
                        {
                            StartByte = iTemp;
                            StartStructure = j;
                            SizeRequired = DataPart.szBuffer - StartByte;
                        }
                        else
                        {
                            SizeRequired += DataPart.szBuffer;
                        }

                        // the first end after the start
                        iTemp = StartStructure == j ? Array.IndexOf<byte>(DataPart.cnBuffer, ETX, StartByte, DataPart.szBuffer - StartByte) : iEnd;
                        if (iTemp != -1)
                        {
                            if (StartStructure != -1)
                            {
                                EndStructure = j;
                                EndByte = iTemp;

                                // Example: chunk 0 is STX A B (size 3) and chunk 1 is C ETX CR LF
                                // (size 4). Chunk 0 sets StartByte 0 and SizeRequired 3. Chunk 1
                                // adds 4 for 7, finds ETX at 1, then subtracts 4-1-1 = 2, giving 5
                                // bytes: STX A B C ETX. When both ends fall in one chunk, the size
                                // is EndByte-StartByte+1.
                                if (StartStructure == EndStructure)
                                {
                                    SizeRequired = EndByte - StartByte + 1;
                                }
                                else
                                {
                                    SizeRequired -= DataPart.szBuffer - EndByte - 1;
                                }
                            }

                            // An ETX with no open frame still marks the chunk as consumed, so
                            // stray bytes before a frame are dropped from the queue.
                            LastHolderCompleted = j;
                        }

                        if ((StartStructure != -1) && (EndStructure != -1))
                        {
                            //Creates a buffer with all the data even if spaned between packets.
                            //All the other information is erased since we do not need it alone.
                            //Reset the array.
                            Byte[] Buffer = new Byte[SizeRequired];

                            int iBufferPos = 0;

                            // Copies from StartByte to the end of each earlier chunk, with
                            // StartByte becoming 0 after the first. It then copies the last chunk
                            // up to and including ETX.
                            int k = StartStructure;
                            //Copies the First Packet
                            while (k < EndStructure)
                            {
                                Array.Copy(Data[k].cnBuffer, StartByte, Buffer, iBufferPos, Data[k].szBuffer - StartByte);
                                iBufferPos += Data[k].szBuffer - StartByte;
                                StartByte = 0;
                                k++;
                            }

                            Array.Copy(Data[EndStructure].cnBuffer, StartByte, Buffer, iBufferPos, EndByte - StartByte + 1);

                            int CharsRemoved = 0;

                            // Removes the framing bytes wherever they appear. The array keeps its
                            // length, so FillWith turns the freed tail into spaces (32). In the
                            // example, STX A B C ETX becomes A B C plus two spaces, and
                            // ProcessPacket gets that 5-byte array.
                            EliminateChars(ref Buffer, ref CharsRemoved, ETX);
                            EliminateChars(ref Buffer, ref CharsRemoved, STX);
                            EliminateChars(ref Buffer, ref CharsRemoved, CR);
                            EliminateChars(ref Buffer, ref CharsRemoved, LF);

                            FillWith(ref Buffer, Buffer.Length - CharsRemoved, 32);
                            
                            ProcessPacket(Buffer);

                            LastHolderCompleted = EndStructure;

                            StartStructure = -1;
                            EndStructure = -1;

                            // the rest of the chunk (the next frames) stays queued and is scanned again
                            if (EndByte + 1 < DataPart.szBuffer)
                            {
                                // The chunk is shrunk to its bytes after ETX. j-- makes the loop
                                // visit it again, and LastHolderCompleted = j-1 keeps it off the
                                // dequeue range. In the example, CR LF stays queued while chunk 0
                                // is dequeued.
                                byte[] Rest = new byte[DataPart.szBuffer - EndByte - 1];
                                Array.Copy(DataPart.cnBuffer, EndByte + 1, Rest, 0, Rest.Length);
                                DataPart.cnBuffer = Rest;
                                DataPart.szBuffer = Rest.Length;
                                LastHolderCompleted = j - 1;
                                j--;
                            }
                        }
                        else if ((Data[j].cnBuffer[0] == ACK) || (Data[j].cnBuffer[0] == NAK))
                        {
                            // Logging is the only handling here. Whether this chunk leaves the
                            // queue still depends on LastHolderCompleted.
                            if (Data[j].cnBuffer[0] == ACK)
                                m_Log.Write("", "received ACK. Doing nothing   ;-)");
                            else
                                m_Log.Write("", "received NAK. Doing nothing   ;-)");
                        }
                    }

                    // iCount ends as the number of snapshot chunks still queued. The do-while
                    // repeats only if the queue now holds a different, non-zero count, meaning
                    // chunks arrived during the pass.
                    if (LastHolderCompleted != -1)
                    {
                        for (int k = 0; k <= LastHolderCompleted; k++)
                        {
                            e.HolderReceive.Dequeue();
                            iCount--;
                        }
                    }
                } while (iCount != e.HolderReceive.Count && e.HolderReceive.Count != 0);

                e.HolderReceive.Busy = false;
            }
            catch
            {
                // Any exception empties the queue, so the next arrival starts from nothing;
                // finally clears Busy either way.
                e.HolderReceive.Clear();
            }
            finally
            {
                e.HolderReceive.Busy = false;
            }

            #endregion
            
        }


        #region Fill With and Eliminate Chars Routines

        /// <summary>
        /// Overwrites pBytes from StartPoz to the end with vValue. A StartPoz at or past the length
        /// changes nothing.
        /// </summary>
        private void FillWith(ref Byte[] pBytes, int StartPoz, Byte vValue)
        {
            for (int i = StartPoz; i < pBytes.Length; i++)
                pBytes[i] = vValue;
        }

        /// <summary>
        /// Removes each vToRemove byte by shifting the following bytes one place left. CharsRemoved
        /// carries over between calls and shrinks the searched range, so bytes in the stale tail
        /// are not found again. Example with STX A B C ETX: ETX removal leaves the bytes as they
        /// are and sets the count to 1. STX removal then gives A B C ETX ETX with count 2, and the
        /// last two positions are left for FillWith.
        /// </summary>
        private void EliminateChars(ref Byte[] pBytes, ref int CharsRemoved, Byte vToRemove)
        {
            int i = 0;
            int temp = 0;

            while ((temp = Array.IndexOf<Byte>(pBytes, vToRemove, i, pBytes.Length - CharsRemoved - i)) != -1)
            {
                if (temp == 0)
                    Array.Copy(pBytes, 1, pBytes, temp, pBytes.Length - 1);
                else if (temp == pBytes.Length - 1)
                    Array.Copy(pBytes, 0, pBytes, 0, pBytes.Length - 1);
                else
                {
                    Array.Copy(pBytes, 0, pBytes, 0, temp);
                    Array.Copy(pBytes, temp + 1, pBytes, temp, pBytes.Length - temp - 1);
                }
                CharsRemoved++;
                // The search resumes at the removed position, which now holds the byte that
                // followed it.
                i = temp;
            }
        }

        #endregion

        /// <summary>
        /// Runs for every rebuilt frame. With no call pending, it drops the frame and raises an
        /// error. Otherwise it logs the frame, sends ACK CR LF back, and raises the frame as data
        /// with status DataReceived. Exceptions are logged and not rethrown, so OnDataArrivalEvent
        /// keeps its queue.
        /// </summary>
        private void ProcessPacket(Byte[] packet)
        {
            try
            {
                if (m_CallType == StatusType.None)
                {
                    m_Log.Write("", "m_CallType = None");
                    m_socket.CancelReceive();
                    FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Not waiting data"), m_CallType));
                    return;
                }

                // Sends ACK
                System.Text.Encoding encoding;
                encoding = new System.Text.UTF8Encoding();


                if ((packet == null))
                {
                    m_Log.Write("", "Packet null");
                    return;
                }
                else if (packet.Length == 0)
                {
                    m_Log.Write("", "Packet empty");
                    return;
                }

                // Send ACK if not, nothing is send.
                byte[] AckMsg = new byte[3];
                AckMsg[0] = ACK;
                AckMsg[1] = CR;
                AckMsg[2] = LF;

                // Affiche uniquement les 63 premiers caracteres de DataToSend
                if (packet != null)
                {
                    // display only the first 63 caracters of DataToSend
                    int len = 63;
                    // Math.Max keeps the preview at least three bytes so the dots fit; a 2-byte
                    // packet logs as "...".
                    if (packet.Length < 63) len = Math.Max(packet.Length, 3);
                    byte[] tempDataToSend = new byte[len];
                    for (int i = 0; i < len - 3 ; i++)
                        tempDataToSend[i] = packet[i];
                    tempDataToSend[len-3] = 46;
                    tempDataToSend[len-2] = 46;
                    tempDataToSend[len-1] = 46;
                    m_Log.Write("RECEIVE", encoding.GetString(tempDataToSend));
                }
                m_Log.Write("", "Data received is good.");
                m_Log.Write("", "Sending ACK to PMS server.");
                m_socket.Send(AckMsg);

                m_CallType = StatusType.DataReceived;
                // The args capture DataReceived here, although FireOnAsyncDataReady resets the
                // field to None before raising them.
                FireOnAsyncDataReady(new DataReadyEventArgs(packet, m_CallType));

            }
            catch (Exception ex)
            {
                m_Log.WriteException("", ex);
            }

        }

        

    }
}
