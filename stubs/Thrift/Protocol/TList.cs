// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public struct TList
	{
		public TList(TType elementType, int count) : this()
		{
			ElementType = elementType;
			Count = count;
		}

		public TType ElementType { get; set; }
		public int Count { get; set; }
	}
}
