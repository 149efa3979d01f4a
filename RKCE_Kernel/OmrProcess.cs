using System;
using System.Drawing.Design;
using System.Xml.Serialization;
using Fendevan.Common;
using Fendevan.Communication.Serial;
using Fendevan.RKCA.Kernel;
using Fendevan.Common.Editors;

namespace Fendevan.RKCE.Kernel
{
	/// <summary>
	/// Contain parameters to create track with standard track for operation write and read
	/// </summary>
	/// <seealso cref="OmrInfoWriteTrack"/>
	public class OmrResultInfoTrack
	{
		//Standard track information
		private OmronCardType m_InfoTrack;
		//Result to write
		private string m_Result;
		//FailOnProcess flag
		private bool m_FailOnProcess;

		//Index contains index for enum OmronCardType for conversion (ParamConversion.cs)
		private int m_Index;

		#region "Constructors"

		/// <summary>
		/// Constructor of class with parameter
		/// </summary>
		/// <param name="InfoTrack"><see cref="Fendevan.Common.OmronCardType"/></param>
		/// <param name="pResult">Result of track</param>
		/// <remarks>Use this constructor only with standard operation for write result (=OK, =FAIL)</remarks>
		public OmrResultInfoTrack(OmronCardType InfoTrack, string pResult)
		{
			// pResult is stored as given, null included. Only the Result setter turns null into an
			// empty string.
			m_InfoTrack = InfoTrack;
			m_Result = pResult;
			m_FailOnProcess = false;
			m_Index = 0;
		}

		/// <summary>
		/// Constructor of class with parameter
		/// </summary>
		/// <param name="InfoTrack"><see cref="Fendevan.Common.OmronCardType"/></param>
		/// <remarks>Use this constructor only with standard operation for write result (=OK, =FAIL)</remarks>
		public OmrResultInfoTrack(OmronCardType InfoTrack)
		{
			m_InfoTrack = InfoTrack;
			// A real track starts as "FAIL", so a track whose result is never filled in reports
			// failure. ctNone gets no result at all.
			if (InfoTrack != OmronCardType.ctNone)
				m_Result = "FAIL"; // default
			else
				m_Result = "";
			m_FailOnProcess = false;
			m_Index = 0;
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Get or set standard track for operation
		/// </summary>
		public OmronCardType InfoTrack
		{
			get
			{
				return m_InfoTrack;
			}
			set
			{
				m_InfoTrack = value;
			}
		}

		/// <summary>
		/// Get or set result track
		/// </summary>
		public string Result
		{
			get
			{
				return m_Result;
			}
			set
			{
				if (value == null)
					m_Result = "";
				else
					m_Result = value;
			}
		}

		/// <summary>
		/// Get or set fail on process
		/// </summary>
		public bool FailOnProcess
		{
			get
			{
				return m_FailOnProcess;
			}
			set
			{
				m_FailOnProcess = value;
			}
		}

		public int Index
		{
			get
			{
				return m_Index;
			}
			set
			{
				m_Index = value;
			}
		}

		#endregion
	}


	/// <summary>
	/// Contains info write track
	/// </summary>
	/// <seealso cref="OmrInfoWriteTrack"/>
	public class OmrInfoWriteTrack
	{
		/// <summary>
		/// Contain standard track info <see cref="Fendevan.Common.OmronCardType"/>
		/// </summary>
		private OmronCardType m_InfoTrack;

		/// <summary>
		/// Contain video track to write
		/// </summary>
		private string m_TrackToWrite;
		
		//Index of enum to manage with ParamConversion.cs
		private int m_Index;

		#region "Constructors"

		/// <summary>
		/// Create an instance of class
		/// </summary>
		public OmrInfoWriteTrack()
		{
			// The default entry has no track (ctNone) and empty text; the option classes use it to
			// pre-fill their fixed slots.
			m_InfoTrack = OmronCardType.ctNone;
			m_TrackToWrite = "";
			m_Index = 0;
		}

