using System;

namespace Fendevan.Common.Editors
{
	/// <summary>
	/// Full name of the base class whose derived classes a property may name
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class BaseNameAttribute : Attribute
	{
		private readonly string m_Name;

		public BaseNameAttribute(string pName)
		{
			m_Name = pName;
		}

		public string Name
		{
			get { return m_Name; }
		}
	}

	/// <summary>
	/// Path from the edited instance to the property that a converter reads:
	/// each step but the last names a property to follow ("" stays on the same object), the last one the property to read.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class BackScanTargetAttribute : Attribute
	{
		private readonly string[] m_Path;

		/// <summary>
		/// With no arguments the path is empty and GetTargetValue returns the instance itself.
		/// </summary>
		public BackScanTargetAttribute(params string[] pPath)
		{
			m_Path = pPath;
		}

		public string[] Path
		{
			get { return m_Path; }
		}

		/// <summary>
		/// Value of the target property, starting from the given instance; null if the path breaks
		/// </summary>
		public object GetTargetValue(object pInstance)
		{
			object obj = pInstance;
			// Stops as soon as a step yields null, and the result is then null.
			for (int i = 0; i < m_Path.Length && obj != null; i++)
			{
				// A null or empty step leaves obj unchanged.
				if (m_Path[i] == null || m_Path[i].Length == 0)
					continue;
				// TypeDescriptor is used rather than plain reflection, so properties supplied by
				// custom type descriptors are found too.
				System.ComponentModel.PropertyDescriptor prop = System.ComponentModel.TypeDescriptor.GetProperties(obj)[m_Path[i]];
				obj = (prop == null) ? null : prop.GetValue(obj);
			}
			return obj;
		}
	}

	/// <summary>
	/// Assemblies (file names) in which a converter searches for types
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class LibrariesTargetAttribute : Attribute
	{
		private readonly string[] m_Libraries;

		public LibrariesTargetAttribute(params string[] pLibraries)
		{
			m_Libraries = pLibraries;
		}

		public string[] Libraries
		{
			get { return m_Libraries; }
		}
	}
}
