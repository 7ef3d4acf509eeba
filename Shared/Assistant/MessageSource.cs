using System;

namespace Shared.Assistant
{
	/// <summary>
	/// Defines immutable class-parameters for the sources of incoming 
	/// messages and utterances.
	/// </summary>
	public static class MessageSource
	{
		/// <summary>
		/// Numeric identifiers of the recognized sources of messages and utterances.
		/// </summary>
		public enum Type
		{
	        /// <summary>
	        /// Values are explicit. MessageModel defaults to Unknown (0), its text constructor uses
	        /// Session and its response constructor uses Server.
	        /// </summary>
	        Unknown = 0,

	        Session = 1,
	        
	        Disk = 2,

	        Server = 3,

	        Undefined = 4,

	        WelcomePrompt = 5,
		}
	}
}
