/*
 * Holds a platform name, a build date and a System.Version, and formats the version as short, full
 * and build-number strings. The constructors place the third and fourth inputs in the opposite
 * Version slots, and the formatting properties read them back the same way, so FullVersion prints
 * the components in input order.
 */
using System;

namespace IxdaRex
{
    public sealed class FileEditor
    {
        public FileEditor(string platform, string versionString, DateTime date)
        {
            Platform = platform;
            Version v = new Version(versionString);
            Version = new Version(v.Major, v.Minor, (v.Revision > 0)? v.Revision: 0, (v.Build > 0)? v.Build: 0);
            BuildDate = date;
        }

        /// <summary>
        /// int.Parse throws on text that is not numeric, before any field is set.
        /// </summary>
        public FileEditor(string platform, string major, string minor, string build, string revision, DateTime date)
            :this(platform, int.Parse(major), int.Parse(minor), int.Parse(build), int.Parse(revision), date)
        {
        }

        public FileEditor(string platform, int major, int minor, int build, int revision, DateTime date)
        {
            Platform = platform;
            // The build argument goes into Version.Revision and the revision argument into
            // Version.Build. A negative argument makes the Version constructor throw.
            Version = new Version(major, minor, revision, build);
            BuildDate = date;
        }

        public string Platform { get; private set; }
        public DateTime BuildDate { get; private set; }
        public Version Version { get; private set; }

        public string ShortVersion => string.Join(".", Version.Major, Version.Minor, Version.Revision);

        public string BuildNumber => Version.Build.ToString();

        public string FullVersion => string.Join(".", Version.Major, Version.Minor, Version.Revision, Version.Build);

        public override string ToString()
        {
            return string.Concat(Platform, " ", FullVersion);
        }
    }
}
