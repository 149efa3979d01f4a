  /*
   * Wraps one OleDbDataAdapter and one DataSet around a single named table. The constructor fills
   * that table from a select text; rows are then built with NewRow, fetched with GetRowForUpdate,
   * or added with AddNewRow, and written back through the adapter by UpdateModifiedRow,
   * UpdateRowsAdded or AddRowAndUpdate. The Create*Command methods attach parameterised commands
   * to the adapter on the shared connection, and ActiveCommand chooses which of them the
   * DataReader getter and the parameter accessors work on. No method lets an exception escape:
   * failures go to a static ErrorHolder shared by every instance, and the method returns null or
   * false.
   */
  using System;
  using System.Data;
  using System.Data.OleDb;

  namespace Fendevan.Common
  {
    /// <summary>
    /// Description résumée de WOleDbTable.
    /// </summary>
    public class WOleDbTable
    {
      /// <summary>
      /// NONE is 0 and the rest count up from 1; the value chosen picks the adapter command used by
      /// DataReader, GetCmdParamVal and SetCmdParamVal.
      /// </summary>
      public enum COMMAND { NONE=0,SELECT,INSERT,UPDATE,DELETE };

      /// <summary>
      /// Kept so that the next read of DataReader can close it before running another command.
      /// </summary>
      private OleDbDataReader   m_oleDbDataReader = null;
      /// <summary>
      /// Static, so one tracer collects errors from all instances; while it is null every error is
      /// dropped silently.
      /// </summary>
      static private ErrorHolder m_Error = null;
      static public  ErrorHolder InternalErrorTracer { set { m_Error=value; } get { return m_Error; } }
      /// <summary>
      /// These texts are appended to the method name to build the messages passed to FillWithError.
      /// </summary>
      private const string m_InvalidDataSetStr ="Invalid InternalDataSet";
      private const string m_InvalidTableStr   ="Invalid InternalTable";
      private const string m_ReadOnlyTableStr  ="InternalTable ReadOnly";

      /// <summary>
      /// Held, never opened or closed here; ExecuteReader and ExecuteNonQuery in DataReader need it
      /// already open.
      /// </summary>
      private OleDbConnection   m_LocalConnection = null;
      private DataSet           m_InternalDataSet = new DataSet();
      private OleDbDataAdapter  m_InternalAdapter = null;
      /// <summary>
      /// Stays NONE if the constructor fails, because it is set to SELECT only after Fill succeeds.
      /// </summary>
      private COMMAND           m_ActiveCommand   = COMMAND.NONE;
      private int               m_RowAffected     = 0;
      private string            m_sTableName      = null;

      static WOleDbTable()
      {
        m_Error=null;
      }

      /// <summary>
      /// With an empty or null select text the adapter gets no SelectCommand and no table is
      /// filled, so the row methods report Invalid InternalTable until a table of that name exists.
      /// </summary>
      public WOleDbTable(OleDbConnection conn,string sTableName,string sTableSelect)
      {
        m_LocalConnection = conn;
        m_RowAffected   = 0;
        try
        {
          if(sTableSelect==null || sTableSelect.Length==0)
            m_InternalAdapter = new OleDbDataAdapter();
          else
          {
            m_InternalAdapter = new OleDbDataAdapter(sTableSelect,m_LocalConnection);
            // Fill creates or refills the DataTable called sTableName; if it throws, the table
            // name below is never stored and ActiveCommand stays NONE.
            m_InternalAdapter.Fill(m_InternalDataSet,sTableName);
          }
          this.m_sTableName = sTableName;
          m_ActiveCommand = COMMAND.SELECT;
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
      }

      /// <summary>
      /// The exception is passed on unchanged, while FillWithError adds a prefix; for example
      /// CloseTable on a missing DataSet records "WOleDbTable:CloseTable:Invalid InternalDataSet".
      /// </summary>
      private void FillWithException(Exception ex)
      { if(m_Error!=null) m_Error.FillWithException(ex);  }
      private void FillWithError(string Error)
      { if(m_Error!=null) m_Error.FillWithError("WOleDbTable:"+Error);  }

      // closing the table
      public bool CloseTable()
      {
        // Returns true whether or not the table was present; only an exception while removing it
        // gives false.
        bool bOK=false;
        if(m_InternalDataSet==null)
        {
          FillWithError("CloseTable:"+m_InvalidDataSetStr);
          return bOK;
        }
        try
        {
          if(m_InternalDataSet.Tables.Contains(m_sTableName)!=false)
            m_InternalDataSet.Tables.Remove(m_sTableName);
          bOK=true;
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return bOK;
      }

      // create a new row for this SQL table with column field
      public DataRow NewRow()
      {
        // Returns null with no error recorded when the table's rows are read-only; a failed table
        // lookup does record an error.
        DataRow rowVal=null;
        DataTable userTable;

        if(m_InternalDataSet==null)
        {
          FillWithError("NewRow:"+m_InvalidDataSetStr);
          return rowVal;
        }
        try
        {
          if(m_InternalDataSet.Tables.Contains(m_sTableName)==false)
          {
            FillWithError("NewRow("+m_sTableName+"):"+m_InvalidTableStr);
            return rowVal;
          }
          userTable=m_InternalDataSet.Tables[m_sTableName];
          // The new row takes the table's columns but is detached; it reaches the table only
          // through AddNewRow or AddRowAndUpdate.
          if(userTable.Rows.IsReadOnly==false)
            rowVal = userTable.NewRow();
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return rowVal;
      }

      /// <summary>
      /// Adapter.Update sends every pending insert, change and delete in the table, using the
      /// Insert, Update and Delete commands set up through the Create*Command methods; a failure is
      /// only reported to the tracer.
      /// </summary>
      public void UpdateModifiedRow()
      {
        if(m_InternalDataSet==null || m_InternalAdapter==null)
        {
          FillWithError("UpdateModifiedRow:"+m_InvalidDataSetStr);
          return;
        }
        try
        {
          m_InternalAdapter.Update(m_InternalDataSet,m_sTableName);
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
      }

      /// <summary>
      /// Hands back only the first row, so it suits a select that returns one record; edits to that
      /// row are written by UpdateModifiedRow.
      /// </summary>
      public DataRow GetRowForUpdate()
      {
        DataRow rowVal=null;

        if(m_InternalDataSet==null || m_InternalAdapter==null)
        {
          FillWithError("GetRowForUpdate:"+m_InvalidDataSetStr);
          return rowVal;
        }
        try
        {
          // A missing table, an empty table and read-only rows all end in the same Invalid
          // InternalTable error and a null result.
          if(m_InternalDataSet.Tables.Contains(m_sTableName)!=false && m_InternalDataSet.Tables[m_sTableName].Rows.Count!=0
            && m_InternalDataSet.Tables[m_sTableName].Rows.IsReadOnly==false)
            rowVal = m_InternalDataSet.Tables[m_sTableName].Rows[0];
          else
            FillWithError("GetRowForUpdate("+m_sTableName+"):"+m_InvalidTableStr);
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return rowVal;
      }
      
      /// <summary>
      /// Adds the row to the in-memory table only; nothing reaches the database until
      /// UpdateRowsAdded or UpdateModifiedRow runs.
      /// </summary>
      public bool AddNewRow(DataRow rowVal)
      {
        bool bOk=false;
        DataTable userTable;

        if(m_InternalDataSet==null || m_InternalAdapter==null)
        {
          FillWithError("AddNewRow:"+m_InvalidDataSetStr);
          return bOk;
        }
        try
        {
          if(m_InternalDataSet.Tables.Contains(m_sTableName)==false)
            FillWithError("AddNewRow("+m_sTableName+"):"+m_InvalidTableStr);
          else
          {
            userTable=m_InternalDataSet.Tables[m_sTableName];
            if(userTable.Rows.IsReadOnly==false)
            {
              // Rows.Add throws if the row belongs to another table or was already added; that is
              // caught below and the method returns false.
              userTable.Rows.Add(rowVal);
              bOk=true;
            }
            else
              FillWithError("AddNewRow("+m_sTableName+"):"+m_ReadOnlyTableStr);
          }
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return bOk;
      }

      /// <summary>
      /// Apart from the name, this writes every pending change in the table, not only added rows,
      /// and returns true once Update completes.
      /// </summary>
      public bool UpdateRowsAdded()
      {
        bool bOk=false;

        if(m_InternalDataSet==null || m_InternalAdapter==null)
        {
          FillWithError("UpdateRowsAdded:"+m_InvalidDataSetStr);
          return bOk;
        }
        try
        {
          if(m_InternalDataSet.Tables.Contains(m_sTableName)==false)
            FillWithError("UpdateRowsAdded("+m_sTableName+"):"+m_InvalidTableStr);
          else
          {
            m_InternalAdapter.Update(m_InternalDataSet,m_sTableName);
            bOk=true;
          }
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return bOk;
      }

      /// <summary>
      /// Combines AddNewRow and UpdateRowsAdded; if Add succeeds but Update throws, the row stays
      /// in the table as Added and false is returned, so a later Update sends it again.
      /// </summary>
      public bool AddRowAndUpdate(DataRow rowVal)
      {
        bool bOk=false;
        DataTable userTable;

        if(m_InternalDataSet==null || m_InternalAdapter==null)
        {
          FillWithError("AddRowAndUpdate:"+m_InvalidDataSetStr);
          return bOk;
        }
        try
        {
          if(m_InternalDataSet.Tables.Contains(m_sTableName)==false)
            FillWithError("AddRowAndUpdate("+m_sTableName+"):"+m_InvalidTableStr);
          else
          {
            userTable=m_InternalDataSet.Tables[m_sTableName];
            if(userTable.Rows.IsReadOnly==false)
            {
              // we can modify this row:
              userTable.Rows.Add(rowVal);
              m_InternalAdapter.Update(m_InternalDataSet,m_sTableName);
              bOk=true;
            }
            else
              FillWithError("AddRowAndUpdate("+m_sTableName+"):"+m_ReadOnlyTableStr);
          }
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return bOk;
      }

      /// <summary>
      /// The class is not IDisposable, so this must be called by hand; it frees the four commands
      /// and the adapter but leaves the connection, the DataSet and any open reader alone.
      /// </summary>
      public void  Dispose()
      {
        if(m_InternalAdapter!=null)
        {
          if(m_InternalAdapter.InsertCommand!=null) m_InternalAdapter.InsertCommand.Dispose();
          if(m_InternalAdapter.UpdateCommand!=null) m_InternalAdapter.UpdateCommand.Dispose();
          if(m_InternalAdapter.SelectCommand!=null) m_InternalAdapter.SelectCommand.Dispose();
          if(m_InternalAdapter.DeleteCommand!=null) m_InternalAdapter.DeleteCommand.Dispose();
          // Clearing the references after disposal keeps the adapter from pointing at disposed
          // commands.
          m_InternalAdapter.InsertCommand = null;
          m_InternalAdapter.UpdateCommand = null;
          m_InternalAdapter.SelectCommand = null;
          m_InternalAdapter.DeleteCommand = null;
          m_InternalAdapter.Dispose();
        }
        // Once this is null, the methods that check the adapter report Invalid InternalDataSet and
        // return null or false.
        m_InternalAdapter = null;
      }

      /// <summary>
      /// Set only by the DataReader getter for INSERT, UPDATE or DELETE, and reset to 0 each time
      /// that getter runs.
      /// </summary>
      public int RowAffected    { get { return m_RowAffected; }}
      public COMMAND ActiveCommand    
      { 
        get { return m_ActiveCommand; }
        set { m_ActiveCommand=value; }
      }

      /// <summary>
      /// Reading this property runs a command every time. SELECT returns a fresh reader; INSERT,
      /// UPDATE and DELETE return null and store the affected count in RowAffected, so a DELETE
      /// that removes 3 rows gives null with RowAffected 3. NONE, or a missing command, gives null.
      /// </summary>
      public OleDbDataReader DataReader    
      { 
        get
        { 
          // The previous reader is closed first because an OleDb connection allows only one open
          // reader at a time.
          if(m_oleDbDataReader!=null)
          {
            if(m_oleDbDataReader.IsClosed==false)
              m_oleDbDataReader.Close();
            m_oleDbDataReader = null;
          }
          if(m_InternalAdapter==null)
            return m_oleDbDataReader;
          else
          {
            // Reset before running, so a failure or a missing command leaves RowAffected at 0
            // rather than the last count.
            m_RowAffected = 0;
            try
            {
              switch(m_ActiveCommand)
              {
                case COMMAND.SELECT:
                if(m_InternalAdapter.SelectCommand!=null)
                  m_oleDbDataReader=m_InternalAdapter.SelectCommand.ExecuteReader();
                break;
                case COMMAND.INSERT:
                if(m_InternalAdapter.InsertCommand!=null)
                  m_RowAffected=m_InternalAdapter.InsertCommand.ExecuteNonQuery();
                break;
                case COMMAND.DELETE:
                if(m_InternalAdapter.DeleteCommand!=null)
                  m_RowAffected=m_InternalAdapter.DeleteCommand.ExecuteNonQuery();
                break;
                case COMMAND.UPDATE:
                if(m_InternalAdapter.UpdateCommand!=null)
                  m_RowAffected=m_InternalAdapter.UpdateCommand.ExecuteNonQuery();
                break;
              }
            }
            catch (OleDbException ex1)
            { FillWithException(ex1); }
            catch (System.InvalidOperationException ex2)
            { FillWithException(ex2); }
            catch (Exception ex3)
            { FillWithException(ex3); }
            catch
            { FillWithError("Unknown"); }
            return m_oleDbDataReader;
          }
        }
      }
      /// <summary>
      /// Reads a parameter value from the command that ActiveCommand selects, for example an output
      /// value after running it through DataReader; an unknown name throws inside and gives null.
      /// </summary>
      public object GetCmdParamVal(string NameParam)
      {
        object objVal=null;
        if(m_InternalAdapter==null)
        {
          FillWithError("GetCmdParamVal:"+m_InvalidDataSetStr);
          return objVal;
        }
        OleDbCommand oleDbCmd = null;
        // NONE matches no case, which leaves the command null and records Invalid ActiveCommand.
        switch(m_ActiveCommand)
        {
          case COMMAND.INSERT:
          oleDbCmd = m_InternalAdapter.InsertCommand;
          break;
          case COMMAND.DELETE:
          oleDbCmd = m_InternalAdapter.DeleteCommand;
          break;
          case COMMAND.SELECT:
          oleDbCmd = m_InternalAdapter.SelectCommand;
          break;
          case COMMAND.UPDATE:
          oleDbCmd = m_InternalAdapter.UpdateCommand;
          break;
        }
        if(oleDbCmd!=null)
        {
          try
          {
            objVal=oleDbCmd.Parameters[NameParam].Value;
          }
          catch (OleDbException ex1)
          { FillWithException(ex1); }
          catch (System.InvalidOperationException ex2)
          { FillWithException(ex2); }
          catch (Exception ex3)
          { FillWithException(ex3); }
          catch
          { FillWithError("Unknown"); }
        }
        else
          FillWithError("GetCmdParamVal: Invalid ActiveCommand");
        return objVal;
      }
      /// <summary>
      /// Writes a parameter value on the command that ActiveCommand selects; unlike GetCmdParamVal,
      /// a missing command returns false without recording an error.
      /// </summary>
      public bool SetCmdParamVal(string NameParam,object ParamVal)
      {
        bool bOk=false;
        if(m_InternalAdapter==null)
        {
          FillWithError("SetCmdParamVal:"+m_InvalidDataSetStr);
          return bOk;
        }

        OleDbCommand oleDbCmd = null;
        switch(m_ActiveCommand)
        {
          case COMMAND.INSERT:
          oleDbCmd = m_InternalAdapter.InsertCommand;
          break;
          case COMMAND.DELETE:
          oleDbCmd = m_InternalAdapter.DeleteCommand;
          break;
          case COMMAND.SELECT:
          oleDbCmd = m_InternalAdapter.SelectCommand;
          break;
          case COMMAND.UPDATE:
          oleDbCmd = m_InternalAdapter.UpdateCommand;
          break;
        }
        if(oleDbCmd!=null)
        {
          try
          {
            // An unknown parameter name throws here, so bOk stays false.
            oleDbCmd.Parameters[NameParam].Value=ParamVal;
            bOk=true;
          }
          catch (OleDbException ex1)
          { FillWithException(ex1); }
          catch (System.InvalidOperationException ex2)
          { FillWithException(ex2); }
          catch (Exception ex3)
          { FillWithException(ex3); }
          catch
          { FillWithError("Unknown"); }
        }
        return bOk;
      }

      /// <summary>
      /// The getter returns an empty string when no adapter or command exists; the setter then does
      /// nothing, so the command must first be made with CreateSelectCommand.
      /// </summary>
      public string SelectCommandText
      {
        get
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.SelectCommand!=null)
            return m_InternalAdapter.SelectCommand.CommandText;
          else
            return "";
        }
        set
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.SelectCommand!=null)
            m_InternalAdapter.SelectCommand.CommandText = value;
        }
      }
      /// <summary>
      /// Same rules as SelectCommandText, applied to the delete command made by
      /// CreateDeleteCommand.
      /// </summary>
      public string DeleteCommandText
      {
        get
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.DeleteCommand!=null)
            return m_InternalAdapter.DeleteCommand.CommandText;
          else
            return "";
        }
        set
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.DeleteCommand!=null)
            m_InternalAdapter.DeleteCommand.CommandText = value;
        }
      }
      public string InsertCommandText
      {
        get
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.InsertCommand!=null)
            return m_InternalAdapter.InsertCommand.CommandText;
          else
            return "";
        }
        set
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.InsertCommand!=null)
            m_InternalAdapter.InsertCommand.CommandText = value;
        }
      }
      public string UpdateCommandText
      {
        get
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.UpdateCommand!=null)
            return m_InternalAdapter.UpdateCommand.CommandText;
          else
            return "";
        }
        set
        {
          if(m_InternalAdapter!=null && m_InternalAdapter.UpdateCommand!=null)
            m_InternalAdapter.UpdateCommand.CommandText = value;
        }
      }
      /// <summary>
      /// Returns the adapter's own command object, so changes made through it act on the adapter
      /// directly.
      /// </summary>
      public OleDbCommand SelectCommand
      {
        get
        {
          if(m_InternalAdapter==null) return null;
          return m_InternalAdapter.SelectCommand;
        }
      }
      public OleDbCommand DeleteCommand
      {
        get
        {
          if(m_InternalAdapter==null) return null;
          return m_InternalAdapter.DeleteCommand;
        }
      }
      public OleDbCommand InsertCommand
      {
        get
        {
          if(m_InternalAdapter==null) return null;
          return m_InternalAdapter.InsertCommand;
        }
      }
      public OleDbCommand UpdateCommand
      {
        get
        {
          if(m_InternalAdapter==null) return null;
          return m_InternalAdapter.UpdateCommand;
        }
      }

      /// <summary>
      /// Reuses the existing select command by replacing its text, or creates one on the stored
      /// connection; the parameter list is rebuilt each call. ActiveCommand is not changed. The
      /// command is returned, or null if anything failed.
      /// </summary>
      public OleDbCommand CreateSelectCommand(string sSelectInter,OleDbParameter[] ParamsAdd)
      {
        OleDbCommand oleDbCmd=null;
        int nParam;
        if(m_InternalAdapter==null || m_LocalConnection==null)
        {
          FillWithError("CreateSelectCommand:"+m_InvalidDataSetStr);
          return oleDbCmd;
        }
        try
        {
          if(m_InternalAdapter.SelectCommand!=null)
            m_InternalAdapter.SelectCommand.CommandText=sSelectInter;
          else
            m_InternalAdapter.SelectCommand=new OleDbCommand(sSelectInter,m_LocalConnection);
          // Cleared first so repeated calls do not pile up parameters from earlier ones.
          m_InternalAdapter.SelectCommand.Parameters.Clear();
          if(ParamsAdd!=null)
          {
            // Null entries are skipped and order is kept, which matters because OleDb matches "?"
            // placeholders by position; for [p1, null, p2] the command ends with p1 then p2.
            for(nParam=0;nParam<ParamsAdd.Length;nParam++)
            {
              if(ParamsAdd[nParam]!=null)
                m_InternalAdapter.SelectCommand.Parameters.Add(ParamsAdd[nParam]);
            }
          }
          oleDbCmd=m_InternalAdapter.SelectCommand;
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return oleDbCmd;
      }
      /// <summary>
      /// Builds the delete command the same way as CreateSelectCommand; the adapter's Update uses
      /// it for rows marked Deleted.
      /// </summary>
      public OleDbCommand CreateDeleteCommand(string sSelectInter,OleDbParameter[] ParamsAdd)
      {
        OleDbCommand oleDbCmd=null;
        int nParam;
        if(m_InternalAdapter==null || m_LocalConnection==null)
        {
          FillWithError("CreateDeleteCommand:"+m_InvalidDataSetStr);
          return oleDbCmd;
        }
        try
        {
          if(m_InternalAdapter.DeleteCommand!=null)
            m_InternalAdapter.DeleteCommand.CommandText=sSelectInter;
          else
            m_InternalAdapter.DeleteCommand=new OleDbCommand(sSelectInter,m_LocalConnection);
          m_InternalAdapter.DeleteCommand.Parameters.Clear();
          if(ParamsAdd!=null)
          {
            for(nParam=0;nParam<ParamsAdd.Length;nParam++)
            {
              if(ParamsAdd[nParam]!=null)
                m_InternalAdapter.DeleteCommand.Parameters.Add(ParamsAdd[nParam]);
            }
          }
          oleDbCmd=m_InternalAdapter.DeleteCommand;
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return oleDbCmd;
      }
      /// <summary>
      /// Builds the update command the same way; the adapter's Update uses it for modified rows,
      /// such as one edited after GetRowForUpdate.
      /// </summary>
      public OleDbCommand CreateUpdateCommand(string sSelectInter,OleDbParameter[] ParamsAdd)
      {
        OleDbCommand oleDbCmd=null;
        int nParam;
        if(m_InternalAdapter==null || m_LocalConnection==null)
        {
          FillWithError("CreateUpdateCommand:"+m_InvalidDataSetStr);
          return oleDbCmd;
        }
        try
        {
          if(m_InternalAdapter.UpdateCommand!=null)
            m_InternalAdapter.UpdateCommand.CommandText=sSelectInter;
          else
            m_InternalAdapter.UpdateCommand=new OleDbCommand(sSelectInter,m_LocalConnection);
          m_InternalAdapter.UpdateCommand.Parameters.Clear();
          if(ParamsAdd!=null)
          {
            for(nParam=0;nParam<ParamsAdd.Length;nParam++)
            {
              if(ParamsAdd[nParam]!=null)
                m_InternalAdapter.UpdateCommand.Parameters.Add(ParamsAdd[nParam]);
            }
          }
          oleDbCmd=m_InternalAdapter.UpdateCommand;
        }
        catch (System.InvalidOperationException ex1)
        { FillWithException(ex1); }
        catch (OleDbException ex2)
        { FillWithException(ex2); }
        catch (Exception ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return oleDbCmd;
      }
      /// <summary>
      /// Builds the insert command the same way; AddRowAndUpdate and UpdateRowsAdded need it before
      /// they can write added rows.
      /// </summary>
      public OleDbCommand CreateInsertCommand(string sSelectInter,OleDbParameter[] ParamsAdd)
      {
        OleDbCommand oleDbCmd=null;
        int nParam;
        if(m_InternalAdapter==null || m_LocalConnection==null)
        {
          FillWithError("CreateInsertCommand:"+m_InvalidDataSetStr);
          return oleDbCmd;
        }
        try
        {
          if(m_InternalAdapter.InsertCommand!=null)
            m_InternalAdapter.InsertCommand.CommandText=sSelectInter;
          else
            m_InternalAdapter.InsertCommand=new OleDbCommand(sSelectInter,m_LocalConnection);
          m_InternalAdapter.InsertCommand.Parameters.Clear();
          if(ParamsAdd!=null)
          {
            for(nParam=0;nParam<ParamsAdd.Length;nParam++)
            {
              if(ParamsAdd[nParam]!=null)
                m_InternalAdapter.InsertCommand.Parameters.Add(ParamsAdd[nParam]);
            }
          }
          oleDbCmd=m_InternalAdapter.InsertCommand;
        }
        catch (System.InvalidOperationException  ex1)
        { FillWithException(ex1); }
        catch (OleDbException  ex2)
        { FillWithException(ex2); }
        catch (Exception  ex3)
        { FillWithException(ex3); }
        catch
        { FillWithError("Unknown"); }
        return oleDbCmd;
      }
    }
  }
