using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using TORVODEX.Logging;
using System.Text.RegularExpressions;

namespace DataBase
{
    /// <summary>
    /// Abstract utility class that holds common functionality between database access types.
    /// </summary>
    public abstract class DBCommon
    {
        /// <summary>
        /// Definition of event syntax for internal exception handler.
        /// </summary>
        public event CommandExceptionDelegate CommandError;

        /// <summary>
        /// Protected variable to contain the common command framework object for the data layer.
        /// </summary>
        internal ConnectionBuffer cbBuffer = null;
        /// <summary>
        /// Protected value to contain the command string.
        /// </summary>
        protected StringBuilder sbCommandBuffer = null;
        /// <summary>
        /// Protected value for the last auto-generated primary key from a command.
        /// </summary>
        protected ulong ulLastAutoID = 0;
        /// <summary>
        /// Protected value for a collection of Parameter objects.
        /// </summary>
        protected DBParameterCollection dbpcParameters = null;
        /// <summary>
        /// Protected value for a logger instance.
        /// </summary>
        protected CompositeLogger lComposite = null;
        /// <summary>
        /// Protected value for the string buffer used by the logger.
        /// </summary>
        protected StringBuilder sbLoggerBuffer = null;
        /// <summary>
        /// Protected value to determine what query types, if any, should be logged.
        /// </summary>
        protected DBQueryType dbqtLogType = DBQueryType.Unknown;
        /// <summary>
        /// Protected value to contain the parameter prefix value.
        /// </summary>
        protected string sParameterPrefix = "";
        /// <summary>
        /// Protected value for the number of rows affected by an insert, update or delete.
        /// </summary>
        protected int iRowsAffected = 0;
        /// <summary>
        /// Protected value for an active transaction.
        /// </summary>
        protected DBTransaction dbtTransaction = null;
        /// <summary>
        /// Protected value for determining whether update keys should be discovered during auto queries.
        /// </summary>
        protected bool bAutoDiscoverUpdateKeys = false;
        /// <summary>
        /// Shared list of connection buffers.
        /// </summary>
        internal static List<ConnectionBuffer> __conBuffer = new List<ConnectionBuffer>();
        /// <summary>
        /// Protected value for the number of connection buffer references this instance holds.
        /// </summary>
        protected uint iReferences = 0;

        /// <summary>
        /// Common constructor to instantiate critical components of the common object instance.
        /// </summary>
        internal DBCommon()
        {
            // Every instance creates its own composite logger. File children are added later
            // through AddLogger.
            SortedList slParams = new SortedList();
            slParams["subject"] = "Database Query Error";
            slParams["from"] = "dblibrary@mail.example";
            lComposite = new CompositeLogger("DB Query Log", slParams);
            sbCommandBuffer = new StringBuilder();
            sbLoggerBuffer = new StringBuilder();
            dbpcParameters = new DBParameterCollection();
            // The back-reference lets the collection call into this object to create and remove
            // provider parameters.
            dbpcParameters.ParentDBObject = this;
        }

        /// <summary>
        /// Common destructor to guarantee a close on connection.
        /// </summary>
        ~DBCommon()
        {
            try
            {
                // Releases only the references this instance still holds on the connection buffer,
                // which may be shared with other instances when DBProvider.Singleton is set. Any
                // failure is swallowed, because an exception thrown from a finalizer would end the
                // process.
                while (iReferences > 0) Disconnect();
            }
            catch
            {
                // Avoid any fatal errors
            }
        }

        /// <summary>
        /// Method to add a file handle to the logger.
        /// </summary>
        public void AddLogger(string Path, DBQueryType Type)
        {
            if (Path == null || Path == "")
            {
                // The reported parameter name is "Name" even though the argument is Path.
                throw new ArgumentException("Paramater must not be null or empty", "Name");
            }
            // This replaces the logging mask rather than adding to it. Each call also adds another
            // file child to the logger.
            dbqtLogType = Type;
            lComposite.AddChild("File", Path, LogBucket.LogInfo);
        }

