/*
 * Records the error state of one operation and echoes each error, warning or text to a trace sink.
 * A static table maps prefixes to ASTraces objects registered by RegisterTrace. Every Fill method
 * looks up the trace under this instance's key and falls back to the main trace set through
 * InternalTraces; if neither exists, it writes nothing. The table and the main trace are shared by
 * all instances, so registering, unregistering or clearing affects every holder.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Drawing;

namespace Fendevan.Common
{	
	public class ErrorHolder
	{		
		// Table des traces
		private static Hashtable	m_AllTraces;	

		// Fichier de trace principal
		private static ASTraces		m_TracePrinc;	

		static ErrorHolder()
		{
			m_AllTraces = new Hashtable();
			m_TracePrinc = null;
		}
	
		public ErrorHolder()
		{
			m_bError = false;
			m_KeyTrace = m_strError = "";
			m_iLevel = ERRORLEVELS.LEVELNONE;
		}

		/// <summary>
		/// The key picks which registered trace receives this holder's messages.
		/// </summary>
		public ErrorHolder(string pKeyTrace)
		{
			m_bError = false;
			m_strError = "";
			m_KeyTrace = pKeyTrace;
			m_iLevel = ERRORLEVELS.LEVELNONE;
		}


		/// <summary>
		/// Empties only the prefix table; the main trace stays set.
		/// </summary>
		public static void Clear()
		{
			m_AllTraces.Clear();
		}

		/// <summary>
		/// Ignores a null trace or a null prefix, and a second trace with the same prefix replaces
		/// the first.
		/// </summary>
		public static void RegisterTrace(ASTraces pTrace)
		{
			if ((pTrace == null) || pTrace.Prefixe == null)
				return;

			if (m_AllTraces[pTrace.Prefixe] != null)
				m_AllTraces[pTrace.Prefixe] = pTrace;
			else
				m_AllTraces.Add(pTrace.Prefixe, pTrace);
		}

		public static void UnRegisterTrace(string pPrefixe)
		{
			if (pPrefixe != null)
				m_AllTraces.Remove(pPrefixe);
		}
	
		public static ASTraces InternalTraces
		{
			get
			{
				return m_TracePrinc ;
			}
		
			set
			{
				m_TracePrinc = value;
			}
		}

		public void FillWithException(Exception ErrorEx)
		{
			FillWithException(ErrorEx, ERRORLEVELS.LEVEL1);
		}

		/// <summary>
		/// A null exception still marks an error, but with a fixed message in place of its text.
		/// </summary>
		public void FillWithException(Exception ErrorEx, ERRORLEVELS Level)
		{
			m_iLevel = Level;
			m_bError = true;

			if(ErrorEx != null)
				m_strError = ErrorEx.Message;
			else
				m_strError = "Unknown exception occured!";

			ASTraces tr = (ASTraces)m_AllTraces[m_KeyTrace];
			if (tr == null)
				tr = m_TracePrinc;

			if (tr != null)
				tr.WriteException( "", m_strError );
		}

		public void FillWithError(string Error)
		{
			FillWithError(Error, ERRORLEVELS.LEVEL1);
		}

		public void FillWithError(string Error, ERRORLEVELS Level)
		{
			m_iLevel = Level;
			m_bError = true;
			m_strError = Error;

			ASTraces tr = (ASTraces)m_AllTraces[m_KeyTrace];
			if (tr == null)
				tr = m_TracePrinc;

			if (tr != null)
				tr.WriteError("", m_strError);
		}

		/// <summary>
		/// Also sets the error flag, so Error reads true after a warning just as after an error.
		/// </summary>
		public void FillWithWarning(string Error, ERRORLEVELS Level)
		{
			m_iLevel = Level;
			m_bError = true;
			m_strError = Error;

			ASTraces tr = (ASTraces)m_AllTraces[m_KeyTrace];
			if (tr == null)
				tr = m_TracePrinc;

			if (tr != null)
				tr.WriteWarning("", m_strError);
		}

		/// <summary>
		/// Writes text only; the error flag, level and message are left unchanged.
		/// </summary>
		public void FillWithString(string strText)
		{
			ASTraces tr = (ASTraces) m_AllTraces[m_KeyTrace];
			if (tr == null)
				tr = m_TracePrinc;
			
			if (tr != null)
				tr.Write( "", strText);
		}

        public void FillWithColor(string strText, Color color)
        {
            ASTraces tr = (ASTraces)m_AllTraces[m_KeyTrace];
            if (tr == null)
                tr = m_TracePrinc;

            if (tr != null)
                tr.Write( "", strText, color );
      }

		private ERRORLEVELS	m_iLevel;
		public ERRORLEVELS ErrorLevel
		{
			get
			{
				return m_iLevel;
			}
			set
			{
				m_iLevel = value;
			}
		}

		private bool	m_bError;
		public bool Error
		{
			get
			{
				return m_bError ;
			}
			// Only false is acted on, and it resets level, message and flag together; assigning
			// true does nothing.
			set
			{
				if (value == false)
				{
					m_iLevel = ERRORLEVELS.LEVELNONE;
					m_strError = "";
					m_bError = false;
				}
			}
		}

		private string	m_strError;
		private string	m_KeyTrace;

		public string ErrorMessage
		{
			get
			{
				// Returns an empty string whenever no error is flagged, even if a message was
				// stored earlier.
				if (m_bError) 
					return m_strError;
				return "";
			}
		}
	}
}
