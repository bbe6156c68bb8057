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
        /// Deletes the stored summary named by the "id" query value; an id that resolves to no
        /// report is ignored and the response is still sent.
        /// </summary>
        private dynamic DeleteDB(dynamic parameters)
        {
            SelectionDesigner report = WebView.ReportSelectChangedEventHandler(Request.Query["id"]);
            if (report != null)
                WebServer.PingServer.DeleteSummary(report.RebuildDatabase);
            return WebServer.GetResponse(null, null, Request, setCookies: true);
        }

        private dynamic ViewTarget(dynamic parameters)
        {
            DockingPaneDictionary VM = null;
            string target = Request.Query["id"];
            // The id must pass this check before the collector lookup; otherwise VM stays null and
            // the response is built with no view model.
            if (StubTable.ReplaceRegistry(target, string.Empty)){
                VM = WebServer.GetVMforCollector(target);
                VM.ReplaceSolution();
            }
            return WebServer.GetResponse(VM,null, Request, setCookies: true);
        }

        private dynamic RemoveUnTarget(dynamic parameters)
        {
            DockingPaneDictionary VM = null;
            string target = Request.Query["id"];
            if (StubTable.ReplaceRegistry(target, string.Empty))
            {
                VM = WebServer.GetVMforCollector(target);
                VM.HideBookmark();
            }
            return WebServer.GetResponse(VM, null, Request, setCookies: true);
        }

        /// <summary>
        /// Starts a new trace to the hop stored as the existing target's OriginalTarget; the
        /// existing trace gets IncreaseQueue(true) first.
        /// </summary>
        private dynamic ViewIP(dynamic parameters)
        {
            DockingPaneDictionary ID = null;
            string target = Request.Query["id"];
            if (StubTable.ReplaceRegistry(target, string.Empty))
            {
                ID = WebServer.GetVMforCollector(target);
                // OriginalTarget is read before IncreaseQueue runs on the old view model.
                string OriginalTarget = ID.OriginalTarget;
                ID.IncreaseQueue(true);
                TreeNode hop = TreeNode.ReplaceRegistry(OriginalTarget);
                System.Net.IPAddress one_ip = hop.IPAddress;
                // When the hop carries no address, a second lookup is tried; a hop with neither
                // aborts the request with an exception.
                if (one_ip == null)
                {
                    one_ip = StreamQueue.fcy(hop);
                    if (one_ip == null)
                        throw new Exception($"IP Address does not exist for Hop {OriginalTarget}.");
                }

                // A zero TimeSpan and null optional values are passed; the returned id is used to
                // fetch the new collector.
                string cid = WebServer.PingServer.CreateNewTrace(hop.JoinNode, one_ip, hop.Hostname, null, new TimeSpan(), null, true);
                var RTWT = WebServer.PingServer.GetCollectorByID(cid);
                ID = new DockingPaneDictionary(WebServer.PingServer, WebServer.Connection.LicenseService, Seldevel.Settings.DisplaySettings.GetDefaults(), Seldevel.Settings.GeneralSettings.GetDefaults(), WebServer.TargetColDefs.eyi(), new ImageDictionary(
                (obj, ts) =>{
                    obj.Invoke();
                }));
                ID.BuildDomain(RTWT);
                // Register under the new view model's key so later requests can find it;
                // Dictionary.Add throws if that key is already present.
                WebServer.WebView.Targets.Add(ID.RebuildDatabase, ID);
                return WebServer.GetResponse(ID, null, Request, setCookies: true);
            }
            return WebServer.GetResponse(ID, null, Request, setCookies: true);
        }

        private dynamic RemoveID(dynamic parameters)
        {
            DockingPaneDictionary ID = null;
            string target = Request.Query["id"];
            if (StubTable.ReplaceRegistry(target, string.Empty))
            {
                ID = WebServer.GetVMforCollector(target);
                // Unregister before IncreaseQueue so the entry is gone from Targets whatever that
                // call does.
                WebServer.WebView.Targets.Remove(ID.RebuildDatabase);
                ID.IncreaseQueue(true);
            }
            return WebServer.GetResponse(null, null, Request, setCookies: true);
        }

        /// <summary>
        /// Unlike ViewIP, the hop comes straight from the "target" query value with no id check
        /// first.
        /// </summary>
        private dynamic ViewSummary(dynamic parameters)
        {
            string target = Request.Query["target"];
            TreeNode node = TreeNode.ReplaceRegistry(target);
            System.Net.IPAddress IP = node.IPAddress;
            if(IP == null)
            {
                IP = StreamQueue.fcy(node);
                if (IP == null)
                    throw new Exception($"IP Address does not exist for Hop {target}.");
            }
            string Cid = WebServer.PingServer.CreateNewTrace(node.JoinNode, IP, node.Hostname, null, new TimeSpan(), null, true);
            var RTWT = WebServer.PingServer.GetCollectorByID(Cid);
            DockingPaneDictionary ID = new DockingPaneDictionary(WebServer.PingServer, WebServer.Connection.LicenseService, Seldevel.Settings.DisplaySettings.GetDefaults(), Seldevel.Settings.GeneralSettings.GetDefaults(), WebServer.TargetColDefs.eyi(), new ImageDictionary(
                (obj, ts) =>{
                    obj.Invoke();
                }));
            ID.BuildDomain(RTWT);
            WebServer.WebView.Targets.Add(ID.RebuildDatabase, ID);
            return WebServer.GetResponse(ID, null, Request, setCookies: true);
        }
    }
}
