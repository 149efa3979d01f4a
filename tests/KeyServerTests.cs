using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fendevan.Common;
using Fendevan.RKCC.Kernel;
using Fendevan.RKCE.Kernel;
using Fendevan.Stubs;
using Xunit;

namespace Fendevan.Tests
{
	/// <summary>
	/// InterfaceServerCardNET (part 004) built as Test Key Server &amp; Encoder builds it, from the
	/// shipped RKCC_Omron.xml, with the key-server stand-in plug-in (RKCC_Simulation.dll, chosen in the main window)
	/// and the Omron encoder stand-in on the configuration's port COM3
	/// </summary>
	[Collection("COM3")]	// the shipped RKCC_Omron.xml names COM3: tests linking it run one at a time
	public class KeyServerTests : IDisposable
	{
		private OmronDevice m_Device;
		private InterfaceServerCardNET m_Server;
		private List<KeyValuePair<string, EventArgsDataReady>> m_Events = new List<KeyValuePair<string, EventArgsDataReady>>();

		public KeyServerTests()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			// Port 3 matches COM3 in the shipped RKCC_Omron.xml, with 5 cards in the stacker
			m_Device = new OmronDevice(3, ".", 5);
			m_Device.Start();
			// A static setting, read when the server is built in Run; the COM3 collection keeps
			// ProgramTests, which sets it too, from running alongside
			InterfaceServerCardNET.PathFileNameConfig = "RKCC_Omron.xml";
		}

		public void Dispose()
		{
			if (m_Server != null)
				m_Server.Dispose();
			m_Device.Dispose();
		}

		// Run Module: the key settings, or the loyalty module of that name
		private void Run(string loyalty)
		{
			RoomKeyAccessLibrary library = new RoomKeyAccessLibrary();
			library.AssemblyName = "RKCC_Simulation.dll";
			library.ClassInfo = "Fendevan.RKCC.Simulation.SimulationServer";
			// The loyalty name picks that loyalty module instead of the key settings
			m_Server = loyalty == null ? new InterfaceServerCardNET(library, new Logs()) : new InterfaceServerCardNET(library, new Logs(), loyalty);
			m_Server.EndReadEvent += delegate(EventArgsDataReady e) { Add("Read", e); };
			m_Server.EndWriteEvent += delegate(EventArgsDataReady e) { Add("Write", e); };
			m_Server.EndDuplicateEvent += delegate(EventArgsDataReady e) { Add("Duplicate", e); };
			m_Server.EndGetVersionEvent += delegate(EventArgsDataReady e) { Add("Version", e); };
			m_Server.EndEncoderVersionEvent += delegate(EventArgsDataReady e) { Add("EncoderVersion", e); };
		}

		private void Add(string name, EventArgsDataReady e)
		{
			lock (m_Events)
			{
				m_Events.Add(new KeyValuePair<string, EventArgsDataReady>(name, e));
				Monitor.PulseAll(m_Events);
			}
		}

		// The first end event raised; it must be the one named
		private object Next(string name)
		{
			lock (m_Events)
			{
				if (m_Events.Count == 0)
					Monitor.Wait(m_Events, 30000);
				Assert.NotEmpty(m_Events);
				Assert.Equal(name, m_Events[0].Key);
				return m_Events[0].Value.Item;
			}
		}

		private static InfoEncodeKey Reservation(string room)
		{
			InfoEncodeKey resa = new InfoEncodeKey();
			resa.Room = room;
			resa.AutoEject = false;		// the card stays in the encoder: nothing runs on once the job has ended
			return resa;
		}

		[Fact]
		public void ReadCard_EncoderReadsTheTrackAndTheServerDecodesTheRoom()
		{
			Run(null);
			m_Device.Insert("", "1120003", "");
			Assert.True(m_Server.ReadCard(false));
			InfoClientKeyBase info = Assert.IsType<InfoClientKeyBase>(Next("Read"));
			Assert.Equal("112", info.Room);
			Assert.Equal("1120003", info.MainTrackISO);
		}

		[Fact]
		public void WriteCard_ServerEncodesTheRoomAndTheEncoderWritesItOnACardFromTheStacker()
		{
			Run(null);
			Assert.True(m_Server.WriteCard(Reservation("110")));
			Assert.Equal("OK", Next("Write"));
			// One card drawn from 5
			Assert.Equal(4, m_Device.Stacker);
			// The key goes on the second track, the ISO 2 track that RKCC_Omron.xml sets as the
			// card type
			Assert.Equal("1100002", m_Device.Inside[1]);
		}