		/// <summary>
		/// Create an instance of class
		/// </summary>
		/// <param name="InfoTrack"><see cref="Fendevan.Common.OmronCardType"/> </param>
		/// <param name="TrackToWrite"></param>
		public OmrInfoWriteTrack(OmronCardType InfoTrack, string TrackToWrite)
		{
			m_InfoTrack = InfoTrack;
			// TrackToWrite is stored as given, null included. The setter replaces null with an
			// empty string.
			m_TrackToWrite = TrackToWrite;
			m_Index = 0;
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Get or set standard track for operation
		/// </summary>
		public OmronCardType InfoTrack
		{
			get
			{
				return m_InfoTrack;
			}
			set
			{
				m_InfoTrack = value;
			}
		}

		/// <summary>
		/// Get or set track to write
		/// </summary>
		public string TrackToWrite
		{
			get
			{
				return m_TrackToWrite;
			}
			set
			{
				if (value == null)
					m_TrackToWrite = "";
				else
					m_TrackToWrite = value;
			}
		}

		/// <summary>
		/// Get or set index to work with enum <see cref="Fendevan.Common.OmronCardType"/>
		/// </summary>
		public int Index
		{
			get
			{
				return m_Index;
			}
			set
			{
				m_Index = value;
			}
		}

		#endregion
	}

	/// <summary>
	/// Contains all Parameter to execute operation: Write
	/// </summary>
	/// <seealso cref="OmrInfoWriteTrack"/>
	public class OptionWriteParams
	{
		//Auto eject = True/False
		private bool m_AutoEject;

		//Count write
		private int m_countWrite;

		//Array of Info OmrTrack (ONLY AOp = Same)
		private OmrInfoWriteTrack[] m_OptionWrite;

		#region "Constructors"

		/// <summary>
		/// Create an instance of class
		/// </summary>
		public OptionWriteParams()
		{
			// There are always three slots, each pre-filled, so the Main, Second and Last getters
			// never return null. Callers fill the entries in place.
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			m_countWrite = 1;
			m_AutoEject = true;

		}

		/// <summary>
		/// Create an instance of class
		/// </summary>
		/// <param name="pAutoEject">Auto eject</param>
		public OptionWriteParams(bool pAutoEject)
		{
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			m_countWrite = 1;
			m_AutoEject = pAutoEject;
		}

		/// <summary>
		/// Create an instance of class
		/// </summary>
		/// <param name="countWrite">Number of card's track</param>
		/// <param name="pAutoEject">auto eject</param>
		public OptionWriteParams(int countWrite, bool pAutoEject)
		{
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			// countWrite is stored as given; the array keeps three slots whatever its value.
			m_countWrite = countWrite;
			m_AutoEject = pAutoEject;
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Get option track 1
		/// </summary>
		public OmrInfoWriteTrack MainOptionWrite
		{
			get
			{
				// The getters return the stored instances, so changes made through them alter
				// these parameters directly.
				return m_OptionWrite[0];
			}
		}

		/// <summary>
		/// Get option track 2
		/// </summary>
		public OmrInfoWriteTrack SecondOptionWrite
		{
			get
			{
				return m_OptionWrite[1];
			}
		}

		/// <summary>
		/// Get option track 3
		/// </summary>
		public OmrInfoWriteTrack LastOptionWrite
		{
			get
			{
				return m_OptionWrite[2];
			}
		}

		/// <summary>
		/// Get or set auto eject flag
		/// </summary>
		public bool AutoEject 
		{
			get
			{
				return m_AutoEject;
			}
			set
			{
				m_AutoEject = value;
			}
		}

		/// <summary>
		/// Get or se Count Write
		/// </summary>
		public int CountWrite 
		{
			get
			{
				return m_countWrite;
			}
			set
			{
				m_countWrite = value;
			}
		}

		#endregion

		//Use to sort array of info track
		internal class OptionComparer : System.Collections.IComparer
		{
			int System.Collections.IComparer.Compare(object x, object y)
			{
				// x and y are swapped, so a sort with this comparer orders entries from highest to
				// lowest InfoTrack enum value. Both items must be OmrInfoWriteTrack, or the cast
				// throws.
				OmrInfoWriteTrack A = (OmrInfoWriteTrack)y;
				OmrInfoWriteTrack B = (OmrInfoWriteTrack)x;
				return System.Collections.Comparer.DefaultInvariant.Compare(A.InfoTrack, B.InfoTrack);
			}
		}

	}

