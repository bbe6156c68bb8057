/*
 * Abstract attribute base giving subclasses a settable, overridable Order number.
 */
using System;
namespace IxdaRex
{
    abstract class DiskStream : Attribute
    {
        protected DiskStream ()
        {
        }

        public virtual int Order { get; set; }
    }
}
