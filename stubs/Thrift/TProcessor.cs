// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using Thrift.Protocol;

namespace Thrift
{
	public interface TProcessor
	{
		bool Process(TProtocol iprot, TProtocol oprot);
	}
}
