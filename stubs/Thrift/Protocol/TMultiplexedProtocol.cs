// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	/// <summary>
	/// The client side of TMultiplexedProcessor: names each call "Service:method".
	/// </summary>
	public class TMultiplexedProtocol : TProtocolDecorator
	{
		public const string SEPARATOR = ":";

		private readonly string serviceName;

		public TMultiplexedProtocol(TProtocol protocol, string serviceName) : base(protocol)
		{
			this.serviceName = serviceName;
		}

		public override void WriteMessageBegin(TMessage tMessage)
		{
			if (tMessage.Type == TMessageType.Call || tMessage.Type == TMessageType.Oneway)
				base.WriteMessageBegin(new TMessage(serviceName + SEPARATOR + tMessage.Name, tMessage.Type, tMessage.SeqID));
			else
				base.WriteMessageBegin(tMessage);
		}
	}
}
