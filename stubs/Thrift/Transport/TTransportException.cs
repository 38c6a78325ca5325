// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;

namespace Thrift.Transport
{
	[Serializable]
	public class TTransportException : TException
	{
		public enum ExceptionType
		{
			Unknown,
			NotOpen,
			AlreadyOpen,
			TimedOut,
			EndOfFile,
			Interrupted
		}

		protected ExceptionType type;

		public TTransportException(ExceptionType type, string message) : base(message) { this.type = type; }

		public ExceptionType Type { get { return type; } }
	}
}
