using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Text;
using System.Drawing.Design;

namespace Fendevan.Common 
{
    /// <summary>
    /// Only static helpers; never instantiated.
    /// </summary>
    public abstract class SerializableObject
    {
        /// <summary>
        /// Serialize a class in a XML file.
        /// </summary>
        /// <param name="objToWrite">Object to serialize.</param>
        /// <param name="filename">File.</param>
        /// <param name="overwrite">True if we overwrite the file if it already exists.</param>
        /// <param name="errHold">If set, holds any error occur.</param>
        /// <returns>
        ///  <br>True if serialization succeed.</br>
        ///  <br>False if serialization cannot be do because the file already exists and Overwrite = false.</br>
        ///  <br>If an exception occurs, we return false and we fill the ErrorHolder</br>
        /// </returns>

        public static bool SerializeObjectXML(object objToWrite, string filename, bool overwrite, ref ErrorHolder errHold)
        {
            try
            {
                // An existing file is not touched. The error is marked LEVELNONE, unlike failures
                // in the other paths.
                if (!overwrite && File.Exists(filename)) 
                {
                    if (errHold != null)
                    {

                        errHold.FillWithError("File already exist!");
                        errHold.ErrorLevel = ERRORLEVELS.LEVELNONE;
                    }
                    return false;
                }
                // Any existing file is kept as a .bak by the overload below.
                return SerializeObjectXML(objToWrite, filename, ref errHold);
            }
            catch (Exception ex )
            {
                if (errHold != null) errHold.FillWithException(ex);
                return false;
            }
        }
        
        /// <summary>
        /// Serialize a class in a XML file.
        /// </summary>
        /// <param name="objToWrite">Object to serialize.</param>
        /// <param name="filename">File.</param>
        /// <param name="errHold">If set, holds any error occur.</param>
        /// <returns>
        ///  <br>True if serialization succeed.</br>
        ///  <br>False if serialization cannot be do because the file already exists and Overwrite = false.</br>
        ///  <br>If an exception occurs, we return false and we fill the ErrorHolder</br>
        /// </returns>
        public static bool SerializeObjectXML(object objToWrite, string filename, ref ErrorHolder errHold) 
        {
            XmlSerializer serializer = null;

            string szFinalFileName = null;
            string szBakFileName = null;

            Stream stream = null;
            
            XmlTextWriterNoNamespace writer = null;

            try
            {
                // Built for the runtime type, so a derived object is written with its own members.
                // A null objToWrite throws here and returns false.
                serializer = new XmlSerializer ( objToWrite.GetType());
                szFinalFileName = filename;

                if (File.Exists(szFinalFileName))
                {
                    
                    // "a.xml" becomes "a.bak", so files differing only in extension share one
                    // backup.
                    szBakFileName = Path.ChangeExtension(szFinalFileName, ".bak");
                    
                    try
                    {
                        // File.Delete does not throw for a missing file. It fails only when the
                        // old backup cannot be removed, and then nothing is written.
                        File.Delete(szBakFileName);
                    }
                    catch (Exception exdel)
                    {
                        if (errHold != null) errHold.FillWithError("Cannot delete the file '" + filename + "'. Message : " + exdel.Message);
                        return false;
                    }
                    //-----
                    try
                    {
                        // The previous content stays in the .bak file if the write below fails.
                        File.Move(szFinalFileName, szBakFileName);
                    }
                    catch (Exception exmove)
                    {
                        if (errHold != null) errHold.FillWithError("Error trying to rename the file '" + szFinalFileName + "' to BAK. Message : " + exmove.Message);
                        return false;
                    }
                }

                stream = new FileStream(szFinalFileName, FileMode.Create );

                if (stream != null)
                {

                    // UTF8Encoding() writes no byte order mark.
                    writer = new XmlTextWriterNoNamespace ( stream, new System.Text.UTF8Encoding());
                    // Null namespaces would normally add xsi and xsd declarations;
                    // XmlTextWriterNoNamespace drops them.
                    serializer.Serialize(writer, objToWrite, null);

                    writer.Close();
                    stream.Close();

                    stream = null;
                    writer = null;
                }
                else
                    return false;

            }
            catch (Exception ex)
            {
                // Closing here releases the file handle; the partial file is left in place and the
                // .bak keeps the old content.
                if (writer != null) writer.Close();
                if (stream != null) stream.Close();

                if (errHold != null) errHold.FillWithException(ex);
                return false;
            }

            return true;
        }

