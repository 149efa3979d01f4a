using System;
using System.Data;
using System.IO;
using Fendevan.Allegro;
using Fendevan.Common;
using Fendevan.Common.EventTicket;
using Xunit;

namespace Fendevan.Tests
{
	/// <summary>
	/// Fendevan.Common (part 001)
	/// </summary>
	public class CommonTests
	{
		private static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "fendevan_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Saves obj as XML in dir under its type's name and loads it back as that type. A failed
		/// save fails the test with the error holder's text. Two objects of one type in one folder
		/// would share one file.
		/// </summary>
		private static object RoundTrip(object obj, string dir)
		{
			ErrorHolder err = new ErrorHolder();
			string file = Path.Combine(dir, obj.GetType().Name + ".xml");
			Assert.True(SerializableObject.SerializeObjectXML(obj, file, true, ref err), err.ToString());
			object back = SerializableObject.LoadObjectXML(obj.GetType(), file, ref err);
			Assert.NotNull(back);
			return back;
		}

		[Fact]
		public void SettingsRoundTripThroughXml()
		{
			string dir = NewFolder();
			CaptureMode capture = new CaptureMode();
			capture.StorageMode = enStorageMode.HTML_PLUS_INDIVIDUAL_FILES;
			Assert.Equal(enStorageMode.HTML_PLUS_INDIVIDUAL_FILES, ((CaptureMode)RoundTrip(capture, dir)).StorageMode);

			KeyboardInfo keyboards = new KeyboardInfo();
			keyboards.KeyboardsDetails = new KeybDetail[] { new KeybDetail() };
			keyboards.KeyboardsDetails[0].Prefix = "fr";
			KeyboardInfo keybBack = (KeyboardInfo)RoundTrip(keyboards, dir);
			Assert.Equal("fr", keybBack.KeyboardsDetails[0].Prefix);
			// Keys is never set before saving, so this "Q" is the default that KeybDetail or the
			// load fills in.
			Assert.Equal("Q", keybBack.KeyboardsDetails[0].Keys[0].PrimaryKey);

			EventTicket ticket = new EventTicket();
			ticket.Body.KioskTransaction.RoomNumber = "101";
			ticket.Body.KioskTransaction.Print.Error_Message = "paper out";
			EventTicket ticketBack = (EventTicket)RoundTrip(ticket, dir);
			Assert.Equal("101", ticketBack.Body.KioskTransaction.RoomNumber);
			Assert.Equal("paper out", ticketBack.Body.KioskTransaction.Print.Error_Message);

			// element text of the root element after its namespace declarations
			Guest guest = new Guest();
			// The name differs from the field's default "Smith", so the assertion proves the saved
			// value was read back.
			guest.Name = "Jones";
			Assert.Equal("Jones", ((Guest)RoundTrip(guest, dir)).Name);
		}

		[Fact]
		public void SettingsFileFreedAfterBadLoadAndReadWhileOpenElsewhere()
		{
			string file = Path.Combine(NewFolder(), "Guest.xml");
			// The closing tag is missing, so this load must give null rather than throw.
			File.WriteAllText(file, "<Guest><Name>Jones</Name>");
			ErrorHolder err = new ErrorHolder();
			// The failed load has to release the file, or the rewrite below fails because the file
			// is still in use.
			Assert.Null(SerializableObject.LoadObjectXML(typeof(Guest), file, ref err));
			// the file can be corrected after a failed load
			File.WriteAllText(file, "<Guest><Name>Jones</Name></Guest>");
			// and loaded while another reader has it open
			using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.Equal("Jones", ((Guest)SerializableObject.LoadObjectXML(typeof(Guest), file, ref err)).Name);
		}

		[Fact]
		public void TraceFileWrittenByASTracesAndErrorHolder()
		{
			// The file name is built below as dir + prefix + date + ".LOG", so dir keeps its
			// trailing separator.
			string dir = NewFolder() + Path.DirectorySeparatorChar;
			ASTraces trace = new ASTraces();
			trace.Path = dir;
			trace.Prefixe = "UNIT";
			// The trace is registered under its prefix so that ErrorHolder("UNIT") writes into the
			// same file. It is unregistered in finally so later tests do not write into this
			// folder.
			ErrorHolder.RegisterTrace(trace);
			try
			{
				trace.Write("Job", "card written");
				new ErrorHolder("UNIT").FillWithError("encoder missing");
			}
			finally
			{
				ErrorHolder.UnRegisterTrace("UNIT");
			}
			// The expected name is the prefix, then the current date as yyyyMMdd, then ".LOG".
			string text = File.ReadAllText(dir + "UNIT" + DateTime.Now.ToString("yyyyMMdd") + ".LOG");
			Assert.Contains("card written", text);
			// ERROR is the marker expected on the line written by FillWithError, unlike the plain
			// Write above.
			Assert.Contains("ERROR", text);
			Assert.Contains("encoder missing", text);
		}

