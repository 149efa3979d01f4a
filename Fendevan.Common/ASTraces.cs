/*
 * Writes timestamped trace lines to a daily file, either as aligned plain-text lines or as HTML
 * table rows, and saves objects or byte arrays as XML snapshot files in a subfolder. Every public
 * Write* method branches on the chosen format. Text mode goes through EcrireTraceEx, which writes
 * a header block into an empty file and then one padded line per comment line. HTML mode builds a
 * <TR> from the HTMLAdd*TD helpers and passes it to HTMLEcrireTrace, which writes the page header
 * and table opening into an empty file first. The file name is recomputed on each write from the
 * root, the prefix, today's date and the extension, so set Path (or Init) and TypeLogFile before
 * writing. The three serializers share a static stamp and counter under a lock so that names made
 * within the same millisecond differ.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Drawing;
using System.Xml.Xsl;

namespace Fendevan.Common
{
    /// <summary>
    /// Holds per-instance settings; the format, root, prefix and column width are read again at
    /// every write, so changing them affects the next line written.
    /// </summary>
    public class ASTraces
    {
        #region Members

        /// <summary>
        /// Width placed in the opening tag of the HTML row table; it only takes effect when a new
        /// HTML file gets its header.
        /// </summary>
        private int m_TableWidth = 980;
        /// <summary>
        /// Width of the small info table that HTMLFormaterEnteteFichier writes at the top of a new
        /// HTML file.
        /// </summary>
        private int m_HeadInfoWidth = 500;
        /// <summary>
        /// Line ending added to every text-mode line; the TypeLogFile setter changes it to include
        /// a "&lt;BR&gt;" for HTML.
        /// </summary>
        private string m_RF = "\r\n";
        /// <summary>
        /// Extension appended in GetNomFichier; the TypeLogFile setter keeps it in step with m_RF.
        /// </summary>
        private string m_EXT_FILE = ".LOG";
        /// <summary>
        /// Chooses the branch in every public Write* method: text lines through EcrireTraceEx or
        /// table rows through the HTML_ helpers.
        /// </summary>
        private WORKFILE m_TYPEWORKFILE = WORKFILE.TYPE_LOG;

        #endregion

        #region Constantes

		private const string FORMAT_HEADERHD = "dd/MM/yy HH:mm:ss:fff";
		/// <summary>
		/// File-name stamp with millisecond resolution; two snapshots in the same millisecond would
		/// share it, which is why the counter below is appended.
		/// </summary>
		private const string NAME_STRXML="yyyyMMdd_HHmmssfff";
		private const string EXTENSION_XML = ".xml";
        /// <summary>
        /// Subfolder joined directly to the root by the Path setter, which creates it, and by the
        /// serializers, which write into it; the root must end with a separator for this to land
        /// inside it.
        /// </summary>
        private const string ADDITIONAL_STRXML="XML\\";
        /// <summary>
        /// Color constants used as HTML attributes: the font color of the ERROR/EXCEPT label, and
        /// the row backgrounds for errors, warnings, exceptions and highlighted rows.
        /// </summary>
        private const string DEFAULT_COLORTEXTERR="#ffff00";
        private const string DEFAULT_COLOR_BCKERR="#ff6666";
        private const string DEFAULT_COLOR_BCKWRN="#ffaaaa";
        private const string DEFAULT_COLOR_BCKEXC="#ff0000";
        private const string DEFAULT_COLOR_BCKBLEU="#aaaaff";

        /// <summary>
        /// The error code is padded on the right to this width, so "ERROR" takes 10 columns plus a
        /// space; a longer code is kept whole and pushes the later columns right.
        /// </summary>
        private const short MAXCODEERREUR = 10 ; //long max CodeErreur
        /// <summary>
        /// Default root: a relative name with no trailing separator, so with prefix "App" the daily
        /// file becomes "TraceAppyyyyMMdd.LOG" in the working directory.
        /// </summary>
        private const string DEFAULTTRACE = "Trace";
        /// <summary>
        /// Date part of the daily file name; because the name is rebuilt at each write, traces move
        /// to a new file when the date changes.
        /// </summary>
        private const string FORMAT_DFILE = "yyyyMMdd";
        private const string FORMAT_HEURE = "HH:mm:ss:fff";
        private const string FORMAT_DATE = "yyyy-MM-dd";
        /// <summary>
        /// Timestamp that starts every text line, formatted with invariant culture; it is 25
        /// characters wide including the brackets.
        /// </summary>
        private const string FORMAT_DATE_TIME = "[yyyy-MM-dd] HH:mm:ss:fff";

        /// <summary>
        /// Default width of the function/actor column, set in the constructor through
        /// LargeurTraces; FormatColFct right-aligns text to this width.
        /// </summary>
        private const int LGR_CODEFCT = 25;
        /// <summary>
        /// These labels are the constructor defaults for the FTxt* fields, and
        /// FormaterEnteteFichier writes them directly.
        /// </summary>
        private const string LIBORIGINEFICHIER = "Binary Module Name" ;
        private const string LIBCREATEURFICHIER = "Class" ;
        private const string LIBVERSIONCREATEUR = "Version";
        private const string LIBDATETRACE = "Date" ;

        /// <summary>
        /// Code column texts that WriteError and WriteException use in text mode; Begin/End are the
        /// comment texts of WriteStart and WriteStop in both modes.
        /// </summary>
        private const string TXT_EXCEPTION = "EXCEPT";
        private const string TXT_ERROR = "ERROR";
        private const string TXT_START = "Begin";
        private const string TXT_STOP = "End";

        #endregion

        /// <summary>
        /// Test a detecter le temps 10 ms (microsoft = 16ms !!!!!!)
        /// </summary>
        static string last_time = "";
        /// <summary>
        /// Shared by all instances and read or written only inside counterLock: last_time holds the
        /// last stamp handed out and counter the number of repeats of it. For example, three calls
        /// in one millisecond give stamp, stamp+"1" and stamp+"2".
        /// </summary>
        static int counter=0;
        static object counterLock = new object();
        /// <summary>
        /// Output format; it only takes effect through the TypeLogFile setter, which also sets the
        /// line ending and extension.
        /// </summary>
        public enum WORKFILE
        {
            TYPE_LOG = 0,
            TYPE_HTM = 1,
        }

        #region properties
        public int TableWidth
        {
            get { return m_TableWidth;}
            set { m_TableWidth = value;}
        }

        public int HeadInfoWidth 
        {
            get { return m_HeadInfoWidth;}
            set { m_HeadInfoWidth = value;}
        }

        /// <summary>
        /// Write-only. Because the extension changes together with the line ending, text and HTML
        /// traces of the same day go to different files.
        /// </summary>
        public WORKFILE TypeLogFile
        {
            set 
            {
                m_TYPEWORKFILE = value;
                // Any value other than TYPE_LOG, including an undefined enum value, is treated as
                // HTML here and in every Write* branch.
                if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                {
                    m_RF = "\r\n";
                    m_EXT_FILE = ".LOG";
                }
                else
                {
                    m_RF = "<BR>\r\n";
                    m_EXT_FILE = ".HTM";
                }
            }
        }

        /// <summary>
        /// Module name written into both the text header block and the HTML info table.
        /// </summary>
        private string FOrigineFichier;
        public string OrigineFichier
        {
            set {FOrigineFichier = value;}
        }

        /// <summary>
        /// Class name shown in the file headers and in the version lines of
        /// FormaterVersionCreateur.
        /// </summary>
        private string FCreateurFichier;
        public string CreateurFichier 
        {
            set {FCreateurFichier = value;}
        }

        private string FVersionCreateur;
        public string VersionCreateur 
        {
            set {FVersionCreateur = value;}
        }

        private string FTxtOrigineFichier;
        public string TxtOrigineFichier
        {
            set {FTxtOrigineFichier = value;}
        }

        /// <summary>
        /// Labels that FormaterVersionCreateur puts before the class name and version; Init can
        /// replace them.
        /// </summary>
        private string FTxtCreateurFichier;
        public string TxtCreateurFichier
        {
            set {FTxtCreateurFichier = value;}
        }

        private string FTxtVersionCreateur;
        public string TxtVersionCreateur
        {
            set {FTxtVersionCreateur = value;}
        }

        /// <summary>
        /// Root joined by plain concatenation to every trace and XML path, so "Logs\" gives
        /// "Logs\AppyyyyMMdd.LOG" while "Logs" gives "LogsAppyyyyMMdd.LOG".
        /// </summary>
        private string FRacineFichier;
        private string FNomFichier;
        /// <summary>
        /// When non-empty, EcrireTraceEx and HTMLEcrireTrace write to this exact path instead of
        /// the daily file. Save, EcrireVersionCreateur and EcrireEnteteTrace do not read it.
        /// </summary>
        private string FExternalFileName;
        /// <summary>
        /// Padding width for the function column; it must not be negative, because PadLeft throws
        /// on a negative width.
        /// </summary>
        private int FLargeurTraces;
        /// <summary>
        /// Placed between the root and the date in daily names, and between the XML folder and the
        /// type tag in snapshot names; EcrireTrace, EcrireVersionCreateur and EcrireEnteteTrace
        /// overwrite it with their argument.
        /// </summary>
        private string FPrefixe;

        public string Prefixe
        {
            get {return FPrefixe;}
            set {FPrefixe = value;}
        }

        public string ExternalFileName 
        {
            get {return FExternalFileName;}
            set {FExternalFileName = value;}
        }

        public int LargeurTraces
        {
            set {FLargeurTraces = value;}
        }

        public string RacineFichier 
        {
            get {return FRacineFichier;}
            set {FRacineFichier = value;}
        }

        /// <summary>
        /// Setting Path stores the root and creates it and its XML subfolder if they are missing.
        /// Exceptions from the directory calls are caught and their message is kept only in a local
        /// variable, so the setter never throws, and a bad path first shows up at the next write.
        /// </summary>
        public string Path 
        {
            get {return FRacineFichier;}
            set 
            {
                FRacineFichier = value;
                bool Existe;
                string RacineXML,prb;
                try 
				{
                    Existe = Directory.Exists(FRacineFichier);
                    if (!Existe) Directory.CreateDirectory (FRacineFichier);
                    RacineXML = FRacineFichier + ADDITIONAL_STRXML;
                    Existe = Directory.Exists(RacineXML);
                    if (!Existe) Directory.CreateDirectory (RacineXML);
                }
                catch (Exception e)
                {
                    prb = e.Message;
                }
            }
        }

        /// <summary>
        /// A read rebuilds the name from the current date. A set only stores FNomFichier, and the
        /// next read overwrites it.
        /// </summary>
        private string NomFichier
        {
            get{ return GetNomFichier();}
            set{FNomFichier = value;}
        }

        #endregion
        #region Methods
        /// <summary>
        /// Defaults are text mode, empty header values, the constant labels, root "Trace" and
        /// column width 25. The prefix stays null, which concatenates as an empty string.
        /// </summary>
        public ASTraces()
        {
            // Goes through the setter, not the field, so that m_RF and m_EXT_FILE are set
            // consistently with the type.
            TypeLogFile = WORKFILE.TYPE_LOG;
            FOrigineFichier = string.Empty;
            FCreateurFichier = string.Empty;
            FVersionCreateur = string.Empty;
            FExternalFileName = string.Empty;
            FTxtOrigineFichier = LIBORIGINEFICHIER;
            FTxtCreateurFichier = LIBCREATEURFICHIER;
            FTxtVersionCreateur = LIBVERSIONCREATEUR;
            FRacineFichier = DEFAULTTRACE;
            LargeurTraces = LGR_CODEFCT;
        }

        /// <summary>
        /// For example, root "Logs\", prefix "App" and text mode give "Logs\AppyyyyMMdd.LOG" with
        /// today's date; the result is also cached in FNomFichier.
        /// </summary>
        private string GetNomFichier()
        {
            FNomFichier = FRacineFichier + FPrefixe + GetFmtDate() + m_EXT_FILE;
            return FNomFichier;
        }

        private string GetFmtDate()
        {
            return System.DateTime.Now.ToString(FORMAT_DFILE, System.Globalization.DateTimeFormatInfo.InvariantInfo); ;
        }
        private string FormaterEnTeteLigne()
        {
            return System.DateTime.Now.ToString(FORMAT_DATE_TIME, System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The arguments are passed by ref but only read. Layout: timestamp, code padded to 10,
        /// action right-aligned, comment, each separated by a space. Example: code "ERROR" and
        /// action "Load" at width 25 give "ERROR" plus 5 spaces, a space, 21 spaces, then "Load".
        /// </summary>
        private string FormaterLigneEx(ref string CodeErreur, ref string CodeAction, ref string Commentaire)
        {
            return FormaterEnTeteLigne() + ' ' + CodeErreur.PadRight(MAXCODEERREUR) + ' ' + 
                FormatColFct(CodeAction) + ' ' + Commentaire + m_RF;
        }

        /// <summary>
        /// Produces two lines. The first has the timestamp, a blank code column, the version label
        /// and value. The second starts with a single space instead of the timestamp and code
        /// columns, then the class label and name.
        /// </summary>
        public string FormaterVersionCreateur()
        {
            return FormaterEnTeteLigne() + ' ' + new string(' ',MAXCODEERREUR) + ' ' + 
                FormatColFct(FTxtVersionCreateur + ':') + ' ' + FVersionCreateur + m_RF +
                ' ' + FormatColFct(FTxtCreateurFichier + ':') + ' ' + FCreateurFichier + m_RF;
        }

        /// <summary>
        /// Header block for a new text file: one line with module &lt;&gt;, class {} and version
        /// [], then a line with only blank columns. FEntete is the timestamp and blank-code prefix
        /// that both lines share.
        /// </summary>
        private string FormaterEnteteFichierEx()
        {
            string FEntete = "";
            FEntete = FormaterEnTeteLigne() + ' ' + new string(' ',MAXCODEERREUR);
            return FEntete + " " + FormatColFct("TRACK CREATION INF. :") + " <" + FOrigineFichier + "> {" + FCreateurFichier + "} [" 
                + FVersionCreateur + "]" + m_RF + FEntete + " " + FormatColFct("") + " " + m_RF;
        }

        /// <summary>
        /// Sets the prefix, then appends to the daily file either the version/class lines, if the
        /// file exists, or the full header block, if it is new.
        /// </summary>
        public void EcrireVersionCreateur(string PrefixeTrace)
        {
            string Entete;
            string FichierTrace;
            int OpenMode;
            Prefixe = PrefixeTrace;
            FichierTrace = NomFichier;
            if (File.Exists(FichierTrace))
            {
                Entete = FormaterVersionCreateur();
                OpenMode = -1;
            }
            else
            {
                Entete = FormaterEnteteFichierEx();
                OpenMode = -1;
            }
            AppendLineToFile (ref FichierTrace, OpenMode, ref Entete);
        }

        /// <summary>
        /// Text-mode writer behind every public Write* method. OpenOrCreate with
        /// FileShare.ReadWrite lets other handles keep the file open while this one seeks to the
        /// end and appends.
        /// </summary>
        private void EcrireTraceEx(string PrefixeTrace, string CodeErreur, string CodeAction, string Commentaire)
        {
            string FichierTrace;
            if (FExternalFileName.Length == 0) FichierTrace = GetNomFichier();else FichierTrace = FExternalFileName; 
            FileStream F=null;
            try 
            {
				F=new FileStream(FichierTrace,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.ReadWrite);
                F.Seek(0, SeekOrigin.End);
				UTF8Encoding encoding=new UTF8Encoding();				
                string Line="";
                // A header block is written only when the file is empty, so a deleted or new file
                // gets one before its first line.
                if (F.Length == 0) 
                {
                    Line = FormaterEnteteFichierEx();
                    F.Write(encoding.GetBytes(Line),0,encoding.GetByteCount(Line));
                }
                // '\r' and '\n' are split as separate characters, so "a\r\nb" yields "a", "" and
                // "b": three lines, one of them empty. A null comment throws here.
                string[] words = Commentaire.Split("\r\n".ToCharArray());
                for(int i=0;i<words.Length;i++)
                {
                    Commentaire=words[i];
                    Line = FormaterLigneEx(ref CodeErreur, ref CodeAction, ref Commentaire);
                    F.Write(encoding.GetBytes(Line),0,encoding.GetByteCount(Line));
                    // Only the first line carries the code and action. The following lines get
                    // blank padded columns, so the comment text stays aligned under the first.
                    if (i==0)
                    {
                        CodeErreur = string.Empty;
                        CodeAction = string.Empty;
                    }
                }
                // If a write throws before this point, the exception reaches the caller; the
                // finally block only clears the local reference.
                F.Close();                    
            }
            finally
            {
                F=null;
            }
        }

        /// <summary>
        /// Line format used by Save: timestamp, actor right-aligned, then the action. It has no
        /// code column, so it is 11 characters narrower before the text than EcrireTraceEx lines.
        /// </summary>
        public string FormaterLigne(string Acteur, string Action)
        {
            return FormaterEnTeteLigne() + " " + FormatColFct(Acteur) + " " + Action + m_RF;
        }

        /// <summary>
        /// Four label and value lines; the date line uses "dd/MM/yy", whose '/' follows the current
        /// culture's date separator. It ends without a line ending, so callers append m_RF.
        /// </summary>
        public string FormaterEnteteFichier()
        {
            return LIBORIGINEFICHIER + ": " + FOrigineFichier + m_RF +
             LIBCREATEURFICHIER + ": " + FCreateurFichier + m_RF +
             LIBVERSIONCREATEUR + ": " + FVersionCreateur + m_RF +
             LIBDATETRACE + ": " + System.DateTime.Now.ToString("dd/MM/yy") + " " + System.DateTime.Now.ToString(FORMAT_HEURE);
        }


		/// <summary>
		/// Appends the header block to the daily file whether or not the file already has content.
		/// </summary>
		public void EcrireEnteteTrace(string PrefixeTrace)
		{
			int OpenMode = 0;
			Prefixe = PrefixeTrace;
			string Entete = FormaterEnteteFichier() + m_RF;
			string FichierTrace = NomFichier;
            AppendLineToFile (ref FichierTrace, OpenMode, ref Entete);
		}

        /// <summary>
        /// Prepends the header block when today's file does not exist yet. It returns true whenever
        /// it returns; I/O errors propagate from AppendLineToFile.
        /// </summary>
        public bool Save(string Acteur, string Action)
        {
            #region code
            int OpenMode;
            string Ligne = FormaterLigne(Acteur, Action);
            string FichierTrace = NomFichier;
            if (File.Exists(FichierTrace))
            {
                OpenMode = 0;
            }
            else
            {
                Ligne = FormaterEnteteFichier() + m_RF + Ligne;
                OpenMode = 0;
            }
            AppendLineToFile (ref FichierTrace, OpenMode, ref Ligne);
            return true;
            #endregion
        }

        private string FormatColFct(string S)
        {
            return S.PadLeft(FLargeurTraces, ' ');
        }

        /// <summary>
        /// Stores the prefix on the instance, so later Write* calls also use it.
        /// </summary>
        public void EcrireTrace(string PrefixeTrace, string Acteur, string Action)
        {
            Prefixe = PrefixeTrace;
            Save(Acteur, Action);
        }
        /// <summary>
        /// Only WriteTag and the two Write overloads lock the instance; the nested lock taken
        /// through Write is reentrant on the same thread. In text mode the path is appended after "
        /// ParamFile "; in HTML mode it becomes a link.
        /// </summary>
        public void WriteTag(string p_sMethod, string p_sMsg, string p_sPath)
        {
            lock (this)
            {
                if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                {
                    string txt = p_sMsg + " ParamFile " + p_sPath;
                    Write(p_sMethod, txt);
                }
                else
                {
                    HTML_WriteTag(p_sMethod, p_sMsg, p_sPath);
                }
            }
        }

        public void Write(string p_sMethod, string p_sMsg)
        {
            lock (this)
            {
                if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                    EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, p_sMsg); 
                else
                    HTML_Write(p_sMethod, p_sMsg);
            }
        }

        /// <summary>
        /// The color only affects HTML rows; text lines are the same as Write's.
        /// </summary>
        public void Write(string p_sMethod, string p_sMsg, Color _bgColor)
        {
            lock (this)
            {
                if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                    EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, p_sMsg); 
                else
                    HTML_Write(p_sMethod, p_sMsg, _bgColor);
            }
        }

        /// <summary>
        /// In HTML the row gets the highlight background; text lines are the same as Write's.
        /// </summary>
        public void WriteHIGHLIGHT(string p_sMethod, string p_sMsg)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, p_sMsg); 
            else
                HTML_WriteHIGHLIGHT(p_sMethod, p_sMsg);
        }

        /// <summary>
        /// In text mode a warning has a blank code column, unlike WriteError.
        /// </summary>
        public void WriteWarning(string p_sMethod, string p_sMsg)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, p_sMsg); 
            else
                HTML_WriteWarning(p_sMethod, p_sMsg, false);
        }

        public void WriteError(string p_sMethod, string p_sMsg)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, TXT_ERROR, p_sMethod, p_sMsg);
            else
                HTML_WriteError(p_sMethod, p_sMsg, false);
        }

        /// <summary>
        /// Only the Message is logged, without the stack trace or inner exceptions; a null
        /// exception throws here.
        /// </summary>
        public void WriteException(string p_sMethod, Exception p_Ex)
        {
			string p_sMsg = p_Ex.Message;
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, TXT_EXCEPTION, p_sMethod, p_sMsg); 
            else
                HTML_WriteError(p_sMethod, p_sMsg, true);
        }

        public void WriteException(string p_sMethod, string p_Ex)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, TXT_EXCEPTION, p_sMethod, p_Ex); 
            else
                HTML_WriteError(p_sMethod, p_Ex, true);
        }

        /// <summary>
        /// HTML shows "Begin"/"End" in bold in the comment cell; text mode writes them as a plain
        /// comment.
        /// </summary>
        public void WriteStart(string p_sMethod)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, TXT_START);
            else
                HTML_WriteBegEnd(p_sMethod, true);
        }

        public void WriteStop(string p_sMethod)
        {
            if (m_TYPEWORKFILE == WORKFILE.TYPE_LOG) 
                EcrireTraceEx(FPrefixe, string.Empty, p_sMethod, TXT_STOP);
            else
                HTML_WriteBegEnd(p_sMethod, false);
        }


        /// <summary>
        /// Appends the UTF-8 bytes at the current end of the file; GetBytes emits no byte-order
        /// mark. Exceptions from opening or writing propagate to the caller.
        /// </summary>
        private void AppendLineToFile (ref string p_FileName , int p_OpenMode , ref string p_String)
        {
            FileStream F=new FileStream(p_FileName,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.ReadWrite);
            F.Seek(0, SeekOrigin.End);
			UTF8Encoding encoding=new UTF8Encoding();                
            F.Write(encoding.GetBytes(p_String),0,encoding.GetByteCount(p_String));
            F.Close();
        }


        /// <summary>
        /// Sets the labels, module name, root and column width in one call. Unlike the Path setter,
        /// it creates no directories, and it leaves the class and version values as they were.
        /// </summary>
        public void Init(string p_sFTxtOrigineFichier, string p_sFTxtCreateurFichier,  string p_sFTxtVersionCreateur,
            string p_sFOrigineFichier, string p_sFRacineFichier, int p_sFLargeurTraces)
        {
            FTxtOrigineFichier = p_sFTxtOrigineFichier;
            FTxtCreateurFichier = p_sFTxtCreateurFichier;
            FTxtVersionCreateur = p_sFTxtVersionCreateur;
            FOrigineFichier = p_sFOrigineFichier;
            FRacineFichier = p_sFRacineFichier;
            FLargeurTraces = p_sFLargeurTraces;
        }

        /// <summary>
        /// Returns the path relative to the root ("XML\" + prefix + type + stamp + ".xml"), or null
        /// on any failure; callers join it with RacineFichier themselves.
        /// </summary>
        public string SerializeObjectXML(object objToWrite, string TypeInOut)
        {
            string dateFile="";

            string uriFile = String.Empty;
            Stream writer = null;
            try
            {
                // A null object throws here, and the catch turns that into a null result.
                XmlSerializer xmlSerializer = new XmlSerializer(objToWrite.GetType ());
                // The lock makes the compare-and-update of the shared stamp and counter atomic
                // across threads and instances.
                lock (counterLock)
                {
                    dateFile = System.DateTime.Now.ToString(NAME_STRXML);
                    if (dateFile == last_time)
                    {
                        counter++;
                        dateFile += System.Convert.ToString(counter);
                    }
                    else
                    {
                        last_time = dateFile;
                        counter = 0;
                    }
                }

                // For example, prefix "App" and type "In" give "XML\AppIn" followed by the stamp
                // and ".xml"; FileMode.Create overwrites a file of the same name.
                uriFile = ADDITIONAL_STRXML + FPrefixe + TypeInOut + dateFile + EXTENSION_XML;
                writer = new FileStream (FRacineFichier + uriFile, FileMode.Create);
                if (writer != null)
                {
                    XmlTextWriterNoNamespace xmlWriter = new XmlTextWriterNoNamespace(writer, new UTF8Encoding());
                    xmlSerializer.Serialize (xmlWriter, objToWrite, null);
                    xmlWriter.Close();
                }
                else uriFile = null;
            }
            catch
            {
                // If serialization fails after the file was created, the stream is closed and null
                // is returned, but the partly written file stays on disk.
                uriFile = null;
                if (writer != null) writer.Close();
            }
            return uriFile;
        }

        /// <summary>
        /// Surcharge de la methode avec en paramètre un espace de nom pour 
        /// permettre la serialisation de type de même nom mais dans un espace différent
        /// </summary>
        /// <param name="objToWrite"></param>
        /// <param name="TypeInOut"></param>
        /// <param name="serializingNamespace"></param>
        /// <returns></returns>
        public string SerializeObjectXML(object objToWrite, string TypeInOut, string serializingNamespace)
        {
            string uriFile = null;
            Stream writer = null;
            try
            {
                // The default namespace passed to the serializer lets types with the same name
                // from different namespaces be serialized; the plain XmlTextWriter writes whatever
                // namespace declarations the serializer emits.
                XmlSerializer xmlSerializer = new XmlSerializer(objToWrite.GetType(), serializingNamespace);
                string dateFile;
                lock (counterLock)
                {
                    dateFile= System.DateTime.Now.ToString(NAME_STRXML);
                    if (dateFile == last_time)
                    {
                        counter++;
                        dateFile += System.Convert.ToString(counter);
                    }
                    else
                    {
                        last_time = dateFile;
                        counter = 0;
                    }
                }
                uriFile = ADDITIONAL_STRXML + FPrefixe + TypeInOut + dateFile + EXTENSION_XML;
                writer = new FileStream(FRacineFichier + uriFile, FileMode.Create);
                if (writer != null)
                {
                    XmlTextWriter xmlWriter = new XmlTextWriter(writer, new UTF8Encoding());
                    xmlSerializer.Serialize(xmlWriter, objToWrite);
                    xmlWriter.Close();
                   
                }
                else uriFile = null;
            }
            catch
            {
                uriFile = null;
                if (writer != null) writer.Close();
            }
            return uriFile;
        }

        /// <summary>
        /// Fonction de serialisation d'un vecteur d'octets
        /// Un fichier XML est crée sur disque mais pas bien formé car il s'agit d'un tableau d'octets
        /// </summary>
        /// <param name="objToWrite"></param>
        /// <param name="TypeInOut"></param>
        /// <returns></returns>
        public string SerializeObjectXML(byte[] objToWrite, string TypeInOut)
        {
            string uriFile = null;
            try
            {
                string dateFile;
                lock (counterLock)
                {
                    dateFile = System.DateTime.Now.ToString(NAME_STRXML);
                    if (dateFile == last_time)
                    {
                        counter++;
                        dateFile += System.Convert.ToString(counter);
                    }
                    else
                    {
                        last_time = dateFile;
                        counter = 0;
                    }
                }
                // Same naming scheme and counter as the object overloads, so byte and object
                // snapshots share one sequence.
                uriFile = ADDITIONAL_STRXML + FPrefixe + TypeInOut + dateFile + EXTENSION_XML;
                Stream writer = new FileStream(FRacineFichier + uriFile, FileMode.Create);
                if (writer != null)
                {
                    // The bytes are written exactly as given. A null array throws here and returns
                    // null after the file has already been created.
                    writer.Write (objToWrite, 0, objToWrite.Length );
                    writer.Close();
                   
                }
                else uriFile = null;
            }
            catch
            {
                uriFile = null;
            }
            return uriFile;
        }
        #region methods HTML
        /// <summary>
        /// write a row containing a tag (with link to a file)
        /// </summary>
        /// <param name="p_sMethod"></param>
        /// <param name="p_sMsg"></param>
        private void HTML_WriteTag(string p_sMethod, string p_sMsg, string p_sPath)
        {
            // Captured once, so the date and time cells of the row show the same instant.
            DateTime DateIns = DateTime.Now;

            // add columns
            string Entete="<TR>"
                + HTMLAddDateTD(ref DateIns) 
                + HTMLAddTimeTD(ref DateIns)
                + HTMLAddErrorTD(2)
                + HTMLAddMethodTD(ref p_sMethod)
                + HTMLAddTagTD(ref p_sPath, ref p_sMsg)
                + "</TR>" + System.Environment.NewLine;

            // write in file
            HTMLEcrireTrace(ref Entete);
        }

        /// <summary>
        /// write an error or exception row (html file)
        /// </summary>
        /// <param name="p_sMethod"></param>
        /// <param name="p_sMsg"></param>
        private void HTML_WriteError(string p_sMethod, string p_sMsg, bool type)
        {
            DateTime DateIns = DateTime.Now;
            string Entete;
            // true selects the exception background and EXCEPT label (code 0); false selects the
            // error background and ERROR label (code 1).
            if (type == true) Entete = "<TR bgcolor=\"" + DEFAULT_COLOR_BCKEXC + "\">" + System.Environment.NewLine + HTMLAddDateTD(ref DateIns) + HTMLAddTimeTD(ref DateIns)+ HTMLAddErrorTD(0);
            else Entete = "<TR bgcolor=\"" + DEFAULT_COLOR_BCKERR + "\">" + System.Environment.NewLine + HTMLAddDateTD(ref DateIns) + HTMLAddTimeTD(ref DateIns)+ HTMLAddErrorTD(1);
            Entete += HTMLAddMethodTD(ref p_sMethod) + HTMLAddCommentTD(ref p_sMsg, false) + "</TR>" +System.Environment.NewLine;
			HTMLEcrireTrace(ref Entete);

        }
        private void HTML_WriteWarning(string p_sMethod, string p_sMsg, bool type)
        {
            DateTime DateIns = DateTime.Now;
            // Warning rows use the warning background and "-" in the code column.
            string Entete="<TR bgcolor=\"" + DEFAULT_COLOR_BCKWRN + "\">" + System.Environment.NewLine + HTMLAddDateTD(ref DateIns) + HTMLAddTimeTD(ref DateIns)+ HTMLAddErrorTD(2);
            Entete += HTMLAddMethodTD(ref p_sMethod) + HTMLAddCommentTD(ref p_sMsg, false) + "</TR>" +System.Environment.NewLine;
            HTMLEcrireTrace(ref Entete);
        }
        private void HTML_Write(string p_sMethod, string p_sMsg)
        {
            // get local time
            DateTime DateIns = DateTime.Now;

            // add columns
            string Entete="<TR>"
                + HTMLAddDateTD(ref DateIns) 
                + HTMLAddTimeTD(ref DateIns)
                + HTMLAddErrorTD(2)
                + HTMLAddMethodTD(ref p_sMethod)
                + HTMLAddCommentTD(ref p_sMsg, false)
                + "</TR>" + System.Environment.NewLine;

            // write in file
            HTMLEcrireTrace(ref Entete);
        }

        /// <summary>
        /// Produces lowercase "#rrggbb" and ignores alpha; for example R=255, G=10, B=0 gives
        /// "#ff0a00".
        /// </summary>
        public string ColorToHexString(System.Drawing.Color _Color)
        {
            string strHexValue = "#";

            strHexValue += _Color.R.ToString("x").PadLeft(2, '0') + _Color.G.ToString("x").PadLeft(2, '0') + _Color.B.ToString("x").PadLeft(2, '0'); 
            return strHexValue;
        }

        private void HTML_Write(string p_sMethod, string p_sMsg, Color _bgColor)
        {
            string bgColor = ColorToHexString(_bgColor);
            if (bgColor == null) return;

            // get local time
            DateTime DateIns = DateTime.Now;

            // add columns
            string Entete="<TR bgcolor=\"" + bgColor + "\">"
                + HTMLAddDateTD(ref DateIns) 
                + HTMLAddTimeTD(ref DateIns)
                + HTMLAddErrorTD(2)
                + HTMLAddMethodTD(ref p_sMethod)
                + HTMLAddCommentTD(ref p_sMsg, false)
                + "</TR>" + System.Environment.NewLine;

            // write in file
            HTMLEcrireTrace(ref Entete);
        }
        private void HTML_WriteHIGHLIGHT(string p_sMethod, string p_sMsg)
        {
            // get local time
            DateTime DateIns = DateTime.Now;

            // add columns
            string Entete="<TR bgcolor=\"" + DEFAULT_COLOR_BCKBLEU+ "\">"
                + HTMLAddDateTD(ref DateIns) 
                + HTMLAddTimeTD(ref DateIns)
                + HTMLAddErrorTD(2)
                + HTMLAddMethodTD(ref p_sMethod)
                + HTMLAddCommentTD(ref p_sMsg, false)
                + "</TR>" + System.Environment.NewLine;

            // write in file
            HTMLEcrireTrace(ref Entete);
        }

        /// <summary>
        /// write a begin or end row (html file)
        /// </summary>
        /// <param name="p_sMethod"></param>
        private void HTML_WriteBegEnd(string p_sMethod, bool type)
        {
            string p_sMsg;
            // true writes Begin and false writes End, passed bold to the comment cell.
            if (type == true) p_sMsg = TXT_START;
            else p_sMsg = TXT_STOP;

            DateTime DateIns = DateTime.Now;
            string Entete="<TR>"
                + HTMLAddDateTD(ref DateIns) 
                + HTMLAddTimeTD(ref DateIns)
                + HTMLAddErrorTD(2)
                + HTMLAddMethodTD(ref p_sMethod)
                + HTMLAddCommentTD(ref p_sMsg, true)
                + "</TR>" + System.Environment.NewLine;
            HTMLEcrireTrace(ref Entete);
        }



        private string HTMLAddDateTD(ref DateTime DateIns)
        {
            // Fixed-width cells formatted with invariant culture, so the date and time text does
            // not depend on the machine's locale.
            return "<TD width=\"80\">" + DateIns.ToString (FORMAT_DATE, System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</TD>" + System.Environment.NewLine;
        }

        private string HTMLAddTimeTD(ref DateTime DateIns)
        {
            return "<TD width=\"80\">" + DateIns.ToString (FORMAT_HEURE, System.Globalization.DateTimeFormatInfo.InvariantInfo) + "</TD>" + System.Environment.NewLine;
        }

        /// <summary>
        /// add a column to the row to contain methods
        /// </summary>
        /// <param name="p_Mtd"></param>
        /// <returns></returns>
        private string HTMLAddMethodTD(ref string p_Mtd)
        {
            // A null or empty name gives a non-breaking-space cell so the row keeps its column
            // count. Any other text is inserted as is, so markup in it is rendered.
            if ((p_Mtd == null) || (p_Mtd.Length==0))
                return "<TD align=right>&nbsp</TD>" + System.Environment.NewLine; 
            else
                return "<TD align=right>" + p_Mtd + "</TD>" + System.Environment.NewLine;
        }
        /// <summary>
        /// add a column to the row to contain comments
        /// </summary>
        /// <param name="p_Comm"></param>
        /// <returns></returns>
        private string HTMLAddCommentTD(ref string p_Comm, bool IsBold)
        {
            string S ;
            // Same empty-cell rule as the method cell; only WriteStart and WriteStop ask for bold.
            if ((p_Comm == null) || (p_Comm.Length==0))
                return "<TD align=left>&nbsp</TD>" + System.Environment.NewLine; 
            else 
            {
                S = "<TD align=left>" ;
                if (IsBold == true) 
                    S = S + "<B>" + p_Comm + "</B>" ;
                else 
                    S = S + p_Comm ;
                return S + "</TD>" + System.Environment.NewLine ;
            }
        }


        /// <summary>
        /// add a column to the row to contain Created Tag
        /// </summary>
        /// <param name="p_Path"></param>
        /// <param name="p_Text"></param>
        /// <returns></returns>
        private string HTMLAddTagTD(ref string p_Path, ref string p_Text)
        {
            string S ;
            // An empty text shows "-". With a path, the bold text is wrapped in a link to it;
            // otherwise it is plain bold.
            if ((p_Text == null) || (p_Text.Length==0))
                S = "-" ; 
            else 
                S = p_Text ;
 
            if (((p_Path == null) || (p_Path.Length==0)) == true)
                return "<TD><b>" + S + "</b></TD>" + System.Environment.NewLine ; 
            else 
                return "<TD>"+"<a href=\"" + p_Path + "\"><b>" + S + "</b></a>"+"</TD>"+System.Environment.NewLine ;     
        }

        /// <summary>
        /// add a column to the row to indicates that this is an error
        /// </summary>
        /// <returns></returns>
        private string HTMLAddErrorTD(int TypeExc)
        {
            string S = "";

            // 0 gives EXCEPT and 1 gives ERROR in the error font color; any other value, such as
            // the 2 used for ordinary rows, gives a "-" cell.
            switch ( TypeExc)
            {
                case 0 : 
                    S = "<TD width=\"60\" align=center>" + "<font color=\"" + DEFAULT_COLORTEXTERR + "\"><B>EXCEPT</B></font></TD>" + System.Environment.NewLine ;
                    break ;
                case 1 :
                    S = "<TD width=\"60\" align=center>" + "<font color=\"" + DEFAULT_COLORTEXTERR + "\"><B>ERROR</B></font></TD>" + System.Environment.NewLine ;
                    break ;
                default:
                    S = "<TD width=\"60\" align=center>-</TD>" + System.Environment.NewLine ;
                    break ;
            }
            return S ;
        }


        /// <summary>
        /// Enter the definition of the top of the file
        /// </summary>
        /// <returns></returns>
        private string HTMLFormaterEnteteFichier()
        {
            // Written once into an empty HTML file: an XML declaration, a head with cell styling,
            // and an info table whose labels are fixed text rather than the FTxt* fields.
            return 
                "<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + System.Environment.NewLine +
                "<head><style><!--td { font-family: tahoma, verdana, arial; font-size: 8pt; }--></style></head>" + System.Environment.NewLine +
                "<TABLE cellSpacing=\"1\" cellPadding=\"1\" width=\"" + System.Convert.ToString(m_HeadInfoWidth) +
                "\" border=\"0\" ID=\"Table0\">" +
                "<TR><TD><B>Binary Module Name:</B></TD><TD>" + FOrigineFichier  + " [v" + FVersionCreateur +"]</TD></TR>" + System.Environment.NewLine +
                "<TR><TD><B>Class:</B></TD><TD>"  + FCreateurFichier +"</TD></TR>" + System.Environment.NewLine +
                "</TABLE><BR>";
        }

        /// <summary>
        /// start a table and setting definitions of columns
        /// </summary>
        /// <returns></returns>
        private string HTMLGetStartTable()
        {
            // Opens the bordered table that every later row is appended into.
            return "<TABLE cellSpacing=\"1\" cellPadding=\"1\" width=\"" + System.Convert.ToString(m_TableWidth) + "\" border=\"1\">";
        }

        #endregion

        /// <summary>
        /// Write a line into the .htm file
        /// </summary>
        /// <param name="Line"></param>
        private void HTMLEcrireTrace(ref string Line)
        {
            string FichierTrace;
            // Same file choice as EcrireTraceEx: the external path when set, otherwise the daily
            // name with the current extension.
            if (FExternalFileName.Length == 0) FichierTrace = GetNomFichier();else FichierTrace = FExternalFileName; 
            FileStream F=null;
            try 
            {
                // Any exception from opening or writing is caught here, so HTML writes never throw
                // to the caller, unlike text-mode writes.
                try
                {
                    F=new FileStream(FichierTrace,FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.ReadWrite);
                    F.Seek(0, SeekOrigin.End);
                    UTF8Encoding encoding=new UTF8Encoding();
                    // The header and table opening are written only into an empty file, so a file
                    // started in text mode at the same path gets no HTML header.
                    if (F.Length == 0) 
                    {
                        string Entete;
                        Entete = HTMLFormaterEnteteFichier();
                        F.Write(encoding.GetBytes(Entete),0,encoding.GetByteCount(Entete));
                        Entete = HTMLGetStartTable();
                        F.Write(encoding.GetBytes(Entete),0,encoding.GetByteCount(Entete));
                    }
                    F.Write(encoding.GetBytes(Line),0,encoding.GetByteCount(Line));
                    F.Close();
                }
                catch { }
            }
            finally
            {
                F=null;
            }
        }

        #endregion
    }
}