        /// <summary>
        /// Common method to create a new database transaction.
        /// </summary>
        public DBTransaction BeginTransaction()
        {
            // Going through the Transaction property attaches the new transaction to the shared
            // command, so later Execute calls run inside it.
            Transaction = new DBTransaction(cbBuffer.Connection.BeginTransaction());
            return Transaction;
        }

        /// <summary>
        /// Common method to create a new database transaction with the specified isolation level.
        /// </summary>
        public DBTransaction BeginTransaction(IsolationLevel Level)
        {
            Transaction = new DBTransaction(cbBuffer.Connection.BeginTransaction(Level));
            return Transaction;
        }

        /// <summary>
        /// Common method to change the database of an active connection.
        /// </summary>
        public void ChangeDatabase(string Database)
        {
            try
            {
                cbBuffer.Connection.ChangeDatabase(Database);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
        }

        /// <summary>
        /// Method to initiate a database connection.
        /// </summary>
        /// <exception cref="DBConnectException">An explicit exception type to determine an issue with the connection itself.</exception>
        public void Connect()
        {
            iReferences++;
            cbBuffer.Connect();
        }

        /// <summary>
        /// Method to terminate a database connection.
        /// </summary>
        public void Disconnect()
        {
            if (iReferences > 0) iReferences--;
            cbBuffer.Disconnect();
        }

        /// <summary>
        /// Common method to perform some automation for deleting certain records based on the provided parameters collection.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>The number of rows affected.</returns>
        public int ExecuteAutoDelete(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("Table cannot be empty");
            }
            DBParameterCollection dbpcUpdate = Parameters.GetUpdateKeys(Table);

            // Clear the command buffer.
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            // The table name and column names are joined into the SQL text as they are. Only the
            // values are sent as parameters.
            sbCommandBuffer.Append("DELETE FROM " + Table);

            // When no update keys are found, no WHERE clause is added and every row in the table
            // is deleted.
            if (dbpcUpdate.Count > 0)
            {
                sbCommandBuffer.Append(" WHERE ");
                int idx = 0;
                foreach (DBParameter def in dbpcUpdate)
                {
                    if (def.SourceColumn == null || def.SourceColumn == "")
                    {
                        // Source column not set.
                        throw new DBException("Source Column can not be empty");
                    }
                    // An example result is "DELETE FROM t WHERE id = @id AND k = @k".
                    sbCommandBuffer.Append(idx == 0 ? def.SourceColumn + " = " + def.ParameterName : " AND " + def.SourceColumn + " = " + def.ParameterName);
                    idx++;
                }
            }
            // This runs on the shared command, so every parameter in Parameters is sent, not only
            // the key parameters.
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Common method to perform some automation for inserting new records based on the provided parameters collection.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="DBException">The table was not provided, or the parameters collection has issues.</exception>
        public int ExecuteAutoInsert(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("You must specify a database table");
            }

            // Clear the command buffer.
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            int idx = 0;
            // First, build the columns being input
            sbCommandBuffer.Append("INSERT INTO " + Table + " ( ");
            // Every parameter becomes a column, in collection order. The second loop must visit
            // the same order so that each column lines up with its value.
            foreach (DBParameter param in Parameters)
            {
                if (string.IsNullOrEmpty(param.SourceColumn))
                {
                    // Source column not set.
                    throw new DBException("Parameter " + param.ParameterName + " does not have an associated column");
                }
                // With an empty collection this produces "INSERT INTO t (  ) VALUES (  )".
                if (idx > 0) sbCommandBuffer.Append(", ");
                sbCommandBuffer.Append(param.SourceColumn);
                idx++;
            }
            sbCommandBuffer.Append(" ) VALUES ( ");
            idx = 0;

            foreach (DBParameter param in Parameters)
            {
                if (idx > 0) sbCommandBuffer.Append(", ");
                sbCommandBuffer.Append(param.ParameterName);
                idx++;
            }
            sbCommandBuffer.Append(" )");
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Common method to perform some automation for selecting specific records based on the contents in the parameters collection.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>A DataTable containing the requested rows, or an empty table if none were found.</returns>
        public DataTable ExecuteAutoSelect(string Table)
        {
            // Clear the command buffer.
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            // Trim to table name in case it is schema specific.
            DBParameterCollection dbpcUpdate = Parameters.GetUpdateKeys(Table);
            // Only the last dotted part is used for the schema lookup. For "db.t", GetTableSchema
            // receives "t", while the query keeps "db.t".
            string[] pieces = Table.Split('.');
            // The schema-shaped table is filled next, so the column types come from the schema
            // rather than being inferred by the adapter.
            DataTable dtRequested = GetTableSchema(pieces[pieces.Length - 1]);

            sbCommandBuffer.Append("SELECT * FROM " + Table);
            if (dbpcUpdate.Count > 0)
            {
                sbCommandBuffer.Append(" WHERE ");
                int idx = 0;
                foreach (DBParameter def in dbpcUpdate)
                {
                    if (def.SourceColumn == null || def.SourceColumn == "")
                    {
                        // Source column not set.
                        throw new DBException("Source Column can not be empty");
                    }
                    sbCommandBuffer.Append(idx == 0 ? def.SourceColumn + " = " + def.ParameterName : " AND " + def.SourceColumn + " = " + def.ParameterName);
                    idx++;
                }
            }
            // Fill runs whatever is in the command buffer, so the buffer must hold the built
            // SELECT when this line is reached.
            Fill(dtRequested);
            return dtRequested;
        }

        /// <summary>
        /// Common method to perform some automation for updating records based on the provided parameters collection.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>The number of rows affected.</returns>
        /// <exception cref="DBException">The table was not provided, or the parameters collection has issues.</exception>
        public int ExecuteAutoUpdate(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("You must specify a database table");
            }

            // Clear the command buffer.
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            sbCommandBuffer.Append("UPDATE " + Table + " SET ");
            int idx = 0;
            // Key parameters go into the WHERE clause and every other parameter goes into SET. For
            // keys {@id}, the result is "UPDATE t SET a = @a WHERE id = @id".
            DBParameterCollection update = Parameters.GetUpdateKeys(Table);
            foreach (DBParameter param in Parameters)
            {
                if (param.SourceColumn == null || param.SourceColumn.Length == 0)
                {
                    // Source column not set.
                    throw new DBException("Parameter " + param.ParameterName + " does not have an associated column");
                }
                else if (!update.Contains(param.ParameterName))
                {
                    // If every parameter is a key, SET is left empty and the database rejects the
                    // statement.
                    sbCommandBuffer.Append((idx != 0 ? ", " : "") + param.SourceColumn + " = " + param.ParameterName);
                    idx++;
                }
            }

            // With no keys there is no WHERE clause, so every row is updated.
            if (update.Count > 0)
            {
                idx = 0;
                sbCommandBuffer.Append(" WHERE ");
                foreach (DBParameter search in update)
                {
                    sbCommandBuffer.Append((idx == 0 ? "" : " AND ") + search.SourceColumn + " = " + search.ParameterName);
                    idx++;
                }
            }
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Common method to create a new reader object from a database query.
        /// </summary>
        /// <returns>A disconnected database reader (if supported).</returns>
        public IDataReader ExecuteReader()
        {
            IDataReader r = null;
            // The query is logged before parameters are prepared and before it runs, so failed
            // queries are logged as well.
            LogCurrentQuery();
            PrepareCommand();
            // The command buffer is copied to the provider command only at execution time, so
            // CommandText can change freely beforehand.
            cbBuffer.Command.CommandText = CommandText;
            try
            {
                // Any reader returned keeps the possibly shared connection busy until the caller
                // closes it.
                r = cbBuffer.Command.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return r;
        }

        /// <summary>
        /// Common method to create a new reader object from a database query.
        /// </summary>
        /// <param name="Query">The query to be executed to return data to the datareader object.</param>
        /// <returns>A disconnected database reader (if supported).</returns>
        public IDataReader ExecuteReader(string Query)
        {
            CommandText = Query;
            return ExecuteReader();
        }

        /// <summary>
        /// Common method to create a new reader object from a database query.
        /// </summary>
        /// <param name="Behavior">The command behavior controlling the output results.</param>
        /// <returns>A disconnected database reader (if supported).</returns>
        public IDataReader ExecuteReader(CommandBehavior Behavior)
        {
            IDataReader r = null;
            LogCurrentQuery();
            PrepareCommand();
            cbBuffer.Command.CommandText = CommandText;
            try
            {
                r = cbBuffer.Command.ExecuteReader(Behavior);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return r;
        }

        /// <summary>
        /// Common method to fill a datatable from a command.
        /// </summary>
        /// <returns>A DataTable containing the results.</returns>
        public DataTable ExecuteDataTable()
        {
            DataTable requested = new DataTable();
            Fill(requested);
            return requested;
        }

        /// <summary>
        /// Common method to simplify the process of obtaining a data table object from a query command.
        /// </summary>
        /// <param name="Query">The query to execute.</param>
        /// <returns>A DataTable containing the results.</returns>
        public DataTable ExecuteDataTable(string Query)
        {
            CommandText = Query;
            return ExecuteDataTable();
        }

        /// <summary>
        /// Common method for executing a scalar query.
        /// </summary>
        /// <returns>An object of unknown type containing the requested value.</returns>
        public object ExecuteScalar()
        {
            LogCurrentQuery();
            PrepareCommand();
            // DBNull is the starting value only. ExecuteScalar itself returns null when there are
            // no rows.
            object objRetVal = System.DBNull.Value;
            try
            {
                // Unlike ExecuteReader, this does not copy CommandText to the provider command
                // here, so it relies on PrepareCommand to do that.
                objRetVal = cbBuffer.Command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return objRetVal;
        }

        /// <summary>
        /// Common method for executing a scalar query.
        /// </summary>
        /// <param name="Command">The command to execute.</param>
        /// <returns>An object of unknown type containing the requested value.</returns>
        public object ExecuteScalar(string Command)
        {
            CommandText = Command;
            return ExecuteScalar();
        }

        /// <summary>
        /// Common method to cause an update to the database backend without returning a reader.
        /// </summary>
        /// <returns>The number of rows affected by the specified query.</returns>
        public int ExecuteNonQuery()
        {
            LogCurrentQuery();
            PrepareCommand();
            try
            {
                iRowsAffected = cbBuffer.Command.ExecuteNonQuery();
                // Read right after execution and inside the try, so a failure while fetching the
                // auto number is also reported as a query error.
                ulLastAutoID = GetLastAutoNumber();
            }
            catch (DBException)
            {
                // A DBException from GetLastAutoNumber is passed on as it is rather than being
                // wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Common method to cause an update to the database backend.
        /// </summary>
        /// <param name="Query">The command to execute.</param>
        /// <returns>The number of rows affected by the specified query.</returns>
        public int ExecuteNonQuery(string Query)
        {
            CommandText = Query;
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Common method to return an iterable data container with results from a command.
        /// </summary>
        /// <param name="Set">The DataSet to fill.</param>
        /// <returns>Number of rows in the dataset.</returns>
        public int Fill(DataSet Set)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iCount = 0;
            try
            {
                iCount = cbBuffer.Adapter.Fill(Set);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iCount;
        }

        /// <summary>
        /// Common method to return an iterable data container with results from a command, and assign a table name in the container.
        /// </summary>
        /// <param name="Set">The dataset to hold the results.</param>
        /// <param name="TableName">The virtual table name inside the collection.</param>
        /// <returns>Number of rows in the dataset.</returns>
        public int Fill(DataSet Set, string TableName)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iCount = 0;
            try
            {
                // The cast is needed because IDataAdapter has no overloads that take a table name
                // or a DataTable. It throws if the provider's adapter does not derive from
                // DbDataAdapter.
                iCount = ((DbDataAdapter)cbBuffer.Adapter).Fill(Set, TableName);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iCount;
        }

        /// <summary>
        /// Common method to return an iterable data container with results from a command, and assign a table name in the container.
        /// </summary>
        /// <param name="Table">The DataTable to hold the results.</param>
        /// <returns>Count of records in the DataTable.</returns>
        public int Fill(DataTable Table)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iCount = 0;
            try
            {
                iCount = ((DbDataAdapter)cbBuffer.Adapter).Fill(Table);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iCount;
        }

        /// <summary>
        /// Common utility function used to check the count of records with a given key search value.
        /// </summary>
        public int GetKeyCount(string Table, string Key, object value)
        {
            int iCount = 0;
            // The fixed prefix keeps this temporary parameter apart from the caller's own, such as
            // @id. A caller parameter that already uses the same name collides with it.
            string Prefix = "pk_search_";
            Parameters.Add("@" + Prefix + Key, value);
            IDataReader r = null;
            this.CommandText = "SELECT count(*) FROM " + Table + " WHERE " + Key + " = @" + Prefix + Key;
            try
            {
                r = ExecuteReader();
                if (r.Read())
                {
                    // Converted, as a provider may return count(*) as a 64-bit integer.
                    iCount = Convert.ToInt32(r.GetValue(0));
                }
            }
            finally
            {
                // Even after a failure the reader is closed and later commands do not carry the
                // temporary parameter.
                if (r != null) r.Close();
                Parameters.RemoveAt("@" + Prefix + Key);
            }
            return iCount;
        }

        /// <summary>
        /// Utility method to determine what columns are available in a given table.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>A string collection containing the table's columns.</returns>
        public StringCollection GetTableColumns(string Table)
        {
            System.Collections.Specialized.StringCollection retVal = new System.Collections.Specialized.StringCollection();
            DataTable dt = GetTableSchema(Table);
            // The null check runs after GetTableSchema has already been called with the same
            // value, so it does not protect that call.
            if (Table != null)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    retVal.Add(dc.ColumnName);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Common method to update the database backend based on information in the command.
        /// </summary>
        /// <param name="Set">The DataSet containing modified data.</param>
        /// <returns>The number of rows affected.</returns>
        public int Update(DataSet Set)
        {
            foreach (DataTable dt in Set.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Each row state asks the subclass to build the matching adapter command.
                    // Every matching row repeats the call, so building more than once must do no
                    // harm.
                    switch (dr.RowState)
                    {
                        case DataRowState.Added:
                            {
                                SetCommand("insert");
                                break;
                            }
                        case DataRowState.Deleted:
                            {
                                SetCommand("delete");
                                break;
                            }
                        case DataRowState.Modified:
                            {
                                SetCommand("update");
                                break;
                            }
                    }
                }
            }
            int iCount = 0;
            try
            {
                iCount = cbBuffer.Adapter.Update(Set);
                // AcceptChanges runs only after the whole update succeeds, so on failure the row
                // states are kept and the update can be retried.
                Set.AcceptChanges();
                ulLastAutoID = GetLastAutoNumber();
                // The generated commands are cleared so that a later Update builds fresh ones and
                // does not reuse commands for a different table.
                cbBuffer.Adapter.InsertCommand = null;
                cbBuffer.Adapter.DeleteCommand = null;
                cbBuffer.Adapter.UpdateCommand = null;
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iCount;
        }

        /// <summary>
        /// Common method to update the database backend based on information in the command.
        /// </summary>
        /// <param name="Table">The DataTable containing modified rows.</param>
        /// <returns>The number of rows affected.</returns>
        public int Update(DataTable Table)
        {
            foreach (DataRow dr in Table.Rows)
            {
                switch (dr.RowState)
                {
                    case DataRowState.Added:
                        {
                            SetCommand("insert");
                            break;
                        }
                    case DataRowState.Deleted:
                        {
                            SetCommand("delete");
                            break;
                        }
                    case DataRowState.Modified:
                        {
                            SetCommand("update");
                            break;
                        }
                }

            }
            int iCount = 0;
            try
            {
                iCount = ((DbDataAdapter)cbBuffer.Adapter).Update(Table);
                // The order differs from the DataSet overload, but both take the auto number
                // before the commands are cleared.
                ulLastAutoID = GetLastAutoNumber();
                Table.AcceptChanges();
                cbBuffer.Adapter.InsertCommand = null;
                cbBuffer.Adapter.DeleteCommand = null;
                cbBuffer.Adapter.UpdateCommand = null;
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iCount;
        }

        #region Overridable methods
        protected abstract void PrepareCommand();
        protected abstract ulong GetLastAutoNumber();
        internal abstract ConnectionBuffer CreateBuffer(DBConfiguration Config);
        internal abstract string GetConnectionString(string ServerType, string Server, string Host, string Database, string Username, string Password);
        public abstract System.Data.DataTable GetTableSchema(string Table);
        public abstract ulong GenerateSequenceNumber(string Table);
        public abstract ulong GenerateSequenceNumber(string Table, string Column);
        public abstract System.Collections.Specialized.StringCollection GetEnumeration(string Table, string Column);
        protected abstract void SetCommand(string CommandType);
        /// <summary>
        /// Virtual method to return a macro trapped exception based on the problem.
        /// </summary>
        protected virtual DBQueryException GetSpecificException(Exception Ex)
        {
            DBQueryException retVal = new DBQueryException(Ex.Message, Ex);
            // Reads the provider command, so the recorded text is whatever was copied there last,
            // which may not be the current buffer.
            retVal.SetLastCommand(cbBuffer.Command.CommandText);
            retVal.SetConnectionType(ServerType);
            retVal.SetQueryType(GetQueryType());
            // Handlers run before the exception is thrown, and an exception thrown by a handler
            // takes its place.
            if (CommandError != null) CommandError(retVal, this);
            return retVal;
        }

        /// <summary>
        /// Method to log a command or stored procedure execution.
        /// </summary>
        protected void LogCurrentQuery()
        {
            string Command = "";
            // Text commands are always passed on to the mask check. A stored procedure is logged
            // only when its flag is set, and otherwise an empty string is checked.
            if (CommandType == CommandType.Text)
            {
                Command = CommandText;
            }
            else if (CommandType == CommandType.StoredProcedure && (dbqtLogType & DBQueryType.StoredProcedure) == DBQueryType.StoredProcedure)
            {
                Command = GetStoredProcedureString();
            }
            LogCurrentQuery(Command, true);
        }

        /// <summary>
        /// Method to log a user defined command.
        /// </summary>
        protected void LogCurrentQuery(string Command, bool replaceParams)
        {
            if (OKToLog())
            {
                sbLoggerBuffer.Remove(0, sbLoggerBuffer.Length);
                sbLoggerBuffer.Append(Command);
                if (replaceParams)
                {
                    foreach (DBParameter param in Parameters)
                    {
                        // Each parameter name is replaced in the logged text by its value in
                        // quotes. Because the replacement is plain text, @id also changes the
                        // start of @idx.
                        sbLoggerBuffer.Replace(param.ParameterName, "'" + param.Value + "'");
                    }
                }
                lComposite.Log(sbLoggerBuffer.ToString(), LogBucket.LogInfo);
            }
        }

        protected string GetQueryTypeString()
        {
            // Shares the logger buffer, so it must not be called while that buffer holds a log
            // line still being built.
            sbLoggerBuffer.Remove(0, sbLoggerBuffer.Length);
            string Command = CommandText;
            for (int x = 0; x < Command.Length; x++)
            {
                // The first word of the command, up to the first whitespace character, is taken as
                // the verb. For "select * from t", the result is "SELECT".
                if (Regex.IsMatch(Command[x].ToString(), @"\s")) break;
                sbLoggerBuffer.Append(Command[x]);
            }
            return sbLoggerBuffer.ToString().ToUpper();
        }

        protected virtual DBQueryType GetQueryType()
        {
            DBQueryType retVal = DBQueryType.Unknown;
            string QType = GetQueryTypeString();
            switch (QType)
            {
                case "SELECT":
                    {
                        retVal = DBQueryType.Select;
                        break;
                    }
                case "INSERT":
                    {
                        retVal = DBQueryType.Insert;
                        break;
                    }
                case "UPDATE":
                    {
                        retVal = DBQueryType.Update;
                        break;
                    }
                case "DELETE":
                    {
                        retVal = DBQueryType.Delete;
                        break;
                    }
            }
            return retVal;
        }

        /// <summary>
        /// Method to generate the pseudo command string in a stored procedure.
        /// </summary>
        protected string GetStoredProcedureString()
        {
            System.Text.StringBuilder sbRetVal = new System.Text.StringBuilder();
            int x = 0;
            foreach (DBParameter param in Parameters)
            {
                // Return-value parameters are listed before CALL, as in "@ret CALL proc( 'a', @out
                // )".
                if (param.Direction == ParameterDirection.ReturnValue)
                {
                    sbRetVal.Append(x == 0 ? param.ParameterName + " " : ", " + param.ParameterName + " ");
                    x++;
                }
            }

            // Here the command buffer holds the procedure name, not SQL text.
            sbRetVal.Append("CALL " + sbCommandBuffer.ToString() + "( ");
            x = 0;
            foreach (DBParameter param in Parameters)
            {
                if (param.Direction == ParameterDirection.Input)
                {
                    sbRetVal.Append(x == 0 ? "\'" + param.Value + "\'" : ", " + "\'" + param.Value + "\'");
                    x++;
                }
                else if (param.Direction != ParameterDirection.ReturnValue)
                {
                    sbRetVal.Append(x == 0 ? param.ParameterName : ", " + param.ParameterName);
                    x++;
                }
            }
            sbRetVal.Append(" )");
            return sbRetVal.ToString();
        }

        /// <summary>
        /// Method to determine if the query can be logged.
        /// </summary>
        protected virtual bool OKToLog()
        {
            bool retVal = false;
            DBQueryType qType = GetQueryType();
            // This passes when every bit of the query type is in the mask. Unknown is zero, so
            // unrecognised commands are always logged, even when the mask is Unknown.
            if ((qType & dbqtLogType) == qType)
            {
                retVal = true;
            }
            return retVal;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Internal method to create a new database connection.
        /// </summary>
        internal void Connect(DBConfiguration Config)
        {
            if (DBProvider.Singleton)
            {
                // The lock keeps the search and the add together when instances connect on
                // several threads.
                lock (ConBuffer)
                {
                    // Buffers are reused across instances. One is picked by matching the server name,
                    // or by a matching type where either host string contains the other.
                    foreach (ConnectionBuffer cb in ConBuffer)
                    {
                        // && binds tighter than ||, so the condition is (name match) OR (type match
                        // AND host overlap). Host matching is by substring, so "db1" also matches
                        // "db10".
                        if (!string.IsNullOrEmpty(cb.Server) && cb.Server == Config.Server || cb.Type == Config.Type && (cb.Host.IndexOf(Config.Host) > -1 || Config.Host.IndexOf(cb.Host) > -1))
                        {
                            cbBuffer = cb;
                            break;
                        }
                    }
                    // Assumes cbBuffer is still null, which holds only on the first Connect of this
                    // instance.
                    if (cbBuffer == null)
                    {
                        cbBuffer = CreateBuffer(Config);
                        ConBuffer.Add(cbBuffer);
                    }
                }
            }
            else
            {
                cbBuffer = CreateBuffer(Config);
            }
            bAutoDiscoverUpdateKeys = DBProvider.AutoDiscoverSearchKeys;
            Connect();
        }

        /// <summary>
        /// Internal method to create the database specific parameter for a parameter collection.
        /// </summary>
        internal DBParameter CreateParameter(string parameterName)
        {
            IDbDataParameter retObj = cbBuffer.Command.CreateParameter();
            // The first character of the given name is dropped and the provider prefix is put in
            // its place. With prefix "?", "@id" becomes "?id".
            retObj.ParameterName = sParameterPrefix + parameterName.Substring(1);
            DBParameter retVal = new DBParameter();
            retVal.InnerParameter = retObj;
            retVal.ParentDBObject = this;
            cbBuffer.Command.Parameters.Add(retObj);
            return retVal;
        }

        /// <summary>
        /// Internal method for removing a parameter object from the inner collection.
        /// </summary>
        internal virtual void RemoveParameter(string Name)
        {
            // Must use the same prefix rewrite as CreateParameter, or the lookup misses.
            cbBuffer.Command.Parameters.RemoveAt(sParameterPrefix + Name.Substring(1));
        }

        /// <summary>
        /// Method to remove a parameter from the underlying command collection.
        /// </summary>
        internal virtual void RemoveParameter(DBParameter Param)
        {
            foreach (IDbDataParameter idbdpCur in cbBuffer.Command.Parameters)
            {
                // Stops at the first match, as the enumeration may not go on past a removal. The
                // static Equals also compares null values.
                if (idbdpCur.ParameterName == sParameterPrefix + Param.ParameterName.Substring(1) && object.Equals(idbdpCur.Value, Param.Value))
                {
                    cbBuffer.Command.Parameters.Remove(idbdpCur);
                    break;
                }
            }
        }

        /// <summary>
        /// Internal method for updating the information for a parameter object.
        /// </summary>
        internal virtual void UpdateParameter(string Name, string Key, object Value)
        {
            IDbDataParameter obj = null;
            // Find the correct object
            if (Parameters.Contains(Name))
            {
                obj = (IDbDataParameter)cbBuffer.Command.Parameters[sParameterPrefix + Name.Substring(1)];
            }
            else
            {
                return;
            }
            switch (Key.ToLower())
            {
                case "parametername":
                    {
                        // Only renaming is applied; any other key is silently ignored.
                        obj.ParameterName = sParameterPrefix + ((string)Value).Substring(1);
                        break;
                    }
            }
        }

        /// <summary>
        /// Method to remove all entries from the parameters collection.
        /// </summary>
        internal void ClearParameters()
        {
            cbBuffer.Command.Parameters.Clear();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Property with a value determining if auto queries will discover rows with multiple key values.
        /// </summary>
        public bool AutoDiscoverSearchKeys
        {
            get
            {
                return bAutoDiscoverUpdateKeys;
            }
            set
            {
                bAutoDiscoverUpdateKeys = value;
            }
        }
        /// <summary>
        /// Property with the text contents of the underlying command.
        /// </summary>
        public string CommandText
        {
            get
            {
                return sbCommandBuffer.ToString();
            }
            set
            {
                // Setting this replaces the whole buffer, which also discards SQL built by the
                // Auto methods.
                sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
                sbCommandBuffer.Append(value);
            }
        }
        /// <summary>
        /// Property with the database command timeout value.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return cbBuffer.Command.CommandTimeout;
            }
            set
            {
                cbBuffer.Command.CommandTimeout = value;
            }
        }
        /// <summary>
        /// Property with the interpretable command type.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return cbBuffer.Command.CommandType;
            }
            set
            {
                cbBuffer.Command.CommandType = value;
            }
        }
        /// <summary>
        /// Protected property with the connection buffer system.
        /// </summary>
        internal static List<ConnectionBuffer> ConBuffer
        {
            get
            {
                // Created with the class, so threads that connect at once share one list.
                if (__conBuffer == null) __conBuffer = new List<ConnectionBuffer>();
                return __conBuffer;
            }
        }
        /// <summary>
        /// Property with the database engine specific connection value.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                return cbBuffer.Connection.State;
            }
        }
        /// <summary>
        /// Property with the database connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return cbBuffer.Connection.ConnectionString;
            }
        }
        /// <summary>
        /// Property to return a reference to the parameters collection.
        /// </summary>
        public DBParameterCollection Parameters
        {
            get
            {
                return dbpcParameters;
            }
        }
        /// <summary>
        /// Property with the latest auto-generated primary key if using an Insert statement.
        /// </summary>
        public ulong LastAutoID
        {
            get
            {
                return ulLastAutoID;
            }
        }
        /// <summary>
        /// Property with the number of rows affected by an insert, update or delete statement.
        /// </summary>
        public int RowsAffected
        {
            get
            {
                return iRowsAffected;
            }
        }
        /// <summary>
        /// Property with the server being used.
        /// </summary>
        public string Server
        {
            get
            {
                return cbBuffer.Server;
            }
        }
        /// <summary>
        /// Property with the server type being used.
        /// </summary>
        public string ServerType
        {
            get
            {
                return cbBuffer.Type;
            }
        }
        /// <summary>
        /// Property to retrieve and set a transaction object for the given command object.
        /// </summary>
        public DBTransaction Transaction
        {
            get
            {
                return dbtTransaction;
            }
            set
            {
                if (value == null)
                {
                    // Clearing the transaction here does not commit or roll it back.
                    cbBuffer.Command.Transaction = null;
                }
                else
                {
                    cbBuffer.Command.Transaction = value.InnerTransaction;
                }
                dbtTransaction = value;
            }
        }
        #endregion
    }
}
