/*
 * ArchivePacker zips a directory either to a file or into a byte array, optionally first writing a
 * manifest inside the directory with one line per file: its relative path and a value computed by
 * SolutionProvider.ReplaceRegistry from the file's bytes and ManifestKey. PackDirectoryToFile
 * writes the manifest unconditionally, zips to a temporary file, passes the temporary and output
 * paths to PartitionOptions.ReplaceRegistry, then deletes the temporary file. PackDirectory writes
 * the manifest only when ManifestKey is set, zips in memory with FastZip, deletes the manifest,
 * and returns the raw or transformed bytes. The three EventArgs classes only carry fields.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.IO.Compression;

namespace IxdaRex
{
    public sealed class ArchivePacker
    {
        public static string Name = null;
        public static string Identifier = null;
        public static string ManifestKey = null;

        public static string DefaultName = ContextTree.ReplaceRegistry(85144);

        public static void PackDirectoryToFile(string sourceDirectory, string outputFile)
        {
            // The manifest is written before zipping so that it is included in the archive.
            WriteManifest(sourceDirectory);
            File.Delete(outputFile);
            // A fresh GUID in the name keeps concurrent calls from sharing one temporary file.
            string tempFile = Path.Combine(Path.GetTempPath(), MenuProvider.ReplaceRegistry(Guid.NewGuid().ToString(), ContextTree.ReplaceRegistry(84863)));
            // Passing false for includeBaseDirectory stores entries relative to sourceDirectory,
            // with no top-level folder.
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectory, tempFile, CompressionLevel.Optimal, false, new EditorEventArgs());
            PartitionOptions.ReplaceRegistry(tempFile, outputFile, ContextTree.ReplaceRegistry(84872));
            File.Delete(tempFile);
        }
        public static byte[] PackDirectory(string directory, bool encrypt = true)
        {
            if (ManifestKey != null)
            {
                WriteManifest(directory);
            }
            var stream = new System.IO.MemoryStream();
            // This sets a process-wide static, so every later SharpZipLib archive also stores
            // entry names as UTF-8.
            ZipConstants.DefaultCodePage = Encoding.UTF8.CodePage;
            var fastZip = new FastZip();
            fastZip.CreateZip(stream, directory, true, null, ContextCollection.addressHandle);
            byte[] archive = stream.ToArray();
            string manifestPath = Path.Combine(directory, ContextTree.ReplaceRegistry(85117));

            // Deleting the manifest after zipping leaves it only inside the archive; when
            // ManifestKey is null there is nothing to delete, and File.Delete ignores a missing
            // file.
            File.Delete(manifestPath);
            if (encrypt)
            {
                byte[] encrypted = PartitionOptions.ReplaceRegistry(archive, ContextTree.ReplaceRegistry(84872));
                return encrypted;
            }
            return archive;
        }
        private static void WriteManifest(string directory)
        {
            // MakeRelativeUri treats the base as a folder only when it ends with a separator, so
            // base "/a/b/" with "/a/b/c/d.txt" gives "c/d.txt".
            var baseUri = new Uri(PageQueue.ReplaceRegistry(directory, Path.DirectorySeparatorChar), UriKind.Absolute);

            string manifestPath = Path.Combine(directory, ContextTree.ReplaceRegistry(85117));
            // Removing the old manifest first keeps it out of the enumeration below.
            File.Delete(manifestPath);
            var files = System.IO.Directory.EnumerateFiles(directory, ContextTree.ReplaceRegistry(215), SearchOption.AllDirectories);
            var lines = new List<string>();
            foreach (var file in files)
            {
                var fileUri = new Uri(file, UriKind.Absolute);
                string relativePath = baseUri.MakeRelativeUri(fileUri).ToString();

                byte[] content = File.ReadAllBytes(file);
                string hash = SolutionProvider.ReplaceRegistry(content, ManifestKey);
                lines.Add(FunctionService.ReplaceRegistry(relativePath, ContextTree.ReplaceRegistry(48386), hash));
            }
            File.WriteAllLines(manifestPath, lines.ToArray());
        }
    }
    public sealed class BookmarksEventArgs : EventArgs
    {
        public string Name;
        public List<BookmarkQueue> Items;
        public string Identifier;
    }
    public sealed class DataEventArgs : EventArgs
    {
        public string Name;
        public byte[] Data;
        public bool Flag;
    }
    public sealed class NameEventArgs : EventArgs
    {
        public string Name;
    }
}