		[Fact]
		public void TranslationFromResourceAssembly()
		{
			// without ClientScenarioRes.dll the default resource assembly answers
			Assert.Equal("Please wait...", TranslatorResource.Translate("FendevanResources.dll", "FendevanResources.Resource_EncoderOmron", "WAIT", "en"));
			// No language is passed here, so this expects the current language to be English.
			Assert.Equal("Writing the card, please wait...", TranslatorResource.TranslateCurrentLang("FendevanResources.dll", "FendevanResources.Resource_EncoderOmron", "WAIT_WRITING"));
			Assert.Contains("UNABLE_TO_READ", TranslatorResource.GetAllInternalKeys("FendevanResources.dll", "FendevanResources.Resource_EncoderOmron"));
		}

		[Fact]
		public void CardNumberProtectionRoundTrip()
		{
			string number = "4111111111111234";
			// Crypted mode must round-trip through a SecurityEncript built from the same string.
			string crypted = Utils.HandleCCNumber(new SecurityEncript("20240115"), eCCLogType.Crypted, number);
			Assert.NotEqual(number, crypted);
			Assert.Equal(number, new SecurityEncript("20240115").DecryptString(crypted));
			// Partial mode needs no key. The 16 digits give 12 X followed by the last 4.
			Assert.Equal("XXXXXXXXXXXX1234", Utils.HandleCCNumber(new SecurityEncript(), eCCLogType.Partial, number));
		}

		[Fact]
		public void CardTrackDecryptedWhateverItsLengthAndNullWhenUnreadable()
		{
			SecurityEncript cipher = new SecurityEncript("20240115");
			string track = "%B4111111111111234^SMITH/JOHN MR^27121010000000000000000?";
			// The track is longer than a card number and holds ^, / and spaces, so the cipher must
			// not depend on the input's length or characters.
			string crypted = cipher.EncryptString(track);
			Assert.Equal(track, cipher.DecryptString(crypted));
			// A cipher built from a string that differs in one character must give null, not a
			// wrong text or an exception.
			Assert.Null(new SecurityEncript("20240116").DecryptString(crypted));
			// Text that was never encrypted also gives null.
			Assert.Null(cipher.DecryptString("4111-1111-1111-1234"));
		}

		[Fact]
		public void RegistryBoundValueWrittenAndReadBack()
		{
			RegKeyField field = new RegKeyField();
			field.RootName = "HKEY_CURRENT_USER";
			field.KeyName = @"Software\Fendevan\Tests";
			field.ValueName = "KioskName";
			// Each run writes a unique value, so a value left by an earlier run cannot pass the
			// read-back.
			string name = "KIOSK" + Guid.NewGuid().ToString("N");
			Assert.True(RegInfosBase.SetValueToRegs(field, name));
			Assert.Equal(name, RegInfosBase.GetValueFromRegs(field));
		}

		public class Guest
		{
			/// <summary>
			/// The tests rely on these defaults: "Smith" fills the Name rows, and the null Company
			/// checks the declared type.
			/// </summary>
			private string m_Name = "Smith";
			private string m_Company = null;
			public string Name { get { return m_Name; } set { m_Name = value; } }
			public string Company { get { return m_Company; } set { m_Company = value; } }
		}

		private static RegCardBind Bind(string fieldName, string path)
		{
			RegCardBind bind = new RegCardBind();
			bind.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
			bind.FieldName = fieldName;
			((PropHierarchyField)bind.Item).PropHierarchy = path;
			return bind;
		}

		[Fact]
		public void RegistrationCardTableFilledFromObject()
		{
			RegCardConfigTable config = new RegCardConfigTable();
			config.FieldsList = new RegCardBind[] { Bind("Name", "base.Name"), Bind("Company", "base.Company") };
			// new Guest() keeps its defaults: Name "Smith" and Company null.
			DataTable table = UtilsFunctions.CreateFillDataTableRegCard(config, new Guest());
			Assert.Equal(2, table.Rows.Count);
			// Rows are picked by field name, so the test does not depend on row order.
			DataRow name = table.Select("fldFieldName = 'Name'")[0];
			Assert.Equal("Smith", name["fldValues"]);
			// a null value keeps the declared field type
			Assert.Equal(typeof(string), table.Select("fldFieldName = 'Company'")[0]["fldType"]);
		}

