// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
namespace Thrift.Protocol
{
	/// <summary>
	/// Passes every call on to the protocol it wraps.
	/// </summary>
	public abstract class TProtocolDecorator : TProtocol
	{
		private readonly TProtocol wrappedProtocol;

		protected TProtocolDecorator(TProtocol protocol) : base(protocol.Transport)
		{
			wrappedProtocol = protocol;
		}

		public override void WriteMessageBegin(TMessage message) { wrappedProtocol.WriteMessageBegin(message); }
		public override void WriteMessageEnd() { wrappedProtocol.WriteMessageEnd(); }
		public override void WriteStructBegin(TStruct struc) { wrappedProtocol.WriteStructBegin(struc); }
		public override void WriteStructEnd() { wrappedProtocol.WriteStructEnd(); }
		public override void WriteFieldBegin(TField field) { wrappedProtocol.WriteFieldBegin(field); }
		public override void WriteFieldEnd() { wrappedProtocol.WriteFieldEnd(); }
		public override void WriteFieldStop() { wrappedProtocol.WriteFieldStop(); }
		public override void WriteMapBegin(TMap map) { wrappedProtocol.WriteMapBegin(map); }
		public override void WriteMapEnd() { wrappedProtocol.WriteMapEnd(); }
		public override void WriteListBegin(TList list) { wrappedProtocol.WriteListBegin(list); }
		public override void WriteListEnd() { wrappedProtocol.WriteListEnd(); }
		public override void WriteSetBegin(TSet set) { wrappedProtocol.WriteSetBegin(set); }
		public override void WriteSetEnd() { wrappedProtocol.WriteSetEnd(); }
		public override void WriteBool(bool b) { wrappedProtocol.WriteBool(b); }
		public override void WriteByte(sbyte b) { wrappedProtocol.WriteByte(b); }
		public override void WriteI16(short i16) { wrappedProtocol.WriteI16(i16); }
		public override void WriteI32(int i32) { wrappedProtocol.WriteI32(i32); }
		public override void WriteI64(long i64) { wrappedProtocol.WriteI64(i64); }
		public override void WriteDouble(double d) { wrappedProtocol.WriteDouble(d); }
		public override void WriteString(string s) { wrappedProtocol.WriteString(s); }
		public override void WriteBinary(byte[] b) { wrappedProtocol.WriteBinary(b); }
		public override TMessage ReadMessageBegin() { return wrappedProtocol.ReadMessageBegin(); }
		public override void ReadMessageEnd() { wrappedProtocol.ReadMessageEnd(); }
		public override TStruct ReadStructBegin() { return wrappedProtocol.ReadStructBegin(); }
		public override void ReadStructEnd() { wrappedProtocol.ReadStructEnd(); }
		public override TField ReadFieldBegin() { return wrappedProtocol.ReadFieldBegin(); }
		public override void ReadFieldEnd() { wrappedProtocol.ReadFieldEnd(); }
		public override TMap ReadMapBegin() { return wrappedProtocol.ReadMapBegin(); }
		public override void ReadMapEnd() { wrappedProtocol.ReadMapEnd(); }
		public override TList ReadListBegin() { return wrappedProtocol.ReadListBegin(); }
		public override void ReadListEnd() { wrappedProtocol.ReadListEnd(); }
		public override TSet ReadSetBegin() { return wrappedProtocol.ReadSetBegin(); }
		public override void ReadSetEnd() { wrappedProtocol.ReadSetEnd(); }
		public override bool ReadBool() { return wrappedProtocol.ReadBool(); }
		public override sbyte ReadByte() { return wrappedProtocol.ReadByte(); }
		public override short ReadI16() { return wrappedProtocol.ReadI16(); }
		public override int ReadI32() { return wrappedProtocol.ReadI32(); }
		public override long ReadI64() { return wrappedProtocol.ReadI64(); }
		public override double ReadDouble() { return wrappedProtocol.ReadDouble(); }
		public override string ReadString() { return wrappedProtocol.ReadString(); }
		public override byte[] ReadBinary() { return wrappedProtocol.ReadBinary(); }
	}
}
