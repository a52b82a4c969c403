/*
 * Wraps a stream to expose it read-only. Reads, seeks and position pass through to the inner
 * stream, while writes and length changes throw and Flush does nothing. Disposing the wrapper also
 * disposes the wrapped stream.
 */
using System;
using System.IO;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Read-only stream over another stream (an export's output); disposing it disposes that
    /// stream.
    /// </summary>
    public class CVStream : Stream
    {
        protected Stream innerStream;

        public CVStream(Stream inner)
        {
            innerStream = inner;
        }

        public override bool CanRead => innerStream.CanRead;
        public override bool CanSeek => innerStream.CanSeek;
        /// <summary>
        /// Reports false whatever the inner stream allows, matching Write and SetLength throwing.
        /// </summary>
        public override bool CanWrite => false;
        public override long Length => innerStream.Length;

        public override long Position
        {
            get => innerStream.Position;
            set => innerStream.Position = value;
        }

        /// <summary>
        /// Nothing is ever written through this wrapper, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return innerStream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal; a finalizer call leaves the inner stream alone.
            if (disposing)
            {
                innerStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