	/// <summary>
	/// Contain all parameters for duplicate operation
	/// </summary>
	/// <seealso cref="OmrInfoWriteTrack"/>
	public class OptionDuplicateParams
	{
		//Auto eject = True/False
		private bool m_AutoEject;

		//Count write
		private int m_countWrite;

		//Array of Info OmrTrack (ONLY AOp = Same)
		private OmrInfoWriteTrack[] m_OptionWrite;

		#region "Constructors"

		/// <summary>
		/// Create an instance of class
		/// </summary>
		public OptionDuplicateParams()
		{
			// This uses the same three pre-filled slots as OptionWriteParams, so the getters never
			// return null.
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			m_countWrite = 1;
			m_AutoEject = true;

		}

		/// <summary>
		/// Create an instance of class
		/// </summary>
		/// <param name="pAutoEject">Eject flag</param>
		public OptionDuplicateParams(bool pAutoEject)
		{
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			m_countWrite = 1;
			m_AutoEject = pAutoEject;
		}

		/// <summary>
		/// Create an instance of class
		/// </summary>
		/// <param name="countWrite">Count track to write</param>
		/// <param name="pAutoEject">Eject flag</param>
		public OptionDuplicateParams(int countWrite, bool pAutoEject)
		{
			m_OptionWrite = new OmrInfoWriteTrack[3];
			m_OptionWrite[0] = new OmrInfoWriteTrack();
			m_OptionWrite[1] = new OmrInfoWriteTrack();
			m_OptionWrite[2] = new OmrInfoWriteTrack();
			m_countWrite = countWrite;
			m_AutoEject = pAutoEject;
		}

		#endregion

		/// <summary>
		/// Get option track 1
		/// </summary>
		public OmrInfoWriteTrack MainOptionWrite
		{
			get
			{
				return m_OptionWrite[0];
			}
		}

		/// <summary>
		/// Get option track 2
		/// </summary>
		public OmrInfoWriteTrack SecondOptionWrite
		{
			get
			{
				return m_OptionWrite[1];
			}
		}

		/// <summary>
		/// Get option track 3
		/// </summary>
		public OmrInfoWriteTrack LastOptionWrite
		{
			get
			{
				return m_OptionWrite[2];
			}
		}

		/// <summary>
		/// Get or set auto eject flag
		/// </summary>
		public bool AutoEject 
		{
			get
			{
				return m_AutoEject;
			}
			set
			{
				m_AutoEject = value;
			}
		}

		/// <summary>
		/// Get or set count of write
		/// </summary>
		public int CountWrite 
		{
			get
			{
				return m_countWrite;
			}
			set
			{
				m_countWrite = value;
			}
		}
	}


	/// <summary>
	/// Contain Parameter track for read operation
	/// </summary>
	public class OptionReadParams
	{
		//Auto eject
		private bool m_AutoEject;
        
		//Track to read
		private OmronCardType m_MainOptionRead;
		private OmronCardType m_SecondOptionRead;
		private OmronCardType m_LastOptionRead;

		#region "Constructors"

		/// <summary>
		/// Create an instance of the class
		/// </summary>
		/// <param name="pMainOptionRead">Get track1 to read</param>
		/// <param name="pAutoEject">Auto eject flag</param>
		public OptionReadParams(OmronCardType pMainOptionRead, bool pAutoEject)
		{
			m_MainOptionRead = pMainOptionRead;
			// Only the main track is requested; the other two stay ctNone.
			m_SecondOptionRead = OmronCardType.ctNone;
			m_LastOptionRead = OmronCardType.ctNone;
			m_AutoEject = pAutoEject;
		}

