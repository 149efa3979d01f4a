// Stand-in helper shared by the serial device stand-ins (not project code): a pseudo-terminal whose
// slave is linked as COM<port> in a folder, so that the program's serial port (opened as "COM"+port
// relative to its folder under Mono, with libptyshim.so preloaded) reaches the stand-in on the master side.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Fendevan.Stubs
{
	internal class PtyLink : IDisposable
	{
		[DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
		[DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
		[DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
		[DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
		[DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)] static extern int close(int fd);
		[DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, uint nfds, int timeout);
		[DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] static extern void cfmakeraw(byte[] termios);
		[DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
		[DllImport("libc", SetLastError = true)] static extern int symlink(string target, string linkpath);
		[DllImport("libc", SetLastError = true)] static extern int unlink(string path);

		[StructLayout(LayoutKind.Sequential)]
		struct PollFd { public int fd; public short events; public short revents; }

		const int O_RDWR = 2, O_NOCTTY = 0x100;
		public static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		private int m_Master = -1, m_Slave = -1;
		private StringBuilder m_Pending = new StringBuilder();
		public readonly string LinkPath;

		public PtyLink(int port, string folder)
		{
			m_Master = posix_openpt(O_RDWR | O_NOCTTY);
			if (m_Master < 0 || grantpt(m_Master) != 0 || unlockpt(m_Master) != 0)
				throw new IOException("Cannot open a pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
			string slave = Marshal.PtrToStringAnsi(ptsname(m_Master));
			// our own fd on the slave keeps the line up while the program closes its port between commands
			m_Slave = open(slave, O_RDWR | O_NOCTTY);
			byte[] tio = new byte[256];
			if (m_Slave < 0 || tcgetattr(m_Slave, tio) != 0)
				throw new IOException("Cannot open " + slave);
			cfmakeraw(tio);
			tcsetattr(m_Slave, 0, tio);
			LinkPath = Path.Combine(Path.GetFullPath(folder), "COM" + port);
			unlink(LinkPath);
			if (symlink(slave, LinkPath) != 0)
				throw new IOException("Cannot link " + LinkPath + " to " + slave);
		}

		// Next command from the program, ended by CR or LF; null when none came within the time
		public string ReadLine(int timeoutMs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			byte[] buf = new byte[256];
			while (true)
			{
				string text = m_Pending.ToString();
				int i = text.IndexOfAny(new char[] { '\r', '\n' });
				if (i >= 0)
				{
					m_Pending.Remove(0, i + 1);
					if (i > 0)
						return text.Substring(0, i);
					continue;
				}
				int wait = (int)(end - DateTime.Now).TotalMilliseconds;
				if (wait <= 0 || m_Master < 0)
					return null;
				PollFd p = new PollFd { fd = m_Master, events = 1 };
				if (poll(ref p, 1, wait) <= 0)
					continue;
				int n = (int)read(m_Master, buf, (IntPtr)buf.Length);
				if (n > 0)
					m_Pending.Append(Latin1.GetString(buf, 0, n));
				else
					System.Threading.Thread.Sleep(50);
			}
		}

		public void Write(string text)
		{
			byte[] data = Latin1.GetBytes(text);
			lock (this)
				if (m_Master >= 0)
					write(m_Master, data, (IntPtr)data.Length);
		}

		public void Dispose()
		{
			lock (this)
			{
				if (m_Master < 0)
					return;
				unlink(LinkPath);
				close(m_Slave);
				close(m_Master);
				m_Master = m_Slave = -1;
			}
		}
	}
}
