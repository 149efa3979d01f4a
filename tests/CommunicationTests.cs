using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fendevan.Common;
using Fendevan.Communication;
using Xunit;

namespace Fendevan.Tests
{
	/// <summary>
	/// Jobs of Fendevan.Communication (part 002), each against a peer on 127.0.0.1
	/// </summary>
	public class CommunicationTests
	{
		public class ServerSettings { public int ListenPort { get; set; } }
		public class ClientSettings { public string ServerAddress { get; set; } public int ServerPort { get; set; } }
		public class XmlClientSettings { public ClientSettings TransportLayer { get; set; } }

		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		// a peer that reads one request ended by LF, then writes the given answers
		private static Thread Peer(TcpListener listener, byte[][] answers, StringBuilder received)
		{
			Thread t = new Thread(() =>
			{
				using (Socket s = listener.AcceptSocket())
				{
					byte[] buf = new byte[1024];
					int n;
					while ((n = s.Receive(buf)) > 0)
					{
						received.Append(Encoding.UTF8.GetString(buf, 0, n));
						if (buf[n - 1] == 10 || buf[n - 1] == 3) break;
					}
					foreach (byte[] a in answers) { s.Send(a); Thread.Sleep(100); }
					s.ReceiveTimeout = 2000;
					try { n = s.Receive(buf); received.Append(Encoding.UTF8.GetString(buf, 0, n)); } catch (SocketException) { }
				}
			});
			t.Start();
			return t;
		}

		private static object Call(IBaseCommunication client, object settings, string request, int timeout)
		{
			object data = null;
			ManualResetEvent done = new ManualResetEvent(false);
			client.OnDataReady += (s, e) => { data = e.Data; done.Set(); };
			client.ConfigParameters(timeout, new Logs(), settings);
			client.AsyncSendCommand(Encoding.UTF8.GetBytes(request));
			Assert.True(done.WaitOne(timeout + 5000), "no OnDataReady");
			return data;
		}

		[Fact]
		public void XmlClientAndServerExchangeAMessage()
		{
			int port = FreePort();
			using (SocketXMLServNoAck server = new SocketXMLServNoAck())
			using (TCPCommXmlNoAck client = new TCPCommXmlNoAck())
			{
				string element = null, request = null;
				server.ConfigParameters(new ServerSettings { ListenPort = port });
				server.OnDataReceivedEvent += (s, e) =>
				{
					element = e.StartElement;
					request = Encoding.UTF8.GetString(e.Packet, 0, e.Length);
					server.AsyncSendCommand(e.UniqueName, Encoding.UTF8.GetBytes("<Answer><Rooms>2</Rooms></Answer>"));
				};
				server.Start();
				object data = Call(client, new XmlClientSettings { TransportLayer = new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = port } },
					"<?xml version=\"1.0\"?><PostCharge><Room>12</Room></PostCharge>", 5000);
				Assert.Equal("PostCharge", element);
				Assert.Equal("<?xml version=\"1.0\"?><PostCharge><Room>12</Room></PostCharge>", request);
				Assert.Equal("<Answer><Rooms>2</Rooms></Answer>", Encoding.UTF8.GetString((byte[])data));
			}
		}

		[Fact]
		public void XmlServerJoinsAMessageSplitAcrossChunksAndSkipsUnknownElements()
		{
			int port = FreePort();
			using (SocketXMLServNoAck server = new SocketXMLServNoAck(port))
			{
				string packets = "";
				server.ConfigParameters(new ServerSettings { ListenPort = port });
				server.OnDataReceivedEvent += (s, e) => { lock (server) packets += e.StartElement + "=" + Encoding.UTF8.GetString(e.Packet, 0, e.Length) + ";"; };
				server.Start();
				using (TcpClient peer = new TcpClient("127.0.0.1", port))
				{
					foreach (string part in new string[] { "<Unknown>1</Unknown>", "<Release", "Room><Room>3</Room></Rele", "aseRoom>" })
					{
						byte[] b = Encoding.UTF8.GetBytes(part);
						peer.GetStream().Write(b, 0, b.Length);
						Thread.Sleep(200);
					}
					Thread.Sleep(300);
				}
				Assert.Equal("ReleaseRoom=<ReleaseRoom><Room>3</Room></ReleaseRoom>;", packets);
			}
		}

		[Fact]
		public void TCPCommDeliversTheReplyThatFollowsTheAckInOneChunk()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			StringBuilder received = new StringBuilder();
			Thread peer = Peer(listener, new byte[][] { Encoding.UTF8.GetBytes("\x06\r\n\x02ROOM 12 OK\x03") }, received);
			using (TCPComm client = new TCPComm())
			{
				object data = Call(client, new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port }, "ENCODE 12", 5000);
				Assert.Equal("ROOM 12 OK", Encoding.UTF8.GetString((byte[])data).Trim());
				peer.Join();
			}
			listener.Stop();
			Assert.Equal("\x02" + "ENCODE 12\x03\r\n\x06\r\n", received.ToString());
		}

		[Fact]
		public void TCPCommReportsTimeOutWhenThePeerDoesNotAnswer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (TCPComm client = new TCPComm())
			{
				object data = Call(client, new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port }, "ENCODE 12", 500);
				Assert.Equal("TimeOut.", ((Exception)data).Message);
			}
			listener.Stop();
		}

		[Fact]
		public void TCPIndyClientReadsAckThenTheReply()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			StringBuilder received = new StringBuilder();
			Thread peer = Peer(listener, new byte[][] { Encoding.UTF8.GetBytes("\x06\r\n"), Encoding.UTF8.GetBytes("\x02VERSION 4.2\x03") }, received);
			TCPIndyClient client = new TCPIndyClient();
			object data = Call(client, new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port }, "VERSION", 5000);
			Assert.Equal("VERSION 4.2", Encoding.UTF8.GetString((byte[])data));
			peer.Join();
			listener.Stop();
			Assert.Equal("\x02VERSION\x03", received.ToString());
		}
	}
}
