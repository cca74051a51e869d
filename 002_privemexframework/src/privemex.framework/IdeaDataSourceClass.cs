using System;

namespace Privemex.Framework
{
  /// <summary>
  /// An object containing datasource eleemnts, used by IdeaAdo object
  /// A client program can insert its value in the properties if its own datase
  /// </summary>
  public class IdeaDataSourceClass
  {
    #region ------------- Variables -------------
    /// <summary>
      /// Database Type: Barracuda, Sqlite or SqlServer
      /// </summary>
    public DatabaseTypesEnum DatabaseType;
      /// <summary>
      /// (Barracuda Only) BarracudaAddress is the string to locate a Barracuda server and can contain both a 
      /// server name and port number i.e. 192.168.170.90 (no port) or 192.168.170.110:12272 for server name and port number separated by a colon 
      /// </summary>
      public string BarracudaAddress;
      /// <summary>
      /// (Barracuda Only) BarracudaAddress Port number
      /// </summary>
      public int BarracudaPort;
      /// <summary>
      /// (Barracuda Only) Connection time outin minutes
      /// </summary>
      public int BarracudaConnectionTimeout;
      /// <summary>
      /// (SqlServer Only) ServerName is the Database server
      /// </summary>
      public string ServerName;
      /// <summary>
      /// (SqlServer Only) UserName is SqlServer Logon User Name
      /// </summary>
      public string UserName;
      /// <summary>
      /// (SqlServer Only) UserName is SqlServer Logon password
      /// </summary>
      public string Password;
      /// <summary>
      /// Database name
      /// </summary>
      public string DatabaseName;
      /// <summary>
      /// (Sqlite Only) SQLite database ppath dbname.sqlite
      /// </summary>
      public string SqliteDbPath;
      /// <summary>
      /// (Sqlite Only) Sqlite database password
      /// </summary>
      public string SqlitePassword;
      /// <summary>
      /// Database provider, as in the "AppName".config file
      /// </summary>
      protected internal string DbProvider;
      /// <summary>
      /// Connection string, including server, dbname, password, etc
      /// </summary>
      protected internal string ConnectionString;
    #endregion
  }
}
