/*
 * Packs a folder into a zip archive and can first add a generated BuldeResource.cs. That file
 * lists every file's relative path with its content encoded through DockingPaneEditor using the
 * static name. UpdateIcons always writes the listing and leaves it in the folder. CloneCondition
 * writes it only when name is set and deletes it after zipping. In both cases the archive is
 * handed to PathLayout.OrderAssistant. All settings are static, so concurrent calls share them.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Core;

namespace IxdaRex
{
    /// <summary>
    /// A tool to generate resource files and archives from a given folder
    /// </summary>
    public sealed class MenuItemStream
    {
        public static string CreateAdapter = "Content";

        public static string background;
        public static string threshold;
        public static string name;
        public static void UpdateIcons(string bitmap, string filename)
        {
            NormalizeToolbars(bitmap);
            // The target is deleted first. The archive goes to a unique temp file that is removed
            // once OrderAssistant has written the output.
            File.Delete(filename);
            string tempFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.zip");
            // false leaves the folder's own name out of entry paths. ReferenceSet is the encoding
            // used for entry names.
            System.IO.Compression.ZipFile.CreateFromDirectory(bitmap, tempFile, CompressionLevel.Optimal, false, new ReferenceSet());
            // nameof(bitmap) passes the literal text "bitmap", not the folder path.
            PathLayout.OrderAssistant(tempFile, filename, nameof(bitmap));
            File.Delete(tempFile);
        }

        private static void ForceConsistency(string bitmap)
        {
            IEnumerable<string> files = System.IO.Directory.EnumerateFiles(bitmap, "*.*", SearchOption.AllDirectories);
            List<string> outFileNames = new List<string>();
            foreach (string filePath in files)
            {
                var extension = Path.GetExtension(filePath);
                switch (extension)
                {
                    case ".cs":
                    case ".cshtml":
                    case ".html":
                    case ".js":
                        // The text is decoded and compared with its UTF-8 bytes only to log files
                        // whose bytes change. Every file with these extensions is rewritten as
                        // UTF-8 either way.
                        string content = File.ReadAllText(filePath);
                        byte[] bytes = File.ReadAllBytes(filePath);
                        byte[] utf8Bytes = Encoding.UTF8.GetBytes(content);
                        if (!bytes.SequenceEqual(utf8Bytes))
                        {
                            Console.WriteLine($"FIXING NON UTF8 FILE: {filePath}");
                        }
                        File.WriteAllText(filePath, content, Encoding.UTF8);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds all files in dir before recursing into subfolders. Each entry name drops the first
        /// dirPos characters of the full path. For example, with dir "C:\r" and dirPos 5,
        /// "C:\r\a\b.txt" becomes "a\b.txt", and CleanName turns that into "a/b.txt".
        /// </summary>
        private static void RoomDictionary(string dir, ZipOutputStream zipStream, int dirPos)
        {
            string[] files = System.IO.Directory.GetFiles(dir);
            foreach (var file in files)
            {
                var info = new System.IO.FileInfo(file);
                var entryName = file.Substring(dirPos);
                entryName = ZipEntry.CleanName(entryName);
                var newEntry = new ZipEntry(entryName);
                // The timestamp and size come from the file on disk.
                newEntry.DateTime = info.LastWriteTime;
                newEntry.Size = info.Length;
                zipStream.PutNextEntry(newEntry);
                byte[] buffer = new byte[4096];
                using (System.IO.FileStream fs = File.OpenRead(file))
                {
                    StreamUtils.Copy(fs, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }

            string[] subDirs = System.IO.Directory.GetDirectories(dir);
            foreach (var subDir in subDirs)
            {
                RoomDictionary(subDir, zipStream, dirPos);
            }
        }

        public static byte[] CloneCondition(string bitmap, bool includeLogic = true)
        {
            if (name != null)
            {
                NormalizeToolbars(bitmap);
            }

            System.IO.MemoryStream outputMemStream = new System.IO.MemoryStream();
            // This changes SharpZipLib's process-wide default code page, so later archives also
            // use UTF-8 names.
            ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;
            FastZip zipper = new FastZip();
            // Recurses into subfolders, applies no file filter and uses
            // ActionQueue.filterAvailable as the directory filter.
            zipper.CreateZip(outputMemStream, bitmap, true, (string) null, ActionQueue.filterAvailable);
            // The bytes are captured before the generated file is removed, so the archive still
            // contains it.
            byte[] result = outputMemStream.ToArray();
            string sourcePath = Path.Combine(bitmap, "BuldeResource.cs");
            File.Delete(sourcePath);
            if (includeLogic)
            {
                byte[] compressionIndicator = PathLayout.OrderAssistant(result, nameof(bitmap));
                return compressionIndicator;
            }
            return result;
        }

        private static void NormalizeToolbars(string bitmap)
        {
            // The trailing separator makes MakeRelativeUri treat the folder as a directory. For
            // example, "/res" and "/res/img/a.png" give "img/a.png" instead of a path that starts
            // with "res/".
            Uri resourceRootPath = new Uri(bitmap + Path.DirectorySeparatorChar, UriKind.Absolute);
            string builderPath = Path.Combine(bitmap, "BuldeResource.cs");
            // Removing the old listing first keeps it out of the enumeration below.
            File.Delete(builderPath);

            IEnumerable<string> files = System.IO.Directory.EnumerateFiles(bitmap, "*.*", SearchOption.AllDirectories);
            List<string> outFileNames = new List<string>();
            foreach (var filePath in files)
            {
                Uri fileUri = new Uri(filePath, UriKind.Absolute);
                // MakeRelativeUri returns an escaped string, so characters such as spaces come out
                // percent-encoded.
                string relativeUri = resourceRootPath.MakeRelativeUri(fileUri).ToString();

                byte[] fileBytes = File.ReadAllBytes(filePath);
                string encodedContent = DockingPaneEditor.OrderAssistant(fileBytes, name);
                // Every file is labelled "image/png", whatever its extension.
                outFileNames.Add(ActionEditor.OrderAssistant(relativeUri, "image/png", encodedContent));
            }

            File.WriteAllLines(builderPath, outFileNames.ToArray());
        }
    }
}
