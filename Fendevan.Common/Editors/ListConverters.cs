using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Fendevan.Common.Editors
{
	/// <summary>
	/// Drop-down of the classes of an assembly deriving from the [BaseName] class;
	/// the assembly is the value of the property named by [BackScanTarget].
	/// </summary>
	public class ClassOnModuleBaseConverter : StringConverter
	{
		/// <summary>
		/// Classes ("Namespace.Name") of the assembly libName whose base type is pBaseName.
		/// Throws if the assembly can't be loaded or its types read.
		/// </summary>
		public static string[] ScanObjectsLib(string libName, string pBaseName)
		{
			// Keyed by the class name, so a name met twice (nested types report only their own
			// Name) is listed once.
			Hashtable tTableNameImple = new Hashtable();
			Type[] tTypeArray = ListConverterTools.LoadLib(libName).GetTypes();
			foreach (Type tType in tTypeArray)
			{
				// Interfaces and System.Object have no base type to compare, and only classes are
				// listed.
				if (!tType.IsClass || tType.BaseType == null)
					continue;
				// Only the direct base counts, compared through Type.ToString(), which gives the
				// namespace-qualified name. A class two levels below pBaseName is not listed.
				if (tType.BaseType.ToString() == pBaseName)
				{
					// A type outside any namespace gives ".Name" here.
					string pClassInfo = tType.Namespace + "." + tType.Name;
					tTableNameImple[pClassInfo] = pClassInfo;
				}
			}
			string[] sItemInfo = new string[tTableNameImple.Count];
			tTableNameImple.Values.CopyTo(sItemInfo, 0);
			// Sorted so the list order does not depend on the order GetTypes returns.
			Array.Sort(sItemInfo);
			return sItemInfo;
		}

		/// <summary>
		/// true makes the property grid show a drop-down. Exclusivity is not overridden, so typed
		/// text is still accepted.
		/// </summary>
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			string[] classes = new string[0];
			try
			{
				// A missing attribute, a load error or a bad type list is caught below, logged,
				// and gives an empty list instead of failing the grid.
				BackScanTargetAttribute target = (BackScanTargetAttribute)context.PropertyDescriptor.Attributes[typeof(BackScanTargetAttribute)];
				BaseNameAttribute baseName = (BaseNameAttribute)context.PropertyDescriptor.Attributes[typeof(BaseNameAttribute)];
				string libName = target.GetTargetValue(context.Instance) as string;
				// An unset or empty library name means no scan and an empty list.
				if (libName != null && libName.Length != 0)
					classes = ScanObjectsLib(libName, baseName.Name);
			}
			catch (Exception e)
			{
				new ErrorHolder().FillWithException(e);
			}
			return new StandardValuesCollection(classes);
		}
	}

	/// <summary>
	/// Drop-down of the property paths ("base.X.Y") of the class named by [BackScanTarget],
	/// searched in the [LibrariesTarget] assemblies
	/// </summary>
	public class ObjectPropsDesriptor : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			StringCollection paths = new StringCollection();
			try
			{
				BackScanTargetAttribute target = (BackScanTargetAttribute)context.PropertyDescriptor.Attributes[typeof(BackScanTargetAttribute)];
				string className = target.GetTargetValue(context.Instance) as string;
				foreach (Assembly lib in ListConverterTools.LoadLibs(context))
				{
					// An empty class name matches no assembly and gives an empty list.
					Type type = (className == null || className.Length == 0) ? null : lib.GetType(className);
					if (type == null)
						continue;
					// The class needs a public parameterless constructor. On failure the exception
					// is logged and whatever paths were collected are returned.
					UtilsFunctions.ParseObjectProperties(Activator.CreateInstance(type), "base", ref paths);
					// The first assembly that knows the class wins; later ones are not searched.
					break;
				}
			}
			catch (Exception e)
			{
				new ErrorHolder().FillWithException(e);
			}
			string[] values = new string[paths.Count];
			paths.CopyTo(values, 0);
			return new StandardValuesCollection(values);
		}
	}

	/// <summary>
	/// Drop-down of the classes (with a public default constructor) of the [LibrariesTarget] assemblies
	/// </summary>
	public class ObjectBindDesriptor : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ArrayList classes = new ArrayList();
			foreach (Assembly lib in ListConverterTools.LoadLibs(context))
			{
				// Caught per assembly, so one assembly whose types cannot be read does not hide
				// the others.
				try
				{
					foreach (Type type in lib.GetExportedTypes())
						if (type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
							classes.Add(type.FullName);
				}
				catch (Exception e)
				{
					new ErrorHolder().FillWithException(e);
				}
			}
			classes.Sort();
			return new StandardValuesCollection(classes);
		}
	}

	/// <summary>
	/// Drop-down of the field type names known by UtilsFunctions
	/// </summary>
	public class FieldTypeDesriptor : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Only listed names may be entered.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Copied before sorting, so UtilsFunctions.TypeNames keeps its own order.
			ArrayList names = new ArrayList(UtilsFunctions.TypeNames);
			names.Sort();
			return new StandardValuesCollection(names);
		}
	}

	/// <summary>
	/// Drop-down of the registry hive names accepted by WrapRegistry.OpenKey
	/// </summary>
	public class RegistryHiveDesriptor : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		/// <summary>
		/// Only listed hive names may be entered.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			// Shown in the order WrapRegistry.HiveNames holds them, unsorted.
			return new StandardValuesCollection(WrapRegistry.HiveNames);
		}
	}

	/// <summary>
	/// Loading of the assemblies the converters scan
	/// </summary>
	internal abstract class ListConverterTools
	{
		/// <summary>
		/// Load an assembly by file name, from the application folder when it is there
		/// </summary>
		internal static Assembly LoadLib(string libName)
		{
			// Path.Combine returns libName itself when it is rooted, so a full path is used as
			// given.
			string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, libName);
			// A name not found in the application folder is resolved by LoadFrom against the
			// current directory.
			return Assembly.LoadFrom(File.Exists(local) ? local : libName);
		}

		/// <summary>
		/// The [LibrariesTarget] assemblies of the property that can be loaded
		/// </summary>
		internal static ArrayList LoadLibs(ITypeDescriptorContext context)
		{
			ArrayList libs = new ArrayList();
			// No context, descriptor or attribute gives an empty list.
			LibrariesTargetAttribute target = (context == null || context.PropertyDescriptor == null) ? null :
				(LibrariesTargetAttribute)context.PropertyDescriptor.Attributes[typeof(LibrariesTargetAttribute)];
			if (target == null)
				return libs;
			foreach (string libName in target.Libraries)
			{
				// A library that fails to load is left out; the rest are still returned.
				try
				{
					libs.Add(LoadLib(libName));
				}
				catch
				{
				}
			}
			return libs;
		}
	}
}
