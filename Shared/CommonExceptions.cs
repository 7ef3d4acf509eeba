/*
 * Exception with the fixed message "No Db connection", raised when no database connection is
 * available.
 */
namespace Shared
{
    using System;

    public class NoDbConnectionException : Exception
    {
        public NoDbConnectionException() : base("No Db connection")
        {
        }
    }
}