		/// <summary>
		/// Create an instance of the class
		/// </summary>
		/// <param name="pMainOptionRead">Get track 1 to read</param>
		/// <param name="pSecondOptionRead">Get track 2 to read</param>
		/// <param name="pAutoEject">Eject</param>
		public OptionReadParams(OmronCardType pMainOptionRead, OmronCardType pSecondOptionRead, bool pAutoEject)
		{
			m_MainOptionRead = pMainOptionRead;

			// A second track equal to the main one is dropped to ctNone, so no track is requested
			// twice.
			if (pSecondOptionRead == pMainOptionRead)
				m_SecondOptionRead = OmronCardType.ctNone;
			else
				m_SecondOptionRead = pSecondOptionRead;

			m_LastOptionRead = OmronCardType.ctNone;
			m_AutoEject = pAutoEject;
		}

		/// <summary>
		/// Create an instance of the class
		/// </summary>
		/// <param name="pMainOptionRead">Get track 1 to read</param>
		/// <param name="pSecondOptionRead">Get track 2 to read</param>
		/// <param name="pLastOptionRead">Get track 3 to read</param>
		/// <param name="pAutoEject">Eject</param>
		public OptionReadParams(OmronCardType pMainOptionRead, OmronCardType pSecondOptionRead, OmronCardType pLastOptionRead, bool pAutoEject)
		{
			m_MainOptionRead = pMainOptionRead;

			if (pSecondOptionRead == pMainOptionRead)
				m_SecondOptionRead = OmronCardType.ctNone;
			else
				m_SecondOptionRead = pSecondOptionRead;

			// The last track is compared with the arguments as passed. For example, (A, A, B)
			// gives A, ctNone, B and (A, B, B) gives A, B, ctNone. The main track is never
			// checked, so it may itself be ctNone.
			if (pLastOptionRead == pMainOptionRead || pLastOptionRead == pSecondOptionRead)
				m_LastOptionRead = OmronCardType.ctNone;
			else
				m_LastOptionRead = pLastOptionRead;

			m_AutoEject = pAutoEject;
		}

		#endregion

		/// <summary>
		/// Get option track 1
		/// </summary>
		public OmronCardType MainOptionRead 
		{
			get
			{
				return m_MainOptionRead;
			}
		}

		/// <summary>
		/// Get option track 2
		/// </summary>
		public OmronCardType SecondOptionRead 
		{ 
			get
			{ 
				return m_SecondOptionRead; 
			} 
		}

		/// <summary>
		/// Get option track 3
		/// </summary>
		public OmronCardType LastOptionRead 
		{
			get 
			{ 
				return m_LastOptionRead; 
			} 
		}

		/// <summary>
		/// Get or set auto eject flag
		/// </summary>
		public bool AutoEject 
		{
			get 
			{ 
				return m_AutoEject; 
			} 
			set 
			{ 
				m_AutoEject = value; 
			} 
		}

	}


	/// <summary>
	/// Get the value after an operation (Write, Read, Duplicate)
	/// </summary>
	public class OperationDataResult
	{
		private string m_CardContentsAsString;
		private string m_ExtendedCardContents;

		public string CardContentsAsString
		{
			get
			{
				return m_CardContentsAsString;
			}
			set
			{
				m_CardContentsAsString = value;
			}
		}

		public string ExtendedCardContents
		{
			get
			{
				return m_ExtendedCardContents;
			}
			set
			{
				m_ExtendedCardContents = value;
			}
		}

		public OperationDataResult()
		{
			// The default contents are empty. The two-argument constructor and the setters store
			// null as given.
			m_CardContentsAsString = "";
			m_ExtendedCardContents = "";
		}

