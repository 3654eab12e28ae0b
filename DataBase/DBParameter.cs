using System;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// A query parameter that wraps the provider specific parameter of a DBCommon object.
    /// </summary>
    public class DBParameter
    {
        /// <summary>
        /// Private value for the name as the caller gave it, such as "@id".
        /// </summary>
        private string sParameterName = "";
        /// <summary>
        /// Private value for the database independent data type.
        /// </summary>
        private DBDataType dbdtDataType = DBDataType.VarChar;
        /// <summary>
        /// Private value for the database object that created this parameter.
        /// </summary>
        private DBCommon dbcParent = null;
        /// <summary>
        /// Private value for the provider parameter, whose name carries the provider prefix.
        /// </summary>
        private IDbDataParameter idbdpInner = null;

        /// <summary>
        /// Property with the parameter name as the caller gave it.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return sParameterName;
            }
            set
            {
                sParameterName = value;
            }
        }
        /// <summary>
        /// Property with the parameter value.
        /// </summary>
        public object Value
        {
            get
            {
                return idbdpInner.Value;
            }
            set
            {
                idbdpInner.Value = value;
            }
        }
        /// <summary>
        /// Property with the table column this parameter stands for in auto queries.
        /// </summary>
        public string SourceColumn
        {
            get
            {
                return idbdpInner.SourceColumn;
            }
            set
            {
                idbdpInner.SourceColumn = value;
            }
        }
        /// <summary>
        /// Property with the parameter direction.
        /// </summary>
        public ParameterDirection Direction
        {
            get
            {
                return idbdpInner.Direction;
            }
            set
            {
                idbdpInner.Direction = value;
            }
        }
        /// <summary>
        /// Property with the data type, handed on to the provider parameter.
        /// </summary>
        public DBDataType DBDataType
        {
            get
            {
                return dbdtDataType;
            }
            set
            {
                dbdtDataType = value;
                dbcParent.UpdateParameter(sParameterName, "DBDataType", value);
            }
        }
        /// <summary>
        /// Property with the database object that created this parameter.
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
        /// <summary>
        /// Property with the provider specific parameter.
        /// </summary>
        internal IDbDataParameter InnerParameter
        {
            get
            {
                return idbdpInner;
            }
            set
            {
                idbdpInner = value;
            }
        }
    }
}