        public static byte[] SerializeObjectXML(object objToWrite, ref ErrorHolder errHold)
        {
            // No line breaks are inserted.
            return SerializeObjectXML(objToWrite, false, ref errHold);
        }

        public static byte[] SerializeObjectXML(object objToWrite, bool InsertBrBn, ref ErrorHolder errHold) 
        {
            XmlSerializer serializer = null;
            MemoryStream ms = null;

            XmlTextWriterNoNamespace writer = null;

            try
            {
                serializer = new XmlSerializer ( objToWrite.GetType());
                ms = new MemoryStream();

                if (ms != null)
                {
                    writer = new XmlTextWriterNoNamespace ( ms, new System.Text.UTF8Encoding(), InsertBrBn );
                    serializer.Serialize(writer, objToWrite, null);

                    // GetBuffer is usually longer than the data, so exactly Length bytes are
                    // copied.
                    byte[] byRes = new byte[ms.Length];
                    Array.Copy(ms.GetBuffer(), byRes,ms.Length);

                    writer.Close();
                    ms.Close();

                    writer = null;
                    ms = null;

                    return byRes;

                }
                else return new byte[0];
            }
            catch (Exception ex)
            {
                if (writer != null) writer.Close();
                if (ms != null) ms.Close();

                if (errHold != null) errHold.FillWithException(ex);
                // Failure gives an empty array, never null.
                return new byte[0];
            }

        }



        /// <summary>
        /// Load XML data in an object
        /// </summary>
        /// <param name="objType">Object type</param>
        /// <param name="filename">File where to load the object</param>
        /// <param name="errHold">If set, holds any error occur. Validation error are put in ERROREVEL_DATA errors group, to do validation the XML has a reference to a XSD file</param>
        /// <returns>
        ///  <br>Object if we were successful to deserialized.</br>
        ///  <br>If an exception occurs, we return null and we fill the ErrorHolder</br>
        /// </returns>
        public static object LoadObjectXML(Type objType, string filename, ref ErrorHolder errHold) 
        {
            XmlSerializer serializer = null;
            System.IO.Stream fs = null;
            object o = null;

            try
            {
                serializer = new XmlSerializer ( objType);

                // A missing file gives an error and null, without throwing.
                if ( ! System.IO.File.Exists(filename) )
                {
                    if (errHold != null)
                        errHold.FillWithError("File '" + filename + "' cannot be found.");
                    return null;
                }

                fs = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                if (fs != null)
                {
                    XmlTextReader Reader = new XmlTextReader( fs );
                    // Without a resolver, external DTDs and entities are not fetched.
                    Reader.XmlResolver = null;
                    o = serializer.Deserialize(Reader);
                    Reader.Close();
                    fs.Close();
                }
            }
            catch( Exception ex)
            {
                if (fs != null) fs.Close();
                // Only the message and file name are recorded, and null is returned.
                if (errHold != null) errHold.FillWithError(ex.Message + " / File:" + filename);
            }

            return o;
        }

