#region Using Statements

using System;
using System.Data;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using MySql.Data.MySqlClient;

#endregion

namespace DataBase
{
  /// <summary>
  /// Database helper class for MySql databases
  /// </summary>
  public class DBMySql : DBCommon
  {
    public DBMySql() { sParameterPrefix = "?"; }

    /// <summary>Returns a schema built to a table</summary>
    /// <param name="Table">Table to get the schema for</param>
    public override DataTable GetTableSchema( string Table )
      {
      // Resolve a possible fully qualified table name Schema.TableName
      var tableName = Table.Split( '.' );
      // Only the first segment is treated as the database and only the last as the table, so
      // "a.b.c" switches to database "a" and reads table "c". The database switch persists on the
      // shared connection after this call returns.
      if( tableName.Length > 1 )
        {
        ChangeDatabase( tableName[0] );
        Table = tableName[tableName.Length - 1];
        }

      var tableSchema = new DataSet();
      tableSchema.Tables.Add( Table );
      // LIMIT 1 keeps the server from sending the whole table, since FillSchema needs only the
      // column metadata. The table name is concatenated without quoting, so it must be a plain
      // identifier.
      cbBuffer.Adapter.SelectCommand.CommandText = "SELECT * FROM " + Table + " LIMIT 1";

      try { ((MySqlDataAdapter)cbBuffer.Adapter).FillSchema( tableSchema, SchemaType.Source, Table ); }
      catch( System.Exception ex ) { throw GetSpecificException( ex ); }

      // The DataSet holds only the table added above, so index 0 is the table named by Table.
      return tableSchema.Tables[0];
      }

    #region Public methods

    /// <summary>Generates a sequence number from a specified table in the database</summary>
    /// <param name="Table">The table to use that contains a sequence number column</param>
    public override ulong GenerateSequenceNumber( string Table ) { return GenerateNextSequence( Table, "idnum" ); }

    /// <summary>Generates a sequence number from a specified table in the database</summary>
    /// <param name="Table">The table to use that contains a sequence number column</param>
    /// <param name="Column">The column to use</param>
    public override ulong GenerateSequenceNumber( string Table, string Column )
      {
      return GenerateNextSequence( Table, Column );
      }

    /// <summary>Returns an array of strings representing the valid values of an enumeration column</summary>
    /// <param name="Table">The table containing the enumeration column</param>
    /// <param name="Column">The name of the enumeration column</param>
    public override StringCollection GetEnumeration( string Table, string Column )
      {
      if( Table == null || Column == null )
        throw new DBException( "Neither table nor column can be null" );

      if( Table.Length == 0 || Column.Length == 0 )
        throw new DBException( "Neither table nor column can be empty" );

      var values = new StringCollection();
      string type = "";

      // Lets use the DESCRIBE command to get information about this column
      CommandText = "DESCRIBE " + Table + " `" + Column.Replace( "`", "``" ) + "`";
      var dtRecords = ExecuteDataTable();
      // With no matching row, or a null Type, either the table or the column is unknown; the
      // message cannot tell which.
      if( dtRecords.Rows.Count == 0 || dtRecords.Rows[0]["Type"].Equals( System.DBNull.Value ) )
        throw new DBException( "Table [" + Table + "] or Column [" + Column + "] was not found" );

      var row = dtRecords.Rows[0];
      type = (string)row["Type"];
      // Only the all-lower and all-upper prefixes are recognised, so a mixed-case type such as
      // "Enum(" falls through to the "not a recognized enumeration" error.
      if( type.StartsWith( "enum" ) || type.StartsWith( "ENUM" ) || type.StartsWith( "set" ) || type.StartsWith( "SET" ) )
        {
        if( type.StartsWith( "enum" ) || type.StartsWith( "ENUM" ) )
          {
          type = type.Replace( "enum(", "" );
          type = type.Replace( "ENUM(", "" );
          }
        else if( type.StartsWith( "set" ) || type.StartsWith( "SET" ) )
          {
          type = type.Replace( "set(", "" );
          type = type.Replace( "SET(", "" );
          }

        // This strips every ')' and quote anywhere in the type string, not only the outer ones.
        // For example "enum('a','b')" becomes "a,b", which splits into "a" and "b". A value that
        // itself contains a comma, quote or parenthesis therefore comes out split or altered.
        type = type.Replace( ")", "" );
        type = type.Replace( "'", "" );
        var enumerationValues = type.Split( ",".ToCharArray() );
        foreach( var value in enumerationValues )
          values.Add( value );
        }
      else
        throw new DBException( "Column [" + Column + "] is not a recognized enumeration" );

      return values;
      }
    #endregion

