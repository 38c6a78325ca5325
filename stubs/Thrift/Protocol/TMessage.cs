// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	public struct TMessage
	{
		public TMessage(string name, TMessageType type, int seqid) : this()
		{
			Name = name;
			Type = type;
			SeqID = seqid;
		}

		public string Name { get; set; }
		public TMessageType Type { get; set; }
		public int SeqID { get; set; }
	}
}
