// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public interface TBase : TAbstractBase
	{
		void Read(TProtocol iprot);
	}
}