    #region Protected methods

    /// <summary>Returns the last automatically incremented ID for queries that match that criteria, as an unsigned integer</summary>
    protected override ulong GetLastAutoNumber()
      {
      var curCommandType = CommandType.Text;
      // The shared command may have been left as a stored-procedure call, so it is switched to
      // Text for the SELECT and switched back afterwards.
      if( cbBuffer.Command.CommandType != CommandType.Text )
        {
        curCommandType = cbBuffer.Command.CommandType;
        cbBuffer.Command.CommandType = CommandType.Text;
        }

      ulong lastID = 0;
      MySqlDataReader IDReader = null;
      // This overwrites the shared command text, so any statement the caller had prepared on this
      // command is lost.
      cbBuffer.Command.CommandText = "SELECT LAST_INSERT_ID()";
      try
        {
        try { IDReader = (MySqlDataReader)cbBuffer.Command.ExecuteReader(); }
        catch( System.Exception ex ) { throw GetSpecificException( ex ); }
        // LAST_INSERT_ID() is per connection, so this must run on the same connection and right
        // after the statement that set it. The result stays 0 if no row comes back.
        if( IDReader.Read() ) lastID = IDReader.GetUInt64( 0 );
        }
      finally
        {
        // Also after a failure, so the connection is free and the command type is restored.
        if( IDReader != null ) IDReader.Close();

        cbBuffer.Command.CommandType = curCommandType;
        }
      return lastID;
      }

    /// <summary>Generates a sequential number capable of producing very unique numbers</summary>
    /// <param name="Table">The table where the sequence number series is to be followed</param>
    /// <param name="Column">The column containing the sequence number (too bad identity was already used up...)</param>
    protected ulong GenerateNextSequence( string Table, string Column )
      {
      if( Table == null || Table.Length == 0 ) throw new DBException( "Table can not be null or empty" );
      if( Column == null || Column.Length == 0 ) throw new DBException( "Column can not be nul or empty" );

      // LAST_INSERT_ID(expr) stores the incremented value as this connection's last id. LastAutoID
      // can then read it back without a separate SELECT, which another session's update could
      // race. For example, if the column holds 41, the column becomes 42 and 42 is returned. This
      // increments the column in every row of the table, so the table is expected to hold a single
      // row.
      // The statement replaces whatever the command buffer held before.
      CommandText = "UPDATE " + Table +
        " SET " + Column + " = LAST_INSERT_ID( " + Column + " + 1 )";
      ExecuteNonQuery();

      return LastAutoID;
      }

    /// <summary>Returns a specific DBMS Exception</summary>
    /// <param name="Ex">The generic exception that was returned by the DBMS</param>
    protected override DBQueryException GetSpecificException( System.Exception Ex )
      {
      // The base exception is built first, and only the error kind is overridden for MySQL server
      // errors. Other exceptions keep whatever the base set.
      var dbEx = base.GetSpecificException( Ex );

      // Capture the error code from the exception
      if( Ex is MySqlException )
        {
        // MySQL server error numbers are mapped to the common DBError kinds. Any number not listed
        // here maps to Unknown.
        switch( (MySqlErrorCode)((MySqlException)Ex).Number )
          {
          case MySqlErrorCode.DuplicateKeyEntry: dbEx.SetError( DBError.DuplicateKeyEntry ); break;
          case MySqlErrorCode.DuplicateKeyName: dbEx.SetError( DBError.DuplicateKeyName ); break;
          case MySqlErrorCode.DuplicateKey: dbEx.SetError( DBError.DuplicateKeyName ); break;
          case MySqlErrorCode.KeyNotFound: dbEx.SetError( DBError.KeyNotFound ); break;
          case MySqlErrorCode.HostNotPrivileged: dbEx.SetError( DBError.HostNotPrivileged ); break;
          case MySqlErrorCode.PacketTooLarge: dbEx.SetError( DBError.PacketSize ); break;
          case MySqlErrorCode.PasswordNoMatch: dbEx.SetError( DBError.PasswordNoMatch ); break;
          case MySqlErrorCode.PasswordNotAllowed: dbEx.SetError( DBError.PasswordNotAllowed ); break;
          case MySqlErrorCode.AnonymousUser: dbEx.SetError( DBError.Unknown ); break;
          default: dbEx.SetError( DBError.Unknown ); break;
          }
        }

      return dbEx;
      }

