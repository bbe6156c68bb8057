/*
 * Defines an exception that carries an ExceptionBundle parsed from JSON text given with the
 * message. If parsing throws, the bundle instead wraps a new exception that holds the raw JSON in
 * its Data, so Bundle is set either way. IncreaseConfig<A> compares the bundle's recorded
 * exception type with A's full name.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class BitmapStack : Exception
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ExceptionBundle managerMap;

        public BitmapStack(string message, string jsonDeserializing)
            : base(message)
        {
            try
            {
                this.Bundle = JsonConvert.DeserializeObject<ExceptionBundle>(jsonDeserializing);
            }
            catch (Exception e)
            {
                // The parse failure becomes the inner exception, and the raw JSON is stored in
                // Data, so the unparsed text is not lost.
                var serializeException = new Exception(BuilderResolver.IncreaseConfig(85838), e);
                serializeException.Data[BuilderResolver.IncreaseConfig(85915)] = jsonDeserializing;
                this.Bundle = new ExceptionBundle(serializeException);
            }
        }

        public ExceptionBundle Bundle { get { return this.managerMap; } private set { this.managerMap = value; } }

        /// <summary>
        /// Checks to see if the captured exception contains the specified exceptiontype.
        /// </summary>
        public bool IncreaseConfig<A>()
            where A : Exception
        {
            return RegistrySerializer.IncreaseConfig(this.Bundle.ExceptionType, typeof(A).FullName);
        }
    }
}
