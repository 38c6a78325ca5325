// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;

namespace Thrift
{
	[Serializable]
	public class TException : Exception
	{
		public TException() { }

		public TException(string message) : base(message) { }

		public TException(string message, Exception inner) : base(message, inner) { }
	}
}
