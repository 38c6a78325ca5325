/*
 * Adapts a Stream to Thrift's TTransport by running each read and write on another thread and
 * waiting on it with a cancellation token that Close cancels. A Read or Write blocked in that wait
 * is released with an OperationCanceledException, and any later call fails at once. The transport
 * always reports itself open and Open does nothing, so the stream must already be usable.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Thrift.Transport;
using Sync.Common.Contracts;
using Sync.Common.Utils.Extensions;

namespace Sync.Desktop.Core.Thrift.Common {
    public class StreamThriftTransport : TTransport {
        private readonly Stream stream;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly CancellationToken cancellationToken;

        public StreamThriftTransport(Stream stream) {
            Guard.NotNull(stream, "stream");

            this.stream = stream;

            cancellationTokenSource = new CancellationTokenSource();
            cancellationToken = cancellationTokenSource.Token;
        }

        public override bool IsOpen { get { return true; } }

        public override void Open() {}

        public override void Close() {
            Dispose(true);
        }

        public override int Read(byte[] buf, int off, int len) {
            return ExecuteOperation(() => stream.Read(buf, off, len));
        }

        public override void Write(byte[] buf, int off, int len) {
            ExecuteOperation(() => stream.Write(buf, off, len));
        }

        /// <summary>
        /// Flush bypasses ExecuteOperation and runs on the calling thread, so Close cannot
        /// interrupt it.
        /// </summary>
        public override void Flush() {
            stream.Flush();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                cancellationTokenSource.Cancel();
                stream.Close();
            }
        }

        protected virtual TResult ExecuteOperation<TResult>(Func<TResult> operation) {
            cancellationToken.ThrowIfCancellationRequested();
            var task = Task.Factory.StartOnAnotherThread(operation, cancellationToken);
            task.Wait(cancellationToken);
            return task.Result;
        }

        /// <summary>
        /// Routes writes through the virtual generic overload, so subclass overrides such as the
        /// broken-pipe handling also cover Write.
        /// </summary>
        private void ExecuteOperation(Action operation) {
            ExecuteOperation(operation.ToFunc());
        }
    }
}
