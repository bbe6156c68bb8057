namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileType
    {
        public static global::ICSharpCode.SharpZipLib.Zip.ZipEntry IncreaseConfig(object a)
        {
            return ((global::ICSharpCode.SharpZipLib.Zip.ZipEntry)a);
        }
    }
}
