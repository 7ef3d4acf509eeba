/*
 * Declares a leveled logging interface, from Debug to Fatal.
 */
using System;
using System.Runtime.CompilerServices;

namespace Shared
{
    /// <summary>
    /// Interface for VelririxLoggers
    /// </summary>
    public interface IVelririxLogger
    {
    	/// <summary>
    	/// CallerMemberName makes the compiler fill methodName with the calling member's name when
    	/// it is omitted, so callers pass only the message.
    	/// </summary>
    	void Debug(string data, [CallerMemberName] string methodName = "");

        void Trace(string data, [CallerMemberName] string methodName = "");

        void Info(string data, [CallerMemberName] string methodName = "");

        /// <summary>
        /// Only Error and Fatal accept an exception, and it defaults to null.
        /// </summary>
        void Error(string data, Exception ex = null, [CallerMemberName] string methodName = "");

        void Fatal(string data, Exception ex = null, [CallerMemberName] string methodName = "");
    }
}
