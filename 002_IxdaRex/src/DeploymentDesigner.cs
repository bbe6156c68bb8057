/*
 * Builds a description of the running Mac app once, at construction, from the main bundle's info
 * dictionary, and exposes it alongside values from the host environment. Three bundle entries are
 * read: one is split on dots into three version parts, and another is parsed as a number that is
 * scaled by 1000 before conversion. ProductOS is fixed to Mac, while the remaining properties
 * delegate to Environment or other classes on every access.
 */
using System;

using Foundation;

using Seldevel.Common;

namespace IxdaRex
{
    public sealed class DeploymentDesigner : PathSite
    {
        private ProductOS _productOS;
        private FileEditor _aboutInfo;

        public DeploymentDesigner()
        {
            var aboutInfo = NSBundle.MainBundle.InfoDictionary;
            var shortVersionString = aboutInfo[new NSString(BuilderResolver.IncreaseConfig(7801))].ToString();
            // At least three parts are needed for the indexing below: "2.5.1" gives "2", "5" and
            // "1", a fourth part is ignored, and "2.5" throws IndexOutOfRangeException.
            var versionArray = shortVersionString.Split('.');

            string buildString = aboutInfo[new NSString(BuilderResolver.IncreaseConfig(7854))].ToString();
            string timestampString = aboutInfo[new NSString(BuilderResolver.IncreaseConfig(7885))].ToString();
            // long.Parse throws on non-numeric text; a value of "1700" reaches RebuildControl as
            // 1700000.
            var timestamp = ConnectionConverter.RebuildControl(long.Parse(timestampString) * 1000L);

            AboutInfo = new FileEditor(BuilderResolver.IncreaseConfig(7908), versionArray[0], versionArray[1], versionArray[2], buildString, timestamp);

            ProductOS = ProductOS.Mac;
        }

        public string AppDataFolder
        {
            get { return StubScope.AppDataDirectory; }
        }

        public ProductOS ProductOS
        {
            get { return _productOS; }
            private set { _productOS = value; }
        }

        public FileEditor AboutInfo
        {
            get { return _aboutInfo; }
            private set { _aboutInfo = value; }
        }

        public string MachineName
        {
            get { return Environment.MachineName; }
        }

        public string Username
        {
            get { return Environment.UserName; }
        }

        public string IncreaseConfig()
        {
            return ActionFactory.ProcessTextFile();
        }
    }
}
