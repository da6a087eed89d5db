/*
 * An exception type with no state of its own; its three constructors pass an optional message and
 * inner exception straight to Exception.
 */
using System;

namespace OfflineApplication.Business.Data
{
    public class DatabaseConnectionException : Exception
    {
        public DatabaseConnectionException() : base()
        {
            
        }

        public DatabaseConnectionException(string message) : base(message)
        {
            
        }

        public DatabaseConnectionException(string message, Exception innerException) : base(message, innerException)
        {
            
        }
    }
}
