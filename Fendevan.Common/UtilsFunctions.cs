using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;

namespace Fendevan.Common
{
	public abstract class UtilsFunctions
	{
		//NB: for internal use only
		private static Hashtable m_Types = null;
		static UtilsFunctions() 
		{
			// Keys are the names Type.ToString() produces, which is how field specifications store
			// FieldType (see VerifyTableRegCard). A name not listed here makes GetTypeFiled return
			// null.
			m_Types = new Hashtable();
			m_Types.Add("System.Type", typeof(System.Type));
			m_Types.Add("System.String", typeof(System.String));
			m_Types.Add("System.DateTime", typeof(System.DateTime));
			m_Types.Add("System.Int32", typeof(int));
			m_Types.Add("System.UInt32", typeof(uint));
			m_Types.Add("System.Int16", typeof(short));
			m_Types.Add("System.UInt16", typeof(ushort));
			m_Types.Add("System.Int64", typeof(long));
			m_Types.Add("System.UInt64", typeof(ulong));
			m_Types.Add("System.Double", typeof(double));
			m_Types.Add("System.Single", typeof(float));
			m_Types.Add("System.Decimal", typeof(decimal));
			m_Types.Add("System.Char", typeof(char));
			m_Types.Add("System.Byte", typeof(byte));
			m_Types.Add("System.Boolean", typeof(bool));
			m_Types.Add("System.Drawing.Image", typeof(System.Drawing.Image));
			m_Types.Add("System.Object", typeof(object));		
		}

		/// <summary>
		/// Returns the default value given a type
		/// NB: for internal use only
		/// </summary>
		/// <param name="newObjType"></param>
		/// <returns></returns>
		private static object GetDefaultValue(Type newObjType)
		{
			object retObj =null;

			// ChangeType turns "0" into a boxed zero of the exact type, e.g. (byte)0, so it fits a
			// typed DataColumn. Types not handled below, such as DateTime, Image or object, get
			// null.
			if((newObjType == typeof(uint)) || (newObjType == typeof(int)) || (newObjType == typeof(double))
				|| (newObjType == typeof(ushort)) || (newObjType == typeof(short)) || (newObjType == typeof(long)) || (newObjType == typeof(float))  || (newObjType == typeof(decimal)) || (newObjType == typeof(ulong)) || (newObjType == typeof(byte)))
			{
				retObj = Convert.ChangeType(@"0", newObjType);
			}
			else if(newObjType == typeof(bool))
			{
				retObj = false;
			}
			else if(newObjType == typeof(char))
			{
				retObj = ' ';
			}
			else if(newObjType == typeof(string))
			{
				retObj = @"";
			}
			else if(newObjType == typeof(Type))
			{
				retObj = typeof(object);
			}

			return retObj;
		}
		
		/// <summary>
		/// Adds a column to a datatable given a name and a type
		/// NB: for internal use only (the function is private)
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		private static void AddColumn(ref DataTable data,string name,string pCaption,Type type)
		{
			AddColumn(ref data, name, pCaption, type, false);
		}

		/// <summary>
		/// Adds a column to a datatable given a name and a type
		/// NB: for internal use only
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		private static void AddColumn(ref DataTable data,string name,string pCaption,Type type, bool ro)
		{
			DataColumn c = new DataColumn(name,type);
			c.Caption = pCaption;
			c.ReadOnly = ro;
			data.Columns.Add(c);
		}

		/// <summary>
		/// Adds a column to a datatable given a name and a type
		/// NB: for internal use only
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		private static void AddColumn(ref DataTable data,string name,Type type)
		{
			AddColumn(ref data, name, type, false);
		}

		/// <summary>
		/// Adds a column to a datatable given a name and a type
		/// NB: for internal use only
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		/// <param name="type"></param>
		private static void AddColumn(ref DataTable data, string name, Type type, bool ro)
		{
			DataColumn c = new DataColumn(name,type);
			// Without an explicit caption the column name is used.
			c.Caption = name;
			c.ReadOnly = ro;
			data.Columns.Add(c);
		}
		
		/// <summary>
		/// Gets the type from a string representation
		/// </summary>
		/// <param name="typStr"></param>
		/// <returns></returns>
		public static Type GetTypeFiled(string typStr)
		{
			return (Type)m_Types[typStr];
		}

		/// <summary>
		/// The type names known by GetTypeFiled
		/// </summary>
		internal static ICollection TypeNames
		{
			get { return m_Types.Keys; }
		}

		/// <summary>
		/// The property name is separated from its path
		/// NB: for internal use only
		/// </summary>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		private static string GetNextPropName(ref string NameProp)
		{
			// Splits one segment off the front: "Content[].Captions" returns "Content[]" and
			// leaves "Captions"; the last segment leaves an empty string, which ends the path
			// loops.
			int idx = NameProp.IndexOf('.');
			if(idx == -1) 
			{
				string retStr = NameProp;
				NameProp = "";
				return retStr;
			}
			else
			{
				string retStr = NameProp.Substring(0, idx);
				NameProp = NameProp.Substring(idx + 1);
				return retStr;
			}
		}

