using System;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// Strongly typed collection of DBParameter objects that keeps the provider command's
    /// parameters in step with its own.
    /// </summary>
    public class DBParameterCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Private value for the database object that owns the collection.
        /// </summary>
        private DBCommon dbcParent = null;

        public DBParameterCollection() { }

        /// <summary>
        /// Property with the parameter of the given name, or null if there is none.
        /// </summary>
        public DBParameter this[string Name]
        {
            get
            {
                foreach (DBParameter param in this.List)
                {
                    if (param.ParameterName == Name) return param;
                }
                return null;
            }
        }

        /// <summary>
        /// Method to create a parameter on the owning database object and add it.
        /// </summary>
        /// <param name="Name">The parameter name, such as "@id".</param>
        /// <param name="Value">The parameter value.</param>
        /// <returns>The new parameter.</returns>
        public DBParameter Add(string Name, object Value)
        {
            DBParameter param = dbcParent.CreateParameter(Name);
            param.ParameterName = Name;
            param.Value = Value;
            this.List.Add(param);
            return param;
        }

        /// <summary>
        /// Method to determine whether a parameter of the given name is in the collection.
        /// </summary>
        public bool Contains(string Name)
        {
            return this[Name] != null;
        }

        /// <summary>
        /// Method to remove the parameter of the given name from the collection and the command.
        /// </summary>
        public void RemoveAt(string Name)
        {
            dbcParent.RemoveParameter(Name);
            this.List.Remove(this[Name]);
        }

        /// <summary>
        /// Method to collect the parameters whose source column is a primary key column of the table.
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <returns>A new collection, empty when key discovery is turned off.</returns>
        public DBParameterCollection GetUpdateKeys(string Table)
        {
            DBParameterCollection retVal = new DBParameterCollection();
            if (dbcParent.AutoDiscoverSearchKeys)
            {
                foreach (DataColumn dc in dbcParent.GetTableSchema(Table).PrimaryKey)
                {
                    foreach (DBParameter param in this.List)
                    {
                        if (param.SourceColumn == dc.ColumnName) retVal.List.Add(param);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Clearing the collection also clears the provider command's parameters.
        /// </summary>
        protected override void OnClear()
        {
            dbcParent.ClearParameters();
        }

        /// <summary>
        /// Property with the database object that owns the collection.
        /// </summary>
        internal DBCommon ParentDBObject
        {
            get
            {
                return dbcParent;
            }
            set
            {
                dbcParent = value;
            }
        }
    }
}
