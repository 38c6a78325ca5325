// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public struct TField
	{
		public TField(string name, TType type, short id) : this()
		{
			Name = name;
			Type = type;
			ID = id;
		}

		public string Name { get; set; }
		public TType Type { get; set; }
		public short ID { get; set; }
	}
}
