/*
 * Three-value enum numbered implicitly: Default 0, String 1, File 2.
 */
namespace Seldevel.Controller
{
    public enum AdvancedCargo
    {
        Default,
        String,
        File,
    }
}
