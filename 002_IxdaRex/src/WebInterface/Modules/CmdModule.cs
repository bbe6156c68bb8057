using System;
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

        public CmdModule () : base(IxdaRex.BuilderResolver.IncreaseConfig (44338))
        {
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44347)] = new Func<object, object> (this.NewSummary);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44370)] = new Func<object, object> (this.SelectHostCommand);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44387)] = new Func<object, object> (this.SetValueCommand);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44424)] = new Func<object, object> (this.DeleteDB);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44453)] = new Func<object, object> (this.ViewTarget);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44480)] = new Func<object, object> (this.RemoveUnTarget);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44501)] = new Func<object, object> (this.ViewIP);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44526)] = new Func<object, object> (this.RemoveID);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44549)] = new Func<object, object> (this.ViewSummary);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44583)] = new Func<object, object> (this.ajg);
            base.Get [IxdaRex.BuilderResolver.IncreaseConfig (44608)] = new Func<object, object> (this.GetCollectorView);
        }

        /// <summary>
        /// Starts a new summary for the "host" query value and returns its page; a second query
        /// value can add one more host to it.
        /// </summary>
        object NewSummary (object parameters)
        {
            var host = Request.Query [IxdaRex.BuilderResolver.IncreaseConfig (14209)];
            // Both defaults stay in use unless the second query value is present and non-empty, so
            // AddHost may run with these defaults.
            Seldevel.Model.IHost generalIp = (null);
            IxdaRex.ToolbarQueue handler = (null);

            // The same query value is read three times: first to find the handler, then to look up
            // the host within that handler.
            if (!string.IsNullOrEmpty (Request.Query [IxdaRex.BuilderResolver.IncreaseConfig (43855)])) {
                handler = WebServer.GetVMforCollector (Request.Query [IxdaRex.BuilderResolver.IncreaseConfig (43855)]);
                generalIp = WebServer.GetHost (handler, Request.Query [IxdaRex.BuilderResolver.IncreaseConfig (43855)]);
            }

            // The summary is created even when the host lookup finds nothing, so the page is still
            // returned without the added host.
            ISummary summaryHelper = WebServer.PingServer.CreateNewSummary (host);
            // Only adds the host when one was found; a null lookup result skips AddHost.
            if ((generalIp != (null))) {
                summaryHelper.AddHost (handler.CollectorId, generalIp.HostID);
            }

            // The page is bound to the session that belongs to the new summary's UniqueID, not to
            // the caller's session.
            return WebServer.GetResponse (null, WebServer.GetSummary (IxdaRex.BuilderResolver.IncreaseConfig (43953) + WebServer.SessionFromGuid (summaryHelper.UniqueID)), Request, true);
        }
    }
}
