/*
 * Runs the client side of one request and reply over TCP: a request is sent to the configured
 * server and a single whole reply message is handed back through OnDataReady. Status goes from
 * None to Sending, WaitingData and, on a reply, DataReceived, then back to None. AsyncSendCommand
 * connects if needed, in which case the connected handler does the send, and starts a timeout
 * watcher on a pool thread that waits on m_EvtTimeOut. Every outcome (reply, remote close, socket
 * error, timeout, abort) ends in FireOnAsyncDataReady, which clears the state, signals the watcher
 * and raises OnDataReady unless CloseCommunication was called. Incoming chunks are framed with
 * SmartParserPackets the same way as in the server.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Threading;

namespace Fendevan.Communication
{
    public class TCPCommXmlNoAck : IBaseCommunication, IDisposable
    {
        private bool m_disposed = false;
        private SocketData m_socket;
        private AutoResetEvent m_EvtTimeOut;
        private byte[] m_Data;
        private StatusType m_CallType;
        private string m_ServerIP;
        private int m_Port;
        /// <summary>
        /// Reply timeout in milliseconds, passed to WaitOne.
        /// </summary>
        private int m_iTimeout;
        private string m_sError;
        private Encoding encoding;
        /// <summary>
        /// Stays true until a send starts; CloseCommunication sets it so results that arrive after
        /// closing are not raised.
        /// </summary>
        private bool m_bCommunicationIsShutdown;
        private bool m_RemoveHeaderXML = false;
        private bool m_AttribsOneLine = false;
        private SmartParserPackets m_Parser;
        /// <summary>
        /// Trace writer, configured in ConfigParameters from the log folder and kiosk name.
        /// </summary>
        private Fendevan.Common.ASTraces m_Log;
         public event DataReadyEventHandler OnDataReady;

        //--------------------------------------------------------------
        public TCPCommXmlNoAck()
        {
            encoding = new UTF8Encoding();
            m_CallType = StatusType.None;
            m_disposed = false;
            m_socket = new SocketData();
            m_socket.OnErrorEvent += new ErrorEvent(OnSocketErrorEvent);
            m_socket.OnConnectedToRemoteHostEvent += new ConnectedToRemoteHostEvent(OnConnectedToRemoteHostEvent);
            m_socket.OnClosedByRemoteSideEvent += new ClosedByRemoteSideEvent(OnClosedByRemoteSideEvent);
            m_socket.OnDataArrivalEvent += new DataArrivalEvent(OnDataArrivalEvent);
            m_EvtTimeOut = new AutoResetEvent(false);
            m_sError = "";
            m_ServerIP = "127.0.0.1";
            m_Port = 1609;
            m_iTimeout = 30000;
            m_bCommunicationIsShutdown = true;
            m_Parser = new SmartParserPackets(true);
            m_RemoveHeaderXML = false;
            m_AttribsOneLine = false;
            m_Parser.Clear();
            m_Log = new Fendevan.Common.ASTraces();

        }

        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_socket.Close();
                    m_socket.Dispose();
                    m_socket = null;
                    m_disposed = true;
                }
            }
        }

        ~TCPCommXmlNoAck()
        {
            Dispose(false);
        }

        public string ErrorMsg
        {
            get { return m_sError; }
        }

        /// <summary>
        /// Reads and writes go through lock(this), the same lock DataToSend uses.
        /// </summary>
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

        public void CloseCommunication()
        {
            // The flag is set before cancelling and closing, so callbacks caused by the close do
            // not reach OnDataReady. The socket object stays, so a later AsyncSendCommand can take
            // its connect branch.
            m_bCommunicationIsShutdown = true;
            m_socket.CancelSend();
            m_socket.CancelReceive();
            m_socket.Close();
        }

        /// <summary>
        /// Does nothing when idle; otherwise reports an "Abort was called" exception with the
        /// status at the time, which also signals m_EvtTimeOut so the watcher finishes.
        /// </summary>
        public void Abort()
        {
            if (m_CallType == StatusType.None)
                return;
            StatusType oldStatus = m_CallType;
            m_CallType = StatusType.None;
            FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Abort was called"), oldStatus));
        }
        //---------------------------------------------------------------
        public void ConfigParameters(int p_iTimeout, Fendevan.Common.Logs pTracesCfg, object myParam)
        {
            // The timeout is stored even when myParam is null, in which case nothing else changes.
            m_iTimeout = p_iTimeout;
            if(myParam==null)
                return;
            // Names are cleared before reading; unlike the server, no fallback list is loaded when
            // the array is missing.
            m_Parser.Clear();
            try
            {
                PropertyDescriptorCollection myAttributes = TypeDescriptor.GetProperties(myParam);
                object objTransportLayer = null;
                try
                {
                    // Address and port come from a nested TransportLayer object; a missing object
                    // or property keeps the previous values.
                    objTransportLayer = myAttributes["TransportLayer"].GetValue(myParam);
                }
                catch { }
                if (objTransportLayer != null)
                {
                    PropertyDescriptorCollection myAttributesTransportLayer = TypeDescriptor.GetProperties(objTransportLayer);
                    try
                    {
                        m_ServerIP = (string)myAttributesTransportLayer["ServerAddress"].GetValue(objTransportLayer);
                    }
                    catch { }
                    try
                    {
                        m_Port = (int)myAttributesTransportLayer["ServerPort"].GetValue(objTransportLayer);
                    }
                    catch { }
                }
                try
                {
                    m_RemoveHeaderXML = (bool)myAttributes["RemoveHeaderXML"].GetValue(myParam);
                }
                catch
                {
                    m_RemoveHeaderXML = false;
                }
                try
                {
                    m_AttribsOneLine = (bool)myAttributes["AttribsOneLine"].GetValue(myParam);
                }
                catch
                {
                    m_AttribsOneLine = false;
                }
                Array systemArray = null;
                try
                {
                    systemArray = (Array)myAttributes["NameXMLFunctionsRecognized"].GetValue(myParam);
                }
                catch { }
                if (systemArray != null)
                {
                    foreach (string strName in systemArray)
                    {
                        if (strName == null || strName.Length == 0)
                            continue;
                        m_Parser.AddNameClass(strName);
                    }
                }

                // pTracesCfg is dereferenced here; if it is null the outer catch swallows the
                // exception and the log stays unconfigured.
                m_Log.VersionCreateur = "-";
                m_Log.Path = pTracesCfg.LogFolder;
                m_Log.Prefixe = "COMM";
                m_Log.TypeLogFile = Fendevan.Common.ASTraces.WORKFILE.TYPE_LOG;
                m_Log.OrigineFichier = pTracesCfg.KioskName;
                m_Log.CreateurFichier = "Fendevan.Communication.dll";
            }
            catch { }
        }

        //--------------------------------------------------------------
        public bool AsyncSendCommand(byte[] p_sData)
        {
            m_bCommunicationIsShutdown = false;
            m_sError = "";
            m_Log.Write("", "============================================================");
            m_Log.Write("", "Resetting m_EvtTimeOut in function AsyncSendCommand()");
            // Reset before the watcher starts, so a signal left from an earlier exchange does not
            // end the new wait early.
            m_EvtTimeOut.Reset();
            // Stored so the connected handler can send it once a new connection opens.
            DataToSend = p_sData;

            TimeOutWatchDelegate dlg = new TimeOutWatchDelegate(TimeOutWatch);
            // BeginInvoke runs TimeOutWatch on a pool thread; its result is never collected.
            IAsyncResult ia = dlg.BeginInvoke(null, null);
            if (!m_socket.IsConnected)
            {
                m_CallType = StatusType.Sending;
                // The send itself happens in OnConnectedToRemoteHostEvent when the connection
                // opens.
                m_socket.Connect(m_ServerIP, m_Port);
                m_CallType = StatusType.WaitingData;
            }
            else
            {
                m_CallType = StatusType.Sending;

                if (p_sData != null)
                {
                    // Log preview: up to 60 data bytes followed by "...". A 100-byte message logs
                    // 60 bytes plus "...", a 10-byte one logs 7 bytes plus "...", and a 1-byte one
                    // logs only "...".
                    int szAfficheSend = 63;
                    if (p_sData.Length < 63) szAfficheSend = Math.Max(p_sData.Length, 3);
                    byte[] cnAfficheSend = new byte[szAfficheSend];
                    for (int i = 0; i < szAfficheSend - 3; i++)
                        cnAfficheSend[i] = p_sData[i];
                    cnAfficheSend[szAfficheSend - 3] = (byte)'.';
                    cnAfficheSend[szAfficheSend - 2] = (byte)'.';
                    cnAfficheSend[szAfficheSend - 1] = (byte)'.';
                    m_Log.Write("SEND", encoding.GetString(cnAfficheSend));
                }
                
                // WaitingData is set before Send, so a fast reply is not rejected by ProcessPacket
                // as unexpected.
                m_CallType = StatusType.WaitingData;
                m_socket.Send(DataToSend);
            }
            
            return true;
        }


        //--------------------------------------------------------------
        private void FireOnAsyncDataReady(DataReadyEventArgs e)
        {
            // Clearing the pending data also stops a late connect from sending a request that has
            // already ended.
            m_CallType = StatusType.None;
            DataToSend = null;
            Exception objException = e.Data as Exception;
            // On timeout the watcher has already returned, so the event is not set; every other
            // outcome sets it to end the wait.
            if (objException == null || objException.Message != "TimeOut.")
            {
                m_Log.Write("", "Signaling event m_EvtTimeOut...");
                m_EvtTimeOut.Set();
            }

            // OnDataReady is raised only with a subscriber and while communication is not shut
            // down.
            if (OnDataReady != null && !m_bCommunicationIsShutdown)
            {
                OnDataReady(this, e);
            }
        }

        private delegate void TimeOutWatchDelegate();

        /// <summary>
        /// Waits up to m_iTimeout ms for m_EvtTimeOut; if it is not signalled, pending I/O is
        /// cancelled and a "TimeOut." exception is reported with the status current at that moment.
        /// </summary>
        private void TimeOutWatch()
        {
            // The thread name only tags log lines; it is built from the current second and
            // millisecond.
            string nameThread = "MyThread" + DateTime.Now.Second + DateTime.Now.Millisecond;
            m_Log.Write("", "Creation de thread " + nameThread);
            if (!m_EvtTimeOut.WaitOne(m_iTimeout, true))
            {
                m_Log.Write("", "Timeout. Resetting m_EvtTimeOut. Thread name=" + nameThread);
                m_EvtTimeOut.Reset();
                StatusType oldStatus = m_CallType;
                m_CallType = StatusType.None;
                //--------------------------------------
                m_socket.CancelSend();
                m_socket.CancelReceive();
                //--------------------------------------
                FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("TimeOut."), oldStatus));
            }
            else
            {
                m_Log.Write("", "m_EvtTimeOut has been signaled. Thread name=" + nameThread);
            }
        }

        /// <summary>
        /// Locked because the caller, the watcher and socket callbacks all touch it.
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
                    m_Data = value;
                }
            }
        }

        private void OnConnectedToRemoteHostEvent(object sender, EventArgs e)
        {
            // Null when the exchange already ended, for example by timeout, and then nothing is
            // sent.
            if (DataToSend != null)
            {
                int szAfficheSend = 63;
                if (DataToSend.Length < 63) szAfficheSend = Math.Max(DataToSend.Length, 3);
                byte[] cnAfficheSend = new byte[szAfficheSend];
                for (int i = 0; i < szAfficheSend - 3; i++)
                    cnAfficheSend[i] = DataToSend[i];
                cnAfficheSend[szAfficheSend - 3] = (byte)'.';
                cnAfficheSend[szAfficheSend - 2] = (byte)'.';
                cnAfficheSend[szAfficheSend - 1] = (byte)'.';
                m_Log.Write("SEND", encoding.GetString(cnAfficheSend));
                m_socket.Send(DataToSend);
            }
        }

        private void OnClosedByRemoteSideEvent(object sender, EventArgs e)
        {
            // Reports the status current when the remote side closed; FireOnAsyncDataReady then
            // resets it to None.
            FireOnAsyncDataReady(
                new DataReadyEventArgs(new Exception("Connection closed by remote server"), m_CallType)
                );
        }

        private void OnSocketErrorEvent(object sender, EventArgsException e)
        {
            FireOnAsyncDataReady(
                new DataReadyEventArgs(e.exception, m_CallType)
                );
        }

        /// <summary>
        /// Same framing loop as in the server, except each whole message goes to ProcessPacket
        /// instead of an event.
        /// </summary>
        private void OnDataArrivalEvent(object sender, EventArgsReceivedData e)
        {
            if (e.HolderReceive.Busy) return;
            e.HolderReceive.Busy = true;
            try
            {
                int szReceiveds = 0;
                bool bRest;
                do
                {
                    bRest = false;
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
                        if (m_Parser.IsHeaderPacket(i, vDataHolder, ref StartElement))
                        {
                            iPacketStart = i;
                            szPacket = 0;
                        }
                        szPacket = szPacket + varDataHolder.szBuffer;
                        if (m_Parser.IsFooterPacket(lastDataHolderPacket, varDataHolder, ref StartElement))
                        {
                            if (iPacketStart != -1) iPacketEnd = i;
                            iPacketLastCopy = i;
                        }
                        if (iPacketStart != -1 && iPacketEnd != -1)
                        {
                            var Packet = new byte[szPacket];
                            int indexPacket = 0;
                            for (int m = iPacketStart; m <= iPacketEnd; m++)
                            {
                                Array.Copy(vDataHolder[m].cnBuffer, 0, Packet, indexPacket, vDataHolder[m].szBuffer);
                                indexPacket = indexPacket + vDataHolder[m].szBuffer;
                            }
                            // the next message may begin after the end tag, in the same chunk: that rest stays queued
                            bRest = m_Parser.KeepRestAfterMessage(ref Packet, varDataHolder, StartElement);
                            ProcessPacket(ref Packet, ref StartElement);
                            iPacketLastCopy = iPacketEnd;
                            iPacketStart = -1;
                            iPacketEnd = -1;
                            // parse the rest again from the head of the queue
                            if (bRest)
                            {
                                iPacketLastCopy--;
                                break;
                            }
                        }
                        lastDataHolderPacket = varDataHolder;
                    }
                    if (iPacketLastCopy != -1)
                    {
                        for (int i = 0; i <= iPacketLastCopy; i++)
                        {
                            e.HolderReceive.Dequeue();
                            szReceiveds--;
                        }
                    }
                }
                while ((bRest || szReceiveds != e.HolderReceive.Count) && e.HolderReceive.Count != 0);
                e.HolderReceive.Busy = false;
            }
            catch
            {
                e.HolderReceive.Clear();
            }
            finally
            {
                e.HolderReceive.Busy = false;
            }
        }

        /// <summary>
        /// A message that arrives while idle cancels receiving and reports "Not waiting data". Null
        /// or empty messages are ignored, a 1-byte message is reported as an exception with an
        /// empty message, and a message of 2 or more bytes becomes the result only while
        /// WaitingData.
        /// </summary>
        private void ProcessPacket(ref byte[] packet, ref string StartElement)
        {
            if (m_CallType == StatusType.None)
            {
                m_socket.CancelReceive();
                FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Not waiting data"), m_CallType));
            }
            else
            {
                string sPacket = "";
                if (packet == null)
                    return;
                if (packet.Length == 0)
                    return;
                if (packet.Length >= 2)
                {
                    if (m_CallType == StatusType.WaitingData)
                    {
                        // DataReceived marks the reply before it is logged and raised;
                        // FireOnAsyncDataReady then returns the status to None, so later messages
                        // count as unexpected.
                        m_CallType = StatusType.DataReceived;
                        if (packet != null)
                        {
                            int szAfficheSend = 63;
                            if (packet.Length < 63) szAfficheSend = Math.Max(packet.Length, 3);
                            byte[] cnAfficheSend = new byte[szAfficheSend];
                            for (int i = 0; i < szAfficheSend - 3; i++)
                                cnAfficheSend[i] = packet[i];
                            cnAfficheSend[szAfficheSend - 3] = (byte)'.';
                            cnAfficheSend[szAfficheSend - 2] = (byte)'.';
                            cnAfficheSend[szAfficheSend - 1] = (byte)'.';
                            m_Log.Write("RECEIVE", encoding.GetString(cnAfficheSend));
                        }
                        FireOnAsyncDataReady(new DataReadyEventArgs(packet, StartElement));
                    }
                }
                else
                {
                    m_socket.CancelReceive();
                    FireOnAsyncDataReady(new DataReadyEventArgs(new Exception(sPacket), m_CallType));
                }
            }
        }
    }
}
