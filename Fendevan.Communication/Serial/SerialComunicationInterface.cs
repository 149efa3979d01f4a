using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace Fendevan.Communication.Serial
{
	/// <summary>
	/// Speed of a serial line (the value is the rate in bits per second).
	/// </summary>
	public enum BaudRates
	{
		br9600 = 9600,
		br19200 = 19200,
		br38400 = 38400,
		br57600 = 57600
	}

	public delegate void ResponseReadyEvent(object sender, EventArgsResponseReady e);

	/// <summary>
	/// One reply of the device (ending with CR), or the error that stopped the reading.
	/// </summary>
	public class EventArgsResponseReady : EventArgs
	{
		private byte[] m_Response;
		private Exception m_Error;

		public EventArgsResponseReady(byte[] pResponse)
		{
			m_Response = pResponse;
		}

		public EventArgsResponseReady(Exception pError)
		{
			m_Error = pError;
		}

		public byte[] Response
		{
			get { return m_Response; }
		}

		public Exception Error
		{
			get { return m_Error; }
		}
	}

	/// <summary>
	/// Serial line "COM" + port (8 data bits, no parity, one stop bit): SendCommand writes a command ended by CR,
	/// OnResponseReady is raised once for each reply ended by CR. A reading thread of its own receives the replies.
	/// </summary>
	public class SerialComunicationInterface : IDisposable
	{
		private const byte CR = 13;
		/// <summary>
		/// Read gives up after 100 ms, so the reading loop checks m_Stop at least that often and
		/// the Join in Close ends.
		/// </summary>
		private const int READ_TIMEOUT = 100;

		private int m_Port;
		private BaudRates m_BaudRate;
		private SerialPort m_SerialPort;
		private Thread m_ReadThread;
		private volatile bool m_Stop;

		public event ResponseReadyEvent OnResponseReady;

		public SerialComunicationInterface(int pPort, BaudRates pBaudRate)
		{
			m_Port = pPort;
			m_BaudRate = pBaudRate;
		}

		public bool IsOpen
		{
			get { return m_SerialPort != null && m_SerialPort.IsOpen; }
		}

		public bool Open()
		{
			if (IsOpen)
				return true;
			try
			{
				// The port number gives the name, for example 3 gives "COM3".
				m_SerialPort = new SerialPort("COM" + m_Port, (int)m_BaudRate, Parity.None, 8, StopBits.One);
				m_SerialPort.ReadTimeout = READ_TIMEOUT;
				m_SerialPort.Open();
			}
			catch
			{
				// On failure no reading thread is started and IsOpen stays false.
				m_SerialPort = null;
				return false;
			}
			m_Stop = false;
			m_ReadThread = new Thread(new ParameterizedThreadStart(ReadReplies));
			m_ReadThread.IsBackground = true;
			// The port is passed to the thread, so it keeps reading that port after Close has set
			// m_SerialPort to null.
			m_ReadThread.Start(m_SerialPort);
			return true;
		}

		public void Close()
		{
			m_Stop = true;
			// Close may be called from an OnResponseReady handler, which runs on the reading
			// thread; joining that thread from itself would never return.
			if (m_ReadThread != null && m_ReadThread != Thread.CurrentThread)
				m_ReadThread.Join();
			m_ReadThread = null;
			try
			{
				if (m_SerialPort != null)
					m_SerialPort.Close();
			}
			catch
			{
			}
			m_SerialPort = null;
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Writes the command followed by CR; false when it could not be written. It does not wait for the reply.
		/// </summary>
		public bool SendCommand(string pCommand)
		{
			try
			{
				// Bytes use the system code page and CR is appended, so "AB" is sent as 'A', 'B',
				// 13.
				byte[] vData = Encoding.Default.GetBytes(pCommand + "\r");
				// Before Open, or after Close, m_SerialPort is null; the exception is caught and
				// false is returned.
				m_SerialPort.Write(vData, 0, vData.Length);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void ReadReplies(object pPort)
		{
			SerialPort vPort = (SerialPort)pPort;
			byte[] vBuffer = new byte[256];
			// Bytes are kept across reads until a CR arrives, because one reply may span several
			// reads and one read may hold several replies.
			byte[] vReply = new byte[0];
			while (!m_Stop)
			{
				int vRead;
				try
				{
					vRead = vPort.Read(vBuffer, 0, vBuffer.Length);
				}
				catch (TimeoutException)
				{
					continue;
				}
				catch (Exception ex)
				{
					// An error after Close has been requested is not reported; after any other
					// error the thread ends.
					if (!m_Stop)
						FireResponseReady(new EventArgsResponseReady(ex));
					return;
				}
				for (int i = 0; i < vRead; i++)
				{
					Array.Resize(ref vReply, vReply.Length + 1);
					vReply[vReply.Length - 1] = vBuffer[i];
					if (vBuffer[i] == CR)
					{
						// The reply includes its CR. The handler runs on this reading thread, so a
						// slow handler delays reading.
						FireResponseReady(new EventArgsResponseReady(vReply));
						vReply = new byte[0];
					}
				}
			}
		}

		private void FireResponseReady(EventArgsResponseReady e)
		{
			// The handler is copied so that an unsubscribe between the check and the call cannot
			// leave it null.
			ResponseReadyEvent vHandler = OnResponseReady;
			if (vHandler != null)
				vHandler(this, e);
		}
	}
}
