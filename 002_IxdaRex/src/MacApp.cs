/*
 * Runs the application's version check and loads files shipped in the app bundle.
 * BookmarkProvider.IncreaseConfig uses the BuilderProvider settings to decide whether to post the
 * running version to a version-check endpoint, and it stores the reply on builder. When there is
 * no reply it falls back to a cached or built-in JSON reply, then opens a dialog or an
 * OutlineContext. SolutionHelper lazily builds a lowercase-keyed map from every bundle resource
 * path to its NSUrl and resolves bytes, strings, images and streams through it. PcitureLayout
 * exposes three of those lookups with throwIfMissing set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
    public static class BookmarkProvider
    {
        /// <summary>
        /// A manual check (userRequested) always posts and always reaches the dialog or
        /// OutlineContext step; an automatic one is gated by NotifyVersionMethod, the seven-day
        /// interval and the notification delay.
        /// </summary>
        public static async Task IncreaseConfig(BuilderProvider builder, bool userRequested)
        {
            if (!userRequested)
            {
                // Automatic checks wait half a second first; manual ones start at once.
                await Task.Delay(TimeSpan.FromSeconds(0.5));
            }

            if (userRequested || builder.NotifyVersionMethod != IxdaRex.Mac.NotifyVersionMethod.Never)
            {
                // results starts from ConnectionTree.managerMap and is replaced only by a parsed
                // reply, so it keeps that value when no request is made.
                var results = ConnectionTree.managerMap;
                bool nextVersionAvailable = false;

                // An automatic check posts only when Activator.IncreaseConfig holds for the last
                // check date plus seven days and now, or ToolbarDictionary.IncreaseConfig holds
                // for the running and last checked version numbers.
                if (userRequested || (builder.NotifyVersionMethod != IxdaRex.Mac.NotifyVersionMethod.Never && (Activator.IncreaseConfig(builder.LastVersionCheckDate.AddDays(7), DateTime.Now) || ToolbarDictionary.IncreaseConfig(QueueSet.About.FullVersion, builder.LastCheckedVersionNumber))))
                {
                    HttpClient client = new HttpClient();
                    // A stored user name turns on an Authorization header whose value is the
                    // Base64 of the ASCII bytes of the user name and password formatted together;
                    // a missing password becomes empty.
                    if (AssistantLayout.Settings.Value<string>(BuilderResolver.IncreaseConfig(10415)) != null)
                    {
                        var username = AssistantLayout.Settings.Value<string>(BuilderResolver.IncreaseConfig(10415)) ?? string.Empty;
                        var password = AssistantLayout.Settings.Value<string>(BuilderResolver.IncreaseConfig(10456)) ?? string.Empty;
                        var encodedAuth = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format(BuilderResolver.IncreaseConfig(10497), username, password)));
                        client.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue(
                            BuilderResolver.IncreaseConfig(10512), encodedAuth);
                    }
                    var versionCheckUri = AssistantLayout.Settings.Value<string>(BuilderResolver.IncreaseConfig(10523)) ?? ResourceFactory.lockPosition;
                    var parameters = new List<KeyValuePair<string, string>>();
                    parameters.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(10554), QueueSet.About.FullVersion));
                    // Manual checks send one extra form field besides the running version.
                    if (userRequested)
                    {
                        parameters.Add(new KeyValuePair<string, string>(BuilderResolver.IncreaseConfig(10569), BuilderResolver.IncreaseConfig(10580)));
                    }
                    var cancellationTokenSource = new CancellationTokenSource();
                    // 0x1f40 is 8000, so the post is cancelled after eight seconds and the
                    // resulting exception lands in the outer catch.
                    cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(0x1f40));
                    string text = string.Empty;
                    try
                    {
                        HttpResponseMessage response = await client.PostAsync(versionCheckUri, new System.Net.Http.FormUrlEncodedContent(parameters), cancellationTokenSource.Token);

                        text = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
                        results = JObject.Parse(text);
                        // The check date and version are recorded only after the reply parses, so
                        // a failed request leaves both unchanged.
                        builder.LastVersionCheckDate = DateTime.Now;
                        builder.LastCheckedVersionNumber = QueueSet.About.FullVersion;
                        // In NextVersion mode, the reply's field that is later read as
                        // requestedVersionNumber is compared with the same field of the previous
                        // reply. When ToolbarDictionary.IncreaseConfig holds, the mode returns to
                        // Normal and the notification delay is set to one minute before now.
                        if (builder.NotifyVersionMethod == IxdaRex.Mac.NotifyVersionMethod.NextVersion)
                        {
                            try
                            {
                                // A missing or unparsable previous reply throws here and is
                                // ignored, which leaves the mode unchanged.
                                JObject oldVersionCheck = JObject.Parse(builder.LastVersioncheckResults);
                                if (ToolbarDictionary.IncreaseConfig(results.Value<string>(BuilderResolver.IncreaseConfig(10583)), oldVersionCheck.Value<string>(BuilderResolver.IncreaseConfig(10583))))
                                {
                                    nextVersionAvailable = true;
                                    builder.NotifyVersionMethod = IxdaRex.Mac.NotifyVersionMethod.Normal;
                                    builder.DelayVersionNotificationTill = DateTime.Now.AddMinutes(-1);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // The raw reply is cached so a later run can parse it below when results
                        // is null.
                        builder.LastVersioncheckResults = text;
                        ComponentEditor.ViewMenuItem();
                    }
                    catch (Exception)
                    {
                        // Any failure in the request or the parse restores the initial value of
                        // results; if that value is null, the cached or built-in reply is used
                        // next.
                        results = ConnectionTree.managerMap;
                    }
                }
                if (results == null)
                {
                    try
                    {
                        results = JObject.Parse(builder.LastVersioncheckResults);
                    }
                    catch
                    {
                        // A built-in JSON string is the last fallback when the cached reply is
                        // missing or cannot be parsed.
                        results = JObject.Parse(BuilderResolver.IncreaseConfig(10604));
                    }
                }

                bool updateAvailable = false;
                // An update counts as available when the same reply field matches either of two
                // fixed strings under RegistrySerializer.IncreaseConfig.
                if (RegistrySerializer.IncreaseConfig(results.Value<string>(BuilderResolver.IncreaseConfig(10609)), BuilderResolver.IncreaseConfig(10634)) || RegistrySerializer.IncreaseConfig(results.Value<string>(BuilderResolver.IncreaseConfig(10609)), BuilderResolver.IncreaseConfig(10641)))
                {
                    updateAvailable = true;
                }

                if (userRequested || updateAvailable)
                {
                    var dialogMessage = results.Value<string>(BuilderResolver.IncreaseConfig(10654));
                    var applicationUpdateMessage = results.Value<string>(BuilderResolver.IncreaseConfig(10679));
                    var version = results.Value<string>(BuilderResolver.IncreaseConfig(10708));
                    // A download URL from settings takes precedence over the one in the reply.
                    var downloadUrl = AssistantLayout.Settings.Value<string>(BuilderResolver.IncreaseConfig(10727)) ?? results.Value<string>(BuilderResolver.IncreaseConfig(10727));
                    var requestedVersionNumber = results.Value<string>(BuilderResolver.IncreaseConfig(10583));
                    // Both release timestamps are multiplied by 1000 before conversion; a missing
                    // key reads as 0 through Value<long>.
                    var releaseDate = ConnectionConverter.RebuildControl(results.Value<long>(BuilderResolver.IncreaseConfig(10750)) * 1000);
                    var latestReleaseDate = ConnectionConverter.RebuildControl(results.Value<long>(BuilderResolver.IncreaseConfig(10773)) * 1000);

                    // A manual check with no update available passes the reply's message (or a
                    // fixed fallback text) and one OK button label to ConditionTree.dup, then
                    // awaits it.
                    if (!updateAvailable)
                    {
                        if (userRequested)
                        {
                            await ConditionTree.dup(ComponentEditor.AppDisplayName, dialogMessage ?? BuilderResolver.IncreaseConfig(10804), new[] { LocalizationResources.Strings.DialogOkayButton }).ConfigureAwait(true);
                        }
                    }
                    else if (userRequested || builder.NotifyVersionMethod != IxdaRex.Mac.NotifyVersionMethod.NextVersion || nextVersionAvailable)
                    {
                        // Automatic updates are held back in NextVersion mode unless the version
                        // field changed, and in Normal mode while MethodLoader.IncreaseConfig
                        // holds for the delay date and now; manual checks skip both gates.
                        if (userRequested || (!(builder.NotifyVersionMethod == IxdaRex.Mac.NotifyVersionMethod.Normal && MethodLoader.IncreaseConfig(builder.DelayVersionNotificationTill, DateTime.Now))))
                        {
                            // Subscriptions always count as maintained. For other licenses,
                            // maintenance lapses only when two conditions hold. First,
                            // AspectCollection.IncreaseConfig holds for the good-through date
                            // against the value that DialogTree.IncreaseConfig fills in. Second,
                            // Activator.IncreaseConfig holds for that date and the latest release
                            // date.
                            bool isMaintenanceCurrent = true;
                            if (!ComponentEditor.CurrentLicense.IsSubscription)
                            {
                                var maintenanceGoodThrough = ComponentEditor.CurrentLicense.MaintenanceGoodThrough;
                                DateTime unsetDate = default(DateTime);
                                DialogTree.IncreaseConfig(ref unsetDate);
                                if (AspectCollection.IncreaseConfig(maintenanceGoodThrough, unsetDate))
                                {
                                    if (Activator.IncreaseConfig(ComponentEditor.CurrentLicense.MaintenanceGoodThrough, latestReleaseDate))
                                    {
                                        isMaintenanceCurrent = false;
                                    }
                                }
                            }

                            // The maintenance flag picks which reply message is used, and it is
                            // also passed, with the URL and builder, to OutlineContext.
                            var message = isMaintenanceCurrent ?
                               dialogMessage : applicationUpdateMessage;
                            new OutlineContext(isMaintenanceCurrent, message, downloadUrl, builder);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forwards each resource lookup to SolutionHelper with throwIfMissing true, so a missing
    /// resource raises FileNotFoundException instead of returning null.
    /// </summary>
    public sealed class PcitureLayout : PaneList
    {
        public byte[] GetResourceBytes(string resource)
        {
            // Keeps the full directory part of resource, while the string and stream lookups keep
            // only its last folder: for a/b/c.txt this searches a/b, and they search b.
            return SolutionHelper.duy(resource, true);
        }

        public string GetResourceString(string resource)
        {
            return SolutionHelper.dux(resource, true);
        }

        public System.IO.Stream GetResourceStream(string resource)
        {
            return SolutionHelper.RebuildControl(resource, true);
        }
    }

    public static class SolutionHelper
    {
        public static readonly PcitureLayout managerMap = new PcitureLayout();
        /// <summary>
        /// Lazy builds the map once, on the first lookup, and every later lookup reuses it.
        /// </summary>
        private static readonly Lazy<Dictionary<string, NSUrl>> resourceUrls = new Lazy<Dictionary<string, NSUrl>>(BuildResourceMap);

        private static Dictionary<string, NSUrl> BuildResourceMap()
        {
            Dictionary<string, NSUrl> resourceMap = new Dictionary<string, NSUrl>();

            NSError error;
            // Lists every file and folder below the bundle's resource directory as paths relative
            // to it.
            string[] paths = NSFileManager.DefaultManager
                .GetDirectoryContentRecursive(NSBundle.MainBundle.ResourcePath, out error);
            foreach (var path in paths)
            {
                // Percent-escaping lets names with spaces or other reserved characters form a URL
                // relative to ResourceUrl.
                NSString prettyPath = new NSString(path)
                    .CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8);

                var uriString = TextFileStream.IncreaseConfig(prettyPath);

                var url = new NSUrl(uriString, NSBundle.MainBundle.ResourceUrl);

                // Keys are lowercased to match the lowercased lookup key; Add throws on a
                // duplicate, so two paths that differ only by case stop the map from building.
                resourceMap.Add(path.ToLowerInvariant(), url);
            }

            return resourceMap;
        }

        public static string IncreaseConfig(string directory, string fileName)
        {
            return IncreaseConfig(directory, fileName, string.Empty, true).Path;
        }

        public static string IncreaseConfig(string fileName)
        {
            return IncreaseConfig(string.Empty, fileName, string.Empty, true).Path;
        }

        public static NSUrl IncreaseConfig(string directory, string name, string extension, bool throwIfMissing = true)
        {
            // Both this key and the map keys are lowercased, so the match ignores case; an empty
            // directory leaves the name alone, which searches the bundle root.
            string resourcePath = Path.Combine(directory, ConfigSet.IncreaseConfig(name, extension)).ToLowerInvariant();
            NSUrl url;
            if (resourceUrls.Value.TryGetValue(resourcePath, out url))
            {
                return url;
            }
            else if (throwIfMissing)
            {
                throw new FileNotFoundException(String.Format(BuilderResolver.IncreaseConfig(10873), resourcePath));
            }
            else
            {
                return null;
            }
        }

        public static System.IO.FileStream duu(string directory, string name, string extension, bool throwIfMissing = true)
        {
            var url = IncreaseConfig(directory, name, extension, throwIfMissing);
            // url is null only when throwIfMissing is false and nothing matched.
            var fileName = url?.Path;
            if (fileName == null)
            {
                return null;
            }

            // The caller owns the returned read-only stream and must dispose it.
            return File.OpenRead(fileName);
        }

        public static System.IO.FileStream IncreaseConfig(string directory, string fileName, bool throwIfMissing = true)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);

            return duu(directory, name, extension, throwIfMissing);
        }

        public static System.IO.FileStream RebuildControl(string path, bool throwIfMissing = true)
        {
            // Only the last folder of path is kept: /x/Images/a.png searches folder Images, and a
            // bare a.png searches the bundle root.
            string directory = Path.GetFileName(Path.GetDirectoryName(path));
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            return duu(directory, name, extension, throwIfMissing);
        }

        public static NSImage IncreaseConfig(string path, bool throwIfMissing = true)
        {
            string directory = Path.GetDirectoryName(path);
            // Unlike RebuildControl, the whole directory is kept, minus leading slashes, so
            // /Images/Icons/a.png searches Images/Icons.
            directory = directory.TrimStart(new[] { '/' });
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            var url = IncreaseConfig(directory, name, extension, throwIfMissing);
            if (url == null)
            {
                return null;
            }

            NSData data = NSData.FromUrl(url);
            return new NSImage(data);
        }

        public static byte[] duy(string path, bool throwIfMissing = true)
        {
            string directory = Path.GetDirectoryName(path);
            directory = directory.TrimStart(new[] { '/' });
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            var url = IncreaseConfig(directory, name, extension, throwIfMissing);
            if (url == null)
            {
                return null;
            }

            NSData data = NSData.FromUrl(url);
            return data.ToArray();
        }

        public static string duv(string directory, string name, string extension, bool throwIfMissing = true)
        {
            var url = IncreaseConfig(directory, name, extension, throwIfMissing);
            if (url == null)
            {
                return null;
            }

            NSData data = NSData.FromUrl(url);
            // The file is decoded as UTF-8 and passed through TextFileStream.IncreaseConfig before
            // being returned.
            return TextFileStream.IncreaseConfig(NSString.FromData(data, NSStringEncoding.UTF8));
        }

        public static string duw(string directory, string fileName, bool throwIfMissing = true)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);

            return duv(directory, name, extension, throwIfMissing);
        }

        public static string dux(string path, bool throwIfMissing = true)
        {
            // As in RebuildControl, only the last folder of path is used.
            string directory = Path.GetFileName(Path.GetDirectoryName(path));
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            return duv(directory, name, extension, throwIfMissing);
        }
    }

}
