/*
 * Remoting payload naming a collector and its configuration by both ID and name, all three as
 * strings.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface IConfigurationChangedArgs
    {
        [Remoting.Member(1)]
        string CollectorID { get; set; }
        [Remoting.Member(2)]
        string ConfigurationID { get; set; }
        [Remoting.Member(3)]
        string ConfigurationName { get; set; }
    }
}