		/// <summary>
		/// Retains the property name of a vectorial property
		/// NB: for internal use only
		/// </summary>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		private static bool VectorPropName(ref string NameProp)
		{
			// "Content[]" becomes "Content" and returns true; anything after "[]" within the
			// segment is dropped.
			int idx = NameProp.IndexOf("[]");
			if(idx == -1) return false;

			NameProp = NameProp.Substring(0, idx);
			return true;
		}

		/// <summary>
		/// Returns (in a given StringCollection) all the properties specification in an object
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="PathProps"></param>
		/// <param name="pStringsBind"></param>
		public static void ParseObjectProperties(object obj, string PathProps, ref StringCollection pStringsBind)
		{
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
			foreach(PropertyDescriptor pd in props)
			{
				object objProp = pd.GetValue(obj);
				Type objType = pd.PropertyType;
				// Skips a property whose type equals the owner's type, which stops direct
				// self-reference only.
				if(objType == obj.GetType()) continue;

				if( (objType == typeof(uint))  || (objType == typeof(int)) || (objType == typeof(bool)) || (objType == typeof(string))
					|| (objType == typeof(ushort)) || (objType == typeof(short)) || (objType == typeof(long)) || (objType == typeof(double)) || (objType == typeof(float)) || 
					(objType == typeof(decimal)) || (objType == typeof(byte)) || (objType == typeof(char)) || (objType == typeof(DateTime)) || (objType == typeof(ulong)) || (objType == typeof(System.Drawing.Image))
					|| (objType == typeof(Type)) )
				{
					// Leaf types are recorded as "path.Name" and not descended into.
					pStringsBind.Add(PathProps + @"." + pd.Name);
					continue;
				}

				// Null values are skipped, so nothing below a currently null property is listed.
				if(objProp != null)
				{
					try
					{
						// Unboxing to int succeeds for a boxed int and for an enum whose
						// underlying type is int, so such enums are also listed as leaves; any
						// other type throws and falls through.
						int testint = (int)objProp;
						pStringsBind.Add(PathProps + @"." + pd.Name);
						continue;
					}
					catch {}

					string strType = objProp.GetType().ToString();
					// The name test also matches any type name containing '[', such as generic
					// types; when the cast to Array then fails, the property is silently left out.
					if((objProp.GetType() == typeof(System.Array)) || (strType.IndexOf('[') != -1))
					{
						string str = PathProps + @"." + pd.Name + @"[]";
						try
						{
							Array arrObj = (Array)objProp;
							// Only the first element is explored, and the segment is marked "[]"
							// so GetValueProp can index it later; an empty array adds nothing.
							if(arrObj.Length > 0)
							{
								objProp = arrObj.GetValue(0);
								if(objProp != null) ParseObjectProperties(objProp, str, ref pStringsBind);
							}
						}
						catch {}
					}
					else
					{
						string str = PathProps + @"." + pd.Name;
						ParseObjectProperties(objProp, str, ref pStringsBind);
					}
				}
			}
		}

		/// <summary>
		/// Tries to convert the default value to the field type
		/// </summary>
		/// <param name="newObjType"></param>
		/// <param name="pField"></param>
		/// <returns></returns>
		public static object GetValueDefault(Type newObjType, UnboundField pField)
		{
			object retObj = null;
			// A null DefaultValue is replaced by "" on the caller's field object, so the field is
			// modified in place.
			if(pField == null) pField = new UnboundField();
			if(pField.DefaultValue == null) 
				pField.DefaultValue = @"";
			try
			{
				// The string is converted with the current culture; an unconvertible value, for
				// instance "abc" for int, falls back to GetDefaultValue and gives 0.
				retObj = Convert.ChangeType(pField.DefaultValue, newObjType);
			}
			catch
			{
				retObj = GetDefaultValue(newObjType);
			}
			return retObj;
		}

		/// <summary>
		/// Tries to get the specification property of an object
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		public static object GetValueSpecProp(object obj, string NameProp) 
		{
			try
			{
				if (obj == null) return null;
				Type tp = obj.GetType();
				// Looks for a public indexer taking one string, which C# names Item; a missing
				// indexer or any exception from it returns null.
				PropertyInfo strinIndexer = tp.GetProperty("Item", new Type[] {typeof(string)});
				if(strinIndexer == null) return null;
				return strinIndexer.GetValue(obj, new object[] {NameProp});
			}
			catch{return null;}
		}

