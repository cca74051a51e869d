using System;
using System.Windows;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Configuration;
using System.Data;
using System.Globalization;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace Privemex.Framework
{

  public class IdeaAdo : IDisposable
  {

    #region ------------- Variables -------------

    private bool isDisposed = false;                                           //<-- dispose pattern - used in case the method is called afyter it's dispoed

    private DbProviderFactory dFactory;                                        //<-- Data Provider Factory, used to allow Sql Server, Oracle, dBase and other database programs 
    private DbConnection CN;                                                     //<-- ADO Connection Object
    private IdeaDataSourceClass DataSource;                                     //<-- Database class that contains server, pwd, login, sp
    private bool _useTransaction;                                               //<-- If using a transaction
    private DbTransaction transaction;                                            //<-- transaction variable if needed

    #endregion

    #region ------------- Construction -------------

    ~IdeaAdo() { Dispose(false); }

    /// <summary>
    /// This members are filled by Init when it attempted to open the DB
    /// </summary>
    private string _LastErrorMessage = "";

    /// <summary>
    /// After calling this constructor, all the public and protected class in iAdo are relative to the active database 
    /// </summary>
    /// <param name="DataSource">With pre-initiated DatabaseType, ServerName, UserName, Password, DatabaseName and DbProvider</param>
    /// <param name="IsConnectedSuccessfully">Returns wether or not an open connection was obtained</param>
    /// <param name="SilenError">Turns on or off error messages, ex. if to inform the user that the connection was rejected</param>
    /// <param name="UseTransaction">If True, enables ADO to support database administration (Commit and rolback)</param>
    /// <param name="ConnectionTimeOut">Connection Timeout in seconds</param>
    public IdeaAdo(IdeaDataSourceClass DataSourceObject, out bool IsConnectedSuccessfully, bool SilenError = false, bool UseTransaction = false, int ConnectionTimeOut = 10)
    {
      DataSource = DataSourceObject;                        //<-- class variable to be used for default errors, etc
      this._useTransaction = UseTransaction;                //<-- true if we want to set a commit - rollback controlled transaction

      if (DataSourceObject == null)
      {
        IsConnectedSuccessfully = false;
        return;
      }

      DataSourceObject.Password = DataSourceObject.Password == null ? "" : DataSourceObject.Password;           //Password can be inexistent, set it to "" if null
      DataSourceObject.SqlitePassword = DataSourceObject.SqlitePassword == null ? "" : DataSourceObject.SqlitePassword;           //Password can be inexistent, set it to "" if null

      switch (DataSourceObject.DatabaseType)                                                                        //Use the provided database type and select the provider table inside the "AppName".Config file
      {
        case DatabaseTypesEnum.SqlServer:
          this.DataSource.DbProvider = "System.Data.SqlClient";                                        //"System.Data.SqlClient" corresponds to App.config DBProviderFactory<add name="System.Data.SqlClient" ....
          this.DataSource.ConnectionString = "Server=" + DataSourceObject.ServerName +
                                             "; Database=" + DataSourceObject.DatabaseName +
                                             "; User Id=" + DataSourceObject.UserName +
                                             "; Password=" + DataSourceObject.Password +
                                             "; Connection Timeout=" + ConnectionTimeOut.ToString() + ";";
          break;

        case DatabaseTypesEnum.Sqlite:
          this.DataSource.DbProvider = "System.Data.SQLite";                                            //"System.Data.XXXX must match vendor's client ADO database provider name defined in the project's App.config file following the CDATA keyword
          this.DataSource.ConnectionString = "Data Source=" + DataSourceObject.SqliteDbPath +
                                             ";Version=3;FailIfMissing=True;"
                                             + (DataSourceObject.SqlitePassword.Length > 0 ? "Password=" + DataSourceObject.SqlitePassword + ";" : "");  //Depends on password being given by the user
          break;

        case DatabaseTypesEnum.Barracuda:
          IsConnectedSuccessfully = false;
          MessageBox.Show("IdeaAdo doesn't support Barracuda datasource");
          return;
      }
      Init(out IsConnectedSuccessfully, SilenError);                                                    //Finish Opening ADO database connection
    }

    /// <summary>
    /// Will find the DbProvider factory, create a DbConnection and open the DB, attach the transaction if required
    /// </summary>
    /// <param name="IsConnectedSuccessfully">Reports to the calling procedure the status if the connection</param>
    /// <param name="SilenError">If true, suppresses Message Boxes of any Database opening errors</param>
    private void Init(out bool IsConnectedSuccessfully, bool SilenError = false)
    {
      try
      {
        //--By using the dll's "DLL Referenced" property as true, the dll reference path will appear in the "_bin" folder 
        dFactory = DbProviderFactories.GetFactory(DataSource.DbProvider);             //<-- This returns 0x806C0002, 'System.Data.XXX could not be loaded' if the dll not there')  ' evaluate here returned 0x80131524 : 'System.Data.SQLite' is not a registered .Net Framework Data Provider.')  
      }
      catch (DbException ex)
      {
        _LastErrorMessage = ex.Message;
        MessageBox.Show(ex.Message);
      }
      catch (Exception ex)
      {
        switch (System.Runtime.InteropServices.Marshal.GetHRForException(ex))
        {
          case -2147467261:
            _LastErrorMessage = "IdeaDataSourceClass was not initialized and has no values";
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show(this._LastErrorMessage)));                  //<--this will only happen if the caller doesset up the DataSource
            IsConnectedSuccessfully = false;
            break;

          case -2147024809:
            _LastErrorMessage = DataSource.DbProvider + " not found in the App.config file under <DbProviderFactories> section\n" +
                                "You can call \nIdeaAdo.AddSQLiteProvider();\nTo initialize the provider";
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show(this._LastErrorMessage)));                  //<--this will only happen if the caller doesset up the DataSource
            IsConnectedSuccessfully = false;
            break;

          case -2146232062:
            _LastErrorMessage = "System.Data.XXX libraries not found in the application folder, the files are:\nSystem.Data.SQLite.dll and SQLite.Interop.dll";
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show(this._LastErrorMessage)));                  //<--this will only happen if the caller doesset up the DataSource
            IsConnectedSuccessfully = false;
            break;

          default:
            _LastErrorMessage = ex.Message;
            Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show(this._LastErrorMessage)));                  //<--this will only happen if the caller doesset up the DataSource
            IsConnectedSuccessfully = false;
            break;
        }
        return;
      }

      this.CN = dFactory.CreateConnection();
      this.CN.ConnectionString = this.DataSource.ConnectionString;
      IsConnectedSuccessfully = OpenConnection(SilenError);
      return;
    }

    public string LastErrorMessage { get { return _LastErrorMessage; } }

    #endregion

    #region ------------- Connection Database Open Close -------------

    private bool OpenConnection() { return OpenConnection(false); }

    private bool OpenConnection(bool SilentOnError)
    {
      try
      {
        CN.Open();
        if (_useTransaction)
          this.transaction = CN.BeginTransaction(IsolationLevel.ReadCommitted);
        return true;

      }
      catch (DbException ex)
      {
        this._LastErrorMessage = ex.Message;
        if (!(SilentOnError)) Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, () => MessageBox.Show(ex.ToString()), DispatcherPriority.Normal);
        return false;
      }
    }

    public void CloseConnection()
    {
      if (this.CN == null) return;                  //<-- Never initialized to avoid an error

      try
      {
        CN.Close();
      }
      catch (DbException ex)
      {
        _LastErrorMessage = ex.Message;
        MessageBox.Show(ex.Message);
      }
      catch (Exception ex)
      {
        this._LastErrorMessage = ex.Message;
        MessageBox.Show(ex.Message);
      }
    }

    #endregion

    #region ------------- DataReader and DataTable -------------

    /// <summary>
    /// Creates a DbDataReader based on the given query, please make sure you work with a read only query when using this method
    /// </summary>
    /// <param name="sqlStatementString"> Provide the SQL query </param>
    /// <returns> returns a database data reader for read-only access</returns>
    public DbDataReader FindDataReader(string sqlStatementString)
    {
      if (isDisposed)
        MessageBox.Show("IdeaAdo.FindDataReader Error: ObjectDisposedException('iAdo')");
      DbCommand dbCommand = this.CN.CreateCommand();
      if (this.transaction != null)
        dbCommand.Transaction = this.transaction;
      dbCommand.CommandText = sqlStatementString;
      dbCommand.CommandType = CommandType.Text;
      return dbCommand.ExecuteReader();
    }

    /// <summary>
    /// Given a sql query, checks if the database allows this statement and returns a blank table whith relevant columns names, no data is returned
    /// </summary>
    /// <param name="SqlStatementString">Sql query</param>
    /// <returns>the datatable relevant columns used in the provided query</returns>
    public DataTable FindDataTable(string SqlStatementString, bool SilentError = false)
    {
      int errorNumber;
      string errorDescription;
      return FindDataTable(SqlStatementString, SilentError, out errorNumber, out errorDescription);
    }

    /// <summary>
    /// Given a sql query, checks if the database allows this statement and returns a blank table whith relevant columns names, no data is returned
    /// </summary>
    /// <param name="SqlStatementString">Sql query</param>
    /// <returns>the datatable relevant columns used in the provided query</returns>
    public DataTable FindDataTable(string SqlStatementString, bool SilentError, out int OutErrorNumber, out string OutErrorDescription)
    {
      if (isDisposed)
        MessageBox.Show("IdeaAdo.FindDataTable Error: ObjectDisposedException('iAdo')");

      DataTable dTable = new DataTable();                                      //Table to be filled with data and returned to the caller
      DbProviderFactory dFactory = DbProviderFactories.GetFactory(DataSource.DbProvider);
      DbDataAdapter dDataAdapter = dFactory.CreateDataAdapter();     //Data adaper to move data from the database to sql records
      DbCommand dCmd = this.CN.CreateCommand();                      //A command creator to be meant 
      dCmd.CommandText = SqlStatementString;
      dCmd.CommandType = CommandType.Text;
      if (this.transaction != null)
        dCmd.Transaction = this.transaction;
      dDataAdapter.SelectCommand = dCmd;
      try
      {
        OutErrorNumber = 0;
        OutErrorDescription = "";
        dDataAdapter.Fill(dTable);                                    //<--     Collect records based on the provided SQL entry
      }
      catch (DbException ex)
      {
        this._LastErrorMessage = ex.Message;
        if (!(SilentError)) Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show(ex.Message + "\n" + (Engines.IsRunningInIde ? SqlStatementString : ""))));
        OutErrorNumber = ex.ErrorCode;
        OutErrorDescription = ex.Message;
      }
      catch (Exception ex)
      {
        this._LastErrorMessage = ex.Message;
        if (!(SilentError)) Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, () => MessageBox.Show(ex.ToString() + "\n" + (Engines.IsRunningInIde ? SqlStatementString : "")), DispatcherPriority.Normal);
        OutErrorNumber = ex.GetHashCode();
        OutErrorDescription = ex.Message;
      }
      finally
      {
        dDataAdapter.Dispose();
      }

      return dTable;
    }
    #endregion

    #region ------------- Execute NonQuery -------------

    public int Execute(string SqlStatementString, bool SilentError = false, int QueryTimeoutInSeconds = 180)
    {
      int errorNumber;
      string errorDescription;
      return this.Execute(SqlStatementString, SilentError, QueryTimeoutInSeconds, out errorNumber, out errorDescription);
    }

    /// <summary>
    /// Executes a sql command, returns the number of affected rows, or 0 if the statement failed
    /// </summary>
    /// <param name="SqlStatementString">the ADO command</param>
    /// <param name="SilentError">Supress error devices (MessageBox)</param>
    /// <param name="QueryTimeoutInSeconds">If the server doesn't return a value within the allotted time, the command fails</param>
    /// <returns>Number of affected rows, 0 on error</returns>
    public int Execute(string SqlStatementString, bool SilentError, int QueryTimeoutInSeconds, out int OutErrorNumber, out string OutErrorDescription)
    {

      if (isDisposed)
        MessageBox.Show("IdeaAdo.Execute Error: ObjectDisposedException('iAdo')");

      DbCommand dCmd = CN.CreateCommand();
      dCmd.CommandText = SqlStatementString;
      dCmd.CommandTimeout = QueryTimeoutInSeconds;
      if (this._useTransaction) dCmd.Transaction = this.transaction;
      try
      {
        OutErrorNumber = 0;
        OutErrorDescription = "";
        return dCmd.ExecuteNonQuery();
      }
      catch (DbException ex)
      {
        this._LastErrorMessage = ex.Message;
        if (!(SilentError)) Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, () => MessageBox.Show(ex.ToString() + "\n" + (Engines.IsRunningInIde ? SqlStatementString : "")), DispatcherPriority.Normal);
        OutErrorNumber = ex.ErrorCode;
        OutErrorDescription = ex.Message;
        return 0;
      }
      catch (Exception ex)
      {
        this._LastErrorMessage = ex.Message;
        if (!(SilentError)) Engines.InvokeIfRequired(Dispatcher.CurrentDispatcher, () => MessageBox.Show(ex.ToString() + "\n" + (Engines.IsRunningInIde ? SqlStatementString : "")), DispatcherPriority.Normal);
        OutErrorNumber = ex.GetHashCode();
        OutErrorDescription = ex.Message;
        return 0;
      }
      finally
      {
        dCmd.Dispose();
      }
    }

    #endregion

    #region Transaction Public Methods

    //-- Commit or rollback are to be used when the object is 
    //-- created with the option to use a transaction

    public void CommitTransaction()
    {
      this.transaction.Commit();
    }


    public void RollbackTransaction()
    {
      this.transaction.Rollback();
    }

    #endregion

    #region ------------- Database Administrative Methods -------------

    /// <summary>
    /// Gets the last inserted ID
    /// </summary>
    /// <returns>The id of the last inserted record</returns>
    public long GetLastInsertedId()
    {
      if (isDisposed)
        throw new ObjectDisposedException("iAdo");
      int id;
      switch (this.DataSource.DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          if (int.TryParse((FindDataTable("Select @@IDENTITY")).Rows[0].ItemArray[0].ToString(), out id))
            return id;
          else
            return 0;

        case DatabaseTypesEnum.Sqlite:
          if (int.TryParse((FindDataTable("Select last_insert_rowid()")).Rows[0].ItemArray[0].ToString(), out id))
            return id;
          else
            return 0;
      }
      return -1;
    }

    /// <summary>
    /// Given a table name and column, makes sure the column exists in this database
    /// </summary>
    /// <param name="tableName"> Name of database table </param>
    /// <param name="columnName"> Name of column in given table</param>
    /// <returns>True if the table has the column, false otherwise</returns>
    public bool IsColumn(string tableName, string columnName)
    {
      if (isDisposed)
        throw new ObjectDisposedException("iAdo");

      DataTable dt = null;
      switch (this.DataSource.DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          dt = FindDataTable("Select Top 1 * from " + tableName);
          break;

        case DatabaseTypesEnum.Sqlite:
          dt = FindDataTable("Select * from " + tableName + " LIMIT 1");
          break;
      }

      if (dt.Columns.IndexOf(columnName) != -1) return true;
      return false;
    }

    /// <summary>
    /// Returns true if the specified table exist in this database
    /// </summary>
    /// <param name="TableName">Table name to examine</param>
    /// <returns>True on success, false if not</returns>
    public bool IsTable(string TableName)
    {
      if (isDisposed)
        throw new ObjectDisposedException("iAdo");

      DataTable dt = null;
      switch (this.DataSource.DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          dt = this.CN.GetSchema("TABLES", new string[] { null, null, TableName });
          break;

        case DatabaseTypesEnum.Sqlite:
          dt = FindDataTable("select NAME from SQLITE_MASTER where type='table' and NAME='" + (TableName ?? "").Replace("'", "''") + "';");
          break;
      }
      if (dt.Rows.Count > 0) return true;
      return false;
    }

    /// <summary>
    /// Returns a string array containing all the columns names of a particular table
    /// </summary>
    /// <param name="tableName">the table whose columns are listed</param>
    /// <returns></returns>
    public List<string> GetAllColumns(string tableName)
    {
      if (isDisposed)
        throw new ObjectDisposedException("iAdo");

      DataTable dt = null;
      switch (this.DataSource.DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          dt = FindDataTable("Select Top 1 * from " + tableName);
          break;

        case DatabaseTypesEnum.Sqlite:
          dt = FindDataTable("Select * from " + tableName + " LIMIT 1");
          break;
      }

      List<string> columns = new List<string>();
      foreach (DataColumn dataColumn in dt.Columns)
        columns.Add(dataColumn.ColumnName);

      return columns;
    }

    /// <summary>
    /// Returns all the tables in the currently connected database
    /// </summary>
    /// <returns>a List of strings representing Table names</returns>
    public List<string> GetAllTables()
    {
      if (isDisposed)
        return new List<string>();

      switch (this.DataSource.DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          List<string> list = new List<string>();
          DataTable dt = FindDataTable("SELECT TABLE_NAME FROM information_schema.tables WHERE TABLE_TYPE='BASE TABLE'");
          foreach (DataRow dr in dt.Rows)
            list.Add(dr.ItemArray[0].ToString());
          return list;

        case DatabaseTypesEnum.Sqlite:
          List<string> list1 = new List<string>();
          DataTable dt1 = FindDataTable("select NAME from SQLITE_MASTER where type='table' order by NAME;");
          foreach (DataRow dr in dt1.Rows)
            list1.Add(dr.ItemArray[0].ToString());
          return list1;
      }
      return new List<string>();                 //If there was no match between DbTypesEnum and the case statement
    }
    #endregion

    #region ------------- General Static Methods -------------

    /// <summary>
    /// Formats a DateTime for the current database server
    /// </summary>
    /// <param name="dt">The DateTime object to be formated</param>
    /// <returns>Data formated string ready to be included in a sql query</returns>
    public string FormatFullDate(DateTime? dt = null) { return FormatFullDate(dt, this.DataSource.DatabaseType); }

    /// <summary>
    /// Formats a DateTime for the current database server
    /// </summary>
    /// <param name="dt">The DateTime object to be formated</param>
    /// <param name="DatabaseType">Type of database used</param>
    /// <returns>Data formated string ready to be included in a sql query</returns>
    public static string FormatFullDate(DateTime? dt, DatabaseTypesEnum DatabaseType = DatabaseTypesEnum.SqlServer)
    {
      switch (DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          return (dt != null ? "'" + ((DateTime)dt).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : "''");

        case DatabaseTypesEnum.Sqlite:
          return (dt != null ? "'" + ((DateTime)dt).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : "''");
      }
      return null;
    }

    /// <summary>
    /// Formats a Date value for the currently connected database
    /// </summary>
    /// <param name="dt">The DateTime object to be formated</param>
    /// <returns>Data formated string ready to be included in a sql query</returns>
    public string FormatSimpleDate(DateTime? dt) { return FormatSimpleDate(dt, this.DataSource.DatabaseType); }

    /// <summary>
    /// Formats a Date value for the currently connected database
    /// </summary>
    /// <param name="dt">The DateTime object to be formated</param>
    /// <param name="DatabaseType">Type of database used</param>
    /// <returns>Data formated string ready to be included in a sql query</returns>
    public static string FormatSimpleDate(DateTime? dt, DatabaseTypesEnum DatabaseType = DatabaseTypesEnum.SqlServer)
    {
      switch (DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          return (dt != null ? "'" + ((DateTime)dt).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'" : "''");

        case DatabaseTypesEnum.Sqlite:
          return (dt != null ? "'" + ((DateTime)dt).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'" : "''");
      }
      return null;
    }

    /// <summary>
    /// Formats a text as a unicode string literal for a sql query, doubling its quotes
    /// </summary>
    /// <param name="text">The text to be quoted</param>
    /// <returns>N'text', ready to be included in a sql query</returns>
    public static string FormatString(string text) { return "N'" + (text ?? "").Replace("'", "''") + "'"; }

    /// <summary>
    /// Formats a Decimal value for properly formatted output for the current datatabase for 
    /// example converts "Currency" columns as $ 12.345,67 instead of decimal 12.4567894
    /// </summary>
    /// <param name="DecimalColumnName">Name of the column to be formatted</param>
    /// <returns>the string version of the column, ready to be included in a sql query</returns>
    public string FormatSelectDecimal(string DecimalColumnName) { return FormatSelectDecimal(DecimalColumnName, this.DataSource.DatabaseType); }


    /// <summary>
    /// Formats a Decimal value for properly formatted output for a given datatabase for 
    /// example converts "Currency" columns as $ 12.345,67 instead of decimal 12.4567894
    /// </summary>
    /// <param name="DecimalColumnName">Name of the column to be formatted</param>
    /// <param name="DatabaseType">Type of database used in this instance of iAdo.dll </param>
    /// <returns>the string version of the column, ready to be included in a sql query</returns>
    public static string FormatSelectDecimal(string DecimalColumnName, DatabaseTypesEnum DatabaseType)
    {
      switch (DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          return ("Convert(Varchar, Cast(" + DecimalColumnName + " as money), -1)");

        case DatabaseTypesEnum.Sqlite:
          return ("printf('%.2f', " + DecimalColumnName + ")");
      }
      return null;
    }

    /// <summary>
    /// Formats a DateTime String value (in varchar) for properly formatted output in sql query results
    /// </summary>
    /// <param name="DateTimeColumnName">Name of the column to be formatted</param>
    /// <param name="DateTimeFormat">Predefined datetime format</param>
    /// <returns>the string version of the column, ready to be included in a sql query</returns>
    public static string FormatSelectDateTime(string DateTimeColumnName, DateTimeFormatEnum DateTimeFormat = DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS) { return FormatSelectDateTime(DateTimeColumnName, DateTimeFormat, DatabaseTypesEnum.SqlServer); }

    /// <summary>
    /// Formats a DateTime String value (in varchar) for properly formatted output in sql query results
    /// </summary>
    /// <param name="DateTimeColumnName">Name of the column to be formatted</param>
    /// <param name="DateTimeFormat">Predefined datetime format</param>
    /// <param name="DatabaseType">Type of database used</param>
    /// <returns>the string version of the column, ready to be included in a sql query</returns>
    public static string FormatSelectDateTime(string DateTimeColumnName, DateTimeFormatEnum DateTimeFormat, DatabaseTypesEnum DatabaseType)
    {
      switch (DatabaseType)
      {
        case DatabaseTypesEnum.SqlServer:
          switch (DateTimeFormat)
          {
            case DateTimeFormatEnum.yyyy_mm: return ("Convert(Varchar(7), " + DateTimeColumnName + ", 111)");                         //yyyy-mm
            case DateTimeFormatEnum.yyyy_mm_dd: return ("Convert(Varchar(10), " + DateTimeColumnName + ", 111)");                     //yyyy-mm-dd
            case DateTimeFormatEnum.HH_MM: return ("Convert(VarChar(5), " + DateTimeColumnName + ", 108)");                          //hh:mm 
            case DateTimeFormatEnum.HH_MM_SS: return ("Convert(VarChar(8), " + DateTimeColumnName + ", 108)");                       //hh:mm:ss
            case DateTimeFormatEnum.HH_MM_SS_NNN: return ("Convert(VarChar(12), " + DateTimeColumnName + ", 114)");                  //hh:mm:dd.xxn
            case DateTimeFormatEnum.yyyy_mm_dd_HH_MM: return ("Convert(VarChar(16), " + DateTimeColumnName + ", 121)");              //yyyy-mm-dd hh:mm
            case DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS: return ("Convert(VarChar(19), " + DateTimeColumnName + ", 121)");           //yyyy-mm-dd hh:mm:ss
            case DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS_NNN: return ("Convert(VarChar(23), " + DateTimeColumnName + ", 121)");        //yyyy-mm-dd hh:mm:dd.xxn
          }
          break;

        case DatabaseTypesEnum.Sqlite:
          switch (DateTimeFormat)
          {
            case DateTimeFormatEnum.yyyy_mm: return ("strftime('%Y-%m', " + DateTimeColumnName + ")");                           //yyyy-mm
            case DateTimeFormatEnum.yyyy_mm_dd: return ("strftime('%Y-%m-%d', " + DateTimeColumnName + ")");                    //yyyy-mm-dd
            case DateTimeFormatEnum.HH_MM: return ("strftime('%H:%M', " + DateTimeColumnName + ")");                             //hh:mm 
            case DateTimeFormatEnum.HH_MM_SS: return ("strftime('%H:%M:%S', " + DateTimeColumnName + ")");                      //hh:mm:ss
            case DateTimeFormatEnum.HH_MM_SS_NNN: return ("strftime('%H:%M:%f', " + DateTimeColumnName + ")");               //hh:mm:dd.xxn
            case DateTimeFormatEnum.yyyy_mm_dd_HH_MM_SS_NNN: return ("strftime('%Y-%m-%d %H:%M:%f', " + DateTimeColumnName + ")");                          //yyyy-mm-dd hh:mm:ss:dd.xxn
          }
          break;
      }

      return DateTimeColumnName;
    }

    /// <summary>
    /// Finds and returns TSQL databses indicated in the registry as instances in this PC
    /// </summary>
    /// <returns>A List containing Sql Server Instances</returns>
    public static List<string> GetSqlServerInstances()
    {
      List<string> Instances = new List<string>();

      var machineName = Environment.MachineName;
      RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
      using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
      {
        RegistryKey rk = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);
        if (rk != null)
        {
          foreach (var Instance in rk.GetValueNames())
          {
            Instances.Add((machineName + @"\" + Instance));
          }
        }
      }
      return Instances;
    }

    /// <summary>
    /// Creates a SqLite database with the option of a password
    /// </summary>
    /// <param name="FilePath">Full Path of database (ex. "c:\DbDirectory\SqlDb.dll</param>
    /// <param name="Password">The SQLite db password</param>
    /// <returns></returns>
    public static bool CreateSQLiteDb(string FilePath, string Password = "")
    {
      DbProviderFactory f = null;
      if (File.Exists(FilePath))
      {
        Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => MessageBox.Show("File: [" + FilePath + "] already exists")));
        return false;
      }

      try
      {
        //--By using the dll's "DLL Referenced" property as true, the dll reference path will appear in the "_bin" folder 
        f = DbProviderFactories.GetFactory("System.Data.SQLite");             //<-- This returns 0x806C0002, 'System.Data.XXX could not be loaded' if the dll not there')  ' evaluate here returned 0x80131524 : 'System.Data.SQLite' is not a registered .Net Framework Data Provider.')  
      }
      catch (DbException ex)
      {
        MessageBox.Show(ex.Message);
      }
      catch (Exception e)
      {
        switch (System.Runtime.InteropServices.Marshal.GetHRForException(e))
        {
          case -2147024809:
            MessageBox.Show("System.Data.SQLite not found in the App.config file under <DbProviderFactories> section\nYou can call \nIdeaAdo.AddSQLiteProvider();\nTo initialize the provider");
            return false;

          case -2146232062:
            MessageBox.Show("System.Data.XXX libraries not found in the application folder, the files are:\nSystem.Data.SQLite.dll and SQLite.Interop.dll");
            return false;

          default:
            MessageBox.Show(e.Message);
            return false;
        }
      }

      try
      {
        DbConnection c = f.CreateConnection();
        c.ConnectionString = "Data Source=" + FilePath + ";Version=3;" + (Password.Length > 0 ? "Password=" + Password + ";" : "");
        c.Open();
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// This code could be used to add a SQLite datatable to the App.config file when the software is initialized
    /// </summary>
    public static void AddSQLiteProvider()
    {
      try
      {
        var systemDataSet = ConfigurationManager.GetSection("system.data") as DataSet;
        systemDataSet.Tables[0].Rows.Add("SQLite Data Provider", ".NET Framework Data Provider for SQLite", "System.Data.SQLite", "System.Data.SQLite.SQLiteFactory, System.Data.SQLite");
      }
      catch (ConfigurationErrorsException ex)
      {
        MessageBox.Show("Error in AddSQLiteProvider\n" + ex.Message + "\n" + ex.ToString());
      }
      catch (System.Data.ConstraintException ex)
      {
        MessageBox.Show("Error in AddSQLiteProvider\n" + ex.Message + "\n" + ex.ToString());
      }
    }


    /// <summary>
    /// Given a SQL statement, identify tables
    /// </summary>
    /// <param name="SqlStatement">The sql Statement</param>
    /// <returns></returns>
    public static List<string> GetListOfTablesFromQuery(string SqlStatement)
    {
      List<string> TableList = new List<string>();
      foreach (Match itemMatch in Regex.Matches(SqlStatement, @"(?<=(?:FROM\s+|JOIN[\s|(]+|\.\.|\.dbo\.))(\w+)(?=[\s|:])", RegexOptions.IgnoreCase | RegexOptions.Multiline))
      {
        if (!TableList.Exists((e) => e.Equals(itemMatch.ToString()))) //<-- if not already listed
          TableList.Add(itemMatch.ToString());
      }
      return TableList;
    }

    #endregion

    #region ------------- SQLite Methods -------------

    /// <summary>
    /// Calls the Vacuum procedure on this database, Combines all the spaces, reorganizes the tables, etc.
    /// </summary>
    public bool CompactSQLiteDb()
    {
      if (this.DataSource.DatabaseType != DatabaseTypesEnum.Sqlite)
      {
        MessageBox.Show("CompactSQLiteDb on apply for SQLite Databases");
        return false;
      }
      try
      {
        Execute("Vacuum;");
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion

    #region ------------- dDipose pattern implementation -------------

    #region IDisposable Members

    void IDisposable.Dispose()
    {
      this.CloseConnection();
      if (this.CN != null)
        this.CN.Dispose();

      // Dispose of unmanaged resources.
      Dispose(true);

      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to
      // take this object off the finalization queue
      // and prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);

    }

    protected virtual void Dispose(bool disposing)
    {
      if (!isDisposed)
        if (disposing)
        {
          if (this.CN != null)
          {
            this.CN.Dispose();
          }
        }
      isDisposed = true;
    }
    #endregion

    #endregion

  }
}
