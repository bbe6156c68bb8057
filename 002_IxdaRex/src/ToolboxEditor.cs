/*
 * Handler signature that receives one message string and returns nothing.
 */
namespace IxdaRex
{
    public delegate void ToolboxEditor( string message );
}