		/// <summary>
		/// Tries to set the specification property of an object
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="objVal"></param>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		public static bool SetValueSpecProp(object obj, object objVal, string NameProp) 
		{
			try
			{
				if (obj == null) return false;
				Type tp = obj.GetType();
				// Same lookup as GetValueSpecProp; false covers both a missing indexer and an
				// exception while setting.
				PropertyInfo strinIndexer = tp.GetProperty("Item", new Type[] {typeof(string)});
				if(strinIndexer == null) return false;
				strinIndexer.SetValue(obj, objVal, new object[] {NameProp});
				return true;
			}
			catch{return false;}
		}

		/// <summary>
		/// Retrieves a value given a property path and the value of the actual "For" indices
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		public static object GetValueProp(object obj, string NameProp)
		{
			bool NoPropAvailable = false;
			bool NoInvalidProp = false;
			return GetValueProp(obj, NameProp, null, ref NoPropAvailable, ref NoInvalidProp);
		}

		/// <summary>
		/// Retrieves a value given a property path and the value of the actual "For" indices
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="NameProp"></param>
		/// <param name="Idxs"></param>
		/// <returns></returns>
		public static object GetValueProp(object obj, string NameProp, int[] Idxs)
		{
			bool NoPropAvailable = false;
			bool NoInvalidProp = false;
			return GetValueProp(obj, NameProp, Idxs, ref NoPropAvailable, ref NoInvalidProp);
		}

		/// <summary>
		/// Retrieves a value given a property path and the value of the actual "For" indices
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="NameProp"></param>
		/// <param name="Idxs"></param>
		/// <param name="NoPropAvailable"></param>
		/// <returns></returns>
		public static object GetValueProp(object obj, string NameProp, int[] Idxs, ref bool NoPropAvailable, ref bool NoInvalidProp)
		{
			// Paths carry a five-character prefix such as "base." that is cut off unchecked, so at
			// least one character must follow it. Example: "base.Content[].Captions" walks
			// Content, then Captions.
			if(NameProp == null ||NameProp.Length < 6)
			{
				NoInvalidProp = true;
				return null;
			}
			int i = 0;
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
			NameProp = NameProp.Substring(5);//my standard way
			while(NameProp.Length > 0)
			{
				string prop = GetNextPropName(ref NameProp);
				bool isVector = VectorPropName(ref prop);
				PropertyDescriptor pd = props[prop];
				if(pd == null)
				{
					// Both flags are set: an unknown property name is an invalid path, which
					// callers count separately from running past the end.
					NoPropAvailable = true;
					NoInvalidProp = true;
					return null;
				}
				if(isVector)
				{
					int actidx = 0;
					// Each "[]" segment takes the next entry of Idxs in order, and missing entries
					// mean index 0. With Idxs {3}, "base.Content[].Captions" reads
					// Content[3].Captions.
					if(Idxs != null && i < Idxs.Length) actidx = Idxs[i];
					i++;
					obj = pd.GetValue(obj);
					try
					{
						Array arrObj = (Array)obj;
						if(arrObj != null && actidx < arrObj.Length)
						{
							obj = arrObj.GetValue(actidx);
							if(obj == null) return null;
							if(NameProp.Length == 0) return obj;
							props = TypeDescriptor.GetProperties(obj);
						}
						else 
						{
							// Running past the array end sets only NoPropAvailable and clears
							// NoInvalidProp; callers read this as no more records.
							NoPropAvailable = true;
							NoInvalidProp = false;
							return null;
						}
					}
					catch
					{
						// A value that is not an array, or a negative index, also ends up here;
						// NoInvalidProp keeps its previous value.
						NoPropAvailable = true;
						return null;
					}
				}
				else
				{
					obj = pd.GetValue(obj);
					// A null intermediate value returns null with no flag set, so callers treat it
					// as an empty cell, not as the end.
					if(obj == null) return null;
					if(NameProp.Length == 0) return obj;
					props = TypeDescriptor.GetProperties(obj);
				}

			}
			return null;
		}

		/// <summary>
		/// Sets a value into a given object property
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="objVal"></param>
		/// <param name="NameProp"></param>
		/// <returns></returns>
		public static bool SetValueProp(object obj, object objVal, string NameProp)
		{
			return SetValueProp(obj, objVal, NameProp, null);
		}

