// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public struct TStruct
	{
		public TStruct(string name) : this() { Name = name; }

		public string Name { get; set; }
	}
}
