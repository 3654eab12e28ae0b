using System;

namespace DataBase
{
    /// <summary>
    /// Extension of the DBException class that deals specifically with database commands (those that use DBCommon).
    /// </summary>
    public class DBQueryException : DBException
	{
        /// <summary>
        /// Protected variable to contain the last command to execute properly.
        /// </summary>
		private string sLastCommand = "";
        /// <summary>
        /// Protected variable to contain the type of query causing the error.
        /// </summary>
        private DBQueryType qtType = DBQueryType.Unknown;

        /// <summary>
        /// Constructor to allow for inner exceptions.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        /// <param name="Error">The error type of this exception.</param>
        public DBQueryException(string Message, Exception Ex, DBError Error)
            : base(Message, Ex, Error)
        {

        }

        /// <summary>
        /// Constructor for performing a wrap on an inner exception.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        public DBQueryException(string Message, Exception Ex)
            : base(Message, Ex)
        {

        }

        /// <summary>
        /// Internal function to assign the last command.
        /// </summary>
		internal void SetLastCommand(string Command)
		{
			// Receives the command text as it stood when the failure was caught, so it is the
			// failing command rather than the last one that ran.
			sLastCommand = Command;
		}

        /// <summary>
        /// Internal function to assign the query type.
        /// </summary>
        internal void SetQueryType(DBQueryType Type)
        {
            // Derived from the first word of the command text, so anything other than SELECT,
            // INSERT, UPDATE or DELETE is recorded as Unknown.
            qtType = Type;
        }

        /// <summary>
        /// Internal function to assign the error type.
        /// </summary>
        internal void SetError(DBError Error)
        {
            // Sets the base class error field after construction, once the provider error is known.
            dbeError = Error;
        }

        /// <summary>
        /// Property containing the query command value.
        /// </summary>
        public string LastCommand
        {
            get
            {
                return sLastCommand;
            }
        }

        /// <summary>
        /// Property containing the query type.
        /// </summary>
        public DBQueryType QueryType
        {
            get
            {
                return qtType;
            }
        }
    }
}