		/// <summary>
		/// Sets a value into a given object property
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="objVal"></param>
		/// <param name="NameProp"></param>
		/// <param name="Idxs"></param>
		/// <returns></returns>
		public static bool SetValueProp(object obj, object objVal, string NameProp, int[] Idxs)
		{
			// Same path rules as GetValueProp; false for any unresolved segment or failed
			// assignment.
			if(NameProp == null ||NameProp.Length < 6) return false;
			int i = 0;
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(obj);
			NameProp = NameProp.Substring(5);//my standard way
			while(NameProp.Length > 0)
			{
				string prop = GetNextPropName(ref NameProp);
				bool isVector = VectorPropName(ref prop);
				PropertyDescriptor pd = props[prop];
				if(pd == null) return false;
				if(isVector)
				{
					int actidx = 0;
					if(Idxs != null && i < Idxs.Length) actidx = Idxs[i];
					i++;
					obj = pd.GetValue(obj);
					try
					{
						Array arrObj = (Array)obj;
						if(arrObj != null && actidx < arrObj.Length)
						{
							// A path ending in "[]" replaces the array element itself instead of a
							// property of it.
							if(NameProp.Length == 0) 
							{
								try
								{
									arrObj.SetValue(objVal, actidx);
								}
								catch
								{
									return false;
								}
								return true;
							}
							obj = arrObj.GetValue(actidx);
							if(obj == null) return false;
							props = TypeDescriptor.GetProperties(obj);
						}
						else return false;
					}
					catch
					{
						return false;
					}
				}
				else
				{
					if(NameProp.Length == 0)
					{
						try
						{
							pd.SetValue(obj,objVal);
						}
						catch
						{
							return false;
						}
						return true;
					}
					obj = pd.GetValue(obj);
					if(obj == null) return false;
					props = TypeDescriptor.GetProperties(obj);
				}
			}

			return false;
		}

		/// <summary>
		/// Fill a registry key datatable with some predefined columns
		/// </summary>
		/// <param name="pTableInfo">Dynamic table info (this will be changed and modified)</param>
		/// <param name="pTable">The complete registry key datatable (will be cleared)</param>
		/// <param name="pObjScan">The actual value of the registry key</param>
		/// <returns></returns>
		public static void FillRegCardTableWithData(DynamicTable pTableInfo, ref DataTable pTable, object pObjScan)
		{
			try
			{
				// Existing rows are removed first; on an exception the rows added so far stay in
				// the table.
				pTable.Clear();
				// At least one index is allocated even when MaxLevel is 0; only the last index is
				// advanced, the others stay 0.
				int[] Idxs = new int[Math.Max(pTableInfo.MaxLevel, 1)];
				int step = Idxs.Length - 1;	
				Idxs[step] = 0;	
				bool NoPropAvailable = false;
				int fcount = 0;
				do
				{
					object[] VALS = new object[pTable.Columns.Count];
					bool[] COLS = new bool[pTable.Columns.Count];
					fcount = 0;;
					foreach(DynamicField fld in pTableInfo.FieldsList) 
					{
						int idx = pTable.Columns[fld.FieldName].Ordinal;
						// A field with no Item gives a null cell but still counts as written.
						if(fld.Item == null) 
						{
							VALS[idx] = null;
							COLS[idx] = true;
							continue;
						}
						
						Type objType = pTable.Columns[fld.FieldName].DataType;
						object tmpVal = null;
						if(fld.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD || fld.DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD)
						{	
							bool InvPath = false;
							tmpVal = GetValueProp(pObjScan, ((PropHierarchyField)fld.Item).PropHierarchy, Idxs, ref NoPropAvailable, ref InvPath);
							// An invalid path is counted and NoPropAvailable cleared, so one bad
							// path does not end the loop. Only property-path fields are counted,
							// so the all-invalid stop below applies only when every field is such
							// a field with a bad path.
							if(InvPath) 
							{
								fcount++;
								NoPropAvailable = false;
							}
							else
							{
								// Running past the end on a valid path aborts this row; the
								// remaining fields are not read and the row is not added.
								if(NoPropAvailable) break;
							}
						}
						else if(fld.DynamicFieldType == DynamicFieldType.REGKEYFIELD) 
						{
							tmpVal = RegInfosBase.GetValueFromRegs((RegKeyField)fld.Item);
						}
						else if(fld.DynamicFieldType == DynamicFieldType.UNBOUNDFIELD) 
						{
							tmpVal = GetValueDefault(objType, (UnboundField)fld.Item);
						}
						else if(fld.DynamicFieldType == DynamicFieldType.TEMPORARYFIELD)
						{
							tmpVal = GetValueSpecProp(pObjScan, ((TemporaryField)fld.Item).NameProperty);
						}
						VALS[idx] = tmpVal;
						COLS[idx] = true;
					}
					if(fcount == pTableInfo.FieldsList.Length)
					{
						NoPropAvailable = true;
					}
					if(!NoPropAvailable)
					{
						int i = 0;
						foreach(bool val in COLS)
						{
							// Columns no field wrote to get the type default, e.g. 0 for int or ""
							// for string.
							if(!val)
							{
								Type objType = pTable.Columns[i].DataType;
								VALS[i] = GetDefaultValue(objType);
							}
							i++;
						}
						pTable.Rows.Add(VALS);
						COLS = new bool[pTable.Columns.Count];
					}
					Idxs[step]++;
					// With MaxLevel 0 exactly one row is built.
					if(pTableInfo.MaxLevel == 0) break;
					//simple iteration (of course it must be mod (50000))
				}while(!NoPropAvailable || Idxs[step] > 50000);
			}
			catch(Exception e)
			{
				ErrorHolder err = new ErrorHolder();
				err.FillWithException(e);
			}
		}