		[Fact]
		public void DuplicateCard_EndsInEndDuplicateEvent_ThenEjectsTheCard()
		{
			Run(null);
			m_Server.CardIsOutEvent += delegate(EventArgsDataReady e) { Add("CardIsOut", e); };
			InfoEncodeKey resa = Reservation("101");
			resa.AutoEject = true;
			Assert.True(m_Server.DuplicateCard(resa));
			Assert.Equal("OK", Next("Duplicate"));
			DateTime end = DateTime.Now.AddSeconds(30);
			// Polls every 50 ms for up to 30 s until the ejected card reaches the exit
			while (m_Device.AtExit == null && DateTime.Now < end)
				Thread.Sleep(50);
			Assert.Equal("1010001", m_Device.Take()[1]);	// the customer takes the duplicate
			// Drops the Duplicate event, so that Next looks at the CardIsOut event
			lock (m_Events)
				m_Events.RemoveAt(0);
			Assert.Equal("OK", Next("CardIsOut"));
		}

		[Fact]
		public void Versions_OfTheKeyServerAndOfTheEncoder()
		{
			Run(null);
			Assert.True(m_Server.GetVersion());
			Assert.StartsWith("RKCC_Simulation", (string)Next("Version"));
			lock (m_Events)
				m_Events.Clear();
			Assert.True(m_Server.EncoderVersion);
			Assert.Contains("OmronDevice", (string)Next("EncoderVersion"));
		}

		[Fact]
		public void WriteCard_RoomUnknownToTheServer_EndsInAnErrorAndWritesNothing()
		{
			Run(null);
			Assert.True(m_Server.WriteCard(Reservation("999")));
			Assert.Contains("999", Assert.IsType<Exception>(Next("Write")).Message);
			// The server's error comes before any card is drawn: the stacker still holds 5
			Assert.Equal(5, m_Device.Stacker);
		}

		[Fact]
		public void LoyaltyModule_IsBuiltFromItsOwnPlugInAndReadsTheCustomerCard()
		{
			Run("Loyalty");
			m_Device.Insert("", "3015993305350203", "");
			Assert.True(m_Server.ReadCard(false));
			Assert.Equal("3015993305350203", Assert.IsType<InfoClientKeyBase>(Next("Read")).CardInfo);
		}

		[Fact]
		public void ShippedConfigurations_RoundTripThroughSerializableObjectWithTheirStoredNames()
		{
			foreach (string file in new string[] { "RKCC_Omron.xml", "RKCC_DE5240.xml" })
			{
				ErrorHolder error = new ErrorHolder();
				InterfaceServerCardCfg cfg = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), file, ref error);
				Assert.NotNull(cfg);
				// Reserialized and loaded again from the bytes, so that both reading and writing
				// keep the names
				byte[] raw = SerializableObject.SerializeObjectXML(cfg, ref error);
				string xml = System.Text.Encoding.UTF8.GetString(raw);
				// Enum values must be stored under their names, and the room table and plug-in
				// class must survive the round trip
				foreach (string name in new string[] { "ServerType=\"svrVingCard\"", "ServerType=\"svrIso\"", "EncoderIsControledBy=\"EncoderModule\"", "<Room EncodedString=\"1100002\" RoomNo=\"110\"", "ClassInfo=\"Fendevan.RKCC.Simulation.SimulationServer\"" })
					Assert.Contains(name, xml);
				cfg = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), raw, "", ref error);
				Assert.Equal(3, ((ConfigBaseServer)cfg.KeysSettings.ServerConfig).SimulationRooms.Length);
				Assert.IsType<ConfigISOServer>(cfg.LoyaltyCardSettings[0].ServerConfig);
				if (file == "RKCC_Omron.xml")
				{
					Assert.Equal(OmronCardType.ctCardIso2, cfg.KeysSettings.CardType);
					Assert.Equal(3, Assert.IsType<ConfigOmronKernel>(cfg.EncoderSettingsUsed).Port);
					Assert.Equal(AntennaControler.EncoderModule, cfg.AntennaIsControledBy);
				}
				else
				{
					Assert.Equal(OmronCardType.ctRFID, cfg.KeysSettings.CardType);
					Assert.Equal(4, Assert.IsType<ConfigDE5240Kernel>(cfg.EncoderSettingsUsed).Port);
					Assert.Equal(AntennaControler.AntennaModule, cfg.AntennaIsControledBy);
					Assert.Equal("RKCA_ProActive.dll", cfg.AntennaLibrary.AssemblyName);
				}
			}
		}
	}
}
