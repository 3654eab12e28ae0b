using System;

namespace DataBase
{
    /// <summary>
    /// Extension of the DBException class specifically to handle database connection exceptions.
    /// </summary>
    public class DBConnectException : DBException
    {
        /// <summary>
        /// Protected variable to contain the server providing the connection error.
        /// </summary>
        private string dbsServer = "";
        /// <summary>
        /// Protected variable to contin the host providing the connection error.
        /// </summary>
        private string sHost = "";
        /// <summary>
        /// Protected variable to contain the username for the attempted connection.
        /// </summary>
        private string sUsername = "";
        /// <summary>
        /// Protected variable to contain a mask of the password used in the attempted connection.
        /// </summary>
        private string sPassword = "";

        /// <summary>
        /// Constructor to allow for inner exceptions.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        /// <param name="Error">The error type of this exception.</param>
        public DBConnectException(string Message, Exception Ex, DBError Error)
            : base(Message, Ex, Error)
        {

        }

        /// <summary>
        /// Constructor for performing a wrap on an inner exception.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        public DBConnectException(string Message, Exception Ex)
            : base(Message, Ex)
        {

        }

        /// <summary>
        /// Constructor to throw a simple exception.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        public DBConnectException(string Message)
            : base(Message)
        {

        }

        /// <summary>
        /// Internal function to set the server for the exception.
        /// </summary>
        internal void SetDBServer(string Server)
        {
            // These setters are internal, so only code in this assembly can fill in the connection
            // context; outside callers see empty strings unless it does.
            dbsServer = Server;
        }

        /// <summary>
        /// Internal function to set the host for the exception.
        /// </summary>
        internal void SetHost(string Host)
        {
            sHost = Host;
        }

        /// <summary>
        /// Internal function to set the username for the exception.
        /// </summary>
        internal void SetUsername(string Username)
        {
            // Empty by default; the field starts as "" and not null, so readers need not check for
            // null.
            sUsername = Username;
        }

        /// <summary>
        /// Internal function to set the password for the exception.
        /// </summary>
        internal void SetPassword(string Password)
        {
            // Only a mask is kept, so the credential does not live on in the exception.
            sPassword = string.IsNullOrEmpty(Password) ? "" : "********";
        }

        /// <summary>
        /// Property containing the server of the attempted database connection.
        /// </summary>
        public string Server
        {
            get
            {
                return dbsServer;
            }
        }

        /// <summary>
        /// Property containing the host of the attempted database connection.
        /// </summary>
        public string Host
        {
            get
            {
                return sHost;
            }
        }

        /// <summary>
        /// Property containing the username of the attempted database connection.
        /// </summary>
        public string Username
        {
            get
            {
                return sUsername;
            }
        }

        /// <summary>
        /// Property containing a mask of the password of the attempted database connection, empty
        /// when none was given.
        /// </summary>
        public string Password
        {
            get
            {
                return sPassword;
            }
        }
    }
}
