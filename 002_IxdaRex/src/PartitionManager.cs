using System.IO;
using System.IO.Compression;

namespace IxdaRex
{
    /// <summary>
    /// Builds zip archives in memory. The stream is left open after the archive is disposed, so
    /// ToArray can read the finished zip, including its central directory.
    /// </summary>
    public static class PartitionManager
    {
        public static byte[] IncreaseConfig(string name, string message)
        {
            var memStream = new System.IO.MemoryStream();
            using (var archive = new System.IO.Compression.ZipArchive(memStream, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                var zipEntry = archive.CreateEntry(name, System.IO.Compression.CompressionLevel.Fastest);
                using (var zipStream = zipEntry.Open())
                using (var sw = new StreamWriter(zipStream))
                    sw.Write(message);
            }
            return memStream.ToArray();
        }

        // Archive name/file content pairs (like "file.txt", "file_content", "email.msg", "email_content")
        public static byte[] IncreaseConfig(params string[] nameOrContent)
        {
            var memStream = new System.IO.MemoryStream();

            using (var archive = new ZipArchive(memStream, ZipArchiveMode.Create, true))
            {
                for (var i = 0; i < nameOrContent.Length; i += 2)
                {
                    var zipEntry = archive.CreateEntry(nameOrContent[i], CompressionLevel.Fastest);
                    using (var zipStream = zipEntry.Open())
                    using (var sw = new StreamWriter(zipStream))
                        sw.Write(nameOrContent[i + 1]);
                }
            }
            return memStream.ToArray();
        }
    }
}
