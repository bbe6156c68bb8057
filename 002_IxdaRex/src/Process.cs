using System.Diagnostics;
using Seldevel.Common;

namespace IxdaRex
{
    /// <summary>
    /// The Process class is designed to provide simple access to key pieces of information about
    /// the product and the machine it runs on from a common place.
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// Starts with a ConditionSerializer; Initialize replaces it, so call it before reading any
        /// product values.
        /// </summary>
        private static NodeLoader productInfo = new ConditionSerializer();
        private static NetworkInfo features = new NetworkInfo();
        private static string issueTrackerUrl;

        /// <summary>
        /// Gets or sets the product info.
        /// </summary>
        /// <value>The product info.</value>
        public static NodeLoader ProductInfo
        {
            get
            {
                return productInfo;
            }
            private set
            {
                productInfo = value;
            }
        }

        /// <summary>
        /// Gets the product os.
        /// </summary>
        /// <value>The current os.</value>
        public static ProductOS ProductOS => ProductInfo.ProductOS;
        /// <summary>
        /// Gets the about info.
        /// </summary>
        /// <value>The about info.</value>
        public static FileEditor ProductAbout => ProductInfo.AboutInfo;
        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        /// <value>The features.</value>
        public static NetworkInfo Features
        {
            get
            {
                return features;
            }
            private set
            {
                features = value;
            }
        }

        /// <summary>
        /// Gets the data folder.
        /// </summary>
        /// <value>The data folder.</value>
        public static string DataFolder => ProductInfo.AppDataFolder;

        /// <summary>
        /// Gets the issue tracker URL for submitting bugs/feature requests.
        /// </summary>
        /// <value>The issue tracker URL.</value>
        public static string URL_IssueTracker
        {
            get
            {
                // Loads the URL lazily and caches it; an empty result is fetched again on the next
                // read.
                if (string.IsNullOrEmpty(issueTrackerUrl))
                {
                    issueTrackerUrl = ProductInfo.ReplaceRegistry();
                }
                return issueTrackerUrl;
            }
        }

        /// <summary>
        /// Gets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        public static string MachineName => ProductInfo.MachineName;
        /// <summary>
        /// Gets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public static string UserName => ProductInfo.Username;
        /// <summary>
        /// Initialize the specified productInfo.
        /// </summary>
        /// <param name="productInfo">Product info.</param>
        public static void Initialize(NodeLoader productInfo)
        {
            // Every property reading ProductInfo reflects the new value, but a cached issue
            // tracker URL is kept.
            ProductInfo = productInfo;
        }
    }
}
