using zlib;
using System.IO;
using System.Linq;

namespace REPEI.Helpers
{
    public class StreamHelpers
    {
        /// <summary>
        /// Метод сжимает массив байт zlib, результат сжатия записывается в переменную outData
        /// </summary>
        /// <param name="inData">Данные на входе для сжатия</param>
        /// <param name="outData">Данные на выходе после сжатия</param>
        public static void CompressData(byte[] inData, out byte[] outData)
        {
            // finish must run before ToArray, so the final deflate block and the zlib trailer are
            // in the buffer.
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream, zlibConst.Z_DEFAULT_COMPRESSION))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                // Writing raw bytes into a ZOutputStream built with a level compresses them.
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                outData = outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Метод распаковывает массив байт zlib
        /// </summary>
        /// <param name="inData">Данные на входе для распаковки</param>
        /// <param name="outData">Данные на выходе после распаковки</param>
        public static void DecompressData(byte[] inData, out byte[] outData)
        {
            // Without a level, ZOutputStream inflates. Compressed bytes written to it come out
            // decompressed.
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                outData = outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Only the first countData bytes are used. A count beyond the array length makes the
        /// MemoryStream constructor throw ArgumentException.
        /// </summary>
        public static byte[] DecompressData(byte[] inData, int countData)
        {
            using (MemoryStream outMemoryStream = new MemoryStream())
            using (ZOutputStream outZStream = new ZOutputStream(outMemoryStream))
            using (Stream inMemoryStream = new MemoryStream(inData, 0, countData))
            {
                CopyStream(inMemoryStream, outZStream);
                outZStream.finish();
                return outMemoryStream.ToArray();
            }
        }

        /// <summary>
        /// Проводит копирование блоками из потока в поток. Если существует исключение в процессе записи в целевой поток, все
        /// исключения будут перенаправленны вызывающему.
        /// </summary>
        /// <param name="input">Имя исходного потока</param>
        /// <param name="output">Имя целевого потока</param>
        public static void CopyStream(Stream input, Stream output)
        {
            // Copies in 2000-byte chunks until Read returns 0. Neither stream is closed here.
            byte[] buffer = new byte[2000];
            int len;

            while ((len = input.Read(buffer, 0, 2000)) > 0)
            {
                output.Write(buffer, 0, len);
            }

            // Flush runs after the last write. Exceptions from either stream reach the caller.
            output.Flush();
        }
    }
}
