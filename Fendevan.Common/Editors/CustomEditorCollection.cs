using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Fendevan.Common.Editors
{
	/// <summary>
	/// Modal property grid editor of an array property, through EditorCollectionService.
	/// The property names its item type with [TypeCollection], and may add [UniqueKey] and [SetParent].
	/// </summary>
	public class CustomEditorCollection : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || context.PropertyDescriptor == null || provider == null)
				return value;
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			AttributeCollection attrs = context.PropertyDescriptor.Attributes;
			TypeCollectionAttribute typeInfo = (TypeCollectionAttribute)attrs[typeof(TypeCollectionAttribute)];
			if (edSvc == null || typeInfo == null)
				return value;
			// The form reads the parent from this attribute, so it has to be set before ShowEditor
			// builds the form.
			typeInfo.ParentObject = context.Instance;
			return ShowEditor(edSvc, value, typeInfo, (UniqueKeyAttribute)attrs[typeof(UniqueKeyAttribute)], (SetParentAttribute)attrs[typeof(SetParentAttribute)]);
		}

		/// <summary>
		/// Show the collection form and return its result, or the old value when cancelled
		/// </summary>
		internal static object ShowEditor(IWindowsFormsEditorService edSvc, object value, TypeCollectionAttribute typeInfo, UniqueKeyAttribute uniqueKey, SetParentAttribute setParent)
		{
			// FinalResult is read inside the using block, before the form is disposed.
			using (EditorCollectionService form = new EditorCollectionService(value, typeInfo, uniqueKey, setParent))
			{
				// Any result other than OK returns the array passed in. Items edited in the grid
				// were changed in place, so those changes stay even then.
				if (edSvc.ShowDialog(form) == DialogResult.OK)
					return form.FinalResult;
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}

	/// <summary>
	/// Drop-down editor of the dictionary codes of the resource page named by [Location(dll, page)]
	/// </summary>
	public class CodeDictionaryEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (context == null || context.PropertyDescriptor == null || provider == null)
				return value;
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			LocationAttribute location = (LocationAttribute)context.PropertyDescriptor.Attributes[typeof(LocationAttribute)];
			if (edSvc == null || location == null)
				return value;
			string[] codes = TranslatorResource.GetAllInternalKeys(location.DLLResource, location.Location);
			// The codes array is sorted in place, so the list shows the codes in ordinal order.
			Array.Sort(codes);
			using (ListBox list = new ListBox())
			{
				list.Items.AddRange(codes);
				// A value that is not one of the codes leaves nothing selected.
				list.SelectedItem = value;
				// DropDownControl blocks until the drop-down closes, so one click both picks a
				// code and ends the edit.
				list.Click += delegate { edSvc.CloseDropDown(); };
				edSvc.DropDownControl(list);
				// Closing the drop-down without a selection keeps the old value.
				return list.SelectedItem != null ? list.SelectedItem : value;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}
	}

	/// <summary>
	/// Holder of a simple value (string, int, double) edited in EditorCollectionService
	/// </summary>
	public class StringEx
	{
		private string m_Value;

		public StringEx() : this("")
		{
		}

		public StringEx(string pValue)
		{
			m_Value = pValue;
		}

		public string Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}

		public override string ToString()
		{
			return m_Value;
		}
	}
}
