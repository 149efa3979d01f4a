// Stand-in for the Omron magnetic card encoder (a device, not project code). It plays the encoder on the
// far end of a pseudo-terminal linked as COM<port> in the folder the program runs in, for OmronKernel
// (RKCE_Omron). It keeps a stacker of blank cards, the card inside and the card at the front slot with
// their three tracks, the emulation mode, the density and the light, and answers each command from that
// state with the status byte, the data and CR. A card read back shows what was written on it.
using System;
using System.Threading;

namespace Fendevan.Stubs
{
	public class OmronDevice : SerialDevice
	{
		// status bits as OmronKernel reads them
		const int STACKER_IN_ORDER = 64, STACKER_EMPTY = 32, STACKER_LOW = 16, CARD_IN = 8, CARD_AT_EXIT = 4, CARD_READ = 2, CARD_WRITTEN = 1;
		public const int LowLevel = 10;


		public int Stacker;				// blank cards left in the stacker
		public int Captured;			// cards taken back into the encoder
		public string[] Inside;			// tracks 1-3 of the card inside, null when none
		public string[] AtExit;			// tracks 1-3 of the card at the front slot, null when none
		public int Emulation;			// last emulation mode (!Q0-!Q6)
		public bool HighDensity, Light;

		public OmronDevice(int port, string folder, int stacker) : base(port, folder)
		{
			Stacker = stacker;
		}

		// A customer puts a card in the front slot (for reading or cleaning)
		public void Insert(string track1, string track2, string track3)
		{
			lock (this)
				AtExit = new string[] { track1 ?? "", track2 ?? "", track3 ?? "" };
		}

		// A customer takes the card at the front slot; its tracks, or null when there was none
		public string[] Take()
		{
			lock (this)
			{
				string[] card = AtExit;
				AtExit = null;
				return card;
			}
		}

		public override string ToString()
		{
			lock (this)
				return "stacker=" + Stacker + " inside=" + Show(Inside) + " exit=" + Show(AtExit) + " captured=" + Captured
					+ " emulation=Q" + Emulation + " density=" + (HighDensity ? "high" : "low") + " light=" + (Light ? "on" : "off");
		}

		private static string Show(string[] card)
		{
			return card == null ? "none" : "[" + string.Join("|", card) + "]";
		}

		// The encoder's answer to one command: status byte, data and CR; null for commands without answer
		public override string Answer(string command)
		{
			lock (this)
			{
				int flags = 0, track = command.Length > 2 ? command[2] - '1' : -1;
				string data = "";
				switch (command.Length < 2 ? command : command.Substring(0, 2))
				{
					case "!Z":
						Light = true;
						return null;
					case "!Y":
						Light = false;
						return null;
					case "!S":
					case "!C":
						break;
					case "!V":
						data = "OmronDevice stand-in 1.0";
						break;
					case "!H":
						HighDensity = true;
						break;
					case "!B":
						HighDensity = false;
						break;
					case "!Q":
						int.TryParse(command.Substring(2), out Emulation);
						break;
					case "!X":
						if (command == "!XA" && Inside != null)
						{
							AtExit = Inside;	// a card left at the slot is pushed out to the customer
							Inside = null;
						}
						else if (command == "!XR")
						{
							Captured += (Inside != null ? 1 : 0) + (AtExit != null ? 1 : 0);
							Inside = AtExit = null;
						}
						else if (command == "!XT")
							Inside = AtExit = null;
						break;
					case "!N":	// the card is pulled in, cleans the head and comes back to the slot
						if (Inside != null)
						{
							AtExit = Inside;
							Inside = null;
						}
						break;
					case "!L":
						if (Inside == null)
						{
							Inside = AtExit;
							AtExit = null;
						}
						if (Inside != null && track >= 0 && track < 3 && Inside[track].Length > 0)
						{
							flags = CARD_READ;
							data = Inside[track];
						}
						break;
					case "!E":
						if (Inside == null && Stacker > 0)
						{
							Stacker--;
							Inside = new string[] { "", "", "" };
						}
						if (Inside != null && track >= 0 && track < 3)
						{
							Inside[track] = command.Substring(3);
							flags = CARD_WRITTEN;
						}
						break;
					default:
						return null;
				}
				return ((char)(Status() | flags)).ToString() + data + "\r";
			}
		}

		private int Status()
		{
			return STACKER_IN_ORDER | (Stacker == 0 ? STACKER_EMPTY : 0) | (Stacker < LowLevel ? STACKER_LOW : 0)
				| (Inside != null ? CARD_IN : 0) | (AtExit != null ? CARD_AT_EXIT : 0);
		}

		public static void Main(string[] args)
		{
			int port = 3, stacker = 50;
			string folder = ".";
			string[] tracks = new string[3];
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--folder": folder = args[i + 1]; break;
					case "--stacker": stacker = int.Parse(args[i + 1]); break;
					case "--track1": tracks[0] = args[i + 1]; break;
					case "--track2": tracks[1] = args[i + 1]; break;
					case "--track3": tracks[2] = args[i + 1]; break;
				}
			}
			using (OmronDevice device = new OmronDevice(port, folder, stacker))
			{
				if (tracks[0] != null || tracks[1] != null || tracks[2] != null)
					device.Insert(tracks[0], tracks[1], tracks[2]);
				device.Log = Console.WriteLine;
				device.Start();
				Console.WriteLine("Omron encoder stand-in on " + device.LinkPath + "; " + device);
				Console.WriteLine("Commands: insert track1|track2|track3, take, stacker N, off, on, state, quit");
				string line;
				while ((line = Console.ReadLine()) != "quit")
				{
					if (line == null)
						Thread.Sleep(Timeout.Infinite);	// no console: run until killed
					else if (line.StartsWith("insert"))
					{
						string[] t = (line.Length > 7 ? line.Substring(7) : "").Split('|');
						device.Insert(t[0], t.Length > 1 ? t[1] : "", t.Length > 2 ? t[2] : "");
					}
					else if (line == "take")
						Console.WriteLine("taken: " + Show(device.Take()));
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
