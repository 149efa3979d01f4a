/*
 * Defines the shared contract for card encoder devices: the IEncoder interface of card-handling
 * operations, event delegates, and the abstract BaseEncoder. BaseEncoder's virtual operations only
 * record the calling thread's UI language code and return a fixed flag, so subclasses override
 * them. When the antenna is set to be controlled by the antenna module instead of the encoder,
 * CreateAntenna loads an antenna class by reflection and subscribes to its result event.
 * Antenna_OnResultData then reshapes each antenna result according to m_ActiveOperation and raises
 * it again through OnResultData. m_pLogFile is never set here, yet CreateAntenna and
 * Antenna_OnResultData write to it without a null check, so a subclass must assign it first.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Text;

using Fendevan.Common;
using Fendevan.Communication;
using Fendevan.RKCA.Kernel;

namespace Fendevan.RKCE.Kernel
{
    #region Common 
    public enum ImageModeDevice
    {
        Insert,
        Process,
        Eject
    }
    public delegate void MessageEvent(object sender, EventArgsMessage e);
    public delegate void ImageChangeEventDevice(object sender, ImageEventArgsDevice e);
    public delegate void ResultDataEvent(object sender, EventArgsResultData e);
    /// <summary>
    /// Unlike MessageEvent, ImageChangeEventDevice and ResultDataEvent, this delegate and
    /// DisableAbort carry no sender argument, so handlers cannot tell which encoder raised them.
    /// </summary>
    public delegate void CardIsInPositionEvent(EventArgs e);
    public delegate void DisableAbort(EventArgs e);
    #endregion

    #region Encoder interface
    public interface IEncoder : IDisposable
	{
        bool ReadCard(object options);
        bool SwallowCard();
        bool WriteCard(object options);
        bool GetCardFromStacker();
        bool DuplicateCard(object options);
        bool DuplicateCard();
        bool IsCardInside { get; }
        bool LightON();
        bool LightOFF();
        bool ForwardEject();
        bool ForwardEjectTotal();
        bool BackwardEject();
        bool GetVersion();
        bool ClearEncoder();
        bool BreakRead();
        bool IsKeyOperation { get; set; }
	}
    /// <summary>
    /// Antenna_OnResultData reads the current value to decide how an antenna reply is packaged, and
    /// it is also attached to every forwarded result.
    /// </summary>
    public enum ActiveOperationEncoder
    {
        None,
        LightON,
        LightOFF,
        Version,
        ForwardEject,
        ForwardEjectTotal,
        BackwardEject,
        ClearOmron,
        ReadCard,
        WriteCard,
        DuplicateCard,
        GetCardFromStacker,
        SwallowCard,
        GetVersion,
        UnstackEjectSequence
    }
    /// <summary>
    /// With EncoderModule, CreateAntenna creates nothing and returns true; with AntennaModule, it
    /// loads a separate antenna object.
    /// </summary>
    public enum AntennaControler
    {
        AntennaModule,
        EncoderModule
    }
	#endregion

  	#region Class Base Encoder
    /// <summary>
	/// Template de base : General purpose : Methods which is used by logical module. !!! NO USER INTERFACE 
	/// </summary>
	public abstract class BaseEncoder : IDisposable, IEncoder
    {
        #region Members
        /// <summary>
        /// The constructor sets this to None; nothing else in this class changes it, so subclasses
        /// must set it for antenna replies to be mapped.
        /// </summary>
        protected ActiveOperationEncoder    m_ActiveOperation;
        protected ASTraces                  m_pLogFile;
        protected ErrorHolder               m_Error;
        /// <summary>
        /// Held in milliseconds; the FunctionTimeOut property reads and writes it in seconds.
        /// </summary>
        protected int                       m_FunctionTimeOut;
        protected int                       m_CallTimeOut;
        protected BaseAntenna               m_Antenna = null;
        protected AntennaControler          m_AntennaIsControledBy;
        protected AntennaAccessLibrary      m_AntennaLibrary;
        protected ConfigBaseAntenna         m_AntennaSettings;
        protected bool                      m_IsKeyOperation;
        #endregion

        #region Constructors
        public BaseEncoder()
        {
            m_ActiveOperation = ActiveOperationEncoder.None;
            m_AntennaIsControledBy = AntennaControler.EncoderModule;
        }
        #endregion

        #region Events
        public event MessageEvent                   OnMessage;
        protected void FireMessageEvent(EventArgsMessage e)
        {
            if (OnMessage != null) OnMessage(this, e);
        }
        public event ImageChangeEventDevice OnImageEvent;
        protected void FireImageEvent(ImageEventArgsDevice e)
        {
            if (OnImageEvent != null) OnImageEvent(this, e);
        }
        public event DisableAbort OnDisableAbort;
        protected void FireDisableAbort(EventArgs e)
        {
            if (OnDisableAbort != null) OnDisableAbort(e);
        }
        public event ResultDataEvent OnResultData;
        protected void FireResultDataEvent(EventArgsResultData e)
        {
            if (OnResultData != null) OnResultData(this, e);
        }
        public event CardIsInPositionEvent OnCardInPosition;
        protected void FireCardInPositionEvent(EventArgs e)
        {
            if (OnCardInPosition != null) OnCardInPosition(e);
        }
        public abstract void Dispose();
        #endregion

        #region Properties

        /// <summary>
        /// Seconds are multiplied by 1000 when stored and divided back when read, with integer
        /// truncation: setting 5 stores 5000, while a stored 2500 reads as 2.
        /// </summary>
        public int FunctionTimeOut
        {
            get
            {
                return m_FunctionTimeOut / 1000;
            }
            set
            {
                m_FunctionTimeOut = value * 1000;
            }
        }
        /// <summary>
        /// Uses the same seconds-to-milliseconds conversion as FunctionTimeOut, on m_CallTimeOut.
        /// </summary>
        public int CallTimeOut
        {
            get
            {

                return m_CallTimeOut / 1000;
            }
            set
            {
                m_CallTimeOut = value * 1000;
            }
        }

        /// <summary>
        /// Read-only from outside; only derived classes can change the operation through
        /// m_ActiveOperation.
        /// </summary>
        public ActiveOperationEncoder ActiveOperation
        {
            get { return m_ActiveOperation; }
        }

        public AntennaControler AntennaIsControledBy
        {
            get
            {
                return m_AntennaIsControledBy;
            }
            set
            {
                m_AntennaIsControledBy = value;
            }
        }
        public AntennaAccessLibrary AntennaLibrary
        {
            get
            {
                return m_AntennaLibrary;
            }
            set
            {
                m_AntennaLibrary = value;
            }
        }
        public ConfigBaseAntenna AntennaSettingsUsed
        {
            get
            {
                return m_AntennaSettings;
            }
            set
            {
                m_AntennaSettings = value;
            }
        }

        public BaseAntenna Antenna
        {
            get
            {
                return m_Antenna;
            }
            set
            {
                m_Antenna = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts as "en". Each virtual operation below overwrites it with the calling thread's UI
        /// culture two-letter code, for example "fr" under a French UI culture.
        /// </summary>
        protected string m_PrefixLang = "en";
        public const string PREFIX_LOG = "ENC";
        public const string NAME_ENC = "BaseEncoder";

        public virtual bool IsKeyOperation
        {
            get
            {
                return m_IsKeyOperation;
            }
            set
            {
                m_IsKeyOperation = value;
            }
        }
        /// <summary>
        /// Base behaviour: records the language code and reports success without doing any card
        /// work.
        /// </summary>
        public virtual bool ReadCard(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        /// <summary>
        /// Unlike ReadCard, the base returns false, so an encoder that does not override this
        /// reports the operation as failed.
        /// </summary>
        public virtual bool SwallowCard()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return false;
        }
        public virtual bool WriteCard(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        /// <summary>
        /// Returns false in the base, like SwallowCard.
        /// </summary>
        public virtual bool GetCardFromStacker()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return false;
        }
        public virtual bool DuplicateCard(object options)
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        /// <summary>
        /// The parameterless overload returns false, while the overload taking options returns
        /// true.
        /// </summary>
        public virtual bool DuplicateCard()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return false;
        }

        /// <summary>
        /// Always false in the base, so callers see no card unless a subclass overrides it.
        /// </summary>
        public virtual bool IsCardInside
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Not part of IEncoder; callers can only reach it through a BaseEncoder reference.
        /// </summary>
        public virtual bool IsCardInsideOrOnExit
        {
            get
            {
                return false;
            }
        }
        public virtual bool LightON()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return true;
        }
        public virtual bool LightOFF()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return true;
        }
        public virtual bool ForwardEject()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return true;
        }
        public virtual bool ForwardEjectTotal()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            return true;
        }
        public virtual bool BackwardEject()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        public virtual bool GetVersion()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        public virtual bool ClearEncoder()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        public virtual bool BreakRead()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        /// <summary>
        /// Not declared in IEncoder; this method and StopUnstackEjectSequence are available only
        /// through BaseEncoder.
        /// </summary>
        public virtual bool StartUnstackEjectSequence()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }
        public virtual bool StopUnstackEjectSequence()
        {
            m_PrefixLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            return true;
        }

        /// <summary>
        /// Unsubscribes before disposing, so the disposed antenna no longer holds a handler into
        /// this encoder. Setting the field to null makes a second call do nothing and lets
        /// CreateAntenna build a fresh antenna.
        /// </summary>
        protected virtual void DisposeAntenna()
        {
            if (m_Antenna != null)
            {
                m_Antenna.OnResultData -= new Fendevan.RKCA.Kernel.ResultDataEvent(Antenna_OnResultData);
                m_Antenna.Dispose();
                m_Antenna = null;
            }
        }
        /// <summary>
        /// Returns true without loading anything when the encoder controls the antenna. Returns
        /// false if the library or the settings are missing. Otherwise it loads the assembly file
        /// and creates the class named by ClassInfo. Any exception raised while loading, creating
        /// or subscribing is logged and turned into false.
        /// </summary>
        public virtual bool CreateAntenna()
        {
            Assembly        antennaAssembly;

            if (AntennaIsControledBy == AntennaControler.EncoderModule)
            {
                m_pLogFile.Write(string.Empty, "No need to instantiate the antenna module. It is controlled by the encoder.");

                return true;
            }
            if (AntennaLibrary == null || AntennaSettingsUsed == null)
            {
                m_pLogFile.WriteError(string.Empty, "AntennaLibrary and AntennaSettings cannot be NULL!");

                return false;
            }
            try
            {
                antennaAssembly = Assembly.LoadFrom(AntennaLibrary.AssemblyName);

                // Passing true as ignoreCase matches ClassInfo without regard to case. The
                // settings object is the only constructor argument. If no type matches, the cast
                // yields null, and the subscription on the next line throws; the catch block turns
                // that into false.
                m_Antenna = (BaseAntenna)antennaAssembly.CreateInstance(
                    AntennaLibrary.ClassInfo,
                    true,
                    BindingFlags.CreateInstance,
                    null,
                    new object[] { AntennaSettingsUsed },
                    null,
                    null);

                m_Antenna.OnResultData += new Fendevan.RKCA.Kernel.ResultDataEvent(Antenna_OnResultData);
            }
            catch (Exception ex)
            {
                m_pLogFile.WriteException(string.Empty, ex);

                return false;
            }
            return true;
        }
        /// <summary>
        /// Calls Antenna without a null check, so CreateAntenna must have succeeded or Antenna must
        /// have been assigned first.
        /// </summary>
        protected virtual bool ReadDataWithAntenna(object options)
        {
            return Antenna.ReadData(options);
        }
        /// <summary>
        /// Has the same precondition as ReadDataWithAntenna: Antenna must already be set.
        /// </summary>
        protected virtual bool WriteDataWithAntenna(string textToWrite)
        {
            return Antenna.WriteData(textToWrite);
        }
        /// <summary>
        /// Translates one antenna notification into exactly one OnResultData event, tagged with the
        /// current m_ActiveOperation.
        /// </summary>
        protected virtual void Antenna_OnResultData(object sender, object e)
        {
            object                                  data = null;
            Fendevan.RKCA.Kernel.EventArgsResultData  antennaResult;
            OmrResultInfoTrack[]                    info;
            string                                  sError;
            
            // This is the RKCA kernel's result type, not this namespace's type of the same name,
            // so it is qualified explicitly.
            if (e is Fendevan.RKCA.Kernel.EventArgsResultData)
            {
                antennaResult = ((Fendevan.RKCA.Kernel.EventArgsResultData)e);
                if (antennaResult.Content is System.Exception)
                {
                    // Exceptions are logged and then forwarded unchanged as the result data.
                    m_pLogFile.WriteException(string.Empty, (Exception)antennaResult.Content);

                    data = antennaResult.Content;
                }
                else if (antennaResult.Content is string)
                {
                    m_pLogFile.Write(string.Empty, "Received info from the antenna: " + antennaResult.Content.ToString());
                    // For reads and swallows, the string is wrapped in a one-element RFID track
                    // array marked as not failed. For writes and duplicates, the raw string is
                    // forwarded. For any other operation, data stays null.
                    if (m_ActiveOperation == ActiveOperationEncoder.ReadCard || m_ActiveOperation == ActiveOperationEncoder.SwallowCard)
                    {
                        info = new OmrResultInfoTrack[1];
                        info[0] = new OmrResultInfoTrack(OmronCardType.ctRFID);
                        info[0].Result = antennaResult.Content.ToString();
                        info[0].FailOnProcess = false;
                        data = info;
                    }
                    else if (m_ActiveOperation == ActiveOperationEncoder.WriteCard || m_ActiveOperation == ActiveOperationEncoder.DuplicateCard)
                    {
                        data = antennaResult.Content.ToString();
                    }

                }
                else if (antennaResult.Content == null)
                {
                    // Error cases also forward a string, so during WriteCard or DuplicateCard a
                    // reply and an error message both arrive as strings.
                    sError = "Received a NULL response from the antenna.";
                    m_pLogFile.WriteError(string.Empty, sError);

                    data = sError;
                }
                else
                {
                    sError = "Received an invalid response from the antenna: " + antennaResult.Content.ToString();
                    m_pLogFile.WriteError(string.Empty, sError);

                    data = sError;
                }
            }
            else
            {
                // Reached when the argument is not the antenna's result type at all, for example a
                // plain object from another source.
                sError = "Received an invalid argument type from the antenna: " + e.ToString();
                m_pLogFile.WriteError(string.Empty, sError);

                data = sError;
            }

            // Raised on every path, including errors, so subscribers always receive one result per
            // antenna notification.
            FireResultDataEvent(new EventArgsResultData(data, m_ActiveOperation));
        }
        #endregion
    }
    #endregion
}
