using System;

using Fendevan.Common;

namespace Fendevan.RKCC.Kernel
{
   /// <summary>
   /// Log de remplacement : écrit dans l'ASTraces fourni, ne fait rien tant qu'aucun n'est fourni.
   /// </summary>
   public class SmartLog
   {
      private ASTraces m_Log = null;

      public SmartLog()
      {
      }

      /// <summary>
      /// Trace utilisée.
      /// </summary>
      public ASTraces Log
      {
         get { return m_Log; }
         set { m_Log = value; }
      }

      public void Write(string pMethod, string pMsg)
      {
         if (m_Log != null)
            m_Log.Write(pMethod, pMsg);
      }

      public void WriteError(string pMethod, string pMsg)
      {
         if (m_Log != null)
            m_Log.WriteError(pMethod, pMsg);
      }

      public void WriteException(string pMethod, string pMsg)
      {
         if (m_Log != null)
            m_Log.WriteException(pMethod, pMsg);
      }

      public void WriteException(string pMethod, Exception pEx)
      {
         if (m_Log != null)
            m_Log.WriteException(pMethod, pEx);
      }

      public void WriteStart(string pMethod)
      {
         if (m_Log != null)
            m_Log.WriteStart(pMethod);
      }
   }
}