		/// <summary>
		/// Create and fill a register card datatable with the structure given in the parameters
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static DataTable CreateFillDataTableRegCard(RegCardConfigTable pCardPol, object obj)
		{
			DataTable tmpdt = null;
			if(pCardPol == null || obj == null) return tmpdt;
			tmpdt = new DataTable(pCardPol.TableName);
			tmpdt.BeginInit();
			// Column order here must match the object array passed to Rows.Add below.
			AddColumn(ref tmpdt, "fldDirty", typeof(string), false);
			AddColumn(ref tmpdt, "fldReadOnly", typeof(bool), true);
			AddColumn(ref tmpdt, "fldMandatory", typeof(bool), true);
			AddColumn(ref tmpdt, "fldValues", typeof(string), false);
			AddColumn(ref tmpdt, "fldCaptions", typeof(string), false);
			AddColumn(ref tmpdt, "fldType", typeof(Type), true);
			AddColumn(ref tmpdt, "fldFieldName", typeof(string), true);
			AddColumn(ref tmpdt, "fldMaxValue", typeof(string), true);
			tmpdt.EndInit();
			if(pCardPol.FieldsList == null || pCardPol.FieldsList.Length == 0) return tmpdt;
			RegCardBind[] VectFld = pCardPol.FieldsList;
			// Sorts pCardPol.FieldsList in place, so the caller's array order changes.
			Array.Sort(VectFld, new RegCardFieldComparer());
			try
			{
				foreach(RegCardBind bnd in VectFld)
				{
					if(bnd == null || bnd.Item == null) continue;
					// Each visible field becomes one row: fields run down the table instead of
					// across.
					if(!bnd.Visible) continue;
					// The caption comes from the Resource_RegCard page in the current UI culture;
					// a code with no translation shows as the upper-cased code.
					string tmpstr = TranslatorResource.TranslateCurrentLang("FendevanResources.dll", "FendevanResources.Resource_RegCard", bnd.DictionaryCode);
					object objVar = null;
					if(bnd.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD || bnd.DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD)
					{	
						objVar = GetValueProp(obj, ((PropHierarchyField)bnd.Item).PropHierarchy);
					}
					else if(bnd.DynamicFieldType == DynamicFieldType.REGKEYFIELD) 
					{
						objVar = RegInfosBase.GetValueFromRegs((RegKeyField)bnd.Item);
					}
					else if(bnd.DynamicFieldType == DynamicFieldType.UNBOUNDFIELD) 
					{
						objVar = GetValueDefault(GetTypeFiled(bnd.FieldType), (UnboundField)bnd.Item);
					}
					else if(bnd.DynamicFieldType == DynamicFieldType.TEMPORARYFIELD)
					{
						objVar = GetValueSpecProp(obj, ((TemporaryField)bnd.Item).NameProperty);
					}

					// The row type is the runtime type of the value when there is one, else the
					// declared FieldType, else object.
					Type tmptyFld = null;
					if(objVar == null) tmptyFld = GetTypeFiled(bnd.FieldType);
					else tmptyFld = objVar.GetType();
					if(tmptyFld == null) tmptyFld = typeof(object);

					// fldDirty starts as a single space.
					tmpdt.Rows.Add(new object[]{ " ", bnd.Readonly, bnd.Mandatory, objVar, tmpstr, tmptyFld, bnd.FieldName, bnd.FieldMaxValue});
				}
			}
			catch(Exception e)
			{
				ErrorHolder err = new ErrorHolder();
				err.FillWithException(e);
			}

			return tmpdt;
		}

