using System;
using System.Data;
using DataBase;

namespace Example
{
    /// <summary>
    /// Inserts each name given on the command line as a row of the table "people", then prints
    /// every row. The statements go to the query log that DBConfig.xml names.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: mono Example.exe NAME [NAME ...]");
                return 1;
            }

            DBCommon db = DBProvider.GetDBObject("Example", "default", AppDomain.CurrentDomain.BaseDirectory);
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS people (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50))");
            db.Parameters.Add("@name", "").SourceColumn = "name";
            foreach (string name in args)
            {
                db.Parameters["@name"].Value = name;
                db.ExecuteAutoInsert("people");
                Console.WriteLine("Inserted " + name + " as " + db.LastAutoID);
            }

            db.Parameters.Clear();
            foreach (DataRow row in db.ExecuteDataTable("SELECT id, name FROM people ORDER BY id").Rows)
            {
                Console.WriteLine(row["id"] + "\t" + row["name"]);
            }
            db.Disconnect();
            return 0;
        }
    }
}
