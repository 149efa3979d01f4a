/*
 * Property-grid editor that lets the user pick a file path in a modal open-file dialog and returns
 * it as the property's new value. The dialog is built on the first edit and set up from the
 * OpenFilterAttribute on the edited property, or from that attribute's defaults. It then goes to
 * an overridable hook, and later edits reuse it. A non-empty current string preselects the file,
 * and only OK changes the value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Security.Permissions;

namespace Fendevan.Common.Editors
{
	// <summary>
	// File Name Editor
	// </summary>
	//based on the class FileNameEditor
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	public class FileNameEditorEx : UITypeEditor
	{
		// <summary>
		// Dialog for OpenFileDialog
		// </summary>
		private OpenFileDialog m_openFileDialog;

		public FileNameEditorEx()
		{
			m_openFileDialog = null;
		}
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// With no provider or no editor service the dialog is never shown and the value comes
			// back unchanged.
			if (provider != null)
			{
				IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (edSvc == null)
					return value;

				if (m_openFileDialog == null)
				{
					m_openFileDialog = new OpenFileDialog();

					// The attribute is read only here, on the first edit, so a later edit of a
					// property with other settings keeps the first configuration; the indexer
					// yields null when the property has none.
					OpenFilterAttribute pAttribut = (OpenFilterAttribute)context.PropertyDescriptor.Attributes[typeof(OpenFilterAttribute)];
					InitializeDialog(pAttribut);
					// The hook runs after the attribute settings are applied, so an override can
					// replace them.
					InitializeDialog(m_openFileDialog);
				}

				if (value is string)
				{
					string filename = (string)value;
					if (filename != null && filename.Length > 0)
					{
						m_openFileDialog.FileName = filename;
					}
				}

				if (m_openFileDialog.ShowDialog() == DialogResult.OK)
				{
					value = m_openFileDialog.FileName;
				}
			}
			
			return value;
		}

		/// <summary>
		//  Specify that the box should be modal
		// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		// <summary>
		   /// Specify the setting of Dialog
		// </summary>
		// <param name="pAttrib"></param>
		   private void InitializeDialog( OpenFilterAttribute pAttrib)
		{
			if (pAttrib == null)
				pAttrib = new OpenFilterAttribute();
			
			m_openFileDialog.CheckFileExists = pAttrib.CheckFileExists;
			m_openFileDialog.CheckPathExists = pAttrib.CheckPathExists;
			m_openFileDialog.Filter          = pAttrib.Filter;
			m_openFileDialog.FileName        = pAttrib.FilterName;	
			m_openFileDialog.Title           = pAttrib.Title;
		}

		// <summary>
		// Override for Convert UI<->Debuger
		// </summary>
		// <param name="openFileDialog"></param>
		protected virtual void InitializeDialog(OpenFileDialog openFileDialog)
		{
			
		}
	}
}
