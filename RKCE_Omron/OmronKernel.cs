/*
 * Drives a serial card encoder for BaseEncoder's operations: reading, writing and duplicating
 * cards, ejecting, cleaning, switching the lights and querying version or card presence. The
 * public operations generally check and claim Busy, record m_ActiveOperation, answer at once in
 * simulation mode and open the port. They then either finish inline or start a private Async*
 * worker with delegate BeginInvoke; the worker's finally block closes the port, resets the
 * operation and clears Busy. Most exchanges go through SendCommandAndGetStatus, which sends a text
 * command, waits for m_Communication_OnResponseReady to deliver the reply and returns its first
 * character as a status bitmap, leaving the rest in m_DataReceived. Long operations start a
 * TimerWatch on another thread, and their polling loops end when it raises WasTimeOutFunction or
 * m_EvtTimerSignaled. Results and prompts reach callers only through the Fire*Event methods.
 */
using System;
using Fendevan.Common;
using Fendevan.Communication;
using Fendevan.Communication.Serial;
using Fendevan.RKCE.Kernel;
using System.Text;
using System.Threading;
using System.Drawing;

namespace Fendevan.RKCE.Omron
{
	public class OmronKernel : BaseEncoder
	{
		/// <summary>
		/// Sent to abort a pending read. SendCommandAndGetStatus sends it automatically when one of
		/// the three READ_TRACK commands below times out, and AsyncReadCard sends it before polling
		/// and after each failed or finished read.
		/// </summary>
		public const string CANCEL_COMMAND = "!C";
		/// <summary>
		/// SendCommandAndGetStatus matches these exact strings in a switch to decide whether a
		/// timed-out command needs a cancel, so SendReadCardCommand must send the constants
		/// unchanged.
		/// </summary>
		public const string READ_TRACK1 = "!L1";
		public const string READ_TRACK2 = "!L2";
		public const string READ_TRACK3 = "!L3";

		/// <summary>
		/// Created in the constructor but not opened there: OpenCommunication opens it at the start
		/// of an operation and CloseCommunication closes it at the end. Dispose sets it to null,
		/// and SendCommandAndGetStatus then rebuilds it from m_Config on its next call.
		/// </summary>
		private SerialComunicationInterface m_Communication;
		/// <summary>
		/// Set by m_Communication_OnResponseReady once a reply has been decoded or has failed, and
		/// waited on by SendCommandAndGetStatus. BreakRead also sets it to release a pending wait.
		/// </summary>
		private AutoResetEvent m_DataReadySignal;
		/// <summary>
		/// Setting this before the TimerWatch timeout expires makes TimerWatch raise
		/// m_EvtTimerSignaled instead of WasTimeOutFunction. The workers set it to end their
		/// polling loops, and EndTimerWatchCall sets it in their finally blocks.
		/// </summary>
		private AutoResetEvent m_EvtTimer;
		/// <summary>
		/// Holds the latest reply with '(' and '\r' trimmed from both ends. Once
		/// SendCommandAndGetStatus returns, it holds the reply minus its first (status) character,
		/// which AsyncReadCard and GetVersion read as the payload.
		/// </summary>
		private string m_DataReceived;
		private bool m_disposed;
		/// <summary>
		/// True while an operation owns the encoder. It is always read and written through Busy
		/// under m_BusyLock, because async workers clear it from their own threads.
		/// </summary>
		private bool m_Busy;
		private object m_BusyLock = new object();
		/// <summary>
		/// Raised by TimerWatch when the function timeout runs out before m_EvtTimer is set. The
		/// polling loops read it through WasTimeOutFunction.
		/// </summary>
		private bool m_WasTimeOutFunction;
		/// <summary>
		/// Decides whether the write workers send !H or !B before their card loop.
		/// </summary>
		private bool m_HighDensity;
		/// <summary>
		/// Last status character that ProcessStatus accepted. It starts at '0', so a first status
		/// of '0' is not logged in the short form.
		/// </summary>
		private char m_OldStatus;
        private ConfigOmronKernel m_Config;

		/// <summary>
		/// Written by TimerWatch on its own thread and read without a lock by the polling loops.
		/// BeginTimerWatchCall clears it, together with WasTimeOutFunction, before each watch.
		/// </summary>
		private bool m_EvtTimerSignaled;
        /// <summary>
        /// Last full reply seen by SendCommandAndGetStatus. A reply equal to it is neither logged
        /// nor passed to ProcessStatus, so repeated identical !S polls stay out of the log.
        /// </summary>
        private string m_OldVal = "";
		public OmronKernel()
			:this(null)
		{
        }
    
        /// <summary>
        /// A null pConfig is replaced by a default ConfigOmronKernel before any setting is read.
        /// Density and both timeouts are copied from the configuration, the trace log and error
        /// holder are set up, and the serial interface is created with its reply handler attached;
        /// the port stays closed until an operation opens it.
        /// </summary>
        public OmronKernel(ConfigOmronKernel pConfig)
		{
			if(pConfig == null) pConfig = new ConfigOmronKernel();
            m_Config = pConfig;
            m_ActiveOperation = ActiveOperationEncoder.None;
			// Both events start unsignaled, so the first wait in SendCommandAndGetStatus or
			// TimerWatch blocks until a reply or a Set arrives.
			m_DataReadySignal = new AutoResetEvent(false);
			m_EvtTimer = new AutoResetEvent(false);
			m_disposed = false;
			// Busy, the timeout flag and the signalled flag all start false, so the first
			// CheckBusy passes and no loop sees a stale flag.
			this.Busy = WasTimeOutFunction = m_EvtTimerSignaled = false;
			m_HighDensity = pConfig.HighDensity;
			FunctionTimeOut = pConfig.FunctionTimeOut;
			CallTimeOut = pConfig.CallTimeOut;
			// Init ASTrace system
			m_pLogFile = new ASTraces();
			m_pLogFile.VersionCreateur = "1.1.0";
			m_pLogFile.Path = pConfig.PathTrace;
			m_pLogFile.TypeLogFile = ASTraces.WORKFILE.TYPE_LOG;
            m_pLogFile.Prefixe = "OMR";
            m_pLogFile.OrigineFichier = "Fendevan.Devices.EncoderOMR.dll";
            m_pLogFile.CreateurFichier = "Omron Encoder Kernel";
            m_Error = new ErrorHolder("OMR");
		    m_OldStatus = '0';
			m_pLogFile.Write("Configuration", "Serial COM Port = " + pConfig.Port.ToString() + "; BaudRate = " + pConfig.BaudRate + "; HighDensity = "+pConfig.HighDensity);
			m_pLogFile.Write("", "FunctionTimeOut = " + FunctionTimeOut+ " sec; CallTimeOut = " + CallTimeOut+" sec");
			// Only the port and baud rate from the configuration reach the interface; the same two
			// values are used again if SendCommandAndGetStatus has to rebuild it.
			m_Communication = new SerialComunicationInterface(pConfig.Port, pConfig.BaudRate);
			// The handler fills m_DataReceived and sets m_DataReadySignal. Without this
			// subscription, every SendCommandAndGetStatus call would wait out its full timeout.
			m_Communication.OnResponseReady+=new ResponseReadyEvent(m_Communication_OnResponseReady);
		}
	
		/// <summary>
		/// The write and duplicate workers read the backing field once, just before their card
		/// loop, so a change made after that point applies to the next operation.
		/// </summary>
		public bool HighDensity
		{
			get {return m_HighDensity;}
			set {m_HighDensity = value;}
		}

		#region Utility functions
	
		/// <summary>
		/// Looks up a message key in the encoder's resource set, in the language held in
		/// m_PrefixLang. OpenCommunication sets m_PrefixLang from the calling thread's UI culture,
		/// so messages follow the language of the thread that started the operation.
		/// </summary>
		private string GetTranslatedText(string pDictionaryCode)
		{
            return TranslatorResource.Translate("FendevanResources.dll", "FendevanResources.Resource_EncoderOmron",pDictionaryCode, m_PrefixLang);
		}

		/// <summary>
		/// The locked getter and setter make a worker thread's final Busy = false visible to the
		/// next caller's CheckBusy. CheckBusy only reads the flag, so every caller sets it itself
		/// right after.
		/// </summary>
		private bool Busy
		{
			get {lock(m_BusyLock) return m_Busy;}
			set {lock(m_BusyLock) m_Busy = value;}
		}

		/// <summary>
		/// Locks on this, the same monitor SendCommandAndGetStatus holds for a whole exchange.
		/// TimerWatch setting this flag therefore waits until any exchange in progress has
		/// returned.
		/// </summary>
		private bool WasTimeOutFunction
		{
			get {lock(this) return m_WasTimeOutFunction;}
			set {lock(this) m_WasTimeOutFunction = value;}
		}
	
		//BitMap
		private bool ItHasCards(char pStatus)
		{
			// Bit 5 (value 32) set means the stacker is empty. Example: '0' is 48 = 00110000,
			// which has bit 5 set, so ItHasCards('0') is false and a missing reply reads as an
			// empty stacker.
			return ((pStatus & 32) == 0);
		}


		private bool IsCardIn(char pStatus)
		{
			// Bit 3 (value 8). Example: 'H' is 72 = 01001000, so IsCardIn('H') is true, while '0'
			// (00110000) gives false.
			return ((pStatus & 8) != 0);
		}
		private bool IsCardOnExit(char pStatus)
		{
			// Bit 2 (value 4) marks a card in front of the encoder, the exit position tested by
			// the eject and read loops. '0' has it clear.
			return ((pStatus & 4) != 0);
		}
	
		private bool CardHasBeenWritten(char pStatus)
		{
			// Bit 0 (value 1). Example: 'I' is 73 = 01001001, so it is set, while 'H' (01001000)
			// has it clear; the write workers treat 'H' as a card that is inside but not written.
			return ((pStatus & 1) != 0);
		}
	
		private bool CardHasBeenRead(char pStatus)
		{
			// Bit 1 (value 2), which ProcessStatus reports as 'card has been read'.
			return ((pStatus & 2) != 0);
		}
	
		/// <summary>
		/// Sends the !XA command until the status no longer shows the card inside, then polls !S
		/// until it has also left the exit position. It returns true when the card leaves the exit,
		/// or when a status shows neither inside nor exit, including the '0' returned when no reply
		/// came. It returns false when a watch flag stopped the loops with the card still present.
		/// Only m_EvtTimerSignaled or WasTimeOutFunction end the loops while the card stays, so it
		/// relies on the caller's TimerWatch; a flag that is already true limits each loop to one
		/// pass.
		/// </summary>
		private bool InternalForwardEject()
		{
			m_pLogFile.Write("ForwardEject CMD", "!XA");
			char vTemp = '0';
			char vTempOld = '0';
			bool vCommandSent = false;
			do
			{
				// Resent on every outer pass while the status still shows the card inside.
				vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!XA", out vCommandSent);
				if(IsCardOnExit(vTemp) && !IsCardIn(vTemp))
				{
					// The prompt, the eject image and the 3 s wait happen only when this status
					// differs from the last one handled, so a card waiting at the exit does not
					// repeat them on later passes.
					if(vTempOld != vTemp)
					{
						vTempOld = vTemp;
						// m_IsKeyOperation chooses between the key prompt and the card prompt;
						// both texts come from GetTranslatedText.
						if (this.m_IsKeyOperation)
							FireMessageEvent(new EventArgsMessage(GetTranslatedText("GET_KEY")));
						else
							FireMessageEvent(new EventArgsMessage(GetTranslatedText("GET_FC")));
						FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Eject));
						TestTimeOutWait(3000);
					}

					do
					{
						// Each poll is a full exchange bounded by m_CallTimeOut, so this inner
						// loop advances at the pace of the encoder's replies.
						vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
						if(!IsCardOnExit(vTemp)) 
						{
							return true;
						}
					}//exit if card is ejected, timeout operation or eventtimer signaled
					while(IsCardOnExit(vTemp) && !m_EvtTimerSignaled && !WasTimeOutFunction);
				}
			}
			//exit if card is ejected, timeout operation or eventtimer signaled
			while(IsCardIn(vTemp) && !m_EvtTimerSignaled && !WasTimeOutFunction);			
			
