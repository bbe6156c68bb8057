/*
 * Holds one static ControlHtmlElement reference; TaskOfBool aliases Task of bool in this file.
 */
using Seldevel.Utils;
using TaskOfBool = System.Threading.Tasks.Task<bool>;
namespace IxdaRex
{
    internal sealed class ConditionContext
    {
        internal static Seldevel.ScriptedDOMPage.ControlHtmlElement managerMap;
    }
}
