/*
 * Memberless marker attribute, applied by AlertTemplateDataSource to Collector and AlertAction.
 */
using System;

namespace IxdaRex
{
    public sealed class TemplateHiddenAttribute : Attribute
    {
        public TemplateHiddenAttribute()
        {
        }
    }
}
