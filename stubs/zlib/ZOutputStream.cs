// Stands in for the zlib.net API (namespace zlib: ZOutputStream, zlibConst), which is not served here.
// Hands on to System.IO.Compression.DeflateStream; only the members that Helpers/StreamHelpers.cs calls.
// The zlib wrapping (2-byte header, Adler-32 trailer) is added or skipped here, the deflate data itself
// is left to DeflateStream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public static class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    /// <summary>
    /// Built with a level it compresses what is written to it; built without one it inflates it.
    /// The result goes to the given stream on finish() (or when disposed).
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly bool compress;
        private readonly MemoryStream buffer = new MemoryStream();
        private bool finished;

        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        public ZOutputStream(Stream output, int level)
        {
            this.output = output;
            compress = true;
        }

        public override void Write(byte[] buf, int offset, int count) => buffer.Write(buf, offset, count);

        public override void Flush() { }

        public void finish()
        {
            if (finished)
                return;
            finished = true;
            byte[] data = buffer.ToArray();
            if (compress)
            {
                output.WriteByte(0x78);
                output.WriteByte(0x9C);
                using (var ds = new DeflateStream(output, CompressionLevel.Optimal, true))
                    ds.Write(data, 0, data.Length);
                uint a = 1, b = 0;
                foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
                uint adler = (b << 16) | a;
                output.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            }
            else
            {
                // The 2-byte zlib header is skipped (plus a 4-byte dictionary id when FDICT is set).
                if (data.Length < 2 || ((data[0] << 8) | data[1]) % 31 != 0 || (data[0] & 0x0F) != 8)
                    throw new InvalidDataException("zlib: неверный заголовок");
                int start = 2 + ((data[1] & 0x20) != 0 ? 4 : 0);
                using (var ds = new DeflateStream(new MemoryStream(data, start, data.Length - start), CompressionMode.Decompress))
                    ds.CopyTo(output);
            }
            output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                finish();
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !finished;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buf, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
