// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Thrift.Transport;

namespace Thrift.Protocol
{
	/// <summary>
	/// The Thrift JSON protocol: a message is [1,"name",type,seqid,{...}], a struct is {"id":{"type":value},...},
	/// lists and sets are ["type",count,...], maps are ["ktype","vtype",count,{...}], bools are 1/0, binary is base64.
	/// </summary>
	public class TJSONProtocol : TProtocol
	{
		private const long VERSION = 1;

		private static readonly byte[] COMMA = { (byte) ',' };
		private static readonly byte[] COLON = { (byte) ':' };
		private static readonly byte[] LBRACE = { (byte) '{' };
		private static readonly byte[] RBRACE = { (byte) '}' };
		private static readonly byte[] LBRACKET = { (byte) '[' };
		private static readonly byte[] RBRACKET = { (byte) ']' };
		private static readonly byte[] QUOTE = { (byte) '"' };
		private static readonly byte[] BACKSLASH = { (byte) '\\' };

		private readonly Stack<JSONBaseContext> contextStack = new Stack<JSONBaseContext>();
		private JSONBaseContext context;
		private readonly LookaheadReader reader;

		public TJSONProtocol(TTransport trans) : base(trans)
		{
			context = new JSONBaseContext(this);
			reader = new LookaheadReader(this);
		}

		#region Type names

		private static string GetTypeNameForTypeID(TType typeID)
		{
			switch (typeID)
			{
				case TType.Bool: return "tf";
				case TType.Byte: return "i8";
				case TType.I16: return "i16";
				case TType.I32: return "i32";
				case TType.I64: return "i64";
				case TType.Double: return "dbl";
				case TType.String: return "str";
				case TType.Struct: return "rec";
				case TType.Map: return "map";
				case TType.Set: return "set";
				case TType.List: return "lst";
				default: throw new TProtocolException(TProtocolException.NOT_IMPLEMENTED, "Unrecognized type");
			}
		}

		/// <summary>
		/// Unlike the Thrift library, which picks the type from only the first one or two
		/// characters of the name, this stub needs the exact name. Input such as "i32x", which the
		/// library would read as i32, throws NOT_IMPLEMENTED here.
		/// </summary>
		private static TType GetTypeIDForTypeName(string name)
		{
			switch (name)
			{
				case "tf": return TType.Bool;
				case "i8": return TType.Byte;
				case "i16": return TType.I16;
				case "i32": return TType.I32;
				case "i64": return TType.I64;
				case "dbl": return TType.Double;
				case "str": return TType.String;
				case "rec": return TType.Struct;
				case "map": return TType.Map;
				case "set": return TType.Set;
				case "lst": return TType.List;
				default: throw new TProtocolException(TProtocolException.NOT_IMPLEMENTED, "Unrecognized type");
			}
		}

		#endregion

		#region Contexts

		/// <summary>
		/// Writes and reads the separators between values; the base context has none.
		/// </summary>
		private class JSONBaseContext
		{
			protected readonly TJSONProtocol proto;

			public JSONBaseContext(TJSONProtocol proto) { this.proto = proto; }

			public virtual void Write() { }

			public virtual void Read() { }

			public virtual bool EscapeNumbers() { return false; }
		}

		/// <summary>
		/// Values of a list: separated by commas.
		/// </summary>
		private class JSONListContext : JSONBaseContext
		{
			private bool first = true;

			public JSONListContext(TJSONProtocol proto) : base(proto) { }

			public override void Write()
			{
				if (first)
					first = false;
				else
					proto.trans.Write(COMMA);
			}

			public override void Read()
			{
				if (first)
					first = false;
				else
					proto.ReadJSONSyntaxChar(COMMA);
			}
		}

		/// <summary>
		/// Keys and values of an object: key, colon, value, comma; keys are always strings.
		/// </summary>
		private class JSONPairContext : JSONBaseContext
		{
			private bool first = true;
			private bool colon = true;

			public JSONPairContext(TJSONProtocol proto) : base(proto) { }

			public override void Write()
			{
				if (first)
				{
					first = false;
					colon = true;
				}
				else
				{
					proto.trans.Write(colon ? COLON : COMMA);
					colon = !colon;
				}
			}

			public override void Read()
			{
				if (first)
				{
					first = false;
					colon = true;
				}
				else
				{
					proto.ReadJSONSyntaxChar(colon ? COLON : COMMA);
					colon = !colon;
				}
			}