		/// <summary>
		/// Check if a DynamicTable has all the columns of a registry card
		/// </summary>
		/// <param name="pTableInfo"></param>
		/// <returns>true if the table info is not null</returns>
		public static bool VerifyTableRegCard(ref DynamicTable pTableInfo)
		{
			if(pTableInfo == null) return false;
			Hashtable htb = new Hashtable();
			if(pTableInfo.FieldsList != null && pTableInfo.FieldsList.Length > 0)
			{
				foreach(DynamicField fld in pTableInfo.FieldsList)
				{
					// Later fields with the same FieldName replace earlier ones; a null FieldName
					// throws from the Hashtable.
					htb.Remove(fld.FieldName);
					htb.Add(fld.FieldName, fld);
				}
			}
			bool changed = false;

			DynamicField objFld = null;
			// fldCaptions, fldDirty and fldValues are made editable even when already present; the
			// other standard fields keep their setting.
			if(htb["fldCaptions"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				// The cast two lines below relies on Item being a PropHierarchyField once this
				// type is set.
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldCaptions";
				objFld.ReadOnly = false;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].Captions";
				objFld.FieldType = typeof(string).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}
			else ((DynamicField)htb["fldCaptions"]).ReadOnly = false;
			
			if(htb["fldDirty"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldDirty";
				objFld.ReadOnly = false;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].Dirty";
				objFld.FieldType = typeof(string).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}
			else ((DynamicField)htb["fldDirty"]).ReadOnly = false;

			if(htb["fldMandatory"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldMandatory";
				objFld.ReadOnly = true;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].Mandatory";
				objFld.FieldType = typeof( bool).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}

			if(htb["fldReadOnly"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldReadOnly";
				objFld.ReadOnly = true;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].ReadOnly";
				objFld.FieldType = typeof( bool).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}

			if(htb["fldType"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldType";
				objFld.ReadOnly = true;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].ObjectType";
				objFld.FieldType = typeof(Type).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}

			if(htb["fldValues"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldValues";
				objFld.ReadOnly = false;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].Values";
				objFld.FieldType = typeof(string).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}
			else ((DynamicField)htb["fldValues"]).ReadOnly = false;

			if(htb["fldFieldName"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldFieldName";
				objFld.ReadOnly = true;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].FieldName";
				objFld.FieldType = typeof( string).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}
			
			if(htb["fldMaxValue"] == null)
			{
				objFld = new DynamicField(pTableInfo);
				objFld.DynamicFieldType = DynamicFieldType.PROPHIERARCHYFIELD;
				objFld.FieldName = "fldMaxValue";
				objFld.ReadOnly = true;
				((PropHierarchyField)objFld.Item).PropHierarchy = "base.Content[].FieldMaxValue";
				objFld.FieldType = typeof(string).ToString();
				htb.Add(objFld.FieldName, objFld);
				changed = true;
			}
			if(changed)
			{
				// The list is rebuilt only when a field was added; it then follows Hashtable order
				// rather than the original one, without duplicates. Otherwise the original list,
				// duplicates included, is kept.
				pTableInfo.FieldsList = new DynamicField[htb.Count];
				htb.Values.CopyTo(pTableInfo.FieldsList, 0);
			}
			// Returns true for every non-null table, whether or not it changed.
			return true;
		}

		/// <summary>
		/// Create a datatable given a specification
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <returns></returns>
		public static DataTable CreateDataTable(DynamicTable pCardPol)
		{
			DataTable tmpdt = null;
			// Returns null, not an empty table, when there is no specification or no field.
			if(pCardPol == null || pCardPol.FieldsList == null || pCardPol.FieldsList.Length == 0) return tmpdt;
			tmpdt = new DataTable(pCardPol.TableName);
			tmpdt.BeginInit();
			foreach(DynamicField fld in pCardPol.FieldsList)
			{
				// Unknown type names become object columns.
				Type objType = GetTypeFiled(fld.FieldType);
				if(objType == null) objType = typeof(object);
				// Only dictionary fields get a translated caption from Resource_Captions; other
				// columns use their name. A repeated FieldName throws from Columns.Add and is not
				// caught here.
				if(fld.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD && fld.Item is DictPropHierarchyField)	
				{
					string tmpstr = TranslatorResource.TranslateCurrentLang("FendevanResources.dll", "FendevanResources.Resource_Captions", ((DictPropHierarchyField)fld.Item).DictionarId);
					AddColumn(ref tmpdt, fld.FieldName, tmpstr, objType, fld.ReadOnly);
				}
				else AddColumn(ref tmpdt, fld.FieldName, objType, fld.ReadOnly);
			}
			tmpdt.EndInit();
			return tmpdt;
		}

		/// <summary>
		/// Create and fill a simple (one level hierarchy) datatables with the structure given in the parameters
		/// </summary>
		/// <param name="pDataInfo"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static DataTable CreateFillDataTableForGrids(DynamicTable pDataInfo, object obj)
		{
			// The single index passes the length check in CreateFillCustomDataTable only when
			// MaxLevel is 1; MaxLevel 0 fills one row, and higher levels return the table without
			// rows.
			return CreateFillCustomDataTable(pDataInfo, obj, new int[]{0}, true);
		}

