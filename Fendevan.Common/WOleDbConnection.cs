/*
 * Builds an OLE DB connection string from provider, data source, user, password and mode, opens
 * the connection and returns it. On failure it returns null after recording the exception in the
 * ErrorHolder passed by reference.
 */
using System;
using System.Data.OleDb;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;

namespace Fendevan.Common
{
	/// <summary>
	/// Summary description for WOleDbConnection.
	/// </summary>
	public class WOleDbConnection
	{
		public static OleDbConnection OpenAndGetMeConnection(
			string Provider,
			string DatabaseName,
			string UserID,
			string Password,
			string Mode,
			ref ErrorHolder err
			)
		{
			bool bResult = false;
			// A null holder is replaced with a new one, which the ref parameter hands back to the
			// caller.
			if(err == null)
				err = new ErrorHolder();
			OleDbConnection oledbCnx = null;
			try
			{
				oledbCnx = new OleDbConnection();

				StringBuilder strBuild = new StringBuilder();

				// AppendKeyValuePair quotes a value that contains separators, so a password with a
				// semicolon stays one value instead of adding keys.
				DbConnectionStringBuilder.AppendKeyValuePair(strBuild, "Provider", Provider);
				DbConnectionStringBuilder.AppendKeyValuePair(strBuild, "Password", Password);
				DbConnectionStringBuilder.AppendKeyValuePair(strBuild, "User ID", UserID);
				DbConnectionStringBuilder.AppendKeyValuePair(strBuild, "Data Source", DatabaseName);
				DbConnectionStringBuilder.AppendKeyValuePair(strBuild, "Mode", Mode);
				oledbCnx.ConnectionString = strBuild.ToString();


				oledbCnx.Open();
				bResult = true;
			}
			catch (InvalidOperationException e)	
			{
				err.FillWithException(e);
			}
			catch(Exception e)	
			{
				err.FillWithException(e);
			}
			catch
			{
				err.FillWithError("Unknown");
			}
			// On any failure the connection is disposed and null returned, so the caller only ever
			// receives an open connection.
			if(!bResult)
			{
				if(oledbCnx != null) oledbCnx.Dispose();
				oledbCnx = null;
			}
			else
			{
				if(oledbCnx == null)
					err.FillWithError("Unknown");
			}
			return oledbCnx;
		}
	}
}
