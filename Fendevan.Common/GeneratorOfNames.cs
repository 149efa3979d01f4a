using System;
using System.Collections;

namespace Fendevan.Common
{
	/// <summary>
	/// Summary description for GenerateurDeNom.
	/// </summary>
	public abstract class GeneratorOfNames
	{
		/// <summary>
		/// Counters keyed by type name, shared by all callers. Keys are case-sensitive and must
		/// match the spelling listed below. Any other type uses the "Name" counter.
		/// </summary>
		private static Hashtable m_InternalTypes;
		
		static GeneratorOfNames()
		{
			m_InternalTypes = new Hashtable();
			m_InternalTypes.Add("Table", 0);			
			m_InternalTypes.Add("Field", 0);
			m_InternalTypes.Add("Aplication", 0);
			m_InternalTypes.Add("Caption", 0);			
			m_InternalTypes.Add( "Name" , 0 );
			m_InternalTypes.Add( "Grid" , 0 );		
			m_InternalTypes.Add( "Colunm" , 0 );						
			m_InternalTypes.Add( "Product" , 0 );						
			m_InternalTypes.Add( "CalculationRhythm" , 0 );						
			m_InternalTypes.Add( "CalculationRule" , 0 );						
			m_InternalTypes.Add( "RoomType" , 0 );						
			m_InternalTypes.Add( "Item" , 0 );						
		}

		/// <summary>
		/// Reset the internal names for a the given type
		/// </summary>
		/// <param name="pName"></param>
		public static void Reset(string pName)
		{
			// Unknown types reset the shared "Name" counter, because that is where GetNewName
			// counts them.
			if( m_InternalTypes[pName] != null )
				m_InternalTypes[pName] = 0;
			else
				m_InternalTypes[ "Name"] = 0;
		}

		/// <summary>
		/// Reset all the counters
		/// </summary>
		public static void ResetAll()
		{
			// Keys are copied first because assigning into the Hashtable while enumerating Keys
			// invalidates the enumerator.
			string[] sKeys = new string[m_InternalTypes.Keys.Count];
			m_InternalTypes.Keys.CopyTo(sKeys, 0);
			foreach(string sKey in sKeys)
				m_InternalTypes[sKey] = 0;
		}

		/// <summary>
		/// Get a new name for the given type, with internal generated numbering
		/// </summary>
		/// <param name="TypeVar"></param>
		/// <returns></returns>
		public static string GetNewName(string TypeVar)
		{
			// Example: the first "Table" gives "Table1", the next "Table2". After "Bar" gives
			// "Bar1", "Foo" gives "Foo2", since both use the "Name" counter.
			object objGen = m_InternalTypes[TypeVar];
			int iNumCaption = 1;
			if (objGen == null)
			{
				iNumCaption = (int)m_InternalTypes["Name"];
				iNumCaption++;
				m_InternalTypes["Name"] = iNumCaption;
			}
			else
			{
				iNumCaption = (int) objGen;
				iNumCaption++;
				m_InternalTypes[TypeVar] = iNumCaption;
			}
			// The prefix is always the requested type string, even when the shared counter was
			// used.
			return TypeVar + iNumCaption.ToString();
		}
	}
}