		/// <summary>
		/// Create and fill a simple (one level hierarchy) datatables with the structure given in the parameters
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static DataTable CreateFillSimpleDataTable(DynamicTable pCardPol, object obj)
		{
			DataTable tmpdt = CreateDataTable(pCardPol);
			if(tmpdt == null) return tmpdt;
			try
			{
				// Values are stored in FieldsList order, which is the column order CreateDataTable
				// produced.
				object[] VALS = new object[pCardPol.FieldsList.Length];
				int ii = 0;
				foreach(DynamicField fld in pCardPol.FieldsList) 
				{
					Type objType = tmpdt.Columns[fld.FieldName].DataType;
					object tmpVal = null;
					if(fld.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD || fld.DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD)
					{	
						tmpVal = GetValueProp(obj, ((PropHierarchyField)fld.Item).PropHierarchy);
					}
					else if(fld.DynamicFieldType == DynamicFieldType.REGKEYFIELD) 
					{
						tmpVal = RegInfosBase.GetValueFromRegs((RegKeyField)fld.Item);
					}
					else if(fld.DynamicFieldType == DynamicFieldType.UNBOUNDFIELD) 
					{
						tmpVal = GetValueDefault(objType, (UnboundField)fld.Item);
					}
					else if(fld.DynamicFieldType == DynamicFieldType.TEMPORARYFIELD)
					{
						tmpVal = GetValueSpecProp(obj, ((TemporaryField)fld.Item).NameProperty);
					}
					VALS[ii++] = tmpVal;
				}
				// Always exactly one row, even when every value is null.
				tmpdt.Rows.Add(VALS);
			}
			catch(Exception e)
			{
				ErrorHolder err = new ErrorHolder();
				err.FillWithException(e);
			}
			return tmpdt;
		}

		/// <summary>
		/// Create and fill a datatable counting also the "For Loop Hierarchy"
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <param name="obj"></param>
		/// <param name="Idxs"></param>
		/// <param name="ManyRecExpected"></param>
		/// <returns></returns>
		public static DataTable CreateFillCustomDataTable(DynamicTable pCardPol, object obj, int[] Idxs, bool ManyRecExpected)
		{
			// pCardPol must be non-null; it is read before any check.
			if(pCardPol.MaxLevel == 0) return CreateFillSimpleDataTable(pCardPol, obj);
			DataTable tmpdt = CreateDataTable(pCardPol);
			if(tmpdt == null) return tmpdt;
			// Idxs must hold one entry per level; otherwise the table comes back with columns and
			// no rows.
			if(Idxs == null || Idxs.Length == 0 || pCardPol.MaxLevel != Idxs.Length) return tmpdt;
			try
			{
				int step = Idxs.Length - 1;	
				// Only the last index is reset and advanced; the caller's earlier entries select
				// the parent elements, and the caller's array is modified.
				if(ManyRecExpected) Idxs[step] = 0;
				bool NoPropAvailable = false;
				int fcount = 0;
				do
				{
					object[] VALS = new object[pCardPol.FieldsList.Length];
					int ii = 0;
					fcount = 0;;
					foreach(DynamicField fld in pCardPol.FieldsList) 
					{
						Type objType = tmpdt.Columns[fld.FieldName].DataType;
						object tmpVal = null;
						if(fld.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD || fld.DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD)
						{	
							bool InvPath = false;
							tmpVal = GetValueProp(obj, ((PropHierarchyField)fld.Item).PropHierarchy, Idxs, ref NoPropAvailable, ref InvPath);
							if(InvPath) 
							{
								fcount++;
								NoPropAvailable = false;
							}
							else
							{
								if(NoPropAvailable) break;
							}
						}
						else if(fld.DynamicFieldType == DynamicFieldType.REGKEYFIELD) 
						{
							// Here non-path fields count too, so a pass where no field resolves a
							// valid property path is treated as past the end, and a table without
							// path fields yields no rows.
							fcount++;
							tmpVal = RegInfosBase.GetValueFromRegs((RegKeyField)fld.Item);
						}
						else if(fld.DynamicFieldType == DynamicFieldType.UNBOUNDFIELD) 
						{
							fcount++;
							tmpVal = GetValueDefault(objType, (UnboundField)fld.Item);
						}
						else if(fld.DynamicFieldType == DynamicFieldType.TEMPORARYFIELD)
						{
							fcount++;
							tmpVal = GetValueSpecProp(obj, ((TemporaryField)fld.Item).NameProperty);
						}
						VALS[ii++] = tmpVal;
					}
					if(fcount == pCardPol.FieldsList.Length) NoPropAvailable = true;
					if(!NoPropAvailable) tmpdt.Rows.Add(VALS);
					// Without ManyRecExpected at most one row, for Idxs exactly as passed, is
					// produced.
					if(!ManyRecExpected) NoPropAvailable = true;
					else Idxs[step]++;
					//simple iteration (of course it must be mod (50000))
				}while(!NoPropAvailable || Idxs[step] > 50000);
			}
			catch(Exception e)
			{
				ErrorHolder err = new ErrorHolder();
				err.FillWithException(e);
			}
			return tmpdt;
		}
		
