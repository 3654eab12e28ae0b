using System;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// Wrapper around the provider transaction started by DBCommon.BeginTransaction.
    /// </summary>
    public class DBTransaction
    {
        /// <summary>
        /// Private value for the provider specific transaction.
        /// </summary>
        private IDbTransaction idbtTransaction = null;

        /// <summary>
        /// Constructor to wrap a transaction opened on the provider connection.
        /// </summary>
        /// <param name="Transaction">The provider transaction.</param>
        internal DBTransaction(IDbTransaction Transaction)
        {
            idbtTransaction = Transaction;
        }

        /// <summary>
        /// Property with the provider transaction, used to commit or roll back.
        /// </summary>
        public IDbTransaction InnerTransaction
        {
            get
            {
                return idbtTransaction;
            }
        }
    }
}
