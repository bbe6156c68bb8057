/*
 * Reads and writes files for callers. The text and byte reads open the file with
 * FileShare.ReadWrite, so a file another process holds open for writing can still be read. The
 * try-style overloads turn a missing file or any read failure into false with null content. eay
 * and eaz only report whether such a read succeeds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;

namespace IxdaRex
{
    public static class LineSite
    {
        public static string IncreaseConfig(string path)
        {
            using (var filestreaming = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var file = new StreamReader(filestreaming))
            {
                var text = file.ReadToEnd();
                return text;
            }
        }

        public static string RebuildControl(string path)
        {
            try
            {
                // Returns "" for a null or blank path, a missing file or any exception, so callers
                // cannot tell these cases from an empty file.
                return string.IsNullOrWhiteSpace(path) ? "" :
                    File.Exists(path) ? File.ReadAllText(path) : "";
            }
            catch { return ""; }
        }

        public static byte[] eax(string path)
        {
            using (System.IO.FileStream filestreaming = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var data = new byte[filestreaming.Length];
                var ass = filestreaming.Read(data, 0, data.Length);
                return data;
            }
        }

        public static void IncreaseConfig(string path, IEnumerable<string> lines)
        {
            // FileMode.Append creates the file when it does not exist and writes after any
            // existing content, ending each line with the writer's default newline.
            using (System.IO.FileStream filestreaming = new System.IO.FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (var file = new StreamWriter(filestreaming, Encoding.UTF8))
            {
                foreach (string line in lines)
                {
                    file.WriteLine(line);
                }
            }
        }

        public static bool eay(string path)
        {
            string extracted;
            return IncreaseConfig(path, out extracted);
        }

        public static bool eaz(string path)
        {
            byte[] extracted;
            return IncreaseConfig(path, out extracted);
        }

	    [DebuggerStepThrough]
	    public static bool IncreaseConfig(string path, out string content)
	    {
	        // The existence check runs first, so a missing file returns false without throwing;
	        // any later failure, such as a locked file, is caught the same way.
	        if (!File.Exists(path))
	        {
	            content = null;
	            return false;
	        }
            try
            {
                content = IncreaseConfig(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
	    }

	    [DebuggerStepThrough]
	    public static bool IncreaseConfig(string path, out byte[] content)
	    {
	        if (!File.Exists(path))
            {
                content = null;
                return false;
            }
            try
            {
                content = eax(path);
                return true;
            }
            catch
            {
                content = null;
                return false;
            }
	    }
	}
}