		/// <summary>
		/// Private function (NB: for internal use only)
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <param name="obj"></param>
		/// <param name="Idxs"></param>
		/// <param name="NoPropAvailable"></param>
		/// <returns></returns>
		private static object[] GetAllRecords(DynamicTable pCardPol, object obj, int[] Idxs, ref bool NoPropAvailable)
		{
			// Builds one row for the current Idxs. NoPropAvailable is only ever set here, never
			// cleared, so the caller has to reset it.
			object[] VALS = new object[pCardPol.FieldsList.Length];
			int ii = 0;
			int fcount = 0;
			foreach(DynamicField fld in pCardPol.FieldsList) 
			{
				if(fld == null || fld.Item == null)
				{
					// Null fields leave a null cell and keep later values in their column
					// positions.
					ii++;
					continue;
				}
				object tmpVal = null;
				bool tmpNoPropAvailable = false;
				if(fld.DynamicFieldType == DynamicFieldType.DICTPROPHIERARCHYFIELD || fld.DynamicFieldType == DynamicFieldType.PROPHIERARCHYFIELD)
				{	
					bool InvPath = false;
					tmpVal = GetValueProp(obj, ((PropHierarchyField)fld.Item).PropHierarchy, Idxs, ref tmpNoPropAvailable, ref InvPath);
					if(InvPath) 
					{
						tmpNoPropAvailable = false;
						fcount++;
					}
					if(tmpNoPropAvailable)NoPropAvailable = true;
				}
				else if(fld.DynamicFieldType == DynamicFieldType.REGKEYFIELD) 
				{
					tmpVal = RegInfosBase.GetValueFromRegs((RegKeyField)fld.Item);
				}
				else if(fld.DynamicFieldType == DynamicFieldType.UNBOUNDFIELD) 
				{
					tmpVal = GetValueDefault(GetTypeFiled(fld.FieldType), (UnboundField)fld.Item);
				}
				else if(fld.DynamicFieldType == DynamicFieldType.TEMPORARYFIELD)
				{
					tmpVal = GetValueSpecProp(obj, ((TemporaryField)fld.Item).NameProperty);
				}
				VALS[ii++] = tmpVal;
			}
			// A pass where every field has an invalid path also counts as past the end.
			if(fcount == pCardPol.FieldsList.Length) NoPropAvailable = true;
			return VALS;
		}

		/// <summary>
		/// Create and fill a datatable with no hierarchy structure (currently for Event Log datatable)
		/// </summary>
		/// <param name="pCardPol"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static DataTable CreateFillCustomDataTable(DynamicTable pCardPol, object obj)
		{
			// Walks the index combinations like an odometer. With two levels: [0,0], [0,1], and so
			// on until the last index runs out, then [1,0]; if [1,0] gives a row the walk
			// continues at [1,1], otherwise it ends.
			DataTable tmpdt = CreateDataTable(pCardPol);
			if(pCardPol.MaxLevel == 0) return CreateFillSimpleDataTable(pCardPol, obj);
			if(tmpdt == null) return tmpdt;
			int[] Idxs = new int[pCardPol.MaxLevel];
			int step = Idxs.Length - 1;	
			bool OutIdx = false;
			try
			{
				//Outside iteration (1)
				bool NoPropAvailable = false;
				do
				{
					object[] VALS = GetAllRecords(pCardPol, obj, Idxs, ref NoPropAvailable);
					Idxs[step]++;
					if(NoPropAvailable)
					{
						// With one level the first exhausted index ends the walk.
						if(step == 0) OutIdx = true;
						else
						{
							/*
							 *Normalization of the indices (the question is that if we have a 
							 *VERY big structure the indices roll over the ranges...).
							 *This iteration counts more levels with respect to (1).
							 *NB: This Outside iteration is not normalized for empty rows.
							 *It puts "one index over" and then reset the latters.
							 *NNB: For performance improvements we should check the empty structures before 
							 *(so we don't deal with empty rows).
							 */
							for(NoPropAvailable = false;;)
							{
								Idxs[step - 1]++;
								Idxs[step] = 0;
								VALS = GetAllRecords(pCardPol, obj, Idxs, ref NoPropAvailable);
								if(NoPropAvailable)
								{
									// Each failure moves one level up; reaching level 0 ends the
									// walk.
									step--;
									if(step == 0) 
									{
										OutIdx = true;
										NoPropAvailable = true;
									}
									else NoPropAvailable = false;
								}
								else
								{
									// The row found after moving to the next parent is added here,
									// and the walk resumes at the following child.
									tmpdt.Rows.Add(VALS);
									step = Idxs.Length - 1;
									Idxs[step]++;
									NoPropAvailable = true;
								}
								if(NoPropAvailable)break; 
							}
							NoPropAvailable = false;
						}
					}
					else tmpdt.Rows.Add(VALS);
					if(OutIdx) break;
				}while(!OutIdx);
			}
			catch(Exception e) 
			{
				ErrorHolder err = new ErrorHolder();
				err.FillWithException(e);
			}
			return tmpdt;
		}
	}
}
