// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public struct TMap
	{
		public TMap(TType keyType, TType valueType, int count) : this()
		{
			KeyType = keyType;
			ValueType = valueType;
			Count = count;
		}

		public TType KeyType { get; set; }
		public TType ValueType { get; set; }
		public int Count { get; set; }
	}
}
