/*
 * Carries serialized traits, a template, a reference and settings as plain strings; SettingStorage
 * fills it from resource files and the current server settings.
 */
using Remoting;

namespace Seldevel.Settings
{
    [ConstructClass(ConstructType.All)]
    public class MetaStuff : IMetaStuff
    {
        public MetaStuff()
        {
        }
        public string Traits
        {
            get; set;
        }
        public string Reference
        {
            get; set;
        }
        public string Settings
        {
            get;set;
        }
        public string Template
        {
            get;set;
        }
    }
}
