// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System.Collections.Generic;

namespace Thrift.Protocol
{
	/// <summary>
	/// Serves several services on one connection: a call named "Service:method" goes to the processor
	/// registered under "Service", which then reads the message as if it were named "method".
	/// </summary>
	public class TMultiplexedProcessor : TProcessor
	{
		public const string SEPARATOR = ":";

		private readonly Dictionary<string, TProcessor> serviceProcessorMap = new Dictionary<string, TProcessor>();

		public void RegisterProcessor(string serviceName, TProcessor processor)
		{
			lock (serviceProcessorMap)
				serviceProcessorMap[serviceName] = processor;
		}

		public bool Process(TProtocol iprot, TProtocol oprot)
		{
			TMessage message = iprot.ReadMessageBegin();
			if (message.Type != TMessageType.Call && message.Type != TMessageType.Oneway)
			{
				Fail(oprot, message, TApplicationException.ExceptionType.InvalidMessageType, "Message type CALL or ONEWAY expected");
				return false;
			}

			int index = message.Name.IndexOf(SEPARATOR);
			if (index < 0)
			{
				Fail(oprot, message, TApplicationException.ExceptionType.InvalidProtocol,
					"Service name not found in message name: " + message.Name + ". Did you forget to use a multiplexing client?");
				return false;
			}

			string serviceName = message.Name.Substring(0, index);
			TProcessor actualProcessor;
			bool found;
			lock (serviceProcessorMap)
				found = serviceProcessorMap.TryGetValue(serviceName, out actualProcessor);
			if (!found)
			{
				Fail(oprot, message, TApplicationException.ExceptionType.InternalError,
					"Service name not found: " + serviceName + ". Did you forget to call RegisterProcessor()?");
				return false;
			}

			var newMessage = new TMessage(message.Name.Substring(serviceName.Length + SEPARATOR.Length), message.Type, message.SeqID);
			return actualProcessor.Process(new StoredMessageProtocol(iprot, newMessage), oprot);
		}

		private static void Fail(TProtocol oprot, TMessage message, TApplicationException.ExceptionType extype, string etxt)
		{
			var appex = new TApplicationException(extype, etxt);
			oprot.WriteMessageBegin(new TMessage(message.Name, TMessageType.Exception, message.SeqID));
			appex.Write(oprot);
			oprot.WriteMessageEnd();
			oprot.Transport.Flush();
		}

		/// <summary>
		/// Hands the already read message header to the service's processor, and the rest of the input unchanged.
		/// </summary>
		private class StoredMessageProtocol : TProtocolDecorator
		{
			private readonly TMessage msgBegin;

			public StoredMessageProtocol(TProtocol protocol, TMessage messageBegin) : base(protocol)
			{
				msgBegin = messageBegin;
			}

			public override TMessage ReadMessageBegin()
			{
				return msgBegin;
			}
		}
	}
}
