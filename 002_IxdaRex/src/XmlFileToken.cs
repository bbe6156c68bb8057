/*
 * Handler signature that receives trace event arguments and returns nothing.
 */
using Seldevel.Model;

namespace IxdaRex
{
    public delegate void XmlFileToken( ITraceEventArgs args );
}
