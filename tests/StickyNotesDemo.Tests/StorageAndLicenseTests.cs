/*
 * Tests NotesStorage's keyed encryption, which must restore non-ASCII JSON exactly and return
 * empty for bytes it did not produce, and DesktopNotesLicense's parsing of a licence made of two
 * Base64 parts joined by a dot.
 */
using System.Text;
using Xunit;

namespace StickyNotesDemo.Tests
{
    public class NotesStorageTests
    {
        [Fact]
        public void EncryptWithKeysThenDecryptWithKeysGivesTheTextBack()
        {
            // The non-ASCII characters check that no text is lost or changed on the round trip.
            string json = "[{\"Id\":\"1\",\"TaskName\":\"Task Name\",\"Content\":\"Äpfel, 日本\"}]";
            Assert.Equal(json, NotesStorage.DecryptWithKeys(NotesStorage.EncryptWithKeys(json)));
        }

        [Fact]
        public void DecryptWithKeysOfBytesThatAreNotItsCiphertextGivesEmpty()
        {
            Assert.Equal("", NotesStorage.DecryptWithKeys(Encoding.UTF8.GetBytes("not ciphertext")));
        }
    }

    public class DesktopNotesLicenseTests
    {
        [Fact]
        public void ALicenceWhoseSignatureDoesNotMatchIsRefused()
        {
            string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("SERIAL|DESKTOP_NOTES|ACTIVATED|2026-01-01|MACHINE|NO_EXPIRY"));
            string license = payload + "." + Convert.ToBase64String(new byte[32]);

            string verification = DesktopNotesLicense.ExtractSignatureVerification(license);
            // The verification comes back Base64-encoded and encrypted with the same keys, so it
            // is decoded and decrypted before being compared with Failed.
            Assert.Equal("Failed", NotesStorage.DecryptWithKeys(Convert.FromBase64String(verification)));
        }

        [Fact]
        public void ALicenceWithoutItsTwoPartsHasNoSerialNumber()
        {
            Assert.Equal("", DesktopNotesLicense.ExtractSerialNumber("no-dot-in-this-licence"));
        }
    }
}
