using System;
using System.Text;
using System.Threading;
using Fendevan.Common;

namespace Fendevan.Communication.Example
{
	/// <summary>
	/// Starts a SocketXMLServNoAck, sends it one XML request with a TCPCommXmlNoAck on this machine
	/// and prints the exchange. Usage: mono Fendevan.Communication.Example.exe [port]
	/// </summary>
	class Program
	{
		public class ServerSettings
		{
			public int ListenPort { get; set; }
		}

		public class TransportSettings
		{
			public string ServerAddress { get; set; }
			public int ServerPort { get; set; }
		}

		public class ClientSettings
		{
			public TransportSettings TransportLayer { get; set; }
		}

		static int Main(string[] args)
		{
			// Without an argument the port is 1609; an argument that is not a number makes
			// int.Parse throw before anything starts.
			int port = args.Length > 0 ? int.Parse(args[0]) : 1609;

			SocketXMLServNoAck server = new SocketXMLServNoAck();
			server.ConfigParameters(new ServerSettings { ListenPort = port });
			server.OnClientConnectedEvent += (s, e) => Console.WriteLine("Server: client " + e.UniqueName + " connected");
			server.OnDataReceivedEvent += (s, e) =>
			{
				Console.WriteLine("Server received <" + e.StartElement + ">: " + Encoding.UTF8.GetString(e.Packet, 0, e.Length));
				// The answer's root is the request's root plus "Response", so
				// GetArrivingReservation is answered by GetArrivingReservationResponse.
				string answer = "<" + e.StartElement + "Response><Status>OK</Status><Rooms>2</Rooms></" + e.StartElement + "Response>";
				Console.WriteLine("Server answers: " + answer);
				// UniqueName identifies the connection the request came from, so the answer goes
				// back to the same client.
				server.AsyncSendCommand(e.UniqueName, Encoding.UTF8.GetBytes(answer));
			};
			server.Start();
			Console.WriteLine("Server listening on port " + port);

			TCPCommXmlNoAck client = new TCPCommXmlNoAck();
			client.ConfigParameters(10000, new Logs(),
				new ClientSettings { TransportLayer = new TransportSettings { ServerAddress = "127.0.0.1", ServerPort = port } });
			ManualResetEvent done = new ManualResetEvent(false);
			bool ok = false;
			// This handler may run on another thread; it sets done on an error as well as on an
			// answer, so the wait below ends early either way.
			client.OnDataReady += (s, e) =>
			{
				if (e.Data is Exception)
					Console.WriteLine("Client error: " + ((Exception)e.Data).Message);
				else
				{
					Console.WriteLine("Client received <" + e.StartElement + ">: " + Encoding.UTF8.GetString((byte[])e.Data));
					ok = true;
				}
				done.Set();
			};

			string request = "<GetArrivingReservation><Date>" + DateTime.Today.ToString("yyyy-MM-dd") + "</Date></GetArrivingReservation>";
			Console.WriteLine("Client sends: " + request);
			client.AsyncSendCommand(Encoding.UTF8.GetBytes(request));
			// WaitOne returns after at most 15 seconds; if nothing arrived, ok stays false.
			done.WaitOne(15000);

			client.CloseCommunication();
			client.Dispose();
			server.Dispose();
			// The exit code is 0 only when an answer arrived, not an exception.
			return ok ? 0 : 1;
		}
	}
}
