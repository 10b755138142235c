/*
 * Exception whose Code, rather than its type name, becomes the fault code.
 */
using System;

namespace Jsdl.Exceptions
{
	public class JsdlException : Exception
	{
		public JsdlException(string code, string message) : base(message)
		{
			Code = code;
		}

		public string Code { get; private set; }
	}
}
