/*
 * Tests for the DataBase library, run against the MySQL servers and one ODBC source that
 * DBConfig.xml describes in the test output directory. Each test gets a connected DBCommon from
 * DBProvider.GetDBObject, rebuilds its own table with Table, and reads rows back in insertion
 * order with Names. Parameters stay on the DBCommon object between calls, so helpers clear them
 * before and after use to keep one statement's parameters out of the next. Tests that change
 * DBProvider's static settings restore the defaults in finally blocks.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DataBase;
using Xunit;

// DBProvider's settings and the shared connection list are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DataBaseTests
{
    /// <summary>
    /// Passed as the Path argument of GetDBObject, so the configuration file is found next to the
    /// test assembly.
    /// </summary>
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Each call builds a new DBCommon through DBProvider; D11 relies on this to get two objects
    /// for the same server.
    /// </summary>
    static DBCommon Main() { return DBProvider.GetDBObject("Main", "Test", Dir); }

    static void Table(DBCommon db, string name)
    {
        // Dropping first gives each run an empty table whose id starts at 1, which the LastAutoID
        // values 1 and 2 in D3 depend on.
        db.ExecuteNonQuery("DROP TABLE IF EXISTS " + name);
        db.ExecuteNonQuery("CREATE TABLE " + name + " (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(20))");
    }

    static void Insert(DBCommon db, string table, params string[] names)
    {
        foreach (string n in names)
        {
            // Add always appends to the list, so without this Clear each pass would put another
            // "@name" on the collection and on the command.
            db.Parameters.Clear();
            db.Parameters.Add("@name", n);
            db.ExecuteNonQuery("INSERT INTO " + table + " (name) VALUES (@name)");
        }
        // Leaves the collection empty for the caller, so later statements such as the select in
        // Names run without a leftover "@name".
        db.Parameters.Clear();
    }

    static string[] Names(DBCommon db, string table)
    {
        // Rows come back ordered by the auto increment id, which is insertion order, and each name
        // cell is cast to string.
        return db.ExecuteDataTable("SELECT name FROM " + table + " ORDER BY id").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
    }

    // UTF-16LE lines, read while the logger still holds the file open.
    internal static string ReadLog(string path)
    {
        // FileShare.ReadWrite is the share mode that lets this open succeed alongside the logger's
        // own write handle.
        using (var s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var r = new StreamReader(s, Encoding.Unicode)) return r.ReadToEnd();
    }

    [Fact]
    public void D1_ConnectsFromConfigFile()
    {
        // GetDBObject connects before returning, so the object must already be open here.
        DBCommon db = DBProvider.GetDBObject("Main", "DeFault", Dir);
        Assert.IsType<DBMySql>(db);
        Assert.Equal(ConnectionState.Open, db.ConnectionState);

        // Host and user of "Logged" are wrong: its ConnectionString is what connects.
        DBCommon logged = DBProvider.GetDBObject("Logged", "Test", Dir);
        Table(logged, "d1");
        // A fresh value of 20 characters, the column's width, so the match below cannot come from
        // an earlier run's line.
        string name = Guid.NewGuid().ToString("N").Substring(0, 20);
        Insert(logged, "d1", name);
        Names(logged, "d1");
        // GetDBObject names the log file from the configured location, the server name and ".log";
        // the insert appears with its value in place of @name, and the missing select shows that
        // the configured query types leave selects out.
        string log = ReadLog(Path.Combine("logs", "Logged.log"));
        Assert.Contains("INSERT INTO d1 (name) VALUES ('" + name + "')", log);
        Assert.DoesNotContain("SELECT name FROM d1", log);
    }

    [Fact]
    public void D1_ConfigErrors()
    {
        // A missing file, an unknown environment and an unknown server must all fail as
        // DBConnectException, as must a type other than mysql or odbc, which the switch in
        // DBProvider rejects before any connection attempt.
        Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("Main", "Test", Path.Combine(Dir, "missing")));
        Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("Main", "Nowhere", Dir));
        Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("Nothing", "Test", Dir));
        Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("BadType", "Test", Dir));
        // GetDBObject checks Active before creating any object and tags that exception with
        // DBError.InactiveServer.
        Assert.Equal(DBError.InactiveServer, Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("Inactive", "Test", Dir)).Error);

        // A failed connect is rewrapped: the catch copies server, host and username onto the new
        // exception and keeps the provider's MySqlException as InnerException.
        DBConnectException ex = Assert.Throws<DBConnectException>(() => DBProvider.GetDBObject("BadLogin", "Test", Dir));
        Assert.Equal("BadLogin", ex.Server);
        Assert.Equal("127.0.0.1", ex.Host);
        Assert.Equal("dbtest", ex.Username);
        Assert.DoesNotContain("wrong", ex.Password);
        Assert.IsType<MySql.Data.MySqlClient.MySqlException>(ex.InnerException);
    }

    [Fact]
    public void D2_ConnectsFromValues()
    {
        // Both settings go into the connection string built from values; the finally puts back the
        // defaults 15 and true for the tests that follow.
        DBProvider.PoolConnections = false;
        DBProvider.ConnectionTimeOut = 9;
        try
        {
            DBCommon db = DBProvider.GetDBObject("mysql", "Values", "127.0.0.1", "dbtest", "dbtest", "dbtest");
            Assert.Equal(ConnectionState.Open, db.ConnectionState);
            // Server is the alpha name given to GetDBObject, not the host address.
            Assert.Equal("Values", db.Server);
            // The provider writes the string back in its own spelling.
            Assert.Equal("server=127.0.0.1;user id=dbtest;database=dbtest;pooling=False;connectiontimeout=9", db.ConnectionString);
        }
        finally
        {
            DBProvider.PoolConnections = true;
            DBProvider.ConnectionTimeOut = 15;
        }
    }

    [Fact]
    public void D3_RunsSqlWithParameters()
    {
        DBCommon db = Main();
        Table(db, "d3");
        db.Parameters.Add("@name", "ann");
        Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO d3 (name) VALUES (@name)"));
        Assert.Equal(1, db.RowsAffected);
        // The first row of a freshly created table gets id 1, returned as an unsigned long.
        Assert.Equal(1UL, db.LastAutoID);
        // Value writes straight through to the provider parameter, so the same parameter now
        // carries "bob": the insert gets id 2 and the scalar finds bob's id.
        db.Parameters["@name"].Value = "bob";
        db.ExecuteNonQuery("INSERT INTO d3 (name) VALUES (@name)");
        Assert.Equal(2UL, db.LastAutoID);
        Assert.Equal(2, Convert.ToInt32(db.ExecuteScalar("SELECT id FROM d3 WHERE name = @name")));

        // The type set through DBDataType reaches the provider parameter: "5" goes out as a number.
        db.Parameters.Add("@v", "5");
        // A new parameter keeps the VarChar default type, so the string comes back unchanged.
        Assert.IsType<string>(db.ExecuteScalar("SELECT @v"));
        // The setter stores the type and then calls UpdateParameter on the parent, keyed by the
        // caller's name "@v".
        db.Parameters["@v"].DBDataType = DBDataType.Int32;
        Assert.Equal(5, db.ExecuteScalar("SELECT @v"));
        Assert.True(db.Parameters.Contains("@v"));
        // RemoveAt takes the parameter off the command first and then off the list, found through
        // the name indexer, which afterwards returns null.
        db.Parameters.RemoveAt("@v");
        Assert.False(db.Parameters.Contains("@v"));
        Assert.Null(db.Parameters["@v"]);
        db.Parameters.Add("@v", 6);

        // Clear empties the command too, so the same name can be added again.
        db.Parameters.Clear();
        db.Parameters.Add("@name", "ann");
        using (IDataReader r = db.ExecuteReader("SELECT id FROM d3 WHERE name = @name"))
        {
            Assert.True(r.Read());
            Assert.Equal(1, r.GetInt32(0));
        }
        // The overload without text runs the command text set by the call before, so ann's row is
        // read again.
        using (IDataReader r = db.ExecuteReader())
        {
            Assert.True(r.Read());
        }
        db.CommandText = "SELECT name FROM d3 ORDER BY id";
        // The table holds two rows, but SingleRow lets the reader return only the first.
        using (IDataReader r = db.ExecuteReader(CommandBehavior.SingleRow))
        {
            Assert.True(r.Read());
            Assert.False(r.Read());
        }
        // Each call without SQL reuses the CommandText set above and reports 2, the row count of
        // d3.
        Assert.Equal(2, db.ExecuteDataTable().Rows.Count);
        DataSet ds = new DataSet();
        Assert.Equal(2, db.Fill(ds));
        Assert.Equal(2, db.Fill(ds, "named"));
        Assert.Equal(2, ds.Tables["named"].Rows.Count);
        DataTable dt = new DataTable();
        Assert.Equal(2, db.Fill(dt));
        Assert.Equal("bob", dt.Rows[1]["name"]);
    }

    [Fact]
    public void D4_AutoQueriesFindRowsByPrimaryKey()
    {
        DBCommon db = Main();
        Table(db, "d4");
        // SourceColumn ties each parameter to a column; the auto queries build their statements
        // from the table name and these columns.
        db.Parameters.Add("@id", 5).SourceColumn = "id";
        db.Parameters.Add("@name", "ann").SourceColumn = "name";
        Assert.Equal(1, db.ExecuteAutoInsert("d4"));
        db.Parameters["@id"].Value = 6;
        db.ExecuteAutoInsert("d4");
        // The update changes only row 6: GetUpdateKeys picks @id because id is the primary key, so
        // one row is affected.
        db.Parameters["@name"].Value = "bob";
        Assert.Equal(1, db.ExecuteAutoUpdate("d4"));

        // A name qualified by database is accepted; the key filter on @id = 6 returns just bob's
        // row.
        DataTable dt = db.ExecuteAutoSelect("dbtest.d4");
        Assert.Equal(1, dt.Rows.Count);
        Assert.Equal("bob", dt.Rows[0]["name"]);
        Assert.Equal(1, db.ExecuteAutoDelete("d4"));
        // Deleting by key removes row 6, which leaves ann at id 5.
        Assert.Equal(new[] { "ann" }, Names(db, "d4"));

        Assert.Throws<DBException>(() => db.ExecuteAutoInsert(""));
        Assert.Throws<DBException>(() => db.ExecuteAutoUpdate(""));
        Assert.Throws<DBException>(() => db.ExecuteAutoDelete(""));
        // This parameter has no SourceColumn, and with it on the list insert and update are
        // expected to throw.
        db.Parameters.Add("@loose", 1);
        Assert.Throws<DBException>(() => db.ExecuteAutoInsert("d4"));
        Assert.Throws<DBException>(() => db.ExecuteAutoUpdate("d4"));
    }

    [Fact]
    public void D4_WithoutKeyDiscoveryEveryRowMatches()
    {
        DBCommon db = Main();
        Table(db, "d4b");
        Insert(db, "d4b", "ann", "bob");
        // With discovery off, GetUpdateKeys returns an empty collection, so select and delete have
        // no key filter and both rows match although @id is 1.
        db.AutoDiscoverSearchKeys = false;
        db.Parameters.Add("@id", 1).SourceColumn = "id";
        Assert.Equal(2, db.ExecuteAutoSelect("d4b").Rows.Count);
        Assert.Equal(2, db.ExecuteAutoDelete("d4b"));
    }

    [Fact]
    public void D5_SavesChangedTables()
    {
        DBCommon db = Main();
        Table(db, "d5");
        Insert(db, "d5", "ann", "bob");
        DataTable dt = db.ExecuteDataTable("SELECT * FROM d5");
        dt.Rows[0]["name"] = "amy";
        dt.Rows[1].Delete();
        dt.Rows.Add(null, "cy");
        // Three changes go back: one modified row, one deleted row and one added row whose null id
        // is left to the auto increment.
        Assert.Equal(3, db.Update(dt));
        Assert.Equal(new[] { "amy", "cy" }, Names(db, "d5"));

        DataSet ds = new DataSet();
        db.CommandText = "SELECT * FROM d5";
        db.Fill(ds);
        ds.Tables[0].Rows[0]["name"] = "dee";
        ds.Tables[0].Rows[1].Delete();
        // Fill and Update both work from the CommandText set above; one modification and one
        // deletion make 2.
        Assert.Equal(2, db.Update(ds));
        Assert.Equal(new[] { "dee" }, Names(db, "d5"));
    }

    [Fact]
    public void D6_Transactions()
    {
        DBCommon db = Main();
        Table(db, "d6");
        db.BeginTransaction();
        Insert(db, "d6", "ann");
        // DBTransaction has no commit or rollback of its own, so the test ends it through
        // InnerTransaction and then clears the Transaction property itself.
        db.Transaction.InnerTransaction.Rollback();
        db.Transaction = null;
        Assert.Empty(Names(db, "d6"));

        DBTransaction t = db.BeginTransaction(IsolationLevel.ReadCommitted);
        Assert.Same(t, db.Transaction);
        Insert(db, "d6", "bob");
        t.InnerTransaction.Commit();
        db.Transaction = null;
        // Reading through a new object, on its own connection while Singleton is false, shows that
        // the commit is visible outside this object.
        Assert.Equal(new[] { "bob" }, Names(Main(), "d6"));
    }

    [Fact]
    public void D7_StoredProcedures()
    {
        DBCommon db = Main();
        db.ExecuteNonQuery("DROP PROCEDURE IF EXISTS d7");
        db.ExecuteNonQuery("CREATE PROCEDURE d7(IN a INT, OUT b INT) SET b = a + 1");
        db.CommandType = CommandType.StoredProcedure;
        db.CommandText = "d7";
        db.Parameters.Add("@a", 4);
        // The output parameter starts with a null value; after the call it holds a + 1, that is 4
        // + 1 = 5.
        DBParameter b = db.Parameters.Add("@b", null);
        b.Direction = ParameterDirection.Output;
        db.ExecuteNonQuery();
        Assert.Equal(5, Convert.ToInt32(b.Value));
    }

    [Fact]
    public void D8_SchemaHelpers()
    {
        DBCommon db = Main();
        db.ExecuteNonQuery("DROP TABLE IF EXISTS d8");
        // The ENUM and SET columns serve GetEnumeration, and idnum and other both start at 41 from
        // the same parameter.
        db.ExecuteNonQuery("CREATE TABLE d8 (id INT PRIMARY KEY, e ENUM('a','b'), s SET('x','y'), idnum INT, other INT)");
        db.Parameters.Add("@n", 41);
        db.ExecuteNonQuery("INSERT INTO d8 VALUES (1, 'a', 'x', @n, @n)");

        db.ChangeDatabase("information_schema");
        Assert.Equal("information_schema", db.ExecuteScalar("SELECT DATABASE()"));
        // The schema is read from dbtest even though the current database is information_schema,
        // and afterwards the connection is on dbtest.
        DataTable schema = db.GetTableSchema("dbtest.d8");
        Assert.Equal("dbtest", db.ExecuteScalar("SELECT DATABASE()"));
        Assert.Equal("id", schema.PrimaryKey.Single().ColumnName);
        Assert.Equal(new[] { "id", "e", "s", "idnum", "other" }, db.GetTableColumns("d8").Cast<string>());
        // One row has id 1.
        Assert.Equal(1, db.GetKeyCount("d8", "id", 1));

        Assert.Equal(new[] { "a", "b" }, db.GetEnumeration("d8", "e").Cast<string>());
        Assert.Equal(new[] { "x", "y" }, db.GetEnumeration("d8", "s").Cast<string>());
        // A column that is neither ENUM nor SET, a null table and an empty column name all throw
        // DBException.
        Assert.Throws<DBException>(() => db.GetEnumeration("d8", "other"));
        Assert.Throws<DBException>(() => db.GetEnumeration(null, "e"));
        Assert.Throws<DBException>(() => db.GetEnumeration("d8", ""));

        // After an earlier statement, the sequence update still runs on its own.
        Assert.Equal(42UL, db.GenerateSequenceNumber("d8"));
        // The first call raised idnum from 41 to 42, the value checked below; naming "other"
        // raises that column from 41 to 42 in the same way.
        Assert.Equal(42UL, db.GenerateSequenceNumber("d8", "other"));
        Assert.Equal(42, db.ExecuteScalar("SELECT idnum FROM d8"));
    }

    [Fact]
    public void D9_FailingSqlThrowsQueryException()
    {
        DBCommon db = Main();
        Table(db, "d9");
        Exception raised = null;
        // The handler gets the same exception that is thrown, along with the object that ran the
        // command.
        db.CommandError += (ex, source) => { raised = ex; Assert.Same(db, source); };
        DBQueryException e = Assert.Throws<DBQueryException>(() => db.ExecuteNonQuery("SELEC 1"));
        Assert.Same(e, raised);
        Assert.Equal("SELEC 1", e.LastCommand);
        Assert.Equal("MySql", e.ConnectionType);

        db.Parameters.Add("@id", 1);
        db.ExecuteNonQuery("INSERT INTO d9 (id) VALUES (@id)");
        // Running the same insert again breaks the primary key, which the exception reports as
        // DuplicateKeyEntry on an Insert; LastCommand shows the text as sent, with the provider
        // prefix "?" in place of "@".
        e = Assert.Throws<DBQueryException>(() => db.ExecuteNonQuery());
        Assert.Equal(DBError.DuplicateKeyEntry, e.Error);
        Assert.Equal(DBQueryType.Insert, e.QueryType);
        Assert.Equal("INSERT INTO d9 (id) VALUES (?id)", e.LastCommand);
    }

    [Fact]
    public void D10_LogsQueriesInTheMask()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        DBCommon db = Main();
        db.ExecuteNonQuery("DROP PROCEDURE IF EXISTS d10p");
        db.ExecuteNonQuery("CREATE PROCEDURE d10p(IN a VARCHAR(9), OUT b INT) SET b = LENGTH(a)");
        Table(db, "d10");
        // The mask admits only inserts and stored procedures, so the select in Names is left out
        // of the file.
        db.AddLogger(dir + "\\q.log", DBQueryType.Insert | DBQueryType.StoredProcedure);
        Insert(db, "d10", "ann");
        Names(db, "d10");
        db.CommandType = CommandType.StoredProcedure;
        db.CommandText = "d10p";
        db.Parameters.Add("@a", "abc");
        db.Parameters.Add("@b", null).Direction = ParameterDirection.Output;
        db.ExecuteNonQuery();

        string[] lines = ReadLog(Path.Combine(dir, "q.log")).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, lines.Length);
        Assert.EndsWith("] DB Query Log INSERT INTO d10 (name) VALUES ('ann')", lines[0]);
        // The procedure call is logged as CALL with the values written in, the output parameter as
        // an empty string.
        Assert.EndsWith("] DB Query Log CALL d10p( 'abc', '' )", lines[1]);
    }

    [Fact]
    public void D11_SingletonSharesTheConnection()
    {
        // With Singleton set, both objects share one connection: the first Disconnect leaves it
        // open while the other object still uses it, the second closes it for both, and Connect
        // reopens it for both.
        DBProvider.Singleton = true;
        try
        {
            DBCommon a = Main();
            DBCommon b = Main();
            a.Disconnect();
            Assert.Equal(ConnectionState.Open, a.ConnectionState);
            b.Disconnect();
            Assert.Equal(ConnectionState.Closed, a.ConnectionState);
            b.Connect();
            Assert.Equal(ConnectionState.Open, a.ConnectionState);

            // An instance that has let go of its reference and is collected leaves the others open.
            Thread t = new Thread(() => Main().Disconnect());
            t.Start();
            t.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(ConnectionState.Open, b.ConnectionState);
        }
        finally
        {
            DBProvider.Singleton = false;
        }
    }

    [Fact]
    public void D12_Odbc()
    {
        // The ODBC object supports parameters marked by "?", schema reads, table updates and
        // transactions, but the enumeration and sequence helpers are expected to throw.
        DBCommon db = DBProvider.GetDBObject("Odbc", "Test", Dir);
        Assert.IsType<DBOdbc>(db);
        db.ExecuteNonQuery("DROP TABLE IF EXISTS d12");
        db.ExecuteNonQuery("CREATE TABLE d12 (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(20))");
        db.Parameters.Add("@name", "ann");
        db.ExecuteNonQuery("INSERT INTO d12 (name) VALUES (?)");
        Assert.Equal(1UL, db.LastAutoID);
        db.Parameters.Clear();
        Assert.Equal("id", db.GetTableSchema("d12").PrimaryKey.Single().ColumnName);

        DataTable dt = db.ExecuteDataTable("SELECT * FROM d12");
        dt.Rows[0]["name"] = "bob";
        dt.Rows.Add(null, "cy");
        Assert.Equal(2, db.Update(dt));

        db.BeginTransaction();
        db.ExecuteNonQuery("DELETE FROM d12");
        db.Transaction.InnerTransaction.Rollback();
        db.Transaction = null;
        Assert.Equal(new[] { "bob", "cy" }, Names(db, "d12"));

        Assert.Throws<DBException>(() => db.GetEnumeration("d12", "name"));
        Assert.Throws<DBException>(() => db.GenerateSequenceNumber("d12"));
        Assert.Throws<DBException>(() => db.GenerateSequenceNumber("d12", "id"));
    }
}
