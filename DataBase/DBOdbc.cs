#region Using Statements

using System;
using System.Data;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

#endregion

namespace DataBase
{
  /// <summary>
  /// Database helper class for ODBC databases
  /// </summary>
  public class DBOdbc : DBCommon
  {
    /// <summary>
    /// ODBC keeps the "@" prefix, and PrepareCommand performs no renaming.
    /// </summary>
    public DBOdbc() { sParameterPrefix = "@"; }
    #region Protected methods

    /// <summary>Returns a schema built to a table</summary>
    /// <param name="Table">Table to get the schema for</param>
    public override DataTable GetTableSchema( string Table )
      {
      // Resolve a possible fully qualified table name Schema.TableName
      var tableName = Table.Split( '.' );
      if( tableName.Length > 1 )
        {
        ChangeDatabase( tableName[0] );
        Table = tableName[tableName.Length - 1];
        }

      var tableSchema = new DataSet();
      tableSchema.Tables.Add( Table );
      // There is no row limit here, unlike the MySQL version, because LIMIT syntax is not portable
      // across ODBC drivers.
      cbBuffer.Adapter.SelectCommand.CommandText = "SELECT * FROM " + Table;

      try { ((System.Data.Odbc.OdbcDataAdapter)cbBuffer.Adapter).FillSchema( tableSchema, SchemaType.Source, Table ); }
      catch( System.Exception ex ) { throw GetSpecificException( ex ); }

      return tableSchema.Tables[0];
      }

    #region Public methods

    /// <summary>Generates a sequence number from a specified table in the database</summary>
    /// <param name="Table">The table to use that contains a sequence number column</param>
    public override ulong GenerateSequenceNumber( string Table )
      {
      throw new DBException( "The method or operation is not implemented." );
      }

    /// <summary>Generates a sequence number from a specified table in the database</summary>
    /// <param name="Table">The table to use that contains a sequence number column</param>
    /// <param name="Column">The column to use</param>
    public override ulong GenerateSequenceNumber( string Table, string Column )
      {
      throw new DBException( "The method or operation is not implemented." );
      }

    /// <summary>Returns an array of strings representing the valid values of an enumeration column</summary>
    /// <param name="Table">The table containing the enumeration column</param>
    /// <param name="Column">The name of the enumeration column</param>
    public override StringCollection GetEnumeration( string Table, string Column )
      {
      throw new DBException( "The method or operation is not implemented." );
      }
    #endregion

    #region Internal protected methods

    /// <summary>Returns the last automatically incremented ID for queries that match that criteria, as an unsigned integer</summary>
    protected override ulong GetLastAutoNumber()
      {
      var curCommandType = CommandType.Text;
      if( cbBuffer.Command.CommandType != CommandType.Text )
        {
        curCommandType = cbBuffer.Command.CommandType;
        cbBuffer.Command.CommandType = CommandType.Text;
        }

      ulong lastID = 0;
      // @@IDENTITY is read on the shared connection, so it must run right after the insert. Not
      // every ODBC driver supports it.
      cbBuffer.Command.CommandText = "SELECT @@IDENTITY";
      object value = null;
      try { value = cbBuffer.Command.ExecuteScalar(); }
      catch( System.Exception ex ) { cbBuffer.Command.CommandType = curCommandType; throw GetSpecificException( ex ); }
      // A NULL result, meaning no identity was produced, leaves 0 as the returned value.
      if( value != System.DBNull.Value )
        lastID = Convert.ToUInt64( value );

      cbBuffer.Command.CommandType = curCommandType;
      return lastID;
      }

    /// <summary>Returns the a command prepared to be executed by the DBMS</summary>
    protected override void PrepareCommand()
      {
      cbBuffer.Command.CommandText = CommandText;
      }

    /// <summary>Returns the query type if applicable</summary>
    protected override DBQueryType GetQueryType()
      {
      return base.GetQueryType();
      }
    #endregion

    #region Internal Methods

    /// <summary>Opens a specific connection using a command type</summary>
    /// <param name="CommandType">The command type (insert, update, etc.)</param>
    protected override void SetCommand( string CommandType )
      {
      var cbBuilder = (System.Data.Odbc.OdbcCommandBuilder)cbBuffer.Builder;
      switch( CommandType.ToLower() )
        {
        case "insert": cbBuffer.Adapter.InsertCommand = cbBuilder.GetInsertCommand(); break;
        case "update": cbBuffer.Adapter.UpdateCommand = cbBuilder.GetUpdateCommand(); break;
        case "delete": cbBuffer.Adapter.DeleteCommand = cbBuilder.GetDeleteCommand(); break;
        default: throw new DBException( "Unknown command type" );
        }
      }