		[Fact]
		public void RegistrationCardTableWithoutArrayLevelGetsOneRow()
		{
			DynamicTable info = new DynamicTable();
			DynamicField field = new DynamicField(info);
			field.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
			field.FieldName = "fldValues";
			((PropHierarchyField)field.Item).PropHierarchy = "base.Name";
			info.FieldsList = new DynamicField[] { field };
			DataTable table = UtilsFunctions.CreateDataTable(info);
			UtilsFunctions.FillRegCardTableWithData(info, ref table, new Guest());
			// A path with no array level yields exactly one row for one object.
			Assert.Equal(1, table.Rows.Count);
			Assert.Equal("Smith", table.Rows[0]["fldValues"]);
		}

		#region Collection editor of the property grids

		// the editor as CustomEditorCollection opens it for an array property with [TypeCollection(type)]
		private static Fendevan.Common.Editors.EditorCollectionService Edit(Array value, Type type)
		{
			return new Fendevan.Common.Editors.EditorCollectionService(value, new Fendevan.Common.Editors.TypeCollectionAttribute(type), null, null);
		}

		// the grid item of the Value of a string, int or double item
		private class ItemValue : System.Windows.Forms.GridItem
		{
			private object m_Value;
			public ItemValue(object value) { m_Value = value; }
			public override System.Windows.Forms.GridItemCollection GridItems { get { return null; } }
			public override System.Windows.Forms.GridItemType GridItemType { get { return System.Windows.Forms.GridItemType.Property; } }
			public override string Label { get { return "Value"; } }
			public override System.Windows.Forms.GridItem Parent { get { return null; } }
			public override System.ComponentModel.PropertyDescriptor PropertyDescriptor
			{
				// The descriptor is StringEx.Value, the property the editor's handler is told has
				// changed.
				get { return System.ComponentModel.TypeDescriptor.GetProperties(typeof(Fendevan.Common.Editors.StringEx))["Value"]; }
			}
			public override object Value { get { return m_Value; } }
			public override bool Select() { return false; }
		}

		// the user types a value for the item shown in the editor's grid: the grid sets it, then tells the editor
		private static void TypeValue(Fendevan.Common.Editors.EditorCollectionService editor, string value)
		{
			// Find searches child controls recursively. If no control has that name, the array is
			// empty and [0] throws, failing the test.
			System.Windows.Forms.PropertyGrid grid = (System.Windows.Forms.PropertyGrid)editor.Controls.Find("propgrdModify", true)[0];
			Fendevan.Common.Editors.StringEx item = (Fendevan.Common.Editors.StringEx)grid.SelectedObject;
			string old = item.Value;
			// The value is set on the item first, as the grid does, and only then is the handler
			// called with the old value.
			item.Value = value;
			Call(editor, "propgrdModify_PropertyValueChanged", grid, new System.Windows.Forms.PropertyValueChangedEventArgs(new ItemValue(value), old));
		}

		private static void Call(object form, string handler, params object[] args)
		{
			// The handlers are private instance methods. GetMethod gives null for a renamed
			// handler, and Invoke then throws NullReferenceException.
			form.GetType().GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, args);
		}

		[Fact]
		public void CollectionEditor_GivesBackTheItemsInTheirOrder_NullEntriesIncluded()
		{
			string[] days = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
			Assert.Equal(days, Edit(days, typeof(string)).FinalResult);
			string[] notes = { "quiet room", null, "late arrival" };
			// The null in the middle must stay where it is and must not shift the items after it.
			Assert.Equal(notes, Edit(notes, typeof(string)).FinalResult);
		}

		[Fact]
		public void CollectionEditor_OfNumbers_AddsZero_AndTakesNoText()
		{
			Fendevan.Common.Editors.EditorCollectionService editor = Edit(new int[] { 7 }, typeof(int));
			// Add on an int collection appends the type's default value, 0.
			Call(editor, "btnAddControl_Click", null, EventArgs.Empty);
			Assert.Equal(new int[] { 7, 0 }, editor.FinalResult);
			TypeValue(editor, "eight");
			// Text that is not a number leaves the item at 0.
			Assert.Equal(new int[] { 7, 0 }, editor.FinalResult);
			TypeValue(editor, "8");
			Assert.Equal(new int[] { 7, 8 }, editor.FinalResult);
		}

		[Fact]
		public void CollectionEditor_ValueSetToNull()
		{
			Fendevan.Common.Editors.EditorCollectionService editor = Edit(new string[] { "101" }, typeof(string));
			TypeValue(editor, null);
			// A null typed into a string item gives a null entry, not an empty string.
			Assert.Equal(new string[] { null }, editor.FinalResult);
		}

		#endregion
	}
}
