/*
 * Turns resource requests into bytes read from the app's bundled ScreenResources, after stripping
 * leading slashes from the path. RebuildControl first hands CheckPlugin a TemplateInfo, which can
 * supply replacement bytes. Otherwise the bundled resource is read. The result then passes through
 * EnableFunction inside a DeviceOptions before its bytes are returned.
 */
using System;
using System.IO;

using AngleSharp;

using AppKit;

using Foundation;

using Jint;

using MetaUI;

using MimeKit;
using MimeKit.Encodings;

namespace IxdaRex
{
    #region NetworkInvoker

    public sealed class NetworkInvoker : PcitureHelper
    {
        public static readonly string ResourceRootPath = Path.Combine(NSBundle.MainBundle.ResourceUrl.Path, BuilderResolver.IncreaseConfig(12147));

        public override byte[] RebuildControl(string realUrl)
        {
            var resourceEventArgs = new TemplateInfo();
            resourceEventArgs.managerMap = realUrl;
            resourceEventArgs.ddf = false;

            this.CheckPlugin(resourceEventArgs);

            var eventArgs = new DeviceOptions();
            eventArgs.managerMap = realUrl;

            // Because ddf starts false, the bundled bytes are used unless CheckPlugin sets ddf and
            // places its own bytes in dde.
            eventArgs.ddd = resourceEventArgs.ddf ? resourceEventArgs.dde : ScreenResources.Resources.GetBytes(this.PublishReference(realUrl), true);
            this.EnableFunction(eventArgs);

            return eventArgs.ddd;
        }

        /// <summary>
        /// A package key reads the bundled resource of that name.
        /// </summary>
        public override byte[] IncreaseConfig(string p0)
        {
            return ScreenResources.Resources.GetBytes(this.PublishReference(p0), true);
        }

        // 把url的开头的"/"、"\"去掉
        private string PublishReference(string url)
        {
            return url.TrimStart('\\', '/');
        }
    }

    #endregion NetworkInvoker
}
