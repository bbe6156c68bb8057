/*
 * An exception whose message comes from BuilderResolver string 17341, and WithStack throws and
 * catches it to give it a stack trace.
 */
using System;

namespace IxdaRex.Mac
{
    public class OldDatabaseSupportException : Exception
    {
        public OldDatabaseSupportException() : base(BuilderResolver.IncreaseConfig(17341))
        {
        }

        public OldDatabaseSupportException WithStack()
        {
            try {
                throw this;
            }
            catch {
            }

            return this;
        }
    }
}
