using System;
using System.Data.Common;

namespace DataBase
{
    /// <summary>
    /// A general purpose Exception class to handle Database exceptions.
    /// </summary>
    public class DBException : DbException
	{
        /// <summary>
        /// Protected variable to contain the name of the data layer timem triggering the exception.
        /// </summary>
		protected string dbtConnectionType;
        /// <summary>
        /// Protected variable to contain the error type.
        /// </summary>
		protected DBError dbeError = DBError.Unknown;

        /// <summary>
        /// Constructor to allow for inner exceptions.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        /// <param name="Error">The error type of this exception.</param>
		public DBException(string Message, Exception Ex, DBError Error)
			: base(Message, Ex)
		{
			dbeError = Error;
		}

        /// <summary>
        /// Constructor for performing a wrap on an inner exception.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        /// <param name="Ex">The exception being wrapped in the new one.</param>
        public DBException(string Message, Exception Ex)
            : base(Message, Ex)
        {

        }

        /// <summary>
        /// Constructor to throw a simple exception.
        /// </summary>
        /// <param name="Message">The message text of the exception.</param>
        public DBException(string Message)
            : base(Message)
        {

        }

        /// <summary>
        /// Internal function to mark the original connection architecture type in the exception.
        /// </summary>
        /// <param name="Type">The end point specific value.</param>
		internal void SetConnectionType(string Type)
		{
			// Set after construction rather than passed in, so the constructors stay the same for
			// every subclass.
			dbtConnectionType = Type;
		}

        /// <summary>
        /// Property containing the error type that caused the exception.
        /// </summary>
		public DBError Error
		{
            get
            {
                // Set by the three-argument constructor, or later by a subclass such as
                // DBQueryException; Unknown otherwise.
                return dbeError;
            }
		}

        /// <summary>
        /// Property containing the connection type that was running when the exception was thrown.
        /// </summary>
		public string ConnectionType
		{
			get
			{
				// Null unless SetConnectionType was called; GetSpecificException in DBCommon fills
				// it from the buffer's server type.
				return dbtConnectionType;
			}
        }
    }
}
