/*
 * Declares a void callback type that receives IConfigurationChangedArgs.
 */
using Seldevel.Controller;
using Seldevel.Utils;
namespace IxdaRex
{
    public delegate void NodeSettings(IConfigurationChangedArgs args);
}
