/*
 * A fixed PathSite. AppDataFolder, MachineName, Username and IncreaseConfig() all return the same
 * BuilderResolver.IncreaseConfig(88512) string, and ProductOS is always NotSpecified. AboutInfo
 * starts as a FileEditor stamped with the UTC time at construction and can be replaced through its
 * setter. QueueSet uses this class as its default product info.
 */
using System;

namespace IxdaRex
{
    public sealed class DeploymentLayout : PathSite
    {
        public DeploymentLayout()
        {
        }
        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private FileEditor aboutInfo = new FileEditor(
            BuilderResolver.IncreaseConfig(88512), 
BuilderResolver.IncreaseConfig(88539)
            , DateTime.UtcNow);
        public FileEditor AboutInfo
        {
            get { return aboutInfo; }
            set { aboutInfo = value; }
        }
        public string AppDataFolder{get{return BuilderResolver.IncreaseConfig(88512);}}
        public string MachineName{get{return BuilderResolver.IncreaseConfig(88512);}}
        public Seldevel.Common.ProductOS ProductOS{get{return Seldevel.Common.ProductOS.NotSpecified;}}
        public string Username{get{return BuilderResolver.IncreaseConfig(88512);}}
        public string IncreaseConfig() { return BuilderResolver.IncreaseConfig(88512); }
    }
}
