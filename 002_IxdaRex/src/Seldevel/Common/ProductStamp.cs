namespace Seldevel.Common
{
    /// <summary>
    /// Facts about this build of the product: it is the Mac one, and its settings live in the
    /// application data folder.
    /// </summary>
    public static class ProductStamp
    {
        public static ProductOS GetOperatingSystem()
        {
            return ProductOS.Mac;
        }

        public static string SupportFolder
        {
            get { return IxdaRex.StubScope.AppDataDirectory; }
        }
    }
}