    /// <summary>Creates a buffer to use while accessing the database</summary>
    /// <param name="Config">The configuration to use when creating the buffer</param>
    internal override ConnectionBuffer CreateBuffer( DBConfiguration Config )
      {
      var cbBuffer = new ConnectionBuffer();

      cbBuffer.Server = Config.Server;
      cbBuffer.Type = Config.Type;
      cbBuffer.Host = Config.Host;
      if( !String.IsNullOrEmpty( Config.ConnectionString ) )
        {
        cbBuffer.Connection = new System.Data.Odbc.OdbcConnection( Config.ConnectionString );
        }
      else
        cbBuffer.Connection = new System.Data.Odbc.OdbcConnection( GetConnectionString( Config.Type, Config.Server, Config.Host, Config.DefaultDatabase, Config.Username, Config.Password ) );
      cbBuffer.Command = new System.Data.Odbc.OdbcCommand();
      cbBuffer.Adapter = new System.Data.Odbc.OdbcDataAdapter();
      cbBuffer.Builder = new System.Data.Odbc.OdbcCommandBuilder();

      ((System.Data.Odbc.OdbcCommandBuilder)cbBuffer.Builder).DataAdapter = (System.Data.Odbc.OdbcDataAdapter)cbBuffer.Adapter;

      cbBuffer.Command.Connection = cbBuffer.Connection;
      cbBuffer.Adapter.SelectCommand = cbBuffer.Command;
      cbBuffer.Adapter.DeleteCommand = cbBuffer.Command;
      cbBuffer.Adapter.InsertCommand = cbBuffer.Command;
      cbBuffer.Adapter.UpdateCommand = cbBuffer.Command;

      return cbBuffer;
      }

    /// <summary>Returns a string to use for the connection</summary>
    /// <param name="ServerType">The type of database to connect to (MS/ODBC/MySql)</param>
    /// <param name="Server">A description or name for the server to connect against</param>
    /// <param name="Host">The host name for the server to connect against</param>
    /// <param name="Database">The default database to start with</param>
    /// <param name="Username">The username to use to connect with</param>
    /// <param name="Password">The password to sue to connect with</param>
    internal override string GetConnectionString( string ServerType, string Server, string Host, string Database, string Username, string Password )
      {
      var sbConnStr = new StringBuilder();
      // The driver name is wrapped in braces, which ODBC requires when the name contains spaces.
      if( DBProvider.Provider != null && DBProvider.Provider.Length > 0 ) sbConnStr.Append( "Driver={" + DBProvider.Provider + "};" );
      if( Username.Length > 0 ) sbConnStr.Append( "User ID=" + Username + ";" );
      if( Password.Length > 0 ) sbConnStr.Append( "Password=" + Password + ";" );
      if( Database.Length > 0 ) sbConnStr.Append( "Database=" + Database + ";" );
      if( !String.IsNullOrEmpty( DBProvider.Extensions ) ) sbConnStr.Append( "Extensions=" + DBProvider.Extensions + ";" );
      // Host is used as the Dbq data-source path, such as a database file, rather than a network
      // host.
      sbConnStr.Append( "Dbq={" + Host + "};" );
      // These keys are added only when asked for, since many ODBC drivers reject keys they do not
      // know.
      if( DBProvider.AdvancedConnectionOptions )
        {
        sbConnStr.Append( "Persist Security Info=" + (DBProvider.PersistSecurity ? "Yes" : "No") + ";" );
        sbConnStr.Append( "Integrated Security=" + (DBProvider.IntegratedSecurity ? "Yes" : "No") + ";" );
        sbConnStr.Append( "Pooling=" + (DBProvider.PoolConnections ? "true" : "false") + ";" );
        sbConnStr.Append( "Connection Timeout=" + DBProvider.ConnectionTimeOut + ";" );
        }

      return sbConnStr.ToString();
      }

    /// <summary>Updates a parameter collection with a new value</summary>
    /// <param name="Name">The name of the parameter to update</param>
    /// <param name="Key">The property key to set the value to</param>
    /// <param name="Value">The value to set on the key of the selected parameter</param>
    internal override void UpdateParameter( string Name, string Key, object Value )
      {
      base.UpdateParameter( Name, Key, Value );
      }

    #endregion

    #endregion
    }
}
