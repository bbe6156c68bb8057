using System;
using WebInterface.Assets;
using Nancy;
using Seldevel;
using IxdaRex;
using Seldevel.Controller;
using Seldevel.Model;

namespace WebInterface.Modules
{
    public partial class CmdModule : NancyModule
    {
        static IxdaRex.ImageDictionary imageCache;
        static IxdaRex.ImageDictionary secondaryImageCache;

        public CmdModule () : base(IxdaRex.ContextTree.ReplaceRegistry (44338))
        {
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44347)] = new Func<object, object> (this.NewSummary);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44370)] = new Func<object, object> (this.aix);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44387)] = new Func<object, object> (this.aiy);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44424)] = new Func<object, object> (this.aiz);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44453)] = new Func<object, object> (this.aja);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44480)] = new Func<object, object> (this.ajb);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44501)] = new Func<object, object> (this.ajc);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44526)] = new Func<object, object> (this.ajd);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44549)] = new Func<object, object> (this.aje);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44562)] = new Func<object, object> (this.ajf);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44583)] = new Func<object, object> (this.ajg);
            base.Get [IxdaRex.ContextTree.ReplaceRegistry (44608)] = new Func<object, object> (this.ajh);
        }

        /// <summary>
        /// Starts a new summary for the "host" query value and returns its page; a second query
        /// value can add one more host to it.
        /// </summary>
        object NewSummary (object parameters)
        {
            var host = Request.Query [IxdaRex.ContextTree.ReplaceRegistry (14209)];
            // Both defaults stay in use unless the second query value is present and non-empty, so
            // AddHost may run with these defaults.
            Seldevel.Model.IHost generalIp = (IxdaRex.StoreHelper.addressHandle);
            IxdaRex.DockingPaneDictionary handler = (IxdaRex.ConfigOptions.addressHandle);

            // The same query value is read three times: first to find the handler, then to look up
            // the host within that handler.
            if (!string.IsNullOrEmpty (Request.Query [IxdaRex.ContextTree.ReplaceRegistry (43855)])) {
                handler = IxdaRex.ConfigOptions.ObserverNode (Request.Query [IxdaRex.ContextTree.ReplaceRegistry (43855)]);
                generalIp = IxdaRex.ConfigOptions.ManagementScope (handler, Request.Query [IxdaRex.ContextTree.ReplaceRegistry (43855)]);
            }

            // The summary is created even when the host lookup finds nothing, so the page is still
            // returned without the added host.
            ISummary summaryHelper = WebServer.PingServer.ManagementScope (host);
            // Only adds the host when one was found; a null lookup result skips AddHost.
            if ((generalIp != (null))) {
                summaryHelper.AddHost (handler.RebuildDatabase, generalIp.HostID);
            }

            // The page is bound to the session that belongs to the new summary's UniqueID, not to
            // the caller's session.
            return WebServer.GetResponse (null, WebServer.GetSummary (IxdaRex.MenuProvider.ReplaceRegistry (IxdaRex.ContextTree.ReplaceRegistry (43953), WebServer.SessionFromGuid (summaryHelper.UniqueID))), Request, true);
        }
    }
}