    /// <summary>Returns the query type if applicable</summary>
    protected override DBQueryType GetQueryType()
      {
      var queryType = base.GetQueryType();

      // MySQL-only statement keywords are checked only when the common classifier did not
      // recognise the statement.
      if( queryType == DBQueryType.Unknown )
        {
        switch( GetQueryTypeString() )
          {
          case "DESCRIBE":
          case "DESC":   queryType = DBQueryType.Describe; break;
          case "SHOW":   queryType = DBQueryType.Show; break;
          case "EXPLAIN": queryType = DBQueryType.Explain; break;
          case "REPLACE": queryType = DBQueryType.Replace; break;
          case "LOCK":    queryType = DBQueryType.Lock; break;
          case "UNLOCK":  queryType = DBQueryType.Unlock; break;
          case "CALL":    queryType = DBQueryType.StoredProcedure; break;
          }
        }

      return queryType;
      }

    /// <summary>Returns the a command prepared to be executed by the DBMS</summary>
    protected override void PrepareCommand()
      {
      // Each parameter's leading prefix character is replaced with "?" inside the command text.
      // For example, "@id" becomes "?id". A parameter name that is a prefix of another, such as
      // @id and @idx, would also rewrite part of the longer name.
      if( Parameters.Count > 0 )
        foreach( DBParameter parameter in Parameters )
          sbCommandBuffer.Replace( parameter.ParameterName, sParameterPrefix + parameter.ParameterName.Substring( 1 ) );

      cbBuffer.Command.CommandText = CommandText;
      }

    /// <summary>Translates a column type from a DataBase.DBDataType value to the MySQL specific type</summary>
    /// <param name="Param">The parameter to use to find the type set</param>
    protected MySqlDbType GetHelperType( DBParameter Param )
      {
      // VarChar is the result for any DBDataType not listed below.
      var type = MySqlDbType.VarChar;
      switch( Param.DBDataType )
        {
        case DBDataType.AnsiString:
        case DBDataType.AnsiStringFixedLenth:
        case DBDataType.Xml:
        case DBDataType.String:
        case DBDataType.StringFixedLength:
        // All string-like kinds, Xml included, are sent as VarString.
        case DBDataType.VarString: type = MySqlDbType.VarString; break;
        case DBDataType.Binary: type = MySqlDbType.Blob; break;
        case DBDataType.Boolean: type = MySqlDbType.Bit; break;
        case DBDataType.Byte: type = MySqlDbType.Byte; break;
        case DBDataType.Date: type = MySqlDbType.Date; break;
        case DBDataType.DateTime: type = MySqlDbType.DateTime; break;
        case DBDataType.Decimal: type = MySqlDbType.Decimal; break;
        case DBDataType.Double: type = MySqlDbType.Double; break;
        case DBDataType.Enum: type = MySqlDbType.Enum; break;
        case DBDataType.Float: type = MySqlDbType.Float; break;
        case DBDataType.Geometry: type = MySqlDbType.Geometry; break;
        case DBDataType.Int16: type = MySqlDbType.Int16; break;
        case DBDataType.Int24: type = MySqlDbType.Int24; break;
        case DBDataType.Int32: type = MySqlDbType.Int32; break;
        case DBDataType.Int64: type = MySqlDbType.Int64; break;
        case DBDataType.LongBinary: type = MySqlDbType.LongBlob; break;
        case DBDataType.MediumBinary: type = MySqlDbType.MediumBlob; break;
        case DBDataType.NewDecimal: type = MySqlDbType.NewDecimal; break;
        case DBDataType.Set: type = MySqlDbType.Set; break;
        case DBDataType.Time: type = MySqlDbType.Time; break;
        case DBDataType.TimeStamp: type = MySqlDbType.Timestamp; break;
        case DBDataType.TinyBinary: type = MySqlDbType.TinyBlob; break;
        case DBDataType.UByte: type = MySqlDbType.UByte; break;
        case DBDataType.UInt16: type = MySqlDbType.UInt16; break;
        case DBDataType.UInt24: type = MySqlDbType.UInt24; break;
        case DBDataType.UInt32: type = MySqlDbType.UInt32; break;
        case DBDataType.UInt64: type = MySqlDbType.UInt64; break;
        case DBDataType.VarChar: type = MySqlDbType.VarChar; break;
        case DBDataType.Year: type = MySqlDbType.Year; break;
        }

      return type;
      }
    #endregion

