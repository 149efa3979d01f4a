// Omron magnetic card encoder (part 007): OmronKernel built as the program builds it
// (InterfaceServerCardNET.CreateEncoder naming RKCE_Omron.dll) against the Omron device stand-in
// (stubs/OmronDevice) on a pseudo-terminal linked as COM<port> in the test's folder.
// Run with LANG=en_US.UTF-8 and LD_PRELOAD=<repo>/stubs/PtyShim/libptyshim.so.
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
	public class EncoderOmronTests : IDisposable
	{
		/// <summary>
		/// Interlocked.Increment gives each Start the next port, starting at 57, even if Starts
		/// overlap
		/// </summary>
		private static int s_Port = 56;	// a line of its own for each test: a kernel thread left running finds no device
		private OmronDevice m_Device;
		private BaseEncoder m_Encoder;
		private List<EventArgsResultData> m_Results = new List<EventArgsResultData>();
		private bool m_CustomerTakesCard;

		/// <summary>
		/// Called by each test rather than by a constructor, because the stacker count differs
		/// between tests
		/// </summary>
		private void Start(int cardsInStacker)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			Directory.SetCurrentDirectory(folder);	// the encoder library and COM<port> are found there
			int port = Interlocked.Increment(ref s_Port);
			m_Device = new OmronDevice(port, folder, cardsInStacker);
			m_Device.Start();
			ConfigOmronKernel config = new ConfigOmronKernel();
			config.Port = port;
			// The device is polled with short call timeouts, while a whole operation may take up
			// to 15 s
			config.CallTimeOut = 1;
			config.FunctionTimeOut = 15;
			config.PathTrace = Path.GetTempPath();
			m_Encoder = InterfaceServerCardNET.CreateEncoder(new EncoderAccessLibrary(), config);
			Assert.NotNull(m_Encoder);
			m_Encoder.OnResultData += delegate(object sender, EventArgsResultData e)
			{
				lock (m_Results)
				{
					m_Results.Add(e);
					Monitor.PulseAll(m_Results);
				}
			};
			// While m_CustomerTakesCard is set, any message from the encoder stands for the
			// prompt, and the customer takes the card at once
			m_Encoder.OnMessage += delegate(object sender, EventArgsMessage e)
			{
				if (m_CustomerTakesCard)
					m_Device.Take();
			};
		}

		/// <summary>
		/// Takes the first result of that operation and leaves the others for later calls.
		/// Returning right after Remove ends the foreach before the list changes under it. Polls
		/// every 500 ms until 40 s have passed.
		/// </summary>
		private EventArgsResultData WaitResult(ActiveOperationEncoder operation)
		{
			DateTime end = DateTime.Now.AddSeconds(40);
			lock (m_Results)
			{
				while (true)
				{
					foreach (EventArgsResultData e in m_Results)
						if (e.Operation == operation)
						{
							m_Results.Remove(e);
							return e;
						}
					Assert.True(DateTime.Now < end, "No result for " + operation);
					Monitor.Wait(m_Results, 500);
				}
			}
		}

		private static OmrResultInfoTrack[] Tracks(EventArgsResultData e)
		{
			// On failure, the message shows the exception the encoder reported instead of the
			// tracks
			Assert.False(e.Content is Exception, e.Content is Exception ? ((Exception)e.Content).Message : "");
			return Assert.IsType<OmrResultInfoTrack[]>(e.Content);
		}

		/// <summary>
		/// tracks[i] goes to the main, second and last write options in that order. More than three
		/// tracks runs past these arrays, and options with no track are left as built.
		/// </summary>
		private static OptionWriteParams WriteOptions(bool autoEject, params string[] tracks)
		{
			OptionWriteParams options = new OptionWriteParams(1, autoEject);
			// a main track in a badge format (VingCard: emulation !Q2, track 3) and the two ISO tracks the screen offers as extra tracks
			OmronCardType[] types = { OmronCardType.ctBadgeVingCard, OmronCardType.ctCardIso1, OmronCardType.ctCardIso2 };
			OmrInfoWriteTrack[] write = { options.MainOptionWrite, options.SecondOptionWrite, options.LastOptionWrite };
			for (int i = 0; i < tracks.Length; i++)
			{
				write[i].InfoTrack = types[i];
				write[i].Index = i;
				write[i].TrackToWrite = tracks[i];
			}
			return options;
		}

		public void Dispose()
		{
			if (m_Encoder != null)
				m_Encoder.Dispose();
			if (m_Device != null)
				m_Device.Stop();
		}

		[Fact]
		public void WriteCardThenReadCardGivesTheTracksBack()
		{
			Start(5);
			Assert.True(m_Encoder.WriteCard(WriteOptions(true, "1234567890", "ROOM101", "987654")));
			foreach (OmrResultInfoTrack track in Tracks(WaitResult(ActiveOperationEncoder.WriteCard)))
				Assert.Equal("OK", track.Result);

			// the customer takes the written card from the slot and inserts it again
			string[] card = m_Device.Take();
			// The device gives the tracks as tracks 1, 2 and 3. The main VingCard track written on
			// track 3 comes last here, but first in the read below.
			Assert.Equal(new string[] { "ROOM101", "987654", "1234567890" }, card);
			// One card drawn from 5
			Assert.Equal(4, m_Device.Stacker);
			m_Device.Insert(card[0], card[1], card[2]);

			Assert.True(m_Encoder.ReadCard(new OptionReadParams(OmronCardType.ctBadgeVingCard, OmronCardType.ctCardIso1, OmronCardType.ctCardIso2, false)));
			OmrResultInfoTrack[] read = Tracks(WaitResult(ActiveOperationEncoder.ReadCard));
			// The read results follow the order of the types in the read options
			Assert.Equal(new string[] { "1234567890", "ROOM101", "987654" },
				new string[] { read[0].Result, read[1].Result, read[2].Result });
			Assert.False(read[0].FailOnProcess || read[1].FailOnProcess || read[2].FailOnProcess);
		}

		[Fact]
		public void GetVersionGivesTheEncoderVersion()
		{
			Start(5);
			Assert.True(m_Encoder.GetVersion());
			Assert.Equal("OmronDevice stand-in 1.0", WaitResult(ActiveOperationEncoder.GetVersion).Content);
		}

		[Fact]
		public void ForwardEjectGivesTheCardInsideToTheCustomer()
		{
			Start(5);
			Assert.True(m_Encoder.WriteCard(WriteOptions(false, "55555")));
			Tracks(WaitResult(ActiveOperationEncoder.WriteCard));
			// Only track 3 is written; the ISO tracks stay empty
			Assert.Equal(new string[] { "", "", "55555" }, m_Device.Inside);
			Assert.Equal(2, m_Device.Emulation);	// VingCard badges are written in emulation !Q2 on track 3

			// Set before the eject, so the eject's prompt makes the customer take the card
			m_CustomerTakesCard = true;
			Assert.True(m_Encoder.ForwardEject());
			Assert.Equal("OK", WaitResult(ActiveOperationEncoder.ForwardEject).Content);
			Assert.Null(m_Device.Inside);
			Assert.Null(m_Device.AtExit);
			Assert.Equal(0, m_Device.Captured);
		}

		[Fact]
		public void AnOperationRefusedWhileAReadRunsLeavesTheReadItsOwnResult()
		{
			Start(5);
			Assert.True(m_Encoder.ReadCard(new OptionReadParams(OmronCardType.ctBadgeVingCard, false)));
			Assert.False(m_Encoder.GetVersion());	// the read waits for a card
			Assert.IsType<Exception>(WaitResult(ActiveOperationEncoder.GetVersion).Content);
			m_Device.Insert("", "", "ROOM101");
			Assert.Equal("ROOM101", Tracks(WaitResult(ActiveOperationEncoder.ReadCard))[0].Result);
		}

		[Fact]
		public void ForwardEjectAskedOnTheWriteResultRunsAsAForwardEject()
		{
			Start(5);
			m_CustomerTakesCard = true;
			// A second handler, which calls ForwardEject from inside the write's result callback
			m_Encoder.OnResultData += delegate(object sender, EventArgsResultData e)
			{
				if (e.Operation == ActiveOperationEncoder.WriteCard)
					m_Encoder.ForwardEject();	// as the key-server kernel's auto-eject does
			};
			Assert.True(m_Encoder.WriteCard(WriteOptions(false, "55555")));
			Tracks(WaitResult(ActiveOperationEncoder.WriteCard));
			Assert.Equal("OK", WaitResult(ActiveOperationEncoder.ForwardEject).Content);
			Assert.Null(m_Device.Inside);
			Assert.Null(m_Device.AtExit);
		}

		[Fact]
		public void WriteCardWithAnEmptyStackerFails()
		{
			Start(0);
			Assert.True(m_Encoder.WriteCard(WriteOptions(true, "1234567890")));
			// With no card to draw, the write ends as an error and nothing reaches the head
			Assert.IsType<Exception>(WaitResult(ActiveOperationEncoder.WriteCard).Content);
			Assert.Null(m_Device.Inside);
		}
	}
}
