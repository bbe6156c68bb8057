/*
 * Handler signature that receives an ExceptionBundle and returns nothing.
 */
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public delegate void OutlineHelper( ExceptionBundle bundle );
}
