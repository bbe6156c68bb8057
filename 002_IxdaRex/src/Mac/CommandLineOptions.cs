/*
 * Parses the process arguments once into a shared options object that holds service, install and
 * frozen-exception settings. The first read of Instance runs Create through a Lazy, which sets up
 * a case-insensitive Fluent Command Line Parser, reads the arguments from NSProcessInfo, parses
 * them and returns the bound object. Later reads reuse that object.
 */
using System;
using System.Linq.Expressions;

using Fclp;

using Foundation;

namespace IxdaRex.Mac
{
    public class CommandLineOptions
    {
        static private Func<IxdaRex.Mac.CommandLineOptions> asd;
        public CommandLineOptions() {}

        /// <summary>
        /// In its default mode, Lazy runs Create at most once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        static private Lazy<CommandLineOptions> _instance = new Lazy<CommandLineOptions>(Create);

        public bool ServiceMode { get; set; }
        public bool LocalServiceMode { get; set; }
        public bool InstallService { get; set; }
        public string InstallTarget { get; set; }
        public string HandleFrozenException { get; set; }


        static public CommandLineOptions Instance => _instance.Value;

        static CommandLineOptions Create()
        {
            // Because of the case-insensitive setting, spellings such as servicemode and
            // ServiceMode match the same option.
            var p = new FluentCommandLineParser<CommandLineOptions>
            {
                IsCaseSensitive = false
            };

            p.Setup(arg => arg.ServiceMode)
                .As("ServiceMode")
                .SetDefault(false);

            p.Setup(arg => arg.LocalServiceMode)
                .As("LocalServiceMode")
                .SetDefault(false);

            // InstallTarget is bound under the name InstallAsService. No default is set, so it
            // stays null when that option is absent.
            p.Setup(arg => arg.InstallTarget)
                .As("InstallAsService");

            p.Setup(arg => arg.InstallService)
                .As("InstallService")
                .SetDefault(false);

            p.Setup(arg => arg.HandleFrozenException)
                .As("HandleFrozenException")
                .SetDefault(null);

            
            string[] args = NSProcessInfo.ProcessInfo.Arguments;

            for (int i = 0; i < args.Length; ++i)
            {
                if (args[i] == "--noise")
                    if (i < args.Length - 1)
                        args[i+1] = String.Format("{0}", args[i + 1]);
            }

            var result = p.Parse(args);

            // Parse errors are only written to the console. The parsed object is still returned,
            // keeping the values that were bound and the defaults.
            if (result.HasErrors)
                Console.WriteLine(String.Format("Errors occurred parsing command line args: {0}", result.ErrorText));

            return p.Object;
        }
    }
}
