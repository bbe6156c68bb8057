/*
 * Handler signature that receives an ILicense and returns nothing.
 */
using Seldevel.Licensing;

namespace IxdaRex
{
    public delegate void SolutionContext( ILicense license );
}
