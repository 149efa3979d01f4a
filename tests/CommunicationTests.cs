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
	/// Fendevan.Communication (part 002): each client and server against a peer on 127.0.0.1
	/// </summary>
	public class CommunicationTests
	{
		public class ServerSettings { public int ListenPort { get; set; } }
		public class ClientSettings { public string ServerAddress { get; set; } public int ServerPort { get; set; } }
		/// <summary>
		/// ConfigParameters gets these objects. The XML client reads its address and port nested
		/// under TransportLayer.
		/// </summary>
		public class XmlClientSettings { public ClientSettings TransportLayer { get; set; } }

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is then released for the server under
			// test.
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
						// A request ends when a chunk's last byte is LF (10) or ETX (3). A
						// terminator in the middle of a chunk is not seen.
						if (buf[n - 1] == 10 || buf[n - 1] == 3) break;
					}
					// The answers go out 100 ms apart, so each one tends to arrive as its own
					// chunk.
					foreach (byte[] a in answers) { s.Send(a); Thread.Sleep(100); }
					// After the answers, the peer waits up to 2 s for one more chunk: the client's
					// acknowledgement of the reply. A timeout is swallowed, so a client that sends
					// nothing back still passes this step.
					s.ReceiveTimeout = 2000;
					try { n = s.Receive(buf); received.Append(Encoding.UTF8.GetString(buf, 0, n)); } catch (SocketException) { }
				}
			});
			t.Start();
			return t;
		}

		// the messages an XML server raises (element=packet;) for the parts a peer writes, one at a time
		private static string ServerPackets(params string[] parts)
		{
			int port = FreePort();
			using (SocketXMLServNoAck server = new SocketXMLServNoAck(port))
			{
				string packets = "";
				server.ConfigParameters(new ServerSettings { ListenPort = port });
				// The handler runs on the server's threads. The lock keeps these appends apart
				// from the final read.
				server.OnDataReceivedEvent += (s, e) => { lock (server) packets += e.StartElement + "=" + Encoding.UTF8.GetString(e.Packet, 0, e.Length) + ";"; };
				server.Start();
				using (TcpClient peer = new TcpClient("127.0.0.1", port))
				{
					foreach (string part in parts)
					{
						byte[] b = Encoding.UTF8.GetBytes(part);
						peer.GetStream().Write(b, 0, b.Length);
						// Parts go 200 ms apart so each reaches the server as a separate chunk.
						Thread.Sleep(200);
					}
					// This gives the server time to raise the last message before the peer closes
					// and the result is read.
					Thread.Sleep(300);
				}
				lock (server) return packets;
			}
		}

		// a peer that, for each round, reads until the text received holds the round's request (its first string), then writes the others
		private static void Rounds(TcpListener listener, params string[][] rounds)
		{
			Thread t = new Thread(() =>
			{
				using (Socket s = listener.AcceptSocket())
				{
					StringBuilder received = new StringBuilder();
					byte[] buf = new byte[1024];
					// n starts at 1 so the first read happens. Once Receive returns 0 because the
					// peer closed, no more reads are tried and the later rounds only send.
					int n = 1;
					// A request that never comes ends after 10 s in a SocketException, which is
					// swallowed.
					s.ReceiveTimeout = 10000;
					try
					{
						foreach (string[] round in rounds)
						{
							while (n > 0 && !received.ToString().Contains(round[0]))
								received.Append(Encoding.UTF8.GetString(buf, 0, n = s.Receive(buf)));
							for (int i = 1; i < round.Length; i++) { s.Send(Encoding.UTF8.GetBytes(round[i])); Thread.Sleep(100); }
						}
					}
					catch (SocketException) { }
				}
			});
			// The thread is background and never joined, so a peer still blocked does not keep the
			// test process alive.
			t.IsBackground = true;
			t.Start();
		}

		// the answer of the call: the first OnDataReady (a peer closing afterwards raises another one)
		private static object Call(IBaseCommunication client, object settings, string request, int timeout)
		{
			object data = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// Only the first Data is kept, because CompareExchange sets it only while it is still
			// null. A first event carrying null Data would let a later one replace it.
			client.OnDataReady += (s, e) => { Interlocked.CompareExchange(ref data, e.Data, null); done.Set(); };
			client.ConfigParameters(timeout, new Logs(), settings);
			client.AsyncSendCommand(Encoding.UTF8.GetBytes(request));
			// The wait lasts 5 s beyond the client's own timeout, so a TimeOut answer from the
			// client still arrives in time.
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
					// The answer goes back on the connection that sent the request, named by
					// e.UniqueName.
					server.AsyncSendCommand(e.UniqueName, Encoding.UTF8.GetBytes("<Answer><Rooms>2</Rooms></Answer>"));
				};
				server.Start();
				object data = Call(client, new XmlClientSettings { TransportLayer = new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = port } },
					"<?xml version=\"1.0\"?><PostCharge><Room>12</Room></PostCharge>", 5000);
				Assert.Equal("PostCharge", element);
				// The packet is the message exactly as written, XML declaration included.
				// StartElement names its root.
				Assert.Equal("<?xml version=\"1.0\"?><PostCharge><Room>12</Room></PostCharge>", request);
				Assert.Equal("<Answer><Rooms>2</Rooms></Answer>", Encoding.UTF8.GetString((byte[])data));
			}
		}

		[Fact]
		public void XmlServerJoinsAMessageSplitAcrossChunksAndSkipsUnknownElements()
		{
			// The unknown element must be dropped. ReleaseRoom is cut across three writes, even
			// inside its tag name.
			Assert.Equal("ReleaseRoom=<ReleaseRoom><Room>3</Room></ReleaseRoom>;", ServerPackets("<Unknown>1</Unknown>", "<Release", "Room><Room>3</Room></Rele", "aseRoom>"));
		}

		[Fact]
		public void TCPCommDeliversTheReplyThatFollowsTheAckInOneChunk()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			StringBuilder received = new StringBuilder();
			// ACK, CRLF and the STX…ETX framed reply arrive in one write. The reply that follows
			// the ACK must not be lost with it.
			Thread peer = Peer(listener, new byte[][] { Encoding.UTF8.GetBytes("\x06\r\n\x02ROOM 12 OK\x03") }, received);
			using (TCPComm client = new TCPComm())
			{
				object data = Call(client, new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port }, "ENCODE 12", 5000);
				Assert.Equal("ROOM 12 OK", Encoding.UTF8.GetString((byte[])data).Trim());
				peer.Join();
			}
			listener.Stop();
			// The client frames the request in STX/ETX followed by CRLF, and acknowledges the
			// reply with ACK CRLF.
			Assert.Equal("\x02" + "ENCODE 12\x03\r\n\x06\r\n", received.ToString());
		}

		[Fact]
		public void TCPCommKeepsTheFramesThatShareAChunk()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// the end of the first answer and the start of the second one come in one chunk
			Rounds(listener, new string[] { "\x02" + "ENCODE 12\x03", "\x06\r\n\x02ROOM 1", "2 OK\x03\x02ROOM 1" }, new string[] { "\x02" + "ENCODE 14\x03", "4 OK\x03" });
			using (TCPComm client = new TCPComm())
			{
				ClientSettings settings = new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port };
				Assert.Equal("ROOM 12 OK", Encoding.UTF8.GetString((byte[])Call(client, settings, "ENCODE 12", 5000)).Trim());
				Assert.Equal("ROOM 14 OK", Encoding.UTF8.GetString((byte[])Call(client, settings, "ENCODE 14", 5000)).Trim());
			}
			listener.Stop();
		}

		[Fact]
		public void XmlClientKeepsTheStartOfTheNextAnswer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// The first answer arrives together with "<Room>2". The client must hold that part
			// until "</Room>" completes it in round two.
			Rounds(listener, new string[] { "<GetRoom>1</GetRoom>", "<Room>1</Room><Room>2" }, new string[] { "<GetRoom>2</GetRoom>", "</Room>" });
			using (TCPCommXmlNoAck client = new TCPCommXmlNoAck())
			{
				XmlClientSettings settings = new XmlClientSettings { TransportLayer = new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port } };
				Assert.Equal("<Room>1</Room>", Encoding.UTF8.GetString((byte[])Call(client, settings, "<GetRoom>1</GetRoom>", 5000)));
				Assert.Equal("<Room>2</Room>", Encoding.UTF8.GetString((byte[])Call(client, settings, "<GetRoom>2</GetRoom>", 5000)));
			}
			listener.Stop();
		}

		[Fact]
		public void XmlServerSeparatesMessagesThatShareAChunk()
		{
			// The message boundaries fall inside chunks. Each message must come out separately and
			// in order.
			Assert.Equal("ReleaseRoom=<ReleaseRoom><Room>3</Room></ReleaseRoom>;PostCharge=<PostCharge><Room>4</Room></PostCharge>;AssignRoom=<AssignRoom>5</AssignRoom>;",
				ServerPackets("<ReleaseRoom><Room>3</Room>", "</ReleaseRoom><PostCharge><Room>4", "</Room></PostCharge><AssignRoom>5</AssignRoom>"));
		}

		[Fact]
		public void XmlServerGoesOnAcceptingAfterClientsResetWhileAccepted()
		{
			int port = FreePort();
			using (SocketXMLServNoAck server = new SocketXMLServNoAck(port))
			{
				string packet = null;
				ManualResetEvent received = new ManualResetEvent(false);
				server.ConfigParameters(new ServerSettings { ListenPort = port });
				server.OnDataReceivedEvent += (s, e) => { packet = Encoding.UTF8.GetString(e.Packet, 0, e.Length); received.Set(); };
				server.Start();
				for (int i = 0; i < 5; i++)
				{
					TcpClient reset = new TcpClient("127.0.0.1", port);
					// Linger on with a zero timeout makes Close send a reset instead of a normal
					// close. The server must keep accepting after each reset.
					reset.LingerState = new LingerOption(true, 0);
					reset.Close();
				}
				using (TcpClient peer = new TcpClient("127.0.0.1", port))
				{
					byte[] b = Encoding.UTF8.GetBytes("<ReleaseRoom>3</ReleaseRoom>");
					peer.GetStream().Write(b, 0, b.Length);
					Assert.True(received.WaitOne(5000), "the client was not accepted");
				}
				Assert.Equal("<ReleaseRoom>3</ReleaseRoom>", packet);
			}
		}

		[Fact]
		public void SocketDataSendsAgainAfterACancelledSend()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (SocketData client = new SocketData())
			{
				client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (Socket peer = listener.AcceptSocket())
				{
					// more than the socket buffers hold while the peer does not read: cancelled in the middle
					client.Send(new byte[32 << 20]);
					// This lets part of the data go out, so the cancel falls in the middle of the
					// send.
					Thread.Sleep(500);
					client.CancelSend();
					byte[] buf = new byte[65536];
					int n, total = 0;
					peer.ReceiveTimeout = 1000;
					// The loop drains whatever was sent. The 1 s timeout ends it once nothing more
					// comes.
					try { while ((n = peer.Receive(buf)) > 0) total += n; } catch (SocketException) { }
					Assert.True(total < 32 << 20, "the send was not cancelled");
					// A send after the cancel must still reach the peer whole.
					client.Send("END");
					peer.ReceiveTimeout = 3000;
					string end = "";
					try { while (!end.EndsWith("END") && (n = peer.Receive(buf)) > 0) end += Encoding.ASCII.GetString(buf, 0, n); } catch (SocketException) { }
					Assert.Equal("END", end);
				}
			}
			listener.Stop();
		}

		[Fact]
		public void SocketDataRaisesTheDataReceivedBeforeItsHandlerWasAdded()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (TcpClient peer = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
			{
				// The data arrives before the SocketData exists, and the handler is added 300 ms
				// later. The event must still be raised for data that came before any handler.
				peer.GetStream().Write(Encoding.ASCII.GetBytes("HI"), 0, 2);
				using (SocketData connection = new SocketData(listener.AcceptSocket()))
				{
					ManualResetEvent arrived = new ManualResetEvent(false);
					Thread.Sleep(300);
					connection.OnDataArrivalEvent += (s, e) => arrived.Set();
					Assert.True(arrived.WaitOne(3000), "no data");
				}
			}
			listener.Stop();
		}

		[Fact]
		public void SocketDataReportsThePeerClosingAfterItsData()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (SocketData client = new SocketData())
			{
				ManualResetEvent arrived = new ManualResetEvent(false), closed = new ManualResetEvent(false);
				client.OnDataArrivalEvent += (s, e) => arrived.Set();
				client.OnClosedByRemoteSideEvent += (s, e) => closed.Set();
				client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (Socket peer = listener.AcceptSocket())
				{
					client.Send("HELLO");
					peer.Receive(new byte[16]);
					peer.Send(Encoding.ASCII.GetBytes("HI"));
					Assert.True(arrived.WaitOne(3000), "no data");
					// This short pause lets the data event finish before the using block closes
					// the peer.
					Thread.Sleep(100);
				}
				// Disposing the peer socket closes it. The client must report that close after
				// delivering the data.
				Assert.True(closed.WaitOne(3000), "the close was not reported");
			}
			listener.Stop();
		}

		[Fact]
		public void TCPCommReportsTimeOutWhenThePeerDoesNotAnswer()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (TCPComm client = new TCPComm())
			{
				// No peer thread runs, so nothing is ever read or answered. The 500 ms timeout
				// must produce an Exception whose message is "TimeOut.".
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
			// The ACK and the framed reply come in two writes, 100 ms apart.
			Thread peer = Peer(listener, new byte[][] { Encoding.UTF8.GetBytes("\x06\r\n"), Encoding.UTF8.GetBytes("\x02VERSION 4.2\x03") }, received);
			TCPIndyClient client = new TCPIndyClient();
			object data = Call(client, new ClientSettings { ServerAddress = "127.0.0.1", ServerPort = ((IPEndPoint)listener.LocalEndpoint).Port }, "VERSION", 5000);
			Assert.Equal("VERSION 4.2", Encoding.UTF8.GetString((byte[])data));
			peer.Join();
			listener.Stop();
			// Unlike TCPComm, there is no CRLF after the request and no ACK sent back for the
			// reply.
			Assert.Equal("\x02VERSION\x03", received.ToString());
		}
	}
}
