/*
 * Performs each command as one blocking TCP exchange through Indy's TCPClient, behind the same
 * event-based interface. AsyncSendCommand connects, writes the payload between STX and ETX, and
 * expects an ACK line. It then polls for an STX…ETX reply, strips the framing and raises the reply
 * through OnDataReady on the calling thread before returning. Errors and empty replies are raised
 * as Exception data and make the call return false. The connection is closed after every call, and
 * Status, Dispose and CloseCommunication keep no state.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Indy.Sockets;
using System.IO; 
using Fendevan.Common;

namespace Fendevan.Communication
{
	/// <summary>
	/// Summary description for TCPIndyClient.
	/// </summary>
	public class TCPIndyClient : IBaseCommunication
	{
		private string m_ServerIP;
		private int m_Port;
		private int m_iTimeout;

		/// <summary>
		/// Defaults are local host, port 1609 and a 30000 ms read timeout; ConfigParameters may
		/// replace them.
		/// </summary>
		public TCPIndyClient()
		{
            m_Log = new ASTraces();
            ErrorHolder.RegisterTrace(m_Log);

			m_ServerIP = "127.0.0.1";
			m_Port = 1609;
			m_iTimeout = 30000;
		}

		#region IBaseCommunication Members

		public void Dispose()
		{
		}

		public void CloseCommunication()
		{
		}

		/// <summary>
		/// With no call state to check, the abort error is raised every time, even when idle.
		/// </summary>
		public void Abort()
		{
            FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Abort was called"), StatusType.None));
		}

		/// <summary>
		/// ServerAddress and ServerPort are read by name; each failed read keeps the previous
		/// value. A null myParam skips the log setup but still sets the timeout.
		/// </summary>
		public void ConfigParameters(int p_iTimeout, Fendevan.Common.Logs pTracesCfg, object myParam)
		{
            m_iTimeout = p_iTimeout;
            if ( myParam == null )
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


        public bool AsyncSendCommand(byte[] p_sData)
        {
            bool rslt = true;

            String sReadData = string.Empty;

            // The using block disposes the client after finally has disconnected it, both on
            // success and after any caught error.
            using (Indy.Sockets.TCPClient cnx = new TCPClient())
            {
                try
                {
                    cnx.Connect(m_ServerIP, m_Port);

                    WriteData(cnx.IOHandler, p_sData);

                    // The timeout is set after the write, so it covers the ACK line read. ReadData
                    // polls with its own fixed timings.
                    cnx.IOHandler.ReadTimeout = m_iTimeout;
                    cnx.IOHandler.MaxLineLength = int.MaxValue;

                    sReadData = cnx.IOHandler.ReadLn();

                    // The first line must begin with 6, the ACK byte. Anything else, including an
                    // empty line, becomes an exception reported through the general catch below.
                    if ( sReadData == null || sReadData.Length == 0 || sReadData[0] != 6 )
                        throw new Exception("Invalid return character received when expecting ACK. (Data received = " + sReadData + ")");

                    sReadData = ReadData(cnx.IOHandler);

                    if ( sReadData != null && sReadData.Length > 0 )
                    {
                        // Keeps only the text between the first STX and ETX when both are present,
                        // for example STX ABC ETX becomes ABC. The result is then logged and
                        // re-encoded as UTF-8 bytes.
                        RemoveSTXAndETX(ref sReadData);
                        m_Log.Write("RECEIVE", sReadData);
						FireOnAsyncDataReady(new DataReadyEventArgs(System.Text.UTF8Encoding.UTF8.GetBytes(sReadData), StatusType.None));
                    }
                    else
                    {
                        m_Log.WriteError("", "No response from server.");
                        FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("No response from server."), StatusType.None));
                        rslt = false;
                    }
                }
                catch (Indy.Sockets.EIdException Ex)
                {
                    m_Log.WriteException("GetServerData", "Indy Socket Exception : " + Ex.Message);
                    FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Indy Socket Exception : " + Ex.Message), StatusType.None));
                    rslt = false;
                }
                catch (Exception Ex)
                {
                    m_Log.WriteException("GetServerData", "Exception : " + Ex.Message);
                    FireOnAsyncDataReady(new DataReadyEventArgs(new Exception("Exception : " + Ex.Message), StatusType.None));
                    rslt = false;
                }
                finally
                {
                    cnx.Disconnect();
                }
            }

            return rslt;
        }

        private DataReadyEventHandler m_DataReady;

        /// <summary>
        /// Event that is raise when a command returns data.
        /// </summary>
        public event DataReadyEventHandler OnDataReady
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_DataReady += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_DataReady -= value;
            }
        }

        public StatusType Status
        {
            get
            {
                return StatusType.None;
            }
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Keeps the text strictly between the first STX and the first ETX and returns true. If
        /// either is missing, the message is left unchanged and false is returned.
        /// </summary>
        public bool RemoveSTXAndETX(ref string message)
        {
            char STX = '\x02';
            char ETX = '\x03';

            int start_index = message.IndexOf(STX, 0);
            int end_index = message.IndexOf(ETX, 0);

            if ((start_index != -1) && (end_index != -1))
            {
                message = message.Substring(start_index + 1, end_index - start_index - 1);
            }
            return ((start_index != -1) && (end_index != -1));
        }

        /// <summary>
        /// Frames the payload as STX payload ETX with no CR LF; a 3-byte payload is written as 5
        /// bytes: 02 p p p 03.
        /// </summary>
        public void WriteData(IOStream stream, byte[] ByteArrayToEncode)
        {
            Int32 dataSize = ByteArrayToEncode.Length;

            byte[] tabByte;
            tabByte = new byte[(dataSize + 2)];
            tabByte[0] = 2;
            ByteArrayToEncode.CopyTo(tabByte, 1);
            tabByte[tabByte.Length - 1] = 3;

            stream.Write(tabByte);
        }

        public string ReadData(IOStream stream)
        {
            // End byte
            byte[] End = new byte[1];
            End[0] = 0x03;
            byte[] Start = new byte[1];
            Start[0] = 0x02;

            byte[] NAK = new byte[1];
            NAK[0] = 21;

            string ReceivedData = string.Empty;

            Int32 start, endByte;
            Int32 nak = -1;

            int iTries = 0;

            // Sleeps one second before each check, for at most 30 checks. It stops early once the
            // buffer holds both STX and ETX, or any NAK. After a NAK, or after the last try
            // without both markers, the empty string is returned.
            do
            {
                // Sleeps for 1 second...
                System.Threading.Thread.Sleep(1000);
                iTries++;

                stream.CheckForDataOnSource(1000);

                start = stream.InputBuffer.IndexOf(Start, 0);
                endByte = stream.InputBuffer.IndexOf(End, 0);

                nak = stream.InputBuffer.IndexOf(NAK, 0);
            } while (((start == -1) || (endByte == -1)) && iTries < 30 && nak == -1);

            if ((start >= 0) && (endByte >= 0))
            {
                // length spans STX through ETX inclusive; STX at 4 and ETX at 9 give 6 bytes.
                long length = endByte - start + 1;
                byte[] ReadBytes;
                ReadBytes = new byte[length];

                stream.InputBuffer.Remove(start);

                stream.InputBuffer.ExtractToBytes(ref ReadBytes, ReadBytes.Length, false,-1);

                ReceivedData = Encoding.UTF8.GetString(ReadBytes);
            }

            return ReceivedData;
        }

        /// <summary>
        /// Raises synchronously, so subscribers run inside AsyncSendCommand before it returns.
        /// </summary>
        private void FireOnAsyncDataReady(DataReadyEventArgs e)
        {
            if (m_DataReady != null)
                m_DataReady(this, e);
        }
    }
}