        /// <summary>
        /// Load XML data in an object
        /// </summary>
        /// <param name="objType">Object type</param>
        /// <param name="filename">File where to load the object</param>
        /// <param name="XSDfile">File where validation schema can be freed</param>
        /// <param name="errHold">If set, holds any error occur. Validation error are put in ERROREVEL_DATA errors group, to do validation the XML has a reference to a XSD file</param>
        /// <returns>
        ///  <br>Object if we were successful to deserialized and validation is ok.</br>
        ///  <br>If an exception occurs, we return null and we fill the ErrorHolder</br>
        /// </returns>
        public static object LoadObjectXML(Type objType, string filename, string XSDfile, ref ErrorHolder errHold) 
        { 
            object o = null;
            try
            {
                XmlSerializer serializer = null;
                System.IO.Stream fs = null;

                try
                {
                    serializer = new XmlSerializer ( objType);

                    if ( ! System.IO.File.Exists(filename) )
                    {
                        if (errHold != null)
                            errHold.FillWithError("File '" + filename + "' cannot be found.");
                        return null;
                    }

                    fs = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);


                    if (fs != null)
                    {

                        // ValidationHandler writes into this static holder. Without errHold a
                        // temporary holder collects the errors, so the check below still works.
                        myError = (errHold != null) ? errHold : new ErrorHolder();

                        XmlTextReader textReader = new XmlTextReader(fs);
                        XmlValidatingReader Reader = new XmlValidatingReader(textReader);
                        // Added for the empty namespace, which matches files written without
                        // namespace declarations.
                        Reader.Schemas.Add("", XSDfile);
                        Reader.ValidationType = ValidationType.Schema;
                        Reader.XmlResolver = null;

                        Reader.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);

                        // This pass only validates; nothing is kept from it.
                        while (Reader.Read()) { }

                        // Any validation error skips deserialization and returns null. An error
                        // already held in errHold before the call also counts.
                        if (myError.Error == false)
                        {
                            // The same stream is rewound and parsed a second time, now for the
                            // serializer.
                            fs.Seek(0, SeekOrigin.Begin);
                            XmlTextReader dataReader = new XmlTextReader(fs);
                            dataReader.XmlResolver = null;
                            o = serializer.Deserialize(dataReader);
                        }

                        textReader.Close();
                        fs.Close();
                    }
                }
                catch( Exception ex)
                {
                    if (fs != null) fs.Close();
                    if (errHold != null) errHold.FillWithError(ex.Message + " / File:" + filename);
                }
            }
            finally
            {
                // Cleared so that validation events outside a load record nothing.
                myError = null;
            }

