using System.IO;
using Nancy;
using Nancy.Helpers;
using IxdaRex;

namespace WebInterface.Modules
{
    /// <summary>
    /// Serves GET /getsampledata?key=..., returning one target's sample data as a downloadable XML
    /// file.
    /// </summary>
    public class GetSampleDataModule : NancyModule
    {
        public GetSampleDataModule() : base("/getsampledata")
        {
            Get[""] = parameters =>
                {
                    string key = Request.Query["key"];
                    var vm = WebServer.GetVMforCollector(key);

                    lock (vm)
                    {
                        var ds = new System.IO.MemoryStream();

                        // Blocks until the XML is fully written, so the stream is complete before
                        // it is sent.
                        vm.SaveSessionAsync(ds, WebServer.PP2MachineInfo, WebServer.PP2Platform, WebServer.PP2os, WebServer.PP2build, -1).Wait();

                        // Rewind so the response reads the XML from the start instead of sending
                        // nothing.
                        ds.Position = 0;

                        // URL-encode the name so quotes or other characters in it cannot break the
                        // Content-Disposition header.
                        var nameEncoded = HttpUtility.UrlEncode(vm.TargetHost.PreferredName);
                        var fileName = $"{nameEncoded}.xml";

                        Response r = Response.FromStream(ds, "text/xml");
                        r.Headers.Add("Content-Disposition", $"attachment; filename=\"{fileName}\"");

                        return r;
                    }
                };
        }
    }
}
