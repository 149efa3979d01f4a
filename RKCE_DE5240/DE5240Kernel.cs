/*
 * Drives a card encoder over a serial port and reports results through the base encoder's events
 * (result data, message, image and card in position). Each public call first passes CheckBusy and
 * sets Busy. It then either sends one command on the calling thread or starts a private worker on
 * a pool thread through delegate BeginInvoke, and the worker runs a multi-step card sequence.
 * Every device command opens a fresh SerialPort, writes one line, optionally reads until a
 * terminator or a timeout, closes the port and parses the second response character into the 8-bit
 * status in m_StatusReceived. Two timers run on their own pool threads: a per-call timer that ends
 * the read loop, and a per-function timer that ends the customer-wait loops. Every completion path
 * must clear Busy, or CheckBusy refuses every later call.
 */
using System;
using System.Text;
using System.Threading;
using System.Drawing;

using System.Collections;
using System.IO.Ports;

using Fendevan.RKCE.Kernel;
using Fendevan.Common;

namespace Fendevan.RKCE.DE5240
{
    /// <summary>
    /// Encoder driver on top of BaseEncoder. Its public overrides set Busy, and the completion
    /// paths in the worker methods, the antenna result handler and the error branches clear it
    /// again.
    /// </summary>
    public class DE5240Kernel : BaseEncoder 
    {
        #region Constructors/Destructor

        /// <summary>
        /// Passes null so that the other constructor falls back to a default ConfigDE5240Kernel.
        /// </summary>
        public DE5240Kernel() : this(null)
        {
        }

        /// <summary>
        /// Builds all state from the configuration and sets up the trace log, then tries to open
        /// and close the port once. If that test fails, the error is logged and rethrown, so the
        /// constructor fails and the caller gets no instance.
        /// </summary>
        public DE5240Kernel(ConfigDE5240Kernel pConfig)
        {
            if (pConfig == null)
                m_Config = new ConfigDE5240Kernel();
            else
                m_Config = pConfig;
            
            // The configured timeouts are in seconds and are stored in milliseconds for WaitOne
            // and ReadTimeout; for example, 5 becomes 5000.
            m_CallTimeOut = m_Config.CallTimeOut * 1000;            
            m_FunctionTimeOut = m_Config.FunctionTimeOut * 1000;
            
            // RS232 envConfig parameters
            m_BaudRate = (int)(m_Config.BaudRate);
            // The configured port number becomes a port name, so 3 gives "COM3". The line format
            // is fixed at 8 data bits, no parity and one stop bit, and only the baud rate comes
            // from the configuration.
            m_PortName = "COM" + m_Config.Port.ToString();
            m_PortParity = Parity.None;
            m_PortDataBits = 8;
            m_PortStopBits =  StopBits.One;
            
            // Init current call timer
            m_EventTimerCurrentCall = new AutoResetEvent(false);
            // A null m_MessageReceived means no usable response has been read yet;
            // WriteCommandAndGetResponse returns false while it is null.
            m_MessageReceived = null;
            m_CurrentCallTimeout = false;

            // Active operation init
            m_ActiveOperation = ActiveOperationEncoder.None;
            m_GeneralActiveOperation = ActiveOperationEncoder.None;

            // Dispose/timer init
            m_disposed = false;
            // This is a placeholder event, so the first BeginTimerFunction can call Set on it
            // without a null check. m_EventTimerCurrentCall above serves the same purpose for the
            // call timer.
            m_EvtTimer = new AutoResetEvent(false);
            m_FunctionTimeout = false;
            // Starting with Busy false lets the first public call pass CheckBusy.
            this.Busy = false;

            // LogFile
            m_pLogFile = new ASTraces();
            m_pLogFile.VersionCreateur = "1.1.0";
            m_pLogFile.Path = m_Config.PathTrace;
            m_pLogFile.TypeLogFile = ASTraces.WORKFILE.TYPE_LOG;
            // The prefix "ENC" matches the name given to the ErrorHolder below and is the value
            // Dispose passes to UnRegisterTrace.
            m_pLogFile.Prefixe = "ENC";
            m_pLogFile.OrigineFichier = "Fendevan.RKCE.DE5340.dll";
            m_pLogFile.CreateurFichier = "DE5240 Encoder Kernel";
        
            // Error & message Event init
            m_Error = new Fendevan.Common.ErrorHolder("ENC");

            // Other init
            m_EncoderVersion = string.Empty;
            // Lines that log a device response are written in this light yellow, so they stand
            // apart from the command lines.
            m_ResponseLogColor = Color.FromArgb(255, 255, 150);

            m_pLogFile.Write("Configuration", "Serial COM Port = " + m_Config.Port.ToString() + "; BaudRate = " + m_Config.BaudRate.ToString());
            m_pLogFile.Write("", "FunctionTimeOut = " + FunctionTimeOut.ToString() + " sec; CallTimeOut = " + CallTimeOut.ToString() + " sec");

            try
            {
                // This test port is separate from m_Port and is opened only to prove that the port
                // can be opened at all.
                SerialPort testPort = new SerialPort("COM" + m_Config.Port.ToString());

                if (testPort.IsOpen)
                {
                    throw new Exception("The port COM" + m_Config.Port.ToString() + " is already in use!");
                }

                // Open throws if the port does not exist or another process holds it, and that
                // exception goes to the catch below.
                testPort.Open();
                testPort.Close();
            }
            catch (Exception ex)
            {
                m_pLogFile.WriteError("", "Serial connection test failed! " + ex.Message);
                // Rethrowing makes the constructor fail; the message has already been written to
                // the trace log.
                throw ex;
            }
        }

