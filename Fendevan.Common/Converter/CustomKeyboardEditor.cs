using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Fendevan.Common.Editors;

namespace Fendevan.Common.Converter
{
	/// <summary>
	/// Modal editor of the keys of a keyboard, through EditorCollectionService
	/// </summary>
	public class CustomKeyboardEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider == null)
				return value;
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc == null)
				return value;
			// No attributes are read here, so the item type is always Key and the editor runs with
			// no unique key and no parent assignment.
			return CustomEditorCollection.ShowEditor(edSvc, value, new TypeCollectionAttribute(typeof(Key)), null, null);
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
