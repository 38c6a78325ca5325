// Stands in for the Apache Thrift runtime (synchronous C# API) that the generated code in 026_ calls.
using System;

namespace Thrift.Transport
{
	public abstract class TTransport : IDisposable
	{
		public abstract bool IsOpen { get; }

		public abstract void Open();

		public abstract void Close();

		public abstract int Read(byte[] buf, int off, int len);

		public abstract void Write(byte[] buf, int off, int len);

		public virtual void Flush() { }

		/// <summary>
		/// Unlike Thrift's TTransport, no byte held back by an earlier Peek comes first here; every
		/// byte comes from Read.
		/// </summary>
		public int ReadAll(byte[] buf, int off, int len)
		{
			int got = 0;
			while (got < len)
			{
				int ret = Read(buf, off + got, len - got);
				if (ret <= 0)
					throw new TTransportException(TTransportException.ExceptionType.EndOfFile, "Cannot read, Remote side has closed");
				got += ret;
			}
			return got;
		}

		public void Write(byte[] buf)
		{
			Write(buf, 0, buf.Length);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected abstract void Dispose(bool disposing);
	}
}