            return o;
        }


        public static object LoadObjectXML(Type objType, byte[] Raw_data, string XSDfile, ref ErrorHolder errHold)
        {
            // Raw_data must not be null: its Length is read outside any try.
            return LoadObjectXML(objType, Raw_data, Raw_data.Length, XSDfile, ref errHold);
        }

        public static object LoadObjectXML(Type objType, byte[] raw_data, int szRaw_data, string XSDfile, ref ErrorHolder errHold)
        {
            object o = null;
            try
            {
                XmlSerializer serializer = null;
                System.IO.Stream ms = null;

                serializer = new XmlSerializer(objType);
                // Only the first szRaw_data bytes are read. A size beyond the array throws and is
                // caught below.
                ms = new MemoryStream(raw_data, 0, szRaw_data);
                if (ms != null)
                {

                    XmlTextReader textReader = new XmlTextReader(ms);
                    textReader.XmlResolver = null;

                    // Only an empty string skips validation. A null XSDfile reaches Schemas.Add,
                    // fails, and returns null.
                    if (XSDfile != "")
                    {
                        myError = (errHold != null) ? errHold : new ErrorHolder();
                        XmlValidatingReader Reader = new XmlValidatingReader(textReader);
                        Reader.Schemas.Add("", XSDfile);
                        Reader.ValidationType = ValidationType.Schema;
                        Reader.XmlResolver = null;
                        Reader.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);
                        while (Reader.Read()) { }
                        // As in the file overload, any error in the holder, earlier ones included,
                        // skips deserialization.
                        if (myError.Error == false)
                        {
                            ms.Seek(0, SeekOrigin.Begin);
                            XmlTextReader dataReader = new XmlTextReader(ms);
                            dataReader.XmlResolver = null;
                            o = serializer.Deserialize(dataReader);
                        }
                    }
                    else
                    {
                        o = serializer.Deserialize(textReader);
                    }
                    textReader.Close();
                    ms.Close();
                }
            }
             catch(Exception ex)
             {
                if (errHold != null) errHold.FillWithException(ex);
             }
            finally
            {
                myError = null;
            }

            return o;
        }


        /// <summary>
        /// Public so it can be used as the validation delegate. It records only while a load has
        /// set myError.
        /// </summary>
        public static void ValidationHandler(Object sender, ValidationEventArgs args)
        {
            if (myError != null)
                myError.FillWithError(String.Format("Validation error. Severity:{0} . Message  :{1}", args.Severity, args.Message));
        }

        /// <summary>
        /// Shared by all callers, and set only for the duration of one validating load.
        /// </summary>
        private static ErrorHolder myError;
    }

    /// <summary>
    /// XmlTextWriter that drops xmlns-prefixed attributes and can break lines before elements and
    /// attributes.
    /// </summary>
    public class XmlTextWriterNoNamespace : System.Xml.XmlTextWriter
    {
        private bool m_IgnoreNext;
        private bool m_InsertBrBn;

        /// <summary>
        /// Initializes a new instance of the System.Xml.XmlTextWriter class.
        /// </summary>
        public XmlTextWriterNoNamespace(System.IO.Stream w, System.Text.Encoding encoding)
            : base(w, encoding)
        {
            m_InsertBrBn = m_IgnoreNext = false;
        }

        /// <summary>
        /// Initializes a new instance of the System.Xml.XmlTextWriter class.
        /// </summary>
        public XmlTextWriterNoNamespace(System.IO.Stream w, System.Text.Encoding encoding, bool vInsertBrBn)
            : base(w, encoding)
        {
            m_InsertBrBn = vInsertBrBn;
            m_IgnoreNext = false;
        }

        /// <summary>
        /// Same as baseclass except a line break is written first when requested.
        /// </summary>
        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // Also applies before the root element, so the output starts with a line break after
            // the declaration.
            if (m_InsertBrBn) base.WriteWhitespace("\r\n");
            base.WriteStartElement(prefix, localName, ns);
        }

        /// <summary>
        /// Same as baseclass except a line break is written first when requested.
        /// </summary>      
        public override void WriteEndElement()
        {
            // The whitespace gives the element content, so an empty element ends with a full
            // closing tag instead of "/>".
            if (m_InsertBrBn) base.WriteWhitespace("\r\n");
            base.WriteEndElement();
        }


        /// <summary>
        /// Same as baseclass except namespace declarations are skipped.
        /// </summary>
        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            // Only attributes with the xmlns prefix are dropped. m_IgnoreNext turns their value
            // and end calls into no-ops.
            if (prefix != "xmlns")
            {
                m_IgnoreNext = false;
                if (!m_InsertBrBn) base.WriteStartAttribute(prefix, localName, ns);
                else base.WriteStartAttribute(prefix, "\r\n" + localName, ns);
            }
            else
                m_IgnoreNext = true;
        }


        /// <summary>
        /// Same as baseclass except namespace declarations are skipped.
        /// </summary>
        public override void WriteEndAttribute()
        {
            if (!m_IgnoreNext)
                base.WriteEndAttribute();
            // Reset so the next attribute is written normally.
            m_IgnoreNext = false;


        }

        /// <summary>
        /// Same as baseclass except namespace declarations are skipped.
        /// </summary>
        public override void WriteString(string name)
        {
            // Suppressed only between the start and end of a dropped attribute; element text is
            // always written.
            if (!m_IgnoreNext)
                base.WriteString(name);
        }

    }

}
