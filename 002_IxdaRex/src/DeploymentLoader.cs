/*
 * Wraps a given object in a newly constructed EditorManager and returns it.
 */
using System.Dynamic;
using System.Linq.Expressions;

namespace IxdaRex
{
    public static class DeploymentLoader
    {
        public static EditorManager UncheckView(object value)
        {
            return new EditorManager(value);
        }
    }
}
