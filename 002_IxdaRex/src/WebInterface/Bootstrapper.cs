using System;
using System.Collections.Generic;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using System.Reflection;
using Nancy.Session;
using Nancy.TinyIoc;
using IxdaRex;

namespace WebInterface
{
    public class Bootstrapper : DefaultNancyBootstrapper
    {
        private string _rootWebResourcesPath;
        public Bootstrapper(string rootWebResourcesPath)
        {
            this._rootWebResourcesPath = rootWebResourcesPath;
        }
        protected override void
        ConfigureConventions(NancyConventions conventions)
        {
            // Each folder is served from the path of the same name under the root web resources
            // path.
            conventions.StaticContentsConventions.Add(
                StaticContentConventionBuilder.AddDirectory("assets", "assets"));
            conventions.StaticContentsConventions.Add(
                StaticContentConventionBuilder.AddDirectory("static", "static"));
            conventions.StaticContentsConventions.Add(
                StaticContentConventionBuilder.AddDirectory("app", "app"));
            
            // The base conventions are applied after the three static folders are added.
            base.ConfigureConventions(conventions);
        }

        protected override IRootPathProvider RootPathProvider
        {
            // Relative paths resolve against the folder passed to the constructor, not the
            // application base directory.
            get { return new CustomRootPathProvider(_rootWebResourcesPath); }
        }

        protected override IEnumerable<Func<System.Reflection.Assembly, Boolean>> AutoRegisterIgnoredAssemblies
        {
            // Every assembly is skipped by auto-registration, so only the modules and startup
            // tasks listed below are used.
            get { yield return assembly => true; }
        }

        protected override IEnumerable<ModuleRegistration> Modules
        {
            get
            {
                // Listed by hand because auto-registration ignores every assembly; a new module
                // must be added here.
                yield return new ModuleRegistration(typeof(WebInterface.Modules.CmdModule));
                yield return new ModuleRegistration(typeof(WebInterface.Modules.GetImageModule));
                yield return new ModuleRegistration(typeof(WebInterface.Modules.GetSampleDataModule));
                yield return new ModuleRegistration(typeof(WebInterface.Modules.IndexModule));
            }
        }

        protected override IEnumerable<Type> ApplicationStartupTasks
        {
            get
            {
                // Also listed by hand; a startup task left out here never runs.
                yield return typeof(Nancy.Security.CsrfApplicationStartup);
                yield return typeof(FavIconApplicationStartup);
                yield return typeof(JsonpApplicationStartup);
                yield return typeof(NancyStartup);
                yield return typeof(RootPathApplicationStartup);
                yield return typeof(StaticContent);
                yield return typeof(Nancy.ViewEngines.ViewEngineApplicationStartup);
            }
        }

        /// <summary>
        /// Left empty, so no extra services are registered in the application container.
        /// </summary>
        protected override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }
        protected override void ConfigureRequestContainer(TinyIoCContainer container, NancyContext context)
        {
        }
    }
}
