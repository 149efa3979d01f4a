using System;
using System.Threading;
using Fendevan.Common;

namespace Fendevan.RKCA.Kernel
{ 

    /// <summary>
    /// Classe de base des antennes
    /// </summary>
    public abstract class BaseAntenna : IAntenna, IDisposable
    {
        public const string PREFIX_LOG = "ANT";
        public const string NAME_ANT = "BaseAntenna";

        #region Mbrs
        protected ActiveOperationAntenna m_ActiveOperation;
   
        /// <summary>
        /// Le fichier de LOG
        /// </summary>
        protected ASTraces m_pLogFile;
        /// <summary>
        /// Le conteneur d'erreur
        /// </summary>
        protected ErrorHolder m_Error;
        
        /// <summary>
        /// TimeOut de l'appel au driver (Mode Bloquant)
        /// </summary>
        protected  int m_FunctionTimeOut;
        /// <summary>
        /// TimeOut des function appelées par le driver (Mode Asynchrone)
        /// </summary>
        protected  int m_CallTimeOut;

        #endregion

        //-------------------------------------------------
        #region Evénements

        # region GESTION DE l'Event DEVICE

        /// <summary>
        /// Event levé lorsque l'antenne souhaite propager des messages d'informations
        /// </summary>
        public event MessageEvent OnMessage;

        /// <summary>
        /// Méthode permettant de lever un évènement MessageEvent, en appelant toutes les méthodes déclarées en tant 
        /// que gestionnaire de l'Event OnMessage
        /// </summary>
        ///<param name="e">paramètre de type EventArgsMessage contenant le message d'information</param>
        protected void FireMessageEvent(EventArgsMessage e)
        {
            // Handlers run synchronously on the calling thread. If one throws, the rest are
            // skipped and the exception reaches the caller of FireMessageEvent.
            if (OnMessage != null)
                OnMessage(this, e); // pour chaque gestionnaire déclaré l'appeler et lui envoyer e
        }
        # endregion GESTION DE l'Event DEVICE
        
        #region GESTION DE l'Event LECTURE de CARTE

        /// <summary>
        /// Event levé lorsque l'antenne souhaite changer l'image affichée
        /// </summary>
        public event ImageChangeEventDevice OnImageEvent;

        /// <summary>
        /// Méthode permettant de lever un évènement ImageChangeEventDevice, en appelant toutes les méthodes déclarées 
        /// en tant que gestionnaire de l'Event OnImageEvent
        /// </summary>
        ///<param name="e">paramètre de type ImageEventArgsDevice contenant le mode d'image en cours</param>
        protected void FireImageEvent(ImageEventArgsDevice e)
        {
            // Same synchronous raise as FireMessageEvent. With no subscriber, the image change is
            // silently dropped.
            if (OnImageEvent != null)
                OnImageEvent(this, e); // pour chaque gestionnaire déclaré l'appeler et lui envoyer e
        }

        

        #endregion

        #region GESTION DE l'Event RESULT DATA
        /// <summary> 
        /// Event levé pour transmettre le résultat d'une opération de l'antenne
        /// </summary>
        public event ResultDataEvent OnResultData;

        /// <summary>
        /// Méthode permettant de lever un évènement ResultDataEvent, en appelant toutes les méthodes déclarées en tant 
        /// que gestionnaire de l'Event OnResultData
        /// </summary>
        ///<param name="e">paramètre de type EventArgsResultData contenant le résultat de l'opération</param>
        protected void FireResultDataEvent(EventArgsResultData e)
        {
            // Results are delivered only through this event. With no subscriber, the outcome of an
            // operation is lost.
            if (OnResultData != null)
                OnResultData(this, e); // pour chaque gestionnaire déclaré l'appeler et lui envoyer e
        }

        #endregion
        //-------------------------------------------------
        /// <summary>
        /// TimeOut de l'appel au driver (Mode Bloquant)
        /// </summary>
        public  int FunctionTimeOut
        {
            // Stored in milliseconds but exposed in seconds. Reading truncates, so 5500 ms reads
            // as 5. Setting 5 stores 5000. Values above 2147483 overflow the int multiplication.
            get { return m_FunctionTimeOut / 1000; }
            // The caller passes seconds. The multiplication converts them to the milliseconds kept
            // in the field.
            set { m_FunctionTimeOut = value * 1000; }
        }
        /// <summary>
        /// TimeOut des function appelées par le driver (Mode Asynchrone)
        /// </summary>
        public  int CallTimeOut
        {
            // Same conversion as FunctionTimeOut: stored in milliseconds, read back in whole
            // seconds.
            get { return m_CallTimeOut / 1000; }
            set { m_CallTimeOut = value * 1000; }
        }

        /// <summary>
        /// Read-only from outside. Only derived classes change the current operation, through
        /// m_ActiveOperation.
        /// </summary>
        public ActiveOperationAntenna ActiveOperation
        {
            get { return m_ActiveOperation; }
        }
        #endregion
        //-----------------------------------------------
        #region Langage Management

        /// <summary>
        /// prefixe du fichier de langue
        /// </summary>
        protected string m_PrefixLang = "en";

        #endregion Langage Management

        public BaseAntenna()
        {
            // No operation is in progress until a derived class sets one.
            m_ActiveOperation = ActiveOperationAntenna.None;
        }
    
        //---------------------
        #region Implémentation IAntenna

        /// <summary>
        /// Read data from the card
        /// </summary>
        /// <param name="options">read options</param>
        /// <returns>true</returns>
        public virtual bool ReadData(object options)
        {
            // Captures the calling thread's UI language, such as "fr", for message lookup.
            // Overrides must call the base method to refresh it.
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
           return true;
        }

        /// <summary>
        /// write data to the RFID card
        /// </summary>
        /// <param name="options">write options</param>
        /// <returns>true</returns>
        public virtual bool WriteData(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }
  
        #endregion
        //---------------------
        #region Implementation IDevice

        /// <summary>
        /// Read an NFC tag
        /// </summary>
        /// <param name="options">read options</param>
        /// <returns>true</returns>
        public virtual bool ReadNFCTag(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }

        /// <summary>
        /// Write an NFC tag
        /// </summary>
        /// <param name="options">write options</param>
        /// <returns>true</returns>
        public virtual bool WriteNFCTag(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }

        /// <summary>
        /// Detect the removal of an NFC tag
        /// </summary>
        /// <param name="options">detection options</param>
        /// <returns>true</returns>
        public virtual bool DetectNFCTagRemoval(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }

        /// <summary>
        /// Switch the antenna off
        /// </summary>
        /// <returns>true</returns>
        public virtual bool SwitchOff()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }

        /// <summary>
        /// Get the version of the antenna
        /// </summary>
        /// <returns>true</returns>
        public bool GetVersion()
        {
            // Not virtual, so a derived class can only hide it with new. Calls through a
            // BaseAntenna reference always run this body.
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName; 
            return true;
        }

        #endregion
        //---------------------
        #region Implementation IManagedDevice

        /// <summary>
        ///		Free the device and all connected resources
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Indicates whether the device is no more available (switched off).
        /// </summary>
        public virtual bool IsSwitchedOff
        {
            // The base antenna never reports itself as switched off. Derived classes override this
            // to expose the real state.
            get { return false; }
        }


        #endregion
    }
}
