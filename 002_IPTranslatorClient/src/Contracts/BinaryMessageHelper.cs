/*
 * Sends and receives length-prefixed UTF-8 text messages over a stream, so the reader knows where
 * each message ends. The writer sends a whole frame in one write and flushes it. The reader takes
 * exactly four bytes for the length and then exactly that many body bytes. It loops on each read
 * because one ReadAsync may return fewer bytes than asked.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Contracts.GeneralModels
{
    /// <summary>
    /// Frames text messages on a stream: a 4 byte little-endian length, then the UTF-8 bytes.
    /// </summary>
    public static class BinaryMessageHelper
    {
        public static async Task WriteMessageAsync(Stream stream, string message, CancellationToken cancel)
        {
            // Null is sent as an empty message, so the reader gets empty text, not null.
            var body = Encoding.UTF8.GetBytes(message ?? "");
            var frame = new byte[4 + body.Length];
            // BitConverter uses the machine's byte order; a 5-byte body on a little-endian machine
            // gives the prefix 05 00 00 00.
            BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
            body.CopyTo(frame, 4);
            // Prefix and body go out in one write, so a frame is not split across separate writes.
            await stream.WriteAsync(frame, 0, frame.Length, cancel);
            await stream.FlushAsync(cancel);
        }

        public static async Task<string> ReadMessageAsync(Stream stream, CancellationToken cancel)
        {
            var length = BitConverter.ToInt32(await ReadExactlyAsync(stream, 4, cancel), 0);
            // A length of zero reads no bytes and returns empty text.
            return Encoding.UTF8.GetString(await ReadExactlyAsync(stream, length, cancel));
        }

        private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken cancel)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                var n = await stream.ReadAsync(buffer, read, count - read, cancel);
                // A zero-byte read means the stream has ended; throwing stops the loop from
                // spinning and reports the incomplete message.
                if (n == 0) throw new EndOfStreamException("The pipe was closed before the message was complete.");
                read += n;
            }
            return buffer;
        }
    }
}