		public OperationDataResult(string pStandardCardInfo, string pExtendedCardInfo)
		{
			m_CardContentsAsString = pStandardCardInfo;
			m_ExtendedCardContents = pExtendedCardInfo;
		}
	}

	/// <summary>
	/// Read Card Parameters
	/// </summary>
	public class ReadCardParameters
	{
		private bool m_AutoEject;
		private bool m_ReadExtendedCardData;

		public bool AutoEject
		{
			get
			{
				return m_AutoEject;
			}
			set
			{
				m_AutoEject = value;
			}
		}

		public bool ReadExtendedCardData
		{
			get
			{
				return m_ReadExtendedCardData;
			}
			set
			{
				m_ReadExtendedCardData = value;
			}
		}

		public ReadCardParameters()
		{
			// The defaults are AutoEject on and extended data off; the one-argument constructor
			// also leaves AutoEject on.
			m_ReadExtendedCardData = false;
			m_AutoEject = true;
		}

		public ReadCardParameters(bool pReadExtendedCardData)
		{
			m_ReadExtendedCardData = pReadExtendedCardData;
			m_AutoEject = true;
		}

		/// <summary>
		/// The arguments come in the order (extended, autoEject), the reverse of
		/// WriteCardParameters and DuplicateCardParameters.
		/// </summary>
		public ReadCardParameters (bool pReadExtendedCardData, bool pAutoEject)
		{
			m_ReadExtendedCardData = pReadExtendedCardData;
			m_AutoEject = pAutoEject;
		}
	}

	/// <summary>
	/// Write card parameters
	/// </summary>
	public class WriteCardParameters
	{
		private bool m_AutoEject;
		private bool m_WriteExtendedCardInfo;

		public bool AutoEject
		{
			get
			{
				return m_AutoEject;
			}
			set
			{
				m_AutoEject = value;
			}
		}

		public bool WriteExtendedCardInfo
		{
			get
			{
				return m_WriteExtendedCardInfo;
			}
			set
			{
				m_WriteExtendedCardInfo = value;
			}
		}

		public WriteCardParameters()
		{
			m_AutoEject = true;
			m_WriteExtendedCardInfo = false;
		}

		public WriteCardParameters(bool pAutoEject)
		{
			m_AutoEject = pAutoEject;
			m_WriteExtendedCardInfo = false;
		}

		/// <summary>
		/// The arguments come in the order (autoEject, extended), the reverse of
		/// ReadCardParameters.
		/// </summary>
		public WriteCardParameters(bool pAutoEject, bool pWriteExtendedCardInfo)
		{
			m_AutoEject = pAutoEject;
			m_WriteExtendedCardInfo = pWriteExtendedCardInfo;
		}
	}

	/// <summary>
	/// Duplicate card parameters
	/// </summary>
	public class DuplicateCardParameters
	{
		private bool m_AutoEject;
		private bool m_DuplicateExtendedCardInfo;

		public bool AutoEject
		{
			get
			{
				return m_AutoEject;
			}
			set
			{
				m_AutoEject = value;
			}
		}

		public bool DuplicateExtendedCardInfo
		{
			get
			{
				return m_DuplicateExtendedCardInfo;
			}
			set
			{
				m_DuplicateExtendedCardInfo = value;
			}
		}

		public DuplicateCardParameters()
		{
			m_DuplicateExtendedCardInfo = false;
			m_AutoEject = true;
		}

		/// <summary>
		/// This one-argument form sets the extended flag, whereas the one-argument
		/// WriteCardParameters constructor sets AutoEject.
		/// </summary>
		public DuplicateCardParameters(bool pDuplicateExtendedCardInfo)
		{
			m_DuplicateExtendedCardInfo = pDuplicateExtendedCardInfo;
			m_AutoEject = true;
		}

		public DuplicateCardParameters(bool pAutoEject, bool pDuplicateExtendedCardInfo)
		{
			m_DuplicateExtendedCardInfo = pDuplicateExtendedCardInfo;
			m_AutoEject = pAutoEject;
		}
	}
}
