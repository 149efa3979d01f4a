// Stand-in for the DE5240 RFID card dispenser (a device, not project code). It plays the dispenser on the
// far end of a pseudo-terminal linked as COM<port> in the folder the program runs in, for DE5240Kernel
// (RKCE_DE5240). It keeps the stacker count, the card position (inside, at the exit, captured), a card
// the customer inserts on request (console "insert" or Insert()) and the lamp; a card left at the exit
// is taken by the customer after a few status polls. Answers: "P" + status + CR, after ACK CR for the
// card moves, the version text ending CR LF; the cards' data is on the RFID tag (the antenna stand-in).
using System;
using System.Threading;

namespace Fendevan.Stubs
{
	public class DE5240Device : SerialDevice
	{
		// status bits as DE5240Kernel reads them (bit 6 set keeps the byte printable)
		const int PRINTABLE = 64, JAM = 16, BUSY = 8, FEW_CARDS = 4, CARD_AT_EXIT = 2, CARD_INSIDE = 1;
		const string ACK = "\x06\r";
		public const int FewCards = 30;

		private bool m_WaitingCard;		// an accept command (!E) waits for the customer's card

		public int Stacker;				// cards left in the stacker
		public int Captured;			// cards captured into the bin
		public bool CardInside, CardOnExit;
		public bool CardOffered;		// a card the customer holds at the closed shutter
		public bool Light;
		public int TakeAfterPolls = 3;	// status polls before the customer takes a card at the exit
		private int m_ExitPolls;

		public DE5240Device(int port, string folder, int stacker) : base(port, folder)
		{
			Stacker = stacker;
		}

		// The customer inserts a card: swallowed if an accept command waits, else held until the next one
		public void Insert()
		{
			lock (this)
			{
				CardOffered = true;
				if (m_WaitingCard)
					Reply("(card inserted)", Accept());
			}
		}

		// The customer takes the card at the exit; false when there was none
		public bool Take()
		{
			lock (this)
			{
				bool taken = CardOnExit;
				CardOnExit = false;
				return taken;
			}
		}

		public override string ToString()
		{
			lock (this)
				return "stacker=" + Stacker + " inside=" + CardInside + " exit=" + CardOnExit + " captured=" + Captured
					+ " offered=" + CardOffered + " waiting=" + m_WaitingCard + " light=" + (Light ? "on" : "off");
		}

		private string StatusReply()
		{
			int status = PRINTABLE | (CardInside ? CARD_INSIDE : 0) | (CardOnExit ? CARD_AT_EXIT : 0) | (Stacker < FewCards ? FEW_CARDS : 0);
			return "P" + (char)status + "\r";
		}

		private string Accept()
		{
			m_WaitingCard = CardOffered = false;
			CardInside = true;
			CardOnExit = false;
			return StatusReply();
		}

		// The dispenser's answer to one command; null for commands without answer
		public override string Answer(string command)
		{
			lock (this)
			{
				bool wasWaiting = m_WaitingCard;
				m_WaitingCard = false;	// a new command ends a wait the kernel gave up
				switch (command)
				{
					case "!A":
						if (CardOnExit && ++m_ExitPolls >= TakeAfterPolls)
							CardOnExit = false;
						return StatusReply();
					case "!B":
						if (!CardInside && !CardOnExit && Stacker > 0)
						{
							Stacker--;
							CardInside = true;
						}
						return ACK + StatusReply();
					case "!C":
						if (CardInside)
						{
							CardInside = false;
							CardOnExit = true;
							m_ExitPolls = 0;
						}
						return ACK + StatusReply();
					case "!D":
						if (CardInside || CardOnExit)
							Captured++;
						CardInside = CardOnExit = false;
						return ACK + StatusReply();
					case "!E":
						if (CardOffered || CardOnExit)
							return ACK + Accept();
						if (CardInside)
							return ACK + StatusReply();
						m_WaitingCard = true;
						return ACK;
					case "X":
						return wasWaiting ? StatusReply() : null;
					case "!H":
						Light = true;
						return null;
					case "!I":
						Light = false;
						return null;
					case "!V":
						return "DE5240Device stand-in 1.0\r\n";
					default:	// !G closes the shutter; no answer
						return null;
				}
			}
		}

		public static void Main(string[] args)
		{
			int port = 3, stacker = 100;
			string folder = ".";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--folder": folder = args[i + 1]; break;
					case "--stacker": stacker = int.Parse(args[i + 1]); break;
				}
			}
			using (DE5240Device device = new DE5240Device(port, folder, stacker))
			{
				device.Log = Console.WriteLine;
				device.Start();
				Console.WriteLine("DE5240 dispenser stand-in on " + device.LinkPath + "; " + device);
				Console.WriteLine("Commands: insert, take, stacker N, off, on, state, quit");
				string line;
				while ((line = Console.ReadLine()) != "quit")
				{
					if (line == null)
						Thread.Sleep(Timeout.Infinite);	// no console: run until killed
					else if (line == "insert")
						device.Insert();
					else if (line == "take")
						Console.WriteLine(device.Take() ? "card taken" : "no card at the exit");
					else if (line == "off" || line == "on")
						device.PoweredOff = line == "off";
					else if (line.StartsWith("stacker "))
						lock (device)
							device.Stacker = int.Parse(line.Substring(8));
					if (line != "")
						Console.WriteLine(device.ToString());
				}
			}
		}
	}
}
