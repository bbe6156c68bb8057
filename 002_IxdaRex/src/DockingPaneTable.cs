/*
 * Runs an update check on startup or on request. A non-manual call first waits half a second.
 * Unless notices are set to Never, it may post a form to an update URL and parse the JSON reply.
 * It then records the check in the settings and keeps the raw reply for next time. When no reply
 * is available, it falls back to the stored reply or to built-in JSON. Finally it decides whether
 * to show a dialog, show a notice through PluginManager, or stay silent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LocalizationResources;
using AppKit;
using Foundation;
using CoreGraphics;
using IxdaRex.Mac;

namespace IxdaRex
{
    public static class DockingPaneTable
    {
        /// <summary>
        /// With manualCheck true the delay is skipped, the request is always sent, and something is
        /// always presented. If the reply does not call for a notice, a dialog appears; otherwise
        /// PluginManager gets the notice, because every suppressing branch below requires a
        /// non-manual call.
        /// </summary>
        public async static Task ReplaceRegistry(StoreCollection settings, bool manualCheck)
        {
            if (!manualCheck)
            {
                //Let the main window pop in quickly.
                await Task.Delay(TimeSpan.FromSeconds(.5));
            }

            // Everything is skipped when notices are set to Never, unless the user asked for the
            // check.
            if (manualCheck || settings.NotifyVersionMethod != NotifyVersionMethod.Never)
            {
                // If this start value and the request below both leave versionInfo null, the null
                // check further down fills it from the stored reply or from built-in JSON.
                Newtonsoft.Json.Linq.JObject versionInfo = FormStack.addressHandle;
                bool newVersionFound = false;

                // Because && binds tighter than ||, manualCheck alone is enough. Otherwise notices
                // must be enabled and one of two helper tests must pass: one takes the last check
                // date plus seven days and now, the other takes the running version and the last
                // version checked.
                if (manualCheck || settings.NotifyVersionMethod != NotifyVersionMethod.Never && (BitmapTree.ReplaceRegistry(settings.LastVersionCheckDate.AddDays(7), DateTime.Now) || StubTable.ReplaceRegistry(Process.ReplaceRegistry.ExitOptions, settings.LastCheckedVersionNumber)))
                {
                    //current client to call home and collect latest stats that we wish to display

                    var httpClient = new System.Net.Http.HttpClient();

                    // The Authorization header is added only when the first configuration value
                    // exists; a missing password becomes an empty string.
                    if (((Newtonsoft.Json.Linq.JToken)ConnectionSerializer.ReplaceRegistry).Value<string>(ContextTree.ReplaceRegistry(93738)) != null)
                    {
                        string userName = ((Newtonsoft.Json.Linq.JToken)ConnectionSerializer.ReplaceRegistry).Value<string>(ContextTree.ReplaceRegistry(93738)) ?? string.Empty;
                        string password = ((Newtonsoft.Json.Linq.JToken)ConnectionSerializer.ReplaceRegistry).Value<string>(ContextTree.ReplaceRegistry(93779)) ?? string.Empty;
                        // The credentials are the Base64 of the user name and password joined by a
                        // format string, encoded as ASCII.
                        var credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format(ContextTree.ReplaceRegistry(73650), userName, password)));
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(ContextTree.ReplaceRegistry(93820), credentials);
                    }

                    // The configured URL wins; MenuInvoker.pathAvailable is used only when the
                    // configuration has none.
                    var updateUrl = ((Newtonsoft.Json.Linq.JToken)ConnectionSerializer.ReplaceRegistry).Value<string>(ContextTree.ReplaceRegistry(93831)) ?? MenuInvoker.pathAvailable;

                    var formValues = new List<KeyValuePair<string, string>>();
                    // The form always carries the running version; a manual check adds a second
                    // field.
                    formValues.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(93862), Process.ReplaceRegistry.ExitOptions));
                    if (manualCheck)
                        formValues.Add(new KeyValuePair<string, string>(ContextTree.ReplaceRegistry(93877), ContextTree.ReplaceRegistry(77003)));

                    var cancellation = new System.Threading.CancellationTokenSource();
                    // The 8000 ms limit applies through the token, which is passed only to
                    // PostAsync.
                    cancellation.CancelAfter(TimeSpan.FromMilliseconds(8000));
                    var responseText = string.Empty;

                    try
                    {
                        var response = await httpClient.PostAsync(updateUrl, new System.Net.Http.FormUrlEncodedContent(formValues), cancellation.Token);
                        responseText = await response.Content.ReadAsStringAsync();
                        // If the reply is not valid JSON, Parse throws and control jumps to the
                        // catch. The check date and version below are then left unchanged.
                        versionInfo = Newtonsoft.Json.Linq.JObject.Parse(responseText);

                        settings.LastVersionCheckDate = DateTime.Now;
                        settings.LastCheckedVersionNumber = Process.ReplaceRegistry.ExitOptions;

                        // In NextVersion mode the latest-version field of the new reply is
                        // compared with the same field of the previously stored reply. If the
                        // stored reply cannot be parsed, the exception is swallowed and
                        // newVersionFound stays false.
                        if (settings.NotifyVersionMethod == NotifyVersionMethod.NextVersion){
                            try{
                                Newtonsoft.Json.Linq.JObject previousInfo = Newtonsoft.Json.Linq.JObject.Parse(settings.LastVersioncheckResults);
                                if (StubTable.ReplaceRegistry(((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93888)), ((Newtonsoft.Json.Linq.JToken)previousInfo).Value<string>(ContextTree.ReplaceRegistry(93888))))
                                {
                                    // A newer version switches the mode back to Normal and moves
                                    // the delay to one minute before now.
                                    newVersionFound = true;
                                    settings.NotifyVersionMethod = NotifyVersionMethod.Normal;
                                    settings.DelayVersionNotificationTill = DateTime.Now.AddMinutes(-1);
                                }
                            }
                            catch (Exception){}
                        }

                        // The new reply is stored only after the comparison above, so that
                        // comparison still sees the previous reply.
                        settings.LastVersioncheckResults = responseText;

                        DatabaseResolver.ListFile();

                    }
                    catch (Exception)
                    {
                        // Any failure, whether a timeout, a network error or bad JSON, resets
                        // versionInfo to its start value.
                        versionInfo = FormStack.addressHandle;
                    }
                }

                // The saved reply is parsed first; if it is missing or invalid, the built-in JSON
                // string is used instead.
                if (versionInfo == null)
                {
                    try
                    {
                        var lastResults = settings.LastVersioncheckResults;
                        versionInfo = Newtonsoft.Json.Linq.JObject.Parse(lastResults);
                    }
                    catch
                    {
                        var fallbackInfo = Newtonsoft.Json.Linq.JObject.Parse(ContextTree.ReplaceRegistry(14855));
                        versionInfo = fallbackInfo;
                    }
                }

                // A notice is due when one response field matches either of two values under the
                // LineDesigner test.
                var showNotice = LineDesigner.ReplaceRegistry(((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93909)), ContextTree.ReplaceRegistry(93934))
                                 || LineDesigner.ReplaceRegistry(((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93909)), ContextTree.ReplaceRegistry(93941));

                if (manualCheck || showNotice)
                {
                    var message = ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93954));
                    var alternateMessage = ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93979));
                    var freeModeMessage = ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(94008));
                    // A blank free-mode message falls back to the main message.
                    if (string.IsNullOrWhiteSpace(freeModeMessage))
                        freeModeMessage = message;
                    var extraText = ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(94031));
                    // The notice target from configuration takes precedence over the one in the
                    // reply.
                    var noticeTarget = ((Newtonsoft.Json.Linq.JToken)ConnectionSerializer.ReplaceRegistry).Value<string>(ContextTree.ReplaceRegistry(94050)) ?? ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(94050));
                    var latestVersion = ((Newtonsoft.Json.Linq.JToken)versionInfo).Value<string>(ContextTree.ReplaceRegistry(93888));
                    // Both values are read as long and multiplied by 1000 before conversion; for
                    // example, 1,500,000 becomes 1,500,000,000.
                    var firstDate = MenuItemHelper.JoinNode(((Newtonsoft.Json.Linq.JToken)versionInfo).Value<long>(ContextTree.ReplaceRegistry(94073)) * 1000);
                    var secondDate = MenuItemHelper.JoinNode(((Newtonsoft.Json.Linq.JToken)versionInfo).Value<long>(ContextTree.ReplaceRegistry(94096)) * 1000);

                    if (!showNotice)
                    {
                        if (manualCheck)
                        {
                            // This is the manual path with no notice due: a single-button dialog
                            // shows the reply's message, or a built-in text when that is null.
                            await SymbolDictionary.etp(DatabaseResolver.AppDisplayName, message ?? ContextTree.ReplaceRegistry(94127), new string[] {LocalizationResources.Strings.DialogOkayButton});
                        }
                    }
                    else if (!manualCheck && settings.NotifyVersionMethod == NotifyVersionMethod.NextVersion && newVersionFound == false)
                    {
                        //do not show the announcement of new version since it can be more annoying to see the same one over and over
                        //or if the person is unable to update right now.
                    }
                    else if (!manualCheck && settings.NotifyVersionMethod == NotifyVersionMethod.Normal && ProjectContext.ReplaceRegistry(settings.DelayVersionNotificationTill, DateTime.Now))
                    {
                        //do not show the announcement of new version since it can be more annoying to see the same one over and over
                    }
                    else
                    {
                        // Subscription licenses always get the main message. Other licenses switch
                        // to the alternate message when both tests on the maintenance date pass:
                        // one against a date that PageService fills by ref, the other against
                        // secondDate.
                        var useMainMessage = true;
                        if (!DatabaseResolver.CurrentLicense.IsSubscription)
                        {
                            var maintenanceGoodThrough = DatabaseResolver.CurrentLicense.MaintenanceGoodThrough;
                            var comparisonDate = default(DateTime);
                            PageService.ReplaceRegistry(ref comparisonDate);
                            if (IconStack.ReplaceRegistry(maintenanceGoodThrough, comparisonDate)
                                && BitmapTree.ReplaceRegistry(DatabaseResolver.CurrentLicense.MaintenanceGoodThrough, secondDate))
                            {
                                useMainMessage = false;
                            }

                        }

                        var shownMessage = useMainMessage ? message : alternateMessage;

                        // Free mode overrides both choices above.
                        if (DatabaseResolver.CurrentLicense.IsFreeMode()) {
                            shownMessage = freeModeMessage;
                        }

                        // The instance is built from the chosen message, the target and the
                        // settings, and nothing here keeps a reference to it.
                        new PluginManager(shownMessage, noticeTarget, settings);
                    }

                }
            }
        }
    }
}
