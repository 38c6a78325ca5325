// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;

namespace Thrift.Protocol
{
	[Serializable]
	public class TProtocolException : TException
	{
		public const int UNKNOWN = 0;
		public const int INVALID_DATA = 1;
		public const int NEGATIVE_SIZE = 2;
		public const int SIZE_LIMIT = 3;
		public const int BAD_VERSION = 4;
		public const int NOT_IMPLEMENTED = 5;
		public const int DEPTH_LIMIT = 6;

		protected int type_;

		public TProtocolException(int type, string message) : base(message) { type_ = type; }

		public int getType() { return type_; }
	}
}
