/*
 * Checks that the EncryptionManager singleton turns its own encrypted output back into the
 * original text, reports a failure for input that is not Base64, and that StatsToolDecryptData
 * picks how to treat each kind of input.
 */
using System.Web;
using DesktopNotes.Utils;
using Xunit;

namespace StickyNotesDemo.Tests
{
    public class EncryptionManagerTests
    {
        private readonly EncryptionManager manager = EncryptionManager.Singleton();

        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            Assert.Equal("user1", manager.Decrypt(manager.Encrypt("user1")));
            Assert.Equal("Hello, XOR Encoding!", manager.DecryptData(manager.EncryptData("Hello, XOR Encoding!")));
        }

        [Fact]
        public void DecryptDataOfTextThatIsNotBase64Fails()
        {
            // DecryptData returns the string "failed" here rather than throwing.
            Assert.Equal("failed", manager.DecryptData("not base64!"));
        }

        [Fact]
        public void StatsToolDecryptDataTakesTheBranchThatFitsTheInput()
        {
            // Null, empty, digit-only and plain text come back as shown, with null turned into the
            // text NULL.
            Assert.Equal("NULL", manager.StatsToolDecryptData(null));
            Assert.Equal("", manager.StatsToolDecryptData(""));
            Assert.Equal("12345", manager.StatsToolDecryptData("12345"));
            Assert.Equal("plain text", manager.StatsToolDecryptData("plain text"));

            string base64 = manager.EncryptData("stats value");
            // Padding marks this input as Base64, and the URL-encoded form below has none, so the
            // two cases differ.
            Assert.Contains("=", base64);
            Assert.Equal("stats value", manager.StatsToolDecryptData(base64));

            string urlEncoded = HttpUtility.UrlEncode(manager.EncryptDataWithoutBase64("stats value"));
            Assert.DoesNotContain("=", urlEncoded);
            Assert.Equal("stats value", manager.StatsToolDecryptData(urlEncoded));
        }
    }
}
