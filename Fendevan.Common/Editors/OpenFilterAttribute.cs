/*
 * Immutable set of open-file dialog settings that FileNameEditorEx reads from an edited property.
 * Every constructor fills all five fields. Anything not passed defaults to the title "OpenFile",
 * an empty file name and both existence checks on, except the (filter, filterName) overload, which
 * leaves the title empty. Equals compares all five fields by value.
 */
using System;

namespace Fendevan.Common.Editors
{
	// <summary>
	/// OpenFilterAttribute is a custom attribute that says I apply to everything
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class OpenFilterAttribute : Attribute
	{
		private readonly string     m_Title;
		private readonly string     m_Filter;
		/// <summary>
		/// Fed to the dialog's FileName, so it acts as the default file name rather than as a
		/// filter.
		/// </summary>
		private readonly string     m_FilterName;
		private readonly bool       m_CheckFileExists;
		private readonly bool       m_CheckPathExists;

		public OpenFilterAttribute() 
		{ 
			// Filter strings use the dialog's description|pattern pairs.
			m_Filter        = "All files (*.*)|*.*";
			m_Title         = "OpenFile";
			m_CheckFileExists = m_CheckPathExists = true;
			m_FilterName    = "";
		}
		public OpenFilterAttribute(string pFilter, bool pCheckFileExists) 
		{ 
			m_Filter        = pFilter;
			m_Title         = "OpenFile";
			m_CheckFileExists = pCheckFileExists;
			m_CheckPathExists = true;
			m_FilterName    = "";
		}
		public OpenFilterAttribute(string pFilter) 
		{ 
			m_Filter        = pFilter;
			m_Title         = "OpenFile";
			m_CheckFileExists = m_CheckPathExists = true;
			m_FilterName    = "";
		}
		public OpenFilterAttribute(string pFilter, string pFilterName) 
		{ 
			m_Filter        = pFilter;
			m_Title         = "";
			m_FilterName    = pFilterName;
			m_CheckFileExists = m_CheckPathExists = true;
		}
		/// <summary>
		/// This overload and the five-argument one take three strings in different orders
		/// (filterName before title here, after it there), and a swapped call still compiles.
		/// </summary>
		public OpenFilterAttribute(string pFilter, string pFilterName, string pTitle) 
		{ 
			m_Filter        = pFilter;
			m_Title         = pTitle;
			m_FilterName    = pFilterName;
			m_CheckFileExists = m_CheckPathExists = true;
		}
		public OpenFilterAttribute(string pFilter, bool pCheckFileExists, bool pCheckPathExists) 
		{ 
			m_Filter        = pFilter;
			m_Title         = "OpenFile";
			m_CheckFileExists = pCheckFileExists;
			m_CheckPathExists = pCheckPathExists;
			m_FilterName    = "";
		}
		public OpenFilterAttribute(string pFilter, string pTitle, string pFilterName, bool pCheckFileExists, bool pCheckPathExists) 
		{ 
			m_Filter        = pFilter;
			m_Title         = pTitle;
			m_CheckFileExists = pCheckFileExists;
			m_CheckPathExists = pCheckPathExists;
			m_FilterName    = pFilterName;
		}

		

		/// <summary>
		/// Overrided method
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals( object obj )
		{
			// The same instance is equal without comparing fields.
			if ( obj == this )
				return true;
            
			// The as-cast yields null for null or for another type, so those are unequal.
			OpenFilterAttribute other = obj as OpenFilterAttribute;

			if ( other == null )
				return false;

			// String == compares contents, so two separately built attributes with the same
			// settings are equal.
			return ( m_Filter == other.m_Filter ) &&
				( m_Title == other.m_Title ) &&
				( m_FilterName == other.m_FilterName ) &&
				( m_CheckFileExists == other.m_CheckFileExists ) &&
				( m_CheckPathExists == other.m_CheckPathExists );
		}
        
		/// <summary>
		/// Overrided method
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Filter
		/// </summary>
		public string Filter
		{
			get{ return m_Filter;}
		}
		/// <summary>
		/// Title
		/// </summary>
		public string Title
		{
			get{ return m_Title;}
		}
		/// <summary>
		/// DefaultFilename
		/// </summary>
		public string FilterName
		{
			get{ return m_FilterName;}
		}
		/// <summary>
		/// CheckFileExists
		/// </summary>
		public bool CheckFileExists
		{
			get{ return m_CheckFileExists;}
		}
		/// <summary>
		/// CheckPathExists
		/// </summary>
		public bool CheckPathExists
		{
			get{ return m_CheckPathExists;}
		}
	}
}
