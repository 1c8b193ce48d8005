/*
 * Adds a ReadToEnd extension that copies a stream's whole content into a byte array. It reads from
 * the start whatever the current position, then puts the position back.
 */
using System.IO;

namespace MyTimeline
{
    /// <summary>
    /// Extension methods for streams.
    /// </summary>
    public static class StreamHelper
    {
        public static byte[] ReadToEnd(this Stream stream)
        {
            long originalPosition = stream.Position;
            // Rewinding means the stream must be seekable, and bytes before the old position are
            // included too.
            stream.Position = 0;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each read fills the unused tail of the buffer; a short read just loops again.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        // When the buffer is full, one extra byte is read to test for more data
                        // before growing. For a 5000-byte stream, 4096 bytes are read, the extra
                        // byte makes 4097 in an 8192-byte buffer, then 903 more bring the total to
                        // 5000.
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // The buffer is trimmed to the bytes actually read, so 5000 in that case.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }
    }
}
