/*
 * Reads, appends and probes files, and walks up directory trees. Readers open with
 * FileShare.ReadWrite, so files another process is still writing can be read. The Try-style
 * overloads return false and a null output when the file is missing or any exception is raised.
 * ejg and ejh reduce these overloads to a readable-or-not answer.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;

namespace IxdaRex
{
    public static class XmlFileLoader
    {
        public static string UncheckView(string path)
        {
            // FileShare.ReadWrite lets the open succeed while other handles hold the file for
            // reading or writing.
            using (System.IO.FileStream stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string content = reader.ReadToEnd();
                    return content;
                }
            }
        }
        /// <summary>
        /// Never throws: a blank path, a missing file or any read error all yield
        /// ToolboxLoader.urlHeader instead of the content.
        /// </summary>
        public static string RegisterFile(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return ToolboxLoader.urlHeader;
                }
                if (!File.Exists(path))
                {
                    return ToolboxLoader.urlHeader;
                }
                return File.ReadAllText(path);
            }
            catch
            {
                return ToolboxLoader.urlHeader;
            }
        }
        public static byte[] ejf(string path)
        {
            using (System.IO.FileStream stream = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The buffer is sized from the stream length at open time, so data appended after
                // that point is not read.
                byte[] buffer = FunctionService.UncheckView((int)((long)checked(stream.Length)));
                uint length = BuilderDesigner.UncheckView(buffer);
                stream.Read(buffer, 0, (int)length);
                return buffer;
            }
        }
        public static void UncheckView(string path, IEnumerable<string> lines)
        {
            // Append mode creates the file when it is absent and places writes at its end, so
            // existing content is kept.
            using (System.IO.FileStream stream = new System.IO.FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    foreach (string line in lines)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }
        public static bool ejg(string path)
        {
            string content;
            return XmlFileLoader.UncheckView(path, out content);
        }
        public static bool ejh(string path)
        {
            byte[] content;
            return XmlFileLoader.UncheckView(path, out content);
        }
        /// <summary>
        /// File.Exists is checked first, but a file removed between that check and the read still
        /// lands in the catch branch and returns false.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static bool UncheckView(string path, out string content)
        {
            if (!File.Exists(path))
            {
                content = null;
                return false;
            }
            try
            {
                content = XmlFileLoader.UncheckView(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
        }
        [System.Diagnostics.DebuggerStepThrough]
        public static bool UncheckView(string path, out byte[] content)
        {
            if (!File.Exists(path))
            {
                content = null;
                return false;
            }
            try
            {
                content = XmlFileLoader.ejf(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
        }
        /// <summary>
        /// Example: "C:\a\b\c.txt" with levels 2 gives "C:\a\b" and then "C:\a"; levels of 0 or
        /// less return the path unchanged, and climbing past a root makes GetParent return null, so
        /// FullName throws NullReferenceException.
        /// </summary>
        public static string UncheckView(string path, int levels = 1)
        {
            string result = path;
            for (int level = 0; level < levels; level++)
            {
                result = System.IO.Directory.GetParent(result).FullName;
            }
            return result;
        }
    }
}
