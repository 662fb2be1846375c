using System;

namespace Org.Mentalis.Utilities
{
	/// <summary>
	/// Only message constructors; no inner exception can be attached.
	/// </summary>
	public class PrivilegeException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the PrivilegeException class.
		/// </summary>
		public PrivilegeException() : base()
		{
		
		}
		
		/// <summary>
		/// Initializes a new instance of the PrivilegeException class with the specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public PrivilegeException(string message) : base(message)
		{
			
		}
	}
}
