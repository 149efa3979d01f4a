/*
 * Contract for a server-card implementation: configuration, asynchronous encode, decode and
 * duplicate requests, optional queries, card operations, abort and disposal. BaseServerCard
 * implements it and delivers results through OnAsyncDataReady. Log is write-only, so callers hand
 * in a trace object but cannot read it back.
 */
using System;
using Fendevan.Common;
using Fendevan.RKCE.Kernel;//c'est moche!

namespace Fendevan.RKCC.Kernel
{
	public interface IBaseServerCard : System.IDisposable
	{
		void ConfigParameters( object pObjConfig);

		bool AsyncEncodeString( InfoClientKeyBase pInfoResa);

		bool AsyncDecodeString( string pStrSource);

		bool AsyncDuplicateString( InfoClientKeyBase pInfoResa );

		#region add new functions
		bool GetVersion();

		bool GetOptions();

		bool UpdateNumberKeys(string pTransactionId,byte pNumberKeys);

		bool ReadCardInfo(bool pAutoEject);

		bool WriteInfoOnCard(object WriteCardOptions,object InformationToWrite);

        bool DuplicateCard(object DuplicateCardOptions, object InformationToWrite);

        void Abort();
        #endregion

        event AsyncDataReadyEvent OnAsyncDataReady;

        ASTraces Log { set; }

        
    }
}
