/*
 * Web command handlers that act on collectors and stored summaries named in the query string. Most
 * handlers check the "id" value with ToolbarDictionary.IncreaseConfig and, only when it returns
 * true, fetch the matching ToolbarQueue through WebServer.GetVMforCollector. ViewIP and
 * ViewSummary resolve a hop's address, start a new trace on WebServer.PingServer, wrap its
 * collector in a new ToolbarQueue and register it in WebServer.WebView.Targets under its
 * CollectorId. Each handler ends in WebServer.GetResponse with processRequestToo set, passing the
 * affected queue or null.
 */
using System;
using System.Collections.Generic;
using Nancy;
using System.Net;
using System.Data.SQLite;
using IxdaRex;

namespace WebInterface.Modules
{
    public partial class CmdModule : NancyModule
    {
        /// <summary>
        /// Deletes the stored summary named by the "id" query value; an id that names no summary
        /// throws in GetSummary.
        /// </summary>
        private dynamic DeleteDB(dynamic parameters)
        {
            PartitionInvoker report = WebServer.GetSummary(Request.Query["id"]);
            // Only a non-null summary is deleted; the response is built either way.
            if (report != null)
                WebServer.PingServer.DeleteSummary(report.UniqueID);
            return WebServer.GetResponse(null, null, Request, processRequestToo: true);
        }

        private dynamic ViewTarget(dynamic parameters)
        {
            ToolbarQueue VM = null;
            string target = Request.Query["id"];
            // When the check fails, VM stays null and the response carries no queue.
            if (ToolbarDictionary.IncreaseConfig(target, string.Empty)){
                VM = WebServer.GetVMforCollector(target);
                VM.Start();
            }
            return WebServer.GetResponse(VM,null, Request, processRequestToo: true);
        }

        private dynamic RemoveUnTarget(dynamic parameters)
        {
            ToolbarQueue VM = null;
            string target = Request.Query["id"];
            if (ToolbarDictionary.IncreaseConfig(target, string.Empty))
            {
                VM = WebServer.GetVMforCollector(target);
                VM.Pause();
            }
            return WebServer.GetResponse(VM, null, Request, processRequestToo: true);
        }

        private dynamic ViewIP(dynamic parameters)
        {
            ToolbarQueue ID = null;
            string target = Request.Query["id"];
            if (ToolbarDictionary.IncreaseConfig(target, string.Empty))
            {
                ID = WebServer.GetVMforCollector(target);
                // The original target is read before the old queue is detached, because it is
                // needed to rebuild the trace that replaces it.
                string OriginalTarget = ID.OriginalTarget;
                ID.DetachCollector(true);
                ControlService hop = ControlService.IncreaseConfig(OriginalTarget);
                System.Net.IPAddress one_ip = hop.IPAddress;
                if (one_ip == null)
                {
                    // A hop with no IPAddress of its own falls back to TextFile.ecu; if that also
                    // yields null the request fails with an exception.
                    one_ip = TextFile.ecu(hop);
                    if (one_ip == null)
                        throw new Exception($"IP Address does not exist for Hop {OriginalTarget}.");
                }

                // A zero TimeSpan is passed here; the returned id is then used to fetch the new
                // trace's collector.
                string cid = WebServer.PingServer.CreateNewTrace(hop.RebuildControl, one_ip, hop.Hostname, null, new TimeSpan(), null, true);
                var RTWT = WebServer.PingServer.GetCollectorByID(cid);
                ID = new ToolbarQueue(WebServer.PingServer, WebServer.Connection.LicenseService, Seldevel.Settings.DisplaySettings.GetDefaults(), Seldevel.Settings.GeneralSettings.GetDefaults(), WebServer.TargetColDefs.dyl(), new QueueSite(
                (obj, ts) =>{
                    obj.Invoke();
                }));
                ID.AttachCollector(RTWT);
                // Registering under CollectorId is what lets RemoveID later find and drop this
                // queue.
                WebServer.WebView.Targets.Add(ID.CollectorId, ID);
                return WebServer.GetResponse(ID, null, Request, processRequestToo: true);
            }
            return WebServer.GetResponse(ID, null, Request, processRequestToo: true);
        }

        private dynamic RemoveID(dynamic parameters)
        {
            ToolbarQueue ID = null;
            string target = Request.Query["id"];
            if (ToolbarDictionary.IncreaseConfig(target, string.Empty))
            {
                ID = WebServer.GetVMforCollector(target);
                // The queue is removed from Targets before its collector is detached.
                WebServer.WebView.Targets.Remove(ID.CollectorId);
                ID.DetachCollector(true);
            }
            // A null model is always returned, since the queue has been removed.
            return WebServer.GetResponse(null, null, Request, processRequestToo: true);
        }

        private dynamic ViewSummary(dynamic parameters)
        {
            // This handler reads "target" rather than "id" and skips the IncreaseConfig check, so
            // it always builds a new trace.
            string target = Request.Query["target"];
            ControlService node = ControlService.IncreaseConfig(target);
            System.Net.IPAddress IP = node.IPAddress;
            if(IP == null)
            {
                IP = TextFile.ecu(node);
                if (IP == null)
                    throw new Exception($"IP Address does not exist for Hop {target}.");
            }
            string Cid = WebServer.PingServer.CreateNewTrace(node.RebuildControl, IP, node.Hostname, null, new TimeSpan(), null, true);
            var RTWT = WebServer.PingServer.GetCollectorByID(Cid);
            ToolbarQueue ID = new ToolbarQueue(WebServer.PingServer, WebServer.Connection.LicenseService, Seldevel.Settings.DisplaySettings.GetDefaults(), Seldevel.Settings.GeneralSettings.GetDefaults(), WebServer.TargetColDefs.dyl(), new QueueSite(
                (obj, ts) =>{
                    obj.Invoke();
                }));
            ID.AttachCollector(RTWT);
            WebServer.WebView.Targets.Add(ID.CollectorId, ID);
            return WebServer.GetResponse(ID, null, Request, processRequestToo: true);
        }
    }
}
