using System;
using System.Reflection;

namespace IxdaRex
{
    sealed class PluginSerializer
    {
        static readonly System.Reflection.Assembly _assembly;

        /// <summary>
        /// Both resolve handlers are hooked before Assembly.Load, so the load below can be served
        /// from the embedded resource.
        /// </summary>
        static PluginSerializer()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            var a = System.Reflection.Assembly.GetExecutingAssembly();
            var name = AssemblyName(a);
            _assembly = System.Reflection.Assembly.Load(name);
        }

        internal static void LoadPlugins()
        {
        }

        static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var dll = System.Reflection.Assembly.GetExecutingAssembly();
            var name = AssemblyName(dll);
            // Only requests whose name starts with the executing assembly's simple name plus '&'
            // are served here. Any other request returns null so other resolvers can try.
            if (args.Name.StartsWith(name))
            {
                var stream = dll.GetManifestResourceStream(name);
                var data = stream.ReadBytes(97);
                return System.Reflection.Assembly.Load(data);
            }

            return null;
        }

        /// <summary>
        /// The display name is cut at the first comma to keep only the simple name, then '&amp;' is
        /// appended. If there is no comma, the whole name is used.
        /// </summary>
        static string AssemblyName(System.Reflection.Assembly a)
        {
            var name = a.FullName;
            var idx = name.IndexOf(',');
            if (idx >= 0)
                name = name.Substring(0, idx);
            return name + '&';
        }

        static System.Reflection.Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            // A resource request is answered only when the loaded assembly holds a resource with
            // that exact name.
            if (_assembly != null)
            {
                foreach (var n in _assembly.GetManifestResourceNames())
                {
                    if (n == args.Name)
                        return _assembly;
                }

                return null;
            }

            return _assembly;
        }
    }
}
