/*
 * Holds one static SharpZipLib ZipFile reference shared across the whole process.
 */
using System.Net.Mail;
using System.Net.Mime;
using MimeKit;
namespace IxdaRex
{
    internal sealed class AssistantInfo
    {
        internal static ICSharpCode.SharpZipLib.Zip.ZipFile managerMap;
    }
}