        /// <summary>
        /// Unregisters the trace prefix and runs the shared dispose path. SuppressFinalize then
        /// keeps the finalizer from running Dispose(false) a second time.
        /// </summary>
        public override void Dispose()
        {
            Fendevan.Common.ErrorHolder.UnRegisterTrace(m_pLogFile.Prefixe);

            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool m_disposed;
        /// <summary>
        /// Shared dispose path for Dispose and the finalizer. DisposeAntenna is called on every
        /// entry, while m_disposed is set only on an explicit Dispose. Any exception is logged and
        /// not rethrown.
        /// </summary>
        private void Dispose(bool disposing)
        {
            try
            {
                base.DisposeAntenna();

                if (!m_disposed)
                {
                    if (disposing)
                        m_disposed = true;
                }
            }
            catch (Exception ex)
            {
            	m_pLogFile.WriteException("Dispose RKCE_5240", ex);
            }
        }
        /// <summary>
        /// Called by the garbage collector only when Dispose was not called; it still releases the
        /// antenna through the shared path.
        /// </summary>
        ~DE5240Kernel()
        {
            Dispose(false);
        }
        #endregion

        #region Public properties

        #endregion

        #region Private properties and variables

        /// <summary>
        /// The configuration is never null after construction, because the constructor substitutes
        /// a default one.
        /// </summary>
        private ConfigDE5240Kernel m_Config;
        
        /// <summary>
        /// Backing field for Busy; read it only through the property so that the lock is taken.
        /// </summary>
        private bool m_Busy;
        /// <summary>
        /// Set by BreakRead and cleared by SwallowCard and ReadCard before their worker starts.
        /// AsyncSwallowCard polls it between its steps and aborts the insertion wait when it is
        /// set.
        /// </summary>
        private bool m_BreakReadIsActivated;
        /// <summary>
        /// Set by StopUnstackEjectSequence. The test loop reads it at the top of each pass and
        /// before each capture or eject step.
        /// </summary>
        private bool m_StopUnstackEjectSequence;
        private AutoResetEvent m_EvtTimer;
        /// <summary>
        /// Set by the TimerFunction thread when the function timeout elapses. AsyncSwallowCard also
        /// sets it when no card was swallowed, and the forward-eject wait loop ends on it.
        /// </summary>
        private bool m_FunctionTimeout;
        /// <summary>
        /// AsyncBlinkMessage keeps blinking while this is true and checks it every 100 ms;
        /// m_BlinkMessageStopped is false only while that loop runs.
        /// </summary>
        private bool m_BlinkMessageStarted = false;
        private bool m_BlinkMessageStopped = true;
        /// <summary>
        /// Status from the last command that returned one: the eight bits of the second response
        /// character, with index 0 the least significant bit. The code reads bit 0 as card inside,
        /// bit 1 as card at the exit, bit 2 as stacker low, bit 3 as unable to process, bit 4 as
        /// jam and bit 7 as stacker error. SendCommand resets it to null before parsing.
        /// </summary>
        private BitArray m_StatusReceived;
        /// <summary>
        /// Filled by ProcessResponse during GetVersion and then sent in GetVersion's result event.
        /// </summary>
        private string m_EncoderVersion;
        /// <summary>
        /// Caller-level operation (SwallowCard, ReadCard, WriteCard, DuplicateCard), kept while
        /// m_ActiveOperation changes per step. The Handle methods restore m_ActiveOperation from it
        /// before the antenna takes over, and BreakRead checks it for ReadCard.
        /// </summary>
        private ActiveOperationEncoder m_GeneralActiveOperation;
        /// <summary>
        /// Track text taken from WriteCard or DuplicateCard options; it is passed to
        /// WriteDataWithAntenna once a card is in position.
        /// </summary>
        private string m_TextToWrite;

        private Color m_ResponseLogColor;
        
        //Serial Port       
        private SerialPort m_Port;
        private Parity m_PortParity;
        private int m_PortDataBits;
        private StopBits m_PortStopBits;
        private int m_BaudRate;
        private string m_PortName;

        // Current Call Timer variables
        private AutoResetEvent m_EventTimerCurrentCall;
        /// <summary>
        /// Trimmed raw text of the last complete response, or null when the read failed, timed out
        /// or was not wanted.
        /// </summary>
        private string m_MessageReceived;
        /// <summary>
        /// Written by the call-timer thread and read by the read loop on another thread.
        /// BeginTimerCurrentCall clears it before each command.
        /// </summary>
        private bool m_CurrentCallTimeout;

        /// <summary>
        /// Guarded by lock(this) because the calling thread, the worker threads and the antenna
        /// callback all read and write it. BreakRead takes the same lock around its port write.
        /// </summary>
        private bool Busy
        {
            get { lock (this) { return m_Busy; } }
            set { lock (this) { m_Busy = value; } }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Looks up a customer-facing text by code in the resource assembly, in the language given
        /// by m_PrefixLang.
        /// </summary>
        private string GetTranslatedText(string pDictionaryCode)
        {
            return Fendevan.Common.TranslatorResource.Translate("FendevanResources.dll", "FendevanResources.Resource_EncoderOmron", pDictionaryCode, m_PrefixLang);
        }
        /// <summary>
        /// Opens a new port for one command and closes any port left open first. ReadTimeout is set
        /// 2000 ms above the call timeout, so a 5000 ms call gets 7000 ms.
        /// </summary>
        private void InitializeCommunication(int msToWait)
        {
            // ensure port is closed
            if (m_Port != null)
            {
                m_Port.Close();
                m_Port = null;
            }
            
            m_Port = new SerialPort(m_PortName, m_BaudRate, m_PortParity, m_PortDataBits, m_PortStopBits);
            m_Port.ReadTimeout = msToWait + 2000;
            m_Port.Open();

            // Open throws on failure, so this check only covers a port that reports closed right
            // after opening.
            if (!m_Port.IsOpen)
                throw new Exception("Unable to open port " + m_PortName);
        }
        /// <summary>
        /// Sends the shutter-close command without reading a reply, so the result only says that
        /// the line was written. The 500 ms pause runs even when the write failed.
        /// </summary>
        private bool SendCloseShutterCommand()
        {
            bool commandExecuted = false;
            
            commandExecuted = SendCommand("!G", false);

            // BUG, le shutter reste ouvert.  Il faut une pause pour renvoyer le close
            // La bonne solution serait d'attendre la fin du cycle d'ouverture mais il faudrait
            // trouver un truc pour ne pas bloquer ForwardEject sur l'asynchrone non plus
            System.Threading.Thread.Sleep(500);

            return commandExecuted;
        }
        /// <summary>
        /// Sends a command with the default call timeout and logging on.
        /// </summary>
        private bool SendCommand(string command, bool responseNeeded)
        {
            return SendCommand(command, m_CallTimeOut, true, responseNeeded);
        }
        /// <summary>
        /// Sends a command with the default call timeout, letting the caller turn off logging, as
        /// the LED and status polls do.
        /// </summary>
        private bool SendCommand(string command, bool addToLogFile, bool responseNeeded)
        {
            return SendCommand(command, m_CallTimeOut, addToLogFile, responseNeeded);
        }
        /// <summary>
        /// Runs one full command cycle: open the port, write the command, optionally read the
        /// response, close the port, then parse. The port is closed before parsing, so the next
        /// command, or BreakRead checking m_Port, sees no open port. If the write throws, the
        /// exception goes to the caller with the port still assigned.
        /// </summary>
        private bool SendCommand(string command, int msToWait, bool addToLogFile, bool responseNeeded)
        {
            bool commandExecuted = false;

            InitializeCommunication(msToWait);

            if (addToLogFile)
                m_pLogFile.WriteHIGHLIGHT("", "Sending command : " + command);

            commandExecuted = WriteCommandAndGetResponse(command, msToWait, addToLogFile, responseNeeded);

            // ensure port is closed
            if (m_Port != null)
            {
                m_Port.Close();
                m_Port = null;
            }

            // reset reference to old status
            m_StatusReceived = null;

            // Parsing happens only when a reply was wanted and read. For reply-less commands the
            // result is true and m_StatusReceived stays null.
            if (responseNeeded && commandExecuted)
                commandExecuted = ProcessResponse(m_MessageReceived, addToLogFile);

            return commandExecuted;
        }
        /// <summary>
        /// Starts the call timer, writes the command with WriteLine (which appends the port's
        /// NewLine), then polls the port until a full response is found, a read throws or the call
        /// timer fires. It returns true only when a trimmed response was stored in
        /// m_MessageReceived.
        /// </summary>
        private bool WriteCommandAndGetResponse(string command, int msToWait, bool addToLogFile, bool responseNeeded)
        {
            string inputData;
            string resultData;

            bool carriageReturnFound;
            bool readError;

            // reset timeout call
            m_MessageReceived = null;

            // The timer starts before the write, so time spent writing counts against the call
            // timeout.
            BeginTimerCurrentCall(msToWait, addToLogFile);
            // send command
            m_Port.WriteLine(command);

            // When no reply is wanted, the timer is released and the method returns true at once.
            // Bytes the device sends afterwards are dropped when SendCommand closes the port.
            if (!responseNeeded)
            {
                EndTimerCurrentCall(addToLogFile);
                if (addToLogFile)
                    m_pLogFile.Write("", "Response not needed, returning true");
                return true;
            }

            // read response until response received, read error or timeout
            inputData = string.Empty;
            resultData = null;
            carriageReturnFound = false;
            readError = false;
            do
            {
                // read buffer
                try
                {
                    // ReadExisting returns right away with whatever is buffered, possibly nothing,
                    // so the loop polls without pausing until data, an error or the timeout flag
                    // arrives.
                    inputData = m_Port.ReadExisting();
                }
                catch (Exception ex)
                {
                    // A read exception ends the loop and throws away the partial text, so
                    // m_MessageReceived stays null and the call returns false.
                    readError = true;
                    m_pLogFile.WriteException("m_Port.ReadExisting", ex);
                    m_pLogFile.Write("", "Response received so far: " + resultData);
                    resultData = null;
                }
                if (!string.IsNullOrEmpty(inputData))
                {
                    resultData += inputData;
                }
                if (!string.IsNullOrEmpty(resultData))
                {
                    // The end-of-response rule depends on m_ActiveOperation, so GetVersion must
                    // set it before sending its command.
                    if (m_ActiveOperation == ActiveOperationEncoder.GetVersion)
                    {
                        // for version command, response is terminated by a carriage return (ASCII 0x0D)
                        if (resultData.IndexOf("\r\n", 0) >= 0)
                            carriageReturnFound = true;
                    }
                    else
                    {
                        // for any other command, response starts with an acknowledge (ASCII 0x06)
                        // and is terminated by a carriage return (ASCII 0x0D)
                        
                        // if we find a carriage return
                        if (resultData.IndexOf((char)13, 0) > 0)
                        {
                            // if the first (valid) character is an acknowledge
                            if (resultData[0] == 6)
                            {
                                // if acknowledge not found after carriage return
                                if (resultData.IndexOf((char)13, 0) < resultData.LastIndexOf((char)13))
                                {
                                    // keep only latest response
                                    resultData = resultData.Substring(resultData.IndexOf((char)13, 0) + 1);
                                    carriageReturnFound = true;
                                }
                            }
                            else
                            {
                                // If there is no leading acknowledge, the first carriage return
                                // ends the response.
                                carriageReturnFound = true;
                            }
                        }
                    }
                }
            }
            while (!carriageReturnFound && !m_CurrentCallTimeout && !readError);

            // Releases the timer thread so it exits without setting the timeout flag.
            EndTimerCurrentCall(addToLogFile);

            // If the timer fired while the last chunk arrived, the text is discarded, because the
            // timeout takes precedence. Trim removes the trailing carriage return and line feed.
            if (resultData != null && !m_CurrentCallTimeout && !readError)
                m_MessageReceived = resultData.Trim();

            return (m_MessageReceived != null);
        }
        /// <summary>
        /// Turns a response into state. For GetVersion the whole text becomes m_EncoderVersion; for
        /// any other command the second character becomes an 8-bit BitArray in m_StatusReceived.
        /// Responses shorter than two characters are logged as invalid. Exceptions are logged, and
        /// the method returns false.
        /// </summary>
        private bool ProcessResponse(string response, bool addToLogFile)
        {
            m_StatusReceived = null;
            bool commandExecuted = false;

            try
            {
                if (response != null && response.Length > 1)
                {
                    if (m_ActiveOperation == ActiveOperationEncoder.GetVersion)
                    {
                        m_pLogFile.Write("", "Response received: " + response, m_ResponseLogColor);
                        m_EncoderVersion = response;
                    }
                    else
                    {
                        // second character of response is the fixed length (8 bits)
                        // binary-coded hexadecimal status, occupying eight fields
                        m_StatusReceived = new BitArray(new byte[] { (byte)response[1] });

                        if (addToLogFile)
                            m_pLogFile.Write("", "Response received: " + response + " ; detailed 8-bit status: " + BitArrayToString(m_StatusReceived), m_ResponseLogColor);
                    }

                    commandExecuted = true;
                }
                else
                {
                    m_pLogFile.WriteError("", "Invalid answer: " + response);
                }
            }
            catch (Exception ex)
            {
                m_pLogFile.WriteException("ProcessResponse", ex);
            }

            return commandExecuted;
        }

        /// <summary>
        /// This completes calls that were handed to the antenna: it clears Busy before passing the
        /// antenna result on, so a listener reacting to that result can start a new call.
        /// </summary>
        protected override void Antenna_OnResultData(object sender, object e)
        {
            this.Busy = false;
            base.Antenna_OnResultData(sender, e);
        }

        // This method returns TRUE if encoder responds with success
        private bool RefreshStatus(int msToWait)
        {
            try
            {
                GetStatus(false, msToWait);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Status query with logging on and the default call timeout.
        /// </summary>
        private BitArray GetStatus()
        {
            return GetStatus(true);
        }
        private BitArray GetStatus(bool addToLog)
        {
            return GetStatus(addToLog, m_CallTimeOut);
        }
        /// <summary>
        /// Sends the status command with a reply and returns the parsed 8-bit status, which is the
        /// same instance as m_StatusReceived. It throws when the call failed or no 8-bit status was
        /// parsed. The next command points m_StatusReceived elsewhere, but a returned reference
        /// keeps its bits.
        /// </summary>
        private BitArray GetStatus(bool addToLog, int msecToWait)
        {
            BitArray result = null;
            bool commandExecuted = SendCommand("!A", msecToWait, addToLog, true);

            if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
            {
                result = m_StatusReceived;
            }
            else
            {
                throw new Exception("Invalid response from encoder on GetStatus");
            }

            return result;
        }
        /// <summary>
        /// The LED commands are sent without reading a reply, so true only means the line was
        /// written.
        /// </summary>
        private bool SetLight(bool lightOn, bool addToLogFile)
        {
            // Message 5-19 : 40 Lamp ON
            if (lightOn)
                return SendCommand("!H", addToLogFile, false);
            else
                return SendCommand("!I", addToLogFile, false);
        }
        /// <summary>
        /// Card inside is bit 0 of the status. A null status throws, so a caller that used
        /// m_StatusReceived after a failed command lands in its catch block.
        /// </summary>
        private bool CheckCardIsInside(BitArray status)
        {
            bool cardIsInside = false;
            if (status != null)
            {
                cardIsInside = status[0];
                m_pLogFile.Write("", "IsCardInside = " + cardIsInside.ToString());
            }
            else
            {
                throw new Exception("Invalid response from encoder on CheckCardIsInside");
            }

            return cardIsInside;
        }
        /// <summary>
        /// A card counts as at the exit only when bit 0 is clear and bit 1 is set, so
        /// CheckCardIsInside and CheckCardIsOnExit are never both true for the same status. For
        /// example, bits 0 and 1 both set give inside true and at exit false.
        /// </summary>
        private bool CheckCardIsOnExit(BitArray status)
        {
            bool cardIsOnExit = false;
            if (status != null)
            {
                cardIsOnExit = !status[0] && status[1];
                m_pLogFile.Write("", "IsCardOnExit = " + cardIsOnExit.ToString());
            }
            else
            {
                throw new Exception("Invalid response from encoder on CheckCardIsOnExit");
            }

            return cardIsOnExit;
        }
        /// <summary>
        /// Bit 2 only causes a warning. There is no null check, so callers pass a status they have
        /// already validated.
        /// </summary>
        private void CheckNumberOfCardsLeftInStacker(BitArray status)
        {
            if (status[2])
                // CatalogCode: TSM429
                m_pLogFile.WriteWarning("", "Less than 30 cards left in the stacker!");
        }

        /// <summary>
        /// Sends the forward-eject command with a reply. Success means bit 0 (card inside) is clear
        /// in the returned status. A missing or malformed reply gives false, and it is logged as an
        /// error only when the call did not time out.
        /// </summary>
        private bool ForwardEjectCard()
        {
            bool cardIsEjected = false;

            bool commandExecuted = SendCommand("!C", true);

            if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
            {
                // It seems that the command has no effect if the card has already been ejected
                // Still, the command returns a negative error code, so that checking on error code
                // would result in a "False" value for ForwardEjectCard
                cardIsEjected = !m_StatusReceived[0];
                m_pLogFile.Write("", "ForwardEjectCard result = " + cardIsEjected.ToString());
            }
            else
            {
                // it was noted at times that we would get back 4 bytes with value 0 when issuing a ForwardEjectCard
                // (message 5-24) so we print error message only if call timeout not reached.
                if (!m_CurrentCallTimeout)
                    m_pLogFile.WriteError("", "Invalid response from encoder on ForwardEjectCard");
            }

            return cardIsEjected;
        }
        /// <summary>
        /// Sends the capture command with a reply. Success means bits 0 and 1 are both clear, so no
        /// card is inside and none is at the exit.
        /// </summary>
        private bool CaptureCard()
        {
            bool cardIsCaptured = false;

            bool commandExecuted = SendCommand("!D", true);

            if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
            {
                // It seems that the command has no effect if the card has already been ejected
                // Still the command returns a negative error code, so that checking on error code
                // would result in a "False" value for CaptureCard
                cardIsCaptured = !m_StatusReceived[0] && !m_StatusReceived[1];
                m_pLogFile.Write("", "CaptureCard result = " + cardIsCaptured.ToString());
            }
            else
            {
                // it was noted at times that we would get back 4 bytes with value 0 when issuing a CaptureCard
                // (message 5-26) so we print error message only if call timeout not reached.
                if (!m_CurrentCallTimeout)
                    m_pLogFile.WriteError("", "Invalid response from encoder on CaptureCard");
            }

            return cardIsCaptured;
        }
        /// <summary>
        /// Makes sure no card is in the encoder before a new operation. It reads the status, tries
        /// to capture any card found, and if a card stays at the exit it asks the customer to
        /// remove it or push it back while blinking the LED. A last capture is tried if a card
        /// remains. Status errors are not caught here and reach the caller's catch.
        /// </summary>
        private bool RemoveOrCaptureCard(int secondsToWait)
        {
            bool cardIsNoLongerPresent = false;

            m_pLogFile.Write("", "Getting current status of the encoder");
            BitArray status = GetStatus();
            bool cardInside = CheckCardIsInside(status);
            bool cardOnExit = CheckCardIsOnExit(status);

            if (!cardInside && !cardOnExit)
            {
                // No card present in the encoder
                cardIsNoLongerPresent = true;
            }
            else
            {
                //CatalogCode: TSM470. Reason for warning
                if (cardInside)
                    m_pLogFile.WriteWarning("", "Another card is inside the encoder! Trying to capture it before proceeding...");
                else
                    m_pLogFile.WriteWarning("", "Another card is on exit! Trying to capture it before proceeding...");

                if (CaptureCard())
                {
                    cardIsNoLongerPresent = true;
                }
                else
                {
                    m_pLogFile.Write("", "The card could not be captured.");

                    if (!cardInside)
                    {
                        // Notify the customer that a card is still on exit
                        //CatalogCode: TSM472. Reason for warning
                        m_pLogFile.WriteWarning("", "The card is still on exit! Waiting " + secondsToWait.ToString() + " seconds for the customer to remove it or to push it back inside the encoder.");
                        base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("REMOVE_CARD_ON_EXIT_OR_PUSH_IT_BACK_INSIDE")));

                        // Wait user's action for a max of "secondsToWait" seconds
                        //CatalogCode: TSM473. Reason for writing
                        m_pLogFile.Write("", "Turning encoder LED on");

                        // The wait counts iterations, not clock time: secondsToWait times two.
                        // With 15 there are 30 iterations: 15 status polls on the odd values, 8
                        // LED-on steps sleeping 300 ms and 7 LED-off steps sleeping 200 ms. That
                        // adds up to 3.8 s of sleep plus the time of 30 port round trips.
                        int i = 0;
                        BitArray newStatus = null;
                        while (i < (secondsToWait * 2))
                        {
                            i++;
                            if ((i % 4) == 0)
                            {
                                // Turning light ON / OFF depending on the time
                                // (this message will be displayed only when light are switching from OFF to ON)
                                SetLight(false, false);
                                System.Threading.Thread.Sleep(200);
                            }
                            else
                            {
                                // Previous LED code did not work. Did not try to find the issue of the
                                // encoder, as I think it is an issue on the communication.
                                if ((i % 2) == 0)
                                {
                                    SetLight(true, false);
                                    System.Threading.Thread.Sleep(300);
                                }
                                else
                                {
                                    //CatalogCode: TSM474. Reason for writing
                                    status = GetStatus(false);

                                    // Each poll makes a new BitArray, so statuses are compared by
                                    // content. newStatus starts as null, which gives an empty
                                    // string, so the first poll always counts as a change.
                                    if (BitArrayToString(newStatus) != BitArrayToString(status)) // means that status has changed
                                    {
                                        cardInside = CheckCardIsInside(status);
                                        cardOnExit = CheckCardIsOnExit(status);
                                        newStatus = status;

                                        if (!cardInside && !cardOnExit)
                                        {
                                            //CatalogCode: TSM475. Reason for writing
                                            m_pLogFile.Write("", "The customer removed the card on exit.");
                                            cardIsNoLongerPresent = true;
                                            break;
                                        }
                                        else if (cardInside)
                                        {
                                            //CatalogCode: TSM476. Reason for writing
                                            m_pLogFile.Write("", "The customer pushed the card back inside the encoder.");
                                            // A card pushed back inside ends the wait; the capture
                                            // below is tried again.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // A failure to turn the LED off is ignored, so it cannot replace the
                        // result of the card handling.
                        try
                        {
                            //CatalogCode: TSM477. Reason for writing
                            m_pLogFile.Write("", "Turning encoder LED off");
                            SetLight(false, false);
                        }
                        catch
                        {
                        }

                        // These flags come from the last status that changed, so a card still at
                        // the exit or inside gets one more capture attempt.
                        if (cardInside || cardOnExit)
                        {
                            //CatalogCode: TSM478. Reason for warning
                            m_pLogFile.WriteWarning("", "Trying again to capture the card...");
                            if (CaptureCard())
                                cardIsNoLongerPresent = true;
                            else
                                m_pLogFile.WriteError("", "Another card is still inside the encoder!");
                        }
                    }
                }
            }

            // The WAIT message is shown only when the encoder ended up empty.
            if (cardIsNoLongerPresent)
                base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));

            return cardIsNoLongerPresent;
        }
        /// <summary>
        /// If Busy is set, logs the refusal and fires a result event carrying an exception for the
        /// requested operation, then returns true. Callers negate the result into their
        /// commandExecuted flag.
        /// </summary>
        private bool CheckBusy(ActiveOperationEncoder operation)
        {
            if (this.Busy)
            {
                //CatalogCode: TSM485. Reason for warning
                m_pLogFile.WriteError("", "Interface is busy, there is another call running.");
                base.FireResultDataEvent(new EventArgsResultData(new Exception("Interface is busy, there is another call running."), operation));
                return true;
            }
            return false;            
        }

        #region Asynchronal methods for long functions that requires another thread

        // Async delegate and methods
        private delegate void AsyncDelegate();
        private delegate void AsyncBlinkMessageDelegate(string message);
        
        /// <summary>
        /// Worker that prepares a blank card for writing. It clears any leftover card, sends the
        /// stacker command and checks the returned status. On success it hands over to
        /// HandleReturnOnGetCardFromStackerOperation, which may keep Busy set for the antenna
        /// write. Every failure clears Busy and fires an error result for GetCardFromStacker.
        /// </summary>
        private void AsyncGetCardFromStacker()
        {
            try
            {
                // Debug
                m_pLogFile.WriteStart("AsynchronGetCardFromStacker");

                // Events
                m_ActiveOperation = ActiveOperationEncoder.GetCardFromStacker;
                bool cardIsInInterimPosition = false;
                string errorText = string.Empty;
                base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT_WRITING")));
                base.FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));

                // Wait a moment before checking in case a card is inside... (just been eject like in auto-write operation)
                System.Threading.Thread.Sleep(500);

                // Check if another card is inside the encoder or on exit and try to capture it (ignore encoder result)
                //CatalogCode: TSM500. Reason for writing
                m_pLogFile.Write("", "Checking to see no other card is still inside the encoder or on exit");
                // 15 is passed as secondsToWait, which gives 30 poll iterations in
                // RemoveOrCaptureCard.
                if (!RemoveOrCaptureCard(15))
                {
                    errorText = "Another card is still inside the encoder or on exit!";
                }
                else
                {
                    //CatalogCode: TSM501. Reason for writing
                    m_pLogFile.Write("", "Continuing GetCardFromStacker operation");

                        // Send command
                        bool commandExecuted = SendCommand("!B", true);
                        // Bits are checked in order. Bit 7 is an error; otherwise bit 0 means
                        // success; otherwise bit 3, then bit 4, then the default choose the
                        // message. For example, bits 3 and 4 both set give the "unable to process"
                        // text.
                        if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
                        {
                            if (m_StatusReceived[7])
                            {
                                errorText = "Error getting card from stacker.";
                                //CatalogCode: TSM502. Reason for error
                                m_pLogFile.WriteError("", errorText);
                            }
                            else if (CheckCardIsInside(m_StatusReceived))
                            {
                                // Card is in place, open shutter to go to card read position
                                cardIsInInterimPosition = true;

                                // Log a warning if number of cards left in stacker is less than 30
                                CheckNumberOfCardsLeftInStacker(m_StatusReceived);
                            }
                            else
                            {
                                if (m_StatusReceived[3])
                                    errorText = "Encoder unable to process the command at this time!";
                                else if (m_StatusReceived[4])
                                    errorText = "Card jam while getting card from stacker!";
                                else
                                    errorText = "No more cards in the stacker!";

                                //CatalogCode: TSM503. Reason for error
                                m_pLogFile.WriteError("", errorText);
                            }
                        }
                        else
                        {
                            // The timeout text is not logged here, because the call timer already
                            // logged it when it fired.
                            if (m_CurrentCallTimeout)
                                errorText = "TIMEOUT on GetCardFromStacker";
                            else
                            {
                                errorText = "Invalid response from encoder on AsyncGetCardFromStacker";
                                //CatalogCode: TSM504. Reason for error
                                m_pLogFile.WriteError("", errorText);
                            }

                        }
                }

                // Only the success path keeps Busy set; the hand-off decides when it is cleared.
                if (cardIsInInterimPosition)
                {
                    // Continue GetCardFromStacker
                    HandleReturnOnGetCardFromStackerOperation();
                }
                else
                {
                    Busy = false;
                    base.FireResultDataEvent(new EventArgsResultData(new Exception(errorText), this.m_ActiveOperation));
                }

            }
            catch (Exception ex)
            {
                //CatalogCode: TSM505. Reason for error
                m_pLogFile.WriteException("", ex);
                Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(ex, this.m_ActiveOperation));
            }
            finally
            {
                //CatalogCode: TSM506. Reason for writing
                m_pLogFile.WriteStop("AsynchronGetCardFromStacker");
            }          
        }
        /// <summary>
        /// Worker shared by SwallowCard and ReadCard. It runs under the function timer, clears a
        /// leftover card, prompts for insertion, turns the LED on and sends the accept command. It
        /// then decides from the returned status whether the card was pulled inside. The break-read
        /// flag is checked before each blocking step. A swallowed card goes to
        /// HandleReturnOnSwallowCardOperation; every other outcome clears Busy and fires an error
        /// result. The finally block always turns the LED off.
        /// </summary>
        private void AsyncSwallowCard()
        {
            try
            {
                m_pLogFile.WriteStart("AsyncSwallowCard");
                bool cardIsSwallowed = false;
                string errorText = string.Empty;
                string breakReadText = "BreakRead activated";
                
                // Starting the function timer clears m_FunctionTimeout, which is read after the
                // insertion step.
                this.BeginTimerFunction(m_FunctionTimeOut, true);
                m_ActiveOperation = ActiveOperationEncoder.SwallowCard;
                base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));

                // Check if another card is still present inside the encoder or on exit
                if (this.m_BreakReadIsActivated)
                {
                    errorText = breakReadText;
                    //CatalogCode: TSM507. Reason for warning
                    m_pLogFile.WriteWarning("", errorText);
                }
                else
                {
                    //CatalogCode: TSM508. Reason for writing
                    m_pLogFile.Write("", "Checking to see no other card is still inside the encoder or on exit");
                    if (!RemoveOrCaptureCard(15))
                    {
                        errorText = "Another card is still inside the encoder or on exit!";
                    }
                    else
                    {
                        m_ActiveOperation = ActiveOperationEncoder.SwallowCard;
                        if (this.m_BreakReadIsActivated)
                        {
                            errorText = breakReadText;
                            //CatalogCode: TSM509. Reason for warning
                            m_pLogFile.WriteWarning("", errorText);
                        }
                        else
                        {
                            // Continue SwallowCard
                            //CatalogCode: TSM510. Reason for writing
                            m_pLogFile.Write("", "Continuing SwallowCard operation");

                            string txtMessage = this.GetTranslatedText("INSERT_KEY");
                            // The key prompt is the default, and the card prompt replaces it when
                            // the base flag m_IsKeyOperation is false.
                            if (!m_IsKeyOperation)
                                txtMessage = this.GetTranslatedText("INSERT_FC");

                            // Notify customer to push the card inside
                            base.FireMessageEvent(new EventArgsMessage(txtMessage));

                            // Notify start of the card & turn the encoder LED on
                            base.FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Insert));
                            //CatalogCode: TSM511. Reason for writing
                            m_pLogFile.Write("", "Turning encoder LED on");
                            SetLight(true, false);

                            // Check if break read activated for the last time...
                            if (this.m_BreakReadIsActivated)
                            {
                                errorText = breakReadText;
                                //CatalogCode: TSM512. Reason for warning
                                m_pLogFile.WriteWarning("", errorText);
                            }
                            else
                            {
                                // Accept command
                                bool commandExecuted = SendCommand("!E", true);

                                // If the accept command failed, m_StatusReceived is null, so these
                                // checks throw. The catch block then closes the shutter and
                                // reports the exception.
                                bool cardInside = CheckCardIsInside(m_StatusReceived);
                                bool cardOnExit = CheckCardIsOnExit(m_StatusReceived);
                                if (cardInside)
                                {
                                    if (cardOnExit)
                                        //CatalogCode: TSM513. Reason for warning
                                        m_pLogFile.WriteWarning("", "Card jam! Card not pulled all the way inside.");
                                    else
                                    {
                                        cardIsSwallowed = true;
                                        base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
                                    }
                                }
                                else
                                {
                                    if (cardOnExit)
                                        //CatalogCode: TSM514. Reason for warning
                                        m_pLogFile.WriteWarning("", "Card only on exit!");
                                    else
                                        //CatalogCode: TSM515. Reason for warning
                                        m_pLogFile.WriteWarning("", "No card was inserted.");
                                }

                                // After a bad insertion, the worker shows the remove-card message
                                // and waits 5 s before the error path continues.
                                if (cardOnExit && !this.m_BreakReadIsActivated)
                                {
                                    // if the card was inserted badly
                                    base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WRONGLY_INSERTED_REMOVE_CARD")));
                                    Thread.Sleep(5000);
                                }

                                // Any outcome that did not swallow a card and was not a break read
                                // is reported as a timeout. The flag is set here even if the timer
                                // has not fired.
                                if (!cardIsSwallowed && !this.m_BreakReadIsActivated)
                                    this.m_FunctionTimeout = true;
                            }
                        }
                    }

                    // The timeout text replaces any earlier error text, and the break-read text
                    // comes next. For example, a leftover card that could not be cleared still
                    // reports "Timeout on SwallowCard" if the timer had fired.
                    if (this.m_FunctionTimeout)
                    {
                        errorText = "Timeout on SwallowCard"; 
                        //CatalogCode: TSM516. Reason for error
                        m_pLogFile.WriteError("", errorText);
                    }
                    else if (this.m_BreakReadIsActivated)
                    {
                        errorText = "BreakRead on SwallowCard";
                        //CatalogCode: TSM517. Reason for error
                        m_pLogFile.WriteError("", errorText);
                    }
                }

