using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Fendevan.Common;
using Fendevan.RKCC.Kernel;
using Fendevan.RKCC.Test_RKCC;
using Fendevan.Stubs;
using Xunit;

namespace Fendevan.Tests
{
	/// <summary>
	/// The program's windows (part 008) under Xvfb, with the key-server stand-in plug-in
	/// (RKCC_Simulation.dll) beside the program and, for Test Key Server &amp; Encoder, the Omron encoder stand-in
	/// on the port of the shipped RKCC_Omron.xml (COM3). The screens are driven by clicking their buttons.
	/// </summary>
	[Collection("COM3")]
	public class ProgramTests
	{
		public ProgramTests()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		// a control or field of a form, under the name the form gives it
		private static T Field<T>(object form, string name)
		{
			// Private instance fields only. A wrong name makes GetField return null, and the test
			// fails with a NullReferenceException.
			return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		private static void Click(Form form, string button)
		{
			Field<Button>(form, button).PerformClick();
			// Lets the form handle what the click queued before the test goes on
			Application.DoEvents();
		}

		// the answers come from other threads through Invoke: keep the window's messages running meanwhile
		private static void WaitFor(Func<bool> done, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(40);
			while (!done())
			{
				Assert.True(DateTime.Now < end, what);
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		private static void WaitLog(Form form, string line)
		{
			TextBox log = Field<TextBox>(form, "txtLog");
			WaitFor(() => log.Text.IndexOf(line) != -1, "No \"" + line + "\" in the log:\n" + log.Text);
		}

		private static RoomKeyAccessLibrary Library()
		{
			RoomKeyAccessLibrary library = new RoomKeyAccessLibrary();
			library.AssemblyName = "RKCC_Simulation.dll";
			library.ClassInfo = "Fendevan.RKCC.Simulation.SimulationServer";
			return library;
		}

		// Starts the program as a user does (its main window lists the plug-ins beside Test_RKCC.exe, which only a
		// process started from that folder sees), presses the keys, closes it with its Close button (Alt+C): the choice saved
		private static string RunMainWindow(string keys, string folder = ".")
		{
			// Run under mono from the given folder, so the program lists the plug-ins found there
			using (Process program = Process.Start(new ProcessStartInfo("mono", "Test_RKCC.exe") { UseShellExecute = false, WorkingDirectory = folder }))
			{
				// Waits for the visible window with exactly this title, focuses it, sends the
				// keys, then Alt+C
				Process xdotool = Process.Start("xdotool", "search --sync --onlyvisible --name \"^Test Room Key Card Modules$\" windowfocus --sync " + keys + " key alt+c");
				// Each wait is 30 s. If xdotool does not finish, the program is not waited for and
				// is killed.
				bool closed = xdotool.WaitForExit(30000) && program.WaitForExit(30000);
				if (!closed)
					program.Kill();
				Assert.True(closed, "the main window didn't close");
				Assert.Equal(0, program.ExitCode);
			}
			// The choice the program saved when it closed
			return File.ReadAllText(Path.Combine(folder, "Test_RKCC.xml"));
		}

		[Fact]
		public void MainWindow_ListsThePlugInsAndTheirClass_AndKeepsTheChoiceInTest_RKCCxml()
		{
			// Without a saved choice, the first run shows the list as found
			File.Delete("Test_RKCC.xml");
			File.Copy("RKCC_Simulation.dll", "RKCC_Second.dll", true);		// a second plug-in to choose
			try
			{
				string first = RunMainWindow("");
				Assert.Contains("ClassInfo=\"Fendevan.RKCC.Simulation.SimulationServer\"", first);
				string chosen = RunMainWindow("key Down");		// the other plug-in of the list (the kernel left out)
				Assert.Contains("ClassInfo=\"Fendevan.RKCC.Simulation.SimulationServer\"", chosen);
				// The order of the two plug-ins in the list is not fixed: whichever the first run
				// showed, Down must pick the other
				Assert.Contains(first.Contains("RKCC_Second.dll") ? "AssemblyName=\"RKCC_Simulation.dll\"" : "AssemblyName=\"RKCC_Second.dll\"", chosen);
				Assert.Equal(chosen, RunMainWindow(""));		// shown again at the next start
			}
			finally
			{
				File.Delete("Test_RKCC.xml");
				File.Delete("RKCC_Second.dll");
			}
		}

		[Fact]
		public void MainWindow_WithNoKeyServerPlugIn_ClosesWithItsCloseButton()
		{
			// the program and the libraries it needs, without the key-server plug-ins (the kernel only)
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			try
			{
				foreach (string file in Directory.GetFiles(".", "*.*"))
					if (file.EndsWith(".dll") && (!Path.GetFileName(file).StartsWith("RKCC_") || file.EndsWith("RKCC_Kernel.dll")) || file.EndsWith("Test_RKCC.exe"))
						File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
				Assert.Contains("ClassInfo=\"\"", RunMainWindow("", folder));		// nothing to choose: nothing chosen
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void TestKeyServer_CreatedSettings_EncodeTheRoomAndDecodeTheStringBack()
		{
			using (TestKeyServer form = new TestKeyServer(Library()))
			{
				form.Show();
				Click(form, "btnCreateFileConfig");
				// the key server and its room table, as typed in the settings grid
				ServerSettings settings = (ServerSettings)Field<PropertyGrid>(form, "m_PropGrd").SelectedObject;
				settings.ServerType = ServerCardType.svrVingCard;
				SimulationRoom room = new SimulationRoom();
				room.RoomNo = "110";
				room.EncodedString = "1100002";
				((ConfigBaseServer)settings.ServerConfig).SimulationRooms = new SimulationRoom[] { room };
				Click(form, "btnRunModule");

				// The radio buttons choose which call the Async buttons make
				Field<RadioButton>(form, "radioButton1").Checked = true;
				((InfoClientKeyBase)Field<PropertyGrid>(form, "m_PropVal").SelectedObject).Room = "110";
				Click(form, "btnAsyncEncodeString");
				WaitLog(form, "Encode Track : 1100002");

				Field<RadioButton>(form, "radioButton2").Checked = true;
				Field<TextBox>(form, "txtTrackValue").Text = "1100002";
				Click(form, "btnAsyncDecodeString");
				WaitLog(form, "Room: 110");
			}
		}

		[Fact]
		public void TestKeyServerAndEncoder_WriteCardThenReadCard_ShowsTheRoom()
		{
			using (OmronDevice device = new OmronDevice(3, ".", 5))
			using (TestKeyServerAndEncoder form = new TestKeyServerAndEncoder(Library()))
			{
				device.Start();
				form.Show();
				// what Load File Config does with the chosen RKCC_Omron.xml (its file dialog can't be clicked here)
				ErrorHolder error = new ErrorHolder();
				InterfaceServerCardCfg config = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), "RKCC_Omron.xml", ref error);
				InterfaceServerCardNET.PathFileNameConfig = "RKCC_Omron.xml";
				// The field is private; it is set by reflection as the load would set it
				form.GetType().GetField("m_InterfaceServerCardCfg", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, config);
				Field<ComboBox>(form, "cboActiveServer").Items.Add(config.KeysSettings);
				Field<ComboBox>(form, "cboActiveServer").SelectedIndex = 0;
				// PerformClick raises no click while the button cannot be selected, so it is made
				// visible first
				Field<Button>(form, "btnRunModule").Visible = true;
				Click(form, "btnRunModule");

				Field<RadioButton>(form, "rbWriteCard").Checked = true;
				((InfoEncodeKey)Field<PropertyGrid>(form, "m_PropVal").SelectedObject).Room = "110";
				Click(form, "btnWriteCard");
				WaitLog(form, "EndWriteEvent: Result = OK");
				WaitFor(() => device.AtExit != null, "No card at the exit");
				// The prompt shown while the card waits at the exit
				Assert.Equal("Please take your key card.", Field<Label>(form, "lblMessages").Text);
				string[] card = device.Take();
				Assert.Equal("1100002", card[1]);
				WaitLog(form, "CardIsOutEvent : Result = OK");

				device.Insert(card[0], card[1], card[2]);		// the customer brings the card back
				DateTime settle = DateTime.Now.AddSeconds(1);	// the encoder reports the eject before it is free again
				WaitFor(() => DateTime.Now > settle, "");
				Field<RadioButton>(form, "rbReadCard").Checked = true;
				// With auto-eject off, the card stays in the encoder after the read
				Field<CheckBox>(form, "chkAutoEject").Checked = false;
				Click(form, "btnReadCard");
				WaitLog(form, "Room = 110");
			}
		}
	}
}