    #region Internal Methods

    /// <summary>Opens a specific connection using a command type</summary>
    /// <param name="CommandType">The command type (insert, update, etc.)</param>
    protected override void SetCommand( string CommandType )
      {
      var cbBuilder = (MySqlCommandBuilder)cbBuffer.Builder;
      // The builder generates insert, update and delete commands from the adapter's current
      // SelectCommand, so a select must have been set first.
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

      // An explicit connection string wins, and the separate host and credential fields are then
      // ignored for the connection.
      if( !String.IsNullOrEmpty( Config.ConnectionString ) )
        {
        cbBuffer.Connection = new MySqlConnection( Config.ConnectionString );
        }
      else
        cbBuffer.Connection = new MySqlConnection( GetConnectionString( Config.Type, Config.Server, Config.Host, Config.DefaultDatabase, Config.Username, Config.Password ) );

      cbBuffer.Command = new MySqlCommand();
      cbBuffer.Adapter = new MySqlDataAdapter();
      cbBuffer.Builder = new MySqlCommandBuilder();

      ((MySqlCommandBuilder)cbBuffer.Builder).DataAdapter = (MySqlDataAdapter)cbBuffer.Adapter;

      cbBuffer.Command.Connection = cbBuffer.Connection;
      // All four adapter commands start out as the same shared command object. SetCommand later
      // replaces one of them with a builder-generated command.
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
      sbConnStr.Append( "Host=" + Host + ";" );
      // Username, Password and Database must not be null, because .Length is read directly. An
      // empty value leaves that key out. Values are not escaped, so a ';' inside one would break
      // the string.
      if( Username.Length > 0 )
        sbConnStr.Append( "Username=" + Username + ";" );
      if( Password.Length > 0 )
        sbConnStr.Append( "Password=" + Password + ";" );
      if( Database.Length > 0 )
        sbConnStr.Append( "Database=" + Database + ";" );
      sbConnStr.Append( "Pooling=" + (DBProvider.PoolConnections ? "true" : "false") + ";" );
      sbConnStr.Append( "Connection Timeout=" + DBProvider.ConnectionTimeOut + ";" );
      return sbConnStr.ToString();
      }

    /// <summary>Updates a parameter collection with a new value</summary>
    /// <param name="Name">The name of the parameter to update</param>
    /// <param name="Key">The property key to set the value to</param>
    /// <param name="Value">The value to set on the key of the selected parameter</param>
    internal override void UpdateParameter( string Name, string Key, object Value )
      {
      base.UpdateParameter( Name, Key, Value );

      // Get a reference to the parameter object
      MySqlParameter param = null;
      // The command's parameter is looked up under the "?" prefix that replaced the caller's first
      // character. An unknown name returns quietly after the base update.
      if( Parameters.Contains( Name ) ) param = ((MySqlParameterCollection)cbBuffer.Command.Parameters)[sParameterPrefix + Name.Substring( 1 )];
      else return;

      switch( Key.ToLower() )
        {
        case "mysqldbtype": param.MySqlDbType = (MySqlDbType)Value; break;
        case "isnullable": param.IsNullable = (bool)Value; break;
        case "dbdatatype": param.MySqlDbType = GetHelperType( Parameters[Name] ); break;
        // Accepted but deliberately has no effect here.
        case "isunsigned": break;
        }
      }

    #endregion
    }
}