			// Reached when the outer loop ends. Example: status '0' (00110000) has bits 3 and 2
			// clear and gives true, while a card still at the exit when a flag stopped the loop
			// gives false.
			return !IsCardIn(vTemp) && !IsCardOnExit(vTemp);
		}

        
		/// <summary>
		/// Picks the !Q mode sent before a read or write for the card type. ISO 1, ISO 2 and
		/// Solvator share !Q0, VingCard and Tesa share !Q2, and Inhova and Onity share !Q4. Atlas
		/// and any type not listed, such as ctNone, send nothing and return '0'. Every caller
		/// overwrites the returned status with the next command's reply, so that '0' is never
		/// tested.
		/// </summary>
		private char SendEmulationCommand(int vTimeOutCall, OmronCardType pType)
		{
			char vDataIn='0';
			bool vCommandSent = false;
			switch (pType)
			{
				case OmronCardType.ctCardIso1:
                case OmronCardType.ctCardIso2:
                case OmronCardType.ctLoyaltyCardSolvator:
					m_pLogFile.Write("", "Emulation mode set to !Q0");
					vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q0",out vCommandSent);

					break;
				case OmronCardType.ctCardIso3:
					m_pLogFile.Write("", "Emulation mode set to !Q1");
					vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q1",out vCommandSent);
					break;
				case OmronCardType.ctBadgeVingCard:
                case OmronCardType.ctBadgeTesa:
					m_pLogFile.Write("", "Emulation mode set to !Q2");
					vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q2",out vCommandSent);
					break;
				case OmronCardType.ctBadgeUnican:
					m_pLogFile.Write("", "Emulation mode set to !Q3");
					vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q3",out vCommandSent);
					break;
                case OmronCardType.ctBadgeInhova:
                case OmronCardType.ctBadgeOnity:
                    m_pLogFile.Write("", "Emulation mode set to !Q4");
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q4", out vCommandSent);
                    break;
                case OmronCardType.ctBadgeSaflok:
                    m_pLogFile.Write("", "Emulation mode set to !Q5");
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q5", out vCommandSent);
                    break;
                case OmronCardType.ctDenyFontaine:
                    m_pLogFile.Write("", "Emulation mode set to !Q6");
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!Q6", out vCommandSent);
                    break;
                case OmronCardType.ctBadgeAtlas:
                    m_pLogFile.Write("", "No emulation send in Ilco kaba Atlas format");
                    break;

			}
			return vDataIn;
		}

		/// <summary>
		/// Maps the card type to the track to read: ISO 1 uses READ_TRACK1; ISO 2, Solvator and
		/// DenyFontaine use READ_TRACK2; ISO 3 and the listed badge types use READ_TRACK3. The
		/// track data is left in m_DataReceived once the status character is stripped. A type not
		/// listed sends nothing and returns '0', which AsyncReadCard counts as a failed read.
		/// </summary>
		private char SendReadCardCommand(int vTimeOutCall, OmronCardType pType)
		{
			char vDataIn = '0';
			string vCommand = "";
			bool vCommandSent = false;
            
            switch (pType)
            {
                case OmronCardType.ctCardIso1:
                    vCommand = READ_TRACK1;
                    m_pLogFile.Write("Read card CMD", "CardType = " + pType.ToString() + " Cmd = " + vCommand);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, vCommand, out vCommandSent);
                    break;
                case OmronCardType.ctCardIso2:
                case OmronCardType.ctLoyaltyCardSolvator:
                case OmronCardType.ctDenyFontaine:
                    vCommand = READ_TRACK2;
                    m_pLogFile.Write("Read card CMD", "CardType = " + pType.ToString() + " Cmd = " + vCommand);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, vCommand, out vCommandSent);
                    break;
                case OmronCardType.ctBadgeVingCard:
                case OmronCardType.ctBadgeUnican:
                case OmronCardType.ctBadgeInhova:
                case OmronCardType.ctCardIso3:
                case OmronCardType.ctBadgeOnity:
                case OmronCardType.ctBadgeTesa:
                case OmronCardType.ctBadgeSaflok:
                case OmronCardType.ctBadgeAtlas:
                    vCommand = READ_TRACK3;
                    m_pLogFile.Write("Read card CMD", "CardType = " + pType.ToString() + " Cmd = " + vCommand);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, vCommand, out vCommandSent);
                    break;
            }

			return vDataIn;
		}


		/// <summary>
		/// Uses the same type-to-track mapping as SendReadCardCommand and appends the payload
		/// directly after !E1, !E2 or !E3. Example: ctCardIso2 with payload "12345" sends
		/// "!E212345". The write workers test the returned status with IsCardIn and
		/// CardHasBeenWritten; a type not listed returns '0' without sending.
		/// </summary>
		private char SendWriteCardCommand(int vTimeOutCall, OmronCardType pType, string ValToEncode)
		{
			char vDataIn='0';
			bool vCommandSent = false;
            switch (pType)
            {
                case OmronCardType.ctCardIso1:
                    m_pLogFile.Write("", "SendWriteCardCommand !E1" + ValToEncode);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!E1" + ValToEncode, out vCommandSent);
                    break;
                case OmronCardType.ctCardIso2:
                case OmronCardType.ctLoyaltyCardSolvator:
                case OmronCardType.ctDenyFontaine:
                    m_pLogFile.Write("", "SendWriteCardCommand !E2" + ValToEncode);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!E2" + ValToEncode, out vCommandSent);
                    break;
                case OmronCardType.ctBadgeVingCard:
                case OmronCardType.ctBadgeUnican:
                case OmronCardType.ctBadgeInhova:
                case OmronCardType.ctCardIso3:
                case OmronCardType.ctBadgeOnity:
                case OmronCardType.ctBadgeTesa:
                case OmronCardType.ctBadgeSaflok:
                    case OmronCardType.ctBadgeAtlas:
                    m_pLogFile.Write("", "SendWriteCardCommand !E3" + ValToEncode);
                    vDataIn = SendCommandAndGetStatus(vTimeOutCall, "!E3" + ValToEncode, out vCommandSent);
                    break;
            }
			m_pLogFile.Write("", "Returned value = " +vDataIn);
			return vDataIn;
		}

        /// <summary>
        /// Acts only for Atlas badges. Status 'H' (72 = 01001000: card inside, written bit clear)
        /// logs the likely cause, raises a failure result, then sends !Y and !XR straight to the
        /// interface without waiting for replies. Any other Atlas status only logs an unknown
        /// error, and the other types do nothing. The failure result is raised in addition to the
        /// one the calling worker fires later, so listeners can receive two.
        /// </summary>
        private void AnalyseWrongStatus(char pChWrongStatus, OmronCardType pType)
        {
            switch (pType)
            {
                case OmronCardType.ctBadgeAtlas:
                    if (pChWrongStatus == 'H')
                    {
                        m_pLogFile.WriteError("Encoder return an error status", "Error Status=" + pChWrongStatus);
                        m_pLogFile.WriteError("", "Possible raison : keycard invert ");
                        m_pLogFile.WriteError("", "Wrong Keycard track from atlas  ");

                        base.FireResultDataEvent(new EventArgsResultData(new Exception("Writing process keycard atlas(kaba/ilco) failed"),
                        this.m_ActiveOperation));
                        // These bypass SendCommandAndGetStatus: nothing waits for their replies,
                        // and no retry or timeout applies.
                        this.m_Communication.SendCommand("!Y");
                        m_pLogFile.Write("", "Card is inside");
                        m_pLogFile.Write("BackwardEject CMD", "!XR");
                        this.m_Communication.SendCommand("!XR");
                    }
                    else
                        m_pLogFile.WriteError("", "Encoder return an unknown error status ");
                    break;
                case OmronCardType.ctCardIso1:
                    break;
                case OmronCardType.ctCardIso2:
                    break;
                case OmronCardType.ctBadgeVingCard:
                    break;
                case OmronCardType.ctBadgeUnican:
                    break;
                case OmronCardType.ctBadgeInhova:
                    break;
                case OmronCardType.ctCardIso3:
                    break;
                case OmronCardType.ctBadgeOnity:
                    break;
                case OmronCardType.ctBadgeTesa:
                    break;
                case OmronCardType.ctBadgeSaflok:
                    break;
                case OmronCardType.ctDenyFontaine:
                    break;
            }
        }

		/// <summary>
		/// Sends one command and waits up to vTimeOutCall milliseconds for its reply, holding
		/// lock(this) throughout so exchanges from different threads never interleave. A failed
		/// send is tried once more after closing and reopening the port; if that also fails, it
		/// returns '0' with _resultCommand false. A timeout repeats the send, up to three sends in
		/// all, and after the third it raises a failure result and throws. On success it returns
		/// the reply's first character and leaves the rest in m_DataReceived; an empty reply
		/// returns '0'.
		/// </summary>
		private char SendCommandAndGetStatus(int vTimeOutCall, string ValCommand, out bool _resultCommand)
		{
			char vDataIn='0';
			lock(this)
			{
                // Clears the previous reply. The Set followed by Reset leaves the event
                // unsignaled, dropping any signal left by a reply that arrived outside an
                // exchange, such as one to !Z or !Y sent directly, so a stale signal cannot end
                // the wait below early.
                m_DataReceived = "";
				this.m_DataReadySignal.Set();
				this.m_DataReadySignal.Reset();

                // After Dispose has set the interface to null, a new one is built from m_Config
                // with the handler attached again; it is not opened here.
                if (this.m_Communication == null)
                {
                    this.m_pLogFile.Write("SendCommandAndGetStatus", "m_Communication = null; ValCommand = " + ValCommand);
                    m_Communication = new SerialComunicationInterface(m_Config.Port, m_Config.BaudRate);
                    m_Communication.OnResponseReady += new ResponseReadyEvent(m_Communication_OnResponseReady);
                }

                // vMaxRetry counts resends after the first try. Trace with three timeouts: i=0
                // times out and 0<2, so i becomes 1; i=1 times out and 1<2, so i becomes 2; i=2
                // times out and 2<2 is false, so the loop ends with i=3 after three sends. When
                // the first send is answered, the && stops before i++, so i stays 0 and the
                // success line below is skipped.
                int vMaxRetry = 2;    // Nombre de retry maximum
                int i = 0;
                bool vTimeOutError;
                do    // en cas d'échec d'envoi de la commande
                {
                    vTimeOutError = false;
                    if (i > 0) this.m_pLogFile.WriteError("SendCommandAndGetStatus", "Relaunch command (" + i + " time(s)) : " + ValCommand);

                    // A send failure does not count as a retry: the port is cycled and the command
                    // resent at once, inside the same attempt.
                    if (!(_resultCommand = this.m_Communication.SendCommand(ValCommand)))
                    {
                        this.m_pLogFile.WriteError("", "Unable to send data. CMD = " + ValCommand);
                        this.m_pLogFile.Write("", "Closing serial port");
                        this.m_Communication.Close();
                        this.m_pLogFile.Write("", "Opening serial port");
                        this.m_Communication.Open();
                        if (!(_resultCommand = this.m_Communication.SendCommand(ValCommand)))
                        {
                             // Returning here skips the timeout handling. The caller gets '0',
                             // which the bit helpers read as no card inside, none at the exit and
                             // an empty stacker.
                             return vDataIn;
                        }
                    }

                    // WaitOne takes the timeout in milliseconds; the callers scale m_CallTimeOut
                    // (for example 10× for reads, 15× for writes) for slow commands.
                    if (!this.m_DataReadySignal.WaitOne(vTimeOutCall, true)) // we got timeout on receive
                    {
                        vTimeOutError = true;
                        this.m_pLogFile.WriteError("SendCommandAndGetStatus", "Timeout. CMD = " + ValCommand);
                        // Only the three track reads get a cancel before the retry. The cancel is
                        // sent without waiting for its reply, and both before and after it the
                        // data and the signal are cleared again for the next attempt.
                        switch (ValCommand)
                        {
                             case READ_TRACK1:
                             case READ_TRACK2:
                             case READ_TRACK3:
                                // The encoder mai be hanging on a read command, send an cancel before bailing
                                this.m_pLogFile.WriteError("", "Current command is a read card, sending a cancel before retrying...");
                                m_DataReceived = "";
                                this.m_DataReadySignal.Reset();

                                if(!(_resultCommand=this.m_Communication.SendCommand(CANCEL_COMMAND)))
                                {
                                    this.m_pLogFile.WriteError("", "Unable to send data. CMD = " + CANCEL_COMMAND);
                                    this.m_pLogFile.Write("", "Closing serial port");
                                    this.m_Communication.Close();
                                    this.m_pLogFile.Write("", "Opening serial port");
                                    this.m_Communication.Open();
                                    if (!(_resultCommand = this.m_Communication.SendCommand(CANCEL_COMMAND)))
                                    {
                                        return vDataIn;
                                    }
                                }

                                break;
                            default:
                                break;
                        }
                        m_DataReceived = "";
                        this.m_DataReadySignal.Reset();
                    }
                }
                while ((vTimeOutError) && (i++ < vMaxRetry));

                // The result event is raised before the throw, so listeners learn of the timeout
                // even when the caller's catch block only logs it.
                if (vTimeOutError)    // all command have failed
                {
                    this.FireResultDataEvent(new EventArgsResultData(new Exception("Timeout, no response from the encoder."),
                    this.m_ActiveOperation));

                    throw new Exception("Timeout, no response from the encoder.");
                }

                if (i > 0) this.m_pLogFile.WriteHIGHLIGHT("SendCommandAndGetStatus", "Relaunch command : " + ValCommand + " => SUCCESSFULL");

				// This path is taken when the handler saw an error (it leaves m_DataReceived
				// empty) or when BreakRead set m_DataReadySignal before any reply arrived.
				if(m_DataReceived.Length == 0)
				{
					this.m_pLogFile.Write("", "No data received from encoder");
					return vDataIn;
				}
                vDataIn = m_DataReceived[0];
                // The comparison uses the whole reply, status and payload together; a change in
                // either one logs it and passes the status to ProcessStatus.
                if (m_OldVal != m_DataReceived)
                {
                    if (m_DataReceived.Length > 1) this.m_pLogFile.Write("Received", this.m_DataReceived);
				    m_OldVal = m_DataReceived;
                    this.ProcessStatus(vDataIn);
                }
                // Strips the status character so m_DataReceived holds only the payload. Example:
                // reply "I1234" returns 'I' and leaves "1234".
                m_DataReceived = m_DataReceived.Remove(0,1);
			
			}
			return vDataIn;
		}

		/// <summary>
		/// Runs when the serial interface reports a reply. The bytes are decoded with
		/// Encoding.Default and trimmed of '(' and '\r' at both ends; an error, a null response or
		/// a decoding exception leaves m_DataReceived empty. The finally block always sets
		/// m_DataReadySignal, so a waiting SendCommandAndGetStatus wakes even on failure and sees
		/// an empty reply rather than a timeout.
		/// </summary>
		private void m_Communication_OnResponseReady(object sender, EventArgsResponseReady e)
		{
            this.m_DataReceived = "";
            try
            {
                if (e.Error != null)
                    this.m_pLogFile.Write("OnResponseReady", e.Error.Message);
                else if (e.Response != null)
                    this.m_DataReceived = System.Text.Encoding.Default.GetString(e.Response).Trim(new char[] { '(', '\r' });
            }
            catch
            {
                this.m_DataReceived = "";
            }
            finally
            {
                this.m_DataReadySignal.Set();
            }
		}



		/// <summary>
		/// Short form: logs the status only when it differs from the last one accepted.
		/// </summary>
		private void ProcessStatus(char pStatus)
		{
			ProcessStatus(pStatus,false);
		}

		/// <summary>
		/// Logs the status only when it differs from m_OldStatus, unless WriteDet forces it.
		/// WriteDet adds a per-bit breakdown: stacker open, no stacker motion and empty stacker are
		/// written as errors, and the low-card alarm as a warning. m_OldStatus is updated in both
		/// cases, so a detailed log also suppresses the next short log of the same value. Example:
		/// 'I' (73 = 01001001) reports bits 6, 3 and 0 as set.
		/// </summary>
		private void ProcessStatus(char pStatus, bool WriteDet)
		{
			string vTemp;
			if(m_OldStatus!=pStatus || WriteDet)
			{
				m_OldStatus=pStatus;
			}
			else
			{
				return;
			}
			if(WriteDet)
			{
				m_pLogFile.Write("", "Analyse bytes status from encoder ");
				// PadLeft(8,'0') shows all eight bits; for example, 'H' prints as 01001000
				// followed by H/72.
				m_pLogFile.Write("", "WordStatus[binary value] = " + System.Convert.ToString(pStatus,2).PadLeft(8,'0') + "<BR>WordStatus[Ascii/Dec value] = " + pStatus + "/" + System.Convert.ToString((int)pStatus));
			
				vTemp="Bit7 status = ";
				if((pStatus & 128) !=0) 
				{
					vTemp+="1 (Stacker open)";
					m_pLogFile.WriteError("", vTemp);
				}
				else 
				{
					vTemp+="0 (Stacker closed)";
					m_pLogFile.Write("", vTemp);
				}
				vTemp="Bit6 status = ";
				if((pStatus & 64) !=0)
				{
					vTemp+="1 (Stacker is in order)";
					m_pLogFile.Write("", vTemp);
				}
				else
				{
					vTemp+="0 (No stacker motion)";
					m_pLogFile.WriteError("", vTemp);
				}
				vTemp="Bit5 status = ";
				if((pStatus & 32) !=0)
				{
					vTemp+="1 (No more cards in the stacker)";
					m_pLogFile.WriteError("", vTemp);
				}
				else
				{
					vTemp+="0 (Cards in the stacker)";
					m_pLogFile.Write("", vTemp);
				}
				vTemp="Bit4 status = ";
				if((pStatus & 16) !=0)
				{
					vTemp+="1 (Alarm, minimum number card level in the stacker is reached)";
					m_pLogFile.WriteWarning("", vTemp);
				}
				else
				{
					vTemp+="0 (Card level over minimum in the stacker)";
					m_pLogFile.Write("", vTemp);
				}
				vTemp="Bit3 status = ";
				if((pStatus & 8) !=0)
					vTemp+="1 (There is a card in the encoder)";
				else
					vTemp+="0 (No card in the encoder)";
				m_pLogFile.Write("", vTemp);
				vTemp="Bit2 status = ";
				if((pStatus & 4) !=0)
					vTemp+="1 (Card is in front of the encoder)";
				else
					vTemp+="0 (No card in front of the encoder)";
				m_pLogFile.Write("", vTemp);
				vTemp="Bit1 status = ";
				if((pStatus & 2) !=0)
					vTemp+="1 (Card has been read)";
				else
					vTemp+="0 (No card read)";
				m_pLogFile.Write("", vTemp);
				vTemp="Bit0 status = ";
				if((pStatus & 1) !=0)
					vTemp+="1 (Card is written)";
				else
					vTemp+="0 (No card written)";
				m_pLogFile.Write("", vTemp);

			}
			else
			{
				m_pLogFile.Write("", "WordStatus[binary value] = " + System.Convert.ToString(pStatus,2).PadLeft(8,'0') + "<BR>WordStatus[Ascii/Dec value] = " + pStatus + " / " + System.Convert.ToString((int)pStatus));
			}
		}

		/// <summary>
		/// Returns true and raises a failure result for _ActiveOperation when another operation
		/// holds Busy. It does not set Busy itself, so every caller sets it right after a false
		/// result.
		/// </summary>
		private bool CheckBusy(ActiveOperationEncoder _ActiveOperation)
		{
			if(Busy)
			{
				m_pLogFile.WriteError("", "Interface is busy, there is another call running.");
				base.FireResultDataEvent(new EventArgsResultData(
					new Exception("Interface is busy, there is another call running."),
					_ActiveOperation));
				return true;
			}
			return false;
		}

		/// <summary>
		/// In simulation mode, answers OK for the operation and tells the caller to return true at
		/// once without touching the port. Otherwise it leaves both ref flags as they were.
		/// </summary>
		private void SimulateStdOperation(ActiveOperationEncoder _ActiveOperation, ref bool _DoReturn, ref bool _ReturnValue)
		{
            if (m_Config.OmronInSimulation)
			{
				m_pLogFile.Write("", "Simulation is active");
				this.FireResultDataEvent(new EventArgsResultData("OK", _ActiveOperation));
				_DoReturn = true;
				_ReturnValue = true;
			}
		}

		/// <summary>
		/// Resets both ref flags, then opens the port if the interface exists and is closed. If the
		/// first open fails, it waits 3 s, closes and tries once more; a second failure raises a
		/// failure result and tells the caller to return false. An exception is only logged and
		/// leaves both flags false, so the caller carries on as if the port were open.
		/// </summary>
		private void OpenCommunication(ActiveOperationEncoder _ActiveOperation, ref bool _DoReturn, ref bool _ReturnValue)
		{
			_DoReturn=false;
			_ReturnValue=false;
            try
            {
                // A null interface skips opening altogether; SendCommandAndGetStatus is the only
                // place that rebuilds it.
                if (m_Communication != null && !m_Communication.IsOpen)
                {
                    if (!m_Communication.Open())
                    {
                        m_pLogFile.WriteError("", "Unable to open serial port. 1st attempt failed");
                        m_pLogFile.WriteError("", "Closing com port");
                        TestTimeOutWait(3000);
                        CloseCommunication();
                        if (!m_Communication.Open())
                        {
                            m_pLogFile.WriteError("", "Unable to open serial port. 2nd attempt failed");
                            FireResultDataEvent(new EventArgsResultData(new Exception("Unable to open port"), _ActiveOperation));
                            _DoReturn = true;
                            _ReturnValue = false;
                            return;
                        }
                    }
                }
                // Captured here, on the thread that called the public operation, so
                // GetTranslatedText uses that thread's language even when the messages are fired
                // from a worker thread.
                m_PrefixLang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                m_pLogFile.Write("Open Communication", m_Communication.IsOpen ? "OK" : "NOT OK", Color.FromArgb(150, 255, 150));
            }
            catch (Exception e)
            {
                m_pLogFile.WriteException ("OpenCommunication", e);
            }
        }

		/// <summary>
		/// Closes only an interface that exists and is open. The log reports OK when the port is
		/// now closed or there is no interface.
		/// </summary>
		private void CloseCommunication()
		{
			if(!(m_Communication == null || !m_Communication.IsOpen))
				m_Communication.Close();
			m_pLogFile.Write("Close Communication", (m_Communication != null && m_Communication.IsOpen) ? "NOT OK" : "OK", Color.FromArgb(255, 255, 150));
		}

        /// <summary>
        /// The delegate exists so BeginTimerWatchCall can run TimerWatch asynchronously through
        /// BeginInvoke; the Async* delegates below serve the public operations the same way.
        /// </summary>
        private delegate void TimerWatchDelegate(int vTimeOut);

		/// <summary>
		/// Clears both flags, then starts TimerWatch on another thread through the delegate's
		/// BeginInvoke. Both flags stay false until TimerWatch sets one. _FunctionTimeOut goes
		/// straight to WaitOne, so it is in milliseconds.
		/// </summary>
		private void BeginTimerWatchCall(int _FunctionTimeOut)
		{
				m_EvtTimerSignaled = WasTimeOutFunction = false;
				TimerWatchDelegate tmpdelegue = new TimerWatchDelegate(TimerWatch);
				tmpdelegue.BeginInvoke(_FunctionTimeOut, null, null);
		}

		/// <summary>
		/// Set releases a TimerWatch that is still waiting, which then raises m_EvtTimerSignaled.
		/// Reset clears the event when no watcher was waiting, so the next BeginTimerWatchCall does
		/// not end at once.
		/// </summary>
		private void EndTimerWatchCall()
		{
				m_EvtTimer.Set();
				m_EvtTimer.Reset();
		}

		/// <summary>
		/// Blocks the current thread for milisec milliseconds by waiting on a new event that
		/// nothing sets. It does not end early when m_EvtTimer or BreakRead fire.
		/// </summary>
		private void TestTimeOutWait(int milisec)
		{
			AutoResetEvent tmpEvTimer = new AutoResetEvent(false);
			tmpEvTimer.WaitOne(milisec, false);
		}
		#endregion


		
		/// <summary>
		/// Unregisters the trace prefix, then closes and disposes the serial interface;
		/// GC.SuppressFinalize keeps the finalizer from doing it again. SendCommandAndGetStatus
		/// rebuilds a null interface on its next call.
		/// </summary>
		public override void Dispose()
		{
			ErrorHolder.UnRegisterTrace(m_pLogFile.Prefixe);
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes and disposes the interface whether it is called from Dispose or from the
		/// finalizer. m_disposed is set only when disposing is true.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(m_Communication != null)
			{
				m_Communication.Close();
				m_Communication.Dispose();
			}
			m_Communication = null;
			if(!m_disposed)
			{
				if(disposing)
				{
					m_disposed=true;
				}
			}
			
		}
	


		~OmronKernel()
		{
			Dispose(false);
		}


		/// <summary>
		/// Runs on the thread started by BeginTimerWatchCall and ends in one of two ways. If
		/// vTimeOut milliseconds pass, it sets WasTimeOutFunction; if m_EvtTimer is set first, it
		/// sets m_EvtTimerSignaled. An exception is only logged and sets neither flag.
		/// </summary>
		private void TimerWatch(int vTimeOut)
		{
			try
			{
				if(!m_EvtTimer.WaitOne(vTimeOut, true))
				{
					WasTimeOutFunction = true;
					m_pLogFile.WriteError("", "TIMEOUT");
				}
				else
				{
					m_EvtTimerSignaled = true;
					m_pLogFile.Write("", "m_EvtTimer Signaled");
				}
			}
			catch(Exception err)
			{
				m_pLogFile.WriteError("TimerWatch", err.Message);
			}
		}

		/// Async calls

		private delegate void AsyncForwardEjectTotalDelegate();

		/// <summary>
		/// Worker for ForwardEjectTotal. It acts only when a card is inside or at the exit. A card
		/// at the exit is first put through an ISO 2 emulation and track 2 read with ten times the
		/// call timeout, whose data is ignored, and its status is then checked again. A card now
		/// inside gets !XT with twice the call timeout. The result is OK only if the final status
		/// shows neither position. No TimerWatch is started here, and nothing in it depends on the
		/// watch flags.
		/// </summary>
		private void AsyncForwardEjectTotal()
		{
			m_pLogFile.WriteStart("AsyncForwardEjectTotal");
			bool vCommandSent = false;
			try
			{
				char vTemp;
				try
				{
					this.FireMessageEvent(new EventArgsMessage(""));
					m_pLogFile.Write("", "Send Command LightsON(!Z)");
					// !Z goes straight to the interface without waiting for a reply; LightON sends
					// the same command.
					this.m_Communication.SendCommand("!Z");
					vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
					{
						m_pLogFile.Write("", "Card is inside");
						this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
						if(IsCardOnExit(vTemp))
						{
							m_pLogFile.Write("", "Card is on exit. Making a fake read.");
                            try
                            {
                                // Errors from this read are logged and swallowed so that the
                                // status check and the !XT eject still run.
                                vTemp = this.SendEmulationCommand(this.m_CallTimeOut, OmronCardType.ctCardIso2);
                                vTemp = this.SendReadCardCommand(10 * m_CallTimeOut, OmronCardType.ctCardIso2);
                            }
                            catch (Exception ex)
                            {
                                m_pLogFile.WriteException("AsyncForwardEjectTotal", ex);
                            }
                            vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
						}
						if(IsCardIn(vTemp))
						{
							m_pLogFile.Write("", "Send Command TotalEject(!XT)");
							m_pLogFile.Write("Forward TotalEject CMD", "!XT");
							vTemp = this.SendCommandAndGetStatus(2*m_CallTimeOut, "!XT", out vCommandSent);
						}
						if(!IsCardIn(vTemp)&&!IsCardOnExit(vTemp)) // if card not in any more the encoder
						{
							m_pLogFile.Write("", "Card was removed");
							FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
							FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Eject));
						}
						else  // otherwise the card is already in the encoder
						{
							ProcessStatus(vTemp,true);
							m_pLogFile.WriteError("", "Unable to remove the card");
							FireResultDataEvent(new EventArgsResultData(new Exception("Unable to bring out the card"), this.m_ActiveOperation));
						}
					}
					else
					{
						m_pLogFile.Write("", "Card is not inside");
						FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
					}
					m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
					this.m_Communication.SendCommand("!Y");
					this.FireMessageEvent(new EventArgsMessage(""));
				}
				catch(Exception err)
				{
					m_pLogFile.WriteException("AsyncForwardEjectTotal", err.Message);
				}
			}
			finally
			{
				// Closes the port and resets m_ActiveOperation before clearing Busy, so a caller
				// waiting on Busy never finds a half-finished state.
				CloseCommunication();
				m_ActiveOperation = ActiveOperationEncoder.None;
				Busy = false;
				m_pLogFile.WriteStop("AsyncForwardEjectTotal");
			}
		}


		private delegate void AsyncBackwardEjectDelegate();

		/// <summary>
		/// Worker for BackwardEject. With a card inside or at the exit, it sends !XR with three
		/// times the call timeout and reports OK only if the next status shows neither position.
		/// Without a card it reports OK at once. It ends by sending !Y and posting the WAIT
		/// message.
		/// </summary>
		private void AsyncBackwardEject()
		{
			m_pLogFile.WriteStart("AsyncBackwardEject");
			bool vCommandSent = false;
			try
			{
				this.FireMessageEvent(new EventArgsMessage(""));
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				char vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
				if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
				{
					m_pLogFile.Write("", "Card is inside");
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
					m_pLogFile.Write("BackwardEject CMD", "!XR");
					vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out vCommandSent);
					if(!IsCardIn(vTemp)&&!IsCardOnExit(vTemp)) // if card not in any more the encoder
					{
						m_pLogFile.Write("", "Card was removed");
						FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
					}
					else // otherwise the card is already in the encoder
					{
						ProcessStatus(vTemp,true);
						m_pLogFile.WriteError("", "Unable to remove the card");
						FireResultDataEvent(new EventArgsResultData(new Exception("Unable to bring out the card"), this.m_ActiveOperation));
					}
				}
				else
				{
					m_pLogFile.Write("", "Card is not inside");
					FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
				}
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");
				this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
			}
			catch(Exception err)
			{
					m_pLogFile.WriteException("AsyncBackwardEject", err.Message);
			}
			finally
			{
				CloseCommunication();
				m_ActiveOperation = ActiveOperationEncoder.None;
				Busy = false;
				m_pLogFile.WriteStop("AsyncBackwardEject");
			}
		}




		/// <summary>
		/// Same !XR sequence as AsyncBackwardEject, but it fires no result and leaves the port,
		/// Busy and m_ActiveOperation alone. That lets the write workers call it in the middle of
		/// an operation, between retries. Errors are logged and swallowed.
		/// </summary>
		private void InternalBackwardEject()
		{
			m_pLogFile.WriteStart("InternalBackwardEject");
			bool vCommandSent = false;
			try
			{
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				char vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
				if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
				{
					m_pLogFile.Write("", "Card is inside");
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
					m_pLogFile.Write("BackwardEject CMD", "!XR");
					vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out vCommandSent);
					if(!IsCardIn(vTemp)&&!IsCardOnExit(vTemp)) // if card not in any more the encoder
					{
						m_pLogFile.Write("", "Card was removed");
					}
					else // otherwise the card is already in the encoder
					{
						ProcessStatus(vTemp,true);
						m_pLogFile.WriteError("", "Unable to remove the card");
					}
				}
				else
				{
					m_pLogFile.Write("", "Card is not inside");
				}
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("InternalBackwardEject", err.Message);
			}
			finally
			{
				m_pLogFile.WriteStop("InternalBackwardEject");
			}
		}

		private delegate void AsyncClearOmronDelegate();

		/// <summary>
		/// Worker for ClearEncoder. It starts a TimerWatch, pushes out a card that is already
		/// inside with !XT, then polls !S. When a card is at the exit, it sends !N with ten times
		/// the call timeout and reports OK if the card is no longer inside; otherwise it tries !XA
		/// and reports failure if the card stays inside. It then sets m_EvtTimer to end the loop.
		/// While no card is at the exit, it prompts for insertion once per status change. If the
		/// last poll before the loop ended had no card at the exit, a failure is reported.
		/// </summary>
		private void AsyncClearOmron()
		{
			m_pLogFile.WriteStart("AsyncClearOmron");
			bool vCommandSent = false;
			try
			{
				bool blSuccefullCleaning =false;
				char vTemp='0';
				char vOldTemp='0';
				this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
				this.BeginTimerWatchCall(this.m_FunctionTimeOut);
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
				if(IsCardIn(vTemp))
				{
					m_pLogFile.Write("", "Card is inside");
					m_pLogFile.Write("ForwardEject CMD", "!XT");
					// Reply-bounded like the other exchanges; the card position it leaves is
					// picked up by the first !S poll in the loop below.
					vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!XT", out vCommandSent);
				}
				do
				{
					vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					if (IsCardOnExit(vTemp))
					{
						blSuccefullCleaning=true;
						this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
						m_pLogFile.Write("", "Send Command Clean(!N)");
						// The clean command gets ten times the call timeout; its returned status
						// decides between OK and the extra !XA attempt.
						vTemp = this.SendCommandAndGetStatus(10*m_CallTimeOut, "!N", out vCommandSent);
						if(!IsCardIn(vTemp))
						{
							m_pLogFile.Write("", "Command Clean OK");
							this.FireMessageEvent(new EventArgsMessage(""));
							FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
						}
						else
						{
							
							m_pLogFile.Write("", "Send Command FrontEject(!XA)");
							vTemp = this.SendCommandAndGetStatus(2*m_CallTimeOut, "!XA", out vCommandSent);
							if(IsCardIn(vTemp))
								FireResultDataEvent(new EventArgsResultData(new Exception("Unable to eject the card"), this.m_ActiveOperation));
						}
						// Ends the TimerWatch, which raises m_EvtTimerSignaled and lets the loop
						// exit.
						m_EvtTimer.Set();
					}
					else
					{
						// vOldTemp starts at '0', so a first status of '0' does not trigger the
						// prompt; any other first status does.
						if (vOldTemp != vTemp)
						{
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("INSERT_KEY")));
							FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Insert));
							vOldTemp = vTemp; // to loop only on modification
						}
						blSuccefullCleaning=false;
					}
				}
				//exit if Timeout, card inserted or eventTimerSignaled
				while (!this.m_EvtTimerSignaled&&!this.WasTimeOutFunction);
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");
				if(blSuccefullCleaning)
				{
					this.FireMessageEvent(new EventArgsMessage(""));
				}
				else
				{
					this.FireMessageEvent(new EventArgsMessage("STR_UNABLE_TO_CLEAN_KEY"));
					m_pLogFile.Write("", "Key was not inserted - unable to clean key");
					FireResultDataEvent(new EventArgsResultData(new Exception("Unable to clean key"), this.m_ActiveOperation));
				}
				
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("AsyncClearOmron", err.Message);
			}
			finally
			{
				CloseCommunication();
				this.EndTimerWatchCall();
				m_ActiveOperation = ActiveOperationEncoder.None;
				Busy = false;
				m_pLogFile.WriteStop("AsyncClearOmron");
			}
		}


		private delegate void AsyncForwardEjectDelegate();

		/// <summary>
		/// Worker for ForwardEject. It starts a TimerWatch for the function timeout so the waits in
		/// InternalForwardEject are bounded, and ejects a card that is inside or at the exit. In
		/// every branch it sets m_EvtTimer as soon as the outcome is known, then sends !Y and
		/// clears the message.
		/// </summary>
		private void AsyncForwardEject()
		{
			m_pLogFile.WriteStart("AsyncForwardEject");
			bool vCommandSent = false;
			try
			{
                m_pLogFile.Write("", "Start timer...");
                BeginTimerWatchCall(m_FunctionTimeOut);
				this.FireMessageEvent(new EventArgsMessage(""));

				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				char vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
				if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
				{
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
					if(this.InternalForwardEject())
					{
						m_pLogFile.Write("", "Card ejected.Setting the timer...");
						m_EvtTimer.Set();
						FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
					}
					else
					{
						m_pLogFile.Write("", "Card not ejected.Setting the timer...");
						m_EvtTimer.Set();
						FireResultDataEvent(new EventArgsResultData(new Exception("Timeout waiting card insertion"), this.m_ActiveOperation));
					}
				}
				else
				{
					m_pLogFile.Write("", "Card is not inside");
					m_pLogFile.Write("", "Setting the timer...");
					m_EvtTimer.Set();
					FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
				}
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");
				this.FireMessageEvent(new EventArgsMessage(""));
				m_pLogFile.Write("", "End body of AsyncForwardEject...");
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("AsyncForwardEject", err.Message);
				m_pLogFile.Write("", "Entered catch...");
			}
			finally
			{
				m_pLogFile.Write("", "Entered finally...");
				m_pLogFile.Write("", "Closing communication...");
				CloseCommunication();
				m_pLogFile.Write("", "Resetting timers...");
				this.EndTimerWatchCall();
				this.m_ActiveOperation = ActiveOperationEncoder.None;
				this.Busy = false;
				m_pLogFile.Write("", "Ending function...");
				m_pLogFile.WriteStop("AsyncForwardEject");
			}
		}

		private delegate void AsyncReadCardDelegate(OptionReadParams pOption);

		/// <summary>
		/// Worker for ReadCard. It cancels any pending read, then polls !S until a card is inside
		/// or at the exit, prompting once per status change while it waits. For each requested
		/// option in order (main, second, last), it sets the emulation mode and reads with ten
		/// times the call timeout, storing the payload in the matching slot. A failed slot ejects
		/// the card and waits for it again, up to three attempts. The loop ends only through
		/// m_EvtTimerSignaled or WasTimeOutFunction, and the final result is fired after it.
		/// </summary>
		private void AsyncReadCard(OptionReadParams pOption)
		{
			m_pLogFile.WriteStart("AsyncReadCard");
			EventArgsResultData finalmsg=null;
			bool vCommandSent = false;
			try
			{
				int iCountTry=0;
				// One slot per option, always three, even for options left at ctNone; slot indexes
				// are fixed at 0, 1 and 2.
				OmrResultInfoTrack[] arResInfos = new OmrResultInfoTrack[]
				{ 
					new OmrResultInfoTrack(pOption.MainOptionRead), 
					new OmrResultInfoTrack(pOption.SecondOptionRead), 
					new OmrResultInfoTrack(pOption.LastOptionRead) 
				};
				arResInfos[0].Index = 0;
				arResInfos[1].Index = 1;
				arResInfos[2].Index = 2;
				char vTemp='0';
				char vTempOld='0';
				BeginTimerWatchCall(m_FunctionTimeOut);
 
				FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
				m_pLogFile.Write("", "Send Command CancelOldRead(!C)");
				// Clears any read the encoder may still be waiting on before polling starts.
				SendCommandAndGetStatus(m_CallTimeOut, CANCEL_COMMAND, out vCommandSent);
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				m_Communication.SendCommand("!Z");
				do // infinite+read loop until event timer signaled or timeout occurd or card is in ready state to read
				{
					vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					ProcessStatus(vTemp);

					if(IsCardIn(vTemp) || IsCardOnExit(vTemp))  // if in or on exit state
					{
						m_pLogFile.Write("", "Card was inserted or was already inside. Start reading...");
						//Execute the 3 read commands...
						FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_READING")));
						FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));
						
						// Read main option request if requested
						if(pOption.MainOptionRead != OmronCardType.ctNone)
						{
							vTemp = SendEmulationCommand(m_CallTimeOut, pOption.MainOptionRead);
							vTemp = SendReadCardCommand(10*m_CallTimeOut, pOption.MainOptionRead);
							ProcessStatus(vTemp, true);
							// Taken right after the read returns, while m_DataReceived still holds
							// that read's payload; the next exchange clears it.
							arResInfos[0].Result = m_DataReceived;
							// A status of '0' means the send failed or the reply was empty. Either
							// that or empty track data marks the slot failed and sends a cancel.
							if(vTemp == '0' || arResInfos[0].Result == null || arResInfos[0].Result.Length == 0) // if some wrong response
							{
								if(arResInfos[0].Result == null)
									m_pLogFile.WriteError("Read Result", "DataReceived is null value");
								else
									m_pLogFile.WriteError("Read Result", "DataReceived lenght = " + arResInfos[0].Result.Length);
								m_pLogFile.WriteError("", "Unable to read track " + pOption.MainOptionRead);
								this.ProcessStatus(vTemp, true);
								arResInfos[0].FailOnProcess = true;
								m_pLogFile.Write("", "Send Command CancelOldRead(!C)");
								SendCommandAndGetStatus(m_CallTimeOut, CANCEL_COMMAND, out vCommandSent);
							}
							else
							{
								arResInfos[0].FailOnProcess = false;
								vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
							}
						}
				
						// Read second option request if requested
						if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
						{
							if(pOption.SecondOptionRead != OmronCardType.ctNone)
							{
								vTemp = SendEmulationCommand(m_CallTimeOut, pOption.SecondOptionRead);
								vTemp = SendReadCardCommand(10*m_CallTimeOut, pOption.SecondOptionRead);
								ProcessStatus(vTemp, true);
								arResInfos[1].Result = m_DataReceived;
								if(vTemp == '0' || arResInfos[1].Result == null || arResInfos[1].Result.Length == 0) // if some wrong response
								{
									if(arResInfos[1].Result == null)
										m_pLogFile.WriteError("Read Result", "DataReceived is null value");
									else
										m_pLogFile.WriteError("Read Result", "DataReceived lenght = " + arResInfos[1].Result.Length);
									m_pLogFile.WriteError("", "Unable to read track " + pOption.SecondOptionRead);
									this.ProcessStatus(vTemp, true);
									arResInfos[1].FailOnProcess = true;
									m_pLogFile.Write("", "Send Command CancelOldRead(!C)");
									SendCommandAndGetStatus(m_CallTimeOut, CANCEL_COMMAND, out vCommandSent);
								}
								else
								{
									arResInfos[1].FailOnProcess = false;
									vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
								}
							}
						}

						// Read third option request if requested
						if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
						{
							if(pOption.LastOptionRead != OmronCardType.ctNone)
							{
								vTemp = SendEmulationCommand(m_CallTimeOut, pOption.LastOptionRead);
								vTemp = SendReadCardCommand(10*m_CallTimeOut, pOption.LastOptionRead);
								ProcessStatus(vTemp, true);
								arResInfos[2].Result = m_DataReceived;
								if(vTemp == '0' || arResInfos[2].Result == null || arResInfos[2].Result.Length == 0) // if some wrong response
								{
									if(arResInfos[2].Result == null)
										m_pLogFile.WriteError("Read Result", "DataReceived is null value");
									else
										m_pLogFile.WriteError("Read Result", "DataReceived lenght = " + arResInfos[2].Result.Length);
									m_pLogFile.WriteError("", "Unable to read track " + pOption.LastOptionRead);
									this.ProcessStatus(vTemp, true);
									arResInfos[2].FailOnProcess = true;
									m_pLogFile.Write("", "Send Command CancelOldRead(!C)");
									SendCommandAndGetStatus(m_CallTimeOut, CANCEL_COMMAND, out vCommandSent);
								}
								else
								{
									arResInfos[2].FailOnProcess = false;
									vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
								}
							}
						}

						// Any failed slot counts one attempt: the user is told, the card is
						// ejected with InternalForwardEject, and vTempOld is reset so the insert
						// prompt shows again on the next poll. On the third failure, the final
						// message becomes an error and m_EvtTimer ends the loop. Example: failures
						// on the first two attempts followed by a clean third read still report
						// success.
						if(arResInfos[0].FailOnProcess || arResInfos[1].FailOnProcess || arResInfos[2].FailOnProcess)	// the read operation failed
						{
							// Loop one card off and wait for re-insertion until it works ont three attempt limit.
							++iCountTry;
							FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_READ")));
							TestTimeOutWait(3000);
							// eject card
							InternalForwardEject();
							if(iCountTry >= 3) // 3 tries to try to read again
							{
								m_pLogFile.WriteError("", "Cannot read the card, dispite 3 retries.");
								finalmsg = new EventArgsResultData(new Exception("No tries remaining. Failure reading the card."), this.m_ActiveOperation);
								m_EvtTimer.Set();
							}
							else
							{
								vTempOld = '0';
							} // loop to restart the read operation now that the user removed the card.
						}
						else
						{
							// Even with every slot read, success requires the latest status to
							// show the card inside; a card that reached only the exit position is
							// reported as a failed read.
							if(IsCardIn(vTemp)) // If card not ejected, it means that encoder read it
							{
								m_pLogFile.WriteHIGHLIGHT("", "Read card result = SUCCEEDED.");

								finalmsg = new EventArgsResultData(arResInfos, this.m_ActiveOperation);
							}
							else 
							{
								m_pLogFile.WriteError("", "Read card result = FAILED.");
								//Unable to read your card
								finalmsg = new EventArgsResultData(new Exception("Unable to read your card!"), this.m_ActiveOperation);
							}
							// The loop ends once TimerWatch reports this signal; the cancel and
							// the optional auto-eject run first, within the same pass.
							m_EvtTimer.Set();
							SendCommandAndGetStatus(m_CallTimeOut, CANCEL_COMMAND, out vCommandSent);
							if(pOption.AutoEject)
								this.InternalForwardEject();
						}
					}
					else // card is not inside
					{
						// Prompts only when the status changes, so a steady empty slot does not
						// flood the message event.
						if(vTempOld != vTemp)
						{
							if (this.m_IsKeyOperation)
								FireMessageEvent(new EventArgsMessage(GetTranslatedText("INSERT_KEY")));
							else 
								FireMessageEvent(new EventArgsMessage(GetTranslatedText("INSERT_FC")));

							FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Insert));
							if(IsCardIn(vTemp))
							{
								m_pLogFile.Write("", "Card already inside.");
							}
							else
							{
								m_pLogFile.Write("", "... waiting card insertion");
							}
							vTempOld = vTemp;	
						}
					}
				}
				//exit if Timeout, card inserted or eventTimerSignaled
				while (!m_EvtTimerSignaled && !WasTimeOutFunction);
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				m_Communication.SendCommand("!Y");
				FireMessageEvent(new EventArgsMessage(""));

				// A timeout takes precedence over the signal. A signal with no finalmsg, for
				// example one from BreakRead, is reported as a stopped read.
				if(WasTimeOutFunction)
				{
					FireResultDataEvent(new EventArgsResultData(
						new Exception("Timeout waiting card insertion"), m_ActiveOperation));
					
				}
				else if (m_EvtTimerSignaled) // normally the finalmsg is always set to an exception or success
				{
					if(finalmsg == null)
					{
						FireResultDataEvent(new EventArgsResultData(
							new Exception("ReadCard stopped"), m_ActiveOperation));
					}else
						FireResultDataEvent(finalmsg);
				}
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("AsyncReadCard", err.Message);
				// Unlike most workers, this one also turns an exception into a failure result, so
				// the caller always gets an answer.
				FireResultDataEvent(new EventArgsResultData(err, this.m_ActiveOperation));
			}
			finally
			{
				CloseCommunication();
				EndTimerWatchCall();
				m_ActiveOperation = ActiveOperationEncoder.None;
				Busy = false;
				m_pLogFile.WriteStop("AsyncReadCard");
			}
		}

		private delegate void AsyncWriteCardDelegate(OptionWriteParams pOption);

		/// <summary>
		/// Worker for WriteCard. It pulls back any card already present, selects high or low
		/// density, then writes CountWrite cards one after another. On each card the main track
		/// gets up to three attempts with a back-eject between them, while the second and last
		/// tracks get one attempt each. A card that ends inside with no error is forward-ejected
		/// unless it is the last one and AutoEject is off. The first failed card raises its own
		/// failure and ends the run; otherwise the final result is fired from the finally block.
		/// </summary>
		private void AsyncWriteCard(OptionWriteParams pOption)
		{
			m_pLogFile.WriteStart("AsyncWriteCard");
			int iMaxCountTry = 3;
			bool vCommandSent = false;
			EventArgsResultData finalmsg = null;
			try
			{
				OmrResultInfoTrack[] arResInfos = new OmrResultInfoTrack[]
				{ 
					new OmrResultInfoTrack(pOption.MainOptionWrite.InfoTrack), 
					new OmrResultInfoTrack(pOption.SecondOptionWrite.InfoTrack), 
					new OmrResultInfoTrack(pOption.LastOptionWrite.InfoTrack) 
				};
				arResInfos[0].Index = pOption.MainOptionWrite.Index;
				arResInfos[1].Index = pOption.SecondOptionWrite.Index;
				arResInfos[2].Index = pOption.LastOptionWrite.Index;
	
				char vTemp = '0';
				// The watch covers the whole batch. Example: CountWrite 2 with a function timeout
				// of 30000 gives a 60000 ms watch.
				this.BeginTimerWatchCall( pOption.CountWrite*this.m_FunctionTimeOut );
				this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_WRITING")));
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				m_pLogFile.Write("", "Send Command (!S)");
				vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S",out vCommandSent);
				ProcessStatus(vTemp, false);
				
				bool blError=false;
				// The stacker bit is checked once before any card is touched; an empty stacker
				// skips straight to the failure branch below.
				if(this.ItHasCards(vTemp))
				{
					if (IsCardIn(vTemp) || IsCardOnExit(vTemp))
					{
						m_pLogFile.Write("", "Card is inside");
						m_pLogFile.Write("BackwardEject CMD", "!XR");
						// A card already present is pulled back before writing starts, with the
						// same 3× timeout the backward-eject paths use.
						vTemp = SendCommandAndGetStatus(3 * m_CallTimeOut, "!XR", out vCommandSent);
					}
					if(m_HighDensity)
					{
						this.m_pLogFile.Write("", "Send Command SetHighDensity(!H)");
						vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!H", out vCommandSent);
					}
					else
					{
						this.m_pLogFile.Write("", "Send Command SetLowDensity(!B)");
						vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!B", out vCommandSent);
					}
					int i=0;
					for(;i<pOption.CountWrite;i++)
					{
						// iCountTry starts at zero for every card, so each card gets its own three
						// attempts at the main track.
						int iCountTry = 0; // each card has its own tries
						// Uses the status from the previous exchange; for later cards, this is the
						// !S status read before the previous card was ejected.
						if(!ItHasCards(vTemp))
						{
							ProcessStatus(vTemp, true);
							this.m_pLogFile.WriteError("", "Unable to process the request!");
							blError=true;
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
							this.FireResultDataEvent(new EventArgsResultData(new Exception("Unable to process the request !"),this.m_ActiveOperation));
							break;
						}
						this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_WRITING")));
						FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));
						// To Write
						// Write main option request if requested
						if(pOption.MainOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.MainOptionWrite.InfoTrack);
							do // Write card the first time in the achivments, the second time in the encoding channel, and check response
							{
								
								iCountTry++; // not a read card loop
								vTemp = SendEmulationCommand(m_CallTimeOut, pOption.MainOptionWrite.InfoTrack);
								vTemp = this.SendWriteCardCommand(15 * m_CallTimeOut, pOption.MainOptionWrite.InfoTrack, pOption.MainOptionWrite.TrackToWrite);
								// For Onity, the returned status is replaced by 'I' (73 =
								// 01001001), which has both the inside bit (8) and the written bit
								// (1) set, so an Onity write always takes the success branch
								// whatever the encoder replied.
								if(pOption.MainOptionWrite.InfoTrack == OmronCardType.ctBadgeOnity)
									vTemp = 'I';
								else
									this.ProcessStatus(vTemp, true);
								if(IsCardIn(vTemp))
								{
									// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
									if(!CardHasBeenWritten(vTemp))
									{
										// A failed attempt marks slot 0 failed and waits 3 s.
										// Below the limit, the card is pulled back and the do loop
										// writes again; on the third failure, it is pulled back
										// and the loop ends with the slot still failed.
										m_pLogFile.WriteError("", "Write card result[" + iCountTry + "] = FAILED. Track = " + pOption.MainOptionWrite.InfoTrack);
										this.AnalyseWrongStatus(vTemp, pOption.MainOptionWrite.InfoTrack);
										arResInfos[0].Result = "FAIL";
										arResInfos[0].FailOnProcess = true;
										blError = true;
										// Important part. TestTimeOutWait for 3 seconds like the org version.
										TestTimeOutWait(3000);
										if(iCountTry >= iMaxCountTry)
										{
											 InternalBackwardEject();
											this.m_ActiveOperation = ActiveOperationEncoder.WriteCard;
											break; // comment mind : we break because if the retry dont work, we dont want to go to other cards too.
										}
										else // Retry (very important part)
										{
											InternalBackwardEject();
											// Setting m_EvtTimer ends this operation's TimerWatch
											// with m_EvtTimerSignaled true, and nothing starts a
											// new one. The card loop tests only
											// WasTimeOutFunction, so from here on the function
											// timeout no longer stops the run.
											m_EvtTimer.Set();
											this.m_pLogFile.Write("", "Retrigger timer");
										}
									}
									else
									{
										m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.MainOptionWrite.InfoTrack);
										
										// Get the final response of the keycard read becoming due to command sent 'SendWriteCardCommand'
										// It permits to put 0 to the next bit (Have been written).
										vTemp=this.SendCommandAndGetStatus(this.m_CallTimeOut, "!S",out vCommandSent);
											
										arResInfos[0].Result = "OK";
										// A success on a retry clears the blError set by the
										// earlier failed attempts of the same card.
										blError=false;
										arResInfos[0].FailOnProcess = false;
										m_EvtTimer.Set();
										this.m_pLogFile.Write("", "Retrigger timer");

										break; // it works, we dont want to retry/loop anymore and go to the next keycard
									}
								}
								else
								{
									this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [MainOptionWrite]");
									arResInfos[0].Result = "FAIL";
									arResInfos[0].FailOnProcess = true;
									blError = true;
									break; // same explanation as previously
								}
							}
							while (iCountTry < iMaxCountTry);
						}
						// Write second option request if requested ( no condition to track it fail ))
						if(pOption.SecondOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.SecondOptionWrite.InfoTrack);
							vTemp = SendEmulationCommand(m_CallTimeOut, pOption.SecondOptionWrite.InfoTrack);
							vTemp = this.SendWriteCardCommand(15*m_CallTimeOut, pOption.SecondOptionWrite.InfoTrack, pOption.SecondOptionWrite.TrackToWrite);
							this.ProcessStatus(vTemp, true);
							if(IsCardIn(vTemp))
							{
								// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
								if(!CardHasBeenWritten(vTemp))
								{
									this.m_pLogFile.WriteError("", "Write card result = FAILED. Track = " + pOption.SecondOptionWrite.InfoTrack);
									arResInfos[1].Result = "FAIL";
									arResInfos[1].FailOnProcess = true;
									blError = true;
								}
								else
								{
									this.m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.SecondOptionWrite.InfoTrack);
									vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S",out vCommandSent);
									arResInfos[1].Result = "OK";
								}
							}
							else
							{
								this.ProcessStatus(vTemp, true);
								this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [first additional track]");
								arResInfos[1].Result = "FAIL";
								arResInfos[1].FailOnProcess = true;
								blError = true;
							}
						}
						// Write third option request if requested
						if(pOption.LastOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.LastOptionWrite.InfoTrack);
							vTemp = SendEmulationCommand(m_CallTimeOut, pOption.LastOptionWrite.InfoTrack);
							vTemp = this.SendWriteCardCommand(15*m_CallTimeOut, pOption.LastOptionWrite.InfoTrack, pOption.LastOptionWrite.TrackToWrite);
							this.ProcessStatus(vTemp, true);
							if(IsCardIn(vTemp))
							{
								// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
								if(!CardHasBeenWritten(vTemp))
								{
									this.m_pLogFile.WriteError("", "Write card result = FAILED. Track = " + pOption.LastOptionWrite.InfoTrack);
									arResInfos[2].Result = "FAIL";
									arResInfos[2].FailOnProcess = true;
									blError = true;
								}
								else
								{
									this.m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.LastOptionWrite.InfoTrack);
									vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
									arResInfos[2].Result = "OK";
								}
							}
							else
							{
								this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [second additional track]");
								arResInfos[2].Result = "FAIL";
								arResInfos[2].FailOnProcess = true;
								blError = true;
							}
						}

						//If the card is placed in exit channel, we put it in storage
						vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
						if(IsCardIn(vTemp) && !blError)
						{
							// Example: with CountWrite 3 and AutoEject off, cards 0 and 1 are
							// ejected to make room for the next, and card 2 (CountWrite-1) stays
							// in the encoder.
							if(pOption.AutoEject || i!=pOption.CountWrite-1)
								this.InternalForwardEject();
						}
						else
						{
							// Show the 'UNABLE_TO_WRITE'
							// Write a message
							blError = true;
							// This path raises its own failure result and returns, so finalmsg
							// stays null and the finally block closes up without firing a second
							// result. A status of '0' (no reply) is handled like a card at the
							// exit and pulled back.
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
							this.FireResultDataEvent(new EventArgsResultData(new Exception("[EC_OMRXX]- write key card process failed / unable to write key card"), this.m_ActiveOperation));
							vTemp = SendCommandAndGetStatus(this.m_CallTimeOut, "!S", out vCommandSent);
							if(this.IsCardOnExit(vTemp) || vTemp == '0')
							{
								m_pLogFile.Write("BackwardEject CMD", "!XR");
								vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out vCommandSent);
							}
							this.FireMessageEvent(new EventArgsMessage(""));
							return;
						}

						// Checked once per card after its tracks are written; a timeout fires its
						// own failure and breaks out of the loop.
						if(WasTimeOutFunction)
						{
							this.m_pLogFile.WriteError("Timeout waiting card insertion", "");
							blError = true;	
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
							this.FireResultDataEvent(new EventArgsResultData( new Exception("[EC_OMR11]-Timeout waiting card insertion"), this.m_ActiveOperation));
							break;
						}
					}
				}
				else
				{
					ProcessStatus(vTemp, true);
					this.m_pLogFile.WriteError("", "Unable to process the request ! No more cards in the stacker.");
					blError = true;	
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
					this.TestTimeOutWait(3000);
					this.FireResultDataEvent(new EventArgsResultData(new Exception("Unable to process the request!"), this.m_ActiveOperation));
				}
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");

				// Failures that broke out of the card loop (empty stacker, timeout) have already
				// raised their own results, so callers then also receive this generic failure from
				// the finally block.
				if(!blError)
				{
					m_ActiveOperation = ActiveOperationEncoder.WriteCard;
					finalmsg = new EventArgsResultData(arResInfos, this.m_ActiveOperation);
				}
				else
				{
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
					this.TestTimeOutWait(3000);
					finalmsg = new EventArgsResultData(new Exception("[EC_OMRXX]- write key card process failed / unable to write key card"), this.m_ActiveOperation);
					vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					if(IsCardOnExit(vTemp))
					{
						this.m_pLogFile.Write("BackwardEject CMD", "!XR");
						vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out vCommandSent);
					}
				}
				
			}
			catch(Exception err)
			{
				this.m_pLogFile.WriteException("AsyncWriteCard", err.Message);
			}
			finally
			{
				this.CloseCommunication();
				this.EndTimerWatchCall();
				this.m_ActiveOperation = ActiveOperationEncoder.None;
				this.Busy = false;
				this.m_pLogFile.WriteStop("AsyncWriteCard");
				// the result comes once the encoder is free, as its handler may start the next operation (auto-eject)
				if(finalmsg != null)
				{
					this.FireResultDataEvent(finalmsg);
					this.FireMessageEvent(new EventArgsMessage(""));
				}
			}
		}

		/// <summary>
		/// Synchronous status check. It waits 500 ms, then reads Busy five times, waiting another
		/// 500 ms after each busy reading, which gives a running operation up to 3 s to finish. If
		/// the encoder is still busy, it raises a failure and returns false; in simulation, it
		/// returns false. Otherwise it opens the port, sends !S and tests the inside bit. The
		/// finally block closes the port and clears Busy only if this call claimed it.
		/// </summary>
		public override bool IsCardInside
		{
			get
			{
				TestTimeOutWait(500);
				for(int i = 0; i < 5; i++)
				{
					if(Busy)
					{
						m_pLogFile.Write("IsCardInside", "Interface is busy, waiting 500 miliseconds...");
						TestTimeOutWait(500);
					}
				}
				bool blBusy = false;
				bool blDoReturn = false;
				bool blReturn = false;
				bool vCommandSent = false;

				m_pLogFile.WriteStart("IsCardInside");
				try
				{
					if((blBusy = CheckBusy(ActiveOperationEncoder.None)))
						return false;

					Busy = true;
					if(m_Config.OmronInSimulation)
					{
						m_pLogFile.Write("", "Simulation is active");
						return false;
					}
					// m_ActiveOperation is not set by this property, so any open failure is
					// reported under whatever operation value it currently holds.
					OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
					if(blDoReturn)
						return blReturn;

					char vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					return IsCardIn(vTemp);
				}
				catch(Exception err)
				{
					m_pLogFile.WriteException("", err);
					return false;
				}
				finally
				{
					if(!blBusy)
					{
						CloseCommunication();
						this.m_ActiveOperation = ActiveOperationEncoder.None;
						Busy = false;
					}
					m_pLogFile.WriteStop("IsCardInside");
				}
			}
		}

        /// <summary>
        /// Same sequence as IsCardInside, but a card at the exit also counts as present, and a busy
        /// encoder yields true instead of false.
        /// </summary>
        public override bool IsCardInsideOrOnExit
        {
            get
            {
                TestTimeOutWait(500);
                for (int i = 0; i < 5; i++)
                {
                    if (Busy)
                    {
                        m_pLogFile.Write("IsCardInside", "Interface is busy, waiting 500 miliseconds...");
                        TestTimeOutWait(500);
                    }
                }
                bool blBusy = false;
                bool blDoReturn = false;
                bool blReturn = false;
                bool vCommandSent = false;

                m_pLogFile.WriteStart("IsCardInsideOrOnExit");
                try
                {
                    if ((blBusy = CheckBusy(ActiveOperationEncoder.None)))
                        return true;

                    Busy = true;
                    if (m_Config.OmronInSimulation)
                    {
                        m_pLogFile.Write("", "Simulation is active");
                        return false;
                    }
                    OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
                    if (blDoReturn)
                        return blReturn;

                    char vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
                    return IsCardIn(vTemp) || IsCardOnExit(vTemp);
                }
                catch (Exception err)
                {
                    m_pLogFile.WriteException("", err);
                    return false;
                }
                finally
                {
                    if (!blBusy)
                    {
                        CloseCommunication();
                        this.m_ActiveOperation = ActiveOperationEncoder.None;
                        Busy = false;
                    }
                    m_pLogFile.WriteStop("IsCardInsideOrOnExit");
                }
            }
        }

		/// <summary>
		/// Sends !Z straight to the interface without awaiting a status reply, so the result
		/// reflects only whether the send succeeded. The port is closed again in finally.
		/// </summary>
		public override bool LightON()
		{
			bool blBusy = false;
			bool blDoReturn = false;
			bool blReturn = false;
			bool vCommandSent = false;

			try
			{
				if((blBusy = CheckBusy(ActiveOperationEncoder.LightON)))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.LightON;
				SimulateStdOperation(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				vCommandSent = this.m_Communication.SendCommand("!Z");
				if(!vCommandSent)
					FireResultDataEvent(new EventArgsResultData(new Exception("Unable to send data"), this.m_ActiveOperation));
				else
					FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));
				
				return vCommandSent;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("LightON", err);
				return false;
			}
			finally
			{
				if(!blBusy)
				{
					CloseCommunication();
					m_ActiveOperation = ActiveOperationEncoder.None;
					Busy = false;
				}
			}
		}

		/// <summary>
		/// Sends !Y the same way LightON sends !Z, reporting only whether the send succeeded.
		/// </summary>
		public override bool LightOFF()
		{
			bool blBusy = false;
			bool blDoReturn = false;
			bool blReturn = false;
			bool vCommandSent = false;

			try
			{
				if((blBusy = CheckBusy(ActiveOperationEncoder.LightOFF)))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.LightOFF;
				SimulateStdOperation(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				m_pLogFile.Write("", "Send Command LightsOFF(!Z)");
				vCommandSent = this.m_Communication.SendCommand("!Y");
				if(!vCommandSent)
					FireResultDataEvent(new EventArgsResultData(new Exception("Unable to send data"), this.m_ActiveOperation));
				else
					FireResultDataEvent(new EventArgsResultData("OK", this.m_ActiveOperation));

				return vCommandSent;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("LightOFF", err);
				return false;
			}
			finally
			{
				if(!blBusy)
				{
					CloseCommunication();
					m_ActiveOperation = ActiveOperationEncoder.None;
					Busy = false;
				}
			}
		}

		/// <summary>
		/// Waits up to 3 s for Busy as IsCardInside does, claims the encoder and starts
		/// AsyncForwardEject. A true return means only that the worker started; the outcome arrives
		/// as a result event. On this path Busy stays set until the worker's finally block clears
		/// it, which is why every early return here clears it explicitly.
		/// </summary>
		public override bool ForwardEject()
		{
			m_pLogFile.WriteStart("ForwardEject");
			this.TestTimeOutWait(500);
			for(int i = 0; i < 5; i++)
			{
				if(Busy)
				{
					m_pLogFile.Write("IsCardInside", "Interface is busy, waiting 500 miliseconds...");
					this.TestTimeOutWait(500);
				}
			}
			bool blDoReturn = false;
			bool blReturn = false;

			try
			{
				if(CheckBusy(ActiveOperationEncoder.ForwardEject))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.ForwardEject;
				SimulateStdOperation(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				OpenCommunication(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

                AsyncForwardEjectDelegate tmpDelegate = new AsyncForwardEjectDelegate(this.AsyncForwardEject);
                m_pLogFile.Write("", "Call ForwardEject Async...");
                tmpDelegate.BeginInvoke(null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("ForwardEject", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("ForwardEject");
			}
		}

		/// <summary>
		/// Starts AsyncForwardEjectTotal without the busy wait ForwardEject does, so a busy encoder
		/// fails at once. Busy is released by the worker on success and here on every early exit.
		/// </summary>
		public override bool ForwardEjectTotal()
		{
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("ForwardEjectTotal");

			try
			{
				if(CheckBusy(ActiveOperationEncoder.ForwardEjectTotal))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.ForwardEjectTotal;
				SimulateStdOperation(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				OpenCommunication(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				AsyncForwardEjectTotalDelegate tmpDelegate = new AsyncForwardEjectTotalDelegate(this.AsyncForwardEjectTotal);
				m_pLogFile.Write("", "Call ForwardEjectTotal Async...");
				tmpDelegate.BeginInvoke(null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("ForwardEjectTotal", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("ForwardEjectTotal");
			}
		}

		/// <summary>
		/// Starts AsyncBackwardEject using the same claim, simulation, open and release pattern as
		/// ForwardEjectTotal.
		/// </summary>
		public override bool BackwardEject()
		{
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("BackwardEject");

			try
			{
				if(CheckBusy(ActiveOperationEncoder.BackwardEject))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.BackwardEject;
				SimulateStdOperation(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				OpenCommunication(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}
				AsyncBackwardEjectDelegate tmpDelegate = new AsyncBackwardEjectDelegate(this.AsyncBackwardEject);
				m_pLogFile.Write("", "Call BackwardEject Async...");
				tmpDelegate.BeginInvoke(null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("BackwardEject", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("BackwardEject");
			}
		}

		/// <summary>
		/// Starts AsyncClearOmron using the same claim, simulation, open and release pattern; the
		/// worker runs until a card has been cleaned or the function timeout expires.
		/// </summary>
		public override bool ClearEncoder()
		{
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("ClearOmron");

			try
			{
				if(CheckBusy(ActiveOperationEncoder.ClearOmron))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.ClearOmron;

				SimulateStdOperation(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				OpenCommunication(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				AsyncClearOmronDelegate tmpDelegate = new AsyncClearOmronDelegate(this.AsyncClearOmron);
				m_pLogFile.Write("", "Call ClearOmron Async...");
				tmpDelegate.BeginInvoke(null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("ClearOmron", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("ClearOmron");
			}
		}


		/// <summary>
		/// Synchronous: sends !V and fires m_DataReceived, the reply without its first character,
		/// as the result. A timeout makes SendCommandAndGetStatus throw after raising its own
		/// failure, and false is then returned.
		/// </summary>
		public override bool GetVersion()
		{
			bool blBusy = false;
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("GetVersion");
			bool vCommandSent = false;

			try
			{
				if((blBusy = CheckBusy(ActiveOperationEncoder.GetVersion)))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.GetVersion;

				SimulateStdOperation(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				OpenCommunication(this.m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
					return blReturn;

				this.SendCommandAndGetStatus(m_CallTimeOut, "!V", out vCommandSent);
				FireResultDataEvent(new EventArgsResultData(m_DataReceived, this.m_ActiveOperation));
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("GetVersion", err);
				return false;
			}
			finally
			{
				if(!blBusy)
				{
					CloseCommunication();
					m_ActiveOperation = ActiveOperationEncoder.None;
					Busy = false;
				}
				m_pLogFile.WriteStop("GetVersion");
			}
		}

		/// <summary>
		/// Does not claim Busy; it interrupts the running operation. Setting m_EvtTimer lets the
		/// loops see m_EvtTimerSignaled, and setting m_DataReadySignal wakes a pending exchange,
		/// which then returns '0' if no reply has been stored yet. It then sends !Y. Returns false
		/// when nothing is running or the port is closed.
		/// </summary>
		public override bool BreakRead()
		{
			m_pLogFile.WriteStart("BreakRead");
			try
			{
				if(this.Busy && this.m_Communication.IsOpen)
				{
					this.m_EvtTimer.Set();
					this.m_DataReadySignal.Set();
					m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
					this.m_Communication.SendCommand("!Y");
					
					return true;
				}
				return false;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("BreakRead", err);
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("BreakRead");
			}
		}

		/// <summary>
		/// Before claiming the encoder, it calls IsCardInside, which claims and releases Busy and
		/// closes the port itself. A card found inside is pulled back with !XR, and the read is
		/// refused only if that fails. After the busy check, simulation answers at once with the
		/// configured strings, a request naming no track is rejected, and otherwise AsyncReadCard
		/// is started. A non-OptionReadParams argument becomes null, and the first member access
		/// throws into the catch, which returns false.
		/// </summary>
		public override bool ReadCard(object options)
		{
			OptionReadParams pOption = options as OptionReadParams;
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("ReadCard");

			try
			{
				if(this.IsCardInside) // check if card is inside
				{
					// false alarm of 'IsCardInside' : la carte peut rester reconnue comme étant dans l'encodeur alors
					// qu'elle n'y est pas: si on la retire d'une main et qu'on relance une operation read de suite, cela donne
					// l'erreur : carte dans l'encodeur!!! 

					this.m_pLogFile.WriteWarning("", "Card already inside encoder. Attempting to eject it.");
					m_pLogFile.WriteStart("AsyncBackwardEject");
					// blSuccess first receives each exchange's send result. If the !S poll no
					// longer shows the card, for example because it was pulled out by hand, the
					// value stays true from that send and the read continues.
					bool blSuccess = false;
						
					try
					{
						char vTemp;
						// If this send fails, SendCommandAndGetStatus reopens the port and tries
						// again. A second failure returns '0' with blSuccess false, and the read
						// is aborted as a stuck card.
						vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out blSuccess);
						if(IsCardIn(vTemp) || IsCardOnExit(vTemp))
						{
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
							m_pLogFile.Write("BackwardEject CMD", "!XR");
							vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out blSuccess);
							if(!IsCardIn(vTemp)&&!IsCardOnExit(vTemp)) // if card not in any more the encoder
							{
								m_pLogFile.Write("", "Card was removed");
								blSuccess=true;
							}
							else // otherwise the card is already in the encoder
							{
								ProcessStatus(vTemp,true);
								m_pLogFile.WriteError("", "Unable to remove the card");
								blSuccess=false;
							}
						}
					}
					catch(Exception err)
					{
						m_pLogFile.WriteException("AsyncBackwardEject", err.Message);
					}
					finally
					{
						// Closes the port again and clears Busy before the normal path below
						// claims the encoder and reopens the port.
						this.CloseCommunication();
						this.Busy = false;
						m_pLogFile.WriteStop("AsyncBackwardEject");
					}
						
					if(!blSuccess)
					{
						m_pLogFile.WriteError("", "Card not ejected. Read operation aborded.");
						base.FireResultDataEvent(new EventArgsResultData(new Exception("Card stuck inside encoder."), ActiveOperationEncoder.ReadCard));
						this.Busy = false;
						return false;
					}
				}
					

				if(CheckBusy(ActiveOperationEncoder.ReadCard))
					return false;

				Busy = true;
				// To Read
                this.m_ActiveOperation = ActiveOperationEncoder.ReadCard;
				if(m_Config.OmronInSimulation)
				{
					m_pLogFile.Write("", "Simulation is active");
					// Simulation fills all three slots with the configured strings and marks none
					// failed, regardless of which options were requested.
					OmrResultInfoTrack[] ctracks= new OmrResultInfoTrack[]{
						   	new OmrResultInfoTrack(pOption.MainOptionRead),
							new OmrResultInfoTrack(pOption.SecondOptionRead),
							new OmrResultInfoTrack(pOption.LastOptionRead) 
						};
					ctracks[0].Index = 0;
					ctracks[0].FailOnProcess = false;			
					ctracks[0].Result = m_Config.OnSimulationMainReadStr;
					ctracks[1].Index = 1;
					ctracks[1].FailOnProcess = false;			
					ctracks[1].Result = m_Config.OnSimulationSecondReadStr;
					ctracks[2].Index = 2;
					ctracks[2].FailOnProcess = false;
					ctracks[2].Result = m_Config.OnSimulationLastReadStr;

					base.FireResultDataEvent(new EventArgsResultData(ctracks, this.m_ActiveOperation));
					Busy = false;
					return true;
				}
				else if(pOption.MainOptionRead == OmronCardType.ctNone && pOption.SecondOptionRead == OmronCardType.ctNone  && pOption.LastOptionRead == OmronCardType.ctNone)
				{
					m_pLogFile.WriteError("", "Invalid track request.");
					base.FireResultDataEvent(new EventArgsResultData(new Exception("Invalid track request"), this.m_ActiveOperation));
					Busy = false;
					return false;
				}


				
				OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}
				
				AsyncReadCardDelegate tmpDelegate = new AsyncReadCardDelegate(this.AsyncReadCard);
				m_pLogFile.Write("", "Call ReadCard Async...");
				tmpDelegate.BeginInvoke(pOption, null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("ReadCard");
			}
		}

		/// <summary>
		/// Claims the encoder and, outside simulation, validates the request before starting
		/// AsyncWriteCard. A request is rejected when no track is requested, CountWrite is 0, or a
		/// requested track has an empty payload. Example: MainOptionWrite with ctCardIso2 and
		/// TrackToWrite "" fails even if the other tracks are valid.
		/// </summary>
		public override bool WriteCard(object options)
		{
			OptionWriteParams pOption = options as OptionWriteParams;
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("WriteCard");

			try
			{
				if(CheckBusy(ActiveOperationEncoder.WriteCard))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.WriteCard;

				// Simulation echoes each payload back as the track result, with no failures and
				// fixed indexes taken from the options.
				if(m_Config.OmronInSimulation)
				{
					m_pLogFile.Write("", "Simulation is active");
					OmrResultInfoTrack[] ctracks= new OmrResultInfoTrack[]{
						   	new OmrResultInfoTrack(pOption.MainOptionWrite.InfoTrack),
							new OmrResultInfoTrack(pOption.SecondOptionWrite.InfoTrack),
							new OmrResultInfoTrack(pOption.LastOptionWrite.InfoTrack) 
						};

					ctracks[0].Index = pOption.MainOptionWrite.Index;
					ctracks[0].FailOnProcess = false;
                    ctracks[0].Result = pOption.MainOptionWrite.TrackToWrite;
					ctracks[1].Index = pOption.SecondOptionWrite.Index;
					ctracks[1].FailOnProcess = false;			
					ctracks[1].Result = pOption.SecondOptionWrite.TrackToWrite;
					ctracks[2].Index = pOption.LastOptionWrite.Index;
					ctracks[2].FailOnProcess = false;
					ctracks[2].Result = pOption.LastOptionWrite.TrackToWrite;
					base.FireResultDataEvent(new EventArgsResultData(ctracks, this.m_ActiveOperation));

					Busy = false;
					return true;
				}
				else 
					if((pOption.MainOptionWrite.InfoTrack == OmronCardType.ctNone && pOption.SecondOptionWrite.InfoTrack == OmronCardType.ctNone  && pOption.LastOptionWrite.InfoTrack == OmronCardType.ctNone)
					|| pOption.CountWrite == 0 || ((pOption.MainOptionWrite.TrackToWrite.Length == 0 && pOption.MainOptionWrite.InfoTrack != OmronCardType.ctNone) || (pOption.SecondOptionWrite.TrackToWrite.Length == 0  && pOption.SecondOptionWrite.InfoTrack != OmronCardType.ctNone) || (pOption.LastOptionWrite.TrackToWrite.Length == 0 && pOption.LastOptionWrite.InfoTrack != OmronCardType.ctNone)))
				{
					m_pLogFile.WriteError("", "Invalid track request.");
					base.FireResultDataEvent(new EventArgsResultData(new Exception("Invalid track request"), this.m_ActiveOperation));
					Busy = false;
					return false;
				}

				OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				AsyncWriteCardDelegate tmpDelegate = new AsyncWriteCardDelegate(this.AsyncWriteCard);
				m_pLogFile.Write("", "Call WriteCard Async...");
				tmpDelegate.BeginInvoke(pOption, null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("WriteCard");
			}
		}

		private delegate void AsyncDuplicateCardDelegate(OptionDuplicateParams pOption);

		/// <summary>
		/// Same flow as AsyncWriteCard, with the duplicate operation and error text, and three
		/// differences. There is no Onity status override. The third failed main-track attempt ends
		/// the retries without a back-eject. A failed card breaks out of the loop instead of
		/// returning, so besides the card's own failure result, the finally block also fires the
		/// generic failure prepared below.
		/// </summary>
		private void AsyncDuplicateCard(OptionDuplicateParams pOption)
		{
			m_pLogFile.WriteStart("AsyncDuplicateCard");

            int iMaxCountTry = 3; // maximum retries allowed
			bool vCommandSent = false;
			EventArgsResultData finalmsg = null;
			try
			{
				OmrResultInfoTrack[] arResInfos = new OmrResultInfoTrack[] 
				{
					new OmrResultInfoTrack(pOption.MainOptionWrite.InfoTrack),
					new OmrResultInfoTrack(pOption.SecondOptionWrite.InfoTrack),
					new OmrResultInfoTrack(pOption.LastOptionWrite.InfoTrack)
				};
				arResInfos[0].Index = pOption.MainOptionWrite.Index;
				arResInfos[1].Index = pOption.SecondOptionWrite.Index;
				arResInfos[2].Index = pOption.LastOptionWrite.Index;

				char vTemp = '0';
				// As in the write worker, the watch spans the whole batch: CountWrite times the
				// function timeout, in milliseconds.
				this.BeginTimerWatchCall( pOption.CountWrite*this.m_FunctionTimeOut );
				this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_WRITING")));
				m_pLogFile.Write("", "Send Command LightsON(!Z)");
				this.m_Communication.SendCommand("!Z");
				m_pLogFile.Write("", "Send Command (!S)");
				vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
				this.ProcessStatus(vTemp, false);

				bool blError=false;
				if(this.ItHasCards(vTemp))
				{
					if (IsCardIn(vTemp) || IsCardOnExit(vTemp))
					{
						this.m_pLogFile.Write("", "Card is inside");
						this.m_pLogFile.Write("BackwardEject CMD", "!XR");
						vTemp = this.SendCommandAndGetStatus(3 * m_CallTimeOut, "!XR", out vCommandSent);
					}
					if(m_HighDensity)
					{
						this.m_pLogFile.Write("", "Send Command SetHighDensity(!H)");
						vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!H", out vCommandSent);
					}
					else
					{
						this.m_pLogFile.Write("", "Send Command SetLowDensity(!B)");
						vTemp = this.SendCommandAndGetStatus(m_CallTimeOut, "!B", out vCommandSent);
					}
					
					int i=0;
					for(;i<pOption.CountWrite;i++)
					{
						int iCountTry = 0; // each card has its own tries
						if(!this.ItHasCards(vTemp))
						{
							ProcessStatus(vTemp, true);
							this.m_pLogFile.WriteError("", "Unable to process the request!");
							blError=true;
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
							this.FireResultDataEvent(new EventArgsResultData(new Exception("Unable to process the request !"),this.m_ActiveOperation));
							break; // break for loop
						}
						
						
						this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_WRITING")));
						FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));
						// To Write
						// Write main option request if requested
						if(pOption.MainOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.MainOptionWrite.InfoTrack);
							do // Write card the first time in the achivments, the second time in the encoding channel, and check response
							{
								iCountTry++; // not a read card loop
                                vTemp = SendEmulationCommand(m_CallTimeOut, pOption.MainOptionWrite.InfoTrack);
								vTemp = this.SendWriteCardCommand(15*m_CallTimeOut, pOption.MainOptionWrite.InfoTrack, pOption.MainOptionWrite.TrackToWrite);
								this.ProcessStatus(vTemp, true);
								if(IsCardIn(vTemp))
								{
									// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
									if(!CardHasBeenWritten(vTemp))
									{
										m_pLogFile.WriteError("", "Write card result[" + iCountTry + "] = FAILED. Track = " + pOption.MainOptionWrite.InfoTrack);
										this.AnalyseWrongStatus(vTemp, pOption.MainOptionWrite.InfoTrack);
										arResInfos[0].Result = "FAIL";
										arResInfos[0].FailOnProcess = true;
										blError = true;
										// Important part. TestTimeOutWait for 3 seconds like the org version.
										TestTimeOutWait(3000);
										// Here the last failed attempt ends the retries with the
										// card not pulled back; only attempts below the limit call
										// InternalBackwardEject.
										if(iCountTry >= iMaxCountTry)
										{
											break; // comment mind : we break because if the retry dont work, 
											// we dont want to go to other cards too.
										}
										else // Retry (very important part)
										{
											InternalBackwardEject();
											// As in the write worker, this ends the TimerWatch;
											// afterwards only WasTimeOutFunction is tested, and
											// nothing sets it again during this run.
											m_EvtTimer.Set();
											this.m_pLogFile.Write("", "Retrigger timer");
										}
									}
									else
									{
										m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.MainOptionWrite.InfoTrack);
										
										// Get the final response of the keycard read becoming due to command sent 'SendWriteCardCommand'
										// It permits to put 0 to the next bit (Have been written).
										vTemp=this.SendCommandAndGetStatus(this.m_CallTimeOut, "!S",out vCommandSent);

										// Set the final response like this card have finish is job.
										arResInfos[0].Result = "OK";
										blError=false;
										arResInfos[0].FailOnProcess = false;
										m_EvtTimer.Set();
										this.m_pLogFile.Write("", "Retrigger timer");
										break; // break loop, it works, we dont want to retry/loop anymore and go to the next keycard
									}
								}
								else
								{
									this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [MainOptionWrite]");
									arResInfos[0].Result = "FAIL";
									arResInfos[0].FailOnProcess = true;
									blError = true;
									break; // same explanation as previously
								}
							}
							while (iCountTry < iMaxCountTry);
						}
						// Write second option request if requested ( no condition to track it fail ))
						if(pOption.SecondOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.SecondOptionWrite.InfoTrack);
							vTemp = SendEmulationCommand(m_CallTimeOut, pOption.SecondOptionWrite.InfoTrack);
							vTemp = this.SendWriteCardCommand(15*m_CallTimeOut, pOption.SecondOptionWrite.InfoTrack, pOption.SecondOptionWrite.TrackToWrite);
							this.ProcessStatus(vTemp, true);
							if(IsCardIn(vTemp))
							{
								// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
								if(!CardHasBeenWritten(vTemp))
								{
									this.m_pLogFile.WriteError("", "Write card result = FAILED. Track = " + pOption.SecondOptionWrite.InfoTrack);
									arResInfos[1].Result = "FAIL";
									arResInfos[1].FailOnProcess = true;
									blError = true;
								}
								else
								{
									this.m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.SecondOptionWrite.InfoTrack);
									vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S",out vCommandSent);
									arResInfos[1].Result = "OK";
								}
							}
							else
							{
								this.ProcessStatus(vTemp, true);
								this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [first additional track]");
								arResInfos[1].Result = "FAIL";
								arResInfos[1].FailOnProcess = true;
								blError = true;
							}
						}
						// Write third option request if requested
						if(pOption.LastOptionWrite.InfoTrack != OmronCardType.ctNone)
						{
							this.m_pLogFile.Write("Write card CMD", "CardType: " + pOption.LastOptionWrite.InfoTrack);
							vTemp = SendEmulationCommand(m_CallTimeOut, pOption.LastOptionWrite.InfoTrack);
							vTemp = this.SendWriteCardCommand(15*m_CallTimeOut, pOption.LastOptionWrite.InfoTrack, pOption.LastOptionWrite.TrackToWrite);
							this.ProcessStatus(vTemp, true);
							if(IsCardIn(vTemp))
							{
								// Check the 'Card Have Been Write' bit, and the 'IsCardIn' bit
								if(!CardHasBeenWritten(vTemp))
								{
									this.m_pLogFile.WriteError("", "Write card result = FAILED. Track = " + pOption.LastOptionWrite.InfoTrack);
									arResInfos[2].Result = "FAIL";
									arResInfos[2].FailOnProcess = true;
									blError = true;
								}
								else
								{
									this.m_pLogFile.WriteHIGHLIGHT("", "Write card result = SUCCEEDED. Track = " + pOption.LastOptionWrite.InfoTrack);
									vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S",out vCommandSent);
									arResInfos[2].Result = "OK";
								}
							}
							else
							{
								this.m_pLogFile.WriteError("", "Unable to process the request ! Card is not inside [second additional track]");
								arResInfos[2].Result = "FAIL";
								arResInfos[2].FailOnProcess = true;
								blError = true;
							}
						}

						//If the card is placed in exit channel, we put it in storage
						vTemp=this.SendCommandAndGetStatus(m_CallTimeOut, "!S",out vCommandSent);
						if(IsCardIn(vTemp) && !blError)
						{
							if(pOption.AutoEject || i!=pOption.CountWrite-1)
								this.InternalForwardEject();
						}
						else
						{
							// Show the 'UNABLE_TO_WRITE'
							// Write a message.
							blError = true;
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
							this.FireResultDataEvent(new EventArgsResultData(new Exception("Unable to process the request!"),this.m_ActiveOperation));
                            vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
							if(IsCardOnExit(vTemp) || vTemp == '0') // comment:ceci est facultatif -- permits to unschurk the keycard
							{
								m_pLogFile.Write("BackwardEject CMD", "!XR");
                                vTemp = this.SendCommandAndGetStatus(3 * m_CallTimeOut, "!XR", out vCommandSent);
							}
							// Breaking here, rather than returning, leaves blError true, so the
							// generic duplicate failure below is also built and then fired from
							// the finally block.
							break; // break for loop
						}

						if(WasTimeOutFunction)
						{
							this.m_pLogFile.WriteError("Timeout waiting card insertion", "");
							blError = true;	
							this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
							this.TestTimeOutWait(3000);
                            this.FireResultDataEvent(new EventArgsResultData(new Exception("[EC_OMR11]-Timeout waiting card insertion"), this.m_ActiveOperation));
							break;  // break for loop
						}
					}
				}
				else
				{
					ProcessStatus(vTemp, true);
					this.m_pLogFile.WriteError("", "Unable to process the request ! No more cards in the stacker.");
					blError = true;	
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
					this.TestTimeOutWait(3000);
					this.FireResultDataEvent(new EventArgsResultData(new Exception("Unable to process the request!"), this.m_ActiveOperation));
				}
				m_pLogFile.Write("", "Send Command LightsOFF(!Y)");
				this.m_Communication.SendCommand("!Y");

				// On success the three slots go out as the result; on error a generic failure is
				// prepared, and a card left at the exit is pulled back first.
				if(!blError)
				{
					m_ActiveOperation = ActiveOperationEncoder.DuplicateCard;
					finalmsg = new EventArgsResultData(arResInfos, this.m_ActiveOperation);
				}
				else
				{
					this.FireMessageEvent(new EventArgsMessage(GetTranslatedText("UNABLE_TO_WRITE")));
					this.TestTimeOutWait(3000);
					finalmsg = new EventArgsResultData(new Exception("[EC_OMRXX]- duplicate key card process failed / unable to write key card"), this.m_ActiveOperation);
					vTemp = SendCommandAndGetStatus(m_CallTimeOut, "!S", out vCommandSent);
					if(IsCardOnExit(vTemp))
					{
						this.m_pLogFile.Write("BackwardEject CMD", "!XR");
						vTemp=this.SendCommandAndGetStatus(3*m_CallTimeOut, "!XR", out vCommandSent);
					}
				}
			}
			catch(Exception err)
			{
				this.m_pLogFile.WriteException("AsyncDuplicateCard", err.Message);
			}
			finally
			{
				this.CloseCommunication();
				this.EndTimerWatchCall();
				this.m_ActiveOperation = ActiveOperationEncoder.None;
				this.Busy = false;
				this.m_pLogFile.WriteStop("AsyncDuplicateCard");
				// the result comes once the encoder is free, as its handler may start the next operation (auto-eject)
				if(finalmsg != null)
				{
					this.FireResultDataEvent(finalmsg);
					this.FireMessageEvent(new EventArgsMessage(""));
				}
			}
		}

		/// <summary>
		/// Claims the encoder and applies the same simulation answer and the same validation as
		/// WriteCard, using OptionDuplicateParams, then starts AsyncDuplicateCard. Busy is cleared
		/// here on every early exit and otherwise by the worker.
		/// </summary>
		public override bool DuplicateCard(object options)
		{
			OptionDuplicateParams pOption = options as OptionDuplicateParams;
			bool blDoReturn = false;
			bool blReturn = false;
			m_pLogFile.WriteStart("DuplicateCard");

			try
			{
				if(CheckBusy(ActiveOperationEncoder.DuplicateCard))
					return false;

				Busy = true;
				m_ActiveOperation = ActiveOperationEncoder.DuplicateCard;

				if(m_Config.OmronInSimulation)
				{
					m_pLogFile.Write("", "Simulation is active");
					OmrResultInfoTrack[] ctracks= new OmrResultInfoTrack[]{
						   	new OmrResultInfoTrack(pOption.MainOptionWrite.InfoTrack),
							new OmrResultInfoTrack(pOption.SecondOptionWrite.InfoTrack),
							new OmrResultInfoTrack(pOption.LastOptionWrite.InfoTrack) 
						};

					ctracks[0].Index = pOption.MainOptionWrite.Index;
					ctracks[0].FailOnProcess = false;			
					ctracks[0].Result = pOption.MainOptionWrite.TrackToWrite;
					ctracks[1].Index = pOption.SecondOptionWrite.Index;
					ctracks[1].FailOnProcess = false;			
					ctracks[1].Result = pOption.SecondOptionWrite.TrackToWrite;
					ctracks[2].Index = pOption.LastOptionWrite.Index;
					ctracks[2].FailOnProcess = false;
					ctracks[2].Result = pOption.LastOptionWrite.TrackToWrite;
					base.FireResultDataEvent(new EventArgsResultData(ctracks, this.m_ActiveOperation));

					Busy = false;
					return true;
				}
				else 
					if((pOption.MainOptionWrite.InfoTrack == OmronCardType.ctNone
					&& pOption.SecondOptionWrite.InfoTrack == OmronCardType.ctNone
					&& pOption.LastOptionWrite.InfoTrack == OmronCardType.ctNone)
					|| pOption.CountWrite == 0 || ((pOption.MainOptionWrite.TrackToWrite.Length == 0 && pOption.MainOptionWrite.InfoTrack != OmronCardType.ctNone)
					|| (pOption.SecondOptionWrite.TrackToWrite.Length == 0  && pOption.SecondOptionWrite.InfoTrack != OmronCardType.ctNone)
					|| (pOption.LastOptionWrite.TrackToWrite.Length == 0 && pOption.LastOptionWrite.InfoTrack != OmronCardType.ctNone)))
				{
					m_pLogFile.WriteError("", "Invalid track request.");
					base.FireResultDataEvent(new EventArgsResultData(new Exception("Invalid track request"), this.m_ActiveOperation));
					Busy = false;
					return false;
				}

				OpenCommunication(m_ActiveOperation, ref blDoReturn, ref blReturn);
				if(blDoReturn)
				{
					Busy = false;
					return blReturn;
				}

				AsyncDuplicateCardDelegate tmpDelegate = new AsyncDuplicateCardDelegate(this.AsyncDuplicateCard);
				m_pLogFile.Write("", "Call DuplicateCard Async...");
				tmpDelegate.BeginInvoke(pOption, null, null);
				return true;
			}
			catch(Exception err)
			{
				m_pLogFile.WriteException("", err);
				Busy = false;
				return false;
			}
			finally
			{
				m_pLogFile.WriteStop("DuplicateCard");
			}
		}
	}// end class
}// end namespace
