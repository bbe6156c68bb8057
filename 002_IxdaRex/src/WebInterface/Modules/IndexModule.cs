using Nancy;

namespace WebInterface.Modules
{
    /// <summary>
    /// Serves the main web page at the module root.
    /// </summary>
    public class IndexModule : NancyModule {
        public IndexModule() {
            Get[""] = parameters => View["index.html"];
        }
    }
}
