/*
 * Abstract base for server-card implementations of IBaseServerCard. The configure, encode, decode,
 * duplicate, abort and dispose operations are left abstract. GetVersion, GetOptions and
 * UpdateNumberKeys return false, and the card read, write and duplicate methods return true,
 * unless a subclass overrides them. A subclass reports a result by calling FireOnAsyncDataReady,
 * which raises OnAsyncDataReady on a thread-pool thread, so handlers run after, and apart from,
 * the call that produced the result.
 */
using	Fendevan.Common;

namespace Fendevan.RKCC.Kernel
{
    /// <summary>
    /// Asynchronous class representing a server card.
    /// </summary>
    public abstract class BaseServerCard : IBaseServerCard
    {
        #region IBaseServerCard Members
        public abstract void ConfigParameters(object pObjConfig);

        public abstract bool AsyncEncodeString(InfoClientKeyBase pInfoResa);

        public abstract bool AsyncDecodeString(string pStrSource);
        public abstract bool AsyncDuplicateString(InfoClientKeyBase pInfoResa);

        #region new added function
        public abstract void Abort();
        public abstract void Dispose();
        #region GetVersion
        #endregion
        /// <summary>
        /// Returns false unless a subclass overrides it, so callers get false from any
        /// implementation that does not supply this query.
        /// </summary>
        public virtual bool GetVersion()
        {
            return false;
        }
        #region GetOptions
        #endregion
        public virtual bool GetOptions()
        {
            return false;
        }
        #region UpdateNumberKeys
        #endregion
        /// <summary>
        /// The arguments are ignored here, and false is returned until a subclass supplies the
        /// operation.
        /// </summary>
        public virtual bool UpdateNumberKeys(string pTransactionId, byte pNumberKeys)
        {
            return false ;
        }
        #endregion
        #region ReadCardInfo
        #endregion
        /// <summary>
        /// Unlike the query methods above, this default and the two below return true without
        /// touching a card.
        /// </summary>
        public virtual bool ReadCardInfo(bool pAutoEject)
        {
             return true;
        }
        #region WriteInfoOnCard
        #endregion
        public virtual bool WriteInfoOnCard(object WriteCardOptions,object InformationToWrite)
        {
            return true;
        }
        #region DuplicateCard
        #endregion
        public virtual bool DuplicateCard(object DuplicateCardOptions,object InformationToWrite)
        {
            return true;
        }
        #endregion

        public event AsyncDataReadyEvent OnAsyncDataReady ;
		/// <summary>
		/// It uses to fire an event of drop in the main client logic.
        /// A delegate a used to make it asynchron.
		/// </summary>
		/// <param name="e">arguments to drop.</param>
		protected virtual void FireOnAsyncDataReady(EventArgsDataReady e)
        {
			FireEventDelegate fireOnMyEvent = new FireEventDelegate(AsyncFireEvent);
			// BeginInvoke queues AsyncFireEvent on a thread-pool thread and returns at once, so
			// the subclass continues before any handler has run.
			fireOnMyEvent.BeginInvoke(e,null,null);
		}

        private delegate void FireEventDelegate(EventArgsDataReady e);

        /// <summary>
        /// Runs on the thread-pool thread started by FireOnAsyncDataReady and passes this object as
        /// the sender.
        /// </summary>
        private void AsyncFireEvent(EventArgsDataReady e)
        {
            // With no subscribers the event is null, and this check makes raising it a no-op.
            if(OnAsyncDataReady != null)
                OnAsyncDataReady(this,e);
        }

        #region IBaseServerCard Members


        /// <summary>
        /// Write-only, so each subclass decides where the trace object is kept and how it is used.
        /// </summary>
        public abstract ASTraces Log
        {
            set;
        }

        #endregion
    }
}
