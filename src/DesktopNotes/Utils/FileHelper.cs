/*
 * Image and archive helpers. The image methods compare a file's byte size with 1 MB to decide
 * whether to load it as is or decode it at a lower resolution, and the default attachment icon is
 * cached after its first load. The nested ArchiveHelper wraps System.IO.Compression: it zips and
 * unzips whole folders, and builds a create-mode archive whose entries a caller's delegate adds
 * through AddBinaryFile and AddTextFile. Its readers pull a single entry back out by name.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;

namespace DesktopNotes.Utils
{
    internal static class FileHelper
    {
        /// <summary>
        /// Filled on the first call to GetDefaultFileIcon and returned by every later call.
        /// </summary>
        static BitmapImage defaultIcon;
        public static BitmapImage GetDefaultFileIcon(string file_ext = ".txt")
        {
            if (defaultIcon != null)
            {
                return defaultIcon;
            }
            // The icon is loaded from Assets/Attachments under the application's base directory.
            // The 0.25 proportion only takes effect if that file exceeds 1 MB.
            defaultIcon = ResizeToLessThan1MB(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Attachments", "attachment_icon.png"), 0.25);
            return defaultIcon;
        }
        /// <summary>
        /// OnLoad decodes the whole image during EndInit, so the pixel size is ready at once and
        /// the file is not held open. filePath must be absolute, because the Uri constructor
        /// rejects relative paths.
        /// </summary>
        public static System.Windows.Size GetImageSize(string filePath)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(filePath);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();

            return new System.Windows.Size(image.PixelWidth, image.PixelHeight);
        }

        /// <summary>
        /// For files over 1 MB, both sides are scaled by compression_proportion times the square
        /// root of 1 MB over the file size. For example, a 4 MB file at 0.8 gives 0.8 × 0.5 = 0.4,
        /// so a 4000 × 3000 image decodes at 1600 × 1200. Only the in-memory decode shrinks; the
        /// file on disk is untouched.
        /// </summary>
        public static BitmapImage ResizeToLessThan1MB(string file, double compression_proportion = 0.8)
        {
            var sizes = GetImageSize(file);
            double old_width = sizes.Width;
            double old_height = sizes.Height;
            FileInfo fileInfo = new FileInfo(file);
            // 檢查是否超過 1MB (1024 * 1024 bytes)
            if (fileInfo.Length > 1048576)
            {
                double widthRatio = compression_proportion * Math.Sqrt(1048576.0 / fileInfo.Length);

                // 計算新的寬度
                int newWidth = (int)(old_width * widthRatio);
                int newHeight = (int)(old_height * widthRatio);
                return LoadResizedImage(file, newWidth, newHeight);
            }

            // Smaller files load at full size. Unlike LoadResizedImage, this bitmap is not frozen
            // and keeps the default cache option.
            return new BitmapImage(new Uri(file));
        }

        public static BitmapImage LoadResizedImage(string file, int width, int height)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(file);
            // 設置解碼時的像素寬度和高度（只設置其中一個會保持宽高比） 
            bitmap.DecodePixelWidth = width;
            // With both dimensions set, the decode is exactly width by height. ResizeToLessThan1MB
            // passes sizes in the original ratio, so nothing is stretched on that path.
            bitmap.DecodePixelHeight = height;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            // Freeze makes the bitmap read-only, which lets it be used from threads other than the
            // one that created it.
            bitmap.Freeze();

            return bitmap;
        }
        public static class ArchiveHelper
        {
            /// <summary>
            /// 将指定文件夹中的所有文件压缩到指定的 Zip 文件中。
            /// </summary>
            /// <param name="sourceDirectory">要压缩的源文件夹路径。</param>
            /// <param name="zipPath">生成的 Zip 文件路径。</param>
            public static void CreateZipFromDirectory(string sourceDirectory, string zipPath)
            {
                // 如果 Zip 文件已存在，则先删除
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                // CreateFromDirectory throws if zipPath already exists, hence the delete above.
                // The final false leaves out the folder itself, so entry names are relative to
                // sourceDirectory.
                ZipFile.CreateFromDirectory(sourceDirectory, zipPath, CompressionLevel.Optimal, false);
            }

            /// <summary>
            /// 将 Zip 文件中的所有文件解压到指定目录。
            /// </summary>
            /// <param name="zipPath">待解压的 Zip 文件路径。</param>
            /// <param name="destinationDirectory">解压目标目录。</param>
            public static void ExtractZip(string zipPath, string destinationDirectory)
            {
                // 如果目标目录不存在，则创建之
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }

                // The true argument overwrites files already in the destination instead of
                // throwing.
                ZipFile.ExtractToDirectory(zipPath, destinationDirectory, true);
            }

            /// <summary>
            /// 使用开放方法创建自定义 Zip 文件，允许你根据需求逐个添加文本、二进制文件或文件夹。
            /// </summary>
            /// <param name="zipPath">生成的 Zip 文件路径。</param>
            /// <param name="addEntries">
            /// 一个委托，接收 ZipArchive 实例，用户可以在此委托内部调用方法添加文件条目。
            /// 示例：添加文本文件、二进制文件或整个文件夹。
            /// </param>
            public static void CreateCustomZip(string zipPath, Action<ZipArchive> addEntries)
            {
                // 如果 Zip 文件已存在，则先删除
                if (File.Exists(zipPath))
                {
                    // The archive below starts empty and is written and closed when the using
                    // blocks end. All entries must therefore be added inside addEntries, and the
                    // ZipArchive it receives must not be kept afterwards.
                    File.Delete(zipPath);
                }

                // 以创建模式打开 Zip 文件流
                using (FileStream zipStream = new FileStream(zipPath, FileMode.Create))
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                {
                    // 调用用户提供的委托，允许自由添加条目
                    addEntries(archive);
                }
            }

            /// <summary>
            /// 向指定的 ZipArchive 中添加一个包含二进制数据的文件条目。
            /// </summary>
            /// <param name="archive">ZipArchive 对象。</param>
            /// <param name="entryName">Zip 内部的文件名（例如 "data/binary.dat"）。</param>
            /// <param name="data">二进制数据数组。</param>
            public static void AddBinaryFile(ZipArchive archive, string entryName, byte[] data)
            {
                // In create mode only one entry stream may be open at a time, so each stream is
                // closed before returning. CreateEntry does not reject a repeated entryName.
                ZipArchiveEntry entry = archive.CreateEntry(entryName);
                using (Stream entryStream = entry.Open())
                {
                    entryStream.Write(data, 0, data.Length);
                }
            }

            /// <summary>
            /// 向指定的 ZipArchive 中添加一个文本文件条目。
            /// </summary>
            /// <param name="archive">ZipArchive 对象。</param>
            /// <param name="entryName">Zip 内部的文件名（例如 "info/readme.txt"）。</param>
            /// <param name="text">要写入的文本内容。</param>
            public static void AddTextFile(ZipArchive archive, string entryName, string text)
            {
                ZipArchiveEntry entry = archive.CreateEntry(entryName);
                // Encoding.UTF8 writes a byte-order mark at the start of the entry, and
                // ReadTextFile's UTF-8 reader skips it when reading back.
                using (StreamWriter writer = new StreamWriter(entry.Open(), System.Text.Encoding.UTF8))
                {
                    writer.Write(text);
                }
            }
            /// <summary>
            /// Compresses 100,000 copies of a 24-byte line (2,400,000 bytes) in memory and prints
            /// the sizes and ratio. The third argument, true, keeps ms open after the GZipStream is
            /// disposed. Disposal is what flushes the last compressed data, so the lengths are read
            /// after that inner using.
            /// </summary>
            public static void TestGzipStreamTextCompression()
            {
                // 生成测试数据
                var text = string.Concat(Enumerable.Repeat("Hello Hello Hello Hello\n", 100000));
                byte[] data = Encoding.UTF8.GetBytes(text);

                using (var ms = new MemoryStream())
                {
                    using (var gzip = new GZipStream(ms, CompressionLevel.Optimal, true))
                    {
                        gzip.Write(data, 0, data.Length);
                    }
                    Console.WriteLine($"Original:   {data.Length:N0} bytes");
                    Console.WriteLine($"Compressed: {ms.Length:N0} bytes");
                    Console.WriteLine($"Ratio: {(double)data.Length / ms.Length:F1}x");
                }
            }
            /// <summary>
            /// 從 Zip 檔案中讀取指定二進制檔案的數據。
            /// </summary>
            /// <param name="zipPath">Zip 檔案路徑。</param>
            /// <param name="entryName">Zip 內部的檔案路徑（如 "data/binary.dat"）。</param>
            /// <returns>二進制數據數組。</returns>
            /// <exception cref="FileNotFoundException">若條目不存在。</exception>
            public static byte[] ReadBinaryFile(string zipPath, string entryName)
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    // GetEntry needs the exact entry path, such as "data/binary.dat". A miss
                    // becomes a FileNotFoundException carrying the entry name.
                    ZipArchiveEntry entry = archive.GetEntry(entryName);
                    if (entry == null)
                        throw new FileNotFoundException(entryName);

                    using (MemoryStream ms = new MemoryStream())
                    using (Stream entryStream = entry.Open())
                    {
                        // The whole uncompressed entry is held in memory before the array is
                        // returned.
                        entryStream.CopyTo(ms);
                        return ms.ToArray();
                    }
                }
            }

            /// <summary>
            /// 從 Zip 檔案中讀取指定文字檔案的內容。
            /// </summary>
            /// <param name="zipPath">Zip 檔案路徑。</param>
            /// <param name="entryName">Zip 內部的檔案路徑（如 "info/readme.txt"）。</param>
            /// <returns>文字檔案內容（UTF-8 編碼）。</returns>
            /// <exception cref="FileNotFoundException">若條目不存在。</exception>
            public static string ReadTextFile(string zipPath, string entryName)
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    ZipArchiveEntry entry = archive.GetEntry(entryName);
                    if (entry == null)
                        throw new FileNotFoundException(entryName);

                    using (StreamReader reader = new StreamReader(entry.Open(), System.Text.Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }
    }
}
