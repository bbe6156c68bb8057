/*
 * Configures a BuilderStream with resolved string 17310 and true.
 */
namespace IxdaRex
{
    public sealed class QueueEventArgs : BuilderStream
    {
        public QueueEventArgs() : base(BuilderResolver.IncreaseConfig(17310), true)
        {
        }

        override protected DiskScope CheckPlugin { get { return currentScope; } set { currentScope = value; } }
        /// <summary>
        /// Being static, a scope set through any instance is seen by all.
        /// </summary>
        protected static DiskScope currentScope = null;
    }
}
