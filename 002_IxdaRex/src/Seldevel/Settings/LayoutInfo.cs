/*
 * Holds a layout's serialized trait tree and its template text as plain strings.
 */
namespace Seldevel.Settings
{
    public class LayoutInfo
    {
        public string Traits;
        public string Template;

        public LayoutInfo()
        {
        }
    }
}
