using System;
using System.IO;
using System.Text;

namespace AppV_SelfServe
{
    /// <summary>
    /// Messages on the pipe to the manager service: a 2-byte length, high byte first, then that many bytes of Unicode text
    /// </summary>
    public class AVSS_Messaging
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public AVSS_Messaging(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            // ReadByte returns -1 at end of stream. An end on the first byte makes len at most -1
            // whatever the second byte is.
            int len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            if (len < 0)
            {
                throw new EndOfStreamException();   // the pipe closed before a message
            }
            byte[] inBuffer = new byte[len];
            // Throws EndOfStreamException if fewer than len bytes arrive.
            ioStream.ReadExactly(inBuffer, 0, len);

            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            // The 2-byte length can hold at most 65535, so longer text is cut to that many bytes.
            int len = Math.Min(outBuffer.Length, UInt16.MaxValue);
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            // Counts the 2 length bytes. Example: "hi" is 4 bytes of UTF-16 text, so 6 is
            // returned.
            return len + 2;
        }
    }
}