                // The timer is stopped before the hand-off, so it cannot set m_FunctionTimeout
                // during the antenna phase.
                this.EndTimerFunction(true);

                if (cardIsSwallowed)
                {
                    HandleReturnOnSwallowCardOperation();
                }
                else
                {
                    // If error (timeout, breakread or normal error), close shutter    
                    if (this.m_FunctionTimeout || this.m_BreakReadIsActivated)
                    {
                        //CatalogCode: TSM518. Reason for warning
                        m_pLogFile.WriteWarning("", "Sending CloseShutter command");
                        SendCloseShutterCommand();
                    }
                    this.Busy = false;
                    base.FireResultDataEvent(new EventArgsResultData(new Exception(errorText), ActiveOperationEncoder.SwallowCard));
                }
            }
            catch (Exception ex)
            {
                // The error path also stops the timer and tries to close the shutter inside its
                // own catch, so the result event below is still fired.
                this.EndTimerFunction(true);
                //CatalogCode: TSM519. Reason for error
                m_pLogFile.WriteException("", ex);
                //CatalogCode: TSM520. Reason for warning
                m_pLogFile.WriteWarning("", "Sending CloseShutter command");
                try
                {
                    SendCloseShutterCommand();
                }
                catch (Exception inExc)
                {
                    m_pLogFile.WriteException("", inExc);
                }
                this.Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(ex, ActiveOperationEncoder.SwallowCard));
            }
            finally
            {
                // Turns the LED off on every path, including after the antenna read has started. A
                // failure here is ignored.
                try
                {
                    //CatalogCode: TSM521. Reason for writing
                    m_pLogFile.Write("", "Turning encoder LED off");
                    SetLight(false, false);
                }
                catch
                {
                }

                m_pLogFile.WriteStop("AsyncSwallowCard");
            }
        }
        /// <summary>
        /// Worker that pushes the card out to the customer and waits for it to be taken. It reads
        /// the status and ejects a card found inside. If a card is at the exit, it blinks the LED
        /// until the card leaves or the function timer fires, then captures a card left behind. It
        /// closes the shutter when an eject was sent and ends with an OK or error result.
        /// </summary>
        private void AsyncForwardEject()
        {
            try
            {
                m_pLogFile.WriteStart("AsyncForwardEject");
                this.m_ActiveOperation = ActiveOperationEncoder.ForwardEject;
                bool cardForwardEjected = false;
                bool cardForwardEjectCalled = false;
                string errorText = null;

                BeginTimerFunction(m_FunctionTimeOut, true);
                base.FireMessageEvent(new EventArgsMessage(""));
                base.FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));

                // Get current status
                //CatalogCode: TSM523. Reason for writing
                m_pLogFile.Write("", "Getting current status of the encoder");
                BitArray status = GetStatus();
                bool cardInside = CheckCardIsInside(status);
                bool cardOnExit = CheckCardIsOnExit(status);

                // An empty encoder counts as a successful eject, with only a warning.
                if (!cardInside && !cardOnExit)
                {
                    //CatalogCode: TSM524. Reason for warning
                    m_pLogFile.WriteWarning("", "No card was found inside the encoder!");
                    cardForwardEjected = true;
                }

                // If card is inside, eject it
                if (cardInside)
                {
                    // Notify waiting when forward ejecting
                    base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));

                    // Forward eject the card
                    //CatalogCode: TSM525. Reason for writing
                    m_pLogFile.Write("", "Forward ejecting the card...");
                    // True from ForwardEjectCard only means bit 0 is clear; it is taken as the
                    // card now being at the exit without checking bit 1.
                    cardOnExit = ForwardEjectCard();
                    cardForwardEjectCalled = true;

                    if (!cardOnExit)
                        errorText = "Card has not been ejected!";
                }
                else
                {
                    if (cardOnExit)
                    {
                        //CatalogCode: TSM526. Reason for warning
                        m_pLogFile.WriteWarning("", "Card is already on exit!");
                    }
                }

                // Waiting until card removed
                if (cardOnExit)
                {
                    //CatalogCode: TSM527. Reason for warning
                    m_pLogFile.WriteWarning("", "Waiting for the customer to remove the card...");
                    if (this.m_IsKeyOperation)
                        base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("GET_KEY")));
                    else
                        base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("GET_FC")));

                    // Notify end of the card
                    base.FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Eject));
                    //CatalogCode: TSM528. Reason for writing
                    m_pLogFile.Write("", "Turning encoder LED on");

                    // Blinking encoder led and getting card position...
                    BitArray newStatus = null;
                    int i = 0;
                    // This wait ends only when the card leaves the exit or the function timer sets
                    // m_FunctionTimeout. Each group of four iterations makes two status polls, one
                    // LED-on step with 300 ms of sleep and one LED-off step with 200 ms of sleep.
                    while (cardOnExit && !m_FunctionTimeout)
                    {
                        i++;
                        if ((i % 4) == 0)
                        {
                            SetLight(false, false);
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {
                            // previous LED code did not work.  try this one instead
                            // Did not try to find the issue of the encoder, as I think it is an issue on the communication.
                            if ((i % 2) == 0)
                            {
                                SetLight(true, false);
                                System.Threading.Thread.Sleep(300);
                            }
                            else
                            {
                                // check status, if status is different than last one...
                                status = GetStatus(false);

                                if (BitArrayToString(newStatus) != BitArrayToString(status)) // means that status has changed
                                {
                                    // Only the at-exit state is checked again. A card pushed back
                                    // inside also clears it, so that case ends the loop too and
                                    // goes to the removed branch.
                                    cardOnExit = CheckCardIsOnExit(status);
                                    newStatus = status;
                                }
                            }
                        }
                    }

                    if (cardOnExit)
                    {
                        //CatalogCode: TSM529. Reason for warning
                        m_pLogFile.WriteWarning("", "Card has not been removed by the customer!");

                        // If card is still on exit...
                        m_pLogFile.Write("", "Trying to capture the card...");
                        // A failed capture is logged, but the operation is still reported as done
                        // below.
                        bool cardIsCaptured = CaptureCard();
                        if (!cardIsCaptured)
                            //CatalogCode: TSM530. Reason for error
                            m_pLogFile.WriteError("", "The card could not be captured!");
                    }
                    else
                    {
                        //CatalogCode: TSM531. Reason for writing
                        m_pLogFile.Write("", "Card removed.");
                    }

                    // Turning of LED whether capture of the card succeeded or not
                    try
                    {
                        //CatalogCode: TSM532. Reason for writing
                        m_pLogFile.Write("", "Turning encoder LED off");
                        SetLight(false, false);
                    }
                    catch(Exception ex)
                    {
                        //CatalogCode: TSM533. Reason for error
                        m_pLogFile.WriteException("", ex);
                    }

                    // Success is set once the wait is over, whether the customer took the card or
                    // a capture was tried.
                    cardForwardEjected = true;
                }

                // Close shutter if open (what could have happened for example if no card had been inserted)
                if (cardForwardEjectCalled)
                {
                    //CatalogCode: TSM534. Reason for writing
                    m_pLogFile.Write("", "Closing encoder shutter...");
                    // The shutter is closed only when an eject command was actually sent.
                    SendCloseShutterCommand();
                }

                // The timer is stopped and Busy cleared before the result event, so a listener can
                // start the next call from the event.
                EndTimerFunction(true);
                Busy = false;
                if (cardForwardEjected)
                {
                    base.FireResultDataEvent(new EventArgsResultData("OK", m_ActiveOperation));
                }
                else
                {
                    //CatalogCode: TSM535. Reason for error
                    m_pLogFile.WriteError("", errorText);
                    base.FireResultDataEvent(new EventArgsResultData(new Exception(errorText), m_ActiveOperation));
                }
            }
            catch (Exception ex)
            {
                //CatalogCode: TSM536. Reason for error
                m_pLogFile.WriteException("", ex);
                
                // Turning of LED
                try
                {
                    //CatalogCode: TSM537. Reason for writing
                    m_pLogFile.Write("", "Turning encoder LED off");
                    SetLight(false, false);
                }
                catch (Exception inExc)
                {
                    //CatalogCode: TSM538. Reason for error
                    m_pLogFile.WriteException("", inExc);
                }
                                
                this.EndTimerFunction(true);
                this.Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
            }
            finally
            {
                //CatalogCode: TSM539. Reason for writing
                m_pLogFile.WriteStop("AsyncForwardEject");
            }
        }
        /// <summary>
        /// Worker that takes back any card in the encoder, inside or at the exit, by capturing it.
        /// No function timer is used. An empty encoder counts as success.
        /// </summary>
        private void AsyncBackwardEject()
        {
            try
            {
                m_pLogFile.WriteStart("AsyncBackwardEject");
                m_ActiveOperation = ActiveOperationEncoder.BackwardEject;
                bool cardBackwardEjected = false;
                string errorText = null;

                base.FireMessageEvent(new EventArgsMessage(""));
                base.FireImageEvent(new ImageEventArgsDevice(ImageModeDevice.Process));

                // Get current status
                //CatalogCode: TSM541. Reason for writing
                m_pLogFile.Write("", "Getting current status of the encoder");
                BitArray status = GetStatus();
                bool cardInside = CheckCardIsInside(status);
                bool cardOnExit = CheckCardIsOnExit(status);

                // If card is inside, push it back inside
                if (cardInside || cardOnExit)
                {
                    base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));
                    //CatalogCode: TSM542. Reason for writing
                    m_pLogFile.Write("", "Trying to capture the card...");
                    if (CaptureCard())
                    {
                        cardBackwardEjected = true;
                        //CatalogCode: TSM543. Reason for writing
                        m_pLogFile.Write("", "Card was captured.");
                    }
                    else
                    {
                        errorText = "Card is still inside the encoder!";
                    }
                }
                else
                {
                    // No card present in the encoder
                    //CatalogCode: TSM406. Reason for warning
                    m_pLogFile.WriteWarning("", "No card was found inside the encoder!");
                    cardBackwardEjected = true;
                }                

                // Finalize
                Busy = false;
                if (cardBackwardEjected)
                {
                    base.FireResultDataEvent(new EventArgsResultData("OK", m_ActiveOperation));
                }
                else
                {
                    //CatalogCode: TSM544. Reason for error
                    m_pLogFile.WriteError("", errorText);
                    base.FireResultDataEvent(new EventArgsResultData(new Exception(errorText), m_ActiveOperation));
                }
            }
            catch (Exception ex)
            {
                //CatalogCode: TSM545. Reason for error
                m_pLogFile.WriteException("", ex);
                Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
            }
            finally
            {
                m_pLogFile.WriteStop("AsyncBackwardEject");
            }
        }
        /// <summary>
        /// Endless test loop that runs until the stop flag is seen or a step fails. Each pass
        /// handles two cards: fetch one and capture it, then fetch another, eject it forward,
        /// capture it and close the shutter. Every failure throws, ending the loop. The finally
        /// block always fires a summary result and clears Busy.
        /// </summary>
        private void AsyncStartUnstackEjectSequence()
        {
            int cardNumber = 0;

            try
            {
                m_pLogFile.WriteStart("AsyncStartUnstackEjectSequence");
                this.m_ActiveOperation = ActiveOperationEncoder.UnstackEjectSequence;
                this.m_StopUnstackEjectSequence = false;

                //CatalogCode: TSM546. Reason for writing
                m_pLogFile.Write("", "Checking to see no other card is still inside the encoder or on exit");
                // If the encoder cannot be emptied, the loop is skipped; the finally block still
                // reports "after 0 card(s)".
                if (RemoveOrCaptureCard(15))
                {
                    base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("PRESS_STOP_TO_END_TEST_SEQUENCE")));

                    while (!m_StopUnstackEjectSequence)
                    {
                        // The counter goes up before each card is fetched, so the summary includes
                        // the card that was being handled when a step failed. For example, a
                        // failure on the first fetch reports 1 card.
                        cardNumber++;
                        //CatalogCode: TSM547. Reason for writing
                        m_pLogFile.Write("", "Test sequence - card no. " + cardNumber.ToString());

                        // GET CARD FROM STACKER
                        //CatalogCode: TSM548. Reason for writing
                        m_pLogFile.Write("", "Getting card from stacker...");
                        bool cardIsInInterimPosition = false;
                        bool commandExecuted = SendCommand("!B", true);
                        if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
                        {
                            if (m_StatusReceived[7])
                            {
                                throw new Exception("Error getting card from stacker.");
                            }
                            else if (CheckCardIsInside(m_StatusReceived))
                            {
                                cardIsInInterimPosition = true;
                                CheckNumberOfCardsLeftInStacker(m_StatusReceived);
                            }
                            else
                            {
                                if (m_StatusReceived[3])
                                    throw new Exception("Encoder unable to process the command at this time!");
                                else if (m_StatusReceived[4])
                                    throw new Exception("Card jam while getting card from stacker!");
                                else
                                    throw new Exception("No more cards in the stacker!");
                            }
                        }
                        else
                        {
                            if (m_CurrentCallTimeout)
                                throw new Exception("TIMEOUT on GetCardFromStacker");
                            else
                                throw new Exception("Invalid response from encoder on AsyncGetCardFromStacker");
                        }
                        // Fixed 250 ms pauses separate the device commands inside each pass.
                        System.Threading.Thread.Sleep(250);

                        // CAPTURE
                        bool cardIsEjected = true;
                        // cardIsEjected is always true here, so only the stop flag decides whether
                        // this capture runs.
                        if (cardIsEjected && !m_StopUnstackEjectSequence)
                        {
                            m_pLogFile.Write("", "Trying to capture the card...");
                            if (CaptureCard())
                            {
                                //CatalogCode: TSM552. Reason for writing
                                m_pLogFile.Write("", "Card was captured.");
                            }
                            else
                                throw new Exception("Card is still inside the encoder!");
                        }
                        System.Threading.Thread.Sleep(250);

                        cardNumber++;
                        //CatalogCode: TSM553. Reason for writing
                        m_pLogFile.Write("", "Test sequence - card no. " + cardNumber.ToString());

                        // GET CARD FROM STACKER
                        //CatalogCode: TSM554. Reason for writing
                        m_pLogFile.Write("", "Getting card from stacker...");
                        cardIsInInterimPosition = false;
                        commandExecuted = SendCommand("!B", true);
                        if (commandExecuted && m_StatusReceived != null && m_StatusReceived.Length == 8)
                        {
                            if (m_StatusReceived[7])
                            {
                                throw new Exception("Error getting card from stacker.");
                            }
                            else if (CheckCardIsInside(m_StatusReceived))
                            {
                                cardIsInInterimPosition = true;
                                CheckNumberOfCardsLeftInStacker(m_StatusReceived);
                            }
                            else
                            {
                                if (m_StatusReceived[3])
                                    throw new Exception("Encoder unable to process the command at this time!");
                                else if (m_StatusReceived[4])
                                    throw new Exception("Card jam while getting card from stacker!");
                                else
                                    throw new Exception("No more cards in the stacker!");
                            }
                        }
                        else
                        {
                            if (m_CurrentCallTimeout)
                                throw new Exception("TIMEOUT on GetCardFromStacker");
                            else
                                throw new Exception("Invalid response from encoder on AsyncGetCardFromStacker");
                        }
                        System.Threading.Thread.Sleep(250);

                        // FORWARD EJECT
                        cardIsEjected = false;
                        // The forward eject runs only when the second card reached the inside
                        // position and no stop was requested.
                        if (cardIsInInterimPosition && !m_StopUnstackEjectSequence)
                        {
                            base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("WAIT")));

                            //CatalogCode: TSM555. Reason for writing
                            m_pLogFile.Write("", "Forward ejecting the card...");
                            cardIsEjected = ForwardEjectCard();
                            if (!cardIsEjected)
                                throw new Exception("Card has not been ejected!");
                        }
                        System.Threading.Thread.Sleep(250);

                        // CAPTURE
                        cardIsEjected = true;
                        if (cardIsEjected && !m_StopUnstackEjectSequence)
                        {
                            m_pLogFile.Write("", "Trying to capture the card...");
                            if (CaptureCard())
                            {
                                //CatalogCode: TSM559. Reason for writing
                                m_pLogFile.Write("", "Card was captured.");
                            }
                            else
                                throw new Exception("Card is still inside the encoder!");
                        }

                        // Take a small pause
                        System.Threading.Thread.Sleep(500);

                        // Close encoder to fix auto-cleaning updates on the encoder
                        this.SendCloseShutterCommand();

                        // Take a small pause before starting over
                        System.Threading.Thread.Sleep(500);
                    }

                    // This result is fired only when the stop flag ends the loop; the summary in
                    // the finally block follows it.
                    base.FireResultDataEvent(new EventArgsResultData("StopUnstackEjectSequence activated.", this.m_ActiveOperation));
                }
            }
            catch (Exception ex)
            {
                //CatalogCode: TSM561. Reason for error
                m_pLogFile.WriteException("", ex);
                Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
            }
            finally
            {
                // Fired on every exit, so a normal stop or an error produces two result events,
                // while a failed first cleanup produces only this one.
                base.FireResultDataEvent(new EventArgsResultData("Test sequence stopped after " + cardNumber + " card(s).", m_ActiveOperation));
                Busy = false;
                m_pLogFile.WriteStop("AsyncStartUnstackEjectSequence");
            }
        }
        
        /// <summary>
        /// Blinks the push-card-further message while m_BlinkMessageStarted is true: 300 ms shown,
        /// then 200 ms blank. The flag is checked every 100 ms, so clearing it stops the loop
        /// within about 100 ms. m_BlinkMessageStopped is false while the loop runs.
        /// </summary>
        private void AsyncBlinkMessage(string message)
        {
            m_BlinkMessageStopped = false;

            while (this.m_BlinkMessageStarted)
            {
                // Blink this message
                base.FireMessageEvent(new EventArgsMessage(GetTranslatedText("PUSH_CARD_FURTHER_INSIDE")));
                System.Threading.Thread.Sleep(100);

                if (!this.m_BlinkMessageStarted)
                    break;
                System.Threading.Thread.Sleep(100);

                if (!this.m_BlinkMessageStarted)
                    break;
                System.Threading.Thread.Sleep(100);

                if (!this.m_BlinkMessageStarted)
                    break;

                // Make the message disappear
                base.FireMessageEvent(new EventArgsMessage(string.Empty));
                System.Threading.Thread.Sleep(100);

                if (!this.m_BlinkMessageStarted)
                    break;
                System.Threading.Thread.Sleep(100);

                if (!this.m_BlinkMessageStarted)
                    break;
            }

            m_BlinkMessageStopped = true;
        }
        #endregion

        /// <summary>
        /// Finishes a successful insertion depending on who controls the antenna. When the encoder
        /// module controls it, Busy is cleared and card-in-position fires. When the antenna module
        /// controls it, the general operation is restored and an antenna read starts, and Busy
        /// stays set until Antenna_OnResultData. Any other value clears Busy and reports an error.
        /// </summary>
        private void HandleReturnOnSwallowCardOperation()
        {
            if (this.AntennaIsControledBy == AntennaControler.EncoderModule)
            {
                m_pLogFile.WriteHIGHLIGHT("", "Card is in position.");
                this.Busy = false;
                base.FireCardInPositionEvent(new EventArgs());
            }
            else if (this.AntennaIsControledBy == AntennaControler.AntennaModule)
            {
                m_ActiveOperation = m_GeneralActiveOperation;
                m_pLogFile.Write("", "Starting antenna read of the card.");
                base.ReadDataWithAntenna(null);
            }
            else
            {
                Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(new Exception("Invalid AntennaController value: " + this.AntennaIsControledBy.ToString()), m_GeneralActiveOperation));
            }
        }
        /// <summary>
        /// Same hand-off after a card is fetched from the stacker, but the antenna path writes
        /// m_TextToWrite instead of reading.
        /// </summary>
        private void HandleReturnOnGetCardFromStackerOperation()
        {
            if (this.AntennaIsControledBy == AntennaControler.EncoderModule)
            {
                m_pLogFile.WriteHIGHLIGHT("", "Card is in position.");
                this.Busy = false;
                base.FireCardInPositionEvent(new EventArgs());
            }
            else if (this.AntennaIsControledBy == AntennaControler.AntennaModule)
            {
                m_ActiveOperation = m_GeneralActiveOperation;
                m_pLogFile.Write("", "Starting antenna write on the card.");
                base.WriteDataWithAntenna(m_TextToWrite);
            }
            else
            {
                Busy = false;
                base.FireResultDataEvent(new EventArgsResultData(new Exception("Invalid AntennaController value: " + this.AntennaIsControledBy.ToString()), m_GeneralActiveOperation));
            }
        }

        /// <summary>
        /// Writes index 0 first, so bit 0 is the leftmost character; a null array gives an empty
        /// string. For example, a status with only bits 0 and 1 set gives "11000000".
        /// </summary>
        private static string BitArrayToString(BitArray status)
        {
            string bitString = string.Empty;

            if (status != null)
            {
                for (int i = 0; i < status.Length; i++)
                    bitString += status[i] ? "1" : "0";
            }

            return bitString;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Runs synchronously on the caller's thread. m_ActiveOperation is set to GetVersion before
        /// the command because the read loop and ProcessResponse branch on it. The version goes out
        /// through the result event. The return value is false when busy or when any step failed.
        /// </summary>
        public override bool GetVersion()
        {
            //CatalogCode: TSM563. Reason for writing
            m_pLogFile.WriteStart("GetVersion");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.GetVersion);
            if (commandExecuted)
            {
                try
                {
                    // TimeOut, active operation
                    m_ActiveOperation = ActiveOperationEncoder.GetVersion;
                    this.Busy = true;

                    commandExecuted = SendCommand("!V", true);
                    if (commandExecuted)
                    {
                        Busy = false;
                        base.FireResultDataEvent(new EventArgsResultData(m_EncoderVersion, m_ActiveOperation));
                    }
                    else
                    {
                        throw new Exception("Unable to send data");
                    }
                }
                catch (Exception ex)
                {
                    //CatalogCode: TSM564. Reason for error
                    m_pLogFile.WriteException("", ex);
                    Busy = false;
                    base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
                }
            }

            m_pLogFile.WriteStop("GetVersion");
            return commandExecuted;
        }
        /// <summary>
        /// Runs synchronously. Success only means the LED-on line was written, because no reply is
        /// read.
        /// </summary>
        public override bool LightON()
        {
            //CatalogCode: TSM571. Reason for writing
            m_pLogFile.WriteStart("LightON");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.LightON);
            if (commandExecuted)
            {
                try
                {
                    // TimeOut, active operation
                    m_ActiveOperation = ActiveOperationEncoder.LightON;
                    this.Busy = true;

                    commandExecuted = SetLight(true, true);
                    if (commandExecuted)
                    {
                        Busy = false;
                        base.FireResultDataEvent(new EventArgsResultData("OK", m_ActiveOperation));
                    }
                    else
                    {
                        throw new Exception("Unable to send data");
                    }
                }
                catch (Exception ex)
                {
                    //CatalogCode: TSM572. Reason for error
                    m_pLogFile.WriteException("", ex);
                    this.Busy = false;
                    base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
                }
            }

            m_pLogFile.WriteStop("LightON");
            return commandExecuted;
        }
        /// <summary>
        /// Runs synchronously. Success only means the LED-off line was written.
        /// </summary>
        public override bool LightOFF()
        {
            //CatalogCode: TSM567. Reason for warning
            m_pLogFile.WriteStart("LightOFF");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.LightOFF);
            if (commandExecuted)
            {
                try
                {
                    // TimeOut, active operation
                    m_ActiveOperation = ActiveOperationEncoder.LightOFF;
                    this.Busy = true;

                    commandExecuted = SetLight(false, true);
                    
                    if (commandExecuted)
                    {
                        Busy = false;
                        base.FireResultDataEvent(new EventArgsResultData("OK", m_ActiveOperation));
                    }
                    else
                    {
                        throw new Exception("Unable to send data");
                    }
                }
                catch (Exception ex)
                {
                    //CatalogCode: TSM568. Reason for error
                    m_pLogFile.WriteException("", ex);
                    Busy = false;
                    base.FireResultDataEvent(new EventArgsResultData(ex, m_ActiveOperation));
                }
            }

            m_pLogFile.WriteStop("LightOFF");
            return commandExecuted;
        }
        /// <summary>
        /// Synchronous status query that holds Busy during the call. It returns false when busy, on
        /// a communication error or when there is no card, so false alone does not tell these
        /// apart.
        /// </summary>
        public override bool IsCardInside
        {
            get 
            {
                //CatalogCode: TSM578. Reason for writing
                m_pLogFile.WriteStart("IsCardInside");

                bool commandExecuted = !CheckBusy(ActiveOperationEncoder.None);
                if (commandExecuted)
                {
                    try
                    {
                        Busy = true;
                        m_ActiveOperation = ActiveOperationEncoder.None;

                        BitArray status = GetStatus();
                        commandExecuted = CheckCardIsInside(status);
                    }
                    catch (Exception ex)
                    {
                        //CatalogCode: TSM579. Reason for error
                        m_pLogFile.WriteException("", ex);
                        commandExecuted = false;
                    }
                    finally
                    {
                        Busy = false;
                    }
                }

                //CatalogCode: TSM580. Reason for writing
                m_pLogFile.WriteStop("IsCardInside");
                return commandExecuted; 
            }
        }
        /// <summary>
        /// Because of ||, the at-exit check runs (and is logged) only when the card is not inside.
        /// Like IsCardInside, false covers busy, error and empty.
        /// </summary>
        public override bool IsCardInsideOrOnExit
        {
            get
            {
                //CatalogCode: TSM5831. Reason for writing
                m_pLogFile.WriteStart("IsCardInsideOrOnExit");

                bool commandExecuted = !CheckBusy(ActiveOperationEncoder.None);
                if (commandExecuted)
                {
                    try
                    {
                        Busy = true;
                        m_ActiveOperation = ActiveOperationEncoder.None;

                        BitArray status = GetStatus();
                        commandExecuted = CheckCardIsInside(status) || CheckCardIsOnExit(status);
                    }
                    catch (Exception ex)
                    {
                        //CatalogCode: TSM532. Reason for error
                        m_pLogFile.WriteException("", ex);
                        commandExecuted = false;
                    }
                    finally
                    {
                        Busy = false;
                    }
                }

                //CatalogCode: TSM533. Reason for writing
                m_pLogFile.WriteStop("IsCardInsideOrOnExit");
                return commandExecuted;
            }
        }        
        /// <summary>
        /// Sets Busy, calls the base ForwardEject, then starts AsyncForwardEject on a pool thread.
        /// The return value only says the work was started; the outcome arrives as a result event.
        /// </summary>
        public override bool ForwardEject()
        {
            //CatalogCode: TSM623. Reason for writing
            m_pLogFile.WriteStart("ForwardEject");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.ForwardEject);
            if (commandExecuted)
            {
                this.Busy = true;
                base.ForwardEject();

                // Launch Async method
                new AsyncDelegate(this.AsyncForwardEject).BeginInvoke(null, null);
            }

            //CatalogCode: TSM624. Reason for writing
            m_pLogFile.WriteStop("ForwardEject");
            return commandExecuted;
        }
        /// <summary>
        /// Passes straight through to ForwardEject, including its busy check and events.
        /// </summary>
        public override bool ForwardEjectTotal()
        {
            //CatalogCode: TSM581. Reason for writing
            m_pLogFile.WriteStart("ForwardEjectTotal");
            //CatalogCode: TSM582. Reason for warning
            m_pLogFile.WriteWarning("", "Not implemented. Sending ForwardEject call...");

            bool commandExecuted = this.ForwardEject();

            //CatalogCode: TSM631. Reason for writing
            m_pLogFile.WriteStop("ForwardEjectTotal");
            return commandExecuted;
        }
        /// <summary>
        /// Sets Busy and starts AsyncBackwardEject on a pool thread; the outcome arrives as a
        /// result event.
        /// </summary>
        public override bool BackwardEject()
        {
            //CatalogCode: TSM583. Reason for warning
            m_pLogFile.WriteStart("BackwardEject");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.BackwardEject);
            if (commandExecuted)
            {
                this.Busy = true;
                base.BackwardEject();

                // Launch Async method
                new AsyncDelegate(this.AsyncBackwardEject).BeginInvoke(null, null);
            }

            //CatalogCode: TSM584. Reason for writing
            m_pLogFile.WriteStop("BackwardEject");
            return commandExecuted;
        }
        /// <summary>
        /// Acts only while busy in a SwallowCard step or under a ReadCard general operation. It
        /// sets the flag that AsyncSwallowCard polls, and during a SwallowCard step it also writes
        /// "X" on the port if a command is in progress. It returns true whenever the flag was set
        /// and false when there was no matching operation or an exception occurred.
        /// </summary>
        public override bool BreakRead()
        {
            m_pLogFile.WriteStart("BreakRead");

            bool commandExecuted = false;

            try
            {
                if (this.Busy && (m_ActiveOperation == ActiveOperationEncoder.SwallowCard || m_GeneralActiveOperation == ActiveOperationEncoder.ReadCard))
                {
                    m_BreakReadIsActivated = true;
                    m_pLogFile.Write("", "m_BreakReadIsActivated = true");

                    if (m_ActiveOperation == ActiveOperationEncoder.SwallowCard)
                    {
                        m_pLogFile.Write("", "Cancel waiting for card insertion...");
                        string messageToSend = "X"; 
                        lock (this)
                        {
                            // m_Port is non-null only between InitializeCommunication and the
                            // close in SendCommand, so this write only reaches a port while the
                            // worker's command is in progress.
                            if (m_Port != null && m_Port.IsOpen)
                            {
                                m_pLogFile.WriteHIGHLIGHT("", "Sending command : " + messageToSend);
                                commandExecuted = WriteCommandAndGetResponse(messageToSend, 10000, true, false);
                            }
                        }
                    }

                    commandExecuted = true;
                }
            }
            catch (Exception ex)
            {
                //CatalogCode: TSM585. Reason for error
                m_pLogFile.WriteException("", ex);
            }
            finally
            {
                m_pLogFile.WriteStop("BreakRead");
            }
            return commandExecuted;
        }
        /// <summary>
        /// Sets the general operation and clears the break-read flag before the worker starts, so a
        /// BreakRead left from an earlier call cannot abort this one.
        /// </summary>
        public override bool SwallowCard()
        {
            //CatalogCode: TSM586. Reason for warning
            m_pLogFile.WriteStart("SwallowCard");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.SwallowCard);
            if (commandExecuted)
            {
                this.Busy = true;
                this.m_GeneralActiveOperation = ActiveOperationEncoder.SwallowCard;
                base.SwallowCard();

                // Be sure break read is not activated...
                m_BreakReadIsActivated = false;

                // Launch Async method
                new AsyncDelegate(this.AsyncSwallowCard).BeginInvoke(null, null);
            }

            //CatalogCode: TSM587. Reason for writing
            m_pLogFile.WriteStop("SwallowCard");
            return commandExecuted;

        }
        /// <summary>
        /// Starts the stacker worker without setting m_GeneralActiveOperation or m_TextToWrite, so
        /// both keep the values from the previous call.
        /// </summary>
        public override bool GetCardFromStacker()
        {
            //CatalogCode: TSM588. Reason for writing
            m_pLogFile.WriteStart("GetCardFromStacker");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.GetCardFromStacker);
            if (commandExecuted)
            {
                this.Busy = true;
                base.GetCardFromStacker();

                // Launch Async method
                AsyncDelegate asyncDelegate = new AsyncDelegate(this.AsyncGetCardFromStacker);
                asyncDelegate.BeginInvoke(null, null);
            }

            //CatalogCode: TSM589. Reason for writing
            m_pLogFile.WriteStop("GetCardFromStacker");
            return commandExecuted;
        }
        /// <summary>
        /// Starts the test loop on a pool thread; it runs until StopUnstackEjectSequence or a
        /// failing step ends it.
        /// </summary>
        public override bool StartUnstackEjectSequence()
        {
            //CatalogCode: TSM590. Reason for writing
            m_pLogFile.WriteStart("StartUnstackEjectSequence");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.UnstackEjectSequence);
            if (commandExecuted)
            {
                this.Busy = true;
                new AsyncDelegate(this.AsyncStartUnstackEjectSequence).BeginInvoke(null, null);
            }

            //CatalogCode: TSM591. Reason for writing
            m_pLogFile.WriteStop("StartUnstackEjectSequence");
            return commandExecuted;
        }
        /// <summary>
        /// Only sets the flag and returns true, whether a sequence is running or not; the loop ends
        /// at its next check of the flag.
        /// </summary>
        public override bool StopUnstackEjectSequence()
        {
            //CatalogCode: TSM592. Reason for writing
            m_pLogFile.WriteStart("StopUnstackEjectSequence");
            m_StopUnstackEjectSequence = true;

            //CatalogCode: TSM593. Reason for writing
            m_pLogFile.WriteStop("StopUnstackEjectSequence");
            return true;
        }
        /// <summary>
        /// Uses the same worker as SwallowCard. Setting ReadCard as the general operation lets
        /// BreakRead act during the antenna phase, and it is the operation restored before the
        /// antenna read.
        /// </summary>
        public override bool ReadCard(object options)
        {
            //CatalogCode: TSM594. Reason for writing
            m_pLogFile.WriteStart("ReadCard");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.ReadCard);
            if (commandExecuted)
            {
                this.Busy = true;
                this.m_GeneralActiveOperation = ActiveOperationEncoder.ReadCard;
                base.SwallowCard();

                // Be sure break read is not activated...
                m_BreakReadIsActivated = false;

                // Launch Async method
                new AsyncDelegate(this.AsyncSwallowCard).BeginInvoke(null, null);
            }

            //CatalogCode: TSM595. Reason for writing
            m_pLogFile.WriteStop("ReadCard");
            return commandExecuted;
        }
        /// <summary>
        /// Requires an OptionWriteParams whose MainOptionWrite.TrackToWrite is not null; an empty
        /// string passes. Otherwise the method logs, clears Busy and returns false without firing a
        /// result event. With valid text it starts the stacker worker, and the text is written
        /// later by the antenna hand-off.
        /// </summary>
        public override bool WriteCard(object options)
        {
            //CatalogCode: TSM596. Reason for writing
            m_pLogFile.WriteStart("WriteCard");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.WriteCard);
            OptionWriteParams writeOptions;

            if (commandExecuted)
            {
                this.Busy = true;
                this.m_GeneralActiveOperation = ActiveOperationEncoder.WriteCard;

                // Get track to write...
                this.m_TextToWrite = null;
                bool validTextFound = false;
                if (options != null && options is OptionWriteParams)
                {
                    writeOptions = options as OptionWriteParams;
                    if (writeOptions.MainOptionWrite != null)
                    {
                        this.m_TextToWrite = writeOptions.MainOptionWrite.TrackToWrite;
                        if (this.m_TextToWrite != null)
                            validTextFound = true;
                    }
                }

                // Launch Async method
                if (validTextFound)
                {
                    base.GetCardFromStacker();
                    AsyncDelegate asyncDelegate = new AsyncDelegate(this.AsyncGetCardFromStacker);
                    asyncDelegate.BeginInvoke(null, null);
                }
                else
                {
                    //CatalogCode: TSM597. Reason for error
                    m_pLogFile.WriteError("", "Didn't receive a valid string to write on the card!");
                    this.Busy = false;
                    commandExecuted = false;
                }
            }

            //CatalogCode: TSM598. Reason for writing
            m_pLogFile.WriteStop("WriteCard");
            return commandExecuted;
        }
        /// <summary>
        /// Same flow as WriteCard, except the text comes from OptionDuplicateParams and
        /// DuplicateCard is the general operation.
        /// </summary>
        public override bool DuplicateCard(object options)
        {
            //CatalogCode: TSM599. Reason for writing
            m_pLogFile.WriteStart("DuplicateCard");

            bool commandExecuted = !CheckBusy(ActiveOperationEncoder.DuplicateCard);
            OptionDuplicateParams duplicateOptions;

            if (commandExecuted)
            {
                this.Busy = true;
                this.m_GeneralActiveOperation = ActiveOperationEncoder.DuplicateCard;

                // Get track to write...
                this.m_TextToWrite = null;
                bool validTextFound = false;
                if (options != null && options is OptionDuplicateParams)
                {
                    duplicateOptions = options as OptionDuplicateParams;
                    if (duplicateOptions.MainOptionWrite != null)
                    {
                        this.m_TextToWrite = duplicateOptions.MainOptionWrite.TrackToWrite;
                        if (this.m_TextToWrite != null)
                            validTextFound = true;
                    }
                }

                // Launch Async method
                if (validTextFound)
                {
                    base.GetCardFromStacker();
                    AsyncDelegate asyncDelegate = new AsyncDelegate(this.AsyncGetCardFromStacker);
                    asyncDelegate.BeginInvoke(null, null);
                }
                else
                {
                    //CatalogCode: TSM600. Reason for error
                    m_pLogFile.WriteError("", "Didn't receive a valid string to write on the card!");
                    this.Busy = false;
                    commandExecuted = false;
                }
            }

            //CatalogCode: TSM601. Reason for writing
            m_pLogFile.WriteStop("DuplicateCard");
            return commandExecuted;
        }
        /// <summary>
        /// Always returns false and only logs; no result event is fired.
        /// </summary>
        public override bool ClearEncoder()
        {
            //CatalogCode: TSM602. Reason for writing
            m_pLogFile.WriteStart("ClearEncoder");
            //CatalogCode: TSM603. Reason for error
            m_pLogFile.WriteError("", "Not implemented");

            //CatalogCode: TSM604. Reason for writing
            m_pLogFile.WriteStop("ClearEncoder");
            return false;
        }

        #endregion

        #region Timer methods to manage TimeOut

        // Delegates
        private delegate void TimerFunctionDelegate(int functionTimeOut, bool addToLogFile, AutoResetEvent evtTimer);
        private delegate void TimerCurrentCallDelegate(int callTimeOut, bool addToLogFile, AutoResetEvent evtTimer);

        // Function Timer management
        private void BeginTimerFunction(int functionTimeOut, bool addToLogFile)
        {
            this.m_FunctionTimeout = false;

            m_EvtTimer.Set(); // wake up any previous timer, even one not waiting yet
            m_EvtTimer = new AutoResetEvent(false); // the new timer waits on an event of its own

            TimerFunctionDelegate startTimeOut = new TimerFunctionDelegate(this.TimerFunction);
            IAsyncResult ar = startTimeOut.BeginInvoke(functionTimeOut, addToLogFile, m_EvtTimer, null, null);
        }
        /// <summary>
        /// If the timer thread has not reached WaitOne yet, the event stays signaled and WaitOne
        /// returns at once, so ending early never produces a false timeout.
        /// </summary>
        private void EndTimerFunction(bool addToLogFile)
        {
            m_EvtTimer.Set(); // wake up the waiting timer
        }
        /// <summary>
        /// Runs on a pool thread and waits up to functionTimeOut ms for the event. Only when the
        /// wait runs out does it set m_FunctionTimeout; for example, a 30 s setting waits 30000 ms.
        /// </summary>
        private void TimerFunction(int functionTimeOut, bool addToLogFile, AutoResetEvent evtTimer) // asynchron method
        {
            try
            {
                bool eventReceived = evtTimer.WaitOne(functionTimeOut, true);

                if (!eventReceived)
                {
                    m_FunctionTimeout = true;
                    if (addToLogFile)
                        m_pLogFile.WriteError("", "Function TIMEOUT (" + functionTimeOut.ToString() + " ms)");
                }
            }
            catch (Exception ex)
            {
                m_pLogFile.WriteException("TimerFunction", ex);
            }
        }

        // Current call timer management
        private void BeginTimerCurrentCall(int callTimeOut, bool addToLogFile)
        {
            this.m_CurrentCallTimeout = false;

            m_EventTimerCurrentCall.Set(); // wake up any previous timer, even one not waiting yet
            m_EventTimerCurrentCall = new AutoResetEvent(false); // the new timer waits on an event of its own

            TimerCurrentCallDelegate startTimeOut = new TimerCurrentCallDelegate(this.TimerCurrentCall);
            IAsyncResult ar = startTimeOut.BeginInvoke(callTimeOut, addToLogFile, m_EventTimerCurrentCall, null, null);
        }
        /// <summary>
        /// Releases the current call timer; a Set before the timer starts waiting still counts.
        /// </summary>
        private void EndTimerCurrentCall(bool addToLogFile)
        {
            m_EventTimerCurrentCall.Set(); // wake up the waiting timer
        }
        /// <summary>
        /// Runs on a pool thread. If callTimeOut ms pass without a Set, it sets
        /// m_CurrentCallTimeout, which the read loop in WriteCommandAndGetResponse checks on each
        /// pass.
        /// </summary>
        private void TimerCurrentCall(int callTimeOut, bool addToLogFile, AutoResetEvent evtTimer) // asynchron method
        {
            try
            {
                bool eventReceived = evtTimer.WaitOne(callTimeOut, true);

                if (!eventReceived)
                {
                    m_CurrentCallTimeout = true;
                    if(addToLogFile)
                        m_pLogFile.WriteError("", "Current call TIMEOUT (" + callTimeOut.ToString() + " ms)");
                }
            }
            catch (Exception ex)
            {
                m_pLogFile.WriteException("TimerCurrentCall", ex);
            }
        }

        #endregion
    }
}
