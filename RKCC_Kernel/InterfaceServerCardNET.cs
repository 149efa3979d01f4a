/*
 * Bridges a card server and an encoder device, both loaded by reflection, and turns their
 * asynchronous callbacks into one set of completion events for callers. A static configuration
 * says whether the encoder module or the key server module drives the hardware, and every command
 * and callback switches on that setting. In encoder mode a write runs: caller, then server encodes
 * the string, then AsyncDataReady, then the encoder writes tracks, then OnResultData, then
 * EndWrite. In the same mode a read runs: encoder reads tracks, then the server decodes the main
 * track, then AsyncDataReady, then EndRead. In key server mode a command feeds a card and records
 * m_ActiveOperation, and OnCardInPosition later asks the server to read, write or duplicate. The
 * fields m_InfoEncode, m_InfoToWrite, m_ResultReadWrite, m_AutoEject and m_ActiveOperation carry
 * state from a request to its callbacks, and each new request overwrites them.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;
using System.Threading;

using Fendevan.Common;
using Fendevan.RKCC.Kernel;
using Fendevan.RKCE.Kernel;
using ConfigBaseAntenna = Fendevan.RKCA.Kernel.ConfigBaseAntenna;

namespace Fendevan.RKCC.Kernel
{
   /// <summary>
   /// Classe commçant les operations avec le server(Test Model,Server KABA Modular Classic)
   /// </summary>
   public class InterfaceServerCardNET : IDisposable
   {
      #region Constantes
      // Prefixe nom fichier
      private const string PREFIX_STRSVR = "KEY";
      // Nom du serveur
      private const string NAME_SVR = "InterfServCard";
      #endregion
      #region Attributs
      /// <summary>
      /// Configuation pour l'accés
      /// aux server,devices.
      /// </summary>
      private RoomKeyAccessLibrary m_ConfigRKAL;

      // Configration chargé au démarrée de l'aplication
      private static InterfaceServerCardCfg m_Config = new InterfaceServerCardCfg();

      // Encodeur utilise
      private BaseEncoder m_Encoder;

      // Serveur utilise
      private IBaseServerCard m_Server;

      // Instance disposed
      private bool m_disposed = false;

      // Log de remplacement
      private SmartLog m_Log;

      /// <summary>
      /// Request being encoded or duplicated in encoder mode. It is read back when the server's
      /// encoded string arrives, to add the extra ISO tracks and the key count. While it is still
      /// null, the result handlers report an internal error instead of writing.
      /// </summary>
      private InfoEncodeKey m_InfoEncode = null;
      /// <summary>
      /// Most recent track array from the encoder, stored both by a read result and by
      /// SignalResult. A later server decode result merges the successful tracks from it into the
      /// client key data.
      /// </summary>
      private OmrResultInfoTrack[] m_ResultReadWrite = null;

      /// <summary>
      /// Translated UNABLE_PROCESS text, looked up once at construction in the UI language current
      /// at that moment. It is shown through OnMessageOmron whenever a result cannot be handled.
      /// </summary>
      private string msg_UNABLE_PROCESS;
      #endregion
      #region Evenements
      #region GetVersion
      /// <summary>
      /// Raised when the server answers GetVersion, or with an error text when that answer is
      /// invalid. It is separate from EndEncoderVersionEvent, which reports the encoder's own
      /// version.
      /// </summary>
      public event GetVersionEnd EndGetVersionEvent;
      private void FireEndGetVersion(EventArgsDataReady e)
      {
         // Every Fire method checks for subscribers first, so a completion with no handler
         // attached is dropped. Handlers run synchronously on the thread that delivered the server
         // or encoder callback.
         if (EndGetVersionEvent != null)
            EndGetVersionEvent(e);
      }
      #endregion
      #region EncoderVersion
      /// <summary>
      /// Raised from encoder results whose operation is GetVersion, which follow a read of the
      /// EncoderVersion property.
      /// </summary>
      public event EncoderVersionEnd EndEncoderVersionEvent;
      private void FireEndEncoderVersion(EventArgsDataReady e)
      {
         if (EndEncoderVersionEvent != null)
            EndEncoderVersionEvent(e);
      }
      #endregion
      #region GetOptions
      /// <summary>
      /// Raised when the server returns StayOptions for a GetOptions call, or with an error text
      /// when the result has the wrong type.
      /// </summary>
      public event GetOptionsEnd EndGetOptionsEvent;
      private void FireEndGetOptions(EventArgsDataReady e)
      {
         if (EndGetOptionsEvent != null)
            EndGetOptionsEvent(e);
      }
      #endregion
      #region UpdateNumberKeys
      /// <summary>
      /// Raised when the server returns a bool for UpdateNumberKeys, or with an error text
      /// otherwise.
      /// </summary>
      public event UpdateNumberKeysEnd EndUpdateNumberKeysEvent;
      private void FireEndUpdateNumberKeys(EventArgsDataReady e)
      {
         if (EndUpdateNumberKeysEvent != null)
            EndUpdateNumberKeysEvent(e);
      }
      #endregion
      #region Write
      /// <summary>
      /// Raised for a WriteCard request with the server result, "OK" or an error text, depending on
      /// which controller drives the encoder.
      /// </summary>
      public event CardWriteEnd EndWriteEvent;
      private void FireEndWrite(EventArgsDataReady e)
      {
         if (EndWriteEvent != null)
            EndWriteEvent(e);
      }
      #endregion
      #region Read
      /// <summary>
      /// Raised for ReadCard completions on both controller paths, including failures, which carry
      /// an error text.
      /// </summary>
      public event CardReadEnd EndReadEvent;
      private void FireEndRead(EventArgsDataReady e)
      {
         if (EndReadEvent != null)
            EndReadEvent(e);
      }
      #endregion
      #region Duplicate
      /// <summary>
      /// Raised for DuplicateCard completions, built the same way as the write completions.
      /// </summary>
      public event CardDuplicateEnd EndDuplicateEvent;
      private void FireEndDuplicate(EventArgsDataReady e)
      {
         if (EndDuplicateEvent != null)
            EndDuplicateEvent(e);
      }
      #endregion
      #region CardIsOut
      /// <summary>
      /// Raised when the encoder reports an eject. In encoder mode it is also raised for any
      /// encoder result that is not a read, write, duplicate, stacker or version result.
      /// </summary>
      public event CardIsOut CardIsOutEvent;
      private void FireCardIsOut(EventArgsDataReady e)
      {
         if (CardIsOutEvent != null)
            CardIsOutEvent(e);
      }
      #endregion
      #region DisableCancel
      /// <summary>
      /// Relays the encoder's OnDisableAbort unchanged.
      /// </summary>
      public event DisableCancel DisableCancelEvent;
      private void FireDisableCancel(EventArgs e)
      {
         if (DisableCancelEvent != null)
            DisableCancelEvent(e);
      }
      #endregion
      #region MessageOmron
      /// <summary>
      /// Carries user-facing text: the encoder's own messages, the WAIT_WRITING prompt and the
      /// UNABLE_PROCESS notice.
      /// </summary>
      public event MessageOmronEvent OnMessageOmron;
      /// <summary>
      /// Lever l'événement.
      /// </summary>
      /// <param name="e"></param>
      private void FireMessageEvent(EventArgsMessageOmron e)
      {
         if (OnMessageOmron != null)
            OnMessageOmron(e);
      }
      #endregion
      #region ImageOmron
      public event ImageOmronEvent OnImageEvent;
      /// <summary>
      /// Met à jour l'image.
      /// </summary>
      public void FireImageChange(ImageEventArgs e)
      {
         // Public, so callers can push an image change themselves; the encoder's image events
         // reach it through m_Encoder_OnImageEvent.
         if (OnImageEvent != null)
            OnImageEvent(e);
      }
      #endregion
      #endregion
      #region Static Method
      /// <summary>
      /// Pour le path du fichier de config.
      /// </summary>
      public static string PathFileNameConfig
      {
         // Replaces the static configuration shared by all instances. The constructors read it, so
         // it must be set before an instance is created. A null, empty or missing path keeps the
         // previous configuration.
         set
         {
            ErrorHolder process = new ErrorHolder();

            try
            {
               if (string.IsNullOrEmpty(value) == false &&
                  File.Exists(value) == true)
               {
                  // Exceptions are caught below and go into a local ErrorHolder, so the setter
                  // never throws. If the loader leaves m_Config null, the constructors fall back
                  // to a fresh default configuration.
                  m_Config = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), value, ref process);
               }
            }
            catch (Exception ex)
            {
               process.FillWithException(ex);
            }
         }
      }

      /// <summary>
      /// Nombre de servers '(LOYALTY)' configurés.
      /// </summary>
      public static int LoyaltyServersCount
      {
         get
         {
            // Zero when there is no configuration or no loyalty list, otherwise the list length.
            // Entry 0 of that list is the default picked by the three-argument constructor.
            return (m_Config == null || m_Config.LoyaltyCardSettings == null) 
            ? 0 : m_Config.LoyaltyCardSettings.Length;
         }
      }
      #endregion
      #region Dynamique Function
      /// <summary>
      /// Construit une instance du server a partir de la config.
      /// </summary>
      /// <param name="ConfigRKAL">Configuration RoomKey et Lock</param>
      /// <param name="pConfig">Configuration server</param>
      /// <returns>Instance d'un server</returns>
      public static IBaseServerCard CreateServer(RoomKeyAccessLibrary ConfigRKAL, ServerSettings pConfig)
      {
         ErrorHolder process = new ErrorHolder();
         IBaseServerCard server = null;

         try
         {
            // Loads the assembly named in the library configuration and builds the class named by
            // ClassInfo, passing the simulation flag to a public instance constructor. The true
            // argument makes the type name lookup ignore case. An unknown type gives null, and
            // thrown errors such as a missing file or a failed cast are caught and also give null,
            // which the constructors turn into an exception.
            Assembly serverDLL = Assembly.LoadFrom(ConfigRKAL.AssemblyName);

            server = (IBaseServerCard)serverDLL.CreateInstance(ConfigRKAL.ClassInfo, true,
               BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
               null, new Object[] { pConfig.IsSimulated }, null, null);
         }
         catch (Exception ex)
         {
            process.FillWithException(ex);
            return server;
         }

         return server;
      }

      /// <summary>
      /// Construit une instance de l'encodeur a partir de la config.
      /// </summary>
      /// <param name="ConfigEAL">Configuration Encoder</param>
      /// <param name="pConfig">Configuration de l'encodeur</param>
      /// <returns>Instance d'un encodeur</returns>
      public static BaseEncoder CreateEncoder(EncoderAccessLibrary ConfigEAL, ConfigBaseEncoder pConfig)
      {
         ErrorHolder process = new ErrorHolder();
         BaseEncoder encoder = null;

         try
         {
            // Same pattern as CreateServer, but the encoder's constructor receives the encoder
            // configuration object itself. The as cast at the call site yields null when the
            // settings are of another type, and that null is what the constructor gets.
            Assembly encDLL = Assembly.LoadFrom(ConfigEAL.AssemblyName);

            encoder = (BaseEncoder)encDLL.CreateInstance(ConfigEAL.ClassInfo, true,
               BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
               null, new Object[] { pConfig }, null, null);
         }
         catch (Exception ex)
         {
            process.FillWithException(ex);
            return encoder;
         }

         return encoder;
      }

      #endregion

      /// <summary>
      /// Pour mettre à jour les fichiers de ressources.
      /// </summary>
      private string m_PrefixLang = "en";

      /// <summary>
      /// Pour gèrer l'éjection.
      /// </summary>
      private bool m_AutoEject = true;

      /// <summary>
      /// Champs ISO tests implicites.
      /// </summary>
      private InfoEncodeKey m_InfoToWrite = null;

      /// <summary>
      /// Implémente l'opération encours.
      /// </summary>
      private ActiveOperationEncoder m_ActiveOperation = ActiveOperationEncoder.None;

      #region Constructeurs
      /// <summary>
      /// Builds an instance for a loyalty card server. With no name given it falls back to the
      /// first configured loyalty entry, or to the default server when that list is empty. Unlike
      /// the two-argument constructor, it marks the encoder as not doing key operations and does
      /// not create the antenna. Failure to build the server or the encoder is logged and thrown.
      /// </summary>
      public InterfaceServerCardNET(RoomKeyAccessLibrary ConfigRKAL, Logs pConfig,string pNameLoyality)
      {
         // A null library configuration is replaced by a default one, so CreateServer then depends
         // on that default's AssemblyName.
         if (ConfigRKAL == null)
            m_ConfigRKAL = new RoomKeyAccessLibrary();
         else
            m_ConfigRKAL = ConfigRKAL;

         m_InfoEncode = null;
         m_ResultReadWrite = null;

         // The log is set up first because every failure below is written to it.
         m_Log = new SmartLog();
         ConfigLog(pConfig);

         // m_Config can be null if the path setter loaded nothing; a default configuration lets
         // the property reads below run.
         if (m_Config == null)
            m_Config = new InterfaceServerCardCfg();

         if (string.IsNullOrEmpty(pNameLoyality) == true)
         {
            if (m_Config.LoyaltyCardSettings != null && m_Config.LoyaltyCardSettings.Length > 0)
               pNameLoyality = m_Config.LoyaltyCardSettings[0].ExternalName;
            else
               pNameLoyality = string.Empty;
         }

         // ActiveServerName is set on the static configuration, so it also changes ActiveSettings
         // for every other instance that shares it. ActiveSettings is read right after and selects
         // the settings for this name.
         m_Config.ActiveServerName = pNameLoyality;
         ServerSettings settings = m_Config.ActiveSettings;

         //Cration du nouvel objet RoomKeyAccessLibrary avec les settings de loyauté
         if (pNameLoyality != string.Empty)
         {
            RoomKeyAccessLibrary robjRoomKeyAccessLibrary = new RoomKeyAccessLibrary();
            // The loyalty entry's ServerConfig must be a ConfigISOServer, or this cast throws
            // InvalidCastException. Only the assembly and class come from the loyalty settings;
            // the setup file still comes from the caller's library configuration.
            robjRoomKeyAccessLibrary.AssemblyName = ((ConfigISOServer)m_Config.ActiveSettings.ServerConfig).AssemblyName;
            robjRoomKeyAccessLibrary.ClassInfo = ((ConfigISOServer)m_Config.ActiveSettings.ServerConfig).ClassInfo;
            robjRoomKeyAccessLibrary.SetupFile = m_ConfigRKAL.SetupFile;

            m_Server = CreateServer(robjRoomKeyAccessLibrary, settings);
         }
         else
         {
            // With no loyalty name, the caller's library configuration picks the server assembly.
            m_Server = CreateServer(m_ConfigRKAL, settings);      
         }

         if (m_Server == null)
         {
            m_Log.WriteException("InterfaceServerCardNET", "Unable to build server card interface");
            throw new Exception("Unable to build server card interface");
         }

         // Internal settings are built before ServerConfig is handed to the server, and the server
         // gets the same trace object as this instance.
         settings.BuidinternalSettings();
         m_Server.Log = m_Log.Log;
         m_Server.ConfigParameters(settings.ServerConfig);
         // Subscribed after configuration; from here on, every server completion flows into
         // AsyncDataReady.
         m_Server.OnAsyncDataReady += new AsyncDataReadyEvent(AsyncDataReady);

         // The encoder type comes from the static configuration's encoder library, not from
         // ConfigRKAL.
         m_Encoder = CreateEncoder(m_Config.EncoderLibrary, m_Config.EncoderSettingsUsed as ConfigBaseEncoder);

         if (m_Encoder == null)
         {
            m_Log.WriteException("InterfaceServerCardNET", "Unable to build encoder interface!");
            throw new Exception("Unable to build encoder interface!");
         }

         // Transmet l'état is controled by pour la gestion du LED
         this.m_Encoder.IsKeyOperation = false;
         this.m_Log.Write("", "Is Key Operation:" + m_Encoder.IsKeyOperation);

         //Transmission des parametres de type antenna
         this.m_Encoder.AntennaIsControledBy = m_Config.AntennaIsControledBy;
         // Antenna library and settings are copied to the encoder here. Settings of a type other
         // than ConfigBaseAntenna arrive as null.
         this.m_Encoder.AntennaLibrary = m_Config.AntennaLibrary;
         this.m_Encoder.AntennaSettingsUsed = m_Config.AntennaSettingsUsed as ConfigBaseAntenna;

         // Creation des souscriptions
         m_Encoder.OnResultData += new ResultDataEvent(m_Encoder_OnResultData);
         // These five encoder subscriptions are removed again in Dispose. Their handlers turn
         // encoder callbacks into this class's events.
         m_Encoder.OnMessage += new MessageEvent(m_Encoder_OnMessage);
         m_Encoder.OnDisableAbort += new DisableAbort(m_Encoder_OnDisableAbort);
         m_Encoder.OnImageEvent += new ImageChangeEventDevice(m_Encoder_OnImageEvent);
         m_Encoder.OnCardInPosition += new CardIsInPositionEvent(m_Encoder_OnCardInPosition);

         // Translated with the UI culture current at construction, so later culture changes do not
         // affect this text.
         msg_UNABLE_PROCESS = TranslatorResource.TranslateCurrentLang(
                     "FendevanResources.dll",
                     "FendevanResources.Resource_EncoderOmron",
                     "UNABLE_PROCESS"
                     );
      }

      /// <summary>
      /// Constructeur d'une instance d'un server.
      /// </summary>
      /// <param name="ConfigRKAL">Configuration RoomKey et Lock</param>
      /// <param name="pConfig">Configuration Log</param>
      public InterfaceServerCardNET(RoomKeyAccessLibrary ConfigRKAL, Logs pConfig)
      { 
         // Builds an instance for the default server, selected by an empty ActiveServerName, and
         // marks the encoder as doing key operations. It also creates the antenna and throws if
         // that fails. The other steps match the loyalty constructor.
         if (ConfigRKAL == null)
            m_ConfigRKAL = new RoomKeyAccessLibrary();
         else
            m_ConfigRKAL = ConfigRKAL;

         m_InfoEncode = null;
         m_ResultReadWrite = null;

         m_Log = new SmartLog();
         ConfigLog(pConfig);

         if (m_Config == null)
            m_Config = new InterfaceServerCardCfg();

         // An empty name selects the default settings on the shared static configuration, for
         // every instance that uses it.
         m_Config.ActiveServerName = "";
         ServerSettings settings = m_Config.ActiveSettings;

         m_Server = CreateServer(m_ConfigRKAL, settings);

         if (m_Server == null)
         {
            m_Log.WriteException("InterfaceServerCardNET", "Unable to build server card interface");
            throw new Exception("Unable to build server card interface");
         }

         settings.BuidinternalSettings();
         m_Server.Log = m_Log.Log;

         m_Server.ConfigParameters(settings.ServerConfig);
         m_Server.OnAsyncDataReady += new AsyncDataReadyEvent(AsyncDataReady);

         m_Encoder = CreateEncoder(m_Config.EncoderLibrary, m_Config.EncoderSettingsUsed as ConfigBaseEncoder);

         if (m_Encoder == null)
         {
            m_Log.WriteException("InterfaceServerCardNET", "Unable to build encoder interface!");
            throw new Exception("Unable to build encoder interface!");
         }

         // Transmet l'état is controled by pour la gestion du LED
         this.m_Encoder.IsKeyOperation = true;
         this.m_Log.Write("", "Is Key Operation:" + m_Encoder.IsKeyOperation);

         //Transmission des parametres de type antenna
         this.m_Encoder.AntennaIsControledBy = m_Config.AntennaIsControledBy;
         this.m_Encoder.AntennaLibrary = m_Config.AntennaLibrary;
         this.m_Encoder.AntennaSettingsUsed = m_Config.AntennaSettingsUsed as ConfigBaseAntenna;

         // Called only after the antenna library and settings above have been set on the encoder.
         bool res = m_Encoder.CreateAntenna();

         if (!res)
         {
            this.m_Log.WriteException("InterfaceServerCardNET", "Unable to build antenna interface!");
            throw new Exception("Unable to build antenna interface!");
         }
         // Creation des souscriptions
         m_Encoder.OnResultData += new ResultDataEvent(m_Encoder_OnResultData);
         m_Encoder.OnMessage += new MessageEvent(m_Encoder_OnMessage);
         m_Encoder.OnDisableAbort += new DisableAbort(m_Encoder_OnDisableAbort);
         m_Encoder.OnImageEvent += new ImageChangeEventDevice(m_Encoder_OnImageEvent);
         m_Encoder.OnCardInPosition += new CardIsInPositionEvent(m_Encoder_OnCardInPosition);

         msg_UNABLE_PROCESS = TranslatorResource.TranslateCurrentLang(
                     "FendevanResources.dll",
                     "FendevanResources.Resource_EncoderOmron",
                     "UNABLE_PROCESS"
                     );
      }
      #endregion

      #region IDisposable Members
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing)
      {
         // Removing a handler with a new delegate instance works because delegates compare equal
         // by target and method, so each line removes the handler added in the constructor.
         // Encoder and server are released on both the Dispose and the finalizer paths.
         if (m_Encoder != null)
         {
            m_Encoder.OnCardInPosition -= new CardIsInPositionEvent(m_Encoder_OnCardInPosition);
            m_Encoder.OnResultData -= new ResultDataEvent(m_Encoder_OnResultData);
            m_Encoder.OnMessage -= new MessageEvent(m_Encoder_OnMessage);
            m_Encoder.OnImageEvent -= new ImageChangeEventDevice(m_Encoder_OnImageEvent);
            m_Encoder.OnDisableAbort -= new DisableAbort(m_Encoder_OnDisableAbort);

            m_Encoder.Dispose();
         }

         if (m_Server != null)
         {
            m_Server.OnAsyncDataReady -= new AsyncDataReadyEvent(AsyncDataReady);
            m_Server.Dispose();
         }

         // With both fields null, a second call skips the release steps. After this, members that
         // use m_Encoder or m_Server throw NullReferenceException.
         m_Encoder = null;
         m_Server = null;

         // m_disposed is set only on the explicit Dispose path.
         if (!m_disposed)
         {
            if (disposing)
               m_disposed = true;
         }
      }

      ~InterfaceServerCardNET()
      {
         // Runs the same release when Dispose was never called; GC.SuppressFinalize in Dispose
         // stops this from running after an explicit Dispose.
         Dispose(false);
      }
      #endregion

      /// <summary>
      /// Charge la config des servers.
      /// </summary>
      /// <param name="pPathServCfg">Path du fichier</param>
      /// <returns>Object configuration</returns>
      private InterfaceServerCardCfg LoadServerSetting(string pPathServCfg)
      {
         InterfaceServerCardCfg pConfig = null;

         ErrorHolder process = new ErrorHolder();

         // A null or missing path gives a default configuration. Otherwise the result is whatever
         // the XML loader returns, and its errors stay in the local ErrorHolder.
         if (pPathServCfg != null && File.Exists(pPathServCfg))
            pConfig = (InterfaceServerCardCfg)SerializableObject.LoadObjectXML(typeof(InterfaceServerCardCfg), pPathServCfg, ref process);
         else
            pConfig = new InterfaceServerCardCfg();

         return pConfig;
      }

      /// <summary>
      /// Configure le Log.
      /// </summary>
      /// <param name="pConfig">Configuration Log</param>
      private void ConfigLog(Logs pConfig)
      {
         // Null log settings become defaults. For example, a folder "Logs" becomes "Logs\", a
         // folder already ending in a backslash stays as it is, and null or empty gives an empty
         // path.
         if (pConfig == null)
            pConfig = new Logs();

         string pathFolder = pConfig.LogFolder;

         if (pathFolder != null && pathFolder.Length != 0)
         {
            if (pathFolder.EndsWith(@"\") == false)
               pathFolder += @"\";
         }
         else
            pathFolder = @"";

         // Files use the prefix "KEY", and "InterfServCard" as origin and creator. The new trace
         // object replaces whatever SmartLog held; the Log setter can replace it again later.
         ASTraces pLog = new ASTraces();
         pLog.VersionCreateur = "1.1.0";
         pLog.Path = pathFolder;
         pLog.Prefixe = PREFIX_STRSVR;
         pLog.TypeLogFile = ASTraces.WORKFILE.TYPE_LOG;
         pLog.OrigineFichier = NAME_SVR;
         pLog.CreateurFichier = NAME_SVR;

         m_Log.Log = pLog;
      }

      /// <summary>
      /// Attend pendant milisec avant de signaler l'evenement.
      /// </summary>
      /// <param name="milisec">Delais en milisecondes</param>
      private void TestTimeOutWait(int milisec)
      {
         // Nothing ever signals this event, so WaitOne always waits for the full timeout.
         // TestTimeOutWait(3000) blocks the calling thread for three seconds, and Close then frees
         // the wait handle.
         AutoResetEvent waitForEvent = new AutoResetEvent(false);
         waitForEvent.WaitOne(milisec, false);
         waitForEvent.Close();
      }

      #region Public Function
      /// <summary>
      /// Adapteur Log.
      /// </summary>
      public ASTraces Log
      {
         // Replaces the trace target that SmartLog writes to.
         set { m_Log.Log = value; }
      }

      /// <summary>
      /// Ouvre,ferme l'éclairage en fonction de la valeur.
      /// </summary>
      public bool Light
      {
         set
         {
            // True calls LightON and false calls LightOFF; the state is not stored here.
            if (value)
               m_Encoder.LightON();
            else
               m_Encoder.LightOFF();
         }
      }

      /// <summary>
      /// Ejecte la carte en mode totalement fermé.
      /// </summary>
      /// <returns>operation avec success status</returns>
      public bool ForwardEjectTotal()
      {
         this.m_Log.Write("RKCC_Kernel", "Calling ForwardEjectTotal()...");

         // In key server mode the eject is recorded as the active operation, so OnResultData
         // reports its result as CardIsOut and a later CardIsInPosition is ignored. In encoder
         // mode the active operation is left unchanged.
         if (m_Config.EncoderIsControledBy == EncodingControler.KeyServerModule)
            this.m_ActiveOperation = ActiveOperationEncoder.ForwardEjectTotal;

         return m_Encoder.ForwardEjectTotal();
      }

      /// <summary>
      /// Ejecte la carte en mode partiellement fermé.
      /// </summary>
      /// <returns>operation avec success status</returns>
      public bool ForwardEject()
      {
         this.m_Log.Write("RKCC_Kernel", "Calling ForwardEject()...");

         // Same recording rule as ForwardEjectTotal.
         if (m_Config.EncoderIsControledBy == EncodingControler.KeyServerModule)
            this.m_ActiveOperation = ActiveOperationEncoder.ForwardEject;         

         return m_Encoder.ForwardEject();
      }

      /// <summary>
      /// Retourne la carte.
      /// </summary>
      /// <returns>operation avec success status</returns>
      public bool BackEject()
      {
         this.m_Log.Write("RKCC_Kernel", "Calling BackEject()...");

         // Same recording rule as ForwardEjectTotal, using BackwardEject.
         if (m_Config.EncoderIsControledBy == EncodingControler.KeyServerModule)
            this.m_ActiveOperation = ActiveOperationEncoder.BackwardEject;

         return m_Encoder.BackwardEject();
      }

      /// <summary>
      /// Etat de la carte.
      /// </summary>
      public bool IsCardInside
      {
         get
         {
            // Every read of the property writes a command-start log entry before querying the
            // encoder.
            this.m_Log.WriteStart("IsCardInside CMD");

            return m_Encoder.IsCardInside;
         }
      }

      /// <summary>
      /// Etat de la carte(Vrai si à l'interieur ou partiellement ejecté)
      /// </summary>
      public bool IsCardInsideOrOnExit
      {
         get
         {
            this.m_Log.WriteStart("IsCardInsideOrOnExit CMD");

            return m_Encoder.IsCardInsideOrOnExit;
         }
      }

      /// <summary>
      /// Interrompre l'operation de read en cours.
      /// </summary>
      public bool BreakReadCard()
      {
         // Passes the encoder's return value straight through.
         return m_Encoder.BreakRead();
      }

      /// <summary>
      /// Lire la version de l'encodeur.
      /// </summary>
      public bool EncoderVersion
      {
         get
         {
            // Reading this property sends a device request. The version itself is reported through
            // EndEncoderVersionEvent when the encoder result comes back.
            return m_Encoder.GetVersion();
         }
      }

      /// <summary>
      /// Nettoyer l'encodeur.
      /// </summary>
      public bool CleanEncoder()
      {
         // Passes the encoder's return value straight through.
         return m_Encoder.ClearEncoder();
      }

      /// <summary>
      /// Lecture de la carte, param = true => éjecte la carte,
      /// sinon la garde en position partielle ou elle est.
      /// </summary>
      /// <param name="pAutoEject">pour retirer la carte</param>
      public bool ReadCard(bool pAutoEject)
      {
         // Kept for the callbacks: read completions and the key server card-in-position handler
         // both use it to decide whether to eject.
         m_AutoEject = pAutoEject;

         this.m_Log.WriteStart("ReadCard CMD");

         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               // Encoder mode needs a configured card type. Without one the read is refused with
               // false, and no event follows.
               ServerSettings settings = m_Config.ActiveSettings;
               if (settings == null || settings.CardType == OmronCardType.ctNone)
               {
                  return false;
               }

               // The encoder reads the tracks first; OnResultData then asks the server to decode
               // the main track.
               OptionReadParams options = GetOmronReadOptions(settings, m_AutoEject);
               return m_Encoder.ReadCard(options);
            }

            case EncodingControler.KeyServerModule:
            {
               // Key server mode only swallows the card here. The server read is requested in
               // m_Encoder_OnCardInPosition once the card is in position.
               this.m_ActiveOperation = ActiveOperationEncoder.SwallowCard;
               return m_Encoder.SwallowCard();
            }

            // Any other controller value returns true without doing anything, so no completion
            // event follows.
            default:
               return true;
         }
      }

      /// <summary>
      /// Retourne les settings de lecture Omron
      /// </summary>
      /// <returns>settings de lecture Omron</returns>
      private OptionReadParams GetOmronReadOptions(ServerSettings pSettings, bool pAutoEject)
      {
         // Picks the OptionReadParams constructor by which extra tracks are configured. Both set
         // passes two extras in order, one set passes that one alone, and none passes only the
         // main card type. For example, track one ctNone and track two set uses the one-extra
         // constructor with track two. ISOType values are cast to OmronCardType by number, so the
         // two enums must keep matching values.
         OptionReadParams res = null;

         if (pSettings.ExtraTrackReadOne != ISOType.ctNone)
         {
            if (pSettings.ExtraTrackReadTwo != ISOType.ctNone)
               res = new OptionReadParams(pSettings.CardType, (OmronCardType)pSettings.ExtraTrackReadOne, (OmronCardType)pSettings.ExtraTrackReadTwo, pAutoEject);
            else
               res = new OptionReadParams(pSettings.CardType, (OmronCardType)pSettings.ExtraTrackReadOne, pAutoEject);
         }
         else
         {
            if (pSettings.ExtraTrackReadTwo != ISOType.ctNone)
               res = new OptionReadParams(pSettings.CardType, (OmronCardType)pSettings.ExtraTrackReadTwo, pAutoEject);
            else
               res = new OptionReadParams(pSettings.CardType, pAutoEject);
         }

         return res;
      }

      /// <summary>
      /// Ecrire sur la carte, param pInfoResa = data a ecrire
      /// </summary>
      /// <param name="pInfoResa">data a ecrire</param>
      public bool WriteCard(InfoEncodeKey pInfoResa)
      {
         // pInfoResa must not be null, since AutoEject is read from it directly. m_InfoToWrite is
         // stored for the key server path, where m_Encoder_OnCardInPosition sends it to the
         // server.
         m_InfoToWrite = pInfoResa;
         m_AutoEject = pInfoResa.AutoEject;

         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
                {
                    // The wait prompt is translated in the caller's UI language and shown before
                    // the server is called.
                    string msg = TranslatorResource.TranslateCurrentLang(
                        "FendevanResources.dll",
                        "FendevanResources.Resource_EncoderOmron",
                        "WAIT_WRITING");
                    // Afficher message d'attente à l'utilisateur
                    this.FireMessageEvent(new EventArgsMessageOmron(msg));

                    m_InfoEncode = pInfoResa;
                    // Saves the caller's two-letter language so the result handler can switch its
                    // own thread to it before driving the encoder. For example, a caller in "fr"
                    // and a callback thread in "en" gives the callback thread a UI culture of
                    // "fr".
                    m_PrefixLang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

                    // Only asks the server to encode. The encoder write starts when AsyncDataReady
                    // brings back the encoded string.
                    return m_Server.AsyncEncodeString(pInfoResa);
                }

             case EncodingControler.KeyServerModule:
                {
                    // Takes a blank card from the stacker. The server write is triggered in
                    // m_Encoder_OnCardInPosition once the card is in position.
                    this.m_ActiveOperation = ActiveOperationEncoder.WriteCard;
                    return m_Encoder.GetCardFromStacker();
                }
            default:
               return true;
         }
      }

      /// <summary>
      /// Duplique l'information sur la carte.
      /// </summary>
      public bool DuplicateCard(InfoEncodeKey pInfoResa)
      {
         // pInfoResa must not be null. The flow mirrors WriteCard, with AsyncDuplicateString in
         // encoder mode and DuplicateCard on the key server.
         m_AutoEject = pInfoResa.AutoEject;

         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
                {
                    string msg = TranslatorResource.TranslateCurrentLang(
                        "FendevanResources.dll",
                        "FendevanResources.Resource_EncoderOmron",
                        "WAIT_WRITING");
                    // Afficher message d'attente à l'utilisateur
                    this.FireMessageEvent(new EventArgsMessageOmron(msg));

                    // Encoder-mode duplicate leaves m_InfoToWrite unchanged; only m_InfoEncode
                    // carries the request to the result handler.
                    m_InfoEncode = pInfoResa;
                    m_PrefixLang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                    return m_Server.AsyncDuplicateString(pInfoResa);
                }

             case EncodingControler.KeyServerModule:
                {
                    // Needed because the card-in-position handler sends m_InfoToWrite to the
                    // server's DuplicateCard.
                    m_InfoToWrite = pInfoResa;
                    this.m_ActiveOperation = ActiveOperationEncoder.DuplicateCard;

                    m_Log.Write("", "Operation Duplicate, KeyServer controls the encoder, sending GetCardFromStacker");
                    return m_Encoder.GetCardFromStacker();
                }

            default:
               return true;
         }
      }

      /// <summary>
      /// Demande la version du server.
      /// </summary>
      public bool GetVersion()
      {
         // The answer arrives through AsyncDataReady as a string and is raised as
         // EndGetVersionEvent.
         return m_Server.GetVersion();
      }

      /// <summary>
      /// Demande les options de configuration(D'actions) du server.
      /// </summary>
      public bool GetOptions()
      {
         // The answer arrives as StayOptions and is raised as EndGetOptionsEvent.
         return m_Server.GetOptions();
      }

      /// <summary>
      /// Mettre à jour les nombres de touches
      /// </summary>
      /// <param name="pTransactionId">pour identifier ui l'envoi</param>
      /// <param name="pNumberKeys">nombre de clés actifs</param>
      /// <returns>valeur de retour de l'opération</returns>
      public bool UpdateNumberKeys(string pTransactionId, byte pNumberKeys)
      {
         // pNumberKeys is a byte, so 0 to 255. The server's bool answer is raised as
         // EndUpdateNumberKeysEvent.
         return m_Server.UpdateNumberKeys(pTransactionId, pNumberKeys);
      }

      /// <summary>
      /// Interroge les configurations des Tracks disponibles.
      /// </summary>
      public OmronCardType[] ExtraTrackInfo
      {
         get
         {
            // Returns an empty array when no card type is configured. Otherwise there are always
            // two entries, in order, and either may be ctNone; each is cast by numeric value.
            ServerSettings settings = m_Config.ActiveSettings;
            if (settings == null || settings.CardType == OmronCardType.ctNone)
            {
               return new OmronCardType[0];
            }

            OmronCardType[] extras = new OmronCardType[2];
            extras[0] = (OmronCardType)settings.ExtraTrackReadOne;
            extras[1] = (OmronCardType)settings.ExtraTrackReadTwo;

            return extras;
         }
      }
      #endregion

      #region Private Function

      /// <summary>
      /// Service AsyncDataReady du server encours d'utilisation.
      /// </summary>
      /// <param name="sender">l'Emetteur de l'evenement</param>
      /// <param name="e">Evenement</param>
      private void AsyncDataReady(object sender, EventArgsDataReady e)
      {
         // Unknown calling modes stop here after the UNABLE_PROCESS message. For the rest, the
         // result's runtime type must fit the calling mode: a string for Write, Duplicate or
         // GetVersion, InfoClientKeyBase for Read, StayOptions for GetOptions, and bool for
         // UpdateNumberKeys. Any mismatch goes to SignalInvalidResult, which still raises the
         // matching end event with an error text.
         bool success = LogCurrentProcess(e);

         if (!success)
         {
            return;
         }

         if (e.Item == null)
         {
            SignalInvalidResult(e.CallingMode, "Null value was returned");
         }
         else
         {
            // Resultat une exception
            if (e.Item is Exception)
            {
               // Exceptions are checked before the other types, so an exception result is
               // forwarded whatever the calling mode.
               HandleException(e);
            }
            // Resultat string
            else
            if (e.Item is string)
            {
               this.m_Log.Write("", "AsyncDataReady event triggered, item is string, CallingMode:"
                  + e.CallingMode);

               if (e.CallingMode == CallType.Write)
               {
                  HandleStringResultOnWriteOperation(e);
               }
               else if (e.CallingMode == CallType.Duplicate)
               {
                  HandleStringResultOnDuplicateOperation(e);
               }
               else if (e.CallingMode == CallType.GetVersion)
               {
                  HandleStringResultOnGetVersion(e);
               }
               else
               {
                  // A string for any other mode, such as Read, is treated as invalid, and its text
                  // is put into the error message.
                  SignalInvalidResult(e.CallingMode, "Invalid result type from server(" + e.Item.ToString() + ")");
               }
            }
            else if (e.Item is InfoClientKeyBase)
            {
               if (e.CallingMode == CallType.Read)
               {
                  HandleInfoClientKeyBaseResultOnReadCard(e);
               }
               else
               {
                  SignalInvalidResult(e.CallingMode, "Invalid result type from server(InfoClientKeyBase)");
               }
            }
            // Resultat type StayOptions
            else if (e.Item is StayOptions)
            {
               if (e.CallingMode == CallType.GetOptions)
               {
                  HandleStayOptionsResultOnGetOptions(e);
               }
               else
               {
                  SignalInvalidResult(e.CallingMode, "Invalid result type from server(StayOptions)");
               }
            }
            // Resultat type bool
            else if (e.Item is bool)
            {
               if (e.CallingMode == CallType.UpdateNumberKeys)
               {
                  HandleBoolResultOnUpdateNumberKeys(e);
               }
               else
               {
                  SignalInvalidResult(e.CallingMode, "Invalid result type from server(bool)");
               }
            }
            else
            {
               // A result of an unlisted type fails for every calling mode.
               SignalInvalidResult(e.CallingMode, "Unknown value type: " + e.Item.ToString());
            }
         }
      }

      /// <summary>
      /// Returns false only for a calling mode outside the six listed. That case shows
      /// UNABLE_PROCESS but raises no end event, so a caller waiting for one gets none.
      /// </summary>
      private bool LogCurrentProcess(EventArgsDataReady e)
      {
         if (e.CallingMode == CallType.Read)
            this.m_Log.Write("", "Current process = Read card");
         else if (e.CallingMode == CallType.Write)
            this.m_Log.Write("", "Current process = Write card");
         else if (e.CallingMode == CallType.Duplicate)
            this.m_Log.Write("", "Current process = Duplicate card");
         else if (e.CallingMode == CallType.GetVersion)
            this.m_Log.Write("", "Current process = Get version");
         else if (e.CallingMode == CallType.GetOptions)
            this.m_Log.Write("", "Current process = Get options");
         else if (e.CallingMode == CallType.UpdateNumberKeys)
            this.m_Log.Write("", "Current process = Update number card keys");
         else
         {
            this.m_Log.Write("", "Unknown current process");
            this.FireMessageEvent(new EventArgsMessageOmron(msg_UNABLE_PROCESS));
            
            return false;
         }
         return true;
      }

      /// <summary>
      /// Shows UNABLE_PROCESS, blocks the handler thread for three seconds, logs, then raises the
      /// end event of the calling mode carrying errMsg. A calling mode outside the six listed
      /// raises nothing.
      /// </summary>
      private void SignalInvalidResult(CallType callType, string errMsg)
      {
         this.FireMessageEvent(new EventArgsMessageOmron(msg_UNABLE_PROCESS));
         // Patien un peu
         TestTimeOutWait(3000);

         this.m_Log.WriteException("", errMsg);

         if (callType == CallType.Read)
            FireEndRead(new EventArgsDataReady(errMsg));
         else if (callType == CallType.Write)
            FireEndWrite(new EventArgsDataReady(errMsg));
         else if (callType == CallType.Duplicate)
            FireEndDuplicate(new EventArgsDataReady(errMsg));
         else if (callType == CallType.GetVersion)
            FireEndGetVersion(new EventArgsDataReady(errMsg));
         else if (callType == CallType.GetOptions)
            FireEndGetOptions(new EventArgsDataReady(errMsg));
         else if (callType == CallType.UpdateNumberKeys)
            FireEndUpdateNumberKeys(new EventArgsDataReady(errMsg));
      }

      /// <summary>
      /// Same steps as SignalInvalidResult, but the original event arguments are forwarded, so
      /// subscribers receive the exception object as the item. Nothing is logged here.
      /// </summary>
      private void HandleException(EventArgsDataReady e)
      {
         this.FireMessageEvent(new EventArgsMessageOmron(msg_UNABLE_PROCESS));
         // Patien un peu
         TestTimeOutWait(3000);

         if (e.CallingMode == CallType.Read)
            FireEndRead(e);
         else if (e.CallingMode == CallType.Write)
            FireEndWrite(e);
         else if (e.CallingMode == CallType.Duplicate)
            FireEndDuplicate(e);
         else if (e.CallingMode == CallType.GetVersion)
            FireEndGetVersion(e);
         else if (e.CallingMode == CallType.GetOptions)
            FireEndGetOptions(e);
         else if (e.CallingMode == CallType.UpdateNumberKeys)
            FireEndUpdateNumberKeys(e);
      }

      private void HandleStringResultOnWriteOperation(EventArgsDataReady e)
      {
         string itemAsString = (string)e.Item;

         // In encoder mode the encoded string becomes the main track write. In key server mode the
         // card has already been written, so the string is the final result. Other controller
         // values raise no event.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               ServerSettings settings = m_Config.ActiveSettings;
               // A missing request or card type ends the write at once with an error text, and the
               // encoder is never called.
               if (m_InfoEncode == null || settings == null || settings.CardType == OmronCardType.ctNone)
               {
                  this.m_Log.WriteException("", "Invalid internal operation m_InfoEncode = null");
                  FireEndWrite(new EventArgsDataReady("Invalid internal operation m_InfoEncode = null"));
                  break;
               }

               // Key count and auto-eject come from the stored request, not from m_AutoEject.
               OptionWriteParams optWrite = new OptionWriteParams(m_InfoEncode.CoutKeys, m_InfoEncode.AutoEject);

               // Ecrire le premier track
               optWrite.MainOptionWrite.InfoTrack = settings.CardType;
               // Index 0 holds the server's encoded string, and indices 1 and 2 hold the extras,
               // the same layout used when read results are merged.
               optWrite.MainOptionWrite.TrackToWrite = itemAsString;
               optWrite.MainOptionWrite.Index = 0;

               // Ecrire le second track 
               if (settings.ExtraTrackReadOne != ISOType.ctNone)
               {
                  // An extra track is written only when the request carries an ISO of the
                  // configured type. Otherwise the mismatch is logged and the write goes ahead
                  // without that track; for example, track one configured and SuplementaryFirstISO
                  // null leaves SecondOptionWrite as constructed.
                  if (m_InfoEncode.SuplementaryFirstISO == null || 
                     (int)m_InfoEncode.SuplementaryFirstISO.ISOToCardType != (int)settings.ExtraTrackReadOne ||
                     m_InfoEncode.SuplementaryFirstISO.ISOToCardType == OmronCardType.ctNone)
                  {
                     this.m_Log.WriteException("", "Invalid First Suplementary ISO config & request");
                  }
                  else
                  {
                     optWrite.SecondOptionWrite.Index = 1;
                     optWrite.SecondOptionWrite.InfoTrack = (OmronCardType)settings.ExtraTrackReadOne;
                     optWrite.SecondOptionWrite.TrackToWrite = m_InfoEncode.SuplementaryFirstISO.StrToWrite;
                  }
               }

               // Ecrire le troisème track 
               if (settings.ExtraTrackReadTwo != ISOType.ctNone)
               {
                  // Same check for the second extra track, against ExtraTrackReadTwo.
                  if (m_InfoEncode.SuplementarySecondISO == null ||
                     (int)m_InfoEncode.SuplementarySecondISO.ISOToCardType != (int)settings.ExtraTrackReadTwo ||
                     m_InfoEncode.SuplementarySecondISO.ISOToCardType == OmronCardType.ctNone)
                  {
                     this.m_Log.WriteException("", "Invalid Second Suplementary ISO config & request");
                  }
                  else
                  {
                     optWrite.LastOptionWrite.Index = 2;
                     optWrite.LastOptionWrite.InfoTrack = (OmronCardType)settings.ExtraTrackReadTwo;
                     optWrite.LastOptionWrite.TrackToWrite = m_InfoEncode.SuplementarySecondISO.StrToWrite;
                  }
               }

               this.m_Log.Write("", "Call WriteCard process");

               // The callback thread's UI culture is switched to the language saved in WriteCard
               // before the encoder runs, and it stays switched afterwards.
               if (m_PrefixLang != System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
               {
                  // Remettre la langue par defaut
                  System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(m_PrefixLang);
               }

               // The encoder's answer arrives in m_Encoder_OnResultData as a WriteCard operation
               // and is completed by SignalResult.
               m_Encoder.WriteCard(optWrite);

               break;
            }

            case EncodingControler.KeyServerModule:
            {
               // The key server has written the card: eject on request, then pass the server's
               // result on unchanged.
               if (m_AutoEject)
               {
                  m_Encoder.ForwardEject();
               }

               FireEndWrite(e);

               break;
            }
         }
      }

      private void HandleStringResultOnDuplicateOperation(EventArgsDataReady e)
      {
         string itemAsString = (string)e.Item;

         // Mirrors the write handling, using OptionDuplicateParams and EndDuplicateEvent. Other
         // controller values raise no event.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.KeyServerModule:
            {
               if (m_AutoEject)
               {
                  m_Encoder.ForwardEject();
               }

               this.m_Log.Write("", "Firing End Duplicate...");
               FireEndDuplicate(e);
               
               break;
            }

            case EncodingControler.EncoderModule:
            {
               ServerSettings settings = m_Config.ActiveSettings;
               // The error path raises EndDuplicateEvent and skips the encoder call.
               if (m_InfoEncode == null || settings == null || settings.CardType == OmronCardType.ctNone)
               {
                  this.m_Log.WriteException("", "Invalid internal operation m_InfoEncode = null");
                  FireEndDuplicate(new EventArgsDataReady("Invalid internal operation m_InfoEncode = null"));
               }
               else
               {
                  OptionDuplicateParams optDuplicate = new OptionDuplicateParams(m_InfoEncode.CoutKeys, m_InfoEncode.AutoEject);

                  // Ecrire le premier track
                  optDuplicate.MainOptionWrite.InfoTrack = settings.CardType;
                  optDuplicate.MainOptionWrite.TrackToWrite = itemAsString;
                  optDuplicate.MainOptionWrite.Index = 0;

                  // Ecrire le second track 
                  if (settings.ExtraTrackReadOne != ISOType.ctNone)
                  {
                     if (m_InfoEncode.SuplementaryFirstISO == null ||
                        (int)m_InfoEncode.SuplementaryFirstISO.ISOToCardType != (int)settings.ExtraTrackReadOne ||
                        m_InfoEncode.SuplementaryFirstISO.ISOToCardType == OmronCardType.ctNone)
                     {
                        this.m_Log.WriteException("", "Invalid First Suplementary ISO config & request");
                     }
                     else
                     {
                        optDuplicate.SecondOptionWrite.Index = 1;
                        optDuplicate.SecondOptionWrite.InfoTrack = (OmronCardType)settings.ExtraTrackReadOne;
                        optDuplicate.SecondOptionWrite.TrackToWrite = m_InfoEncode.SuplementaryFirstISO.StrToWrite;
                     }
                  }

                  // Ecrire le troisème track 
                  if (settings.ExtraTrackReadTwo != ISOType.ctNone)
                  {
                     if (m_InfoEncode.SuplementarySecondISO == null ||
                        (int)m_InfoEncode.SuplementarySecondISO.ISOToCardType != (int)settings.ExtraTrackReadTwo ||
                        m_InfoEncode.SuplementarySecondISO.ISOToCardType == OmronCardType.ctNone)
                     {
                        this.m_Log.WriteException("", "Invalid Second Suplementary ISO config & request");
                     }
                     else
                     {
                        optDuplicate.LastOptionWrite.Index = 2;
                        optDuplicate.LastOptionWrite.InfoTrack = (OmronCardType)settings.ExtraTrackReadTwo;
                        optDuplicate.LastOptionWrite.TrackToWrite = m_InfoEncode.SuplementarySecondISO.StrToWrite;
                     }
                  }

                  this.m_Log.Write("", "Call DuplicateCard process");

                  if (m_PrefixLang != System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
                  {
                     // Remettre la langue par defaut
                     System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(m_PrefixLang);
                  }

                  // The encoder's answer arrives as a DuplicateCard operation and is completed by
                  // SignalResult.
                  m_Encoder.DuplicateCard(optDuplicate);
               }
               
               break;
            }
         }
      }

      private void HandleInfoClientKeyBaseResultOnReadCard(EventArgsDataReady e)
      {
         InfoClientKeyBase clientKeys = (InfoClientKeyBase)e.Item;

         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               // In encoder mode the server decoded only the main track, so the successful entries
               // of the encoder's last track array are copied in. Index 0 goes to MainTrackISO,
               // and indices 1 and 2 go to the supplementary ISOs. Failed entries are skipped and
               // leave the server's values in place.
               if (m_ResultReadWrite != null)
               {
                  foreach (OmrResultInfoTrack item in m_ResultReadWrite)
                  {
                     if (!item.FailOnProcess && item.Index == 0)
                        clientKeys.MainTrackISO = item.Result;
                     else if (!item.FailOnProcess && item.Index == 1)
                        clientKeys.SuplementaryFirstISO = new TrackInfoISO((ISOType)item.InfoTrack, item.Result);
                     else if (!item.FailOnProcess && item.Index == 2)
                        clientKeys.SuplementarySecondISO = new TrackInfoISO((ISOType)item.InfoTrack, item.Result);
                  }
               }

               break;
            }

            case EncodingControler.KeyServerModule:
            {
               // Do nothing
               break;
            }
         }

         // Reached for every controller value, including ones neither case matches, so the read
         // always ends with an optional eject and EndRead.
         this.m_Log.Write("", "ReadCard succeeded");

         // Ejecter la carte
         if (m_AutoEject)
         {
            m_Encoder.ForwardEject();
         }

         FireEndRead(e);
      }

      private void HandleStringResultOnGetVersion(EventArgsDataReady e)
      {
         // Encoder mode only logs the version. Both modes then pass the original arguments to
         // EndGetVersionEvent.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               this.m_Log.Write("", "Key Server Version: " + e.Item.ToString());
               break;
            }

            case EncodingControler.KeyServerModule:
            {
               // Do nothing
               break;
            }
         }
         FireEndGetVersion(e);
      }

      private void HandleStayOptionsResultOnGetOptions(EventArgsDataReady e)
      {
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               // The cast holds because AsyncDataReady dispatched on the StayOptions type. The
               // value and each label are written to the log only.
               StayOptions SO = (StayOptions)e.Item;
               this.m_Log.Write("", "Response : StayOptions");
               if (SO != null)
               {
                  this.m_Log.Write("", "Value : " + SO.Value);
                  if (SO.Labels != null)
                  {
                     foreach (string s in SO.Labels)
                     {
                        this.m_Log.Write("", "Label : " + s);
                     }
                  }
               }

               break;
            }

            case EncodingControler.KeyServerModule:
            {
               // Do nothing
               break;
            }
         }
         FireEndGetOptions(e);
      }

      private void HandleBoolResultOnUpdateNumberKeys(EventArgsDataReady e)
      {
         // The result is only logged in encoder mode. Every controller value ends with
         // EndUpdateNumberKeysEvent.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               this.m_Log.Write("", "UpdateNumberKeys operation successful.");
               break;
            }

            case EncodingControler.KeyServerModule:
            {
               // Do nothing
               break;
            }
         }
         FireEndUpdateNumberKeys(e);
      }

      /// <summary>
      /// Service du Encoder actif.
      /// </summary>
      /// <param name="sender">l'Emetteur de l'evenement</param>
      /// <param name="e">Evenement</param>
      private void m_Encoder_OnResultData(object sender, EventArgsResultData e)
      {
         // In key server mode the recorded m_ActiveOperation decides first. During a write or
         // duplicate only exceptions are reported here, because successes come from the server
         // through AsyncDataReady. During a swallow, encoder content ends the read. Otherwise the
         // encoder's reported operation selects CardIsOut or the encoder version.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.KeyServerModule:
            {
               this.m_Log.Write("m_Encoder_OnResultData", "Current operation: " + m_ActiveOperation);

               if (m_ActiveOperation == ActiveOperationEncoder.WriteCard
                  || m_ActiveOperation == ActiveOperationEncoder.DuplicateCard)
               {
                  if (e.Content is Exception)
                  {
                     CallType ct = CallType.Write;
                     if (m_ActiveOperation == ActiveOperationEncoder.DuplicateCard)
                        ct = CallType.Duplicate;

                     SignalResult(ct, e);
                  }
               }
               else if (m_ActiveOperation == ActiveOperationEncoder.SwallowCard)
               {
                  // Every encoder result that arrives while a swallow is active raises EndRead
                  // with its content, tagged as Read.
                  FireEndRead(new EventArgsDataReady(e.Content, CallType.Read));
               }
               else if (e.Operation == ActiveOperationEncoder.ForwardEject
                  || e.Operation == ActiveOperationEncoder.BackwardEject
                  || e.Operation == ActiveOperationEncoder.ForwardEjectTotal)
               {
                  FireCardIsOut(new EventArgsDataReady(e.Content, CallType.None));
               }
               else if (e.Operation == ActiveOperationEncoder.GetVersion)
               {
                  FireEndEncoderVersion(new EventArgsDataReady(e.Content, CallType.None));
               }
               break;
            }

            case EncodingControler.EncoderModule:
            {
               // In encoder mode the operation reported by the encoder decides. A read or swallow
               // result may be an exception, a string error or a track array.
               if (e.Operation == ActiveOperationEncoder.ReadCard || e.Operation == ActiveOperationEncoder.SwallowCard)
               {
                  if (e.Content is Exception)
                  {
                     this.m_Log.WriteException("OnResultData", (Exception)e.Content);
                     // An exception becomes EndRead carrying only its message text.
                     FireEndRead(new EventArgsDataReady(((Exception)e.Content).Message));
                  }
                  else if (e.Content is string)
                  {
                     this.m_Log.WriteException("OnResultData", e.Content.ToString());
                     FireEndRead(new EventArgsDataReady(e.Content.ToString(), CallType.Read));
                  }
                  else if (e.Content is OmrResultInfoTrack[])
                  {
                     // Stored so the server's later decode result can be filled in with the extra
                     // tracks in HandleInfoClientKeyBaseResultOnReadCard.
                     m_ResultReadWrite = (OmrResultInfoTrack[])e.Content;
                     foreach (OmrResultInfoTrack item in m_ResultReadWrite)
                     {
                        // Only the first entry with Index 0 counts. If it failed, EndRead gets an
                        // error; otherwise its text goes to the server for decoding, and the
                        // answer arrives in AsyncDataReady as Read. An array without an Index 0
                        // entry raises nothing.
                        if (item.Index == 0)
                        {
                           if (item.FailOnProcess)
                           {
                              this.m_Log.WriteError("OnResultData", "Failure reading track " + item.InfoTrack);
                              FireEndRead(new EventArgsDataReady("Unable to process the request!"));
                           }
                           else
                           {
                              m_Server.AsyncDecodeString(item.Result);
                           }

                           break;
                        }
                     }
                  }
               }
               else if (e.Operation == ActiveOperationEncoder.WriteCard)
               {
                  SignalResult(CallType.Write, e);
               }
               else if (e.Operation == ActiveOperationEncoder.DuplicateCard)
               {
                  SignalResult(CallType.Duplicate, e);
               }
               else if (e.Operation == ActiveOperationEncoder.GetCardFromStacker)
               {
                  // A stacker result completes a duplicate only when m_ActiveOperation is
                  // DuplicateCard; any other active operation completes it as a write.
                  CallType ct = CallType.Write;
                  if (m_ActiveOperation == ActiveOperationEncoder.DuplicateCard)
                     ct = CallType.Duplicate;

                  SignalResult(ct, e);
               }
               else
               {
                  // Any other operation counts as card-out, except GetVersion, which raises the
                  // encoder version event.
                  if (e.Operation == ActiveOperationEncoder.GetVersion)
                     FireEndEncoderVersion(new EventArgsDataReady(e.Content, CallType.None));
                  else
                     FireCardIsOut(new EventArgsDataReady(e.Content, CallType.None));
               }

               break;
            }
         }
      }

      private void SignalResult(CallType ct, EventArgsResultData e)
      {
         // Turns an encoder write or duplicate result into the matching end event. An exception
         // gives its message, a string passes through tagged with ct, a track array gives "OK"
         // unless the Index 0 entry failed, and anything else gives an error text. Only Index 0 is
         // checked, so an array with Index 0 succeeded and Index 1 failed still gives "OK".
         if (e.Content is Exception)
         {
            this.m_Log.Write("SignalResult", "Firing exception for " + ct);

            if (ct == CallType.Duplicate)
               FireEndDuplicate(new EventArgsDataReady(((Exception)e.Content).Message));
            else
               FireEndWrite(new EventArgsDataReady(((Exception)e.Content).Message));
         }
         else if (e.Content is string)
         {
            FireEndWriteOrDuplicate(ct, new EventArgsDataReady(e.Content.ToString(), ct)); 
         } 
         else if (e.Content is OmrResultInfoTrack[])
         {
            // Also stored, so a later read decode may merge these tracks.
            m_ResultReadWrite = (OmrResultInfoTrack[])e.Content;
            foreach (OmrResultInfoTrack item in m_ResultReadWrite)
            {
               if (item.Index == 0)
               {
                  if (item.FailOnProcess)
                  {
                     this.m_Log.WriteError("OnResultData", "Failed on track " + item.InfoTrack);
                     // This early return also skips the auto-eject at the end, so a failed main
                     // track leaves the card where it is.
                     FireEndWriteOrDuplicate(ct, new EventArgsDataReady("Unable to process the request!"));

                     return;
                  }
               }
            }

            this.m_Log.Write("OnResultData", "All ok so Send OK");
            FireEndWriteOrDuplicate(ct, new EventArgsDataReady("OK", ct));
         }
         else if (e.Content != null)
         {
            this.m_Log.WriteError("OnResultData", "Invalid data received " + e.Content);
            FireEndWriteOrDuplicate(ct, new EventArgsDataReady("Invalid data received " + e.Content.ToString())); 
         }
         else
         {
            this.m_Log.WriteError("OnResultData", "Invalid data received e.Content is null");
            FireEndWriteOrDuplicate(ct, new EventArgsDataReady("Invalid data received e.Content is null")); 
         }

         // Every other outcome, exceptions included, ends here. Ejection happens after the end
         // event has already been raised.
         if (m_AutoEject)
         {
            m_Encoder.ForwardEject();
         }
      }

      private void FireEndWriteOrDuplicate(CallType ct, EventArgsDataReady e)
      {
         // Any ct other than Duplicate goes to EndWriteEvent.
         if (ct == CallType.Duplicate)
            FireEndDuplicate(e);
         else
            FireEndWrite(e);
      }

      /// <summary>
      /// Ecoute l'evenement Message émis par l'Encoder.
      /// </summary>
      /// <param name="sender">L'émetteur de l'evenement</param>
      /// <param name="e">Evenement.</param>
      private void m_Encoder_OnMessage(object sender, EventArgsMessage e)
      {
         // The encoder's text is forwarded as it is, without translation.
         this.FireMessageEvent(new EventArgsMessageOmron(e.Message));
      }

      /// <summary>
      /// Ecoute l'evenement DisableAbort émis par l'Encoder.
      /// </summary>
      /// <param name="e">Evenement</param>
      private void m_Encoder_OnDisableAbort(EventArgs e)
      {
         FireDisableCancel(e);
      }

      /// <summary>
      /// Ecoute l'evenement Image émis par l'Encoder.
      /// </summary>
      /// <param name="sender">L'émetteur de l'evenement</param>
      /// <param name="e">Evenement.</param>
      private void m_Encoder_OnImageEvent(object sender, ImageEventArgsDevice e)
      {
         // Insert is the fallback for any device mode not listed below.
         ImageMode imageMode = ImageMode.Insert;
         switch (e.ImageModeDevice)
         {
            case ImageModeDevice.Insert:
               imageMode = ImageMode.Insert;
               break;

            case ImageModeDevice.Process:
               imageMode = ImageMode.Process;
               break;

            case ImageModeDevice.Eject:
               imageMode = ImageMode.Eject;
               break;
         }
         FireImageChange(new ImageEventArgs(imageMode));
      }

      void m_Encoder_OnCardInPosition(EventArgs e)
      {
         // Encoder mode ignores this event. In key server mode it is the second half of ReadCard,
         // WriteCard and DuplicateCard: the card fed in earlier is ready, and the server acts on
         // it using m_AutoEject and m_InfoToWrite from the request. m_ActiveOperation is never
         // reset to None in this class, so the last command decides, and eject operations fall to
         // the default case.
         switch (m_Config.EncoderIsControledBy)
         {
            case EncodingControler.EncoderModule:
            {
               break;
            }

            case EncodingControler.KeyServerModule:
            {
               m_Log.Write("", "Received event CardIsInPosition.");
               m_Log.Write("", "AutoEject: " + m_AutoEject);

               switch (m_ActiveOperation)
               {
                  case ActiveOperationEncoder.SwallowCard:
                  {
                     // Read operation
                     m_Log.Write("", "Calling ReadCardInfo method on key server");
                     m_Server.ReadCardInfo(m_AutoEject);
                     break;
                  }

                  case ActiveOperationEncoder.WriteCard:
                  {
                     // Write operation
                     m_Log.Write("", "Calling WriteCard method on key server");
                     WriteCardParameters options = new WriteCardParameters(m_AutoEject);
                     // m_InfoToWrite was stored by WriteCard; the server's result comes back
                     // through AsyncDataReady as a Write.
                     m_Server.WriteInfoOnCard(options, m_InfoToWrite); // informations to write
                     break;
                  }

                  case ActiveOperationEncoder.DuplicateCard:
                  {
                     // Duplicate
                     m_Log.Write("", "Calling DuplicateCard method on key server");
                     DuplicateCardParameters options = new DuplicateCardParameters(m_AutoEject, false);
                     // m_InfoToWrite was stored by DuplicateCard in key server mode; the server's
                     // result comes back through AsyncDataReady as a Duplicate.
                     m_Server.DuplicateCard(options, m_InfoToWrite); // informations to write
                     break;
                  }

                  default:
                  {
                     break;
                  }
               }

               break;
            }
         }
      }
      #endregion
   }
}
