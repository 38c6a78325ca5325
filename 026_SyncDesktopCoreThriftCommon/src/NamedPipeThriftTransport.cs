/*
 * Treats broken named pipes as closed connections. When a read or write fails with an IOException
 * whose error code is in the broken-pipe set, it is rethrown as a Thrift NotOpen transport
 * exception.
 */
using System;
using System.IO;
using System.Linq;
using Thrift.Transport;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Thrift.Common
{
	public class NamedPipeThriftTransport : StreamThriftTransport
	{
		private static readonly int[] BrokenPipeHRs = {
			MakeHRFromErrorCode(BrokenPipeError),
			MakeHRFromErrorCode(PipeNotConnectedError),
			MakeHRFromErrorCode(NoDataError),
			MakeHRFromErrorCode(InvalidHandleError)
		};
		private const int BrokenPipeError = 109;
		private const int PipeNotConnectedError = 233;
		private const int NoDataError = 232;
		private const int InvalidHandleError = 6;

		public NamedPipeThriftTransport(Stream stream) : base(stream) {}

		protected override TResult ExecuteOperation<TResult>(Func<TResult> operation) {
			try {
				return base.ExecuteOperation(operation);
			}
			catch (AggregateException ex) {
				// Task.Wait wraps failures in AggregateException, so the exception is flattened to
				// find the first IOException. Other failures rethrow unchanged.
				var ioEx = ex.Flatten().InnerExceptions.OfType<IOException>().FirstOrDefault();
				if (ioEx != null && ioEx.GetErrorCode().IsOneOf(BrokenPipeHRs)) throw new TTransportException(TTransportException.ExceptionType.NotOpen, "Pipe is broken.");
				throw;
			}
		}

		private static int MakeHRFromErrorCode(int errorCode) {
			// Builds a Win32-facility failure HRESULT; for example, 109 becomes 0x8007006D.
			return unchecked((int) 0x80070000 | errorCode);
		}
	}
}
