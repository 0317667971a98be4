/*
 * Checks the AVSS_Messaging framing over a MemoryStream. It writes a message, checks the length
 * prefix and reads the message back. It also checks that an empty stream ends the read with an
 * exception.
 */
using System.IO;
using System.Text;
using AppV_SelfServe;
using Xunit;

namespace AppV_SelfService.Tests
{
    // Manual mode: the window's requests to the manager service on the AVSS pipe.
    public class PipeMessagingTests
    {
        [Fact]
        public void AMessageIsItsByteLengthHighByteFirst_ThenUnicodeText()
        {
            // The request is 168 characters, which is 336 bytes in UTF-16, so the prefix is 1 then
            // 80 and the high byte is really used.
            string request = "3^ADDU^" + new string('x', 150) + "^Alpha.appv";
            MemoryStream pipe = new MemoryStream();

            int written = new AVSS_Messaging(pipe).WriteString(request);

            byte[] bytes = pipe.ToArray();
            int length = Encoding.Unicode.GetByteCount(request);
            Assert.Equal(length + 2, written);
            Assert.Equal(new byte[] { (byte)(length >> 8), (byte)(length & 0xFF) }, new[] { bytes[0], bytes[1] });
            pipe.Position = 0;
            Assert.Equal(request, new AVSS_Messaging(pipe).ReadString());
        }

        [Fact]
        public void APipeClosedBeforeAMessage_EndsTheRead()
        {
            // On an empty stream both ReadByte calls return -1, so the length is -256 + -1 = -257;
            // because it is negative, ReadString throws.
            Assert.Throws<EndOfStreamException>(() => new AVSS_Messaging(new MemoryStream()).ReadString());
        }
    }
}
