/*
 * Static access point for product details. Each property forwards to the current ProductInfo,
 * which starts as a DeploymentLayout and can be swapped with SetProductInfo. Features holds one
 * DirectoryScope created at type initialization.
 */
namespace IxdaRex
{
    public static class QueueSet
    {
        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private static PathSite productInfo = new DeploymentLayout();
        public static PathSite ProductInfo
        {
            get { return productInfo; }
            private set { productInfo = value; }
        }
        public static Seldevel.Common.ProductOS OS{get{return ProductInfo.ProductOS;}}
        public static FileEditor About{get{return ProductInfo.AboutInfo;}}
        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private static DirectoryScope features = new DirectoryScope();
        public static DirectoryScope Features
        {
            get { return features; }
            private set { features = value; }
        }
        private static string identifier;
        public static string AppDataFolder{get{return ProductInfo.AppDataFolder;}}
        /// <summary>
        /// Cached after the first non-empty result of ProductInfo.IncreaseConfig(). A null or empty
        /// result is fetched again on the next read, and once a value is cached, SetProductInfo no
        /// longer changes it.
        /// </summary>
        public static string Identifier
        {
            get
            {
                if( string.IsNullOrEmpty( identifier ) )
                    identifier = ProductInfo.IncreaseConfig();

                return identifier;
            }
        }
        public static string MachineName{get{return ProductInfo.MachineName;}}
        public static string Username{get{return ProductInfo.Username;}}
        public static void SetProductInfo( PathSite info )
        {
            ProductInfo = info;
        }
    }
}
