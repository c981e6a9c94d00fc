/*
 * Round-trips files through FileHelper.ArchiveHelper: one test builds a zip entry by entry and
 * reads those entries back, and the other zips a folder tree and extracts it again. Each test
 * works inside its own temporary folder, which is deleted afterwards.
 */
using DesktopNotes.Utils;
using Xunit;

namespace StickyNotesDemo.Tests
{
    public sealed class ArchiveHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a fresh,
        /// uniquely named folder under the temp path.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("DesktopNotesTests").FullName;

        public void Dispose()
        {
            // Deleting recursively removes the zips and extracted trees along with the folder.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ACustomZipReadsBackItsTextAndBinaryEntries()
        {
            string zip = Path.Combine(folder, "custom.zip");
            // Bytes at both ends of the byte range check that binary content comes back unaltered.
            byte[] data = { 0, 1, 2, 255 };
            FileHelper.ArchiveHelper.CreateCustomZip(zip, archive =>
            {
                // The check mark is outside ASCII, so the text's encoding has to survive the round
                // trip.
                FileHelper.ArchiveHelper.AddTextFile(archive, "info/readme.txt", "notes ✓");
                FileHelper.ArchiveHelper.AddBinaryFile(archive, "data/binary.dat", data);
            });

            Assert.Equal("notes ✓", FileHelper.ArchiveHelper.ReadTextFile(zip, "info/readme.txt"));
            Assert.Equal(data, FileHelper.ArchiveHelper.ReadBinaryFile(zip, "data/binary.dat"));
            Assert.Throws<FileNotFoundException>(() => FileHelper.ArchiveHelper.ReadTextFile(zip, "missing.txt"));
            Assert.Throws<FileNotFoundException>(() => FileHelper.ArchiveHelper.ReadBinaryFile(zip, "missing.dat"));
        }

        [Fact]
        public void AZipOfAFolderExtractsItsFilesBack()
        {
            // Creating source/sub also creates source, and Parent gives source's path, so the
            // zipped folder holds both a file and a subfolder.
            string source = Directory.CreateDirectory(Path.Combine(folder, "source", "sub")).Parent!.FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "second");
            string zip = Path.Combine(folder, "folder.zip");
            string target = Path.Combine(folder, "target");

            FileHelper.ArchiveHelper.CreateZipFromDirectory(source, zip);
            FileHelper.ArchiveHelper.ExtractZip(zip, target);

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            // The file in the subfolder comes back at the same relative path.
            Assert.Equal("second", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        }
    }
}
