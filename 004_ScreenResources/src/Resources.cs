/*
 * Finds and reads resources embedded in this assembly by a path-like name. The resource names are
 * fetched once, lazily, with the assembly-name-plus-Resources prefix removed. GetStream converts a
 * path into that dotted form and matches it against the list, and GetString and GetBytes wrap the
 * stream it returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ScreenResources
{
    public static class Resources
    {
        static readonly Assembly Assembly = 
                typeof(Resources).GetTypeInfo().Assembly
                                        ;

        static readonly string AssemblyName = Assembly.GetName().Name;
        static string EmbeddedPrefix = AssemblyName + ".Resources.";

        /// <summary>
        /// Lazy defers the reflection call to first use and reuses the array afterwards.
        /// </summary>
        static Lazy<string[]> _containedResources = new Lazy<string[]>(GetResourceList);

        public static string[] ContainedResources
        {
            get
            {
                return _containedResources.Value;
            }
        }

        private static string[] GetResourceList()
        {
            var names = Assembly.GetManifestResourceNames();
            // Replace removes the prefix wherever it occurs in a name, not only at the start.
            return names.Select(r => r.Replace(EmbeddedPrefix, string.Empty)).ToArray();
        }

        public static Stream GetStream(string path, bool throwIfNotFound = true)
        {
            // For example "img\\Logo.png" becomes "img.logo.png", which matches a stored
            // "Img.Logo.png" because the comparison ignores case.
            path = path.ToLowerInvariant().Replace('\\', '/').Trim('/').Replace('/', '.');

            foreach (var r in _containedResources.Value)
            {
                if (path.Equals (r, StringComparison.OrdinalIgnoreCase)) {
                    var s = Assembly.GetManifestResourceStream(EmbeddedPrefix + r);
                    if (s == null && throwIfNotFound) {
                        throw new Exception ("Resource not found for: " + path);
                    }
                    return s;
                }
            }
            // A path that matches no listed name returns null whatever throwIfNotFound says.
            return null;
        }
        public static string GetString(string path, bool throwIfNotFound = true)
        {
            using (var s = GetStream(path, throwIfNotFound)) {
                if (s == null) return null;
                using (var sr = new StreamReader(s)) {
                    // StreamReader decodes as UTF-8 unless a byte order mark indicates otherwise.
                    return sr.ReadToEnd();
                }
            }
        }

        public static byte[] GetBytes(string path, bool throwIfNotFound = true)
        {
            using (var s = GetStream(path, throwIfNotFound)) {
                if (s == null) return null;
                using (var br = new BinaryReader(s)) {
                    return br.ReadBytes((int)s.Length);
                }
            }
        }
    }
}
