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
	/// The DE5240 card dispenser kernel (part 005, over 006 and 003), created as the program creates it
	/// (InterfaceServerCardNET.CreateEncoder with RKCE_DE5240.dll), against the dispenser stand-in on COM52
	/// </summary>
	public class EncoderDE5240Tests : IDisposable
	{
		/// <summary>
		/// Each test class keeps a line of its own, so a kernel left running by another class finds
		/// no device on this one
		/// </summary>
		private const int Port = 52;
		private DE5240Device m_Device;
		private BaseEncoder m_Encoder;
		private Queue<EventArgsResultData> m_Results = new Queue<EventArgsResultData>();
		private ManualResetEvent m_CardInPosition = new ManualResetEvent(false);

		public EncoderDE5240Tests()
		{
			// the kernel opens "COM"+port and the program loads its plug-ins relative to the current folder
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			m_Device = new DE5240Device(Port, ".", 40);
			m_Device.Start();
			// Call timeout of 10 for the shared encoder; the no-reply test builds its own encoder
			// with 1 so that it fails fast
			m_Encoder = Create(Port, 10);
		}

		public void Dispose()
		{
			m_Encoder.Dispose();
			m_Device.Dispose();
		}

		private BaseEncoder Create(int port, int callTimeOut)
		{
			EncoderAccessLibrary library = new EncoderAccessLibrary();
			library.AssemblyName = "RKCE_DE5240.dll";
			library.ClassInfo = "Fendevan.RKCE.DE5240.DE5240Kernel";
			ConfigDE5240Kernel config = new ConfigDE5240Kernel();
			config.Port = port;
			config.CallTimeOut = callTimeOut;
			config.PathTrace = Path.Combine(Path.GetTempPath(), "fendevan_de5240") + Path.DirectorySeparatorChar;
			BaseEncoder encoder = InterfaceServerCardNET.CreateEncoder(library, config);
			Assert.NotNull(encoder);
			// Results arrive on the kernel's threads: they are queued under the lock and pulsed so
			// that Result wakes up
			encoder.OnResultData += delegate(object sender, EventArgsResultData e) { lock (m_Results) { m_Results.Enqueue(e); Monitor.PulseAll(m_Results); } };
			encoder.OnCardInPosition += delegate(EventArgs e) { m_CardInPosition.Set(); };
			return encoder;
		}

		// Next result of the encoder, checked against the operation it reports
		private object Result(ActiveOperationEncoder operation)
		{
			EventArgsResultData e;
			lock (m_Results)
			{
				while (m_Results.Count == 0)
					Assert.True(Monitor.Wait(m_Results, 60000), "no result for " + operation);
				e = m_Results.Dequeue();
			}
			Assert.Equal(operation, e.Operation);
			Thread.Sleep(700);	// the kernel ends its command (lamp, shutter) after reporting
			return e.Content;
		}

		/// <summary>
		/// Polls up to 100 times at 100 ms (about 10 s), then checks once more; the failure shows
		/// the device's state
		/// </summary>
		private void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
				Thread.Sleep(100);
			Assert.True(condition(), m_Device.ToString());
		}

		private void Unstack()
		{
			Assert.True(m_Encoder.GetCardFromStacker());
			// Reset after the wait, so that the next unstack or swallow needs a fresh
			// card-in-position event
			Assert.True(m_CardInPosition.WaitOne(30000));
			m_CardInPosition.Reset();
			Thread.Sleep(300);
		}

		[Fact]
		public void GetVersionAnswersTheDispenserVersion()
		{
			Assert.True(m_Encoder.GetVersion());
			Assert.StartsWith("DE5240Device", (string)Result(ActiveOperationEncoder.GetVersion));
		}

		[Fact]
		public void LightsSwitchTheLampOnAndOff()
		{
			Assert.True(m_Encoder.LightON());
			Assert.Equal("OK", Result(ActiveOperationEncoder.LightON));
			WaitFor(() => m_Device.Light);
			Assert.True(m_Encoder.LightOFF());
			Assert.Equal("OK", Result(ActiveOperationEncoder.LightOFF));
			WaitFor(() => !m_Device.Light);
		}

		[Fact]
		public void UnstackBringsACardFromTheStackerInside()
		{
			// Nothing is in the dispenser before the first unstack
			Assert.False(m_Encoder.IsCardInsideOrOnExit);
			Unstack();
			Assert.Equal(39, m_Device.Stacker);
			Assert.True(m_Encoder.IsCardInside);
		}

		[Fact]
		public void ForwardEjectEndsWhenTheCustomerTakesTheCard()
		{
			Unstack();
			Assert.True(m_Encoder.ForwardEject());
			Assert.Equal("OK", Result(ActiveOperationEncoder.ForwardEject));
			Assert.False(m_Encoder.IsCardInsideOrOnExit);
			// A card taken at the exit is never counted as captured
			Assert.Equal(0, m_Device.Captured);
		}

		[Fact]
		public void BackwardEjectCapturesTheCardAndReportsABackwardEject()
		{
			Unstack();
			Assert.True(m_Encoder.BackwardEject());
			Assert.Equal("OK", Result(ActiveOperationEncoder.BackwardEject));
			Assert.Equal(1, m_Device.Captured);
			Assert.False(m_Encoder.IsCardInsideOrOnExit);
		}

		[Fact]
		public void SwallowTakesInTheCardTheCustomerInserts()
		{
			m_Device.Insert();
			Assert.True(m_Encoder.SwallowCard());
			Assert.True(m_CardInPosition.WaitOne(30000));
			Assert.True(m_Device.CardInside);
		}

		[Fact]
		public void BreakReadStopsAReadWaitingForTheCard()
		{
			Assert.True(m_Encoder.ReadCard(null));
			// The device's ToString shows whether it is waiting for a card; BreakRead is only sent
			// once it is
			WaitFor(() => m_Device.ToString().Contains("waiting=True"));
			Assert.True(m_Encoder.BreakRead());
			// A read that waits for the card reports under SwallowCard, and a break ends it as an
			// error with this message
			Assert.Equal("BreakRead on SwallowCard", ((Exception)Result(ActiveOperationEncoder.SwallowCard)).Message);
			Assert.False(m_Device.CardInside);
		}

		[Fact]
		public void ACallRefusedWhileASwallowWaitsIsReportedUnderItsOwnOperation()
		{
			Assert.True(m_Encoder.SwallowCard());
			WaitFor(() => m_Device.ToString().Contains("waiting=True"));
			// The refused call returns false and still raises a result under its own operation.
			// That result is queued before the swallow's, which is only reported after BreakRead.
			Assert.False(m_Encoder.GetVersion());
			Assert.IsType<Exception>(Result(ActiveOperationEncoder.GetVersion));
			Assert.True(m_Encoder.BreakRead());
			Assert.Equal("BreakRead on SwallowCard", ((Exception)Result(ActiveOperationEncoder.SwallowCard)).Message);
		}

		[Fact]
		public void UnstackEjectSequenceRunsUntilStopped()
		{
			Assert.True(m_Encoder.StartUnstackEjectSequence());
			WaitFor(() => m_Device.Captured >= 2);
			Assert.True(m_Encoder.StopUnstackEjectSequence());
			// Stopping raises two results under UnstackEjectSequence: first this acknowledgement,
			// then the end report
			Assert.Equal("StopUnstackEjectSequence activated.", Result(ActiveOperationEncoder.UnstackEjectSequence));
			Assert.StartsWith("Test sequence stopped after", (string)Result(ActiveOperationEncoder.UnstackEjectSequence));
			// Each cycle takes a card from the stacker and captures it, so with 3 captured, 37 are
			// left
			Assert.Equal(40 - m_Device.Captured, m_Device.Stacker);
		}

		[Fact]
		public void AntennaDrivenByTheKernelWritesThenReadsTheCard()
		{
			// The antenna settings must be set before CreateAntenna builds the antenna
			m_Encoder.AntennaIsControledBy = AntennaControler.AntennaModule;
			m_Encoder.AntennaLibrary = new AntennaAccessLibrary();
			m_Encoder.AntennaSettingsUsed = new Fendevan.RKCA.Kernel.ConfigProActiveKernel();
			Assert.True(m_Encoder.CreateAntenna());

			OptionWriteParams write = new OptionWriteParams();
			write.MainOptionWrite.TrackToWrite = "ROOM0412";
			Assert.True(m_Encoder.WriteCard(write));
			Assert.Equal("ROOM0412", Result(ActiveOperationEncoder.WriteCard));
			// Writing draws a card from the stacker: 40 - 1 = 39
			Assert.Equal(39, m_Device.Stacker);
			Assert.True(m_Encoder.ForwardEject());
			Assert.Equal("OK", Result(ActiveOperationEncoder.ForwardEject));

			m_Device.Insert();
			Assert.True(m_Encoder.ReadCard(null));
			OmrResultInfoTrack[] read = (OmrResultInfoTrack[])Result(ActiveOperationEncoder.ReadCard);
			Assert.Equal(OmronCardType.ctRFID, read[0].InfoTrack);
			Assert.Equal("ROOM0412", read[0].Result);
		}

		[Fact]
		public void SwallowWithTheLineGoneFailsAndFreesTheKernel()
		{
			// No device answers after this. The second swallow must fail the same way, which shows
			// that the first failure left the kernel free.
			m_Device.Dispose();	// the dispenser's line is gone: neither the swallow nor the closing of the shutter goes out
			Assert.True(m_Encoder.SwallowCard());
			Assert.IsAssignableFrom<IOException>(Result(ActiveOperationEncoder.SwallowCard));
			Assert.True(m_Encoder.SwallowCard());
			Assert.IsAssignableFrom<IOException>(Result(ActiveOperationEncoder.SwallowCard));
		}

		[Fact]
		public void NoReplyOnTheLineFailsTheCommand()
		{
			// This device is never started, so nothing answers on Port + 1; a call timeout of 1
			// keeps the failure short
			using (DE5240Device silent = new DE5240Device(Port + 1, ".", 40))
			{
				BaseEncoder encoder = Create(Port + 1, 1);
				Assert.False(encoder.IsCardInside);
				Assert.False(encoder.GetVersion());
				Assert.IsType<Exception>(Result(ActiveOperationEncoder.GetVersion));
				encoder.Dispose();
			}
		}
	}
}
