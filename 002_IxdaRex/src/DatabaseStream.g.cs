namespace IxdaRex
{
    using System.Diagnostics;
    using System.Threading.Tasks;

    [DebuggerStepThrough()]
    internal sealed class DatabaseStream
    {
        public static System.Threading.Tasks.Task[] IncreaseConfig(int a)
        {
            return new global::System.Threading.Tasks.Task[a];
        }
    }
}
