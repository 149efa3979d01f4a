// Stand-in helper shared by the serial device stand-ins (not project code): the device's loop on its
// pseudo-terminal, answering each command the program sends from the device's state.
using System;
using System.Threading;

namespace Fendevan.Stubs
{
	public abstract class SerialDevice : IDisposable
	{
		internal PtyLink m_Link;
		private Thread m_Thread;
		private volatile bool m_Running;
		public bool PoweredOff;			// commands are read and left unanswered
		public Action<string> Log;		// each command and its answer (repeats shown once)
		private string m_LastLog;

		protected SerialDevice(int port, string folder)
		{
			m_Link = new PtyLink(port, folder);
		}

		public string LinkPath { get { return m_Link.LinkPath; } }

		// The device's answer to one command, as written on the line; null for commands without answer
		public abstract string Answer(string command);

		public void Start()
		{
			m_Running = true;
			m_Thread = new Thread(Run) { IsBackground = true };
			m_Thread.Start();
		}

		public void Stop()
		{
			m_Running = false;
			if (m_Thread != null)
				m_Thread.Join();
			m_Link.Dispose();
		}

		public void Dispose()
		{
			Stop();
		}

		private void Run()
		{
			while (m_Running)
			{
				string command = m_Link.ReadLine(200);
				if (command != null)
					lock (this)
						Reply(command, PoweredOff ? null : Answer(command));
			}
		}

		protected void Reply(string command, string answer)
		{
			if (answer != null)
				m_Link.Write(answer);
			string line = "<- " + command + (answer == null ? "" : "   -> " + answer.Replace("\x06", "ACK ").Replace("\r", "\\r").Replace("\n", "\\n"));
			if (Log != null && line != m_LastLog)
				Log(m_LastLog = line);
		}
	}
}