			public override bool EscapeNumbers() { return colon; }
		}

		private class LookaheadReader
		{
			private readonly TJSONProtocol proto;
			private bool hasData;
			private readonly byte[] data = new byte[1];

			public LookaheadReader(TJSONProtocol proto) { this.proto = proto; }

			public byte Read()
			{
				if (hasData)
					hasData = false;
				else
					proto.trans.ReadAll(data, 0, 1);
				return data[0];
			}

			public byte Peek()
			{
				if (!hasData)
				{
					proto.trans.ReadAll(data, 0, 1);
					hasData = true;
				}
				return data[0];
			}
		}

		private void PushContext(JSONBaseContext c)
		{
			contextStack.Push(context);
			context = c;
		}

		private void PopContext()
		{
			context = contextStack.Pop();
		}

		protected void ReadJSONSyntaxChar(byte[] b)
		{
			byte ch = reader.Read();
			if (ch != b[0])
				throw new TProtocolException(TProtocolException.INVALID_DATA, "Unexpected character:" + (char) ch);
		}

		#endregion

		#region Write

		private void WriteJSONString(string s)
		{
			context.Write();
			trans.Write(QUOTE);
			var sb = new StringBuilder();
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < 0x20)
							sb.Append("\\u").Append(((int) c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			trans.Write(Encoding.UTF8.GetBytes(sb.ToString()));
			trans.Write(QUOTE);
		}

		private void WriteJSONInteger(long num)
		{
			context.Write();
			string str = num.ToString(CultureInfo.InvariantCulture);
			bool escapeNum = context.EscapeNumbers();
			if (escapeNum)
				trans.Write(QUOTE);
			trans.Write(Encoding.UTF8.GetBytes(str));
			if (escapeNum)
				trans.Write(QUOTE);
		}

		private void WriteJSONDouble(double num)
		{
			context.Write();
			string str = num.ToString("R", CultureInfo.InvariantCulture);
			bool special = double.IsNaN(num) || double.IsInfinity(num);
			if (special)
				str = double.IsNaN(num) ? "NaN" : num > 0 ? "Infinity" : "-Infinity";
			bool escapeNum = special || context.EscapeNumbers();
			if (escapeNum)
				trans.Write(QUOTE);
			trans.Write(Encoding.UTF8.GetBytes(str));
			if (escapeNum)
				trans.Write(QUOTE);
		}

		/// <summary>
		/// Unlike the Thrift library, whose JSON protocol writes base64 without trailing '='
		/// padding, this stub writes the padded form from Convert.ToBase64String. For 1 byte the
		/// library writes 2 characters, where this writes 4.
		/// </summary>
		private void WriteJSONBase64(byte[] b)
		{
			context.Write();
			trans.Write(QUOTE);
			trans.Write(Encoding.ASCII.GetBytes(Convert.ToBase64String(b)));
			trans.Write(QUOTE);
		}

		private void WriteJSONObjectStart()
		{
			context.Write();
			trans.Write(LBRACE);
			PushContext(new JSONPairContext(this));
		}

		private void WriteJSONObjectEnd()
		{
			PopContext();
			trans.Write(RBRACE);
		}

		private void WriteJSONArrayStart()
		{
			context.Write();
			trans.Write(LBRACKET);
			PushContext(new JSONListContext(this));
		}

		private void WriteJSONArrayEnd()
		{
			PopContext();
			trans.Write(RBRACKET);
		}

		public override void WriteMessageBegin(TMessage message)
		{
			WriteJSONArrayStart();
			WriteJSONInteger(VERSION);
			WriteJSONString(message.Name);
			WriteJSONInteger((long) message.Type);
			WriteJSONInteger(message.SeqID);
		}

		public override void WriteMessageEnd()
		{
			WriteJSONArrayEnd();
		}

		public override void WriteStructBegin(TStruct str)
		{
			WriteJSONObjectStart();
		}

		public override void WriteStructEnd()
		{
			WriteJSONObjectEnd();
		}

		public override void WriteFieldBegin(TField field)
		{
			WriteJSONInteger(field.ID);
			WriteJSONObjectStart();
			WriteJSONString(GetTypeNameForTypeID(field.Type));
		}

		public override void WriteFieldEnd()
		{
			WriteJSONObjectEnd();
		}

		public override void WriteFieldStop() { }

		public override void WriteMapBegin(TMap map)
		{
			WriteJSONArrayStart();
			WriteJSONString(GetTypeNameForTypeID(map.KeyType));
			WriteJSONString(GetTypeNameForTypeID(map.ValueType));
			WriteJSONInteger(map.Count);
			WriteJSONObjectStart();
		}

		public override void WriteMapEnd()
		{
			WriteJSONObjectEnd();
			WriteJSONArrayEnd();
		}

		public override void WriteListBegin(TList list)
		{
			WriteJSONArrayStart();
			WriteJSONString(GetTypeNameForTypeID(list.ElementType));
			WriteJSONInteger(list.Count);
		}

		public override void WriteListEnd()
		{
			WriteJSONArrayEnd();
		}

		public override void WriteSetBegin(TSet set)
		{
			WriteJSONArrayStart();
			WriteJSONString(GetTypeNameForTypeID(set.ElementType));
			WriteJSONInteger(set.Count);
		}

		public override void WriteSetEnd()
		{
			WriteJSONArrayEnd();
		}

		public override void WriteBool(bool b) { WriteJSONInteger(b ? 1 : 0); }
		public override void WriteByte(sbyte b) { WriteJSONInteger(b); }
		public override void WriteI16(short i16) { WriteJSONInteger(i16); }
		public override void WriteI32(int i32) { WriteJSONInteger(i32); }
		public override void WriteI64(long i64) { WriteJSONInteger(i64); }
		public override void WriteDouble(double dub) { WriteJSONDouble(dub); }
		public override void WriteString(string str) { WriteJSONString(str); }
		public override void WriteBinary(byte[] bin) { WriteJSONBase64(bin); }

		#endregion

		#region Read

		private byte[] ReadJSONString(bool skipContext)
		{
			var buffer = new MemoryStream();
			if (!skipContext)
				context.Read();
			ReadJSONSyntaxChar(QUOTE);
			while (true)
			{
				byte ch = reader.Read();
				if (ch == QUOTE[0])
					break;
				if (ch != BACKSLASH[0])
				{
					buffer.WriteByte(ch);
					continue;
				}
				ch = reader.Read();
				string escaped;
				switch ((char) ch)
				{
					case '"': escaped = "\""; break;
					case '\\': escaped = "\\"; break;
					case '/': escaped = "/"; break;
					case 'b': escaped = "\b"; break;
					case 'f': escaped = "\f"; break;
					case 'n': escaped = "\n"; break;
					case 'r': escaped = "\r"; break;
					case 't': escaped = "\t"; break;
					case 'u':
						var hex = new byte[4];
						for (int i = 0; i < 4; i++)
							hex[i] = reader.Read();
						escaped = ((char) int.Parse(Encoding.ASCII.GetString(hex), NumberStyles.HexNumber)).ToString();
						break;
					default:
						throw new TProtocolException(TProtocolException.INVALID_DATA, "Expected control char");
				}
				var bytes = Encoding.UTF8.GetBytes(escaped);
				buffer.Write(bytes, 0, bytes.Length);
			}
			return buffer.ToArray();
		}

		private static bool IsJSONNumeric(byte b)
		{
			return "+-.0123456789Ee".IndexOf((char) b) >= 0;
		}

		private string ReadJSONNumericChars()
		{
			var sb = new StringBuilder();
			while (IsJSONNumeric(reader.Peek()))
				sb.Append((char) reader.Read());
			return sb.ToString();
		}

		private long ReadJSONInteger()
		{
			context.Read();
			if (context.EscapeNumbers())
				ReadJSONSyntaxChar(QUOTE);
			string str = ReadJSONNumericChars();
			if (context.EscapeNumbers())
				ReadJSONSyntaxChar(QUOTE);
			try
			{
				return long.Parse(str, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				throw new TProtocolException(TProtocolException.INVALID_DATA, "Bad data encountered in numeric data");
			}
		}

		private double ReadJSONDouble()
		{
			context.Read();
			if (reader.Peek() == QUOTE[0])
			{
				string str = Encoding.UTF8.GetString(ReadJSONString(true));
				switch (str)
				{
					case "NaN": return double.NaN;
					case "Infinity": return double.PositiveInfinity;
					case "-Infinity": return double.NegativeInfinity;
					// Unlike the Thrift library, which throws INVALID_DATA when a quoted value
					// other than NaN or an infinity appears where the context does not escape
					// numbers, this stub parses a quoted number wherever it appears.
					default: return double.Parse(str, CultureInfo.InvariantCulture);
				}
			}
			if (context.EscapeNumbers())
				ReadJSONSyntaxChar(QUOTE);
			// A malformed number lets the FormatException from double.Parse out unwrapped here.
			// The Thrift library turns it into a TProtocolException with INVALID_DATA, as
			// ReadJSONInteger above does.
			return double.Parse(ReadJSONNumericChars(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Unlike the Thrift library, which strips trailing '=' and also decodes unpadded base64,
		/// this stub hands the text to Convert.FromBase64String. On unpadded input, such as the
		/// library writes, that throws FormatException rather than TProtocolException.
		/// </summary>
		private byte[] ReadJSONBase64()
		{
			return Convert.FromBase64String(Encoding.ASCII.GetString(ReadJSONString(false)));
		}

		private void ReadJSONObjectStart()
		{
			context.Read();
			ReadJSONSyntaxChar(LBRACE);
			PushContext(new JSONPairContext(this));
		}

		private void ReadJSONObjectEnd()
		{
			ReadJSONSyntaxChar(RBRACE);
			PopContext();
		}

		private void ReadJSONArrayStart()
		{
			context.Read();
			ReadJSONSyntaxChar(LBRACKET);
			PushContext(new JSONListContext(this));
		}

		private void ReadJSONArrayEnd()
		{
			ReadJSONSyntaxChar(RBRACKET);
			PopContext();
		}

		private TType ReadJSONTypeName()
		{
			return GetTypeIDForTypeName(Encoding.UTF8.GetString(ReadJSONString(false)));
		}

		public override TMessage ReadMessageBegin()
		{
			var message = new TMessage();
			ReadJSONArrayStart();
			if (ReadJSONInteger() != VERSION)
				throw new TProtocolException(TProtocolException.BAD_VERSION, "Message contained bad version.");
			message.Name = Encoding.UTF8.GetString(ReadJSONString(false));
			message.Type = (TMessageType) ReadJSONInteger();
			message.SeqID = (int) ReadJSONInteger();
			return message;
		}

		public override void ReadMessageEnd()
		{
			ReadJSONArrayEnd();
		}

		public override TStruct ReadStructBegin()
		{
			ReadJSONObjectStart();
			return new TStruct();
		}

		public override void ReadStructEnd()
		{
			ReadJSONObjectEnd();
		}

		public override TField ReadFieldBegin()
		{
			var field = new TField();
			if (reader.Peek() == RBRACE[0])
			{
				field.Type = TType.Stop;
			}
			else
			{
				field.ID = (short) ReadJSONInteger();
				ReadJSONObjectStart();
				field.Type = ReadJSONTypeName();
			}
			return field;
		}

		public override void ReadFieldEnd()
		{
			ReadJSONObjectEnd();
		}

		public override TMap ReadMapBegin()
		{
			var map = new TMap();
			ReadJSONArrayStart();
			map.KeyType = ReadJSONTypeName();
			map.ValueType = ReadJSONTypeName();
			map.Count = (int) ReadJSONInteger();
			ReadJSONObjectStart();
			return map;
		}

		public override void ReadMapEnd()
		{
			ReadJSONObjectEnd();
			ReadJSONArrayEnd();
		}

		public override TList ReadListBegin()
		{
			var list = new TList();
			ReadJSONArrayStart();
			list.ElementType = ReadJSONTypeName();
			list.Count = (int) ReadJSONInteger();
			return list;
		}

		public override void ReadListEnd()
		{
			ReadJSONArrayEnd();
		}

		public override TSet ReadSetBegin()
		{
			var set = new TSet();
			ReadJSONArrayStart();
			set.ElementType = ReadJSONTypeName();
			set.Count = (int) ReadJSONInteger();
			return set;
		}

		public override void ReadSetEnd()
		{
			ReadJSONArrayEnd();
		}

		public override bool ReadBool() { return ReadJSONInteger() != 0; }
		public override sbyte ReadByte() { return (sbyte) ReadJSONInteger(); }
		public override short ReadI16() { return (short) ReadJSONInteger(); }
		public override int ReadI32() { return (int) ReadJSONInteger(); }
		public override long ReadI64() { return ReadJSONInteger(); }
		public override double ReadDouble() { return ReadJSONDouble(); }
		public override string ReadString() { return Encoding.UTF8.GetString(ReadJSONString(false)); }
		public override byte[] ReadBinary() { return ReadJSONBase64(); }

		#endregion
	}
}
