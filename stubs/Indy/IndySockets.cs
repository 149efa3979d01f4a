// Stand-in for the Indy sockets library (Indy.Sockets), which no package registry serves.
// Written from the calls of TCPIndyClient (part 002) only: a TCP client over System.Net.Sockets whose
// IOHandler writes bytes, reads LF-ended lines and keeps the received bytes in an input buffer.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Indy.Sockets
{
	public class EIdException : Exception
	{
		public EIdException(string message) : base(message)
		{
		}

		public EIdException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// Bytes received and not yet read, oldest first.
	/// </summary>
	public class InputBuffer
	{
		private List<byte> m_Bytes = new List<byte>();

		internal int Size
		{
			get { return m_Bytes.Count; }
		}

		internal void Append(byte[] buffer, int count)
		{
			for (int i = 0; i < count; i++)
				m_Bytes.Add(buffer[i]);
		}

		/// <summary>Position of the first occurrence of bytes at or after start, -1 when absent.</summary>
		public int IndexOf(byte[] bytes, int start)
		{
			for (int i = start; i <= m_Bytes.Count - bytes.Length; i++)
			{
				int j = 0;
				while (j < bytes.Length && m_Bytes[i + j] == bytes[j])
					j++;
				if (j == bytes.Length)
					return i;
			}
			return -1;
		}

		/// <summary>Drops count bytes from the front.</summary>
		public void Remove(int count)
		{
			m_Bytes.RemoveRange(0, Math.Min(count, m_Bytes.Count));
		}

		/// <summary>Moves count bytes from the front into bytes: appended at its end, or written at index (0 when negative).</summary>
		public void ExtractToBytes(ref byte[] bytes, int count, bool append, int index)
		{
			if (count < 0 || count > m_Bytes.Count)
				count = m_Bytes.Count;
			int at = append ? (bytes == null ? 0 : bytes.Length) : Math.Max(index, 0);
			if (bytes == null || bytes.Length < at + count)
				Array.Resize(ref bytes, at + count);
			m_Bytes.CopyTo(0, bytes, at, count);
			m_Bytes.RemoveRange(0, count);
		}
	}

	public class IOStream
	{
		private Socket m_Socket;
		private InputBuffer m_InputBuffer = new InputBuffer();

		/// <summary>Milliseconds ReadLn waits for a line; 0 or less waits without end.</summary>
		public int ReadTimeout;
		public int MaxLineLength = 16384;

		internal IOStream(Socket socket)
		{
			m_Socket = socket;
		}

		public InputBuffer InputBuffer
		{
			get { return m_InputBuffer; }
		}

		public void Write(byte[] buffer)
		{
			try
			{
				int sent = 0;
				while (sent < buffer.Length)
					sent += m_Socket.Send(buffer, sent, buffer.Length - sent, SocketFlags.None);
			}
			catch (SocketException ex)
			{
				throw new EIdException(ex.Message, ex);
			}
		}

		/// <summary>Waits up to timeout ms for bytes and adds them to the input buffer; false when none came.</summary>
		public bool CheckForDataOnSource(int timeout)
		{
			return ReadFromSource(timeout, false);
		}

		/// <summary>Next line without its CR/LF; "" when no whole line came within ReadTimeout.</summary>
		public string ReadLn()
		{
			DateTime limit = DateTime.Now.AddMilliseconds(ReadTimeout);
			int lf;
			while ((lf = m_InputBuffer.IndexOf(new byte[] { 10 }, 0)) < 0)
			{
				if (m_InputBuffer.Size > MaxLineLength)
					throw new EIdException("Max line length exceeded.");
				int wait = -1;
				if (ReadTimeout > 0)
				{
					wait = (int)(limit - DateTime.Now).TotalMilliseconds;
					if (wait <= 0)
						return "";
				}
				if (!ReadFromSource(wait, true))
					return "";
			}
			byte[] line = new byte[lf + 1];
			m_InputBuffer.ExtractToBytes(ref line, lf + 1, false, 0);
			int length = lf > 0 && line[lf - 1] == 13 ? lf - 1 : lf;
			return Encoding.UTF8.GetString(line, 0, length);
		}

		private bool ReadFromSource(int timeout, bool throwOnClose)
		{
			try
			{
				if (!m_Socket.Poll(timeout < 0 ? -1 : timeout * 1000, SelectMode.SelectRead))
					return false;
				byte[] buffer = new byte[4096];
				int count = m_Socket.Receive(buffer);
				if (count == 0)
				{
					if (throwOnClose)
						throw new EIdException("Connection closed gracefully.");
					return false;
				}
				m_InputBuffer.Append(buffer, count);
				return true;
			}
			catch (SocketException ex)
			{
				throw new EIdException(ex.Message, ex);
			}
		}
	}

	public class TCPClient : IDisposable
	{
		private Socket m_Socket;
		private IOStream m_IOHandler;

		public IOStream IOHandler
		{
			get { return m_IOHandler; }
		}

		public void Connect(string host, int port)
		{
			Disconnect();
			try
			{
				m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				m_Socket.Connect(host, port);
			}
			catch (SocketException ex)
			{
				Disconnect();
				throw new EIdException(ex.Message, ex);
			}
			m_IOHandler = new IOStream(m_Socket);
		}

		public void Disconnect()
		{
			if (m_Socket == null)
				return;
			try
			{
				if (m_Socket.Connected)
					m_Socket.Shutdown(SocketShutdown.Both);
			}
			catch (SocketException)
			{
			}
			m_Socket.Close();
			m_Socket = null;
		}

		public void Dispose()
		{
			Disconnect();
		}
	}
}
