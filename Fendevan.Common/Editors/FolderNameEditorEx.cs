/*
 * Supplies a modal design-time editor that lets a user pick a folder for a string property, and an
 * attribute that configures the folder dialog. EditValue gets the Windows Forms editor service
 * from the provider and, on first use, builds one FolderBrowserDialog. It applies the
 * OpenFolderAttribute found on the edited property, falling back to default settings when none is
 * given. Later edits reuse that dialog, so the attribute is read once per editor instance. The
 * chosen path replaces the value only when the user confirms with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Fendevan.Common.Editors
{
	/// <summary>
	/// Summary description for FolderNameEditorEx.
	/// </summary>

	[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode=true)]
	public class FolderNameEditorEx : UITypeEditor
	{
		/// <summary>
		/// Created on the first edit and kept afterwards, so later edits reuse the same dialog and
		/// its settings.
		/// </summary>
		private FolderBrowserDialog m_folderBrowserDialog = null;

		public FolderNameEditorEx()
		{
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value) 
		{
			if (provider != null) 
			{
				IWindowsFormsEditorService wfes = (IWindowsFormsEditorService) provider.GetService(typeof(IWindowsFormsEditorService));
				if(wfes == null)
				{
					return value;
				}
				if(m_folderBrowserDialog == null)
				{
					m_folderBrowserDialog = new FolderBrowserDialog();
					OpenFolderAttribute attrib = (OpenFolderAttribute)context.PropertyDescriptor.Attributes[typeof(OpenFolderAttribute)];
					this.InitializeDialog(attrib);
					InitializeDialog(m_folderBrowserDialog);
				}

				// A non-string value leaves the dialog's previous path in place, so the dialog
				// opens where the last edit ended.
				if (value is string) 
				{
					m_folderBrowserDialog.SelectedPath = (string) value;
				}
				if (m_folderBrowserDialog.ShowDialog() == DialogResult.OK) 
				{
					value = m_folderBrowserDialog.SelectedPath;
				}
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) 
		{
			return UITypeEditorEditStyle.Modal;
		}

		private void InitializeDialog(OpenFolderAttribute pAttrib) {
			if (pAttrib == null) {
				pAttrib = new OpenFolderAttribute();
			}
			this.m_folderBrowserDialog.ShowNewFolderButton = pAttrib.ShowNewFolderButton;	
			this.m_folderBrowserDialog.Description = pAttrib.Description;
		}

		/// <summary>
		/// Hook for subclasses to adjust the dialog after the attribute settings are applied; it
		/// runs once, when the dialog is created.
		/// </summary>
		protected virtual void InitializeDialog(FolderBrowserDialog folderBrowserDialog) {
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class OpenFolderAttribute : Attribute {
		private readonly string m_Description;
		private readonly bool m_ShowNewFolderButton;

		/// <summary>
		/// Default settings used when no text is given: the default title and a visible new-folder
		/// button.
		/// </summary>
		public OpenFolderAttribute() {
			this.m_Description = "Browse for Folder";
			this.m_ShowNewFolderButton = true;
		}
		public OpenFolderAttribute(string pDescription) {
			this.m_Description = pDescription;
			this.m_ShowNewFolderButton = true;
		}
		public OpenFolderAttribute(string pDescription, bool pShowNewFolderButton) {
			this.m_Description = pDescription;
			this.m_ShowNewFolderButton = pShowNewFolderButton;
		}
		public override bool Equals(object obj) {
			if (obj == this) 
			{
				return true;
			}

			OpenFolderAttribute attr = obj as OpenFolderAttribute;

			if (attr == null)
			{
				return false;
			}

			return (this.m_Description == attr.m_Description) && (this.m_ShowNewFolderButton == attr.m_ShowNewFolderButton);
		}
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		public string Description {
			get {
				return m_Description;
			}
		}
		public bool ShowNewFolderButton {
			get {
				return m_ShowNewFolderButton;
			}
		}
	}
}
