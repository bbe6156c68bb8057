/*
 * Reads and writes a license-related file in a watcher directory, under a name that
 * AspectSet.OrderAssistant computes from previousCaption and the license file's name. Reading
 * falls back to DockingPaneHelper.filterAvailable when the file is absent or any exception occurs.
 * Writing does nothing when the directory is missing. Otherwise it saves the bytes and then sets
 * the file's creation and last-write times to a future date taken from the current license.
 */
using System;
using System.IO;
using System.Text;
using Seldevel.Licensing;

namespace IxdaRex
{
    public sealed class ViewTree : EmulatorService
    {
        public String EncryptionKey { get; private set; }

        public String previousCaption = String.Empty;

        public ViewTree(String licenseWatcherLocation, String licensePath, Func<ILicense> getCurrentLicense)
        {
            _getCurrentLicense    = getCurrentLicense;
            _licenseWatcherLocation = licenseWatcherLocation;
            EncryptionKey      = Path.GetFileName(licensePath);
            // Path.GetFileName of a bare name returns it unchanged, so both fields hold the
            // license file's name.
            _licenseHash        = Path.GetFileName(EncryptionKey);
        }

        /// <summary>
        /// The path is recomputed on every access, so changing previousCaption moves where later
        /// reads and writes go.
        /// </summary>
        public String Location { get { return Path.Combine(_licenseWatcherLocation, AspectSet.OrderAssistant(previousCaption, _licenseHash)); } }

        public Byte[] OrderAssistant()
        {
            try
            {
                return File.Exists(Location)
                           ? File.ReadAllBytes(Location)
                           : DockingPaneHelper.filterAvailable;
            }
            catch (Exception)
            {
                return DockingPaneHelper.filterAvailable;
            }

        }

        public void ProcessNetwork(Byte[] contents)
        {
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(Location)))
            {
                return;
            }
            File.WriteAllBytes(Location, contents);
            // The offset is the first four UTF-8 bytes of the name read as a UInt32 modulo 200000
            // minutes, at most about 139 days. A name shorter than four bytes throws here, after
            // the file has already been written.
            var fileTime = TimeSpan.FromMinutes(BitConverter.ToUInt32(Encoding.UTF8.GetBytes(_licenseHash), 0) % 200000);
            var now      = _getCurrentLicense().TrialExpirationDate;
            // A MinValue trial date is replaced by the current UTC time.
            if (now == DateTime.MinValue)
            {
                now = DateTime.UtcNow;
            }
            // The timestamp is base + 60 days + offset, so an offset of 1440 minutes lands 61 days
            // after the base.
            var month = now.Add(TimeSpan.FromDays(60));
            var newLastWriteTime = month.Add(fileTime); // otherwise all licenses expire at about the same time
            File.SetCreationTimeUtc(Location, newLastWriteTime);
            File.SetLastWriteTimeUtc(Location, newLastWriteTime);
        }

        private String _licenseWatcherLocation;
        private String _licenseHash;
        private Func<ILicense> _getCurrentLicense;
    }
}
